/*
 * Shows one driver's name, number, picture and a backdrop that marks whether the button is
 * selected, all refreshed by SyncChildren. A tap is passed up to the nearest TeamSelectMenu above
 * the button, or failing that a TeirSelectMenu.
 */
using UnityEngine;

/// <summary>
/// One driver of the team/tier shown in the season's driver selection. Buttons without a driver are hidden;
/// tapping a button tells the TeamSelectMenu or TeirSelectMenu above it.
/// </summary>
public class DriverSelectButton : MonoBehaviour
{
    public DriverDetails driverDetails;
    public bool selected;

    public UILabel nameLabel;
    public UILabel numberLabel;
    public UITexture driverImage;
    public UISlicedSprite backdrop;
    public string normalBackdropSprite = "flat_grey_box";
    public string selectedBackdropSprite = "flat_grey_box_red";

    [ContextMenu("Sync Children")]
    public void SyncChildren()
    {
        // The active state is set before the null check, so a button whose driver was cleared
        // hides itself, and one that gets a driver again shows.
        gameObject.SetActive(driverDetails != null);

        if (driverDetails == null)
        {
            return;
        }

        if (nameLabel != null)
        {
            nameLabel.mPreLocalised = true;
            nameLabel.text = driverDetails.displayName;
        }

        if (numberLabel != null)
        {
            numberLabel.mPreLocalised = true;
            numberLabel.text = driverDetails.driverNumber.ToString();
        }

        if (driverImage != null)
        {
            driverImage.mainTexture = driverDetails.DriverImage;
        }

        if (backdrop != null)
        {
            // selected has to be set before SyncChildren for the backdrop to change; nothing here
            // sets it.
            backdrop.spriteName = selected ? selectedBackdropSprite : normalBackdropSprite;
        }
    }

    void OnClick()
    {
        // The team menu takes precedence: if both menus are above the button only TeamSelectMenu
        // hears of the tap, and with neither the tap is ignored.
        TeamSelectMenu teamSelectMenu = IterationTools.FindComponentInParents<TeamSelectMenu>(gameObject);
        if (teamSelectMenu != null)
        {
            teamSelectMenu.OnDriverSelect(this);
            return;
        }

        TeirSelectMenu teirSelectMenu = IterationTools.FindComponentInParents<TeirSelectMenu>(gameObject);
        if (teirSelectMenu != null)
        {
            teirSelectMenu.OnDriverSelect(this);
        }
    }
}
