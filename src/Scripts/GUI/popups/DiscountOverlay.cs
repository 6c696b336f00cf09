/*
 * Shows a discount badge only when discountPercentage is positive, and uses a larger yellow badge
 * and a wider percent-sign offset for three-digit values.
 */
using UnityEngine;

public class DiscountOverlay : MonoBehaviour
{
    public UILabel titleLabel;
    public UILabel amountLabel;
    public UILabel percentageLabel;
    public UISprite overlayIcon;

    public int discountPercentage = 0;

    public void SyncChildren()
    {
        gameObject.SetActive(discountPercentage > 0);
        if (amountLabel != null)
        {
            amountLabel.text = discountPercentage.ToString();
        }

        // The digit count decides the layout. For 100 the length is 3, which gives the yellow
        // sprite, scale 100 and x offset 36; for 50 it gives the red sprite, scale 85 and offset
        // 26.
        bool percentLarger = discountPercentage.ToString().Length > 2;

        if(overlayIcon!=null)
        {
            float calloutScale = percentLarger ? 100 : 85;
            overlayIcon.spriteName = percentLarger ? "save_yellow" : "save_red";
            overlayIcon.transform.localScale = new Vector3(calloutScale,calloutScale,overlayIcon.transform.localScale.z);
        }

        if (percentageLabel != null)
        {
            float percentOffset = percentLarger ? 36 : 26;
            percentageLabel.transform.localPosition = new Vector3(percentOffset, percentageLabel.transform.localPosition.y, percentageLabel.transform.localPosition.z);
        }
    }
}
