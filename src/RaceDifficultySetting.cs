/*
 * Holds three difficulty values, set together by the constructor: a count of target areas, bars
 * per target area, and a time.
 */
using UnityEngine;

class RaceDifficultySetting
{
    public int numTargetAreas;
    public int targetAreaBars;
    public float time;

    public RaceDifficultySetting(int _numTargetAreas, int _targetAreaBars, float _time)
    {
        numTargetAreas = _numTargetAreas;
        targetAreaBars = _targetAreaBars;
        time = _time;
    }
}
