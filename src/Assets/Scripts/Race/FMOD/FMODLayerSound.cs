using System.Xml;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One sound of an FMOD event layer, read from the exported FMOD Designer XML (a "sound" node of a "layer").
/// It covers the part [X, X + Width] of the layer's control parameter (normalised 0..1); where it overlaps the
/// next sound of the layer the two crossfade (FadeIn / FadeOut are set by FMODEventLayer.SetupCrossFade).
/// Plays through an AudioSource on its own object, with the clip loaded from Resources by the sound's name.
/// </summary>
public class FMODLayerSound : MonoBehaviour
{
    public string Name { get; private set; }
    public float X { get; private set; }
    public float Width { get; private set; }

    // Parameter value where the fade in ends / the fade out starts; no fade when they are at the sound's edges
    public float FadeIn { get; set; }
    public float FadeOut { get; set; }

    // Volume from the layer's volume envelopes
    public float VolumeEnvelope { get; set; }

    private float volume = 1.0f;

    // Auto pitch: the pitch follows the parameter, reaching 1 at autoPitchReference and autoPitchAtZero at 0
    private bool autoPitchEnabled;
    private float autoPitchReference = 1.0f;
    private float autoPitchAtZero;

    private float lastParameter;
    private AudioSource source;

    private static float ReadFloat(XmlNode node, string childName, float defaultValue)
    {
        XmlNode child = node.SelectSingleNode(childName);
        float result;
        // Invariant culture makes "0.5" parse the same on every device locale. A missing or
        // unparsable value gives the default.
        if (child != null && float.TryParse(child.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }
        return defaultValue;
    }

    public void Initialise(XmlNode node)
    {
        XmlNode nameNode = node.SelectSingleNode("name");
        Name = nameNode != null ? nameNode.InnerText : "sound";
        X = ReadFloat(node, "x", 0.0f);
        Width = ReadFloat(node, "width", 1.0f);
        // Fades start at the sound's own edges, meaning no crossfade until the layer moves them
        // inward.
        FadeIn = X;
        FadeOut = X + Width;
        VolumeEnvelope = 1.0f;

        float volumeDb = ReadFloat(node, "volume_db", 0.0f);
        // Decibels to linear gain: 0 dB gives 1, -6 dB gives about 0.5. At or below -60 dB the
        // sound is treated as silent.
        volume = volumeDb <= -60.0f ? 0.0f : Mathf.Pow(10.0f, volumeDb / 20.0f);
        volume *= ReadFloat(node, "volume", 1.0f);

        autoPitchEnabled = ReadFloat(node, "autopitchenabled", 0.0f) > 0.0f;
        autoPitchReference = ReadFloat(node, "autopitchreference", 1.0f);
        autoPitchAtZero = ReadFloat(node, "autopitchatzero", 0.0f);

        source = gameObject.GetComponent<AudioSource>();
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
        }
        source.playOnAwake = false;
        // The clip loops. Volume and pitch then follow the parameter without the sound restarting.
        source.loop = true;
        // Resources.Load returns null when no clip has this name.
        source.clip = Resources.Load(Name, typeof(AudioClip)) as AudioClip;
    }

    public bool IsPlaying()
    {
        return source != null && source.isPlaying;
    }

    public void Play()
    {
        if (source != null)
        {
            // The stored parameter is applied first, so playback starts at the right volume and
            // pitch.
            ApplyParameter(lastParameter);
            source.Play();
        }
    }

    public void Stop()
    {
        if (source != null)
        {
            source.Stop();
        }
    }

    public void UpdateParameter(float value)
    {
        // Kept so that a later Play starts from this value.
        lastParameter = value;
        ApplyParameter(value);
    }

    private float CrossFade(float value)
    {
        float fade = 1.0f;
        // Example: with X 0.2 and FadeIn 0.4, value 0.3 gives 0.5. InverseLerp clamps, so outside
        // [X, X + Width] the fade is 0.
        if (FadeIn > X && value < FadeIn)
        {
            fade *= Mathf.InverseLerp(X, FadeIn, value);
        }
        float end = X + Width;
        if (FadeOut < end && value > FadeOut)
        {
            fade *= 1.0f - Mathf.InverseLerp(FadeOut, end, value);
        }
        return fade;
    }

    private void ApplyParameter(float value)
    {
        if (source == null)
        {
            return;
        }

        source.volume = volume * VolumeEnvelope * CrossFade(value);

        // The reference must be above zero because the parameter is divided by it. Lerp clamps, so
        // past the reference the pitch stays 1. Example: at zero 0.5, reference 0.8, value 0.4
        // gives pitch 0.75.
        if (autoPitchEnabled && autoPitchReference > 0.0f)
        {
            source.pitch = Mathf.Lerp(autoPitchAtZero, 1.0f, value / autoPitchReference);
        }
    }
}
