/*
 * Draws one day of the daily rewards. Setup stores whether the day is highlighted or completed,
 * its title and its reward pack, then SyncChildren refreshes each assigned widget from them. A
 * pack holding a lucky dip item shows the box image instead of item icons. Otherwise its
 * non-credit items fill the icon slots, and any credits go in their own label.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

public class RewardDay : MonoBehaviour
{
    bool highlighted = false;
    bool completed = false;
    string title = string.Empty;
    RewardPack pack;
	
	public UILabel headerLabel;
	public StandardBar headerBackdrop;

	public UISlicedSprite bodyBackdrop;
	
	public Transform itemSpriteCentre;
	public UISprite[] itemSprites;

	public UITexture boxImage;
	
	public UILabel count;
	public UILabel credits;
	
	public float itemSpriteRadius = 20;
	public float multipleItemDownscale = 2;

    public void Setup(bool _highlighted, bool _completed, string _title, RewardPack _pack) 
	{
		highlighted = _highlighted;
		completed = _completed;
		title = _title;
		pack = _pack;
	
		SyncChildren();
    }

	public void SyncChildren() 
	{
		if (headerLabel != null) 
		{
			headerLabel.mPreLocalised = true;
			headerLabel.text = title;
		}
		
		if (headerBackdrop != null) 
		{
			headerBackdrop.type = highlighted ? StandardBar.Type.Red : StandardBar.Type.Grey;
			headerBackdrop.SyncChildren();
		}
		
		if (bodyBackdrop != null) 
		{
			bodyBackdrop.spriteName = highlighted ? "flat_white_box_red" : "flat_grey_box";
		}
		
		if (pack != null) 
		{
			// Nothing in the body is touched when pack is null, so those widgets keep what they
			// showed before.
			RewardPack.Item boxItem = pack.FindItemWithType(RewardPack.Item.ItemType.LuckyDipBoost);
			bool hasBox = boxItem != null;
			bool shouldShowItems = !hasBox;
			
			if (boxImage != null) 
			{
				boxImage.enabled = hasBox;
			}
			
            float alpha = completed ? 0.5f : 1.0f;

			IList<RewardPack.Item> items = pack.NonCreditsItems;
			
			if (count != null)
			{
				// The count shows only the first item's value, such as x3, even when several items
				// are drawn.
				if (shouldShowItems && items.Count > 0)
				{
					count.enabled = true;
					count.text = string.Format("x{0}", items[0].Value);
				}
				else 
				{
					count.enabled = false;
				}
				
				count.alpha = alpha;
			}
			
			for (int i = 0; i < itemSprites.Length; i++) 
			{
				UISprite sprite = itemSprites[i];
				if (shouldShowItems && i < items.Count) 
				{
					sprite.enabled = true;
					sprite.spriteName = RewardPack.Item.IconForItemType(items[i].Type);
					if (items.Count > 1)
					{
						// Several items sit on a circle clockwise from the top: with 3 items and
						// radius 20 the angles are 0, 120 and 240 degrees, giving about (0, 20),
						// (17.3, -10) and (-17.3, -10).
						float angle = (float)i / (float)items.Count * 2.0f * Mathf.PI;
						sprite.transform.localPosition = new Vector3(Mathf.Sin(angle) * itemSpriteRadius, Mathf.Cos(angle) * itemSpriteRadius, 0);
						sprite.MakePixelPerfect();
						// MakePixelPerfect sets the native scale first, so dividing afterwards by
						// the default of 2 halves each icon.
						sprite.transform.localScale = new Vector3(sprite.transform.localScale.x / multipleItemDownscale, sprite.transform.localScale.y / multipleItemDownscale, 1.0f);
					}
					else 
					{
						sprite.transform.localPosition = Vector3.zero;
						sprite.MakePixelPerfect();
					}
					sprite.alpha = alpha;
				} else {
					// Slots beyond the item count are hidden, and items beyond the slot count are
					// not drawn.
					sprite.enabled = false;
				}
			}

            if (credits != null)
            {
                if (pack.CreditsInPack.HasValue)
                {
                    credits.mPreLocalised = true;
                    credits.text = StringDB.Get("DAILYREWARD_CREDITS").Replace("%CREDITS%", pack.CreditsInPack.Value.ToString("n0"));
                }
                else
                {
                    credits.text = string.Empty;
                }
                credits.alpha = alpha;
            }
		}
	}
}
