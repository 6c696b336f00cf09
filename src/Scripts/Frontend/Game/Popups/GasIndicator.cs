/*
 * Labels outBy and fills a row of bars in order, hiding itself at zero or below.
 */
using UnityEngine;

public class GasIndicator : MonoBehaviour
{
	public UILabel text;

	public string[] strings;

	public UISprite[] bars;

	private void Start()
	{
	}

	public void UpdateSpeed(float outBy)
	{
		if (outBy <= 0f)
		{
			base.enabled = false;
			return;
		}
		base.enabled = true;
		int index = Mathf.Min((int)(strings.Length * outBy), strings.Length - 1);
		text.text = StringDB.Get(strings[index]);
		// Bars share outBy 0 to 0.5; with 4 bars and 0.3, two are full, the third gets 0.4, the
		// last 0.
		float barWidth = 0.5f / (float)bars.Length;
		float barStart = 0f;
		for (int i = 0; i < bars.Length; i++)
		{
			if (barStart > outBy)
			{
				bars[i].alpha = 0f;
			}
			else if (barStart + barWidth > outBy)
			{
				bars[i].alpha = (outBy - barStart) / barWidth;
			}
			else
			{
				bars[i].alpha = 1f;
			}
			barStart += barWidth;
		}
	}
}
