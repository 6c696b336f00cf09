// Stand-in for the NGUI UI toolkit (NGUI 2.x, with the studio's own changes): the widgets.
// UIWidget, UILabel (with the studio's mPreLocalised flag), UISprite, UISlicedSprite, UITexture and UIFont.
// Widgets only hold their values (text, sprite name, colour, depth, texture); nothing is drawn.
using System.Text;
using UnityEngine;

// The base of every drawn element.
public class UIWidget : MonoBehaviour
{
	// Where the widget's origin sits within its rectangle.
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	Color mColor = Color.white;
	int mDepth = 0;
	Texture mMainTexture;
	Pivot mPivot = Pivot.Center;
	Transform mTrans;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; mColor = c; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public virtual Texture mainTexture
	{
		get { return mMainTexture; }
		set { mMainTexture = value; }
	}

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}

	// Offset of the rectangle from the origin, in units of the widget's size:
	// x is 0 (left edge) to -1 (right edge), y is 0 (top edge) to 1 (bottom edge).
	public Vector2 pivotOffset
	{
		get
		{
			int column = (int)mPivot % 3;
			int row = (int)mPivot / 3;
			return new Vector2(-0.5f * column, 0.5f * row);
		}
	}

	// Size of the widget in units of its transform's scale (one unit square for a plain widget).
	public virtual Vector2 relativeSize
	{
		get { return Vector2.one; }
	}

	// With no atlas to measure, this snaps the widget to whole pixels; a texture widget also takes its texture's size.
	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		t.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
	}
}

// A line (or lines) of text.
public class UILabel : UIWidget
{
	// The studio's hook: how a label turns a string id into the player's language (the start sets it to StringDB.Get).
	public static System.Func<string, string> Localise;

	// The studio's change. False (the default, as a label comes from the scene): the text given to `text` is a
	// StringDB id and the label shows its localised string (through Localise), looked up when it is shown, as NGUI
	// processes a label's text when it draws it. True: the caller has already localised the text (StringDB.Get(...),
	// often with replacements or ToUpper) and the label shows it exactly as given.
	public bool mPreLocalised = false;

	public UIFont font;
	public int lineWidth = 0;

	string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = (value == null) ? "" : value; }
	}

	// What the label shows (stand-in only: the player prints it).
	public string shownText
	{
		get
		{
			if (mPreLocalised || mText.Length == 0 || Localise == null) return mText;
			string shown = Localise(mText);
			return (shown == null) ? "" : shown;
		}
	}

	public override Vector2 relativeSize
	{
		get
		{
			if (font == null) return Vector2.one;
			return font.CalculatePrintedSize(mText, false, UIFont.SymbolStyle.None);
		}
	}
}

// An image from the atlas, named by spriteName.
public class UISprite : UIWidget
{
	string mSpriteName = "";

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = (value == null) ? "" : value; }
	}
}

// A nine-sliced sprite (NGUI 2.x keeps it as its own type).
public class UISlicedSprite : UISprite
{
}

// A widget showing a whole texture (mainTexture).
public class UITexture : UIWidget
{
	public override void MakePixelPerfect()
	{
		Texture tex = mainTexture;
		if (tex != null)
		{
			Vector3 scale = cachedTransform.localScale;
			cachedTransform.localScale = new Vector3(tex.width, tex.height, scale.z);
		}
		base.MakePixelPerfect();
	}
}

// A bitmap font. Without glyph data, text is measured as fixed-width glyphs half as wide as a line is high.
public class UIFont : MonoBehaviour
{
	public enum SymbolStyle
	{
		None,
		Uncolored,
		Colored,
	}

	// Width of one glyph, in units of the font size (line height = 1).
	public float glyphWidth = 0.5f;

	// Size of the printed text in units of the font size: x = longest line, y = number of lines.
	// With encoding, [rrggbb] and [-] colour codes take no room.
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		if (encoding) text = StripColourCodes(text);

		int lines = 1;
		int longest = 0;
		int current = 0;
		foreach (char c in text)
		{
			if (c == '\n')
			{
				lines++;
				current = 0;
				continue;
			}
			current++;
			if (current > longest) longest = current;
		}
		return new Vector2(longest * glyphWidth, lines);
	}

	static string StripColourCodes(string text)
	{
		StringBuilder sb = new StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length)
		{
			if (text[i] == '[')
			{
				if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']')
				{
					i += 3;
					continue;
				}
				if (i + 7 < text.Length && text[i + 7] == ']' && IsHex(text.Substring(i + 1, 6)))
				{
					i += 8;
					continue;
				}
			}
			sb.Append(text[i]);
			i++;
		}
		return sb.ToString();
	}

	static bool IsHex(string s)
	{
		foreach (char c in s)
		{
			if (!System.Uri.IsHexDigit(c)) return false;
		}
		return true;
	}
}
