using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Fills in unassigned sequence and camera references from child nodes by name and switches between
/// camera sequences, one active at a time.
/// </summary>
public class TrackSetup : MonoBehaviour
{
	public CameraSwitcher[] sequences;
	public Camera defaultCamera;
	public CameraSwitcher introSequence;
	public CameraSwitcher engineStartSequence;
	public CameraSwitcher victorySequence;
	public CameraSwitcher startSequence;
	public CameraSwitcher finishSequence;
	public CameraSwitcher pittingSequence;
	public Cubemap CubeMap;
	
	private float m_lastSequenceStartTime;
	
	void Awake()
	{
		DebugOut.Log( String.Format( "TrackDetails.Awake" ) );
		// Must run before StopActionSequences, which loops over this.sequences. If sequences is
		// still null here, because nothing was assigned and there is no "Sequences" child, that
		// loop throws.
		this.EstablishDefaults();
		this.StopActionSequences();
	}

	// Tells the front end that the track is ready.
	void Start()
	{
		// Runs after Awake, so the front end only gets the track once its defaults are set and all
		// sequences are hidden.
		FrontEnd.OnTrackAwake( this );
	}

	// ------------------------------------------------------------------------
    /// <summary>
    /// Returns true if the given CameraSwitcher is the start sequence.
    /// </summary>
    /// <param name="sequence">
    /// A <see cref="CameraSwitcher"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>
    /// </returns>
	public bool IsStartSequence( CameraSwitcher sequence )
	{
		// The null check stops a null argument from counting as a match when no start sequence is
		// set, since null == null is true.
		if (this.startSequence != null)
		{
			if (sequence == this.startSequence)
			{
				return true;
			}
		}
		return false;
	}

	// ------------------------------------------------------------------------
    /// <summary>
    /// Returns true if the given CameraSwitcher is the finish sequence.
    /// </summary>
    /// <param name="sequence">
    /// A <see cref="CameraSwitcher"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>
    /// </returns>
	public bool IsFinishSequence( CameraSwitcher sequence )
	{
		if (this.finishSequence != null)
		{
			if (sequence == this.finishSequence)
			{
				return true;
			}
		}
		return false;
	}

	// ------------------------------------------------------------------------
    /// <summary>
    /// Returns true if the given CameraSwitcher is the pitting sequence.
    /// </summary>
    /// <param name="sequence">
    /// A <see cref="CameraSwitcher"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>
    /// </returns>
	public bool IsPittingSequence( CameraSwitcher sequence )
	{
		if (this.pittingSequence != null)
		{
			if (sequence == this.pittingSequence)
			{
				return true;
			}
		}
		return false;
	}
	
	public bool IsSpecialSequence( CameraSwitcher sequence )
	{
		return IsStartSequence( sequence ) || IsFinishSequence( sequence ) || IsPittingSequence( sequence );
	}
	
	/// <summary>
	/// Builds a new list on every read, without the start, finish and pitting sequences.
	/// </summary>
	public IList<CameraSwitcher> RegularSequences
	{
		get 
		{
			List<CameraSwitcher> list = new List<CameraSwitcher>();
			foreach ( CameraSwitcher sequence in this.sequences )
			{
				if ( !IsSpecialSequence( sequence ) )
				{
					list.Add ( sequence );
				}
			}
			return list;
		}
	}

	// ------------------------------------------------------------------------
    /// <summary>
    /// Stops all sequences.
    /// </summary>
    public void StopActionSequences()
    {
		this.ChangeActionSequence( null, null );
    }
	
    /// <summary>
    /// Shows a given sequence and hides the rest.
    /// </summary>
    /// <param name="sequenceToActivate">
    /// A <see cref="CameraSwitcher"/>
    /// </param>
    /// <param name="cars">
    /// A list of <see cref="RaceEvent.Car"/>
    /// </param>
	public void ChangeActionSequence( CameraSwitcher sequenceToActivate, List<RaceEvent.Car> cars )
	{
		// Unpause the game
		Time.timeScale = 1.0f;
        if (this.introSequence != null)
        {
            this.introSequence.gameObject.SetActive(false);
        }
        if (this.engineStartSequence != null)
        {
            this.engineStartSequence.gameObject.SetActive(false);
        }
        if (this.victorySequence != null)
        {
            this.victorySequence.gameObject.SetActive(false);
        }
        // Disable them all first, then what we need
		foreach ( CameraSwitcher sequence in this.sequences )
		{
            sequence.gameObject.SetActive(false);
		}
        // Cleanup runs after every object is deactivated, so the old sequence is already hidden
        // when it cleans up.
        if ( this.activeSequence != null )
        {
            this.CleanupAfterSequence( this.activeSequence );
        }
        this.activeSequence = null;
        
        // The start time begins at 0, so the first measured interval runs from startup. Changes
        // within one frame give 0, because Time.time does not move during a frame, and are not
        // tracked.
        float lastSequenceDuration = Time.time - this.m_lastSequenceStartTime;
        if ( lastSequenceDuration > 0 )
        {
            Analytics.S_Instance().TrackTimeInterval( Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE, lastSequenceDuration, "ChangeActionSequence", "LastSequenceDuration" );
        }
		
		// show requested sequence
		if (sequenceToActivate != null)
        {
            this.MakeSequenceActive( sequenceToActivate, cars );
		}
		
	}
    
    // ------------------------------------------------------------------------
    /// <summary>
    /// Lets the given sequence clean up after itself.
    /// </summary>
    private void CleanupAfterSequence( CameraSwitcher sequence )
    {
        sequence.CleanupAfterSequence();
    }
    
    // ------------------------------------------------------------------------
    /// <summary>
    /// Activates the given sequence for the given cars and remembers it as the active one.
    /// </summary>
    /// <param name="sequence">
    /// A <see cref="CameraSwitcher"/>
    /// </param>
    private void MakeSequenceActive( CameraSwitcher sequence, List<RaceEvent.Car> cars )
    {
        // Only an inactive object counts as a new start. Reactivating a sequence that is still
        // active keeps its original start time and logs no event.
        if ( sequence.gameObject.activeSelf == false )
        {
            Analytics.S_Instance().TrackEvent(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_RACE, "MakeSequenceActive", sequence.name, 0);
            this.m_lastSequenceStartTime = Time.time;
        }
        
        sequence.MakeActive( cars, this.CubeMap );

        this.activeSequence = sequence;
    }
  
    /// <summary>
    /// Gets the contents of the trackdetails prefab's Sequences node.
    /// </summary>
	private void GatherSequencesFromSequenceNode()
	{
		System.Collections.Generic.List<CameraSwitcher> allSequences  = new System.Collections.Generic.List<CameraSwitcher>();
		
		Transform sequencesNode = transform.FindChild( "Sequences" );
		if (sequencesNode != null)
		{
			// Only direct children are searched. If the node is missing, this.sequences keeps its
			// old value.
			for ( int i = 0; i < sequencesNode.transform.childCount; ++i )
			{
				CameraSwitcher sequence = sequencesNode.transform.GetChild( i ).gameObject.GetComponent<CameraSwitcher>();
				if (sequence != null)
				{
					// Filter out the flybys - we want to use them differently.
					if (sequence.name.Contains( "Flyby" ))
					{
						continue;
					}
					allSequences.Add( sequence );
				}
			}
			this.sequences = allSequences.ToArray();
		}
	}
	
	private CameraSwitcher FindSequenceContainingString( string[] fragments )
	{
		// The outer loop is over sequences, so the first sequence matching any fragment wins,
		// whatever the fragment order. The match ignores case and also finds substrings, so "Pit"
		// matches any name containing "pit".
		foreach ( CameraSwitcher sequence in this.sequences )
		{
			foreach (string fragment in fragments)
			{
				if (sequence.name.ToLower().Contains( fragment.ToLower() ))
				{
					// found the first one.
					return sequence;
				}
			}
		}
		return null;
	}

	// ------------------------------------------------------------------------
	// Sets all possible defaults.
	[ContextMenu("Establish Defaults")]
	private void EstablishDefaults()
	{
		// Gathering has to come first, because the name lookups below only search this.sequences.
		if (this.sequences == null || this.sequences.Length == 0)
		{
			GatherSequencesFromSequenceNode();
		}
		// Each lookup only fills a field that is still null, so references set in the inspector
		// take precedence. The ContextMenu lets this run from the editor as well.
		if (this.finishSequence == null)
		{
			this.finishSequence = FindSequenceContainingString( new string[] { "Finish", "Final" } );
			if (finishSequence != null)
			{
				// Tags the found sequence with its role, which only happens when it was found by
				// name.
				finishSequence.sequenceType = CameraSwitcher.SequenceType.FinishSequence;
			}
		}
		if (this.startSequence == null)
		{
			this.startSequence = FindSequenceContainingString( new string[] { "Start" } );
			if (startSequence != null)
			{
				startSequence.sequenceType = CameraSwitcher.SequenceType.StartSequence;
			}
		}
		if (this.pittingSequence == null)
		{
			this.pittingSequence = FindSequenceContainingString( new string[] { "Pit" } );
			if (pittingSequence != null)
			{
				pittingSequence.sequenceType = CameraSwitcher.SequenceType.PittingSequence;
			}
		}
		if (this.introSequence == null)
		{
			Transform introNode = transform.FindChild( "INTRO" );
			if (introNode != null)
			{
				this.introSequence = introNode.gameObject.GetComponent<CameraSwitcher>();
			}
		}
		if (this.engineStartSequence == null)
		{
			Transform startEnginesNode = transform.FindChild( "StartEngines" );
			if (startEnginesNode != null)
			{
				this.engineStartSequence = startEnginesNode.gameObject.GetComponent<CameraSwitcher>();
			}
		}
		if (this.victorySequence == null)
		{
			Transform victoryNode = transform.FindChild( "Victory" );
			if (victoryNode != null)
			{
				this.victorySequence = victoryNode.gameObject.GetComponent<CameraSwitcher>();
			}
		}
		if (this.defaultCamera == null)
		{
			Transform node = transform.FindChild( "DefaultCamera" );
			if (node != null)
			{
				this.defaultCamera = node.gameObject.GetComponent<Camera>();
			}
		}
		

	}

	private CameraSwitcher activeSequence;
	public float gearRatio;
	
}
