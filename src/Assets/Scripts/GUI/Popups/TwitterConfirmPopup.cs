/*
 * Lets the player edit text before it is posted. Show stores the callback, fills the input box and
 * pushes the popup. Confirm dismisses the popup and then passes the current input text to the
 * callback.
 */
using UnityEngine;

public class TwitterConfirmPopup : BasicPopup 
{
	public delegate void OnConfirmDelegate(string confirmedText);
	
	private OnConfirmDelegate onConfirmDelegate;
	
	public UIInput inputBox;
	
	public void Show(OnConfirmDelegate _onConfirmDelegate, string initalText)
	{
		onConfirmDelegate = _onConfirmDelegate;
		
		if (inputBox != null) {
			inputBox.defaultText = initalText;
			// Must also set the actual text, as it does not update until you select/deselect
			inputBox.text = initalText;
		}
		
		frontEnd.PushPopup(this.name, true);
    }
	
	public void OnConfirmButtonClick()
	{
		DismissSelf();
		
		if(onConfirmDelegate != null)
		{
			// The callback receives the input text as it is at confirm time, including any edits.
			onConfirmDelegate(inputBox.text);
		}
	}
	
	public void OnCancelButtonClick()
	{
		this.OnBackButton();
	}

	public void OnEditButtonClick()
	{
        // Sends OnSelect to the input box so it gains focus for editing.
        inputBox.SendMessage( "OnSelect", true );
	}
}
