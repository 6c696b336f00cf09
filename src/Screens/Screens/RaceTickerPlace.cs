/*
 * One ticker entry, with a driver name label and a place label. Labels are rewritten only when the
 * placing or the driver's details differ from those last shown, which are tracked in liveDetails
 * and livePlacing.
 */
using System;
using UnityEngine;

public class RaceTickerPlace : MonoBehaviour
{
    public UILabel displayNameLabel;
    
    public UILabel placeLabel;
    
    public int placing;
    
    public DriverState driverState;
    
    public bool hidden = false;
    
    private DriverDetails liveDetails;
    /// <summary>
    /// Placings are zero or more, so -1 forces the first sync to write the place label.
    /// </summary>
    private int livePlacing = -1;
    
    public float ControlWidth
    {
        get
        {
            if (displayNameLabel != null)
            {
                var textSize = displayNameLabel.font.CalculatePrintedSize(displayNameLabel.text, false, UIFont.SymbolStyle.None);
                var scale = displayNameLabel.transform.localScale.x;

                // The width is the label's local x offset plus its printed text width times its x
                // scale.
                return displayNameLabel.transform.localPosition.x + (scale * textSize.x);
            }
            
            return 0;
        }
    }

    // Use this for initialization
    void Start()
    {
        SyncChildren(); 
    }
    
    public void SetPlacingAndDriver(int _placing, DriverState _driver)
    {        
        bool dirty = false;
        
        if (this.placing != _placing)
        {
            this.placing = _placing;
            dirty = true;
        }
        if (driverState != _driver)
        {
            driverState = _driver;
            dirty = true;
        }
        
        if (dirty)
        {
            SyncChildren();
        }
    }
    
    public void SetVisible(bool _visible)
    {
        if (displayNameLabel != null)
        {
            displayNameLabel.enabled = _visible;
        }
        
        if (placeLabel != null)
        {
            placeLabel.enabled = _visible;
        }
    }
    
    [ContextMenu("Sync Children")]
    public void SyncChildren()
    {
        // The name is rewritten only when the details reference changes, not on every assignment
        // of a driver.
        if (driverState != null && driverState.details != liveDetails)
        {
            if (displayNameLabel != null)
            {
                displayNameLabel.text = driverState.DisplayName;
            }
            
            liveDetails = driverState.details;
        }
        
        if (livePlacing != placing)
        {
            if (placeLabel != null)
            {
				// Shows the formatted zero-based placing in upper case.
				placeLabel.text = PositionFormatter.FormattedPlacing(placing).ToUpper();
            }
        
            livePlacing = placing;
        }
    }
}
