/*
 * Blinks a tab button while this component is enabled, swapping the button's enabled backdrop
 * sprite between the on and off names every period seconds. SetFlashing turns the blinking on or
 * off, and both paths first put back the on sprite.
 */
using UnityEngine;

[RequireComponent(typeof(OverviewTabButton))]
public class OverviewTabButtonFlasher : MonoBehaviour
{
    private OverviewTabButton button;
    public string onSpriteName = "BAR_WHITE";
    public string offSpriteName = "BAR_RED";
    public float period = 0.5f;
    private float timer;

    private void Awake()
    {
        this.button = base.gameObject.GetComponent<OverviewTabButton>();
    }

    public void DisableAndReset()
    {
        if (base.enabled)
        {
            this.SetToState(true);
            base.enabled = false;
        }
    }

    public void EnableAndReset()
    {
        if (!base.enabled)
        {
            this.SetToState(true);
            base.enabled = true;
            this.timer = 0f;
        }
    }

    public void SetFlashing(bool _flashing)
    {
        if (_flashing)
        {
            this.EnableAndReset();
        }
        else
        {
            this.DisableAndReset();
        }
    }

    private void Update()
    {
        if (this.period > 0f)
        {
            // Compares the period count before and after adding the frame time, and switches only
            // when a boundary is crossed. With a period of 0.5, passing 0.5 seconds gives count 1,
            // which is off, and passing 1.0 gives count 2, which is on.
            int num = Mathf.FloorToInt(this.timer / this.period);
            this.timer += Time.deltaTime;
            int num2 = Mathf.FloorToInt(this.timer / this.period);
            if (num != num2)
            {
                bool isOn = (num2 % 2) == 0;
                this.SetToState(isOn);
            }
        }
    }

    private void SetToState(bool isOn)
    {
        if (this.button != null)
        {
            this.button.enabledNormalBackdrop = isOn ? this.onSpriteName : this.offSpriteName;
            this.button.SyncChildren();
        }
    }
}
