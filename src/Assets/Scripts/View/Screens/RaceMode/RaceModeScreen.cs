using UnityEngine;

/// <summary>
/// The race mode screen class.
/// </summary>
public class RaceModeScreen : BasicScreen
{
    #region Public vars

    /// <summary>
    /// The UI overview
    /// </summary>
    public OverviewUI overviewUI;

    #endregion

    #region Unity methods

    /// <summary>
    /// Called when the game object becomes active.
    /// </summary>
    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        if (this.overviewUI != null)
        {
            this.overviewUI.SetTrackSpecificTextures(this.GameState.RaceWeekend.TrackDetails.OverviewBackdrop);
        }
    }

    /// <summary>
    /// Called when then skip button is pressed.
    /// </summary>
    void OnSkipButton()
    {
        this.GameState.RaceWeekend.raceSimulator.SkipSequence();
    }

    /// <summary>
    /// Unity OnGUI function.
    /// </summary>
    public void OnGUI()
    {
        RaceWeekend raceWeekend = this.GameState.RaceWeekend;
        if (this.frontEnd.DebugUIEnabled && raceWeekend != null)
        {
            GUILayout.BeginArea(new Rect(0.0f, 0.0f, DebugUIHelper.ScaledValue(80), Screen.height));
            GUILayout.BeginHorizontal();

            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Skip", GUILayout.Width(DebugUIHelper.ScaledValue(80)), GUILayout.Height(DebugUIHelper.ScaledValue(40))))
            {
                this.OnSkipButton();
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();

            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
    }

    #endregion
}
