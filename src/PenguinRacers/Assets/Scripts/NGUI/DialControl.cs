/*
 * Turns a 0..1 level into a needle angle on a dial and restores the needle and meter to their
 * normal sprites. Nothing syncs by itself; a caller such as DialResponse sets currentLevel and
 * calls SyncChildren each frame.
 */
using UnityEngine;

public class DialControl : MonoBehaviour
{
    public UISprite needle;
    public Transform needlePivot;

    public UISprite meter;

    public float currentLevel;

    public Color meterColour;

    /// <summary>
    /// Angles in degrees about Z for level 0 and level 1.
    /// </summary>
    public float zeroRotation = 115;
    public float maxRotation = -187;

    public string normalNeedleSprite = "race-needle-normal";
    public string normalMeterSprite = "race-rev-meter-normal";

    [ContextMenu("Sync Children")]
    public void SyncChildren()
    {
        SyncNeedle();
        SyncMeter();
    }

    void SyncNeedle()
    {
        if (needlePivot != null)
        {
            // Mathf.Lerp clamps the level to 0..1. Level 0.5 gives (115 + -187) / 2 = -36 degrees.
            float rotation = Mathf.Lerp(zeroRotation, maxRotation, currentLevel);
            needlePivot.localEulerAngles = new Vector3(0, 0, rotation);
        }
        if (needle != null)
        {
            needle.spriteName = normalNeedleSprite;
        }
    }

    void SyncMeter()
    {
        if (meter != null)
        {
            meter.spriteName = normalMeterSprite;
        }
    }
}
