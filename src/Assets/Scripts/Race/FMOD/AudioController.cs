using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's sound front: screens and the race play named events ("SFX_SELECT", "SFX_SLOMO_LOOP"...) through the
/// static PlayEvent/StopEvent. Sound effects are muted when the player turned them off (ApplySettingsChange reads the
/// profile's audio options). There is no audio device here, so an event that plays is recorded as playing until it is
/// stopped.
/// </summary>
public class AudioController : MonoBehaviour
{
    public static AudioController instance = null;

    public bool muteSFX = false;
    public bool muteMusic = false;

    private List<string> m_playingEvents = new List<string>();

    void Awake()
    {
        if (instance != null)
        {
            DebugOut.LogError("More than one AudioController object detected");
        }

        instance = this;
    }

    void Start()
    {
        ApplySettingsChange();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public static void PlayEvent(string eventName)
    {
        if (instance != null)
        {
            instance.Play(eventName);
        }
    }

    public static void StopEvent(string eventName)
    {
        if (instance != null)
        {
            instance.Stop(eventName);
        }
    }

    public void ApplySettingsChange()
    {
        FrontEnd frontEnd = FrontEnd.S_Instance();

        if (frontEnd != null && frontEnd.Game != null && frontEnd.Game.State != null && frontEnd.Game.State.Profile != null)
        {
            UserProfile profile = frontEnd.Game.State.Profile;
            muteSFX = profile.disableSFX;
            muteMusic = profile.disableMusic;
        }

        if (muteSFX)
        {
            m_playingEvents.RemoveAll(delegate(string playing) { return IsSFX(playing); });
        }

        if (muteMusic)
        {
            m_playingEvents.RemoveAll(delegate(string playing) { return !IsSFX(playing); });
        }
    }

    private void Play(string eventName)
    {
        if (IsSFX(eventName) ? muteSFX : muteMusic)
        {
            return;
        }

        DebugOut.Log("Audio event: " + eventName);
        if (!m_playingEvents.Contains(eventName))
        {
            m_playingEvents.Add(eventName);
        }
    }

    private void Stop(string eventName)
    {
        m_playingEvents.Remove(eventName);
    }

    private static bool IsSFX(string eventName)
    {
        return eventName.StartsWith("SFX_");
    }
}
