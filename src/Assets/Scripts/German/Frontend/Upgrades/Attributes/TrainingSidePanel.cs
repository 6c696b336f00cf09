/*
 * One entry in the training screen's side list. It shows the attribute's name, icon and research
 * bar, or a boost variant with races remaining when a boost is active. When selected, it turns its
 * bars red and enables its highlight. Clicks go to the nearest TrainingOverviewScreen above it,
 * which changes focus and resyncs every panel.
 */
using System;
using UnityEngine;

public class TrainingSidePanel : MonoBehaviour
{
    public DriverState driverState;
    public UpgradeAttributeState attribute;
    public IPlayState playState;
    public bool selected = false;
    public UpgradeAttributeType attributeType;

    public StandardBar titleBar;
    public StandardBar barEnd;
    public UILabel attributeName;
    public UISprite attributeIcon;
    public UISlicedSprite highlight;

    public UILabel boostLabel;
    public GameObject normalPane;
    public GameObject boostPane;

    public ResearchDevelopmentBar researchBar;

    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        // Without a play state or attribute, races remaining is zero and the boost is inactive.
        // For example, 3 races remaining switches to the boost pane and shows 3 in the boost
        // label.
        int racesRemaining = (null != playState && attribute != null ? playState.RacesRemainingOfBoostForAttribute(attribute.attributeType) : 0);
        bool isBoostActive = (racesRemaining > 0);

        if (attribute != null)
        {
            if (normalPane != null)
            {
                normalPane.SetActive(!isBoostActive);
            }

            if (boostPane != null)
            {
                boostPane.SetActive(isBoostActive);
            }

            if (titleBar != null)
            {
                titleBar.type = selected ? StandardBar.Type.Red : StandardBar.Type.Grey;
                titleBar.SyncChildren();
            }

            if (attributeName != null)
            {
                // Marked pre-localised because the text assigned below already comes from
                // StringDB.
                attributeName.mPreLocalised = true;

                if (isBoostActive)
                {
                    attributeName.text = StringDB.Get(UpgradeAttribute.BoostNameForAttribute(attribute.attributeType)).ToUpper();
                }
                else
                {
                    attributeName.text = StringDB.Get(attribute.Type.displayName).ToUpper();
                }
            }

            if (boostLabel != null)
            {
                // The label text is written even when the boost pane is hidden, in which case it
                // shows 0.
                boostLabel.text = StringDB.Get("BOOST_REMAINING_LABEL").Replace("%RACES%", racesRemaining.ToString());
            }

            if (attributeIcon != null)
            {
                if (isBoostActive)
                {
                    attributeIcon.spriteName = UpgradeAttribute.SmallBoostSpriteForAttribute(attribute.attributeType);
                }
                else
                {
                    attributeIcon.spriteName = attribute.Type.iconName;
                }
            }

            if (barEnd != null)
            {
                barEnd.type = selected ? StandardBar.Type.Red : StandardBar.Type.Grey;
                barEnd.SyncChildren();
            }

            if (highlight != null)
            {
                highlight.enabled = selected;
            }

            if (researchBar != null)
            {
                researchBar.driver = driverState;
                researchBar.attribute = attribute;
                researchBar.specialisation = UpgradeSpecialisation.Type.General;
                researchBar.SyncChildren();
            }
        }
    }

    void OnPanelClicked()
    {
        // Searches up the hierarchy for the owning screen and logs a warning if none is found.
        TrainingOverviewScreen parentScreen = IterationTools.FindComponentInParents<TrainingOverviewScreen>(gameObject);

        if (null != parentScreen)
        {
            parentScreen.OnSidePanelClicked(this);
        }
        else
        {
            DebugOut.LogWarning("Clicked side panel not owned by a UpgradeAttributeDetailScreen");
        }
    }
}
