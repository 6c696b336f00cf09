/*
 * Pushes the playback state held in the public fields onto the speed label, the pause button's
 * flasher and the slower and faster bar buttons. SyncChildren must be called after the fields
 * change. Awake caches the StandardBarFlasher on each button's object, so the buttons must be
 * assigned before Awake. The speed buttons flash only when flashing is asked for and the controls
 * are not locked. Otherwise they take disabledType when locked and normalType when not.
 */
using System;
using UnityEngine;

public class OverviewPlaybackControlsPanel : MonoBehaviour
{
    public bool showPlaybackRate = true;
    public bool paused;
    public int playbackRate;
    public bool speedControlsLocked;
    public bool flashSpeedButtons;
    public bool flashPauseButton;
    public UILabel playbackSpeedIndicator;
    public OverviewPauseButton pauseButton;
    public StandardBarButton slowerButton;
    public StandardBarButton fasterButton;
    private StandardBarFlasher pauseFlasher;
    private StandardBarFlasher slowerFlasher;
    private StandardBarFlasher fasterFlasher;
    public StandardBar.Type disabledType = StandardBar.Type.Grey;
    public StandardBar.Type normalType = StandardBar.Type.Red;

    private void Awake()
    {
        if (this.pauseButton != null)
        {
            this.pauseFlasher = this.pauseButton.gameObject.GetComponent<StandardBarFlasher>();
        }
        if (this.slowerButton != null)
        {
            this.slowerFlasher = this.slowerButton.gameObject.GetComponent<StandardBarFlasher>();
        }
        if (this.fasterButton != null)
        {
            this.fasterFlasher = this.fasterButton.gameObject.GetComponent<StandardBarFlasher>();
        }
    }

    public void SyncChildren()
    {
        if (this.playbackSpeedIndicator != null)
        {
            if (!this.showPlaybackRate)
            {
                // When the rate is hidden the label reads "--"; otherwise a rate of 4 shows as
                // "x4".
                this.playbackSpeedIndicator.text = "--";
            }
            else
            {
                this.playbackSpeedIndicator.text = string.Format("x{0}", this.playbackRate);
            }
        }
        if (this.pauseFlasher != null)
        {
            this.pauseFlasher.SetFlashing(this.flashPauseButton);
        }
        // True only when flashing is requested and the controls are unlocked, so a lock overrides
        // flashing.
        bool flag1 = this.flashSpeedButtons && !this.speedControlsLocked;
        if (this.slowerButton != null)
        {
            // While flashing, the button type is left as it is and the button is not re-synced.
            if (!flag1)
            {
                this.slowerButton.normalType = this.slowerButton.hoverType = this.speedControlsLocked ? this.disabledType : this.normalType;
                this.slowerButton.SyncChildren();
            }
            if (this.slowerFlasher != null)
            {
                this.slowerFlasher.SetFlashing(flag1);
            }
        }
        if (this.fasterButton != null)
        {
            if (!flag1)
            {
                this.fasterButton.normalType = this.fasterButton.hoverType = this.speedControlsLocked ? this.disabledType : this.normalType;
                this.fasterButton.SyncChildren();
            }
            if (this.fasterFlasher != null)
            {
                this.fasterFlasher.SetFlashing(flag1);
            }
        }
    }
}
