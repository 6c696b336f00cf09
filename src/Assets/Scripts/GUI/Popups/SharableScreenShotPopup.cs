/*
 * Offers to share a screenshot. Show puts the message and file path in static fields and pushes
 * the popup by name. On each activation the share button's gifts are reset and it is given the
 * image, the completion callback and the subtitle. When sharing finishes, a success or failure
 * notification is set, this popup is dismissed and the notification popup is pushed.
 */
using UnityEngine;

public class SharableScreenShotPopup : BasicPopup {

	public delegate void OnConfirmedDelegate();

	public NotificationPopup notificationPopup;

	private OnConfirmedDelegate onConfirmed;

	// These variables are necessary because OnBecameActive is called twice per push popup 
    // call, and thus any variables passed into ShowPopup() would be lost
    private static string m_message;
    private static string m_screenshotFilepath;

    private ShareButton m_shareButton;

    protected override void Awake()
    {
        m_shareButton = GetComponentInChildren<ShareButton>();
        base.Awake();
    }
	
	public static void Show(FrontEnd fe, string message, string screenshotFilepath)
	{
        m_message               = message;
        m_screenshotFilepath    = screenshotFilepath;
        fe.PushPopup("SharableScreenShotPopup", true);
	}

	override protected void OnBecameActive()
    {
        // All of this is applied again on every activation, so a repeated activation just rebinds
        // the same static values.
        m_shareButton.ResetGifts();

        m_shareButton.SetPostingImage(m_message, m_screenshotFilepath);

        m_shareButton.SetPostCompleteCallback(OnShareComplete);

        m_shareButton.SetSharePopupSubtitle( StringDB.Get("SHARE_DIALOG_IMAGE") );
	}

    public void OnShareComplete(bool success)
    {
        if(success)
        {
            notificationPopup.SetCurrentNotification(
                new NotificationUI.Notification(StringDB.Get("NOTIFICATION_SOCIAL_SHARE_IMAGE_COMPLETE"), null));
        }
        else
        {
            notificationPopup.SetCurrentNotification(
                new NotificationUI.Notification(StringDB.Get("NOTIFICATION_SOCIAL_SHARE_IMAGE_FAILED"), null));
        }

        // The dismissal comes before the push, so the notification popup appears once this one is
        // gone.
        DismissSelf();
        
        frontEnd.PushPopup("NotificationPopup");
    }

	/// <summary>
	/// OnBackButton is not overridden here, so confirm uses the base back handling.
	/// </summary>
	private void OnConfirmButtonClick()
	{
		OnBackButton();
	}
}
