/*
 * Lets the player rename their driver. The input is prefilled with the current career name only
 * once a career has started, and confirming saves the typed text with a fixed team name and closes
 * the popup.
 */
using UnityEngine;

public class NameChangePopup : BasicPopup
{
    public UIInput inputBox;

	protected override void OnBecameActive()
	{
		base.OnBecameActive();
        if (GameState.Profile.careerState.Started)
        {
            if (inputBox != null)
            {
                inputBox.defaultText = GameState.CurrentDriver.careerName;
            }
            else
            {
                DebugOut.Log("Input box null!");
            }
        }
	}

	public void OnConfirm()
	{
		GameState.SetDriverAndTeamName(inputBox.text, "Team ELBETIA");
		DismissSelf();
	}

    public NameChangePopup() {}
}
