using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Local notifications: messages the device shows the player while the game is not running
/// (an upgrade, training or sponsor negotiation has completed; a reminder to come back and play).
/// Each scheduled message replaces any earlier one about the same thing. There is no device here, so the
/// messages are kept in a list and logged.
/// </summary>
public class Notification : MonoBehaviour
{
    public enum NotifyId
    {
        NI_COMPLETE,    // something the player started has completed
        NI_LONG_TERM,   // come back and play
    }

    // the reminder comes this long after the player last played
    const int kLongTermReminderDays = 3;

    class Message
    {
        public NotifyId id;
        public string subject;
        public DateTime fireTime;
    }

    static Notification s_instance;

    List<Message> messages = new List<Message>();

    public static Notification S_Instance()
    {
        return s_instance;
    }

    void Awake()
    {
        if (s_instance != null && s_instance != this)
        {
            DebugOut.LogError("There is more than one Notification in the scene");
        }
        s_instance = this;
    }

    void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    public void SetLongTermMessage(GameState.PlayMode playMode, GameState gameState)
    {
        // only one reminder to come back, counted from now
        messages.RemoveAll(delegate(Message message) { return message.id == NotifyId.NI_LONG_TERM; });
        Schedule(NotifyId.NI_LONG_TERM, playMode.ToString(), DateTime.Now + TimeSpan.FromDays(kLongTermReminderDays));
    }

    public void SetNegotiationMessage(string sponsorName, DateTime completionTime)
    {
        Schedule(NotifyId.NI_COMPLETE, sponsorName, completionTime);
    }

    public void SetTrainingMessage(string attributeName, DateTime completionTime)
    {
        Schedule(NotifyId.NI_COMPLETE, attributeName, completionTime);
    }

    public void SetUpgradeMessage(string attributeName, DateTime completionTime)
    {
        Schedule(NotifyId.NI_COMPLETE, attributeName, completionTime);
    }

    public void ClearMessagesWithID(NotifyId id)
    {
        int removed = messages.RemoveAll(delegate(Message message) { return message.id == id; });
        DebugOut.Log(string.Format("Notification: cleared {0} {1} message(s)", removed, id));
    }

    void Schedule(NotifyId id, string subject, DateTime fireTime)
    {
        messages.RemoveAll(delegate(Message message) { return message.id == id && message.subject == subject; });

        Message newMessage = new Message();
        newMessage.id = id;
        newMessage.subject = subject;
        newMessage.fireTime = fireTime;
        messages.Add(newMessage);

        DebugOut.Log(string.Format("Notification: {0} for {1} at {2:o}", id, subject, fireTime));
    }
}
