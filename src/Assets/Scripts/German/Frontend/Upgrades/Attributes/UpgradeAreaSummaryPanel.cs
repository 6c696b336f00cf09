/*
 * Syncs every area panel with the driver state and with the recommendations from the track
 * details. It then shows the driver's needed parts capacity on a bar and as a percentage.
 * GetRecommendedAreas reads the recommended flags set on the last sync, so SyncChildren should run
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeAreaSummaryPanel : MonoBehaviour
{
    public DriverState driverState;
    public TrackDetails trackDetails;

    public bool flashCCRecommendations = false;

    public bool showCCRecommendations = true;

    public UpgradeAreaPanel[] areaPanels;

    public ProgressBar capacityBar;
    public UILabel capacityLevel;

    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        SyncChildren(false);
    }

    public void SyncChildren(bool animateChange)
    {
        if (driverState != null)
        {
            foreach (UpgradeAreaPanel panel in areaPanels)
            {
                panel.driverState = driverState;
                // An area is recommended only when showing is enabled and the track lists that
                // area. The flashing flag is copied to every panel either way.
                panel.recommended = showCCRecommendations && IsRecommended(panel.area);
                panel.flashing = flashCCRecommendations;
                panel.SyncChildren(animateChange);
            }
        }

        // The capacity bar and label are updated even without driver state, in which case they
        // show zero.
        if (capacityBar != null)
            capacityBar.ChangeProgress(CapacityLevel, animateChange);

        if (capacityLevel != null)
            capacityLevel.text = string.Format("{0}%", CapacityLevel * 100.0f);
    }

    bool IsRecommended(DriverState.Area area)
    {
        // Without track details, no area is recommended.
        if (trackDetails == null || trackDetails.RecommendedAreas.IndexOf(area) < 0)
            return false;  
        
        return true;
    }

    public List<string> GetRecommendedAreas()
    {
        List<string> recommended = new List<string>(); 

        if (driverState != null)
        {
            foreach (UpgradeAreaPanel panel in areaPanels)
            {
                if (panel.recommended)
                {
                    // An area without a case adds nothing. The list follows the order of
                    // areaPanels.
                    switch (panel.area)
                    {
                        case DriverState.Area.Acceleration:
                            recommended.Add(StringDB.Get("AREA_ACCELERATION"));
                            break;

                        case DriverState.Area.Grip:
                            recommended.Add(StringDB.Get("AREA_GRIP"));
                            break;

                        case DriverState.Area.Braking:
                            recommended.Add(StringDB.Get("AREA_BRAKING"));
                            break;

                        case DriverState.Area.Durability:
                            recommended.Add(StringDB.Get("AREA_DURABILITY"));
                            break;

                        case DriverState.Area.TopSpeed:
                            recommended.Add(StringDB.Get("AREA_TOPSPEED"));
                            break;
                    }
                }
            } 
        } 
        
        return recommended;
    }

    float CapacityLevel
    {
        get 
        {
            if (driverState != null)
            {
                return driverState.CapacityNeededForParts;
            }

            return 0.0f;
        }
    }
}
