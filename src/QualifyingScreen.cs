/*
 * Plays a live qualifying session. Each frame, Update advances the simulator by the frame time.
 * When the simulator reports a tick, Update picks up any new text event and refreshes every bound
 * widget through SyncChildren; on other frames only the session clock is updated. The inspector
 * fields for driver manager, current driver, race details and seed override the GameState values,
 * which the private properties fall back to. OnBecameActive resets the simulator with those
 * resolved values and clears selection and presentation state before the first sync.
 */
using UnityEngine;

public class QualifyingScreen : BasicScreen
{
    public QualifyingStatsPanel playerStats;
    public QualifyingStatsPanel leaderStats;
    public StandingsListControl standings;
    public UILabel eventLabel;
    public UILabel sessionLength;
    
    public UITexture raceLogo;
    
    public UILabel playerName;
    public UITexture playerNumber;
    public PositionDisplayHelper playerPositionHelper;
    public TweenScale playerPositionScaleTweener;
    
    public QualifyingSimulator qualifyingSimulator;
    
    public DriverState focusedDriver;
    
    public DriverState recenterOnDriver;

    public GameObject inProgressPanel;
    public GameObject completedPanel;
    
    // Share Button allows us to share to social media (local control)
    private ShareButton m_shareButton;


    /// <summary>
    /// Last position shown in the player position display. It is set to -1 on activation, so the
    /// first qualified position always differs from it and plays the scale tween.
    /// </summary>
    private int lastPresentedQualifyingPosition;

    public DriverManager driverManager;
    public DriverState currentDriver;
    public RaceDetails raceDetails;
    public int raceWeekendSeed;
    
    /// <summary>
    /// True once the user picks a driver in the standings list, and it stays true until
    /// OnBecameActive clears focusedDriver.
    /// </summary>
    private bool UserControllingSelection
    {
        get
        {
            return focusedDriver != null;
        }
    }
    
    private void Awake()
    {
        if(standings != null)
        {
            standings.animationRate = 0.0f;
            standings.driverManager = DriverManager;
            // Picking a driver in the list makes them the focused driver and redraws at once,
            // without waiting for the next simulation tick.
            standings.SelectionChanged += delegate(DriverState selectedDriver)
            {
                focusedDriver = selectedDriver ;
                SyncChildren();
            };
        }
    }
    
    private void Update()
    {
        if(qualifyingSimulator)
        {
            // TickSimulation reports whether a step happened this frame; only then does the full
            // sync run.
            bool didTick = qualifyingSimulator.TickSimulation(Time.deltaTime);
            if(didTick)
            {
                // Follow the newest lap time only while the user has not chosen a driver.
                // SyncChildren uses recenterOnDriver once and then clears it.
                if(!UserControllingSelection && qualifyingSimulator.LastDriverToPostATime != null)
                {
                    recenterOnDriver = qualifyingSimulator.LastDriverToPostATime;
                }
                
                CheckForTextEvents();
                SyncChildren();
            }
            else
            {
                SyncSessionLength();
            }
        }
    }
    
    private void CheckForTextEvents()
    {
        // Only a non-null event replaces the ticker text, so the last event stays on screen until
        // a newer one arrives.
        string event_ = qualifyingSimulator.PopTextEvent();
        if(event_ != null)
        {
            currentEventText = event_;
        }
    }
    
    public DriverState LeadingDriver
    {
        get
        {
            // Returns the first entry of the racing drivers, or null when there is no manager or
            // the list is empty.
            if(DriverManager != null && DriverManager.m_racingDrivers.Count > 0)
            {
                return DriverManager.m_racingDrivers[0];
            }
            return null;
        }
    }

    private DriverManager DriverManager
    {
        get 
        { 
            // This and the next three accessors prefer the inspector value, as set by the test
            // driver, and otherwise read GameState. For the seed, 0 counts as unset, so a seed of
            // 0 can never override the GameState seed.
            if (driverManager != null) return driverManager;
            return GameState.driverManager ; 
        }
    }
    
    private DriverState CurrentDriver
    {
        get { return currentDriver != null ? currentDriver : GameState.CurrentDriver; }
    }
    
    private RaceDetails RaceDetails
    {
        get { return raceDetails != null ? raceDetails : GameState.RaceWeekend.RaceDetails; }
    }
    
    private int RaceWeekendSeed
    {
        get { return raceWeekendSeed != 0 ? raceWeekendSeed : GameState.PlayState.RaceWeekendSeed; }
    }
    
    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        
        if(qualifyingSimulator != null)
        {
            // Every time the screen opens, the simulator is reset with the resolved manager,
            // driver, race and seed, then given a 1.5 playback rate for the track.
            qualifyingSimulator.Reset(DriverManager, CurrentDriver, RaceDetails, RaceWeekendSeed);
            qualifyingSimulator.SetPlaybackRate(1.5f, RaceDetails.trackDetails);
        }
        
        focusedDriver = null;
        lastPresentedQualifyingPosition = -1;
        currentEventText = null;
        SyncChildren();
    }

    private string currentEventText;
    
    private string EventTickerText
    {
        get
        {
            if(currentEventText != null) return currentEventText;
            return string.Empty;
        }
    }
    
    /// <summary>
    /// Priority order: the user-focused driver, then the last driver to post a time, then the
    /// simulator's current driver, and finally the player's own driver.
    /// </summary>
    private DriverState InterestingDriver
    {
        get
        {
            if(focusedDriver != null) return focusedDriver;
            if(qualifyingSimulator != null && qualifyingSimulator.LastDriverToPostATime != null)
                return qualifyingSimulator.LastDriverToPostATime;
            if(qualifyingSimulator != null && qualifyingSimulator.CurrentDriver != null)
                return qualifyingSimulator.CurrentDriver;
            return CurrentDriver;
        }
    }
    
    private string FormattedSessionLength(float seconds)
    {
        // The int cast drops the fraction and TimeSpan's default format is used, so 125.7 seconds
        // shows as 00:02:05.
        return new System.TimeSpan( 0, 0, (int)seconds ).ToString();
    }
    
    private void SyncSessionLength()
    {
        if(qualifyingSimulator != null && sessionLength != null)
        {
            sessionLength.text = FormattedSessionLength(qualifyingSimulator.totalSessionTime);
        }
    }
    
    [ContextMenu ("Sync Children")]
    public void SyncChildren()
    {
        if(qualifyingSimulator != null)
        {
            if(inProgressPanel != null)
            {
                // The two panels are mutually exclusive: the in-progress panel shows in every
                // phase except Complete, and the completed panel shows only in Complete.
                inProgressPanel.SetActive(qualifyingSimulator.CurrentPhase != QualifyingSimulator.Phase.Complete);
            }
            if(completedPanel != null)
            {
                completedPanel.SetActive(qualifyingSimulator.CurrentPhase == QualifyingSimulator.Phase.Complete);
            }
        }
        
        SyncSessionLength();
        
        if(standings != null)
        {
            standings.latchedDriver = CurrentDriver;
            standings.interestingDriver = InterestingDriver;
            standings.RefreshItems();
            // Recentering happens once per request; clearing the field stops later syncs from
            // pulling the list back while the user scrolls.
            if(recenterOnDriver != null)
            {
                standings.CenterDriver(recenterOnDriver, 0.5f);
                recenterOnDriver = null;
            }
            standings.SyncChildren();
            
            if(leaderStats !=  null)
            {
                // The leader panel takes the first of the standings' ordered drivers; when that
                // list is empty, it keeps its previous driver.
                if(standings.OrderedDrivers.Count > 0)
                {
                    leaderStats.driverState = standings.OrderedDrivers[0];
                }
                leaderStats.SyncChildren();
            }
            if(playerStats != null)
            {
                playerStats.driverState = InterestingDriver;
                playerStats.SyncChildren();
            }
        }
        
        if(InterestingDriver != null)
        {
            if(playerName)
            {
                playerName.text = InterestingDriver.DisplayName;
            }
            if(playerNumber)
            {
                playerNumber.mainTexture = InterestingDriver.details.NumberTexture;
            }
        }
        
        if(raceLogo != null && RaceDetails != null)
        {
            raceLogo.mainTexture = RaceDetails.RaceLogo;
        }
        
        if(playerPositionHelper != null && CurrentDriver != null)
        {
            bool qualified = CurrentDriver.HasQualified;
            // SetActive is called only when the qualified state differs from the helper's current
            // active state.
            if(qualified != playerPositionHelper.gameObject.activeSelf)
            {
                playerPositionHelper.gameObject.SetActive( qualified );
            }
            if(qualified)
            {
                // The tween replays only when the position changes, so repeated syncs at the same
                // position don't restart the animation.
                if(CurrentDriver.racePosition != lastPresentedQualifyingPosition)
                {
                    if(playerPositionScaleTweener != null)
                    {
                        playerPositionScaleTweener.Reset();
                        playerPositionScaleTweener.Play(true);
                    }
                    lastPresentedQualifyingPosition = CurrentDriver.racePosition;
                }
                playerPositionHelper.position = CurrentDriver.racePosition;
                playerPositionHelper.SyncChildren();
            }
        }
        
        if(eventLabel != null)
        {
            eventLabel.text = EventTickerText;
        }

        // The share button is found among the children and cached. While none is found, the lookup
        // is retried on every sync.
        if (m_shareButton == null)
        {
            m_shareButton = GetComponentInChildren<ShareButton>();
        }

        if (m_shareButton != null && CurrentDriver != null)
        {
            string racetrackName = CurrentDriver.m_raceDetails.trackDetails.displayName;

            // The localized template's [POSITION] and [TRACK] placeholders are filled with the
            // player's formatted placing and the track display name.
            string shareText =  StringDB.Get("DEFAULT_SOCIAL_SHARE_QUALIFYING")
            .Replace("[POSITION]", PositionFormatter.FormattedPlacing(CurrentDriver.racePosition))
            .Replace("[TRACK]", racetrackName);

            m_shareButton.SetPostingText(shareText);
            if (CurrentDriver != null && CurrentDriver.m_raceDetails != null)
            {
            }
        }
    }
    
    void OnSkipButton()
    {
        if(qualifyingSimulator != null)
        {
            // Jumps the simulator to completion and syncs immediately, so the completed state
            // shows without waiting for the next Update.
            qualifyingSimulator.SkipToComplete();
            SyncChildren();
        }
    }
    
    void OnProgressButton()
    {
    }
}
