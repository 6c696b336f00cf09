/*
 * Turns a line-based text layout into map-space geometry and answers position, speed and pit
 * questions about it. The constructor runs Parse, which fills the raw point lists and the per-lane
 * settings, then Normalise, which scales and centres every raw point into lapPoints and
 * pitLanePoints. UpdateMargins reruns Normalise on the kept raw points. The query methods read
 * only the normalised lists and the per-lane settings, turning proportions into positions by
 * walking the polylines by length. Pit-lane settings live in parallel lists indexed by lane
 * number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Track layout read from a text asset (TrackDetails.TrackDefinition).
///
/// Format: one statement a line, words separated by spaces; blank lines and lines starting with '#' are skipped.
///   lap X Y                        a point of the racing line; the points run in lap order from the start/finish
///                                  line, and the line closes back onto the first point
///   pit LANE X Y                   a point of pit lane LANE (0, 1, ...), in order from its entry to its exit
///   pitentry LANE P                lap proportion at which pit lane LANE leaves the racing line
///   pitexit LANE P                 lap proportion at which pit lane LANE rejoins the racing line
///   stalls LANE FIRST LAST         pit stalls FIRST..LAST (stall = pit box number) are in pit lane LANE
///   stallspan LANE FROM TO         proportions along pit lane LANE of its first and last stall (default 1/3 and 2/3)
///   speed P V                      speed at lap proportion P (optional; linear in between, 50 when none is given)
///   margins TOP BOTTOM LEFT RIGHT  room kept free at each side of the map
/// X and Y are in any unit (x to the right, y up). All points are scaled alike and centred so that the layout fills
/// the normalised map square (-0.5 .. 0.5 on both axes) less the margins.
/// </summary>
public class TrackDefinition : ITrackDefinition
{
    private const float kDefaultSpeed = 50.0f;
    /// <summary>
    /// These are a lane's stall span until it has a stallspan statement.
    /// ProportionAlongPitLaneForStall and the PitLane*Stall properties also fall back to them when
    /// there are no lanes.
    /// </summary>
    private const float kDefaultFirstStallProportion = 1.0f / 3.0f;
    private const float kDefaultLastStallProportion = 2.0f / 3.0f;

    /// <summary>
    /// These are fractions of the unit map square, read by Normalise. Setting them directly moves
    /// no point until Normalise runs again, which UpdateMargins does.
    /// </summary>
    public float marginTop;
    public float marginBottom;
    public float marginLeft;
    public float marginRight;

    // As read from the file
    private List<Vector2> rawLapPoints = new List<Vector2>();
    /// <summary>
    /// Indexed by lane number. A lane that only has settings and no pit statements stays an empty
    /// list.
    /// </summary>
    private List<List<Vector2>> rawPitLanePoints = new List<List<Vector2>>();

    // Normalised to the map
    private List<Vector3> lapPoints = new List<Vector3>();
    private List<List<Vector3>> pitLanePoints = new List<List<Vector3>>();

    /// <summary>
    /// Parallel per-lane lists: index N in each belongs to lane N. EnsureLane is the only thing
    /// that grows them, and it grows them all together with rawPitLanePoints.
    /// </summary>
    private List<float> pitEntries = new List<float>();
    private List<float> pitExits = new List<float>();
    private List<int> firstStalls = new List<int>();
    private List<int> lastStalls = new List<int>();
    private List<float> firstStallProportions = new List<float>();
    private List<float> lastStallProportions = new List<float>();

    /// <summary>
    /// Each entry holds a lap proportion in x and a speed in y. Parse sorts them by x when it ends.
    /// </summary>
    private List<Vector2> speeds = new List<Vector2>();

    public TrackDefinition(TextAsset asset)
    {
        // A null asset is parsed as empty text. Parse logs the short racing line, every list stays
        // empty, and the queries fall back to their defaults.
        Parse(asset != null ? asset.text : string.Empty);
        Normalise();
    }

    #region Parsing
    private static float ParseFloat(string value)
    {
        // The invariant culture makes "0.5" read the same whatever the device locale. Malformed
        // text throws, and Parse catches it and logs a bad line.
        return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    private static int ParseInt(string value)
    {
        return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    private void EnsureLane(int lane)
    {
        // Pads every per-lane list up to the lane index, so mentioning lane 3 first also creates
        // lanes 0 to 2 with defaults. A negative lane adds nothing, and the indexing that follows
        // throws, which ends up as a logged bad line.
        while (rawPitLanePoints.Count <= lane)
        {
            rawPitLanePoints.Add(new List<Vector2>());
            pitEntries.Add(0.0f);
            pitExits.Add(0.0f);
            firstStalls.Add(0);
            // First stall 0 and last stall -1 make an empty range, so a lane with no stalls
            // statement never matches in PitLaneForStall.
            lastStalls.Add(-1);
            firstStallProportions.Add(kDefaultFirstStallProportion);
            lastStallProportions.Add(kDefaultLastStallProportion);
        }
    }

    private void Parse(string text)
    {
        // Splitting on '\n' alone leaves a trailing '\r' on CRLF line endings; the Trim below
        // removes it.
        string[] lines = text.Split(new char[] { '\n' });
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }

            // Runs of spaces or tabs count as one separator, so columns may be aligned.
            string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // A parse error or a missing word (index out of range) on a line is caught below, so
            // the rest of the file still loads.
            try
            {
                switch (words[0])
                {
                    case "lap":
                        rawLapPoints.Add(new Vector2(ParseFloat(words[1]), ParseFloat(words[2])));
                        break;
                    case "pit":
                    {
                        int lane = ParseInt(words[1]);
                        EnsureLane(lane);
                        rawPitLanePoints[lane].Add(new Vector2(ParseFloat(words[2]), ParseFloat(words[3])));
                        break;
                    }
                    case "pitentry":
                    {
                        int lane = ParseInt(words[1]);
                        EnsureLane(lane);
                        pitEntries[lane] = ParseFloat(words[2]);
                        break;
                    }
                    case "pitexit":
                    {
                        int lane = ParseInt(words[1]);
                        EnsureLane(lane);
                        pitExits[lane] = ParseFloat(words[2]);
                        break;
                    }
                    case "stalls":
                    {
                        int lane = ParseInt(words[1]);
                        EnsureLane(lane);
                        firstStalls[lane] = ParseInt(words[2]);
                        lastStalls[lane] = ParseInt(words[3]);
                        break;
                    }
                    case "stallspan":
                    {
                        int lane = ParseInt(words[1]);
                        EnsureLane(lane);
                        firstStallProportions[lane] = ParseFloat(words[2]);
                        lastStallProportions[lane] = ParseFloat(words[3]);
                        break;
                    }
                    case "speed":
                        speeds.Add(new Vector2(ParseFloat(words[1]), ParseFloat(words[2])));
                        break;
                    case "margins":
                        marginTop = ParseFloat(words[1]);
                        marginBottom = ParseFloat(words[2]);
                        marginLeft = ParseFloat(words[3]);
                        marginRight = ParseFloat(words[4]);
                        break;
                    default:
                        // Line numbers in the logs are 1-based, matching a text editor.
                        DebugOut.LogWarning(string.Format("Track definition: unknown statement on line {0}: {1}", i + 1, line));
                        break;
                }
            }
            catch (Exception e)
            {
                DebugOut.LogError(string.Format("Track definition: bad line {0} ({1}): {2}", i + 1, line, e.Message));
            }
        }

        // This is only logged and loading carries on. With one point, every lap coordinate is that
        // point; with none, it is the origin.
        if (rawLapPoints.Count < 2)
        {
            DebugOut.LogError("Track definition has fewer than two points on its racing line");
        }

        // Statements may come in any order. The sort lets SpeedForLapProportion find the
        // bracketing pair with one forward scan.
        speeds.Sort((a, b) => a.x.CompareTo(b.x));
    }
    #endregion

    #region Normalisation
    public void UpdateMargins(float top, float bottom, float left, float right)
    {
        // The comparison is exact, so only a real change pays for renormalising all points.
        if (top != marginTop || bottom != marginBottom || left != marginLeft || right != marginRight)
        {
            marginTop = top;
            marginBottom = bottom;
            marginLeft = left;
            marginRight = right;
            Normalise();
        }
    }

    private void Normalise()
    {
        float minX = float.MaxValue, minY = float.MaxValue;
        float maxX = float.MinValue, maxY = float.MinValue;

        // Pit points count towards the bounds too, so a pit lane that sticks out past the racing
        // line still fits on the map.
        List<Vector2> all = new List<Vector2>(rawLapPoints);
        foreach (List<Vector2> lane in rawPitLanePoints)
        {
            all.AddRange(lane);
        }
        foreach (Vector2 point in all)
        {
            minX = Mathf.Min(minX, point.x);
            maxX = Mathf.Max(maxX, point.x);
            minY = Mathf.Min(minY, point.y);
            maxY = Mathf.Max(maxY, point.y);
        }

        // This is the box the layout must fit. For example, marginLeft 0.1 and marginRight 0 give
        // x from -0.4 to 0.5.
        float left = -0.5f + marginLeft;
        float right = 0.5f - marginRight;
        float bottom = -0.5f + marginBottom;
        float top = 0.5f - marginTop;

        float scale = 1.0f;
        if (all.Count > 0)
        {
            float width = maxX - minX;
            float height = maxY - minY;
            float scaleX = width > 0.0f ? (right - left) / width : float.MaxValue;
            float scaleY = height > 0.0f ? (top - bottom) / height : float.MaxValue;
            // The smaller scale is used on both axes, so the shape keeps its aspect ratio. For
            // example, raw x 0..200 and y 0..100 with no margins give scaleX 0.005, scaleY 0.01
            // and scale 0.005. The point (200,100) then maps to (0.5, 0.25), and the layout spans
            // only -0.25..0.25 vertically.
            scale = Mathf.Min(scaleX, scaleY);
            // Both spans are zero when all points coincide, and a scale of 1 then puts that single
            // spot at the map centre.
            if (scale == float.MaxValue)
            {
                scale = 1.0f;
            }
        }

        // Centring uses the middle of the bounding box, not the average of the points, so the box
        // sits in the middle of the margin area.
        Vector2 rawCentre = all.Count > 0 ? new Vector2((minX + maxX) * 0.5f, (minY + maxY) * 0.5f) : Vector2.zero;
        Vector2 mapCentre = new Vector2((left + right) * 0.5f, (bottom + top) * 0.5f);

        lapPoints.Clear();
        foreach (Vector2 point in rawLapPoints)
        {
            lapPoints.Add(Normalised(point, rawCentre, mapCentre, scale));
        }

        pitLanePoints.Clear();
        foreach (List<Vector2> lane in rawPitLanePoints)
        {
            List<Vector3> normalisedLane = new List<Vector3>();
            foreach (Vector2 point in lane)
            {
                normalisedLane.Add(Normalised(point, rawCentre, mapCentre, scale));
            }
            pitLanePoints.Add(normalisedLane);
        }
    }

    /// <summary>
    /// The map is flat in the x/y plane, so z is 0.
    /// </summary>
    private static Vector3 Normalised(Vector2 point, Vector2 rawCentre, Vector2 mapCentre, float scale)
    {
        return new Vector3(mapCentre.x + (point.x - rawCentre.x) * scale, mapCentre.y + (point.y - rawCentre.y) * scale, 0.0f);
    }
    #endregion

    #region Polylines
    /// <summary>
    /// Sums the straight segment lengths; closed adds the segment from the last point back to the
    /// first. Fewer than two points give 0.
    /// </summary>
    private static float PolylineLength(List<Vector3> points, bool closed)
    {
        float length = 0.0f;
        for (int i = 1; i < points.Count; i++)
        {
            length += Vector3.Distance(points[i - 1], points[i]);
        }
        if (closed && points.Count > 1)
        {
            length += Vector3.Distance(points[points.Count - 1], points[0]);
        }
        return length;
    }

    private static Vector3 PointAlongPolyline(List<Vector3> points, bool closed, float proportion)
    {
        if (points.Count == 0)
        {
            return Vector3.zero;
        }
        if (points.Count == 1)
        {
            return points[0];
        }

        // This is the target distance from the first point. For example, a closed unit square
        // (length 4) at proportion 0.3 gives 1.2, which passes the first side and lands 0.2 along
        // the second.
        float remaining = proportion * PolylineLength(points, closed);
        int segments = closed ? points.Count : points.Count - 1;
        for (int i = 0; i < segments; i++)
        {
            Vector3 from = points[i];
            Vector3 to = points[(i + 1) % points.Count];
            float segmentLength = Vector3.Distance(from, to);
            // The last segment takes whatever distance is left, and the clamp pins proportions
            // beyond 1 to its end point.
            if (remaining <= segmentLength || i == segments - 1)
            {
                // A zero-length segment from a repeated point would divide by zero, so t falls
                // back to the segment's start.
                float t = segmentLength > 0.0f ? Mathf.Clamp01(remaining / segmentLength) : 0.0f;
                return Vector3.Lerp(from, to, t);
            }
            remaining -= segmentLength;
        }
        return points[closed ? 0 : points.Count - 1];
    }
    #endregion

    #region ITrackDefinition
    public float LapLength
    {
        // Recomputed on each call, in normalised map units, including the closing segment back to
        // the start/finish point.
        get { return PolylineLength(lapPoints, true); }
    }

    public float PitLaneLength(int laneIndex)
    {
        if (laneIndex < 0 || laneIndex >= pitLanePoints.Count)
        {
            return 0.0f;
        }
        return PolylineLength(pitLanePoints[laneIndex], false);
    }

    public int PitLaneCount
    {
        get { return pitLanePoints.Count; }
    }

    public Vector3 CoordinateForLapProportion(float lapProportion)
    {
        // Keeps only the fractional part so that laps wrap: 1.25 and -0.75 both become 0.25.
        float proportion = lapProportion - Mathf.Floor(lapProportion);
        return PointAlongPolyline(lapPoints, true, proportion);
    }

    public float SpeedForLapProportion(float lapProportion)
    {
        if (speeds.Count == 0)
        {
            return kDefaultSpeed;
        }

        float proportion = lapProportion - Mathf.Floor(lapProportion);
        // The first speed holds before the first point and the last speed after the last point.
        // Nothing blends across the finish line from the last point back to the first.
        if (proportion <= speeds[0].x)
        {
            return speeds[0].y;
        }
        for (int i = 1; i < speeds.Count; i++)
        {
            if (proportion <= speeds[i].x)
            {
                // For example, points (0.2, 40) and (0.6, 80) with proportion 0.4 give t 0.5 and
                // speed 60.
                float t = Mathf.InverseLerp(speeds[i - 1].x, speeds[i].x, proportion);
                return Mathf.Lerp(speeds[i - 1].y, speeds[i].y, t);
            }
        }
        return speeds[speeds.Count - 1].y;
    }

    public Vector3 CoordinateForPitLane(int laneIndex, float proportion)
    {
        if (laneIndex < 0 || laneIndex >= pitLanePoints.Count)
        {
            // An unknown lane, which is any lane when the file has none, resolves to the
            // start/finish point.
            return CoordinateForLapProportion(0.0f);
        }
        return PointAlongPolyline(pitLanePoints[laneIndex], false, Mathf.Clamp01(proportion));
    }

    public Vector3 CoordinateForPitStall(int stall)
    {
        // Finds the stall's lane first, then the stall's place along that lane, and walks the lane
        // polyline to it.
        return CoordinateForPitLane(PitLaneForStall(stall), ProportionAlongPitLaneForStall(stall));
    }

    public int PitLaneForStall(int stallIndex)
    {
        for (int lane = 0; lane < pitLanePoints.Count; lane++)
        {
            // The first lane whose inclusive range holds the stall wins, so overlapping ranges
            // resolve to the lower lane. A stall that no lane claims goes to lane 0.
            if (stallIndex >= firstStalls[lane] && stallIndex <= lastStalls[lane])
            {
                return lane;
            }
        }
        return 0;
    }

    public float LapProportionForPitEntry(int laneIndex)
    {
        // An unknown lane gives 0, the start/finish line.
        return (laneIndex >= 0 && laneIndex < pitEntries.Count) ? pitEntries[laneIndex] : 0.0f;
    }

    public float LapProportionForPitExit(int laneIndex)
    {
        return (laneIndex >= 0 && laneIndex < pitExits.Count) ? pitExits[laneIndex] : 0.0f;
    }

    public float ProportionAlongPitLaneForStall(int stallIndex)
    {
        int lane = PitLaneForStall(stallIndex);
        // This is true only when there are no lanes at all, since PitLaneForStall then returns 0.
        if (lane >= firstStalls.Count)
        {
            return kDefaultFirstStallProportion;
        }

        // For example, stalls 1..9 with the default span give stall 5 a t of 0.5 and proportion
        // 0.5, and stall 1 gets 1/3. A lane with one stall, or none, gives t 0 and so its
        // first-stall proportion. InverseLerp clamps, so a stall outside the range lands at an
        // end.
        float t = lastStalls[lane] > firstStalls[lane] ? Mathf.InverseLerp(firstStalls[lane], lastStalls[lane], stallIndex) : 0.0f;
        return Mathf.Lerp(firstStallProportions[lane], lastStallProportions[lane], t);
    }

    public Vector3 PitLaneEntry
    {
        // These pit-lane shortcuts all use lane 0.
        get { return CoordinateForPitLane(0, 0.0f); }
    }

    public Vector3 PitLaneExit
    {
        get { return CoordinateForPitLane(0, 1.0f); }
    }

    public Vector3 PitLaneFirstStall
    {
        get { return CoordinateForPitLane(0, firstStallProportions.Count > 0 ? firstStallProportions[0] : kDefaultFirstStallProportion); }
    }

    public Vector3 PitLaneLastStall
    {
        get { return CoordinateForPitLane(0, lastStallProportions.Count > 0 ? lastStallProportions[0] : kDefaultLastStallProportion); }
    }
    #endregion
}
