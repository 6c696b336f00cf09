using UnityEngine;

/// <summary>
/// The full-screen map of the race weekend's track, shown behind the map screen (FrontEnd.EnableMapBackdrop).
/// RaceWeekend hands it the track's map texture when a weekend is set up.
/// </summary>
public class MapBackdrop : MonoBehaviour
{
    public UITexture backdrop;

    public void SetBackdropTexture(Texture texture)
    {
        if (backdrop != null)
        {
            Texture oldTexture = backdrop.mainTexture;
            backdrop.mainTexture = texture;

            if (oldTexture != null && oldTexture != texture)
            {
                Resources.UnloadAsset(oldTexture);
            }
        }
    }
}
