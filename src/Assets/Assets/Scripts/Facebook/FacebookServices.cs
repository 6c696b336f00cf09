using UnityEngine;
using System.Collections;

/// <summary>
/// Logic for posting to and logging to Facebook from mobile phones.
/// </summary>
public class FacebookServices : MonoBehaviour {
  private bool m_attemptedLogin = false;						//Users can deny our login attempt, we don't have to keep trying.
  private bool m_attemptingLogin = false;						//Login attempt are async, so have to wait for a callback

  private OnlineServices.ActionComplete loginSuccess;
  private OnlineServices.ActionComplete loginFailure;
  
  private OnlineServices.ActionComplete postSuccess;
  private OnlineServices.ActionComplete postFailure;
  
  private OnlineServices.ActionComplete screenshotSuccess;
  private OnlineServices.ActionComplete screenshotFailure;

  /// <summary>
  /// Awake runs before any Start, so init has begun before other scripts call into this class.
  /// </summary>
  private void Awake()
  {   
    //start FB
    FB.Init(OnInitComplete, null);
  }
  

  /// <summary>
  /// Is called once init has completed
  /// </summary>
  private void OnInitComplete()
  {
    Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
    if(FB.IsLoggedIn) {

    }
  }

  /// <summary>
  /// Allow the user to login
  /// </summary>
	/// <param name="success">The callback function to use if the login succeeds</param>
	/// <param name="failure">The callback function to use if the login fails</param>
	/// <param name="loginParams">A string describing the permissions required</param>
	public void Login(OnlineServices.ActionComplete success, OnlineServices.ActionComplete failure, string loginParams = "")
	{
    
    loginSuccess = success;
    loginFailure = failure;

    m_attemptingLogin = true;

    // Asynchronous. LoginCallback clears m_attemptingLogin when the SDK responds.
    FB.Login(loginParams, LoginCallback);
	}

  /// <summary>
  /// Logout the user
  /// Should be used very sparingly as it can fail if midway through a login that has not completed.
  /// </summary>
  public void Logout()
  {
    // Resetting m_attemptedLogin lets the next post prompt for login again.
    m_attemptedLogin = false;
    m_attemptingLogin = false;
    FB.Logout();
  }

  /// <summary>
  /// Login action results here
  /// </summary>
  /// <param name="result">The result from the FB SDK</param>
  private void LoginCallback(FBResult result)
  {
    // Set before branching, so an error or a cancel also counts as attempted and stops
    // PostLinkInternal from asking again.
    m_attemptedLogin = true;		//Note that we previously attempted a login
    
    if( result.Error != null )				//Login failed due to error
    {
      DebugOut.LogWarning("Facebook login failed: " + result.Error);

      if (loginFailure != null) { loginFailure(); }
    }
    else if (!FB.IsLoggedIn)				//Login failed because the user cancelled
    {
      DebugOut.LogWarning("Facebook login finished but user is not logged in - probably user cancelled");

      if (loginFailure != null) { loginFailure(); }
    }
    else									//Login succeeded
    {
      if (loginSuccess != null) { loginSuccess(); }
    }
    
    // Cleared only after the callbacks have run, so a callback still sees the attempt as in
    // progress.
    m_attemptingLogin = false;
  }

  /// <summary>
  /// Post a simple message with a link to the Facebook feed.
  /// </summary>
  /// <param name="message"></param>
  /// <param name="link"></param>
  /// <param name="success">The callback function to use if the post succeeds</param>
  /// <param name="failure">The callback function to use if the post fails</param>
  public void PostLink(string message, string link, OnlineServices.ActionComplete success, OnlineServices.ActionComplete failure)
  {
    // These are shared fields. If a second post starts before the first PostResult arrives, both
    // results go to the second caller's callbacks.
    postSuccess = success;
    postFailure = failure;
    
    StartCoroutine(PostLinkInternal(message, link));
  }

  /// <summary>
  /// Post a message with a link to the Facebook feed.
  /// </summary>
  /// <param name="message">The message to display on the feed</param>
  /// <param name="link">A URL to link to</param>
  /// <returns></returns>
  private IEnumerator PostLinkInternal(string message, string link)
  {
    DebugOut.Log("Posting a link!");
    
    // Logs in only once per session. If the user denied the first attempt, later calls go straight
    // to the not-logged-in branch.
    if (!FB.IsLoggedIn && !m_attemptedLogin)
    {
      DebugOut.Log("Logging in");
      
      // Passing null replaces any callbacks a caller gave Login. This coroutine reads the outcome
      // from FB.IsLoggedIn after the wait instead.
      Login(null, null, string.Empty);
      
      // Polls every 2 seconds, so the post can start up to 2 seconds after login completes. The
      // wait ends only when LoginCallback clears m_attemptingLogin.
      while (m_attemptingLogin)
      {
        yield return new WaitForSeconds(2f);
      }
    }
    
    if (FB.IsLoggedIn)
    {
      DebugOut.Log("Posting to feed");

      string messageToType = message;
      
      //Contact Facebook to make the post.
      FB.Feed(string.Empty, link, "ELBETIA Manager", messageToType, " ", "http://static.manager.example/mobile/manager_logo.png", string.Empty, string.Empty, string.Empty, string.Empty, null, PostResult);
    }
    else
    {
      ThrowNotLoggedInError();
    }
  }

  /// <summary>
  /// Post a message to the Facebook feed
  /// </summary>
  /// <param name="whatToPost">The message to post</param>
  /// <param name="autoPost">If true, post the message encoded within the link</param>
  /// <param name="success">The callback function to use if the post succeeds</param>
  /// <param name="failure">The callback function to use if the post fails</param>
  public void Post(string whatToPost, bool autoPost, OnlineServices.ActionComplete success, OnlineServices.ActionComplete failure)
  {
    postSuccess = success;
    postFailure = failure;

    StartCoroutine(PostInternal(whatToPost, autoPost));
  }

	/// <summary>
	/// Post an update to Facebook.
	/// </summary>
	/// <param name="whatToPost">The update to post</param>
	/// <param name="autoPost">If true, this is an auto-post, and this link will take us to a custom splash screen for Facebook auto-post</param>
	/// <returns></returns>
	private IEnumerator PostInternal(string whatToPost, bool autoPost)
	{
    if (!FB.IsLoggedIn)
    {
      // A manual post retries login on every call. An auto-post tries only once, so after a denied
      // auto-post login, later auto-posts skip straight to the not-logged-in branch until Logout
      // resets the flag.
      if (!m_attemptedLogin || !autoPost)
      {
        if (autoPost)
        {
          //We require publish_actions for auto posting, and no special permissions for custom posting
          Login(null, null, "publish_actions");
        }
        else
        {
          Login(null, null, string.Empty);
        }
        
        while (m_attemptingLogin)
        {
          yield return new WaitForSeconds(2f);
        }
      }
    }

		// Both logged-in branches send the same feed request. The auto-post case differs only in
		// requesting publish_actions above.
		if (autoPost && FB.IsLoggedIn)
		{
      //Contact Facebook to update the user's status.
      FB.Feed(string.Empty, string.Empty, string.Empty, string.Empty, whatToPost, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, PostResult);
		}		
		else if (FB.IsLoggedIn)								//To make the user manually post
		{
      string messageToPost = whatToPost;      

      //Contact Facebook to make the post.
      FB.Feed(string.Empty, string.Empty, string.Empty, string.Empty, messageToPost, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, PostResult);

		}
		else
		{
			ThrowNotLoggedInError();
		}
	}
  
  /// <summary>
  /// What we do with the results of a Facebook wall post.
  /// </summary>
	/// <param name="result">The result object from Facebook</param>	
  private void PostResult(FBResult result)
	{
		DebugOut.Log ("Callback with error:" + result.Error + " and text " + result.Text);
    //If result has an error, handle it
    if (result.Error == null)
    {
      if (postSuccess != null) { postSuccess(); }
    }
    else
    {
      if (postFailure != null) { postFailure(); }
    }
	}

  /// <summary>
  /// Post a screenshot to facebook
  /// </summary>
  /// <param name="message">The message to go with the screenshot</param>
  /// <param name="image">The byte[] of a PNG to post</param>
  /// <param name="success">The callback function to use if the post succeeds</param>
  /// <param name="failure">The callback function to use if the post fails</param>
  public void PostScreenshot(string message, byte[] image, OnlineServices.ActionComplete success, OnlineServices.ActionComplete failure)
  {
    // Kept apart from the post callbacks, so a screenshot and a feed post can be outstanding
    // together.
    screenshotFailure = failure;
    screenshotSuccess = success;
    
    StartCoroutine(PostScreenshotInternal(message, image));
  }

  /// <summary>
  /// Post a screenshot to Facebook
  /// </summary>
  /// <param name="message">The message to go with the screenshot</param>
  /// <param name="image">The byte[] of a PNG to post</param>
  private IEnumerator PostScreenshotInternal(string message, byte[] image)
  {
    // Unlike the post paths, this ignores m_attemptedLogin and tries to log in on every call while
    // logged out.
    if (!FB.IsLoggedIn)
    {
      Login(null, null, string.Empty);

      while (m_attemptingLogin)
      {
        yield return new WaitForSeconds(2f);
      }
    }

    if (FB.IsLoggedIn)
    {   
      WWWForm form = new WWWForm();
      form.AddBinaryData("image", image, "ELBETIA Manager.png");

			// With no message, the photo is sent without a caption field.
			if (!string.IsNullOrEmpty(message))
			{
				form.AddField("message", message);
			}

      FB.API("me/photos", Facebook.HttpMethod.POST, ScreenshotResult, form);
    }
    else
    {
      ThrowNotLoggedInError();
    }
  }

	/// <summary>
	/// Log the screenshot result to the console
	/// </summary>
	/// <param name="result">The result data from the FB SDK post</param>
  private void ScreenshotResult(FBResult result)
  {
    //If result has an error, handle it
    if (result.Error == null)
    {
      if (screenshotSuccess != null) { screenshotSuccess(); }
    }
    else
    {
      if (screenshotFailure != null) { screenshotFailure(); }
    }
  }

  /// <summary>
  /// Catch all the general Facebook results
  /// </summary>
  /// <param name="result">The result of an FB action</param>
  private void Callback(FBResult result)
	{
    if (result.Error != null)
		{
      DebugOut.LogWarning("Facebook action failed with error: " + result.Error);
    }
  }

  private void ThrowNotLoggedInError()
  {    
  }
}
