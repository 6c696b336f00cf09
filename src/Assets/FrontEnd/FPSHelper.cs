using UnityEngine;

/// <summary>
/// Debug frame-rate readout; FrontEnd and the debug screen enable it only when the debug UI is on.
/// </summary>
public class FPSHelper : MonoBehaviour
{
    public UILabel label;
    public float updateInterval = 0.5f;

    private float m_intervalStart;
    private int m_frames;

    void OnEnable()
    {
        m_intervalStart = Time.realtimeSinceStartup;
        m_frames = 0;
    }

    void Update()
    {
        ++m_frames;

        float elapsed = Time.realtimeSinceStartup - m_intervalStart;
        if (elapsed >= updateInterval)
        {
            float fps = m_frames / elapsed;

            if (label != null)
            {
                label.mPreLocalised = true;
                label.text = string.Format("{0:F1} FPS", fps);
            }

            m_intervalStart = Time.realtimeSinceStartup;
            m_frames = 0;
        }
    }
}
