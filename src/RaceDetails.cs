using UnityEngine;

public class RaceDetails : MonoBehaviour 
{ 
    public TrackDetails trackDetails;
    
    public string raceLogo2;
    
    public int raceNumber;
    
    public int winnerIn2012 = -1;
    
    public string raceName;
    
    public float m_numberofLaps;
    
    public int maxCompetitors = 43;
    
    public int chaseRound;
    
    /// The race may specify a max prize for getting a perfect result with a max
    /// ability player that didn't use the boost.
    /// If  no max prize is specified ( = 0) the prize will come directly from the baseline prize pool
    public int maxPrize;

    public int defaultSpeed = 4;
    
    /// To be used for skipping the crash results post race
    public bool allowDamageEvents = true;
    
    /// The minimum ability that should be exhibited by non-player drivers
    public float minOpponentAbility = 0.0f;
    
    /// The maximum ability that should be exhibited by non-player drivers (can be < 1 in Chase races)
    public float maxOpponentAbility = 1.0f;
    
    /// The ability handicap that the player receives during the race, to turn the "harsh difficulty"
    //  factor off.
    public float abilityHandicap = 0;
    
    public int [] placingsRequiredForTutorialRating = null;
    
    public Texture2D RaceLogo
    {
        get
        {
            return Resources.Load(raceLogo2) as Texture2D;
        }
    }
    
    void Awake()
    {
        EstablishDefaults();
    }
    
    [ContextMenu("Establish defaults")]
    void EstablishDefaults()
    {
        this.trackDetails = IterationTools.FindComponentInParents<TrackDetails>(this.gameObject);
		if (this.raceName.Length > 0)
		{
        	this.gameObject.name = this.raceName;
    	}    
    }
};
