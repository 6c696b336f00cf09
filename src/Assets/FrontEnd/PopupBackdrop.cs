using UnityEngine;

/// <summary>
/// The darkening layer drawn between the current screen (or lower popups) and the top popup.
/// FrontEnd moves it to just below the popup's depth when a popup wants a backdrop.
/// </summary>
public class PopupBackdrop : MonoBehaviour
{
    public Camera backdropCamera;

    public void ActivateAtDepth(float depth)
    {
        gameObject.SetActive(true);

        if (backdropCamera != null)
        {
            backdropCamera.depth = depth;
        }
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
