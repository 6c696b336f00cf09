/*
 * Posts the configured text or screenshot to Twitter or Facebook from child buttons. Start finds
 * the game state, retargets the child buttons whose function is OnFacebookButton or
 * OnTwitterButton to this object, and finds the ConfirmPopup. A click returns silently when the
 * network is unreachable and otherwise posts through the SocialNetwork singleton. The logout
 * dialog pushes the confirm popup, and confirming dismisses it and logs out of that network
 * through OnlineServices.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/WELMENIX/Social Buttons")]
public class SocialButtons : MonoBehaviour 
{
	public GameState gameState;
	
	private string m_postingText;
	/// <summary>
	/// Once set by SetPostingImage it stays true, since SetPostingText only replaces the text, so
	/// later posts still send the screenshot.
	/// </summary>
	private bool m_bPostScreenShot;
	private string m_screenshotFilepath;
	
	public ConfirmPopup	confirmPopup;
	
	private SocialNetwork.PostCompleteDelegate m_postCompleteDelegate;
	
	
	public void SetPostingText(string txt)
	{
		m_postingText = txt;
	}
	
	public void SetPostingImage(string message, string screenshotFilepath)
	{
		m_bPostScreenShot = true;
		m_postingText = message;
		m_screenshotFilepath = screenshotFilepath;
	}
	
	public void SetPostCompleteCallback(SocialNetwork.PostCompleteDelegate postCompleteDelegate)
	{
		m_postCompleteDelegate = postCompleteDelegate;
	}
	

	
	
	// Use this for initialization
	void Start () 
	{
		EstablishDefaults();		
	}
	
	
	void EstablishDefaults()
	{
		Game game = Game.FindRootGameObject(gameObject);
		
		if (game != null && gameState == null) gameState = game.State;
		
		UIButtonMessage[] buttons = GetComponentsInChildren<UIButtonMessage>();
		foreach(UIButtonMessage button in buttons)
		{
			// Only buttons with these two function names are retargeted; other child buttons keep
			// their own targets.
			if (button.functionName == "OnFacebookButton" ||
				button.functionName == "OnTwitterButton")
			{
				button.target = gameObject;
			}
		}
		
		if (confirmPopup == null && game != null) confirmPopup = game.FrontEnd.FindPopup("ConfirmPopup") as ConfirmPopup;		
	}
	
	private bool IsInternetConnected()
	{
		// Only NotReachable counts as offline; carrier data and local network both count as
		// connected.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return false;
		}
		else
		{
			return true;
		}
	}
	
	void OnTwitterButton()
	{
		DoPost(Analytics.SocialNetwork_e.Twitter);		
	}
	
	void OnFacebookButton()
	{
		DoPost(Analytics.SocialNetwork_e.Facebook);	
	}
	
	private void DoPost(Analytics.SocialNetwork_e network)
	{
		if (!IsInternetConnected())
		{
			return;	
		}
		
		if (!m_bPostScreenShot)
		{			
			SocialNetwork.S_Instance().Post(m_postingText, network, false);		
		}
		else
		{
			SocialNetwork.S_Instance().PostScreenshot(m_postingText, m_screenshotFilepath, network, m_postCompleteDelegate);					
		}		
	}
	
	private void ShowLogoutDialog(Analytics.SocialNetwork_e network)
	{		
		// The callback name passed to the dialog decides which logout runs once the player
		// confirms.
		if (network == Analytics.SocialNetwork_e.Facebook)
		{
			confirmPopup.BringUpDialog("SOCIAL_DEAUTHENTICATE_APP",
				gameObject, 
				"OnFBLogoutConfirmed");
		}		
		else if (network == Analytics.SocialNetwork_e.Twitter)
		{
			confirmPopup.BringUpDialog("SOCIAL_DEAUTHENTICATE_APP",
				gameObject, 
				"OnTwitterLogoutConfirmed");
		}
		
		gameState.FrontEnd.PushPopup(confirmPopup.name);
	}
	
	private void OnFBLogoutConfirmed()
	{
		// The confirm popup is dismissed before the logout call.
		gameState.FrontEnd.DismissPopup();
		OnlineServices.Instance.FacebookLogout();
	}
	
	private void OnTwitterLogoutConfirmed()
	{
		gameState.FrontEnd.DismissPopup();
		OnlineServices.Instance.TwitterLogout();
	}
}
