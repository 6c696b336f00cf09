/*
 * Lists every loaded Unity object type with its instance count on screen, largest count first,
 * recomputed on every OnGUI call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DetectLeaks : MonoBehaviour
{
    public DetectLeaks()
    {
    }

    void OnGUI()
    {
        Dictionary<string, int> objectTypeCount = new Dictionary<string, int>();

        // Searching for the base Object type counts every loaded object, and this whole scan
        // repeats on each GUI event.
        UnityEngine.Object[] allObjects = (UnityEngine.Object[])UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Object));
        foreach (UnityEngine.Object unityObject in allObjects)
        {
            string typeName = unityObject.GetType().ToString();
            if (objectTypeCount.ContainsKey(typeName))
            {
                objectTypeCount[typeName]++;
            }
            else
            {
                objectTypeCount[typeName] = 1;
            }
        }

        List<KeyValuePair<string, int>> objectTypeCounts = new List<KeyValuePair<string, int>>(objectTypeCount);
        // The arguments are compared in reverse order so that higher counts come first.
        objectTypeCounts.Sort(delegate(KeyValuePair<string, int> firstPair, KeyValuePair<string, int> nextPair)
        {
            return nextPair.Value.CompareTo(firstPair.Value);
        });

        foreach (KeyValuePair<string, int> keyValuePair in objectTypeCounts)
        {
            // The number shown is an instance count with "b" appended.
            GUILayout.Label(keyValuePair.Key + ": " + keyValuePair.Value +"b");
        }
    }
}
