/*
 * Holds the expected position and target values for each car area, and ValueForArea returns the
 * field that matches a DriverState.Area.
 */
using UnityEngine;

public class ExpectedConfigurationResult : MonoBehaviour
{
    public float expectedPosition = 0.5f;
    
    public float topSpeed = 1;
    
    public float acceleration = 0.8f;
    
    public float grip = 0.5f;
    
    public float braking = 0.5f;
    
    public float durability = 0.5f;
    
    public float ValueForArea(DriverState.Area area)
    {
        switch(area)
        {
            case DriverState.Area.TopSpeed: return topSpeed;
            case DriverState.Area.Acceleration: return acceleration;
            case DriverState.Area.Braking: return braking;
            case DriverState.Area.Durability: return durability;
            case DriverState.Area.Grip: return grip;
            // Areas without a case get 1.0.
            default: return 1.0f;
        }
    }
}
