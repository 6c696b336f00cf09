using UnityEngine;

/// <summary>
/// The settings button of the front end (the last entry of the lower bar menus): opens the options popup.
/// </summary>
public class OptionsMenu : MonoBehaviour
{
    public FrontEnd frontEnd;

    void OnOptionsButtonClick()
    {
        if (frontEnd == null)
        {
            frontEnd = FrontEnd.S_Instance();
        }

        if (frontEnd != null)
        {
            frontEnd.PushPopup("OptionsPopup");
        }
    }
}
