/*
 * Shuffles a list in place using Unity's Random.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ListRandomiser
{
    public static void Shuffle<T>(IList<T> list)
    {
        int count = list.Count;
        while (count > 1)
        {
            count--;
            // The integer Range excludes its upper bound, so this picks 0 through count inclusive.
            int rng = Random.Range(0, count + 1);
            T single = list[rng];
            list[rng] = list[count];
            list[count] = single;
        }
    }
}
