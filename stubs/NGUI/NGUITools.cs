// Stand-in for the NGUI UI toolkit (NGUI 2.x, with the studio's own changes): NGUITools, the helper functions the game calls.
using UnityEngine;

public static class NGUITools
{
	// The first T on `go` or on any of its parents; null when there is none.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		Transform t = go.transform;
		while (t != null)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
			t = t.parent;
		}
		return null;
	}

	// The camera that draws `layer`, preferring one with a UICamera; null when none does.
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		Camera found = null;
		Object[] cameras = Object.FindObjectsOfType(typeof(Camera));
		foreach (Object o in cameras)
		{
			Camera cam = o as Camera;
			if (cam == null || (cam.cullingMask & mask) == 0) continue;
			if (cam.GetComponent<UICamera>() != null) return cam;
			if (found == null) found = cam;
		}
		return found;
	}
}
