/*
 * Pushes a wobbling level into a DialControl every frame. The wobble is added to currentLevel
 * after it has been mapped into responseMin..responseMax.
 */
using UnityEngine;

public class DialResponse : MonoBehaviour {

    public DialControl dial;
    public float nominalLevel;
    public float responseMin;
    public float responseMax;
    public float currentLevel;
    public float naturalPeriod = 0.5f;
    public float naturalAmplitude = 0.1f;

    void Update()
    {
        // The phase is (Time.time mod naturalPeriod) * 2π. With the default 0.5 s this runs from 0
        // to π, so the term rises 0 → 0.1 → 0 every half second.
        float additionalLevel = Mathf.Sin(Time.time % naturalPeriod * (Mathf.PI * 2)) * naturalAmplitude;
        // This local hides the field; the field is the 0..1 input, and the local is that input
        // mapped into the response range.
        float currentLevel = Mathf.Lerp(responseMin, responseMax, this.currentLevel);
        float total = additionalLevel + currentLevel;

        if (dial != null)
        {
            dial.currentLevel = nominalLevel + total;
            dial.SyncChildren();
        }
    }
}
