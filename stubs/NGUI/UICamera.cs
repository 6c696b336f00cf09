// Stand-in for the NGUI UI toolkit (NGUI 2.x, with the studio's own changes): UICamera, the input of the UI.
// There is no screen to touch: the start's typed `click`/`press`/`release` commands and the tests call
// UICamera.Click(go) and UICamera.Press(go, pressed), which send NGUI's messages to that object's components
// (OnPress(true), OnPress(false), OnClick, and OnDoubleClick for a quick second tap) exactly as a finger on a device would.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	// One finger (or the mouse) on the screen.
	public class MouseOrTouch
	{
		public Vector2 pos;			// where it is now
		public Vector2 lastPos;		// where it was last frame
		public Vector2 delta;		// movement since last frame
		public Vector2 totalDelta;	// movement since it went down
		public GameObject current;	// the object under it
		public GameObject pressed;	// the object it went down on
		public float clickTime;		// when it last tapped
	}

	// The touch being handled while an event is sent; null outside events, as in NGUI.
	public static MouseOrTouch currentTouch = null;
	// Id of that touch: 0, the first finger, while an event is sent.
	public static int currentTouchID = -1;

	static MouseOrTouch mTouch = new MouseOrTouch();
	static GameObject mLastClicked;

	// True while `go` is held down (between Press(go, true) and Press(go, false)).
	public static bool IsHighlighted(GameObject go)
	{
		return go != null && mTouch.pressed != null && mTouch.pressed == go;
	}

	// A tap: the finger goes down on `go` and comes up again: OnPress(true), OnPress(false), OnClick; a second tap
	// on it within a quarter of a second (real time) is a double tap, and OnDoubleClick follows, as NGUI counts them.
	public static void Click(GameObject go)
	{
		if (!CanTouch(go, "click")) return;
		Press(go, true);
		Press(go, false);
		if (go == null || !go.activeInHierarchy) return;	// the release closed it
		Send(go, "OnClick", null);
		float time = Time.realtimeSinceStartup;
		if (go == mLastClicked && mTouch.clickTime + 0.25f > time) Send(go, "OnDoubleClick", null);
		mTouch.clickTime = time;
		mLastClicked = go;
	}

	// The finger goes down on `go` (pressed) or comes up from it: OnPress(pressed).
	public static void Press(GameObject go, bool pressed)
	{
		// Letting go always reaches the object held, as NGUI sends the release to the pressed object.
		bool releasingHeld = !pressed && go != null && mTouch.pressed == go;
		if (!releasingHeld && !CanTouch(go, pressed ? "press" : "release")) return;
		if (pressed)
		{
			Vector3 p = go.transform.position;
			mTouch.pos = mTouch.lastPos = new Vector2(p.x, p.y);
			mTouch.delta = mTouch.totalDelta = Vector2.zero;
			mTouch.current = go;
			mTouch.pressed = go;
		}
		Send(go, "OnPress", pressed);
		if (!pressed && mTouch.pressed == go) mTouch.pressed = null;
	}

	static void Send(GameObject go, string message, object arg)
	{
		MouseOrTouch previousTouch = currentTouch;
		int previousID = currentTouchID;
		currentTouch = mTouch;
		currentTouchID = 0;
		try
		{
			if (arg == null) go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
			else go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
		finally
		{
			currentTouch = previousTouch;
			currentTouchID = previousID;
		}
	}

	// What NGUI's raycast would refuse: an inactive object, one whose collider is switched off, or one under a
	// UICamera that is switched off (the game disables its UI cameras to block input) or whose Camera is switched off
	// (what it draws is not on screen).
	static bool CanTouch(GameObject go, string what)
	{
		string refusal = Refusal(go);
		if (refusal != null) Debug.LogWarning("UICamera: cannot " + what + " " + (go != null ? go.name : "nothing") + ": " + refusal);
		return refusal == null;
	}

	// Why a touch on `go` would not reach it, or null when it would.
	public static string Refusal(GameObject go)
	{
		if (go == null) return "there is nothing there";
		if (!go.activeInHierarchy) return "it is not active";
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return "its collider is disabled";
		UICamera cam = NGUITools.FindInParents<UICamera>(go);
		if (cam != null && !cam.enabled) return "input is off (UICamera " + cam.name + " disabled)";
		Camera drawing = cam != null ? cam.GetComponent<Camera>() : null;
		if (drawing != null && !drawing.enabled) return "it is not drawn (Camera " + drawing.name + " disabled)";
		return null;
	}
}
