/*
 * Shows the pit-stop choices for one driver and lets the player change them. For fuel, repair and
 * tyres, SyncChildren uses the driver's unlimited flags to show either the order buttons or a
 * boost panel. It then locks each button whose order the driver already has, and flashes the
 * buttons named in desiredPitOrders that are not yet chosen. The boost labels show the races
 * remaining from playState, and the expected-time label shows the driver's base pit time. Each
 * handler writes one order to the driver through SetFuelOrder, SetRepairOrder or SetTiresOrder,
 * which then resync the buttons; none of this happens without a driver.
 */
using System;
using UnityEngine;

public class PittingOptions : MonoBehaviour
{
    public DriverState driver = null;
    public IPlayState playState;
    /// <summary>
    /// Bit flags for the orders to highlight; None means no button flashes.
    /// </summary>
    public DriverState.PitOrders desiredPitOrders = DriverState.PitOrders.None;

    public MenuButton2 fuelA = null;
    public MenuButton2 fuelB = null;
    public MenuButton2 fuelC = null;

    public MenuButton2 repairA = null;
    public MenuButton2 repairB = null;
    public MenuButton2 repairC = null;

    public MenuButton2 tiresA = null;
    public MenuButton2 tiresB = null;
    public MenuButton2 tiresC = null;
    public MenuButton2 tiresD = null;

    public GameObject fuelButtonsPane = null;
    public GameObject fuelBoostPane = null;
    public UILabel fuelBoostLabel = null;

    public GameObject repairButtonsPane = null;
    public GameObject repairBoostPane = null;
    public UILabel repairBoostLabel = null;

    public GameObject tiresButtonsPane = null;
    public GameObject tiresBoostPane = null;
    public UILabel tiresBoostLabel = null;

    public UILabel expectedTimeLabel = null;

    bool IsDesired(DriverState.PitOrders orderForButton)
    {
        if (desiredPitOrders == DriverState.PitOrders.None)
            return false;

        // Returns true only when every bit of the button's order is set. For example, FuelFull |
        // TiresAll makes only fuelC and tiresB desired. None is checked first, so an empty set
        // never marks a button desired.
        return (desiredPitOrders & orderForButton) == orderForButton;
    }

    void ToggleButton(MenuButton2 button, DriverState.PitOrders orderForButton)
    {
        if (button != null)
        {
            // A button is locked when its order is already in the driver's current pit orders;
            // with no driver, nothing is locked.
            bool locked	= driver != null && driver.PitOrdersInclude(orderForButton);
            button.locked = locked;

            if (button.flasher != null)
            {
                bool isDesired	= IsDesired(orderForButton);
                // A desired option stops flashing once the player has picked it.
                bool isFlashing = isDesired && !locked; 
                button.flasher.SetFlashing( isFlashing );
            }

            button.SyncChildren();
        }
    }

    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        if (driver != null)
        {
            // Each pair of panes is complementary; for example, with unlimited fuel the fuel
            // buttons are hidden and the fuel boost pane is shown instead.
            if (fuelButtonsPane != null)
                fuelButtonsPane.SetActive( !driver.unlimitedFuel );

            if (fuelBoostPane != null)
                fuelBoostPane.SetActive( driver.unlimitedFuel );

            if (repairButtonsPane != null)
                repairButtonsPane.SetActive( !driver.unlimitedDamage );

            if (repairBoostPane != null)
                repairBoostPane.SetActive( driver.unlimitedDamage );

            if (tiresButtonsPane != null)
                tiresButtonsPane.SetActive( !driver.unlimitedTyres );

            if (tiresBoostPane != null)
                tiresBoostPane.SetActive( driver.unlimitedTyres );

            // Buttons are refreshed whether or not their pane is active.
            ToggleButton(fuelA, DriverState.PitOrders.FuelNone);
            ToggleButton(fuelB, DriverState.PitOrders.FuelSplash);
            ToggleButton(fuelC, DriverState.PitOrders.FuelFull);

            ToggleButton(repairA, DriverState.PitOrders.RepairNone);
            ToggleButton(repairB, DriverState.PitOrders.RepairBasic);
            ToggleButton(repairC, DriverState.PitOrders.RepairFull);

            ToggleButton(tiresA, DriverState.PitOrders.TiresNone);
            ToggleButton(tiresB, DriverState.PitOrders.TiresAll);
            ToggleButton(tiresC, DriverState.PitOrders.Tires2Left);
            ToggleButton(tiresD, DriverState.PitOrders.Tires2Right);

            if (fuelBoostLabel != null)
            {
                // %RACES% is replaced with the number of races left on the boost; for example, 3
                // puts "3" in its place.
                fuelBoostLabel.text = StringDB.Get("PITOPTIONS_FUELBOOST_LABEL")
                    .Replace("%RACES%", playState.RacesRemainingOfRefuelBoost.ToString());
            }

            if (repairBoostLabel != null)
            {
                repairBoostLabel.text = StringDB.Get("PITOPTIONS_REPAIRBOOST_LABEL")
                    .Replace("%RACES%", playState.RacesRemainingOfRepairBoost.ToString());
            }

            if (tiresBoostLabel != null)
            {
                tiresBoostLabel.text = StringDB.Get("PITOPTIONS_TIRESBOOST_LABEL")
                    .Replace("%RACES%", playState.RacesRemainingOfTiresBoost.ToString());
            }

            // Formats the driver's BasePitTime with sub-second detail into %TIME%.
            if (expectedTimeLabel != null)
                expectedTimeLabel.text = StringDB.Get("PITOPTIONS_EXPECTEDTIME").Replace("%TIME%",
                    TimeFormatter.FormattedSeconds(
                        driver.BasePitTime,
                        TimeFormatter.TimeFormatStyle.FullSubSeconds));
        }
    }

    void SetFuelOrder(DriverState.PitOrders order)
    {
        if (driver != null)
        {
            driver.SetPitFuelOrder(order);
            // Resyncs after the change so the newly chosen button locks and stops flashing.
            SyncChildren();
        }
    }

    void SetRepairOrder(DriverState.PitOrders order)
    {
        if (driver != null)
        {
            driver.SetPitRepairOrder(order);
            SyncChildren();
        }
    }

    void SetTiresOrder(DriverState.PitOrders order)
    {
        if (driver != null)
        {
            driver.SetPitTiresOrder(order);
            SyncChildren();
        }
    }

    void OnFuelNone()	
    {
        SetFuelOrder(DriverState.PitOrders.FuelNone);
    }
	
    void OnFuelSplash()
    {
        SetFuelOrder(DriverState.PitOrders.FuelSplash);
    }

    void OnFuelFull()
    {
        SetFuelOrder(DriverState.PitOrders.FuelFull);
    }

    void OnRepairNone()
    {
        SetRepairOrder(DriverState.PitOrders.RepairNone);
    }

    void OnRepairBasic()
    {
        SetRepairOrder(DriverState.PitOrders.RepairBasic);
    }

    void OnRepairAll()
    {
        // This handler maps to RepairFull, and OnTiresFull below maps to TiresAll.
        SetRepairOrder(DriverState.PitOrders.RepairFull);
    }

    void OnTiresNone()
    {
        SetTiresOrder(DriverState.PitOrders.TiresNone);
    }

    void OnTires2Left()
    {
        SetTiresOrder( DriverState.PitOrders.Tires2Left );
    }

    void OnTires2Right()
    {
        SetTiresOrder( DriverState.PitOrders.Tires2Right );
    }

    void OnTiresFull()
    {
        SetTiresOrder(DriverState.PitOrders.TiresAll);
    }
}
