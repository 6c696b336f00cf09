/*
 * Fills the main training panel for the focused attribute, using the General specialisation
 * throughout. It sets the name, image and icon, the nested purchase panel, the boost button, and
 * either the research-offered pane or the research-in-progress pane. SyncChildren must run after
 * driverState and attributeBeingModified are set; it pushes them into the purchase panel and level
 * bar before syncing those. In the offered pane it shows the current level and how much time the
 * next level changes for refuel, repair and tire training.
 */
using System;
using UnityEngine;

public class TrainingMainPanel : MonoBehaviour
{
    private const UpgradeSpecialisation.Type specialisation = UpgradeSpecialisation.Type.General;

    public DriverState driverState;
    public UpgradeAttributeState attributeBeingModified;
    public ResearchPurchasePanel purchasePanel;

    public UILabel longAttributeName;
    public UITexture attributeImage;
    public UISprite attributeIcon;
    
    public GameObject researchOfferedPane;
    public DevelopmentBar levelBar;
    public UILabel levelLabel;
    public UILabel nextLevelBoost;

    public GameObject researchInProgressPane;

    public MenuButton2 boostButton;
   
    /// <summary>
    /// Levels are zero-based here but shown one-based. For example, level 0 displays as 1 in the
    /// upper-cased UPGRADE_LEVEL text.
    /// </summary>
    private static string LevelLabel(int currentLevel)
    {
        return StringDB.Get("UPGRADE_LEVEL").Replace("%LEVEL%", string.Format("{0}", currentLevel + 1)).ToUpper();
    }

    [ContextMenu("SyncChildren")]
    public void SyncChildren()
    {
        if (attributeBeingModified != null)
        {
            if (attributeIcon != null)
                attributeIcon.spriteName = attributeBeingModified.Type.iconName;

            if (longAttributeName != null)
                longAttributeName.text = StringDB.Get(attributeBeingModified.Type.longDisplayName).ToUpper();

            if (attributeImage != null)
                attributeImage.mainTexture = attributeBeingModified.Type.Image;

            if (purchasePanel != null)
            {
                purchasePanel.driver = driverState;
                purchasePanel.attribute = attributeBeingModified;
                purchasePanel.specialisation = UpgradeSpecialisation.Type.General;
                purchasePanel.SyncChildren();
            }

            if (boostButton != null)
            {
                boostButton.labelText = UpgradeAttribute.BoostButtonLabelForAttribute(attributeBeingModified.attributeType);
                boostButton.icon.spriteName = UpgradeAttribute.BoostSpriteForAttribute(attributeBeingModified.attributeType);
                // MakePixelPerfect runs after the sprite name changes, so the icon resizes to the
                // new sprite's native size.
                boostButton.icon.MakePixelPerfect();
                boostButton.SyncChildren();
            }

            bool isUpgrading = attributeBeingModified.IsUpgrading(UpgradeSpecialisation.Type.General);

            if (researchOfferedPane != null)
            {
                // When both panes are assigned, exactly one is active.
                researchOfferedPane.SetActive(!isUpgrading);

                // activeSelf reflects the SetActive just above. This means the offered contents
                // are only refreshed when no upgrade is running.
                if (researchOfferedPane.activeSelf)
                {

                    if (levelLabel != null)
                    {
                        levelLabel.text = LevelLabel(attributeBeingModified.LevelForSpecialisation(UpgradeSpecialisation.Type.General));
                    }

                    if (nextLevelBoost != null)
                    {

                        // A fully upgraded attribute has no next level, so the boost text is
                        // cleared.
                        if (attributeBeingModified.FullyUpgraded(UpgradeSpecialisation.Type.General))
                        {
                            nextLevelBoost.text = string.Empty;
                        }
                        else
                        {
                            int current = attributeBeingModified.LevelForSpecialisation(UpgradeSpecialisation.Type.General);
                            int next = current + 1;

                            float diff = 0.0f;

                            // Only the three training types produce a delta. Any other type leaves
                            // diff at zero, which clears the text below.
                            switch (attributeBeingModified.attributeType)
                            {
                                case UpgradeAttributeType.TrainingRefuel:
                                    diff = TrainingMechanics.DeltaBetweenRefuelLevels(current, next);
                                    break;

                                case UpgradeAttributeType.TrainingRepair:
                                    diff = TrainingMechanics.DeltaBetweenRepairLevels(current, next);
                                    break;

                                case UpgradeAttributeType.TrainingTires:
                                    diff = TrainingMechanics.DeltaBetweenTiresLevels(current, next);
                                    break;
                            }

                            // Abs lets a negative delta, such as a time reduction, still be shown
                            // with sub-second precision; only an exact zero is hidden.
                            if (Mathf.Abs(diff) > 0.0f)
                            {
                                nextLevelBoost.text = string.Format("{0}", TimeFormatter.FormattedSeconds(diff, TimeFormatter.TimeFormatStyle.FullSubSeconds));
                            }
                            else
                            {
                                nextLevelBoost.text = string.Empty;
                            }
                        }
                    }

                    if (levelBar != null)
                    {
                        levelBar.attribute = attributeBeingModified;
                        levelBar.specialisation = UpgradeSpecialisation.Type.General;
                        levelBar.SyncChildren();
                    }
                }
            }

            if (researchInProgressPane != null)
            {
                researchInProgressPane.SetActive(isUpgrading);
            }
        }
    }
}
