/*
 * Reusable popup that shows a localised prompt and a bar of buttons, then reports the choice to a
 * caller through Unity SendMessage. A caller finds the instance by its popup name. It then calls
 * BringUpMessage for a single continue button, or BringUpDialog for cancel and confirm. Both
 * rebuild the button bar and refresh the label, and each button is wired to call OnConfirm or
 * OnCancel on this object.
 */
using UnityEngine;

public class ConfirmPopup : BasicPopup
{
   // enum
   public enum Mode
   {
      Message,
      Dialog
   }

   // constants
   const string kPopupName = "ConfirmPopup";

   // exposes
   public string prompt;
   public Mode mode;

   // components
   public UILabel promptLabel;
   public ButtonBar buttonBar;

   // used
   private GameObject target;
   private string message;
   private string cancelledMessage;

   public static ConfirmPopup FindInstance(FrontEnd frontEnd)
   {
      // Null when the popup found under this name is not a ConfirmPopup.
      return frontEnd.FindPopup(kPopupName) as ConfirmPopup;
   }

   protected override void OnBecameActive()
   {
      base.OnBecameActive();
      SyncChildren();
   }

   private void SyncChildren()
   {
      if (promptLabel != null)
         promptLabel.text = StringDB.Get(prompt);
   }

   private void AddMessageButtons()
   {
      if (buttonBar != null)
      {
         // Clearing first keeps repeated calls from stacking buttons.
         buttonBar.ClearButtons();

         MenuButton2 confirmButton = buttonBar.AddButton("Confirm");
         confirmButton.labelText = "CONTINUE";
         confirmButton.target = gameObject;
         confirmButton.functionName = "OnConfirm";
         confirmButton.SyncChildren();

         buttonBar.Relayout();
      }
   }

   public void BringUpMessage(string _prompt, GameObject _target, string _message)
   {
      prompt = _prompt;
      mode = Mode.Message;
      target = _target;
      message = _message;

      AddMessageButtons();
      SyncChildren();
   }

   private void AddDialogButtons()
   {
      if (buttonBar != null)
      {
         buttonBar.ClearButtons();

         MenuButton2 cancelButton = buttonBar.AddButton("Cancel");
         cancelButton.labelText = "CANCEL";
         cancelButton.target = gameObject;
         cancelButton.functionName = "OnCancel";
         cancelButton.SyncChildren();

         MenuButton2 confirmButton = buttonBar.AddButton("Confirm");
         confirmButton.labelText = "CONFIRM";
         confirmButton.target = gameObject;
         confirmButton.functionName = "OnConfirm";
         confirmButton.SyncChildren();

         buttonBar.Relayout();
      }
   }

   public void BringUpDialog(string _prompt, GameObject _target, string _message)
   {
      // With no cancelled message, cancel only dismisses the popup.
      BringUpDialog(_prompt, _target, _message, null);
   }

   public void BringUpDialog(string _prompt, GameObject _target, string _message, string _cancelledMessage)
   {
      prompt = _prompt;
      mode = Mode.Dialog;
      target = _target;
      message = _message;
      cancelledMessage = _cancelledMessage;

      AddDialogButtons();
      SyncChildren();
   }

   private void OnConfirm()
   {
      // Confirm does not dismiss the popup here. A null target or an empty message makes it do
      // nothing.
      if (target != null && !string.IsNullOrEmpty(message))
     {
         target.SendMessage(message);
      }
   }

   private void OnCancel()
   {
      // Dismissing comes before notifying, so the target's handler runs after DismissPopup has
      // returned.
      frontEnd.DismissPopup();

      if (target != null && !string.IsNullOrEmpty(cancelledMessage))
      {
         target.SendMessage(cancelledMessage);
      }
   }
}
