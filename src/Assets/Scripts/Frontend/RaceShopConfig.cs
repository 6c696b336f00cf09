/// <summary>
/// RaceShopConfig.cs
///
/// Resets and enables or disables the race shop orbit camera.
///
/// </summary>

using System;
using UnityEngine;

/// <summary>
/// Each instance links a race shop car to an orbit camera, and the static methods below act on
/// every instance in the scene at once. Camera suspension is tracked in one static counter that all
/// instances share.
/// </summary>
public class RaceShopConfig : MonoBehaviour
{
    public RaceShopCar car;
    public OrbitRotateZoom orbitCamera;

    void Start()
    {
        if ( orbitCamera != null )
        {
            // This runs before EnforceCameraControl, so the camera gets its initial update even if
            // control is suspended and the camera is disabled straight after.
            orbitCamera.ForceInitialUpdate();
        }

        EnforceCameraControl();
    }

    public static void SetupCameraTapDetector(CameraTapDetector tapDetector)
    {
        // FindObjectsOfType only returns loaded, active objects, so an inactive RaceShopConfig is
        // not given the tap detector.
        foreach (RaceShopConfig raceShop in UnityEngine.Object.FindObjectsOfType(typeof(RaceShopConfig)))
        {
            if (raceShop.orbitCamera != null)
            {
                raceShop.orbitCamera.SetupInputProvider(tapDetector);
            }
        }
    }

    /// <summary>
    /// Counts how many EnableCameraControl(false) calls are still waiting for a matching true.
    /// Cameras are enabled only while it is zero. Example: false, false, true leaves 1, so the
    /// cameras stay off; a second true brings it to 0 and turns them back on.
    /// </summary>
    static int suspendControlCounter = 0;
    public static void EnableCameraControl(bool enable)
    {
        bool controlChanged = false;

        if (!enable)
        {
            // Only the first suspension changes the cameras. Nested suspensions just add to the
            // count.
            if (suspendControlCounter == 0)
            {
                controlChanged = true;
            }

            ++suspendControlCounter;
        }
        else
        {
            --suspendControlCounter;

            if ( suspendControlCounter == 0 )
            {
                controlChanged = true;
            }
            else if (suspendControlCounter < 0)
            {
                DebugOut.LogWarning("Mismatched RaceShopConfig.EnableCameraControl(false)");
                suspendControlCounter = 0;
            }
        }

        if (controlChanged)
        {
            EnforceCameraControl();
        }
    }

    public static void EnforceCameraControl()
    {
        // This state is global, so every RaceShopConfig gets the same enabled flag, including one
        // created after the last change once its Start runs.
        bool controlEnabled = suspendControlCounter == 0;

        foreach (RaceShopConfig raceShop in UnityEngine.Object.FindObjectsOfType(typeof(RaceShopConfig)))
        {
            if (raceShop.orbitCamera != null)
            {
                raceShop.orbitCamera.enabled = controlEnabled;
            }
        }
    }

    public static void ResetCameraToDefault()
    {
        foreach (RaceShopConfig raceShop in UnityEngine.Object.FindObjectsOfType(typeof(RaceShopConfig)))
        {
            if (raceShop.orbitCamera != null)
            {
                raceShop.orbitCamera.ResetToDefault();
            }
        }
    }
}
