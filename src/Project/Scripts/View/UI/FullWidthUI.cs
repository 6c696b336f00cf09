using UnityEngine;

/// <summary>
/// Stretches a pane to the full width of the screen in UI units (NGUI's virtual pixels), less a margin on each side.
/// Panes that lay themselves out across the screen (scrolling menus, the race event ticker) read ActualPaneWidth.
/// </summary>
public class FullWidthUI : MonoBehaviour
{
    public float marginLeft = 0.0f;
    public float marginRight = 0.0f;

    public float ActualPaneWidth
    {
        get
        {
            float screenWidth = Screen.width;

            UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
            if (root != null)
            {
                screenWidth *= root.pixelSizeAdjustment;
            }

            return Mathf.Max(0.0f, screenWidth - marginLeft - marginRight);
        }
    }
}
