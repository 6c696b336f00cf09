using UnityEngine;

/// <summary>
/// Wrappers of the editor's Undo and EditorUtility calls, so that SyncChildren-style code can run both from
/// [ContextMenu] entries in the editor and in the player. In the player there is no undo history and nothing to mark
/// dirty, so those calls do nothing; DestroyObjectImmediate still destroys the object.
/// </summary>
public static class EditorHelper
{
    public static void RecordObject(Object objectToUndo, string name)
    {
    }

    public static void RegisterCompleteObjectUndo(Object objectToUndo, string name)
    {
    }

    public static void SetDirty(Object target)
    {
    }

    public static void DestroyObjectImmediate(GameObject objectToDestroy)
    {
        Object.DestroyImmediate(objectToDestroy);
    }
}
