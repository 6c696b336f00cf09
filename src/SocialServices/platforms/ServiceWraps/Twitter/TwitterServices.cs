/*
 * Wraps a Twitter plugin behind login and post calls that take success and failure callbacks. A
 * post goes through AuthenticateIfRequired, which runs the post's work at once when logged in.
 * Otherwise that work is queued in authenticateComplete until a login event reaches
 * RefreshTwitterPermissions, which updates the login flag and fires the queue once. Posts that
 * still find no login become SocialInteraction entries, and a coroutine started in Awake replays
 * them every second while retries are allowed. A failed login turns retries off.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Platform specific Twitter login, post interface. 
/// </summary>
public class TwitterServices : MonoBehaviour
{	
	#region static interface
	void Awake ()
	{
		DebugOut.Log("Setting up Twitter permissions");
		
		m_retryAllowed = true;
		m_bLoggedIn = false;
		// This starts true so the first AuthenticateIfRequired can open the login dialog; it stays
		// false while that dialog is outstanding.
		m_receivedRefresh = true;
		
		TwitterCombo.init ("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
		TwitterManager.loginSucceededEvent += RefreshTwitterPermissions;
		TwitterManager.loginFailedEvent += LoginFailed;
		TwitterManager.requestDidFinishEvent += PostSucceeded;
		TwitterManager.requestDidFailEvent += PostFailed;
		
		DebugOut.Log("Twitter intialised");
		
		// The list must exist before StartCoroutine, because ProcessPending reads its Count before
		// its first yield.
		m_pendingSocialActions = new List<SocialInteraction>();
		StartCoroutine(ProcessPending());
		DebugOut.Log("Social network constructor complete");
	}
	
	#endregion
	#region Twitter
	public void Login(OnlineServices.ActionComplete success, OnlineServices.ActionComplete failure)
	{
		// Only the latest callbacks are kept. A later Login replaces them, and
		// RefreshTwitterPermissions calls loginSuccess again on each refresh that finds a login.
		loginSuccess = success;
		loginFailure = failure;
	    if (TwitterCombo.isLoggedIn())
		{
			success();
		}
		else
		{
			TwitterCombo.showLoginDialog ();
		}
	}
	
	public void Logout()
	{
	    TwitterCombo.logout();
	}
	
	public void Post(string text, bool bDirectPost, OnlineServices.ActionComplete success, OnlineServices.ActionComplete failure)
	{	
		DebugOut.Log("Twitter post called with: " + text);
		
		// Only one pair of post callbacks is held, so overlapping posts report through the latest
		// pair, and queued replays pass null.
		postSuccess = success;
		postFailed = failure;

		AuthenticateIfRequired(false, () =>
		{
			DebugOut.Log("Authentication complete");
			
			if (m_bLoggedIn)
			{
				DebugOut.Log("About to post twitter status update: " + text);
				
				if (bDirectPost)
				{
					TwitterCombo.postStatusUpdate(text);
				}
				else
				{
					TwitterAndroid.postStatusUpdate(text);
				}
				
				Analytics.S_Instance().TrackSocialInteraction(Analytics.SocialNetwork_e.Twitter, Analytics.SocialActions_e.PostText, text);
			}
			else if (m_retryAllowed)
			{					
				DebugOut.Log("Adding to pending (not logged in)!");
				SocialInteraction si = new SocialInteraction();
				si.m_action = Analytics.SocialActions_e.PostText;
				si.m_strData = text;
				m_pendingSocialActions.Add(si);
			}
		});				
	}
	
	public void PostScreenshot(string message, string pathToImage, OnlineServices.ActionComplete success, OnlineServices.ActionComplete failure)
	{
		postSuccess = success;
		postFailed = failure;

		
		AuthenticateIfRequired(false, () =>
		{
			if (m_bLoggedIn)
			{
				TwitterCombo.postStatusUpdate(message, pathToImage);
				Analytics.S_Instance().TrackSocialInteraction(Analytics.SocialNetwork_e.Twitter, Analytics.SocialActions_e.PostPicture, message);
			}
			else if(m_retryAllowed)
			{	
				SocialInteraction si = new SocialInteraction();
				si.m_action = Analytics.SocialActions_e.PostPicture;
				si.m_strData = message;
				si.m_screenshotPath = pathToImage;
				m_pendingSocialActions.Add(si);
			}
		});
	}
	#endregion
	
	#region helpers
	public void AuthenticateIfRequired(bool bForceRelogin, System.Action _authenticateComplete)
	{
		// The callback joins the queue before the login check. While m_receivedRefresh is false a
		// dialog is already open, so none is reopened, but the callback still waits for the next
		// refresh.
		authenticateComplete += _authenticateComplete;
		DebugOut.Log("Attempting authentication to Twitter");
	    if(!m_bLoggedIn)
	    {
			DebugOut.Log("Not logged in");
			
			if(m_receivedRefresh)
			{
				DebugOut.Log("m_receivedRefresh");
				m_receivedRefresh = false;
				TwitterCombo.showLoginDialog();
			}
	    }
	    else
	    {
		    if(bForceRelogin)
		    {      
				// The refresh fires every queued callback, including this one, if a login is
				// found; the re-entry then either passes straight through or opens the dialog.
				RefreshTwitterPermissions();
				AuthenticateIfRequired(false, () => { });
		    }
		    else
		    {
		      // It is removed before being invoked so a later refresh doesn't run it a second
		      // time.
		      authenticateComplete -= _authenticateComplete;
		      _authenticateComplete();
		    }
	    }
	}
	
	IEnumerator ProcessPending()
	{
		while(true)
		{
			if(m_pendingSocialActions.Count > 0)
			{
                // The queue is copied and cleared first because replayed posts may add entries
                // back during the loop; entries skipped when retries are off are dropped.
                List<SocialInteraction> toProcess = new List<SocialInteraction>(m_pendingSocialActions);
                m_pendingSocialActions.Clear();
                foreach(SocialInteraction si in toProcess) 
				{
					if(m_retryAllowed)
					{
						switch(si.m_action)
						{
							case Analytics.SocialActions_e.PostText:
							{
								Post(si.m_strData, true, null, null);
								break;
							}
							case Analytics.SocialActions_e.PostPicture:
							{
								PostScreenshot(si.m_strData, si.m_screenshotPath, null, null);
								break;
							}
						}
					}
                }
			}
			yield return new WaitForSeconds(1f);
		}
	}
	
	#endregion
	
	public void LoginFailed(string error) 
	{ 
		if(loginFailure != null)
		{
			loginFailure();
		}
		DebugOut.Log("Twitter Login failed: " + error);
		m_retryAllowed = false;
		// This still refreshes, so queued callbacks run and see m_bLoggedIn as false.
		RefreshTwitterPermissions(error);
	}		
	
	public void PostSucceeded(object obj)
	{
		if(postSuccess != null)
		{
			postSuccess();
		}
		DebugOut.Log("Successfully posted to Twitter");
	}

	public void PostFailed(string error) 
	{ 
		if(postFailed != null)
		{
			postFailed();
		}
		DebugOut.Log("Twitter post failed: " + error);
	}

	public void RefreshTwitterPermissions(string error)
	{
		RefreshTwitterPermissions();
	}
	
	public void RefreshTwitterPermissions()
	{	
		// This re-arms the dialog so the next AuthenticateIfRequired can show it again.
		m_receivedRefresh = true;
		
		m_bLoggedIn = TwitterCombo.isLoggedIn();
		
		if(m_bLoggedIn && loginSuccess != null)
		{
			DebugOut.Log("Twitter logged in!");
			loginSuccess();
		}

		if(authenticateComplete != null)
		{
			// The field is cleared before invoking, so callbacks that call AuthenticateIfRequired
			// again queue into a fresh delegate rather than being wiped.
			System.Action pending = authenticateComplete;
			authenticateComplete = null;
			pending();
		}
	}


	#region state
	class SocialInteraction
	{
		public string m_strData {get; set;}
		public string m_screenshotPath {get; set;}
		
		public Analytics.SocialActions_e m_action {get; set;}
		
		public SocialInteraction()
		{
		}
	}	
	
	List<SocialInteraction> m_pendingSocialActions;

	const float PENDING_UPDATE_DELAY = 1f;

	public bool m_bLoggedIn;
	public bool m_retryAllowed;
	
	public bool m_receivedRefresh;

	System.Action authenticateComplete;
	OnlineServices.ActionComplete loginSuccess;
	OnlineServices.ActionComplete loginFailure;
	OnlineServices.ActionComplete postSuccess;
	OnlineServices.ActionComplete postFailed;
	#endregion
}
