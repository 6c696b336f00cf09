/*
 * Declares data for tuning: TargetRange describes one timed target band with its bounds, timers
 * and scene object, and DifficultySetting bundles speeds, bar size, bar count and bar length
 * range.
 */
using UnityEngine;

struct TargetRange
{
    public float rangeStart;
    public float rangeEnd;
    public float rangeLength;
    public float timeTillActive;
    public float timeTillStart;
    public float timeActive;
    public GameObject rangeObject;
    public float gap;

    /// <summary>
    /// Active once timeTillActive reaches zero while timeActive is non-negative; for example, 0 and
    /// 0.5 is active.
    /// </summary>
    public bool active { get { return timeTillActive <= 0 && timeActive >= 0; } }
}

public class DifficultySetting
{
    public float revSpeed;
    public float movementSpeed;
    public float barSize;
    public int numberOfBars;
    public Vector2 barLengthRange;
    public DifficultySetting(float _revSpeed, float _movementSpeed, float _barSize, int _numberOfBars, Vector2 _barLengthRange)
    {
        revSpeed = _revSpeed;
        movementSpeed = _movementSpeed;
        barSize = _barSize;
        numberOfBars = _numberOfBars;
        barLengthRange = _barLengthRange;
    }
}
