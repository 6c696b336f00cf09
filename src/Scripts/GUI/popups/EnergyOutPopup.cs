/*
 * Tells the player they are out of energy. Confirming closes it and opens the energy popup, which
 * is looked up by name each time this one becomes active; cancel and back just close it.
 */
using UnityEngine;

public class EnergyOutPopup : BasicPopup
{
    public UILabel promptLabel;

    EnergyPopup energyPopup;

    public static EnergyOutPopup FindInstance(FrontEnd frontEnd)
    {
        return frontEnd.FindPopup("EnergyOutPopup") as EnergyOutPopup;
    }

    protected override void OnBecameActive()
    {
        base.OnBecameActive();
 		energyPopup = frontEnd.FindPopup("EnergyPopup") as EnergyPopup;
        SyncChildren();
    }

    private void SyncChildren()
    {
        if (promptLabel != null)
        {
            string prompt = StringDB.Get("OUT_OF_ENERGY_PROMPT");
            promptLabel.text = prompt;
        }
    }
    
    private void OnConfirmButtonClick()
    {
        DismissSelf();
		// This is null if no EnergyPopup was found under that name, and then confirm only closes
		// the popup.
		if( energyPopup != null )
			energyPopup.Show(null);
    }

    private void OnCancelButtonClick()
    {
        DebugOut.Log("RewindPurchasePopup.OnCancelButtonClick");
        CancelPopup();
    }

    private void CancelPopup()
    {
        // Calls the base handler directly because this class's OnBackButton routes here, so
        // calling OnBackButton would recurse.
        base.OnBackButton();
    }

    public override void OnBackButton()
    {
        CancelPopup();
    }
}
