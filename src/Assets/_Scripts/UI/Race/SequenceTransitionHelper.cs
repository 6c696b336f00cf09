/*
 * Switches the race screen between the action view and the overview UI behind a screen wipe. A
 * transition forces the wipe out and starts it in. When the wipe-in completes, the overview UI is
 * switched on or off and the wipe-out starts. When the wipe-out completes, the state becomes the
 * matching waiting state and the completion event fires. The Force... methods switch at once with
 * no wipe. transitionState is the only record of which view is shown, and the Start methods use it
 * to skip a transition to the view already on screen.
 */
using UnityEngine;

public class SequenceTransitionHelper : MonoBehaviour
{
    public ScreenWipe           screenWipe = null;
    public OverviewUI           overviewUI = null;

    public enum State
    {
        TransitioningToOverview,
        WaitingOnOverview,
        TransitioningToAction,
        WaitingOnAction,
    }

    State transitionState = State.WaitingOnAction;
    public State TransitionState { get { return transitionState; } }

    float m_raceOverviewTimeStarted;

    private bool AlreadyOnOverview
    {
        get { return transitionState == State.WaitingOnOverview; }
    }

    private bool AlreadyOnAction
    {
        get { return transitionState == State.WaitingOnAction; }
    }

    public delegate void WipeCompleteDelegate();

    public event WipeCompleteDelegate	OnWipeInComplete;
    public event WipeCompleteDelegate   OnWipeOutComplete;
	public event WipeCompleteDelegate   OnTransitionToOverviewComplete;
	public event WipeCompleteDelegate   OnTransitionToActionComplete;
	

    // Use this for initialization
    void Awake()
    {
        ForceToAction();
        // These strings are the names of the handlers below, so a handler and its string must be
        // renamed together.
        screenWipe.completedInMessage = "OnScreenWipeInCompleted";
        screenWipe.completedOutMessage = "OnScreenWipeOutCompleted";
    }
	
    public void StartTransitionToOverview()
    {
        // Only the settled state is checked, so a call made while a transition to the overview is
        // running starts the wipe again.
        if (!AlreadyOnOverview)
        {
            ForceTransitionToOverview();
        }
    }

    public void ForceTransitionToOverview()
    {
        screenWipe.ForceToOut();
        screenWipe.StartTransitionIn();
        transitionState = State.TransitioningToOverview;
    }
	
    public void StartTransitionToAction()
    {
        if (!AlreadyOnAction)
        {
            ForceTransitionToAction();
        }
    }

    public void ForceTransitionToAction()
    {
        // Interaction is turned off before the wipe starts, so the overview cannot be used while
        // it goes away.
        AllowOverviewUIInteraction(false);
        screenWipe.ForceToOut();
        screenWipe.StartTransitionIn();
        transitionState = State.TransitioningToAction;
    }
	
	
	public void ForceToOverview()
	{
        if (!AlreadyOnOverview)
        {
            screenWipe.ForceToOut();
            ActivateOverviewUI();
            // An instant switch with no wipe and no completion event.
            AllowOverviewUIInteraction(true);
            transitionState = State.WaitingOnOverview;
        }
	}
	
	public void ForceToAction()
	{
        if (!AlreadyOnAction)
        {
            screenWipe.ForceToOut();
            // Unlike ForceTransitionToAction, this does not turn interaction off; it only
            // deactivates the UI.
            DeactivateOverviewUI();
            transitionState = State.WaitingOnAction;
        }
	}
	
    void OnScreenWipeInCompleted()
    {
        if (OnWipeInComplete != null)
            OnWipeInComplete();

        // The UI swap happens between the wipe-in and the wipe-out.
        if (transitionState == State.TransitioningToOverview)
        {
            ActivateOverviewUI();
        }
        else if (transitionState == State.TransitioningToAction)
        {
            DeactivateOverviewUI();
        }

        screenWipe.StartTransitionOut();
    }
	

    void OnScreenWipeOutCompleted()
    {
        if (OnWipeOutComplete != null)
            OnWipeOutComplete();

        if (transitionState == State.TransitioningToOverview)
        {
            CompleteTransitionToOverview();
        }
        else if (transitionState == State.TransitioningToAction)
        {
            CompleteTransitionToAction();
        }
    }
	

    void AllowOverviewUIInteraction(bool allow)
    {
        if (overviewUI != null)
            overviewUI.AllowInteraction(allow);
    }
	

    void ActivateOverviewUI()
    {
        if (overviewUI != null)
        {
            overviewUI.gameObject.SetActive(true);
            overviewUI.SyncChildren();
            m_raceOverviewTimeStarted = Time.time;
        }
    }
	
	
    void DeactivateOverviewUI()
    {
        if (overviewUI != null)
        {
            overviewUI.gameObject.SetActive(false);
            
            // Reports how long the overview was active; for example, activated at 12.0 and
            // deactivated at 20.5 sends 8.5. Nothing is sent when no time has passed.
            if ( Time.time > m_raceOverviewTimeStarted )
            {
                Analytics.S_Instance().TrackTimeInterval(Analytics.TrackingEventCategories_e.TEC_GAMEPLAY_INTERSTITAL,
                                                        Time.time - m_raceOverviewTimeStarted, 	                                    
                                                        "DeactivateOverviewUI", 
                                                        "RaceOverviewDuration");
            }
        }
    }
	
	
    void CompleteTransitionToOverview()
    {
        // Interaction comes back only after the wipe-out has finished.
        AllowOverviewUIInteraction(true);
		
		// Update any livery swapping.
		if ( overviewUI != null )
		{
			Texture2D playerLivery = null;
			
			if ( FrontEnd.S_Instance() != null
				&& FrontEnd.S_Instance().Game != null
				&& FrontEnd.S_Instance().Game.State != null )
			{
				playerLivery = FrontEnd.S_Instance().Game.State.driverManager.PlayerDriver.Vinyl;
			}
			
			// Every car in the active sequence gets the player's vinyl. Without front-end game
			// state or an active sequence, the cars are left as they are.
			if ( playerLivery != null && overviewUI.simulator.ActiveSequence != null )
			{
				SwappableCar[] allCars = overviewUI.simulator.ActiveSequence.sequenceCars;				
				foreach ( SwappableCar car in allCars )
				{
					car.ChangeCarVinyl( playerLivery );
				}
			}
		}
		
        // The state is set before the event fires, so listeners already see WaitingOnOverview.
        transitionState = State.WaitingOnOverview;
        if (OnTransitionToOverviewComplete != null)
            OnTransitionToOverviewComplete();
    }

	void CompleteTransitionToAction()
    {
        transitionState = State.WaitingOnAction;
        if (OnTransitionToActionComplete != null)
            OnTransitionToActionComplete();
    }
	
	void OnSkipTouchClicked()
	{
		if ( overviewUI != null )
		{
			overviewUI.OnSkipTouchClicked();
		}
	}
	
    public void GUIHelper()
    {
        // Uses GUILayout, so it works only when called during an OnGUI pass; its buttons appear
        // only in a settled state.
        if (transitionState == State.WaitingOnAction)
        {
            if (GUILayout.Button("Transition In", GUILayout.Width(DebugUIHelper.ScaledValue(180)), GUILayout.Height(DebugUIHelper.ScaledValue(40))))
            {
                StartTransitionToOverview();
            }
			
            if (GUILayout.Button("Force In", GUILayout.Width(DebugUIHelper.ScaledValue(180)), GUILayout.Height(DebugUIHelper.ScaledValue(40))))
            {
                ForceToOverview();
            }
        }

        if (transitionState == State.WaitingOnOverview)
        {
            if (GUILayout.Button("Transition Out", GUILayout.Width(DebugUIHelper.ScaledValue(180)), GUILayout.Height(DebugUIHelper.ScaledValue(40))))
            {
                StartTransitionToAction();
            }

            if (GUILayout.Button("Force Out", GUILayout.Width(DebugUIHelper.ScaledValue(180)), GUILayout.Height(DebugUIHelper.ScaledValue(40))))
            {
                ForceToAction();
            }
        }
    }
}
