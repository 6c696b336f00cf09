/*
 * Sets one global shader float that any shader reading "g_UVoffset" picks up. Start pushes the
 * inspector value, also in edit mode. The static SetBlurred switches between two fixed values.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class WheelBlur : MonoBehaviour
{
    private const float kBlurredWheelParam = 0f;
    private const float kUnblurredWheelParam = 0.085f;
    
    public float WheelBlurShaderParam;

	// Use this for initialization
	void Start() {
        SetParameter(WheelBlurShaderParam);
	}

    /// <summary>
    /// Static, so callers need no instance. The global value stays until the next call replaces it.
    /// </summary>
    public static void SetBlurred(bool blurred)
    {
        if (blurred)
        {
            SetParameter(kBlurredWheelParam);
        }
        else
        {
            SetParameter(kUnblurredWheelParam);
        }
    }

    private static void SetParameter(float newValue)
    {
        Shader.SetGlobalFloat("g_UVoffset", newValue);
    }
}
