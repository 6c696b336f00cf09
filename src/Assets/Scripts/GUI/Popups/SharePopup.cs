/*
 * Lets the player post a message, or a message with a screenshot, to Facebook or Twitter, and
 * shows gift badges for the first-login bucks and the per-post credits. ShowPopup and
 * ShowPopupWithImageShare set static fields and push the popup. Each activation clears the
 * just-posted flags, and SyncChildren redraws the badges from the profile. Facebook posts at once,
 * while Twitter first goes through TwitterConfirmPopup so the text can be edited. Handlers for the
 * social login and post events, subscribed in Awake, grant the rewards and redraw the badges.
 */
using UnityEngine;
using static Analytics;

public class SharePopup : BasicPopup {
	public delegate void OnConfirmedDelegate();

	public NotificationPopup notificationPopup;
	public UILabel subtitleLabel;
	public TwitterConfirmPopup confirmPopup;

	private OnConfirmedDelegate onConfirmed;

	// These variables are necessary because OnBecameActive is called twice per push popup 
    // call, and thus any variables passed into ShowPopup() would be lost
    private static bool m_showGiftFacebook   = true;
    private static bool m_showGiftTwitter    = true;
    private static bool m_shareImage;
    private static string m_customShareMessage;
    private static string m_screenshotFilepath;
    private static SocialNetwork.PostCompleteDelegate m_postCompleteDelegate;

    /// <summary>
    /// These are found by global object name in Awake and are null if the objects are absent, so
    /// every use checks for null.
    /// </summary>
    private GameObject m_giftAlertFacebookBucks;
	private GameObject m_giftAlertFacebookCredits;
	private GameObject m_giftAlertTwitterBucks;
	private GameObject m_giftAlertTwitterCredits;

	/// <summary>
	/// Set when a post completes on that network and cleared on each activation; while a flag is
	/// set, that network's badges stay hidden.
	/// </summary>
	private bool m_justPostedToFacebook = false;
	private bool m_justPostedToTwitter = false;
	
	/// <summary>
	/// Captured when a post starts and only checked for null later; the credits themselves go to
	/// the current GameState.PlayState.
	/// </summary>
	private IPlayState m_cachedPlaystate = null;

	protected override void Awake()
	{
		m_giftAlertFacebookBucks = GameObject.Find("GiftAlertFacebookBucks");
		m_giftAlertFacebookCredits = GameObject.Find("GiftAlertFacebookCredits");
		m_giftAlertTwitterBucks = GameObject.Find("GiftAlertTwitterBucks");
		m_giftAlertTwitterCredits = GameObject.Find("GiftAlertTwitterCredits");

		SocialNetwork.OnEventSocialLoginComplete += OnEventSocialLoginComplete;
		SocialNetwork.OnEventSocialPostComplete += OnEventSocialPostComplete;

		base.Awake();
	}

	public static void ShowPopup(
            FrontEnd fe, 
            string customShareMessage, 
            bool showGiftFacebook, 
            bool showGiftTwitter
        )
    {
        // Image fields left over from an earlier image share are not cleared, but they are ignored
        // while m_shareImage is false.
        m_shareImage            = false;
        m_customShareMessage    = customShareMessage;
        m_showGiftFacebook      = showGiftFacebook;
        m_showGiftTwitter       = showGiftTwitter;
        fe.PushPopup("SharePopup", true);
	}

    public static void ShowPopupWithImageShare(
            FrontEnd fe, 
            string customShareMessage, 
            string screenshotFilepath, 
            SocialNetwork.PostCompleteDelegate postCompleteDelegate,
            bool showGiftFacebook, 
            bool showGiftTwitter
        )
    {
        m_shareImage            = true;
        m_customShareMessage    = customShareMessage;
        m_screenshotFilepath    = screenshotFilepath;
        m_postCompleteDelegate  = postCompleteDelegate;
        m_showGiftFacebook      = showGiftFacebook;
        m_showGiftTwitter       = showGiftTwitter;
        fe.PushPopup("SharePopup", true);
    }

	override protected void OnBecameActive() {
		m_justPostedToFacebook = false;
		m_justPostedToTwitter = false;
		SyncChildren();
	}

	/// <summary>
	/// Finds the FrontEnd and the popup by name on every access.
	/// </summary>
	public static SharePopup s_instance {
		get {
			FrontEnd fe = GameObject.Find ("FrontEnd").GetComponent<FrontEnd>();
			return fe.FindPopup("SharePopup") as SharePopup;
		}
	}

	private void SyncChildren() 
    {
		FrontEnd fe = GameObject.Find ("FrontEnd").GetComponent<FrontEnd>();
		UserProfile userProfile = fe.Game.State.Profile;

		// initial state for gift bucks
		if(m_giftAlertFacebookBucks != null) 
        {
			// Each badge is hidden and its labels are filled in first; the condition below then
			// shows at most one badge of the Facebook pair.
			m_giftAlertFacebookBucks.SetActive(false);
            // The true argument includes inactive children, which is needed because the badge was
            // just deactivated.
            UILabel[] labels = m_giftAlertFacebookBucks.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel label in labels)
            {
                label.text = RewardMechanics.BucksForSocialLogin.ToString();
            }
		}

		// initial state for gift credits
		if(m_giftAlertFacebookCredits != null) 
        {
			m_giftAlertFacebookCredits.SetActive(false);
            
            UILabel[] labels = m_giftAlertFacebookCredits.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel label in labels)
            {
                label.text = RewardMechanics.CreditsForSocialPost.ToString();
            }
		}

        // A profile that has never logged in to Facebook sees the bucks badge, and one that has
        // sees the credits badge. Both stay hidden after a post in this activation or when the
        // caller turned the gift off.
        if(    m_giftAlertFacebookCredits  != null 
            && m_giftAlertFacebookBucks    != null 
            && !m_justPostedToFacebook 
            && m_showGiftFacebook
 		)
        {
			m_giftAlertFacebookBucks.SetActive(!userProfile.socialHasLoggedInToFacebook);
			m_giftAlertFacebookCredits.SetActive(userProfile.socialHasLoggedInToFacebook);
		}

		if(m_giftAlertTwitterBucks != null) 
        {
			m_giftAlertTwitterBucks.SetActive(false);
            
            UILabel[] labels = m_giftAlertTwitterBucks.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel label in labels)
            {
                label.text = RewardMechanics.BucksForSocialLogin.ToString();
            }
		}

		if(m_giftAlertTwitterCredits != null) 
        {
			m_giftAlertTwitterCredits.SetActive(false);
            
            UILabel[] labels = m_giftAlertTwitterCredits.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel label in labels)
            {
                label.text = RewardMechanics.CreditsForSocialPost.ToString();
            }
		}

        // The same rule applies to Twitter, driven by the Twitter login flag.
        if(    m_giftAlertTwitterBucks     != null 
            && m_giftAlertTwitterCredits   != null 
            && !m_justPostedToTwitter
            && m_showGiftTwitter
  		)
        {
			m_giftAlertTwitterBucks.SetActive(!userProfile.socialHasLoggedInToTwitter);
			m_giftAlertTwitterCredits.SetActive(userProfile.socialHasLoggedInToTwitter);
		}
	}

	private void OnButtonTwitter()
    {
		// The confirm popup calls TwitterPost with the possibly edited text, which then replaces
		// the stored message.
		confirmPopup.Show(TwitterPost, m_customShareMessage);
	}

	private void TwitterPost(string textToPost)
	{
		// We should be confirming the new text will fit... but we're not.
		m_customShareMessage = textToPost;
		DoPost (SocialNetwork_e.Twitter);
	}

	private void OnButtonFacebook()
    {
        DoPost (SocialNetwork_e.Facebook);
	}
	
	private bool IsInternetConnected()
	{
		return (Application.internetReachability != NetworkReachability.NotReachable);
	}

	private void DoPost(SocialNetwork_e network)
	{
		// The play state is cached before the connectivity check, so it is updated even when
		// nothing is posted.
		m_cachedPlaystate = GameState.PlayState;
		// With no connection the method simply returns, without posting or showing any message.
		if (!IsInternetConnected()) return;

        if(!m_shareImage)
        {
            SocialNetwork.S_Instance().Post(m_customShareMessage, network, false);
        }
        else
        {
            // The completion delegate is passed along only on the image path.
            SocialNetwork.S_Instance().PostScreenshot(m_customShareMessage, m_screenshotFilepath, network, m_postCompleteDelegate);
        }
	}

	public void SetSubtitleLabel(string label)
	{
		subtitleLabel.text = label;
	}

	private void OnEventSocialLoginComplete(SocialNetwork_e network) 
	{
		DebugOut.Log("*(_)************(_)*SOCIAL LOGIN COMPLETE*(_)************(_)*");
		FrontEnd fe = GameObject.Find ("FrontEnd").GetComponent<FrontEnd>();
		UserProfile userProfile = fe.Game.State.Profile;

		// The logged-in flag makes the login bucks a one-time award for each network on each
		// profile: a later login finds the flag already true and adds nothing.
		if (network == SocialNetwork_e.Facebook && !userProfile.socialHasLoggedInToFacebook) 
		{
			userProfile.AddBucks( RewardMechanics.BucksForSocialLogin );
			userProfile.socialHasLoggedInToFacebook = true;
			userProfile.Save();
		}

		if (network == SocialNetwork_e.Twitter && !userProfile.socialHasLoggedInToTwitter) 
		{
			userProfile.AddBucks( RewardMechanics.BucksForSocialLogin );
			userProfile.socialHasLoggedInToTwitter = true;
			userProfile.Save();
		}

		SyncChildren ();
	}

	private void OnEventSocialPostComplete(SocialNetwork_e network, Analytics.SocialActions_e action) 
	{
		DebugOut.Log("*(_)************(_)*SOCIAL POST COMPLETE*(_)************(_)*");
		// Running the login handler first grants any login bucks that were not granted yet, and
		// the profile flag prevents a double award.
		OnEventSocialLoginComplete(network);		// login complete should be called just in case

		// Any network other than Facebook is treated as Twitter here.
		if(network == SocialNetwork_e.Facebook) 
        {
			m_justPostedToFacebook = true;
		} 
        else 
        {
			m_justPostedToTwitter = true;
		}

		if(m_cachedPlaystate != null) 
        {
			if(    network == SocialNetwork_e.Facebook 
                && m_showGiftFacebook
            )
            {
                // Clearing the static gift flag limits post credits to one per network until the
                // next ShowPopup call sets the flag again. For example, two Facebook posts in a
                // row earn CreditsForSocialPost only once.
                GameState.PlayState.AddCredits(RewardMechanics.CreditsForSocialPost);
                m_showGiftFacebook = false;
            }
			
            if(    network == SocialNetwork_e.Twitter
                && m_showGiftTwitter
            )
            {
                GameState.PlayState.AddCredits(RewardMechanics.CreditsForSocialPost);
                m_showGiftTwitter = false;
			}
		}
        else
        {
			DebugOut.LogError("Playstate NULL could not award credits.");
		}
		
		SyncChildren ();
	}
	
	/// <summary>
	/// Confirm closes the popup through the base back handling.
	/// </summary>
	private void OnConfirmButtonClick()
	{
		OnBackButton();
	}
}
