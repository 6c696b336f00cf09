/*
 * Fills a two-row label/value panel and a driver image for one driver. Leader mode shows the
 * driver's name and overall qualifying time. Normal mode shows the lap 1 and lap 2 times, each
 * left blank until the driver has reached that point. On road tracks the second row is cleared
 * entirely. QualifyingScreen assigns driverState and then calls SyncChildren.
 */
using UnityEngine;

public class QualifyingStatsPanel : MonoBehaviour
{
    public enum Mode
    {
        Leader,
        Normal,
    }
    
    public Mode mode;
    
    public UITexture driverImage;
    
    public UILabel label1;
    public UILabel value1;
    
    public UILabel label2;
    public UILabel value2;
    
    public DriverState driverState;
    
    [ContextMenu ("Sync Children")]
    public void SyncChildren()
    {
        // With no driver, nothing is changed and the widgets keep whatever they showed before.
        if(driverState != null)
        {
            if(label1 != null && value1 != null)
            {
                switch(mode)
                {
                    case Mode.Leader:
                        label1.text = StringDB.Get("QUALIFYING_LABEL_LEADER");
                        value1.text = driverState.DisplayName;
                        break;
                    
                    case Mode.Normal:
                        label1.text = StringDB.Get("QUALIFYING_LABEL_LAP1");
                        // The lap 1 time appears once that lap is complete, or once the driver has
                        // fully qualified.
                        if(driverState.HasCompletedQualifyingLap1 || driverState.HasQualified)
                        {
                            value1.text = QualifyingListItem.FormattedQualifyingTime( driverState.qualifyingLap1 );
                        }
                        else
                        {
                            value1.text = string.Empty;
                        }
                        break;
                }
            }
            
            if(label2 != null && value2 != null)
            {
                switch(mode)
                {
                    case Mode.Leader:
                        label2.text = StringDB.Get("QUALIFYING_LABEL_FASTESTLAP");
                        value2.text = QualifyingListItem.FormattedQualifyingTime( driverState.QualifyingTime );
                        break;
                    
                    case Mode.Normal:
                        // On road tracks both the label and the value of the second row are
                        // blanked. On other track types the row shows lap 2, but only after the
                        // driver has qualified.
                        if(driverState.m_raceDetails.trackDetails.trackType == TrackType.Road)
                        {
                            label2.text = string.Empty;
                            value2.text = string.Empty;
                        }
                        else
                        {
                            label2.text = StringDB.Get("QUALIFYING_LABEL_LAP2");
                            if(driverState.HasQualified)
                            {
                                value2.text = QualifyingListItem.FormattedQualifyingTime( driverState.qualifyingLap2 );
                            }
                            else
                            {
                                value2.text = string.Empty;
                            }
                        }
                        break;
                }
            }
        
            if(driverImage != null)
            {
                driverImage.mainTexture = driverState.details.DriverImage;
            }
        }
    }
}
