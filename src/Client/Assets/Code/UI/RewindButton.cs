/*
 * Handles a rewind button click on the MenuButton2 attached to the same object. Locked clicks are
 * ignored. Otherwise target is told of the attempt, confirmation is optionally asked through the
 * rewind confirm popup, and target then gets the configured success or cancel message. Missing
 * references are filled from the root Game at Start. Success is sent only while the profile has
 * rewinds remaining, and the rewind count is not changed here.
 */
using UnityEngine;

[RequireComponent(typeof(MenuButton2))]
public class RewindButton : MonoBehaviour 
{
	public FrontEnd frontEnd;
	public RewindConfirmPopup rewindConfirmPopup;
	public RewindPurchasePopup rewindPurchasePopup;
	public UserProfile userProfile;
	
	public GameObject target;
	public bool requireConfirmation = true;
	
	/// <summary>
	/// Looked up on each access; RequireComponent ensures the component exists on this object.
	/// </summary>
	MenuButton2 Button { get { return gameObject.GetComponent<MenuButton2>(); } }
	
	public string attemptedRewindFunction;
	public string cancelledRewindFunction;
	public string successfulRewindFunction;
	
	// Use this for initialization
	void Start () 
	{
		EstablishDefaults();
	}
	
	void EstablishDefaults()
	{
		Game game = Game.FindRootGameObject(gameObject);
		
		if (game != null)
		{
			if (frontEnd == null) frontEnd = game.FrontEnd;
			if (userProfile == null) userProfile = game.State.Profile;
			if (rewindConfirmPopup == null) rewindConfirmPopup = RewindConfirmPopup.FindInstance(game.FrontEnd);
			if (rewindPurchasePopup == null) rewindPurchasePopup = RewindPurchasePopup.FindInstance(game.FrontEnd);
		}
	}

	
	void OnRewindButtonClick()
	{
		if (Button.locked) return;
		
		// Each message is sent only when target is set and its function name is not empty, so any
		// of the three notifications can be turned off by leaving its name blank.
		if (target != null && !string.IsNullOrEmpty(attemptedRewindFunction)) target.SendMessage(attemptedRewindFunction);
		
		if (requireConfirmation && rewindConfirmPopup != null)
		{
			rewindConfirmPopup.Activate(
				string.Empty,
				"REWIND_CONFIRMPROMPT",
				userProfile,
				OnRewindConfirmed, 
				OnRewindCancelled);
		}
		else
		{
			OnRewindConfirmed();
		}
	}

	void OnRewindConfirmed()
	{
		// With no user profile neither success nor error is reported.
		if (userProfile != null)
		{
			if (userProfile.rewindsRemaining > 0)
			{
				if (target != null && !string.IsNullOrEmpty(successfulRewindFunction)) target.SendMessage(successfulRewindFunction);
			}
			else
			{
				DebugOut.LogError("Somehow confirmed a rewind despite not having any");
			}
		}
	}
	
	void OnRewindCancelled()
	{
		if (target != null && !string.IsNullOrEmpty(cancelledRewindFunction)) target.SendMessage(cancelledRewindFunction);
	}
	
	/// <summary>
	/// The purchase flow enters here and goes straight to the confirmed path, with no second
	/// prompt.
	/// </summary>
	public void OnRewindsPurchased()
	{
		OnRewindConfirmed();
	}
	
	void OnRewindPurchaseCancelled()
	{
		OnRewindCancelled();
	}
}
