/*
 * Singleton MonoBehaviour that fronts Facebook and Twitter login, logout and posting. It hands the
 * network calls to OnlineServices and reports results through the static
 * OnEventSocialLoginComplete and OnEventSocialPostComplete events. Two nested permission holders
 * keep per-network flags, act as the callback targets passed to OnlineServices, and refresh those
 * flags from the login state after login, logout or failure. A coroutine started in Awake checks a
 * pending-action queue every second and replays queued text posts as direct posts when the
 * network's retry flag allows. Only one screenshot callback is kept, so a second PostScreenshot
 * replaces the first caller's.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;

public partial class SocialNetwork : MonoBehaviour
{
	public delegate void PostCompleteDelegate(bool success);
	public delegate void LoginCompleteDelegate();

    #region class - SocialInteraction
    /// <summary>
    /// An immutable record of one queued action; its values are set only through the constructor.
    /// </summary>
    class SocialInteraction
    {
        public SocialInteraction(Analytics.SocialActions_e _action, Analytics.SocialNetwork_e _network, string _text, string _imageFilepath)
        {
            Action = _action;
            SocialNetwork = _network;
            StringData = _text;
            StringImageFilepath = _imageFilepath;
        }
        
        public Analytics.SocialNetwork_e SocialNetwork { get; private set; }
        public Analytics.SocialActions_e Action { get; private set; }
        public string StringData { get; private set; }
        public string StringImageFilepath { get; private set; }
    }
    #endregion

    /// <summary>
    /// Receives Facebook login, reauthorise and post results. The success callbacks are static, so
    /// one pending callback is shared across instances.
    /// </summary>
    class FBPermissions
    {
        public static System.Action loginSuccessCallback;
        public static System.Action reauthorizeSuccessCallback;
		public bool m_hasPublishPermission;
		public bool m_hasPublishActions;
		public bool m_hasReadPermission;
		public bool m_retryAllowed;
		public bool m_receivedRefresh;

        public FBPermissions()
        {
            m_receivedRefresh = true;
        }

        /// <summary>
        /// Turns off replay of queued Facebook actions, then resyncs the flags with the current
        /// login state.
        /// </summary>
        public void LoginFailed()
        {
            DebugOut.Log("FB log-in failed");
            m_retryAllowed = false;
            RefreshFBPermissions();
        }

        public void ReAuthFailed(P31Error error)
        {
            DebugOut.Log("FB ReAuth failed: " + error);
            m_retryAllowed = false;
            RefreshFBPermissions();
        }

		public void OnLoginSuccessful()
        {
            DebugOut.Log("FACEBOOK EVENT login success");
            RefreshFBPermissions();

			if (SocialNetwork.OnEventSocialLoginComplete != null)
            	SocialNetwork.OnEventSocialLoginComplete.Invoke(Analytics.SocialNetwork_e.Facebook);

            // The caller's callback fires once and is then cleared, so a later success without a
            // new Login call notifies no caller.
            if (loginSuccessCallback != null)
            {
                loginSuccessCallback.Invoke();
                loginSuccessCallback = null;
            }
        }

		public void OnReauthorizeSuccessful()
		{
            DebugOut.Log("FACEBOOK EVENT reauthorize success");
            RefreshFBPermissions();

            if (reauthorizeSuccessCallback != null)
            {
                reauthorizeSuccessCallback.Invoke();
                reauthorizeSuccessCallback = null;
            }
        }

        public void PostSucceeded()
        {
            DebugOut.Log("FACEBOOK EVENT post success");
			if (SocialNetwork.OnEventSocialPostComplete != null)
            	SocialNetwork.OnEventSocialPostComplete.Invoke(Analytics.SocialNetwork_e.Facebook, Analytics.SocialActions_e.PostText);
        }

        public void RefreshFBPermissions(string str)
        {
            RefreshFBPermissions();
        }

        /// <summary>
        /// Needs both a live login and the publish-actions flag. That flag starts false and is set
        /// only by RefreshFBPermissions, so this returns false until a refresh sees a login.
        /// </summary>
        public bool CanPost()
        {
            // first, check the login
            if(!OnlineServices.Instance.FacebookIsLoggedIn())
                return false;

            if (m_hasPublishActions == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The flags follow the login state alone: all three are true when logged in. Otherwise
        /// publish permission and publish actions are set false, and read permission stays false
        /// from its reset at the top.
        /// </summary>
        public void RefreshFBPermissions()
        {
			m_receivedRefresh = true;

            m_hasReadPermission = false;

            if (OnlineServices.Instance.FacebookIsLoggedIn())
            {
                m_hasPublishPermission = true;
				m_hasPublishActions = true;
                m_hasReadPermission = true;

                DebugOut.Log("---- Facebook publish permission = " + m_hasPublishPermission);
                DebugOut.Log("---- Facebook publish actions = " + m_hasPublishActions);
            }
            else
            {
                DebugOut.Log("---- Facebook session is invalid!!!!!!");
                m_hasPublishPermission = false;
                m_hasPublishActions = false;
            }
        }
    }

	/// <summary>
	/// Receives Twitter results. Its static loginSuccessCallback is invoked on each login success
	/// and, unlike the Facebook one, is not cleared here.
	/// </summary>
	class TwitterPermissions
	{
		public static System.Action loginSuccessCallback;
		public bool m_bLoggedIn;
		public bool m_retryAllowed;
		public bool m_receivedRefresh;
		public bool m_bWaitingForLogin;

		public TwitterPermissions()
		{
			m_bLoggedIn = false;
			m_receivedRefresh = true;
		}

		public void LoginFailed(string error)
		{
			m_bWaitingForLogin = false;
			DebugOut.Log("Twitter Login failed: " + error);
			m_retryAllowed = false;
			RefreshTwitterPermissions(error);
		}

		public void LoginSucceeded(string details)
		{
			DebugOut.Log("++++ SOCIAL - twitter login successful");
			m_bWaitingForLogin = true;
			RefreshTwitterPermissions();

			if (SocialNetwork.OnEventSocialLoginComplete != null)
            	SocialNetwork.OnEventSocialLoginComplete.Invoke(Analytics.SocialNetwork_e.Twitter);

            if (loginSuccessCallback != null) {
                loginSuccessCallback.Invoke();
            }
		}

		public void PostSucceeded()
		{
			DebugOut.Log("TWITTER EVENT post success");
			if (SocialNetwork.OnEventSocialPostComplete != null)
            	SocialNetwork.OnEventSocialPostComplete.Invoke(Analytics.SocialNetwork_e.Twitter, Analytics.SocialActions_e.PostText);
		}

		public void PostFailed()
		{
			DebugOut.Log("Twitter post failed");
		}

		public void RefreshTwitterPermissions(string error)
		{
			RefreshTwitterPermissions();
		}

		public void RefreshTwitterPermissions()
		{
			m_receivedRefresh = true;

			// Copies the login state as it is at refresh time; it is not updated again until the
			// next refresh.
			m_bLoggedIn = TwitterCombo.isLoggedIn();
		}
	}

    /// <summary>
    /// Prefixed to the text of every tweet posted by Post.
    /// </summary>
    private const string AT_USER = "";
    /// <summary>
    /// Seconds the pending-action coroutine waits between queue checks.
    /// </summary>
    private const float PENDING_UPDATE_DELAY = 1f;

    private static SocialNetwork s_instance = null;

	private readonly bool disableOtherNetworks = true;

    private FBPermissions m_fbPermissions;
	private TwitterPermissions m_twitterPermissions;
    private bool m_bTriedAskingThisSession = false;

    private List<SocialInteraction> m_pendingSocialActions;

    public static Action<Analytics.SocialNetwork_e> OnEventSocialLoginComplete;
    public static Action<Analytics.SocialNetwork_e, Analytics.SocialActions_e> OnEventSocialPostComplete;

    private PostCompleteDelegate screenshotPosted;

    public static SocialNetwork S_Instance()
    {
        return s_instance;
    }

    /// <summary>
    /// Reads the Facebook SDK's login state directly, while CanPost and RefreshFBPermissions ask
    /// OnlineServices.
    /// </summary>
    public bool IsFacebookSignedIn
    {
        get { return FB.IsLoggedIn; }
    }

    public bool IsTwitterSignedin
    {
        get { return OnlineServices.Instance.TwitterIsLoggedIn(); }
    }

    /// <summary>
    /// The permission holders and the queue are created before StartCoroutine because
    /// ProcessPending reads the queue in its first step, which runs during this call. A later
    /// instance's Awake replaces s_instance.
    /// </summary>
    private void Awake()
    {
        s_instance = this;

        DebugOut.Log("Setting up permissions");
        m_fbPermissions = new FBPermissions();
        m_twitterPermissions = new TwitterPermissions();
        m_bTriedAskingThisSession = false;

        m_pendingSocialActions = new List<SocialInteraction>();

        StartCoroutine(ProcessPending());

        DebugOut.Log("Socail network constructor complete");
    }

    /// <summary>
    /// Networks other than Facebook and Twitter are ignored, and onLoginComplete is never called
    /// for them.
    /// </summary>
    public void Login(Analytics.SocialNetwork_e network, Action onLoginComplete)
    {
        if (network == Analytics.SocialNetwork_e.Facebook)
        {
            LoginForFacebook(onLoginComplete);
        }
        else if (network == Analytics.SocialNetwork_e.Twitter)
        {
            LoginForTwitter(onLoginComplete);
        }
    }

    public void Logout(Analytics.SocialNetwork_e network)
    {
        if (network == Analytics.SocialNetwork_e.Facebook)
        {
            LogoutForFacebook();
        }
        else if (network == Analytics.SocialNetwork_e.Twitter)
        {
            LogoutForTwitter();
        }
        
    }

    /// <summary>
    /// Logs errors only; a successful image post does nothing here.
    /// </summary>
    private void CompletionHandlerImage(string error, object result)
    {
        if (error != null)
        {
            DebugOut.LogError(error);
            return;
        }
    }

    /// <summary>
    /// A Hashtable result with an "id" is tracked with its derived post link. A non-Hashtable
    /// result is tracked with a null link. A Hashtable without "id" is not tracked at all.
    /// </summary>
    private void CompletionHandlerText(string error, object result)
    {
        if (error != null)
        {
            DebugOut.LogError(error);
            return;
        }

        
        Hashtable hash = result as Hashtable;
        if (hash != null)
        {
            if (hash.ContainsKey("id"))
            {
                string link = GetFBLinkFromID(hash["id"] as string);

                Analytics.S_Instance().TrackSocialInteraction(Analytics.SocialNetwork_e.Facebook, Analytics.SocialActions_e.PostText, link);

            }
        }
        else    // no image was uploaded, so the callback for the graph request will be called with a null value for result
        {
            Analytics.S_Instance().TrackSocialInteraction(Analytics.SocialNetwork_e.Facebook, Analytics.SocialActions_e.PostText, null);
        }
        
    }

    /// <summary>
    /// An id with exactly one underscore, such as "123_456", becomes a posts path with 123 as the
    /// account and 456 as the post. An id with no underscore, or with several, is returned
    /// unchanged.
    /// </summary>
    private string GetFBLinkFromID(string id)
    {
        // this should be in the format of accountID_postID
        // slit by '_' then turn into :   www.facebook.com/<account id>/posts/<post id>"

        string[] seperated = id.Split('_');
        if (seperated != null && seperated.Length == 2)
        {
            string accountID = seperated[0];
            string postID = seperated[1];
            return "www.facebook.com/" + accountID + "/posts/" + postID;
        }
        return id;
    }

    /// <summary>
    /// Direct Facebook posts publish the message with the store link appended and show no composer.
    /// Otherwise the user composes the post, with the message and link passed separately. Twitter
    /// always uses the composer, and its interaction is tracked before the post is attempted. Other
    /// networks are ignored.
    /// </summary>
    public void Post(string message, Analytics.SocialNetwork_e network, bool bDirectPost)
    {
        DebugOut.Log("Social Network post called with: " + message + ": on network : " + network.ToString());
        if (network == Analytics.SocialNetwork_e.Facebook)
        {
            DebugOut.Log("++++ SOCIAL - Facebook doing the post!");

            if (bDirectPost)
            {
                DebugOut.Log("Is direct post");
                OnlineServices.Instance.AutoPostOnBehalfOfUser(message + " " + GetStoreLink(), m_fbPermissions.PostSucceeded, null);
            }
            else
            {
                OnlineServices.Instance.UserComposedPostFacebook(message, GetStoreLink(), m_fbPermissions.PostSucceeded, null);
            }

        }
        else if (network == Analytics.SocialNetwork_e.Twitter)
        {
			Analytics.S_Instance().TrackSocialInteraction(network, Analytics.SocialActions_e.PostText, string.Empty);
            DebugOut.Log("++++ SOCIAL - Twitter doing the post!");
            OnlineServices.Instance.UserComposedPostTwitter(AT_USER + message + " " + GetStoreLink(), m_twitterPermissions.PostSucceeded, m_twitterPermissions.PostFailed);
        }
    }

    public void PostScreenshot(string message , string screenshotFilepath, Analytics.SocialNetwork_e network, PostCompleteDelegate postCompleteCallback)
    {
        // A missing file reports failure at once and leaves the stored callback untouched.
        if (System.IO.File.Exists(screenshotFilepath) == false)
        {
            postCompleteCallback(false);
            DebugOut.Log("++++ SOCIAL - Could not find image at location: " + screenshotFilepath);
            return;
        }

        screenshotPosted = postCompleteCallback;
        OnlineServices.Instance.PostScreenshot(message, screenshotFilepath, network, ScreenshotCompleteSuccess, ScreenshotCompleteFailure);
    }

    private void ScreenshotCompleteSuccess()
    {
        if(screenshotPosted != null)
            screenshotPosted(true);
    }

    private void ScreenshotCompleteFailure()
    {
        if(screenshotPosted != null)
            screenshotPosted(false);
    }

    public string GetStoreLink()
    {
            return @"http://share.example/manager";
    }

    /// <summary>
    /// The callback is stored statically before login starts so OnLoginSuccessful can fire it. A
    /// second call before success overwrites it.
    /// </summary>
    void LoginForFacebook(Action onLoginComplete)
    {
        FBPermissions.loginSuccessCallback = onLoginComplete;
        OnlineServices.Instance.FacebookLogin(m_fbPermissions.OnLoginSuccessful, m_fbPermissions.LoginFailed);
    }

    /// <summary>
    /// The flags are refreshed after logout so that CanPost reflects it.
    /// </summary>
    void LogoutForFacebook()
    {
        OnlineServices.Instance.FacebookLogout();
		m_fbPermissions.RefreshFBPermissions();
    }

    void LogoutForTwitter()
    {
        OnlineServices.Instance.TwitterLogout();
        m_twitterPermissions.RefreshTwitterPermissions();
    }

    /// <summary>
    /// Unknown networks never allow a retry.
    /// </summary>
    bool RetryAllowed(Analytics.SocialNetwork_e network)
    {
        if (network == Analytics.SocialNetwork_e.Facebook)
        {
            return m_fbPermissions.m_retryAllowed;
        }
        else if (network == Analytics.SocialNetwork_e.Twitter)
        {
            return m_twitterPermissions.m_retryAllowed;
        }

        return false;
    }

    /// <summary>
    /// The queue is copied and cleared before processing, so actions queued during a pass wait for
    /// the next one instead of changing the list being iterated. Actions whose network refuses a
    /// retry are dropped, not queued again. Only PostText is replayed.
    /// </summary>
    IEnumerator ProcessPending()
    {
        while (true)
        {
            if (m_pendingSocialActions.Count > 0)
            {
                List<SocialInteraction> toProcess = new List<SocialInteraction>(m_pendingSocialActions);
                m_pendingSocialActions.Clear();

                foreach (SocialInteraction si in toProcess)
                {
                    DebugOut.Log("Performing pending social action: " + si.SocialNetwork);
                    if (RetryAllowed(si.SocialNetwork))
                    {
                        switch (si.Action)
                        {
                            case Analytics.SocialActions_e.PostText:
                                Post(si.StringData, si.SocialNetwork, true);
                                break;
                            case Analytics.SocialActions_e.PostPicture:
                                DebugOut.LogError("SOCIAL: Post image retry not implemented");
                                break;
                        }
                    }
                }
            }

            yield return new WaitForSeconds(PENDING_UPDATE_DELAY);
        }
    }
}
