/*
 * A single persistent entry point the game calls for Facebook and Twitter login, logout and
 * posting. Awake keeps the first instance across scene loads and destroys later duplicates. It
 * also adds one Twitter and one Facebook service component to the same GameObject. Every method
 * then forwards to those components, passing along the caller's success and failure delegates.
 */
using UnityEngine;
using System.IO;

public class OnlineServices : MonoBehaviour
{
	public delegate void ActionComplete();

	public static OnlineServices Instance { get; private set; }

	TwitterServices m_twitter;
	FacebookServices m_faceBook;
	
	void Awake()
	{		
		if (Instance != null)
		{
			// Destroying the whole GameObject also removes the duplicate's components. The return
			// stops the duplicate from overwriting Instance.
			DestroyImmediate(gameObject);
			return;
		}
		
		Instance = this;
		DontDestroyOnLoad(this);
		
		// The components are created here, so every method below relies on Awake having run on the
		// kept instance.
		m_twitter = gameObject.AddComponent<TwitterServices>();
		m_faceBook = gameObject.AddComponent<FacebookServices>();
	}
	
	#region Interface
	//
	// The game should call this function when it wants to post something on behalf of the user and no further offline required
	//
	public void AutoPostOnBehalfOfUser(string whatToPost, ActionComplete success, ActionComplete failed)
	{
		// The same success and failure delegates are handed to both services, Facebook first.
		m_faceBook.Post(whatToPost, true, success, failed);
		m_twitter.Post(whatToPost, true, success, failed);
	}	
	
    #region facebook
	public void FacebookLogin(ActionComplete success, ActionComplete failure)
	{
		m_faceBook.Login(success, failure, string.Empty);
	}
	
    public bool FacebookIsLoggedIn()
	{
	    // Login state is read from the Facebook SDK directly, whereas Twitter's comes from a field
	    // on its service component.
	    return FB.IsLoggedIn;
	}
	
	public void FacebookLogout()
	{
	    m_faceBook.Logout();
	}
	#endregion
	
    #region Twitter
	public void TwitterLogin(ActionComplete success, ActionComplete failure)
	{
	    m_twitter.Login(success, failure);
	}

    public bool TwitterIsLoggedIn()
	{
	    return m_twitter.m_bLoggedIn;
	}
	
	public void TwitterLogout()
	{
	    m_twitter.Logout();
	}
	#endregion
	
	
	public void UserComposedPostFacebook(ActionComplete success, ActionComplete failure)
	{
		// Passes an empty message with false for the flag that AutoPostOnBehalfOfUser sets to
		// true.
		m_faceBook.Post("", false, success, failure);
	}
	
	public void UserComposedPostFacebook(string message, string link, ActionComplete success, ActionComplete failure)
	{
		m_faceBook.PostLink(message, link, success, failure);
	}
	
	public void UserComposedPostTwitter(string message, ActionComplete success, ActionComplete failure)
	{
		m_twitter.Post(message, false, success, failure);
	}	
	
	public void PostScreenshot(string message, string screenshotFilepath, Analytics.SocialNetwork_e network, ActionComplete success, ActionComplete failure)
	{
		// If the file is missing, or the network is neither Facebook nor Twitter, nothing happens,
		// and this method calls neither delegate.
		if(File.Exists(screenshotFilepath))
		{
			if(network == Analytics.SocialNetwork_e.Facebook)
			{
				// Facebook receives the file's bytes, read synchronously here, while Twitter
				// receives only the path.
				m_faceBook.PostScreenshot(message, File.ReadAllBytes(screenshotFilepath), success, failure);
			}
			else if(network == Analytics.SocialNetwork_e.Twitter)
			{
				m_twitter.PostScreenshot(message, screenshotFilepath, success, failure);
			}
		}
	}
	#endregion
	
	#region helpers
	#endregion
}
