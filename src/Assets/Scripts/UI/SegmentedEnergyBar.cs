using UnityEngine;

/// <summary>
/// The player's energy as a bar of segments, one per unit of energy up to the nominal level, with the exact amount
/// in a label (energy can go above the nominal level through purchases). Used by the status bar and the race overview.
/// </summary>
public class SegmentedEnergyBar : MonoBehaviour
{
    public UISprite[] segments;
    public UILabel energyLabel;
    public string fullSegmentSprite = "energy_full";
    public string emptySegmentSprite = "energy_empty";

    private UserProfile userProfile;
    private int shownSegments = -1;

    public void Setup(UserProfile _userProfile)
    {
        userProfile = _userProfile;
        shownSegments = -1;
        SyncChildren(false);
    }

    public void SyncChildren(bool animate)
    {
        if (userProfile == null)
        {
            return;
        }

        float energy = userProfile.energyRemaining;
        int fullSegments = Mathf.FloorToInt(energy);

        if (segments != null)
        {
            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i] == null)
                {
                    continue;
                }

                bool full = i < fullSegments;
                segments[i].spriteName = full ? fullSegmentSprite : emptySegmentSprite;

                // pop the segments that have just changed
                if (animate && shownSegments >= 0 && full != (i < shownSegments))
                {
                    TweenScale tween = segments[i].GetComponent<TweenScale>();
                    if (tween != null)
                    {
                        tween.Reset();
                        tween.Play(true);
                    }
                }
            }
        }

        shownSegments = fullSegments;

        if (energyLabel != null)
        {
            energyLabel.mPreLocalised = true;
            energyLabel.text = fullSegments.ToString();
        }
    }
}
