using UnityEngine;

/// <summary>
/// A full-screen wipe used to hide level loads and camera cuts. "In" covers the screen, "out" uncovers it.
/// When a transition completes, completedInMessage / completedOutMessage is sent to the observer
/// (or, without an observer, up the hierarchy from the wipe).
/// Runs on real time so that it is not held up by slow motion or a paused game.
/// </summary>
public class ScreenWipe : MonoBehaviour
{
    public UIWidget cover;
    public float transitionTime = 0.3f;

    public GameObject observer;
    public string completedInMessage = "OnScreenWipeInCompleted";
    public string completedOutMessage = "OnScreenWipeOutCompleted";

    private enum State
    {
        Out,
        TransitioningIn,
        In,
        TransitioningOut
    }

    private State m_state = State.Out;
    private float m_coverage = 0.0f;      // 0 = screen visible, 1 = screen covered
    private float m_lastRealTime;

    public void ForceToOut()
    {
        m_state = State.Out;
        m_coverage = 0.0f;
        SyncChildren();
    }

    public void SetActiveState(bool active)
    {
        gameObject.SetActive(active);
    }

    public void StartTransitionIn()
    {
        BeginTransition(State.TransitioningIn);
    }

    public void StartTransitionOut()
    {
        BeginTransition(State.TransitioningOut);
    }

    private void BeginTransition(State transition)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        m_state = transition;
        m_lastRealTime = Time.realtimeSinceStartup;
    }

    void Update()
    {
        if (m_state != State.TransitioningIn && m_state != State.TransitioningOut)
        {
            return;
        }

        float now = Time.realtimeSinceStartup;
        float step = (transitionTime > 0.0f) ? (now - m_lastRealTime) / transitionTime : 1.0f;
        m_lastRealTime = now;

        if (m_state == State.TransitioningIn)
        {
            m_coverage = Mathf.Min(1.0f, m_coverage + step);
            SyncChildren();

            if (m_coverage >= 1.0f)
            {
                m_state = State.In;
                NotifyObserver(completedInMessage);
            }
        }
        else
        {
            m_coverage = Mathf.Max(0.0f, m_coverage - step);
            SyncChildren();

            if (m_coverage <= 0.0f)
            {
                m_state = State.Out;
                NotifyObserver(completedOutMessage);
            }
        }
    }

    private void NotifyObserver(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        if (observer != null)
        {
            observer.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            SendMessageUpwards(message, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void SyncChildren()
    {
        if (cover != null)
        {
            cover.alpha = m_coverage;
        }
    }
}
