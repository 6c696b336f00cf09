/*
 * Shows one driver area's raw value on a progress bar, plus a recommended icon that can pulse
 * through its TweenScale. The parameterless overload syncs without animating the change.
 */
using UnityEngine;

public class UpgradeAreaPanel : MonoBehaviour
{
    public DriverState driverState;
    public DriverState.Area area;

    public bool recommended;
    public bool flashing;

    public ProgressBar progressBar;
    public UISprite recommendedIcon;

    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        SyncChildren(false);
    }

    public void SyncChildren(bool animateChange)
    {
        if (driverState != null)
        {
            if (progressBar != null)
                progressBar.ChangeProgress(driverState.RawValueForArea(area), animateChange);

            if (recommendedIcon != null)
            {
                recommendedIcon.enabled = recommended;
                TweenScale ts = recommendedIcon.gameObject.GetComponent<TweenScale>();
                // Acts only when the tween state differs from the wanted one, so repeated syncs do
                // not restart the pulse. Stopping restores the tween's start scale, so the icon
                // does not freeze mid-pulse.
                if (ts != null && ts.enabled != flashing)
                {
                    ts.enabled = flashing;
                    if (flashing)
                    {
                        ts.Reset();
                    }
                    else
                    { 
                        recommendedIcon.transform.localScale = ts.from;
                    }
                }
            }
        }
    }
}
