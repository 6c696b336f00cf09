/*
 * Draws two overlapping progress bars inside a border, each a coloured sprite under a container
 * that is scaled horizontally by its progress. SyncChildren sizes both bars to the border minus
 * the margin, swaps their depths so the shorter bar draws over the longer, and scales the border.
 * Assignments are skipped when values already match. Static helpers map a 0 to 1 level to a colour
 * band, step a band up, and name the sprite for a band.
 */
using UnityEngine;

public class TwoColourBar : MonoBehaviour 
{
	public enum BarType
	{
		Red		= 0,
		Orange	= 1,
		Yellow	= 2,
		Grellow	= 3,
		Green	= 4,
	}
	
	public Transform borderSprite;
	public UISprite barSpriteA;
	public UISprite barSpriteB;
	
	public Transform scalableBarContainerA;
	public Transform scalableBarContainerB;
	
	public BarType barTypeA;
	
	public float height = 36.0f;
	public float width = 180.0f;
	public float margin = 4.0f;
	
	public float progressA = 0.5f;
	public float progressB = 0.75f;
	
	public BarType barTypeB = BarType.Orange;
	
	private void SyncBar(Transform scalableBarContainer, UISprite barSprite, BarType barType, float progress)
	{
		// Clamped to a small positive minimum so the scale never reaches zero, for example -0.2
		// becomes 0.0001 and 1.3 becomes 1.
		float newBarProgress = Mathf.Clamp(progress, 0.0001f, 1.0f);
		
		if (scalableBarContainer != null)
		{
			if (!Mathf.Approximately(newBarProgress, scalableBarContainer.localScale.x))
			{
				scalableBarContainer.localScale = 
					new Vector3( 
						newBarProgress, 
						scalableBarContainer.localScale.y, 
						scalableBarContainer.localScale.z);
			}
			
			// The container sits margin units in from the left so the bar starts inside the
			// border.
			if (!Mathf.Approximately(margin, scalableBarContainer.localPosition.x))
			{
				scalableBarContainer.localPosition = 
					new Vector3(	margin,
								scalableBarContainer.localPosition.y,
								scalableBarContainer.localPosition.z);
			}
		}
		
		if (barSprite != null)
		{
			// The bar fills the border less a margin on each side, for example height 36 and width
			// 180 with margin 4 give 28 by 172.
			float myHeight = height - (margin * 2);
			float myWidth = width - (margin * 2);
			
			if (!Mathf.Approximately(myWidth, barSprite.transform.localScale.x) || 
			   !Mathf.Approximately(myHeight, barSprite.transform.localScale.y))
			{
				barSprite.transform.localScale = 
					new Vector3(	myWidth, 
									myHeight, 
									barSprite.transform.localScale.z);
			}
			
			string spriteName = SpriteForBarType(barType);
			if (!spriteName.Equals(barSprite.spriteName))
			{
				barSprite.spriteName = spriteName;
			}
		}
	}

	[ContextMenu("SyncChildren")]
	public void SyncChildren()
	{		
		SyncBar(scalableBarContainerA, barSpriteA, barTypeA, progressA);
		SyncBar(scalableBarContainerB, barSpriteB, barTypeB, progressB);
		
		// When B has MORE than A, A should be closer (z) to camera. Otherwise B should be closer.
		if ((progressA < progressB && barSpriteA.depth < barSpriteB.depth) ||
			(progressA > progressB && barSpriteA.depth > barSpriteB.depth))
		{
			// Swapping reuses the two depths the bars already have; equal progress leaves them
			// unchanged.
			int newBarADepth = barSpriteB.depth;
			int newBarBDepth = barSpriteA.depth;
			
			barSpriteA.depth = newBarADepth;
			barSpriteB.depth = newBarBDepth;
		}
		
		if (borderSprite != null)
		{
			if (!Mathf.Approximately(width, borderSprite.localScale.x) || !Mathf.Approximately(height, borderSprite.localScale.y))
			{
				borderSprite.localScale = 
					new Vector3( width, height, borderSprite.localScale.z );
			}
		}
	}
	
	/// <summary>
	/// Each band steps to the next brighter one, and Green or any other value stays Green.
	/// </summary>
	public static BarType BarTypeAbove(BarType barType)
	{
		switch (barType)
		{
		case BarType.Red:		return BarType.Orange;
		case BarType.Orange:	return BarType.Yellow;
		case BarType.Yellow:	return BarType.Grellow;
		case BarType.Grellow:	return BarType.Green;
		}
		return BarType.Green;
	}
	
	public static BarType BarTypeForLevel(float level)
	{
		// Thresholds are strict, so 0.8 exactly gives Grellow and 0.2 gives Red, while 0.55 gives
		// Yellow.
		if (level > 0.8f)
		{
			return BarType.Green;
		}
		else if (level > 0.6f)
		{
			return BarType.Grellow;
		}
		else if (level > 0.4f)
		{
			return BarType.Yellow;
		}
		else if (level > 0.2f)
		{
			return BarType.Orange;
		}
		else return BarType.Red;
	}
	
	public static string SpriteForBarType(BarType barType)
	{
		switch (barType)
		{
		case BarType.Red: 		return "bar_red";
		case BarType.Orange:	return "bar_orange";
		case BarType.Yellow:	return "bar_yellow";
		case BarType.Grellow:	return "bar_grellow";
		case BarType.Green:		return "bar_green";
		}
		// Values outside the enum fall back to the red sprite.
		return "bar_red";
	}
}
