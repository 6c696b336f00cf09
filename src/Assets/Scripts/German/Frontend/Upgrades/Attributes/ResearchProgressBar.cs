/*
 * Keeps a progress bar and two labels in step with an attribute's upgrade state, and polls every
 * frame through Update and NeedsRefresh. While the specialisation is upgrading, the bar is red and
 * shows upgrade progress. Otherwise it shows specialisation progress or average level, or hides,
 * depending on showProgressWhenNotUpgrading. It also remembers whether an upgrade was running at
 * the last sync, so it can send a message to a target object on the sync where that upgrade is
 * seen to have ended.
 */
using System;
using UnityEngine;

public class ResearchProgressBar : MonoBehaviour
{
    public DriverState driver;
    public UpgradeAttributeState attribute;
    public UpgradeSpecialisation.Type specialisation;
    public ProgressBar progressBar;
    public UILabel timeRemainingLabel;
    public UILabel progressLabel;
    public GameObject target = null;
    public string message;
    public bool showProgressWhenNotUpgrading = true;

    public String upgradingProgressText = "UPGRADE_RESEARCHING";
    public String normalProgressText = "ATTRIBUTE_PROGRESS";

    private bool currentlyUpgrading = false;
    /// <summary>
    /// A negative value means not yet synced; NeedsRefresh returns true for it before comparing
    /// against CurrentProgress.
    /// </summary>
    private float lastSyncedProgress = -1.0f;
     
    void Update()
    {
        if (attribute != null && NeedsRefresh)
            SyncChildren();
    }

    bool NeedsRefresh {
        get
        {
            if (lastSyncedProgress < 0.0f) return true;
            // Approximately tolerates float rounding noise, so only a real change in progress
            // counts as a difference.
            if (!Mathf.Approximately(lastSyncedProgress, CurrentProgress)) return true;
            return false;
        }
    }

    /// <summary>
    /// Upgrade progress while the specialisation is upgrading, otherwise the attribute's average
    /// level, and zero with no attribute.
    /// </summary>
    float CurrentProgress {
        get
        {
            if (attribute != null)
            {
                if (attribute.IsUpgrading(specialisation))
                    return attribute.UpgradeProgress;
                else
                    return attribute.AverageLevel;  
            }
            return 0.0f;
        }
    }

    public void SyncChildren()
    {
        if (attribute != null)
        {
            if (attribute.IsUpgrading(specialisation))
                currentlyUpgrading = true;
            else
            {
                // The previous flag is read before it is cleared, so the message is sent only on
                // the sync where the state flips from upgrading to not upgrading. For example,
                // upgrading at one sync and finished at the next sends once, and later syncs send
                // nothing.
                bool didUpgrade = currentlyUpgrading;
                currentlyUpgrading = false;
                if (didUpgrade && target != null && message.Length > 0)
                    target.SendMessage(message);
            }

            if (progressBar != null)
            {
                if (attribute.IsUpgrading(specialisation))
                {
                    progressBar.gameObject.SetActive(true);
                    // Red marks a running upgrade; the Variable type below is used for the resting
                    // level.
                    progressBar.barType = ProgressBar.BarType.Red;
                    progressBar.progress = attribute.UpgradeProgress;
                    progressBar.SyncChildren();
                }
                else if (showProgressWhenNotUpgrading)
                {
                    progressBar.gameObject.SetActive(true);
                    progressBar.barType = ProgressBar.BarType.Variable;                    
                    // With the None specialisation there is no single specialisation to report, so
                    // the attribute's average level is shown instead.
                    if (specialisation != UpgradeSpecialisation.Type.None)
                        progressBar.progress = attribute.SpecialisationProgress(specialisation);
                    else
                        progressBar.progress = attribute.AverageLevel;
                    progressBar.SyncChildren();
                }
                else
                    progressBar.gameObject.SetActive(false);                
            }

            if (progressLabel != null)
            {
                if (attribute.IsUpgrading(specialisation))
                {
                    progressLabel.enabled = true;
                    progressLabel.text = StringDB.Get(upgradingProgressText);
                }
                else
                {
                    progressLabel.enabled = false;
                }
            }

            if (timeRemainingLabel != null)
            {
                timeRemainingLabel.enabled = attribute.IsUpgrading(specialisation);
                // The text is written even while the label is disabled, so it is already current
                // when an upgrade starts and the label is enabled.
                timeRemainingLabel.text = TimeFormatter.FormattedTime(attribute.UpgradeTimeRemaining, TimeFormatter.TimeFormatStyle.Full);
            }
        }
    }
}
