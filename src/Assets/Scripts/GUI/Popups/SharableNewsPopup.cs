/*
 * Shows a news item with a share button. Activate writes the three given strings straight into the
 * labels, looks up the posting text in StringDB for the share button and pushes the popup. Confirm
 * or back dismisses the popup and then calls the stored confirm callback.
 */
using UnityEngine;

public class SharableNewsPopup : BasicPopup {
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public UILabel messageLabel;

    public ShareButton m_shareButton;

	private OnConfirmedDelegate onConfirmed;

	public delegate void OnConfirmedDelegate();

    protected override void Awake()
    {
        // The share button is taken from the children before base.Awake runs, which replaces any
        // value assigned to the public field.
        m_shareButton = GetComponentInChildren<ShareButton>();
        base.Awake();
    }

	public static SharableNewsPopup FindInstance(FrontEnd frontEnd)
    {
		return frontEnd.FindPopup("SharableNewsPopup") as SharableNewsPopup;
	}

    public void Activate(OnConfirmedDelegate _onConfirmed, string titleKey, string subtitleKey, string messageKey, string postingText)
    {
		onConfirmed = _onConfirmed;

        if(titleLabel != null)
        {
            titleLabel.text = titleKey;
        }

        if(subtitleLabel != null)
        {
            subtitleLabel.text = subtitleKey;
        }

        if(messageLabel != null)
        {
            messageLabel.text = messageKey;
        }

        if (m_shareButton != null)
        {
            // Only the posting text goes through StringDB; the title, subtitle and message are
            // shown exactly as passed.
            m_shareButton.SetPostingText(StringDB.Get(postingText));
        }

		frontEnd.PushPopup(this.name, true);
	}

	override protected void OnBecameActive()
    {
		base.OnBecameActive();
		SyncChildren();
	}

	private void SyncChildren()
    {
	}

	private void OnConfirmButtonClick()
    {
        OnBackButton();
	}

	/// <summary>
	/// Back counts the same as confirm: the popup is dismissed first and then the callback runs.
	/// </summary>
	override public void OnBackButton()
    {
        DismissSelf();

        if(onConfirmed != null)
        {
            onConfirmed();
        }
	}
}
