using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A row of MenuButton2 buttons built at run time (confirm/cancel bars of dialogs, lower bars of screens).
/// Buttons are children named as added; Relayout spreads the active ones evenly, centred on the bar.
/// Buttons that the scene placed under the bar by hand (purchase buttons and the like) are laid out with them.
/// </summary>
public class ButtonBar : MonoBehaviour
{
    public int buttonWidth = 200;
    public float spacing = 20.0f;
    public int depth = 1;

    private List<MenuButton2> addedButtons = new List<MenuButton2>();

    public MenuButton2 AddButton(string buttonName)
    {
        GameObject buttonObject = new GameObject(buttonName);
        buttonObject.transform.parent = transform;
        buttonObject.transform.localPosition = Vector3.zero;
        buttonObject.transform.localScale = Vector3.one;

        MenuButton2 button = buttonObject.AddComponent<MenuButton2>();
        button.width = buttonWidth;
        button.depth = depth;

        // The backdrop takes the taps: NGUI sends OnClick to it and its UIButtonMessage calls the button's function
        button.backdrop = buttonObject.AddComponent<UISlicedSprite>();
        buttonObject.AddComponent<BoxCollider>();
        buttonObject.AddComponent<UIButtonMessage>();

        GameObject labelObject = new GameObject("Label");
        labelObject.transform.parent = buttonObject.transform;
        button.label = labelObject.AddComponent<UILabel>();

        addedButtons.Add(button);
        return button;
    }

    public void ClearButtons()
    {
        foreach (MenuButton2 button in addedButtons)
        {
            if (button != null)
            {
                button.gameObject.SetActive(false);
                Destroy(button.gameObject);
            }
        }

        addedButtons.Clear();
    }

    public void Relayout()
    {
        List<Transform> visible = new List<Transform>();
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                visible.Add(child);
            }
        }

        float step = buttonWidth + spacing;
        float x = -0.5f * step * (visible.Count - 1);

        foreach (Transform child in visible)
        {
            child.localPosition = new Vector3(x, child.localPosition.y, child.localPosition.z);
            x += step;
        }
    }
}
