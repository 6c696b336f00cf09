/*
 * Keeps the weekend's driver roster: the full drivers array, the m_racingDrivers subset whose
 * driving flag is set, and an optional pace car handled apart from that list. Callers first reset
 * or load the roster, which marks the player's driver and, on load, rebuilds the racing list. Race
 * setup, qualifying and sim-state save/load then act on that racing list. Persistent saves write a
 * version number first so a later load can refuse data in another format. Upgrade attributes are
 * gathered into one array for lookup by type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DriverManager : MonoBehaviour
{		
	public DriverList driverList;
	public DriverState[] drivers;
	
	/// <summary>
	/// Rebuilt from each driver's driving flag by UpdateRacingDriverList; ResetState does not
	/// rebuild it.
	/// </summary>
	public List<DriverState> m_racingDrivers = new List<DriverState>();
	public DriverState m_paceCar;

	public UpgradeAttribute engineAttribute;
	public UpgradeAttribute transmissionAttribute;
	public UpgradeAttribute tiresAttribute;
	public UpgradeAttribute aeroAttribute;
	public UpgradeAttribute chassisAttribute;
	public UpgradeAttribute brakesAttribute;

	public UpgradeAttribute trainingTiresAttribute;
	public UpgradeAttribute trainingRefuelAttribute;
	public UpgradeAttribute trainingRepairAttribute;

	/// <summary>
	/// Written by SaveToPrefs and compared in LoadFromPrefs; changing it makes existing saves load
	/// as absent.
	/// </summary>
	const int kCurrentStateVersion = 1;
	
	private UpgradeAttribute[] attributes;

	private void Awake()
	{
		// The order matters only if two attributes share a type, since AttributeForType returns
		// the first match.
		attributes = new UpgradeAttribute[]{ 
			engineAttribute, 
			transmissionAttribute, 
			chassisAttribute, 
			aeroAttribute, 
			brakesAttribute, 
			tiresAttribute, 
			
			trainingTiresAttribute,
			trainingRefuelAttribute,
			trainingRepairAttribute
		};
	}
	
	public UpgradeAttribute AttributeForType( UpgradeAttributeType type )
	{
		// Builds the array on demand when called before this object's Awake has run, such as from
		// another object's Awake.
		if( attributes == null )
			Awake();
		
		foreach( UpgradeAttribute attribute in attributes )
		{
			if( attribute.type == type )
				return attribute;
		}
		
		// Reached when no attribute in the array has the requested type.
		return null;
	}
	
	/// <summary>
	/// If no driver has currentDriverNumber, PlayerDriver keeps its previous value while every
	/// driver is marked not player-controlled.
	/// </summary>
	public void ResetState(int currentDriverNumber){
		foreach(DriverState currDriver in drivers){
			currDriver.Reset();
			if (currDriver.DriverNumber == currentDriverNumber){
				currDriver.SetupPlayerDriver(this);
				PlayerDriver = currDriver;
				PlayerDriver.PlayerControlled = true;
			}
			else{
				currDriver.PlayerControlled = false;
			}
		}
	}
	
	public delegate IList<DriverState> DriverFilterDelegate( IList<DriverState> allDrivers );
	/// <summary>
	/// Membership is tested with Contains, so the filter must return the same DriverState instances
	/// it was given.
	/// </summary>
	public void ForceRebuildOfRacingDrivers( DriverFilterDelegate filterFunction )
	{
		IList<DriverState> racers = filterFunction( drivers );
		foreach( DriverState driver in drivers )
		{
			driver.driving = racers.Contains( driver );
		}
		
		UpdateRacingDriverList();
	}
	
	public void StartNewRace(int weekendSeed, bool unlimitedPlayerDamage, bool unlimitedPlayerFuel, bool unlimitedPlayerTyres){
		// Remove any detritus from racing member list
		for( int i = 0; i < m_racingDrivers.Count; i++ )
		{
			if( m_racingDrivers[i].m_raceDetails == null )
			{
				// Stepping i back after RemoveAt makes the element that shifted into slot i get
				// checked too.
				m_racingDrivers.RemoveAt( i );
				i--;
			}
		}

		foreach (DriverState driver in m_racingDrivers) {
			if( driver.driving ) {
				driver.StartNewRace( weekendSeed );
				if (driver.PlayerControlled){
					// Cheats are applied only to the player's driver, after its race state is
					// started.
					driver.SetupCheats(unlimitedPlayerDamage, unlimitedPlayerFuel, unlimitedPlayerTyres);
				}
			}
		}
		
		// The pace car is never in m_racingDrivers, so it is started separately.
		if( m_paceCar != null )
		{
			m_paceCar.StartNewRace( weekendSeed );
		}
	}

	// Run for each race to reset all driver positions to grid
	public void SetupForRace(RaceDetails raceDetails, DriverState _currentDriver, int weekendSeed) {
		if( m_paceCar != null )
		{
			m_paceCar.SetupForRace( raceDetails, weekendSeed );
		}
	
		foreach (DriverState driver in m_racingDrivers) {
			driver.SetupForRace (raceDetails, weekendSeed );
		}

		// Unlike ResetState, other drivers' PlayerControlled flags are not cleared here.
		PlayerDriver = _currentDriver;
		PlayerDriver.PlayerControlled = true;
	}
	
	public void GenerateQualifyingResults( int weekendSeed )
	{
		// Place everyone on grid randomly
		foreach (DriverState driver in m_racingDrivers)
		{
			driver.GenerateQualifyingTime( weekendSeed );
		}
	}

	#region Driver Games

	public DriverState PlayerDriver{ get; private set; }
	
	private string PrefsKey( string keyPrefix, string keySuffix )
	{
		return string.Format( "{0}.{1}", keyPrefix, keySuffix );
	}

	 // These game methods take the state keystore and a list of the drivers then set up the driver info for a new race
	// Returns true if there was a PrefsState to load, false otherwise
	public bool LoadFromPrefs( IPersistentKeyStore keyStore, string keyPrefix, int currentDriverNumber ){
		
		int stateVersion = keyStore.GetInt(PrefsKey( keyPrefix, "stateVersion") );
		
		// Returns before any driver is touched, so the current roster stays as it was.
		if( stateVersion != kCurrentStateVersion ) {
			return false;
		}
		
		foreach(DriverState currDriver in drivers){
			if (currDriver.DriverNumber == currentDriverNumber){
				currDriver.SetupPlayerDriver(this);
				PlayerDriver = currDriver;
				PlayerDriver.PlayerControlled = true;
			}
			else{
				currDriver.PlayerControlled = false;
			}
			// Each driver loads after its player flag is set, and the racing list is rebuilt only
			// once every driver has loaded its driving flag.
			currDriver.LoadFromPrefs( keyStore, keyPrefix );
		}
		UpdateRacingDriverList();

		return true;
	}
	
	private void UpdateRacingDriverList()
	{
		m_racingDrivers.Clear();
		
		foreach( DriverState driver in drivers )
		{
			if( driver.driving )
				m_racingDrivers.Add( driver );
		}
	}

	public void SaveToPrefs(IPersistentKeyStore keyStore, string keyPrefix){
		
		CloudSaveTracker.Instance.RecordNewSavePoint();
		
		keyStore.SetInt(PrefsKey( keyPrefix, "stateVersion"), kCurrentStateVersion );
		
		foreach (DriverState currDriver in drivers){
			// Store off driver state to tweak
			currDriver.SaveToPrefs(keyStore, keyPrefix);
		}
	}
	
	public void LoadSimStateFromPrefs( IPersistentKeyStore keyStore, string keyPrefix )
	{
		foreach (DriverState currDriver in m_racingDrivers ) {
			currDriver.LoadSimStateFromPrefs( keyStore, keyPrefix );
			
			// Extra linking for drivers drafting
			if( currDriver.Drafting )
			{
				// GetDriverByNumber searches the full drivers array, so the buddy need not be
				// racing; an unmatched number gives null.
				currDriver.m_draftBuddy = GetDriverByNumber( currDriver.m_draftBuddyNumber );
			}
		}
		
		if( m_paceCar != null )
		{
			m_paceCar.LoadSimStateFromPrefs( keyStore, keyPrefix );
		}
	}

	public void SaveSimStateToPrefs( IPersistentKeyStore keyStore, string keyPrefix )
	{
		foreach (DriverState currDriver in m_racingDrivers ) {
			currDriver.SaveSimStateToPrefs( keyStore, keyPrefix );
		}
		
		if( m_paceCar != null )
		{
			m_paceCar.SaveSimStateToPrefs( keyStore, keyPrefix );
		}
	}
	
	public DriverState GetDriverByNumber( int driverNumber )
	{
		foreach( DriverState driver in drivers )
			if( driver.DriverNumber == driverNumber )
				return driver;
		
		return null;
	}

	#endregion

	#region Utility stuff
	public IList<DriverState> DriversBySeasonRank
	{
		get{
			// Sorts a copy, so m_racingDrivers keeps its order; lower seasonRank comes first.
			List<DriverState> result = new List<DriverState>( m_racingDrivers );
			result.Sort( ( driverA, driverB ) => driverA.seasonRank.CompareTo( driverB.seasonRank ) );
			return result;
		}
	}
	
	public float TimeBetweenCars( TrackDetails trackDetails, DriverState carA, DriverState carB )
	{
		float distance = Mathf.Abs( DriverState.DistanceOnTrackBetween( carA, carB ) );
		// The midpoint of the two lap times: for example, 50 and 40 give 45.
		float fullLapTime = Mathf.Lerp( trackDetails.lowEndLapTime, trackDetails.fastestLap, 0.5f );
		
		// Time is distance / velocity, and a full lap / full lap distance is velocity.
		// So the math works out to Distance * LapTime
		float result = distance * fullLapTime;
		
		// For example, a distance of 0.1 with a lap time of 45 gives 4.5.
		return result;
	}
	#endregion

	public void MarkAllAsQualified() {
		// Only drivers in the racing list are marked; drivers not racing are left as they are.
		foreach( DriverState driver in m_racingDrivers )
		{
			driver.MarkAsQualified();
		}
	}
}
