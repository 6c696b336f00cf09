/*
 * Scales debug GUI coordinates by the screen height relative to a 640-pixel reference, and builds
 * slash-separated hierarchy paths for scene objects.
 */
using UnityEngine;

public static class DebugUIHelper
{
	public static float UIScale
	{
		get
		{
			// A 1280-pixel-tall screen gives a scale of 2, so a 100-wide rect becomes 200 wide.
			return (float)Screen.height / 640.0f;
		}
	}
	
	public static Rect ScaledRect( Rect input )
	{
		return new Rect(input.xMin * UIScale, input.yMin * UIScale, input.width * UIScale, input.height * UIScale);
	}
	
	public static Vector2 ScaledVector(Vector2 input)
	{
		return new Vector2(input.x * UIScale, input.y * UIScale);
	}
	
	public static float ScaledValue(float input)
	{
		return input * UIScale;
	}
	
	public static string ScenePath(GameObject sceneObject)
	{
		return TransformPath(sceneObject.transform);
	}
	
	public static string ScenePath(Component component)
	{
        return TransformPath(component.gameObject.transform);
	}
	
	public static string TransformPath(Transform transform)
	{
		if (transform.parent == null)
		{
			return string.Empty;
		}
		
		// The root's own name is left out. A child "B" under root "A" yields "/B", and a root
		// yields an empty string.
		return TransformPath(transform.parent) + "/" + transform.name;
	}
}
