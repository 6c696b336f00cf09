/*
 * Fans objects out evenly between startAngle and endAngle. ArrangeItems rotates each entry of
 * items about Z and moves its children out by radius so they sit on an arc. CollectChildren can
 * fill items first.
 */
using UnityEngine;

public class ArrangeAlongArc : MonoBehaviour 
{
	public float radius;
	public float startAngle;
	public float endAngle;
	
	public GameObject[] items;

	public float ArcRange
	{
		get
		{
			return endAngle - startAngle;
		}
	}

	public float ArcInterval
	{
		get
		{
			// Both ends are included: 0 to 90 with four items gives 30-degree steps, and a single
			// item gets 0 so it sits at startAngle.
			return items.Length > 1 ? (ArcRange / (items.Length-1)) : 0f;
		}
	}

	public void CollectChildren()
	{
		items = new GameObject[transform.childCount];
		
		for (int i = 0; i < transform.childCount; i++)
		{
			items[i] = transform.GetChild(i).gameObject;
		}	
	}

	public void  ArrangeItems()
	{
		for (int i = 0; i < items.Length; i++)
		{
			
			float angle = startAngle + (float)i*ArcInterval;
			
			GameObject item = items[i];
			item.transform.localEulerAngles = new Vector3(0,0, angle);
			
			for (int j = 0; j < item.transform.childCount; j++)
			{
				Transform child = item.transform.GetChild(j);
					
				// The offset is along the rotated parent's local Y, which places each child on the
				// arc.
				child.localPosition = new Vector3(0, radius, 0);
			}
		}	
	}
	
	
	
	
}
