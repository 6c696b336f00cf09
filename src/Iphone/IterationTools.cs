/*
 * Static helpers that walk a GameObject's transform hierarchy. The list forms collect matching
 * components from the root and then down through all descendants or up through every ancestor; the
 * single-result forms stop at the first match, checking the root before its children or its
 * parent. SetActiveRecursively applies one active state to every object in a subtree.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Iteration Tools 
/// </summary>
public static class IterationTools
{
    #region Child/Parent iteration
    public static List<T> FindInChildren<T>(GameObject rootObject) where T : Component
    {
        List<T> result = new List<T>();
        FindInChildren<T>(rootObject, result);
        return result;
    }

    public static void FindInChildren<T>(GameObject rootObject, List<T> result) where T : Component
    {
        // Collection order is the root's own components, then each child's whole subtree in child
        // order.
        result.AddRange(rootObject.GetComponents<T>());
        for (int i = 0; i < rootObject.transform.childCount; i++)
        {
            FindInChildren<T>(rootObject.transform.GetChild(i).gameObject, result);
        }
    }

    public static List<T> FindInParents<T>(GameObject rootObject) where T : Component
    {
        List<T> result = new List<T>();
        FindInParents<T>(rootObject, result);
        return result;
    }

    public static void FindInParents<T>(GameObject rootObject, List<T> result) where T : Component
    {
        // Order is the starting object first, then each parent up to the scene root.
        result.AddRange(rootObject.GetComponents<T>());
        if (rootObject.transform.parent != null)
        {
            FindInParents<T>(rootObject.transform.parent.gameObject, result);
        }
    }

    public static T FindComponentInParents<T>(GameObject rootObject) where T : Component
    {
        if (rootObject.GetComponent<T>() != null)
        {
            return rootObject.GetComponent<T>();
        }

        if (rootObject.transform.parent != null)
        {
            return FindComponentInParents<T>(rootObject.transform.parent.gameObject);
        }

        return null;
    }

    public static T FindComponentInChildren<T>(GameObject rootObject) where T : Component
    {
        if (rootObject.GetComponent<T>() != null)
        {
            return rootObject.GetComponent<T>();
        }

        for (int i = 0; i < rootObject.transform.childCount; i++)
        {
            // Depth-first: the first child's whole subtree is searched before the second child.
            T result = FindComponentInChildren<T>(rootObject.transform.GetChild(i).gameObject);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }
    #endregion


    #region Utility
    public static void SetActiveRecursively(GameObject rootObject, bool _active)
    {
        // The root is set before its children, each child getting the same value.
        rootObject.SetActive(_active);
        foreach (Transform child in rootObject.transform)
        {
            SetActiveRecursively(child.gameObject, _active);
        }
    }

    #endregion
}
