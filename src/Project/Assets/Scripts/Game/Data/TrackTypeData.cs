/*
 * Unity component pairing a track type with its expected best configuration result.
 */
using UnityEngine;

public class TrackTypeData : MonoBehaviour 
{
	public TrackType trackType;
	public ExpectedConfigurationResult bestConfiguration;
}
