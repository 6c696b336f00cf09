// Stand-in for the NGUI UI toolkit (NGUI 2.x, with the studio's own changes): button behaviours and text input.
// UIButtonMessage, UIButtonSound (with the studio's UIBUTTONSOUND enum and m_userInterfaceButtonSound),
// UIButtonColor, UIImageButton and UIInput. They react to the NGUI messages UICamera sends
// (OnPress(bool), OnClick, OnHover(bool), OnDoubleClick).
using UnityEngine;

// Sends functionName to target (or to its own object) when its trigger happens.
public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick,
	}

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren = false;

	void OnHover(bool isOver)
	{
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))) Send();
	}

	void OnPress(bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send();
	}

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick) Send();
	}

	void OnDoubleClick()
	{
		if (enabled && trigger == Trigger.OnDoubleClick) Send();
	}

	// The handler gets this button's object as its argument.
	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject receiver = (target != null) ? target : gameObject;

		if (includeChildren)
		{
			Transform[] all = receiver.GetComponentsInChildren<Transform>();
			foreach (Transform t in all)
			{
				if (t != null) t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}

// Plays the button's interface sound when it is clicked. Studio change: the sound is one of the game's named
// audio events (UIBUTTONSOUND) instead of an AudioClip.
public class UIButtonSound : MonoBehaviour
{
	public enum UIBUTTONSOUND
	{
		SFX_SELECT,
		SFX_ERROR,
	}

	// How the event is played: the start sets it to the game's AudioController.PlayEvent.
	public static System.Action<string> PlayEvent;

	public UIBUTTONSOUND m_userInterfaceButtonSound = UIBUTTONSOUND.SFX_SELECT;

	void OnClick()
	{
		if (enabled && PlayEvent != null) PlayEvent(m_userInterfaceButtonSound.ToString());
	}
}

// Tints the button's widget while it is pressed, and back to defaultColor when it is let go.
public class UIButtonColor : MonoBehaviour
{
	// The object whose widget is tinted (this one when unset).
	public GameObject tweenTarget;
	public Color pressed = new Color(0.72f, 0.72f, 0.72f, 1f);

	bool mHaveDefault = false;
	Color mDefault = Color.white;

	public Color defaultColor
	{
		get
		{
			if (!mHaveDefault)
			{
				UIWidget w = TargetWidget();
				if (w != null) mDefault = w.color;
				mHaveDefault = true;
			}
			return mDefault;
		}
		set
		{
			mDefault = value;
			mHaveDefault = true;
		}
	}

	UIWidget TargetWidget()
	{
		GameObject go = (tweenTarget != null) ? tweenTarget : gameObject;
		return go.GetComponent<UIWidget>();
	}

	void OnPress(bool isPressed)
	{
		if (!enabled) return;
		Color normal = defaultColor;
		UIWidget w = TargetWidget();
		if (w != null) w.color = isPressed ? pressed : normal;
	}
}

// Swaps the target sprite's image: normalSprite, hoverSprite while highlighted, pressedSprite while held.
public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;

	void OnEnable()
	{
		Show(normalSprite);
	}

	void OnHover(bool isOver)
	{
		if (enabled) Show(isOver ? hoverSprite : normalSprite);
	}

	void OnPress(bool isPressed)
	{
		if (enabled) Show(isPressed ? pressedSprite : normalSprite);
	}

	void Show(string sprite)
	{
		if (target == null) target = GetComponentInChildren<UISprite>();
		if (target != null && !string.IsNullOrEmpty(sprite)) target.spriteName = sprite;
	}
}

// A text field. `text` is what was typed; the label shows it, or defaultText while it is empty.
public class UIInput : MonoBehaviour
{
	public UILabel label;

	bool mInit = false;
	bool mSelected = false;
	string mText = "";
	string mDefaultText = "";

	void Init()
	{
		if (mInit) return;
		mInit = true;
		if (label == null) label = GetComponentInChildren<UILabel>();
		// The label's text from the scene is the hint shown while nothing is typed: a StringDB id, as the scene's labels hold.
		if (label != null) mDefaultText = label.shownText;
	}

	public string text
	{
		get
		{
			Init();
			return mText;
		}
		set
		{
			Init();
			mText = (value == null) ? "" : value;
			UpdateLabel();
		}
	}

	public string defaultText
	{
		get
		{
			Init();
			return mDefaultText;
		}
		set
		{
			Init();
			mDefaultText = (value == null) ? "" : value;
			UpdateLabel();
		}
	}

	// Sent by NGUI when the field gains or loses the keyboard.
	void OnSelect(bool isSelected)
	{
		Init();
		mSelected = isSelected;
		UpdateLabel();
	}

	void UpdateLabel()
	{
		if (label == null) return;
		// Typed text and hints are shown as they are, never looked up in the string table.
		label.mPreLocalised = true;
		if (mText.Length > 0 || mSelected) label.text = mText;
		else label.text = mDefaultText;
	}
}
