using UnityEngine;

/// <summary>
/// A full-screen overlay (the slow-motion tint of the race action sequences) faded in and out over `duration`
/// seconds of real time, since it runs while the game is slowed down.
/// </summary>
public class FullscreenEffectUI : MonoBehaviour
{
    public UIWidget overlay;
    public float duration = 0.5f;
    public float maxAlpha = 1.0f;

    private float m_alpha = 0.0f;
    private float m_targetAlpha = 0.0f;
    private float m_lastRealTime;

    void Start()
    {
        SyncChildren();
    }

    public void Fade(bool fadeIn)
    {
        m_targetAlpha = fadeIn ? maxAlpha : 0.0f;
        m_lastRealTime = Time.realtimeSinceStartup;

        if (duration <= 0.0f)
        {
            m_alpha = m_targetAlpha;
            SyncChildren();
        }
    }

    void Update()
    {
        if (Mathf.Approximately(m_alpha, m_targetAlpha))
        {
            return;
        }

        float now = Time.realtimeSinceStartup;
        float step = (duration > 0.0f) ? maxAlpha * (now - m_lastRealTime) / duration : maxAlpha;
        m_lastRealTime = now;

        m_alpha = Mathf.MoveTowards(m_alpha, m_targetAlpha, step);
        SyncChildren();
    }

    private void SyncChildren()
    {
        if (overlay != null)
        {
            overlay.alpha = m_alpha;
            overlay.enabled = m_alpha > 0.0f;
        }
    }
}
