using System.Collections.Generic;

/// <summary>
/// An int value with a weight, for shuffles where heavier values tend to come out earlier
/// </summary>
public class WeightedInt
{
    public int m_intValue;
    public int m_weight;

    public WeightedInt(int value, int weight)
    {
        m_intValue = value;
        m_weight = weight;
    }

    /// <summary>
    /// Reorder the list in place: each place is filled by a draw from the values still left, with a chance
    /// proportional to their weight. Uses UnityEngine.Random, so the order follows Random.seed.
    /// </summary>
    public static void Shuffle(List<WeightedInt> values)
    {
        var remaining = new List<WeightedInt>(values);
        values.Clear();

        while (remaining.Count > 0)
        {
            int totalWeight = 0;
            foreach (WeightedInt value in remaining)
            {
                totalWeight += System.Math.Max(value.m_weight, 0);
            }

            int chosen = 0;
            if (totalWeight > 0)
            {
                int draw = UnityEngine.Random.Range(0, totalWeight);
                for (int i = 0; i < remaining.Count; i++)
                {
                    draw -= System.Math.Max(remaining[i].m_weight, 0);
                    if (draw < 0)
                    {
                        chosen = i;
                        break;
                    }
                }
            }
            else
            {
                // no weights to go by, all are as likely
                chosen = UnityEngine.Random.Range(0, remaining.Count);
            }

            values.Add(remaining[chosen]);
            remaining.RemoveAt(chosen);
        }
    }
}
