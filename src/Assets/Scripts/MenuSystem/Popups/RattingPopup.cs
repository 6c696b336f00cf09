using UnityEngine;

public class RatingPopup : BasicPopup
{
	bool showThisSession = true;
	
	public void ShowIfJustified()
	{
		UserProfile userProfile = GameState.Profile;

		if (userProfile.playerLevel < 2)
		{
			return;
		}
		
		if (!showThisSession)
		{
			return;
		}
		
		if (userProfile.playerHasRatedGame)
		{
			return;
		}
		
		frontEnd.PushPopup(base.name, true);
	}
	
	public void ShowTest()
	{
		frontEnd.PushPopup(base.name, true);
	}

	protected override void OnBecameActive()
	{
		base.OnBecameActive();
	}
	
	void OnRateNowButton()
	{
		string theURL = string.Empty;
#if UNITY_ANDROID
		theURL = "market://details?id=com.melravia.elbetia.manager";
#elif UNITY_IPHONE
		theURL = "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID";
#endif
		Application.OpenURL(theURL);
		
		UserProfile userProfile = GameState.Profile;
		userProfile.playerHasRatedGame = true;
		userProfile.Save();
		
		DismissSelf();
	}

	public override void OnBackButton()
	{
		base.OnBackButton();
		showThisSession = false;
	}
}
