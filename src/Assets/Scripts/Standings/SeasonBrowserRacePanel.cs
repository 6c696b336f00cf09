/*
 * One row of the season browser. It shows a race's logo, uppercased track name, race number and
 * track type. Its bar end is red when selected and grey otherwise. Clicks go to the enclosing
 * SeasonBrowser, which handles focusing.
 */
using UnityEngine;

public class SeasonBrowserRacePanel : MonoBehaviour
{
	
	public RaceDetails raceDetails;
	public bool selected;

    public UITexture		logo;
    public UILabel      trackName;
    public UILabel		raceNumber;
    public UISlicedSprite		barEnd;
    public MetallicBar	topBar;
	public TrackTypeInfoHelper trackType;
		
	public void MakePanelVisible(bool visible)
	{
		gameObject.SetActive(visible);
	}
	
	public void SyncChildren()
	{
        if (raceDetails != null)
        {
            if (logo != null)
            {
                Texture oldImage = logo.mainTexture;
                Texture newImage = raceDetails.RaceLogo;
                // The old logo is unloaded only when a different texture replaces it. Resyncing
                // the same race keeps its texture loaded.
                if (logo.mainTexture != newImage)
                {
                    logo.mainTexture = newImage;

                    if (oldImage != null)
                    {
                        Resources.UnloadAsset(oldImage);
                    }
                }
            }

            if (trackName != null)
            {
                trackName.text = raceDetails.trackDetails.displayName.ToUpper();
            }

            if (raceNumber != null)
            {
                raceNumber.text = raceDetails.raceNumber.ToString();
            }

            if (topBar != null)
            {
                // The top bar is always left unhighlighted. Selection shows only through the bar
                // end sprite.
                topBar.highlighted = false;
                topBar.SyncChildren();
            }


            if (barEnd != null)
            {
                barEnd.spriteName = (selected ? "BarEnd_red" : "BarEnd_grey");
            }

            if (trackType != null)
            {
                trackType.trackType = raceDetails.trackDetails.trackType;
                trackType.SyncChildren();
            }

        }
	}

    public void Unload()
    {
        if (logo != null)
        {
            Texture oldImage = logo.mainTexture;
            // The logo reference is cleared before its texture is unloaded.
            logo.mainTexture = null;
            Resources.UnloadAsset(oldImage);
        }
    }
	
	void OnPanelClicked()
	{
        SeasonBrowser owningRacePanel = IterationTools.FindComponentInParents<SeasonBrowser>(gameObject);
		if (owningRacePanel != null)
		{
			owningRacePanel.OnRacePanelClicked(this);
		}
		else
		{
			DebugOut.LogWarning("Clicked side panel not owned by a UpgradeAttributeDetailScreen");
		}
	}
}
