/*
 * Runs the tuning stage of a race weekend. It starts tuning once the infield loads, wires the
 * TuningSimulator's stage and rewind callbacks on activation, and passes each stage result to
 * RaceWeekend. When RaceWeekend returns true, the simulator is frozen and the crew chief results
 * popup is pushed. Auto-tuning records results for every stage and goes straight to qualifying,
 * skipping that popup.
 */
using UnityEngine;

public class TuningScreen : BasicScreen
{
    public TuningResultsPopup crewChiefPopup;
    public TuningSimulator tuningSimulator;

    public void TransitionToScreen()
    {
        // StartTuning runs only after the tuning level has finished loading, through the
        // OnInfieldLoaded callback.
        GameState.ProgressToTuning(OnInfieldLoaded);
    }

    private void OnInfieldLoaded(string levelName)
    {
        GameState.RaceWeekend.StartTuning();
    }

    void OnSuccessButton()
    {
        SimulateTuningStageComplete(3, 100f);
    }

    void OnFailButton()
    {
        SimulateTuningStageComplete(0, 0f);
    }

    void OnAutoTuneButton()
    {
        PayToSkipTuningPopup popUp = frontEnd.FindPopup("PayToSkipTuningPopup") as PayToSkipTuningPopup;
        if (popUp != null)
        {
            popUp.tuningScreen = this;
            popUp.userProfile = GameState.Profile;
            frontEnd.PushPopup(popUp.name);
        }
    }

    public void OnAutoTuneConfirmed()
    {
        StartAutoTuningAnimation();
    }

    private void StartAutoTuningAnimation()
    {
        tuningSimulator.AutoTune(CompleteAutoTuningAnimation);
    }

    private void CompleteAutoTuningAnimation()
    {
        // Every stage gets the same result value. Qualifying then starts directly, bypassing the
        // results popup and its rewind option.
        for(int i = 0; i < GameState.PlayState.TuningStageResults.Length; ++i)
        {
            GameState.RaceWeekend.OnTuningResultDetermined(i, 4, (i+1) / GameState.PlayState.TuningStageResults.Length);

        }
        GameState.RaceWeekend.StartQualifying();
        GameState.OnQualifyingComplete();
    }

    public override void OnBackButton()
    {
        GameState.ExitPlayMode();
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        if (GameState.InTutorialMode && GameState.Profile.careerState.TutorialInProgress.HasValue && GameState.Profile.careerState.TutorialInProgress.Value == 1)
        {
            Game.TriggerTutorialPopupWithLines("CONVERSATION_QUALIFYING_FIRSTRUN", OwnerCrewChiefPopup.TriggerOptions.ForceTutorial);
        }
        else
        {
            // A null results array resets the stage to 0. That takes the first branch, so the
            // Length check below never reads a null array.
            if (GameState.PlayState.TuningStageResults == null)
                GameState.PlayState.CurrentTuningStage = 0;

            if (GameState.PlayState.CurrentTuningStage == 0)
            {
                frontEnd.PushPopup("estimation.popup");
            }
            else if (GameState.PlayState.CurrentTuningStage >= GameState.PlayState.TuningStageResults.Length)
            {
                // When every stage is done, the results are shown and the method returns early, so
                // the simulator is not re-enabled or rewired.
                ShowTuningResults();
                return;
            }
        }

        // The tutorial branch also reaches this point, so the simulator is wired even while the
        // tutorial popup is up.
        if (tuningSimulator != null)
        {
            tuningSimulator.frontEnd = frontEnd;
            tuningSimulator.enabled = true;
            tuningSimulator.OnStageCompleted = OnTuningResultDetermined;
            tuningSimulator.OnRewindRequested = OnRewindRequested;
        }
        else
        {
            DebugOut.LogWarning("No tuningSimulator found, assuming testing environment");
        }
    }

    private void SimulateTuningStageComplete(int result, float percent)
    {
        if (GameState.PlayState.CurrentTuningStage < GameState.PlayState.TuningStageResults.Length)
        {
            if (tuningSimulator != null)
            {
                // The simulator is told the forced result first. The same handler used for a real
                // stage completion then records it.
                tuningSimulator.ForceResult(GameState.PlayState.CurrentTuningStage, result);
            }
            OnTuningResultDetermined(GameState.PlayState.CurrentTuningStage, result, percent);
        }
    }

    private void OnTuningResultDetermined(int stageIndex, int result, float percent)
    {
        if (GameState.RaceWeekend.OnTuningResultDetermined(stageIndex, result, percent))
        {
            ShowTuningResults();
        }
    }

    private void ShowTuningResults()
    {
        if (tuningSimulator != null)
        {
            // Bars are synced first. Disabling the simulator then stops its Update calls while the
            // results popup is shown.
            tuningSimulator.SyncBars();
            tuningSimulator.enabled = false;
        }

        if (crewChiefPopup != null)
        {
            frontEnd.PushPopup(crewChiefPopup.name);
        }
    }

    private void OnRewindRequested()
    {
        GameState.RaceWeekend.RewindTuning(true);
        GameState.Profile.UseRewind();
        GameState.Profile.Save();
    }

    public void OnGUI()
    {
        // The debug column is drawn only when the front end's debug UI is on and a race weekend
        // exists, because its labels read from RaceWeekend.
        if (frontEnd.DebugUIEnabled && GameState.RaceWeekend != null)
        {
            // Creates an 80-pixel column at the left edge, full screen height. The flexible spaces
            // centre the content across it and push the two buttons to the bottom, below the race
            // labels.
            GUILayout.BeginArea(new Rect(0, 0, 80, Screen.height));
            GUILayout.BeginHorizontal();
            {
                GUILayout.FlexibleSpace();
                GUILayout.BeginVertical();
                {
                    GUILayout.Label(string.Format("Race #{0}", GameState.PlayState.CurrentWeek));
                    GUILayout.Label(string.Format("{0}", GameState.RaceWeekend.TrackDetails.displayName));
                    
                    GUILayout.FlexibleSpace();

                    if (GUILayout.Button(StringDB.Get("Succeed"), GUILayout.Height(DebugUIHelper.ScaledValue(40))))
                    {
                        OnSuccessButton();
                    }
                    
                    if (GUILayout.Button(StringDB.Get("Fail"), GUILayout.Height(DebugUIHelper.ScaledValue(40))))
                    {
                        OnFailButton();
                    }
                }
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
    }
}
