using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The notification bar of the front end: messages (rival taunts and the like) are queued here and shown one at a time
/// in a bar; tapping the bar opens the NotificationPopup with the full message and the driver's picture.
/// </summary>
public class NotificationUI : MonoBehaviour
{
    public class Notification
    {
        public Notification(string message, DriverDetails driver)
        {
            Message = message;
            Driver = driver;
        }

        public string Message { get; private set; }
        public DriverDetails Driver { get; private set; }
    }

    public FrontEnd frontEnd;
    public NotificationPopup notificationPopup;
    public Camera notificationCamera;

    // The bar shown while a notification is waiting to be read
    public GameObject barPane;
    public UILabel messageLabel;
    public UITexture driverTexture;

    private Queue<Notification> m_queue = new Queue<Notification>();
    private Notification m_current = null;
    private bool m_interactionEnabled = true;

    public float CameraDepth
    {
        get
        {
            if (notificationCamera != null)
            {
                return notificationCamera.depth;
            }

            return 0.0f;
        }
    }

    void Start()
    {
        if (frontEnd == null)
        {
            frontEnd = FrontEnd.S_Instance();
        }

        SyncChildren();
    }

    void Update()
    {
        if (m_current == null && m_queue.Count > 0)
        {
            m_current = m_queue.Dequeue();
            SyncChildren();
        }
    }

    public void QueueNotification(string message, DriverDetails driver)
    {
        DebugOut.Log("Queued notification: " + message);
        m_queue.Enqueue(new Notification(message, driver));
    }

    public void EnableInteraction(bool enable)
    {
        m_interactionEnabled = enable;
    }

    public void EnableUI(bool enable)
    {
        gameObject.SetActive(enable);
    }

    // Tap on the bar: show the waiting notification in full
    void OnClick()
    {
        if (!m_interactionEnabled || m_current == null || frontEnd == null)
        {
            return;
        }

        if (notificationPopup == null)
        {
            notificationPopup = frontEnd.FindPopup("NotificationPopup") as NotificationPopup;
        }

        if (notificationPopup != null)
        {
            notificationPopup.SetCurrentNotification(m_current);
            frontEnd.PushPopup(notificationPopup.name);
        }

        m_current = null;
        SyncChildren();
    }

    private void SyncChildren()
    {
        if (barPane != null)
        {
            barPane.SetActive(m_current != null);
        }

        if (m_current != null)
        {
            if (messageLabel != null)
            {
                messageLabel.text = m_current.Message;
            }

            if (driverTexture != null && m_current.Driver != null)
            {
                driverTexture.mainTexture = m_current.Driver.TauntImage;
            }
        }
    }
}
