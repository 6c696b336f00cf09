/*
 * Fills a stats panel from the assigned driver: race position through the position helper, display
 * name, start position formatted as a placing, laps led, status text, and the driver's image with
 * a fallback texture. Nothing is written while driver is null, and each unset target is skipped.
 * The inspector context menu can also run it.
 */
using UnityEngine;

public class OverviewStatsPanel : MonoBehaviour
{
    public DriverState driver;
    public PositionDisplayHelper currentPosition;
    public UILabel driverName;
    public UILabel startPosition;
    public UILabel lapsLed;
    public UILabel status;
    public UITexture driverImage;
    public Texture2D defaultDriverImage;

    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        if (this.driver != null)
        {
            // Casting to UnityEngine.Object uses Unity's overloaded equality, so a destroyed
            // component also counts as null here.
            if ((UnityEngine.Object) this.currentPosition != (UnityEngine.Object) null)
            {
                this.currentPosition.position = this.driver.racePosition;
                this.currentPosition.SyncChildren();
            }
            if ((UnityEngine.Object) this.driverName != (UnityEngine.Object) null)
            {
                this.driverName.text = this.driver.DisplayName;
            }
            if ((UnityEngine.Object) this.startPosition != (UnityEngine.Object) null)
            {
                this.startPosition.text = PositionFormatter.FormattedPlacing(this.driver.startPosition);
            }
            if ((UnityEngine.Object) this.lapsLed != (UnityEngine.Object) null)
            {
                this.lapsLed.text = this.driver.lapsAsLeader.ToString();
            }
            if ((UnityEngine.Object) this.status != (UnityEngine.Object) null)
            {
                // Looks up RACESTATUS_RUNNING in StringDB while stillRunning is true, and
                // RACESTATUS_DNF otherwise.
                this.status.text = !this.driver.stillRunning ? StringDB.Get("RACESTATUS_DNF") : StringDB.Get("RACESTATUS_RUNNING");
            }
            if ((UnityEngine.Object) this.driverImage != (UnityEngine.Object) null)
            {
                if ((UnityEngine.Object) this.driver.details.DriverImage != (UnityEngine.Object) null)
                {
                    this.driverImage.mainTexture = this.driver.details.DriverImage;
                }
                else
                {
                    this.driverImage.mainTexture = (Texture) this.defaultDriverImage;
                }
            }
        }
    }
}
