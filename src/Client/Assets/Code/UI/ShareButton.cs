/*
 * Holds share content that callers set beforehand and opens SharePopup with it when pressed. Text
 * shares use ShowPopup with a per-network gift flag, and image shares use ShowPopupWithImageShare
 * with the screenshot path and completion callback, with both gift options off. A social post
 * completion event clears the gift flag for the network it came from. SetPostingText sets both
 * flags back to true.
 */
using UnityEngine;

public class ShareButton : MonoBehaviour
{
	public FrontEnd frontend;
	private bool m_shareImage;
	private string m_shareMessage;
	private string m_screenshotFilepath;
	private string m_sharePopupSubtitle;
	private SocialNetwork.PostCompleteDelegate m_postCompleteDelegate;
	private bool m_showGiftFacebook = true;
	private bool m_showGiftTwitter = true;
	
	
	
	private void Awake()
	{
		// Subscribed in Awake, so gift flags are updated even while this object is disabled, as
		// long as it exists.
		SocialNetwork.OnEventSocialPostComplete += OnEventSocialPostComplete;
	}

	public void OnButtonSharePressed()
	{		
		// A null or empty subtitle falls back to the localized default string.
		if (m_sharePopupSubtitle != null &&
			m_sharePopupSubtitle != string.Empty)
		{
			SharePopup.s_instance.SetSubtitleLabel(m_sharePopupSubtitle);
		}
		else
		{
			SharePopup.s_instance.SetSubtitleLabel(StringDB.Get("SHARE_DIALOG_DEFAULT"));
		}
		
		if (!m_shareImage)
		{
			SharePopup.ShowPopup(frontend, m_shareMessage, m_showGiftFacebook, m_showGiftTwitter);
		}
		else
		{
			SharePopup.ShowPopupWithImageShare(frontend, 
				m_shareMessage, 
				m_screenshotFilepath, 
				m_postCompleteDelegate, false, false);
		}
	}
	
	public void SetPostingText(string postingText)
	{
		m_shareImage = false;
		m_shareMessage = postingText;
		ResetGifts();
	}
	
	/// <summary>
	/// Unlike SetPostingText this keeps the current gift flags.
	/// </summary>
	public void SetPostingImage(string postingText, string screenshotFilepath)
	{
		m_shareImage = true;
		m_shareMessage = postingText;
		m_screenshotFilepath = screenshotFilepath;
	}
	
	public void SetSharePopupSubtitle(string label)
	{
		m_sharePopupSubtitle = label;
	}
	
	public void SetPostCompleteCallback(SocialNetwork.PostCompleteDelegate postCompleteDelegate)
	{
		m_postCompleteDelegate = postCompleteDelegate;
	}
	
	
	
	
	
	
	public void ResetGifts()
	{
		m_showGiftFacebook = true;
		m_showGiftTwitter = true;
	}
	
	private void OnEventSocialPostComplete(Analytics.SocialNetwork_e network, Analytics.SocialActions_e action)
	{
		if (network == Analytics.SocialNetwork_e.Facebook)
		{
			m_showGiftFacebook = false;
		}
		
		if (network == Analytics.SocialNetwork_e.Twitter)
		{
			m_showGiftTwitter = false;
		}
	}
}
