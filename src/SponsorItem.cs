/*
 * Shows one sponsor as a clickable tile, with its logo and a backdrop sprite that shows whether it
 * is already owned. Clicks are handed to the PaintShopScreen found above the tile.
 */
using UnityEngine;

public class SponsorItem : MonoBehaviour
{
    public SponsorDetails details;
    public bool alreadyPurchased = false;
    public bool selected = false;
    
    public UITexture textureWidget;
    public UISlicedSprite backdropWidget;
    
    public Color normalSponsorColor = Color.grey;
    public Color purchasedSponsorColor = Color.white;
    
    /// <summary>
    /// Sprite names picked by SyncChildren from alreadyPurchased.
    /// </summary>
    public string normalBackdropSprite = "flat_darkgrey_box";
    public string purchasedBackdropSprite = "flat_grey_box";
    
    private void OnClick()
    {
        // If no PaintShopScreen is found among the parents, the click is ignored.
        PaintShopScreen screen = IterationTools.FindComponentInParents<PaintShopScreen>(gameObject);
        if (screen != null)
        {
            screen.OnSponsorClicked(this);
        }
    }
    
    [ContextMenu("Setup")]
    void Setup()
    {
        // Autobind widgets
        textureWidget = IterationTools.FindComponentInChildren<UITexture>(gameObject);
        backdropWidget = IterationTools.FindComponentInChildren<UISlicedSprite>(gameObject);
    }
    
    public void SyncChildren()
    {
        if (textureWidget != null)
        {
            // details must be set whenever a texture widget is bound, since its Logo is read here.
            textureWidget.mainTexture = details.Logo;
        }

        if (backdropWidget != null)
        {
            backdropWidget.spriteName = alreadyPurchased ? purchasedBackdropSprite : normalBackdropSprite;
        }
    }
}
