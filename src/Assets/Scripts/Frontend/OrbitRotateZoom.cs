/*
 * Places a camera on a sphere around orbitCentre from yaw, pitch and distance, and updates it
 * every frame from touches read through an IInputProvider. One active touch turns the camera by
 * how far the touch moved since the last frame. Two touches zoom by how much their separation
 * changed. Nothing moves until SetupInputProvider has been called. Awake saves the inspector
 * values that ResetToDefault puts back.
 */
using UnityEngine;

/// <summary>
/// Race shop camera: orbits the car with one finger and zooms with two. The touches come from an input
/// provider (the front end's CameraTapDetector, which sees the taps that the UI does not use).
/// </summary>
public class OrbitRotateZoom : MonoBehaviour
{
    public interface IInputProvider
    {
        bool SingleTouchActive { get; }
        bool DoubleTouchActive { get; }
        int ActiveTouchCount { get; }
        Vector2? TrackingPosition { get; }
        float? TouchSeparation { get; }
        bool SingleTouchJustFinished { get; }
    }

    // The point the camera orbits and looks at (the car on its stand)
    public Vector3 orbitCentre = new Vector3(0.0f, 0.5f, 0.0f);

    public float distance = 6.0f;
    public float minDistance = 3.5f;
    public float maxDistance = 10.0f;

    // Degrees around the car and above the horizon
    public float yaw = 135.0f;
    public float pitch = 15.0f;
    public float minPitch = 2.0f;
    public float maxPitch = 60.0f;

    // Degrees per pixel dragged, distance per pixel pinched
    public float rotateSpeed = 0.25f;
    public float zoomSpeed = 0.02f;

    private IInputProvider inputProvider;

    private float defaultDistance;
    private float defaultYaw;
    private float defaultPitch;

    /// <summary>
    /// These are last frame's readings. Null means there is no baseline yet, so the first frame of
    /// a gesture only records a reading. Each branch clears the other gesture's reading, so
    /// switching from pinch to drag cannot jump.
    /// </summary>
    private Vector2? lastTrackingPosition;
    private float? lastTouchSeparation;

    void Awake()
    {
        defaultDistance = distance;
        defaultYaw = yaw;
        defaultPitch = pitch;
    }

    public void SetupInputProvider(IInputProvider provider)
    {
        inputProvider = provider;
        lastTrackingPosition = null;
        lastTouchSeparation = null;
    }

    public void ForceInitialUpdate()
    {
        ApplyToTransform();
    }

    public void ResetToDefault()
    {
        distance = defaultDistance;
        yaw = defaultYaw;
        pitch = defaultPitch;
        lastTrackingPosition = null;
        lastTouchSeparation = null;
        ApplyToTransform();
    }

    void Update()
    {
        if (inputProvider == null)
        {
            return;
        }

        if (inputProvider.DoubleTouchActive)
        {
            float? separation = inputProvider.TouchSeparation;
            if (separation.HasValue && lastTouchSeparation.HasValue)
            {
                // Spreading the fingers zooms in: a separation going from 200 to 250 pixels gives
                // 6 - 50 * 0.02 = 5, kept within minDistance..maxDistance.
                distance = Mathf.Clamp(distance - (separation.Value - lastTouchSeparation.Value) * zoomSpeed, minDistance, maxDistance);
            }
            lastTouchSeparation = separation;
            lastTrackingPosition = null;
        }
        else if (inputProvider.SingleTouchActive)
        {
            Vector2? position = inputProvider.TrackingPosition;
            if (position.HasValue && lastTrackingPosition.HasValue)
            {
                Vector2 delta = position.Value - lastTrackingPosition.Value;
                // Yaw wraps into [0, 360), and a 40-pixel drag turns it by 10 degrees. Dragging
                // with a positive y lowers the pitch.
                yaw = Mathf.Repeat(yaw + delta.x * rotateSpeed, 360.0f);
                pitch = Mathf.Clamp(pitch - delta.y * rotateSpeed, minPitch, maxPitch);
            }
            lastTrackingPosition = position;
            lastTouchSeparation = null;
        }
        else
        {
            lastTrackingPosition = null;
            lastTouchSeparation = null;
        }

        ApplyToTransform();
    }

    private void ApplyToTransform()
    {
        float yawRadians = yaw * Mathf.Deg2Rad;
        float pitchRadians = pitch * Mathf.Deg2Rad;
        // This is the direction the rotation below looks along. The camera sits distance units
        // back along it, so it always faces orbitCentre. For example, yaw 0 and pitch 0 give (0,
        // 0, 1), which puts the camera distance units behind the centre on z.
        Vector3 forward = new Vector3(Mathf.Sin(yawRadians) * Mathf.Cos(pitchRadians), -Mathf.Sin(pitchRadians), Mathf.Cos(yawRadians) * Mathf.Cos(pitchRadians));

        transform.position = orbitCentre - forward * distance;
        transform.rotation = Quaternion.Euler(pitch, yaw, 0.0f);
    }
}
