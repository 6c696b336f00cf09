/*
 * Shows a confirmation popup whose prompt is a StringDB key, in one of two layouts: a single
 * CONTINUE button (BringUpMessage) or a cancel/confirm pair with labels the caller chooses
 * (BringUpDialog). Each BringUp call overwrites the shared onConfirm and onCancel callbacks,
 * rebuilds the button bar and pushes the popup. The key is turned into text only when the popup
 * becomes active. The buttons call OnConfirm or OnCancel on this object by name, and each of those
 * dismisses the popup before running its stored callback. The overloads that take a GameObject and
 * a message name wrap them in a callback that uses SendMessage.
 */
using UnityEngine;

public class CrewChiefConfirmPopup : BasicPopup
{
    private const string kPopupName = "CrewChiefConfirmPopup";

    public delegate void ResultDelegate();

    /// <summary>
    /// Replaced on every BringUp call, so a later call discards the callbacks of an earlier one
    /// that is still pending.
    /// </summary>
    private ResultDelegate onConfirm;
    /// <summary>
    /// Set to null in message mode, so pressing back in that mode only dismisses the popup.
    /// </summary>
    private ResultDelegate onCancel;

    public string prompt;
    public Mode mode;
    public UILabel promptLabel;
    public ButtonBar buttonBar;

    public enum Mode
    {
        Message,
        Dialog
    };

    public static CrewChiefConfirmPopup FindInstance(FrontEnd frontEnd)
    {
        return frontEnd.FindPopup(kPopupName) as CrewChiefConfirmPopup;
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();
        SyncChildren();
    }

    private void SyncChildren()
    {
        if (promptLabel != null)
        {
            // prompt holds a StringDB key, not display text, and it is looked up again each time
            // the popup becomes active.
            promptLabel.text = StringDB.Get(prompt);
        }
    }

    private void AddMessageButtons()
    {
        if (buttonBar != null)
        {
            // Clears first so buttons from a previous dialog don't stay next to the new ones.
            buttonBar.ClearButtons();
            MenuButton2 confirmButton = buttonBar.AddButton("Confirm");
            confirmButton.labelText = "CONTINUE";
            confirmButton.target = gameObject;
            // The button reaches this object's private OnConfirm by method name, so renaming that
            // method breaks the button.
            confirmButton.functionName = "OnConfirm";
            confirmButton.SyncChildren();
            buttonBar.Relayout();
        }
    }

    public void BringUpMessage(string _prompt, GameObject _target, string _message)
    {
        BringUpMessage(_prompt, delegate()
        {
            if (_target != null)
            {
                // A null or empty message sends nothing, but the popup still closes.
                if(!string.IsNullOrEmpty(_message))
                    _target.SendMessage(_message);
            }
        });
    }

    public void BringUpMessage(string _prompt, ResultDelegate _onConfirm)
	{
		prompt = _prompt;
		mode = Mode.Message;

		onConfirm = _onConfirm;
		onCancel = null;

        AddMessageButtons();

		frontEnd.PushPopup(name);
	}

    private void AddDialogButtons(string cancelButtonText, string confirmButtonText)
    {

        if (buttonBar != null)
        {
            buttonBar.ClearButtons();
            MenuButton2 cancelButton = buttonBar.AddButton("Cancel");
            cancelButton.labelText = cancelButtonText;
			cancelButton.target = gameObject;
			cancelButton.functionName = "OnCancel";
			cancelButton.SyncChildren();

			MenuButton2 confirmButton = buttonBar.AddButton("Confirm");
            confirmButton.labelText = confirmButtonText;
			confirmButton.target = gameObject;
			confirmButton.functionName = "OnConfirm";
			confirmButton.SyncChildren();

			buttonBar.Relayout();
		}
	}

	public void BringUpDialog(string _prompt, GameObject _target, string _message)
    {
        BringUpDialog(_prompt, _target, _message, null, null, null);
    }

    /// <summary>
    /// Displays a CrewChiefConfirmPopup dialog with custom button labels. 
    /// </summary>
    /// <param name="_prompt">Prompt.</param>
    /// <param name="_target">Target.</param>
    /// <param name="_message">Message to send to the target when confirmed.</param>
    /// <param name="_cancelledMessage">Message to send to the target if cancelled.
    ///     If passed as null no message will be sent when the cancel button is hit.</param>
    /// <param name="confirmButtonText">Confirm button text.</param>
    /// <param name="cancelButtonText">Cancel button text.</param>
    public void BringUpDialog(string _prompt, GameObject _target, string _message, string _cancelledMessage, string confirmButtonText, string cancelButtonText)
    {
        prompt = _prompt;
        mode = Mode.Dialog;

        onConfirm = delegate()
        {
            if (_target != null)
            {
                if (!string.IsNullOrEmpty(_message))
                    _target.SendMessage(_message);
            }
        };
        onCancel = delegate()
        {
            if (_target != null)
            {
                if (!string.IsNullOrEmpty(_cancelledMessage))
                    _target.SendMessage(_cancelledMessage);
            }
        };

        // The button arguments go cancel first, then confirm, which is the reverse of this
        // method's own parameter order.
        AddDialogButtons(cancelButtonText, confirmButtonText);

        frontEnd.PushPopup(name);
    }

    private void OnConfirm()
    {
        // Dismisses before the callback runs, so anything the callback pushes goes on after this
        // popup is gone.
        frontEnd.DismissPopup();

        if (onConfirm != null)
        {
            onConfirm();
        }
    }

    public override void OnBackButton()
    {
        // Back acts as cancel in both modes.
        OnCancel();
    }

    private void OnCancel()
    {
        frontEnd.DismissPopup();

        if (onCancel != null)
        {
            onCancel();
        }
    }
}
