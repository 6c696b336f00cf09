/*
 * Fills the crew chief's text with a randomly chosen expected-placing line each time the popup
 * becomes active; the continue handler dismisses the popup.
 */
using UnityEngine;

public class EstimationPopup : BasicPopup
{
	public CrewChiefHelper crewChiefHelper;

	protected override void OnBecameActive()
	{
		base.OnBecameActive();
		SyncChildren();
	}

	private void SyncChildren()
	{
		if (crewChiefHelper != null)
		{
			ExpectedPlacingHelper expectedPlacingHelper = new ExpectedPlacingHelper(GameState.driverManager);
			// Reseeding from the race weekend seed makes the same line come up each time the popup
			// opens during one weekend.
			Random.seed = GameState.PlayState.RaceWeekendSeed + 28;
			crewChiefHelper.SetText(expectedPlacingHelper.GetRandomExpectedPlacingLine());
		}
	}

	private void OnContinueButton()
	{
		frontEnd.DismissPopup();
	}
}
