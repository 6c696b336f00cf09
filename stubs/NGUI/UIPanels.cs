// Stand-in for the NGUI UI toolkit (NGUI 2.x, with the studio's own changes): panels and layout.
// UIPanel, UIDrawCall.Clipping, UIRoot, UIGrid, UIDraggablePanel, UICenterOnChild and SpringPanel.
// Nothing is drawn; panels hold their clip rectangle, the grid and the centring really move transforms.
using System.Collections.Generic;
using UnityEngine;

public static class UIDrawCall
{
	public enum Clipping
	{
		None,
		SoftClip,
	}
}

// Groups widgets; with clipping, only what lies inside clipRange shows.
public class UIPanel : MonoBehaviour
{
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;

	// Centre (x, y) and size (z = width, w = height) of the visible area, in the panel's local space.
	public Vector4 clipRange = Vector4.zero;

	// Set when none of the widgets move, so NGUI may skip checking them each frame.
	public bool widgetsAreStatic = false;

	Transform mTrans;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}
}

// The top of an NGUI hierarchy: fixes the virtual screen height the UI is laid out for.
public class UIRoot : MonoBehaviour
{
	// When true the UI takes the real screen height; otherwise manualHeight.
	public bool automatic = false;
	public int manualHeight = 720;

	public int activeHeight
	{
		get
		{
			if (automatic) return Mathf.Max(1, Screen.height);
			return Mathf.Max(1, manualHeight);
		}
	}

	// Virtual pixels per screen pixel.
	public float pixelSizeAdjustment
	{
		get
		{
			int height = Mathf.Max(1, Screen.height);
			return (float)activeHeight / height;
		}
	}
}

// Lays its children out in cells, in order of their names.
public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	// Cells a line holds before the next line starts; 0 keeps everything on one line.
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	// Inactive children take no cell.
	public bool hideInactive = true;

	// The grid lays out what it holds when it first shows (items made before that, as the menus make theirs).
	void Start()
	{
		Reposition();
	}

	public void Reposition()
	{
		List<Transform> children = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (child == null) continue;
			if (hideInactive && !child.gameObject.activeSelf) continue;
			children.Add(child);
		}
		children.Sort(delegate(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); });

		int x = 0;
		int y = 0;
		foreach (Transform child in children)
		{
			float depth = child.localPosition.z;
			if (arrangement == Arrangement.Horizontal)
			{
				child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, depth);
			}
			else
			{
				child.localPosition = new Vector3(cellWidth * y, -cellHeight * x, depth);
			}

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				y++;
			}
		}
	}
}

// A clipped panel whose contents the player drags; scale says along which axes it moves.
public class UIDraggablePanel : MonoBehaviour
{
	public Vector3 scale = new Vector3(1f, 0f, 0f);

	// Speed left over from a drag; it dies away each frame.
	public Vector3 currentMomentum = Vector3.zero;

	UIPanel mPanel;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	// Moves the contents by `relative` while the visible area stays where it is on screen.
	public void MoveRelative(Vector3 relative)
	{
		Transform t = transform;
		t.localPosition = t.localPosition + relative;
		UIPanel p = panel;
		if (p != null)
		{
			Vector4 cr = p.clipRange;
			cr.x -= relative.x;
			cr.y -= relative.y;
			p.clipRange = cr;
		}
	}

	void Update()
	{
		if (currentMomentum.sqrMagnitude < 0.0001f)
		{
			currentMomentum = Vector3.zero;
			return;
		}
		float dt = Time.deltaTime;
		MoveRelative(Vector3.Scale(currentMomentum, scale) * dt);
		// Lose most of the speed within a second.
		currentMomentum = currentMomentum * Mathf.Clamp01(1f - 9f * dt);
	}
}

// Moves a panel to a target local position, easing in over a few frames, then calls onFinished.
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 8f;
	public OnFinished onFinished;

	UIDraggablePanel mDrag;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		if (mDrag == null) mDrag = GetComponent<UIDraggablePanel>();

		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = Vector3.Lerp(before, target, Mathf.Clamp01(strength * Time.deltaTime));
		bool arrived = (after - target).magnitude < 0.01f;
		if (arrived) after = target;

		Vector3 offset = after - before;
		if (mDrag != null)
		{
			mDrag.MoveRelative(offset);
		}
		else
		{
			t.localPosition = after;
			UIPanel p = GetComponent<UIPanel>();
			if (p != null)
			{
				Vector4 cr = p.clipRange;
				cr.x -= offset.x;
				cr.y -= offset.y;
				p.clipRange = cr;
			}
		}

		if (arrived)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}
}

// Sits on the object holding a draggable panel's items; centres the panel on the item nearest its middle.
public class UICenterOnChild : MonoBehaviour
{
	public SpringPanel.OnFinished onFinished;

	GameObject mCenteredObject;

	public GameObject centeredObject
	{
		get { return mCenteredObject; }
	}

	void OnEnable()
	{
		Recenter();
	}

	public void Recenter()
	{
		UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (drag == null) return;
		UIPanel panel = drag.panel;
		if (panel == null) return;

		drag.currentMomentum = Vector3.zero;

		// The middle of the visible area, in world space.
		Transform panelTrans = panel.cachedTransform;
		Vector4 clip = panel.clipRange;
		Vector3 middle = panelTrans.TransformPoint(new Vector3(clip.x, clip.y, 0f));

		Transform closest = null;
		float best = float.MaxValue;
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (child == null || !child.gameObject.activeInHierarchy) continue;
			float distance = (child.position - middle).sqrMagnitude;
			if (distance < best)
			{
				best = distance;
				closest = child;
			}
		}

		if (closest == null)
		{
			mCenteredObject = null;
			return;
		}
		mCenteredObject = closest.gameObject;

		// How far the child is from the middle, in the panel's own space, along the axes it can move.
		Vector3 offset = panelTrans.InverseTransformPoint(closest.position) - panelTrans.InverseTransformPoint(middle);
		if (drag.scale.x == 0f) offset.x = 0f;
		if (drag.scale.y == 0f) offset.y = 0f;
		if (drag.scale.z == 0f) offset.z = 0f;

		SpringPanel spring = SpringPanel.Begin(drag.gameObject, panelTrans.localPosition - offset, 8f);
		spring.onFinished = onFinished;
	}
}
