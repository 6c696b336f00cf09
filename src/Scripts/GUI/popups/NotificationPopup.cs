/*
 * Shows one NotificationUI notification: SetCurrentNotification stores it, and activation copies
 * its message and driver taunt image into the label and texture.
 */
using UnityEngine;

public class NotificationPopup : BasicPopup
{
    public NotificationUI notificationUI;
    public UILabel label;
    public UITexture driverTexture;

    private NotificationUI.Notification currentNotification;

    public void SetCurrentNotification(NotificationUI.Notification notification)
    {
        currentNotification = notification;
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();

        // With no notification set, the label and texture keep whatever they showed before.
        if (currentNotification != null)
        {
            if(label != null)
            {
                label.text = currentNotification.Message;
            }

            if(driverTexture != null && currentNotification.Driver != null)
            {
                driverTexture.mainTexture = currentNotification.Driver.TauntImage;
            }
        }
    }

    private void Dismiss()
    {
        frontEnd.DismissPopup();
    }
}
