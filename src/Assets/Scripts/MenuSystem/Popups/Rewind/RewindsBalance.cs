using UnityEngine;

/// <summary>
/// Shows how many rewinds the player has left.
/// </summary>
public class RewindsBalance : MonoBehaviour
{
    public UserProfile userProfile;
    public UILabel balanceLabel;

    public void SyncChildren()
    {
        // Does nothing until both references are set. Call again whenever the rewind count
        // changes.
        if (userProfile != null && balanceLabel != null)
        {
            balanceLabel.mPreLocalised = true;
            balanceLabel.text = userProfile.rewindsRemaining.ToString();
        }
    }
}
