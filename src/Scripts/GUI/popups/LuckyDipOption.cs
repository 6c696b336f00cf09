/*
 * One selectable boost tile. Setup records the boost type and the selection callback, releases any
 * previous texture and loads the image named by imageResource from Resources; OnSelected, reached
 * through the GUI, hands this option back to the callback.
 */
using UnityEngine;

public class LuckyDipOption : MonoBehaviour
{
    public delegate void LuckyDipSelectedDelegate(LuckyDipOption option);

    public RewardPack.Item.ItemType OptionType { get; private set; }

    public string imageResource;
    public UILabel label;
    public UITexture image;
    public MenuButton2 button;
    private LuckyDipSelectedDelegate onSelected;

    private Texture2D ImageResource
    {
        get
        {
            // Loads on every access, and returns null if the asset is missing or is not a
            // Texture2D.
            return Resources.Load(imageResource) as Texture2D;
        }
    }

    public void Setup(RewardPack.Item.ItemType _optionType, LuckyDipSelectedDelegate _onSelected)
    {
        OptionType = _optionType;

        this.onSelected = _onSelected;
        Unload();

        if (image != null)
        {
            image.mainTexture = ImageResource;
        }

        SyncChildren();
    }

    public void SyncChildren()
    {
    }

    public void Unload()
    {
        if (image != null && image.mainTexture != null)
        {
            // Unloads the asset and clears the reference, so a later Setup or Unload doesn't touch
            // the released texture.
            Resources.UnloadAsset(image.mainTexture);
            image.mainTexture = null;
        }
    }

    #region GUI events

    private void OnSelected()
    {
        if (onSelected != null)
        {
            onSelected(this);
        }
    }

    #endregion
}
