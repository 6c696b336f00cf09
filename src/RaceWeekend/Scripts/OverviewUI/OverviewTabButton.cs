/*
 * Acts as one tab button in an OverviewTabSet. On Awake it finds a tab set among its parents and
 * registers itself under its tab, and the set then calls UpdateStyle with the selection and a
 * style. The component's own enabled flag stands for whether the tab can be chosen, and the
 * backdrop sprites follow it. An enabled button reports its clicked tab back to the set.
 */
using System;
using UnityEngine;

public class OverviewTabButton : MonoBehaviour
{
    public bool selected = true;
    public UIImageButton backdropButton;
    public UISprite icon;
    public string enabledNormalBackdrop = "BAR_RED";
    public string disabledNormalBackdrop = "BAR_GREY";
    public string pressedBackdrop = "BAR_WHITE";
    public OverviewTabSet.Tab tab;
    private OverviewTabSet parentTabSet;
    private OverviewTabButtonFlasher flasher;

    private void Awake()
    {
        this.flasher = base.gameObject.GetComponent<OverviewTabButtonFlasher>();
        this.parentTabSet = IterationTools.FindComponentInParents<OverviewTabSet>(base.gameObject);
        if (this.parentTabSet != null)
        {
            this.parentTabSet.RegisterTabButton(this.tab, this);
        }
    }

    public void UpdateStyle(bool tabSelected, OverviewTabSet.ButtonStyle buttonStyle)
    {
        bool flag1 = false;
        if (this.selected != tabSelected)
        {
            this.selected = tabSelected;
            flag1 = true;
        }
        // Only Disabled turns the button off; Enabled and Flashing both leave it on.
        bool flag2 = !OverviewTabSet.ButtonStyle.Disabled.Equals((object) buttonStyle);
        if (this.enabled != flag2)
        {
            this.enabled = flag2;
            flag1 = true;
        }
        // Re-syncs the sprites only when the selection or the enabled state has changed.
        if (flag1)
        {
            this.SyncChildren();
        }
        // Flashing applies only to an unselected tab, and SetFlashing is skipped when the flasher
        // already matches.
        bool flag3 = !this.selected && OverviewTabSet.ButtonStyle.Flashing.Equals((object) buttonStyle);
        if ((this.flasher != null) && (this.flasher.enabled != flag3))
        {
            this.flasher.SetFlashing(flag3);
        }
    }

    public void SyncChildren()
    {
        string pressedBackdrop = this.pressedBackdrop;
        string disabledNormalBackdrop = this.enabled ? this.enabledNormalBackdrop : this.disabledNormalBackdrop;
        if (this.backdropButton != null)
        {
            // The selected tab's backdrop sprite is hidden.
            this.backdropButton.target.enabled = !this.selected;
            this.backdropButton.hoverSprite = pressedBackdrop;
            this.backdropButton.pressedSprite = pressedBackdrop;
            this.backdropButton.normalSprite = disabledNormalBackdrop;
            this.backdropButton.target.spriteName = disabledNormalBackdrop;
        }
    }

    private void OnBackdropClick()
    {
        if (this.enabled)
        {
            AudioController.PlayEvent("SFX_SELECT");
        }
        else
        {
            AudioController.PlayEvent("SFX_ERROR");
        }
        // A disabled button only plays the error sound and does not switch tabs.
        if (this.enabled && (this.parentTabSet != null))
        {
            this.parentTabSet.OnTabButtonClicked(this.tab);
        }
    }
}
