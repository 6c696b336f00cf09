/*
 * Holds the upgrade levels of one upgrade attribute, one slot per specialisation, plus at most one
 * timed upgrade in progress. Slot positions follow the order of the attribute's Specialisations
 * list. A slot of -1 means locked and 0 to kMaxSpecialisationLevel means unlocked at that level.
 * Area values are found by interpolating each specialisation's min and max by the fraction level /
 * kMaxSpecialisationLevel. StartUpgrading records a timed upgrade, and polling
 * CheckForUpgradeCompletion applies it through ImmediateUpgrade, which tells the game state.
 * LoadFromPrefs reads the keys that SaveToPrefs writes and needs the same number of level slots.
 */
using UnityEngine;
using System;
using System.Text;
using System.Xml.Serialization;

[RequireComponent(typeof (DriverState))]
public class UpgradeAttributeState
{
	public UpgradeAttributeState( UpgradeAttribute _type )
	{
		type = _type;
	}

	/// <summary>
	/// Both the top level and the size of the levels array, so an attribute can have at most this
	/// many specialisations and each level runs from 0 up to and including this value.
	/// </summary>
	public const int kMaxSpecialisationLevel = 4;

	/// <summary>
	/// Marks a slot as locked, which is why unlocked checks test for a level of zero or more.
	/// </summary>
	private const int kSpecialisationLocked = -1;

	/// <summary>
	/// Saved and restored with the levels; LoadFromPrefs sets it back to General when no saved key
	/// exists.
	/// </summary>
	public UpgradeSpecialisation.Type lastSelectedSpecialisation = UpgradeSpecialisation.Type.General;
	/// <summary>
	/// The length is fixed and does not follow the specialisation count. Slots past
	/// Specialisations.Count are still saved and loaded, so the saved string always has exactly
	/// this many parts.
	/// </summary>
	private int[] levels = new int[ kMaxSpecialisationLevel ];

	//
	// Type of this upgrade	
	//
	private UpgradeAttribute type;

	public UpgradeAttributeType attributeType
	{
		get {
			return type.type;
		}
	}

	public UpgradeAttribute Type
	{
		get{
			return type;
		}
	}
	
	public bool IsTraining
	{
		get
		{
			return UpgradeAttribute.IsTrainingAttributeType( attributeType );
		}
	}

	/// <summary>
	/// Random.Range(-2, 2) on ints excludes the upper bound, so the offset is -2 to 1. For example,
	/// level 3 gives 1 to 4, which is clamped to 1 to 3. A level of 0 is returned unchanged.
	/// </summary>
	int RandomSafeLevelAround( int level )
	{
		if ( level == 0 ) return 0;	// safe to set it to what it is...
		return Mathf.Clamp( level + UnityEngine.Random.Range( -2, 2 ), 0, UpgradeAttributeState.kMaxSpecialisationLevel-1 );	// safe range....
	}

	/// <summary>
	/// Throws rather than logs, so any caller of this stops on an attribute with no type or with
	/// more specialisations than level slots.
	/// </summary>
	private void CheckIntegrity()
	{
		// Simple level checks to make sure everything is initialised properly
		
		if ( type == null )
		{
			throw new Exception( "Upgrade Attribute State with no Type" );
		}
		
		if ( this.levels.Length < type.Specialisations.Count )
		{
			throw new Exception( String.Format( "Upgrade Attribute State ({0}) has less levels than Type: {1} < {2}", type.name, levels.Length, type.Specialisations.Count ) );
		}
	}

	/// <summary>
	/// The General slot is left unlocked at level 0, and every other specialisation is locked.
	/// </summary>
	public void ResetToLocked()
	{
		CheckIntegrity();
		ResetToInitialLevel( 0 );	// unlocked General
	}

	/// <summary>
	/// If General is not in the list, its index is -1 and every slot is locked. Slots past
	/// Specialisations.Count keep their old values.
	/// </summary>
	public void ResetToInitialLevel( int level )
	{
		CheckIntegrity();

		int generalIndex = SpecialisationIndex( UpgradeSpecialisation.Type.General );

		for ( int i = 0; i < type.Specialisations.Count; i++ )
		{
			if ( i == generalIndex )
			{
				levels[i] = level;
			}
			else
			{
				levels[i] = kSpecialisationLocked;
			}
		}
	}
	
	/// <summary>
	/// Level values come straight from the team details and are not range checked. Any upgrade in
	/// progress is dropped, but its start and completion times stay in memory.
	/// </summary>
	public void ResetToInitialLevels( TeamDetails details )
	{
		// Dev note - This is used specifically to initialise the career state from a set of team levels.
		// It is therefore not safe to change upgrades and don't expect the results to still match the team.
		// At some point we could pull some of these details into the team data set, for now we need to 
		// keep it separate.

		for ( int i = 0; i < type.Specialisations.Count; i++ )
		{
			levels[i] = details.InitialLevelForUpgradeSpecialisation( attributeType, type.Specialisations[i].specialisation );
		}
		currentlyUpgrading = UpgradeSpecialisation.Type.None;
	}
	
	//
	// Calculates the 'average level' statistic for the upgrade attribute
	//
	public float AverageLevel
	{
		get
		{
			CheckIntegrity ();
			
			// Locked slots add 0 to the total but still add a full level to the maximum. For
			// example, levels 2, -1 and 4 give 6 / 12 = 0.5. With no specialisations, 0 / 0 gives
			// NaN.
			int total = 0;
			int maxTotal = 0;
			for ( int i = 0; i < type.Specialisations.Count; i++ )
			{
				if ( levels[ i ] >= 0 )
				{
					total += levels[ i ];
				}
				maxTotal += (kMaxSpecialisationLevel);
			}
			
			return (float)total / (float)maxTotal;
		}
	}

	/// <summary>
	/// Each state adds its level for this specialisation, with locked (-1) counted as 0, against a
	/// maximum of kMaxSpecialisationLevel. An empty array gives NaN, and a non-specialisable state
	/// throws for any type but General.
	/// </summary>
	public static float AverageSpecialisationLevelAcrossAttributes( UpgradeAttributeState[] attributeStates, UpgradeSpecialisation.Type specialisation )
	{
		float totalValue = 0f;
		float totalMax = 0f;
		foreach ( UpgradeAttributeState state in attributeStates )
		{
			totalValue += Mathf.Max( 0f, state.ValueForSpecialisation( specialisation ) );
			totalMax += (float)kMaxSpecialisationLevel;
		}

		return totalValue / totalMax;
	}
	
	/// <summary>
	/// Returns the raw level in slot 0, whatever specialisation sits there. trackDetails is not
	/// read.
	/// </summary>
	public float EffectiveLevel( TrackDetails trackDetails )
	{
		CheckIntegrity ();
		return levels[0];
	}

	/// <summary>
	/// The attribute's areas are tested in order, so if two of them are the same area, the first
	/// one's min and max are used. Mathf.Lerp clamps the level to 0..1. For example, min 0.1, max
	/// 0.5 and level 0.5 give 0.3. An area that matches none gives 0.
	/// </summary>
	public static float EffectOnArea(DriverState.Area area, UpgradeAttribute type, UpgradeSpecialisation specialisationData, float specialisationLevel )
	{
		if ( area == type.area1 )
		{
			return Mathf.Lerp( specialisationData.min1, specialisationData.max1, specialisationLevel );
		}
		else if ( area == type.area2 )
		{
			return Mathf.Lerp( specialisationData.min2, specialisationData.max2, specialisationLevel );
		}
		else if ( area == type.area3 )
		{
			return Mathf.Lerp( specialisationData.min3, specialisationData.max3, specialisationLevel );
		}
		else return 0f;
	}

	//
	// How much of an impact this part will have in the specified area (clamped based on the part data)
	//
	public float ValueForArea( DriverState.Area area, UpgradeSpecialisation.Type specialisation )
	{
		// A locked specialisation contributes nothing, whatever its data says.
		if ( !SpecialisationUnlocked( specialisation ) ) return 0f;

		// Level 2 of 4 gives progress 0.5. The clamp keeps the interpolation inside the data's min
		// and max.
		float level = Mathf.Clamp01(SpecialisationProgress( specialisation ));

		return ValueForSpecialisationAtLevel( area, specialisation, level);
	}

	private float ValueForSpecialisationAtLevel( DriverState.Area area, UpgradeSpecialisation.Type specialisation, float specialisationLevel )
	{
		// Only applies to track areas we're interested in.
		if ( area != type.area1 && area != type.area2 && area != type.area3 )
		{
			return 0f;
		}

		UpgradeSpecialisation specialisationData = SpecialisationData( specialisation );

		if ( specialisationData == null )
		{
			return 0f;
		}

		float result = EffectOnArea( area, type, specialisationData, specialisationLevel );
		
		return result;
	}

	/// <summary>
	/// Does not check whether the specialisation is unlocked. A locked slot (-1) becomes level 0
	/// after the +1, so it shows the specialisation's min value.
	/// </summary>
	public float ValueForAreaAfterUpgrade( DriverState.Area area, UpgradeSpecialisation.Type specialisation )
	{
		float level = Mathf.Clamp01(SpecialisationProgressAfterUpgrade( specialisation ));
		return ValueForSpecialisationAtLevel( area, specialisation, level);
	}

	//
	// How much of an impact the given specialisation has on this state's overall level 
	//
	public float ValueForSpecialisation( UpgradeSpecialisation.Type specialisation )
	{
		// The general specialisation should always return the value if it is not specialisable
		if ( !Type.specialisable && specialisation != UpgradeSpecialisation.Type.General )
		{
			// A non-specialisable attribute accepts only General here. Any other type is a hard
			// error, not a zero.
			throw new System.Exception( string.Format( "Trying to query for value of {0} on a non-specialisable attribute ({1})", specialisation.ToString(), Type.displayName ) );
		}

		return LevelForSpecialisation( specialisation );
	}

	public float ValueForSpecialisationAfterUpgrade( UpgradeSpecialisation.Type specialisation )
	{
		if ( !Type.specialisable && specialisation != UpgradeSpecialisation.Type.General )
		{
			throw new System.Exception( string.Format( "Trying to query for value of {0} on a non-specialisable attribute ({1})", specialisation.ToString(), Type.displayName ) );
		}

		// One level above the current one, capped at kMaxSpecialisationLevel, so a fully upgraded
		// specialisation returns its current level.
		return LevelForSpecialisationAfterUpgrade( specialisation );
	}

	public string AreaLabel1
	{
		get { return DriverState.TitleForArea( type.area1 ); }
	}

	public string AreaLabel2
	{
		get { return DriverState.TitleForArea( type.area2 ); }
	}

	public string AreaLabel3
	{
		get { return DriverState.TitleForArea( type.area3 ); }
	}

	public float SpecialisationDisplayValue1( UpgradeSpecialisation.Type specialisation )
	{
		return ValueForArea( type.area1, specialisation );
	}

	public float SpecialisationDisplayValue2( UpgradeSpecialisation.Type specialisation )
	{
		return ValueForArea( type.area2, specialisation );
	}

	public float SpecialisationDisplayValue3( UpgradeSpecialisation.Type specialisation )
	{
		return ValueForArea( type.area3, specialisation );
	}

	public float SpecialisationUpgradedDisplayValue1( UpgradeSpecialisation.Type specialisation )
	{
		return ValueForAreaAfterUpgrade( type.area1, specialisation );
	}

	public float SpecialisationUpgradedDisplayValue2( UpgradeSpecialisation.Type specialisation )
	{
		return ValueForAreaAfterUpgrade( type.area2, specialisation );
	}

	public float SpecialisationUpgradedDisplayValue3( UpgradeSpecialisation.Type specialisation )
	{
		return ValueForAreaAfterUpgrade( type.area3, specialisation );
	}

	public string TitleForSpecialisation( UpgradeSpecialisation.Type specialisation )
	{
		UpgradeSpecialisation specialisationData = type.GetSpecialisation( specialisation );
		if ( specialisationData != null )
		{
			// displayName is a string table key and is looked up, while
			// ShortTitleForSpecialisation below returns shortDisplayName as stored.
			return StringDB.Get (specialisationData.displayName);
		}

		DebugOut.LogError( string.Format ( "Could not find specialisation {0} for attribute {1}", specialisation.ToString(), ToString() ) );
		return string.Empty;
	}

	public string ShortTitleForSpecialisation( UpgradeSpecialisation.Type specialisation )
	{
		UpgradeSpecialisation specialisationData = type.GetSpecialisation( specialisation );
		if ( specialisationData != null )
		{
			return specialisationData.shortDisplayName;
		}

		DebugOut.LogError( string.Format ( "Could not find specialisation {0} for attribute {1}", specialisation.ToString(), ToString() ) );
		return string.Empty;
	}

	//
	// Calculates the cost of research for this attribute based on current upgrade levels
	//
	public int CostToResearch( UpgradeSpecialisation.Type specialisation )
	{
		UpgradeSpecialisation specialisationData = type.GetSpecialisation( specialisation );
		if ( specialisationData != null )
		{
			return specialisationData.CreditsCostToUpgrade( LevelForSpecialisation(specialisation) );
		}

		DebugOut.LogError( string.Format ( "Could not find specialisation {0} for attribute {1}", specialisation.ToString(), ToString() ) );
		return 0;
	}

	public TimeSpan TimeToResearch( UpgradeSpecialisation.Type specialisation )
	{
		UpgradeSpecialisation specialisationData = type.GetSpecialisation( specialisation );
		if ( specialisationData != null )
		{
			// The TimeSpan is built as (hours, minutes, seconds), so TimeToUpgrade's result is
			// taken as minutes.
			return new TimeSpan( 0, specialisationData.TimeToUpgrade( LevelForSpecialisation( specialisation ) ), 0 );
		}
		
		DebugOut.LogError( string.Format ( "Could not find specialisation {0} for attribute {1}", specialisation.ToString(), ToString() ) );
		return new TimeSpan( 0 );
	}


	//
	// Calculates the cost of purchase for this attribute based on current upgrade levels
	//
	public int CostToBuy( UpgradeSpecialisation.Type specialisation )
	{
		UpgradeSpecialisation specialisationData = type.GetSpecialisation( specialisation );
		if ( specialisationData != null )
		{
			return specialisationData.BucksCostToUpgrade( LevelForSpecialisation (specialisation) );
		}

		DebugOut.LogError( string.Format ( "Could not find specialisation {0} for attribute {1}", specialisation.ToString(), ToString() ) );
		return 0;
	}


	public string CrewChiefTextForSpecialisation( UpgradeSpecialisation.Type specialisation )
	{
		UpgradeSpecialisation specialisationData = type.GetSpecialisation( specialisation );
		if ( specialisationData != null )
		{
			return specialisationData.crewChiefText;
		}

		DebugOut.LogError( string.Format ( "Could not find specialisation {0} for attribute {1}", specialisation.ToString(), ToString() ) );
		return string.Empty;
	}

	//
	// How close to fully upgraded is the specialisation
	//
	public float SpecialisationProgress( UpgradeSpecialisation.Type specialisation )
	{
		// Level over kMaxSpecialisationLevel, for example 3 gives 0.75. This is not clamped, so a
		// locked slot gives -0.25, which callers clamp.
		return ValueForSpecialisation( specialisation ) / kMaxSpecialisationLevel;
	}

	//
	// How close to fully upgraded will the specialisation be if we upgrade it
	//
	public float SpecialisationProgressAfterUpgrade( UpgradeSpecialisation.Type specialisation )
	{
		return ValueForSpecialisationAfterUpgrade( specialisation ) / kMaxSpecialisationLevel;
	}

	public string SpecialisationDescription( UpgradeSpecialisation.Type specialisation )
	{
		if ( SpecialisationUnlocked( specialisation ) )
		{
			string format = StringDB.Get( "DEVELOPMENT_DETAILS_TITLE" );
			string specName = TitleForSpecialisation( specialisation );
			// Levels are stored from 0, but the label counts from 1 with two digits, so level 0
			// shows "01" and level 4 shows "05".
			string levelLabel = string.Format( "{0:00}", ( ValueForSpecialisation( specialisation ) + 1 ) );

			// Fills the two placeholders in the localised format string. A locked specialisation
			// shows only its title.
			return format.Replace( "%SPECIALISATION_NAME%", specName ).Replace( "%CURRENT_LEVEL%", levelLabel );
		}
		else
		{
			return TitleForSpecialisation( specialisation );
		}
	}

    
	
	//
	// Save/Load from preferences
	//
	//
	private string PrefsKey( string keyPrefix, string keySuffix )
	{
		// Keys have the form prefix.attributeKeyPrefix.suffix, so attributes that share one caller
		// prefix stay apart as long as their keyPrefix values differ.
		return string.Format( "{0}.{1}.{2}", keyPrefix, type.keyPrefix, keySuffix );
	}

	private DateTime SafeDateParse( IPersistentKeyStore keyStore, string key )
	{
		string time = keyStore.GetString( key );
		if ( !string.IsNullOrEmpty( time ) )
		{
			// RoundtripKind pairs with the "o" format used in SaveToPrefs, so the DateTimeKind is
			// kept across a save and load.
			return DateTime.Parse( time, null, System.Globalization.DateTimeStyles.RoundtripKind );
		}
		// A missing or empty value gives DateTime.MinValue instead of an exception.
		return DateTime.MinValue;
	}

	private float SafeGetFloat( string key, string savedValue )
	{
		float value = 0f;
		// A failed TryParse leaves the value at 0. The bad entry is logged and read as 0.
		if ( !float.TryParse( savedValue, out value ) )
		{
			DebugOut.LogWarning( string.Format( "Bad value ({0}) detected in preferences {1}", savedValue, key ) );		
		}
		return value;
	}

	private int SafeGetInt( string key, string savedValue )
	{
		// As with floats, a bad entry is logged and becomes 0. For a level slot, this means
		// unlocked at level 0, not locked.
		int value = 0;
		if ( !int.TryParse( savedValue, out value ) )
		{
			DebugOut.LogWarning( string.Format( "Bad value ({0}) detected in preferences {1}", savedValue, key ) );		
		}
		return value;
	}
	
	public void LoadFromPrefs( IPersistentKeyStore keyStore, string keyPrefix )
	{
		// Load the raw levels
		string key = PrefsKey( keyPrefix, "levels" );
		string levelsString = keyStore.GetString( key );

		string[] levelStrings = levelsString.Split( new char[] { ';' } );

		// The split must give exactly one part per slot. Otherwise the method returns before
		// changing any field, so levels, the upgrade in progress and the last selection all keep
		// their values in memory.
		if ( levelStrings.Length != levels.Length)
		{
			DebugOut.LogWarning( string.Format( "Bad value ({0}) detected in preferences {1}", levelsString, key ) );
			return;
		}

		for ( int i = 0; i < levelStrings.Length; ++i )
		{
			levels[ i ] = SafeGetInt( key, levelStrings[ i ] );
		}

		// Cast from the stored int with no range check. When it is None, upgradeStart and
		// upgradeCompletion keep their values in memory.
		currentlyUpgrading = (UpgradeSpecialisation.Type)keyStore.GetInt( PrefsKey( keyPrefix, "currentlyUpgrading" ) );
		if ( currentlyUpgrading != UpgradeSpecialisation.Type.None )
		{
			upgradeStart = SafeDateParse( keyStore, PrefsKey (keyPrefix, "upgradeStart") );
			upgradeCompletion = SafeDateParse( keyStore, PrefsKey (keyPrefix, "upgradeCompletion") );
		}

		// Dev note - Don't copy this approach for new code. Just use default(typeKey) as a default value

		string selectedKey = PrefsKey( keyPrefix, "lastSelectedSpecialisation" );
		if ( keyStore.HasKey( selectedKey ) )
		{
			lastSelectedSpecialisation = (UpgradeSpecialisation.Type)keyStore.GetInt( selectedKey );
		}
		else
		{
			lastSelectedSpecialisation = UpgradeSpecialisation.Type.General;
		}
	}

	public void SaveToPrefs( IPersistentKeyStore keyStore, string keyPrefix )
	{
		StringBuilder levelsString = new StringBuilder();
		// Writes every slot, including ones past Specialisations.Count, so the load-side length
		// check matches. For example: "0;-1;-1;-1".
		for ( int i = 0; i < levels.Length; ++i )
		{
			if ( levelsString.Length > 0 )
			{
				levelsString.Append( ";" );
			}
			levelsString.Append( levels[ i ].ToString() );
		}

		keyStore.SetString( PrefsKey( keyPrefix, "levels" ), levelsString.ToString() );

		keyStore.SetInt( PrefsKey( keyPrefix, "currentlyUpgrading" ), (int)currentlyUpgrading );
		if ( currentlyUpgrading != UpgradeSpecialisation.Type.None )
		{
			// Round-trip "o" format so SafeDateParse can read the times back exactly.
			keyStore.SetString( PrefsKey( keyPrefix, "upgradeStart" ), upgradeStart.ToString( "o" ) );
			keyStore.SetString( PrefsKey( keyPrefix, "upgradeCompletion" ), upgradeCompletion.ToString( "o" ) );
		}
		else
		{
			// Dropping the times when idle stops old dates from being read as the times of a later
			// upgrade.
			keyStore.DeleteKey( PrefsKey( keyPrefix, "upgradeStart" ) );
			keyStore.DeleteKey( PrefsKey( keyPrefix, "upgradeCompletion" ) );
		}

		keyStore.SetInt( PrefsKey( keyPrefix, "lastSelectedSpecialisation" ), (int)lastSelectedSpecialisation );
	}

	//
	// Upgrade Management
	//
	public UpgradeSpecialisation.Type currentlyUpgrading = UpgradeSpecialisation.Type.None;
	/// <summary>
	/// Set from DateTime.Now (local time) in StartUpgrading; UpgradeProgress and
	/// UpgradeTimeRemaining compare against DateTime.Now again.
	/// </summary>
	public DateTime upgradeStart;
	public DateTime upgradeCompletion;

	public bool IsBeingUpgraded { get { return currentlyUpgrading != UpgradeSpecialisation.Type.None; } }

	public bool IsUpgrading( UpgradeSpecialisation.Type specialisation )
	{
		// None works as a wildcard that asks whether any specialisation is being upgraded.
		if ( specialisation == UpgradeSpecialisation.Type.None )
		{
			return IsBeingUpgraded;
		}
		return currentlyUpgrading == specialisation;
	}
	
	public bool AnyUpgrades( UpgradeSpecialisation.Type specialisation ) 
	{ 
		return ValueForSpecialisation( specialisation ) > 0; 
	}

	public bool FullyUpgraded( UpgradeSpecialisation.Type specialisation ) 
	{ 
		// Levels rise one at a time through ImmediateUpgrade, so in practice this is true at
		// exactly kMaxSpecialisationLevel.
		return ValueForSpecialisation( specialisation ) >= kMaxSpecialisationLevel;
	}
	
	public bool AllFullyUpgraded() 
	{ 
		// An attribute with no specialisations counts as fully upgraded. A non-specialisable
		// attribute that lists types other than General throws in ValueForSpecialisation.
		foreach ( UpgradeSpecialisation specialisation in this.Type.Specialisations )
		{
			if ( !FullyUpgraded( specialisation.specialisation ) )
			{
				return false;
			}
		}
		return true;
	}


	public bool HasAnyUpgrades()
	{
		// Locked slots (-1) and level 0 both count as no upgrades. An empty list returns false.
		foreach ( UpgradeSpecialisation specialisation in this.Type.Specialisations )
		{
			if ( AnyUpgrades( specialisation.specialisation ) )
			{
				return true;
			}
		}
		return false;
	}

	public bool CanAffordUpgrade( int bucksCount, int creditsCount )
	{
		foreach ( UpgradeSpecialisation specialisation in this.Type.Specialisations )
		{
			if ( CanAffordUpgrade( bucksCount, creditsCount, specialisation.specialisation ) )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Either currency alone is enough. Neither the maximum level nor the locked state is checked
	/// here.
	/// </summary>
	public bool CanAffordUpgrade( int bucksCount, int creditsCount, UpgradeSpecialisation.Type specialisation )
	{
		if ( CostToBuy( specialisation ) <= bucksCount ) return true;
		if ( CostToResearch( specialisation ) <= creditsCount ) return true;
		return false;
	}

	private void CheckSpecialisationDefined( UpgradeSpecialisation.Type specialisation )
	{
		int index = SpecialisationIndex( specialisation );
		// A specialisation not in the list gets index -1, and one past the fixed slot count is out
		// of range. Both throw before any slot is touched.
		if ( index >= 0 && index < levels.Length )
		{
			// then it should be safe to access - we already did a sanity check that all the attributes correspond to their respective indexes
		}
		else
		{
			throw new Exception( string.Format( "Specialisation {0} (index {1}) not defined on an attribute of type ({2})", specialisation.ToString(), index, Type.displayName ) );
		}

		if ( !Type.specialisable && specialisation != UpgradeSpecialisation.Type.General )
		{
			throw new System.Exception( string.Format( "Trying to access value of {0} on a non-specialisable attribute ({1})", specialisation.ToString(), Type.displayName ) );
		}
	}

	public void ImmediateUpgrade( UpgradeSpecialisation.Type specialisation, bool developed )
	{
		CheckSpecialisationDefined( specialisation );
		// Only clears the in-progress marker when it matches, so an immediate upgrade of another
		// specialisation leaves a running timer alone.
		if ( currentlyUpgrading == specialisation )
		{
			currentlyUpgrading = UpgradeSpecialisation.Type.None;
		}

		if ( !FullyUpgraded( specialisation ) )
		{
			int index = SpecialisationIndex( specialisation );
			// A locked slot goes from -1 to 0, so an upgrade also unlocks. For example, level 3
			// becomes 4, after which FullyUpgraded is true and further calls only log.
			levels[ index ]++;
		}
		else
		{
			DebugOut.LogWarning( string.Format( "Trying to upgrade {0} beyond the maximum level of {1}", specialisation.ToString(), kMaxSpecialisationLevel ) );
		}
		
		// this broadcasts a message to anyone that cares
		Game game = Game.FindTopLevelGameObject();
		if ( game != null )
		{
			if ( game.State != null )
			{
				game.State.OnUpgradeCompleted( this, specialisation, developed );
			}
		}
	}

	

	public void StartUpgrading(UpgradeSpecialisation.Type specialisation, TimeSpan upgradeTime )
	{
		if ( !Type.specialisable && specialisation != UpgradeSpecialisation.Type.General )
		{
			throw new System.Exception( string.Format( "Trying to upgrade value of {0} on a non-specialisable attribute ({1})", specialisation.ToString(), Type.displayName ) );
		}

		// Only one timed upgrade per attribute: the marker must be cleared, by completion or by
		// ImmediateUpgrade, before another can start.
		if (currentlyUpgrading != UpgradeSpecialisation.Type.None)
		{
			throw new Exception( String.Format("Trying to start upgrade of {0} on {1} when {2} is already in progress", specialisation.ToString(), type.name, currentlyUpgrading.ToString() ) );
		}
		
		currentlyUpgrading = specialisation;
		upgradeStart = DateTime.Now;
		upgradeCompletion = upgradeStart + upgradeTime;

		if ( Notification.S_Instance() != null )
		{
			// Training attributes and other upgrades get different notification messages.
			if ( IsTraining )
			{
				Notification.S_Instance().SetTrainingMessage( type.name, upgradeCompletion );
			}
			else
			{
				Notification.S_Instance().SetUpgradeMessage( type.name, upgradeCompletion );
			}
			
			Notification.S_Instance().SetLongTermMessage( GameState.PlayMode.Career, Game.FindTopLevelGameObject().State );
		}
		
		DebugOut.Log( String.Format("Starting upgrade of {0} on {1}, due to complete at {2}", specialisation.ToString(), type.name, upgradeCompletion) );
	}
	
	public TimeSpan UpgradeTimeRemaining
	{
		get 
		{
			if ( IsBeingUpgraded )
			{
				// Turns negative once the completion time has passed and CheckForUpgradeCompletion
				// has not yet been called.
				return upgradeCompletion - DateTime.Now;
			}
			else
			{
				return new TimeSpan( 0 );
			}
		}
	}

	public float UpgradeProgress
	{
		get
		{
			if ( IsBeingUpgraded )
			{
				TimeSpan passed = DateTime.Now - upgradeStart;
				TimeSpan total = upgradeCompletion - upgradeStart;
				// For example, start 10:00, completion 10:30 and now 10:15 give 15 / 30 = 0.5. The
				// clamp holds it at exactly 1 after completion, which the completion check relies
				// on.
				return Mathf.Clamp01( (float)passed.TotalMilliseconds / (float)total.TotalMilliseconds );
			}
			else
			{
				return 0f;
			}
		}
	}

	/// <summary>
	/// Must be polled, because nothing here fires on its own when the time passes. Returns the
	/// completed specialisation once, then None, because the marker is cleared.
	/// </summary>
	public UpgradeSpecialisation.Type CheckForUpgradeCompletion()
	{
		if ( IsBeingUpgraded )
		{
			if ( Mathf.Approximately( UpgradeProgress, 1f ) )
			{
				// Store the upgrading type so we can return it
				UpgradeSpecialisation.Type completedType = currentlyUpgrading;

				// Complete the upgrade
				ImmediateUpgrade( currentlyUpgrading, developed : true );

				// _and_ clear it - change this if we ever handle concurrent upgrades someday
				currentlyUpgrading = UpgradeSpecialisation.Type.None;

				return completedType;
			}
			return UpgradeSpecialisation.Type.None;	// still upgrading
		}
		return UpgradeSpecialisation.Type.None;	// not upgrading
	}

	// Internal helpers..
	public UpgradeSpecialisation SpecialisationData( UpgradeSpecialisation.Type specialisation )
	{
		return Type.GetSpecialisation( specialisation );
	}

	private int SpecialisationIndex( UpgradeSpecialisation.Type specialisation )
	{		
		// Gives -1 when the type has no data for this specialisation, which the checks in
		// LevelForSpecialisation and CheckSpecialisationDefined catch.
		return type.Specialisations.IndexOf( SpecialisationData( specialisation ) );
	}

	public int LevelForSpecialisation( UpgradeSpecialisation.Type specialisation )
	{
		int index = SpecialisationIndex( specialisation );
		if ( index >= 0 && index < levels.Length )
		{
			return levels[ index ];
		}
		else
		{
			throw new Exception( string.Format( "Trying to query for specialisation {0} (index {1}) on an attribute of type ({2})", specialisation.ToString(), index, type.displayName ) );
		}
	}

	public int LevelForSpecialisationAfterUpgrade( UpgradeSpecialisation.Type specialisation )
	{
		// A locked slot (-1) gives 0, and a full one stays at kMaxSpecialisationLevel.
		return Mathf.Clamp( LevelForSpecialisation( specialisation ) + 1, 0, kMaxSpecialisationLevel );
	}

	public bool SpecialisationUnlocked( UpgradeSpecialisation.Type specialisation )
	{
		return LevelForSpecialisation( specialisation ) >= 0;
	}

	public bool HasAnySpecialisationsUnlocked
	{
		get
		{
			// The || operator stops at the first unlocked slot. Any specialisation checked before
			// that which the attribute does not define makes LevelForSpecialisation throw.
			return SpecialisationUnlocked( UpgradeSpecialisation.Type.Specialisation1 ) || 
				   SpecialisationUnlocked( UpgradeSpecialisation.Type.Specialisation2 ) || 
				   SpecialisationUnlocked( UpgradeSpecialisation.Type.Specialisation3 );
		}
	}
}
