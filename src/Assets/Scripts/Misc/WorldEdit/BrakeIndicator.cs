/*
 * Picks a label and middle-sprite tint from outBy, disabling itself at zero or below.
 */
using UnityEngine;

public class BrakeIndicator : MonoBehaviour
{
	public UILabel text;

	public string[] strings;

	public Color from;

	public Color to;

	public UISprite middle;

	private void Start()
	{
		base.enabled = false;
	}

	public void UpdateSpeed(float outBy)
	{
		if (outBy <= 0f)
		{
			base.enabled = false;
			return;
		}
		base.enabled = true;
		// With 3 strings, outBy 0.5 picks index 1; 1 or more clamps to the last.
		int index = Mathf.Min((int)(strings.Length * outBy), strings.Length - 1);
		text.text = StringDB.Get(strings[index]);
		middle.color = Color.Lerp(from, to, outBy);
	}
}
