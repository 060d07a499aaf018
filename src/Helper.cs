/*
 * Wraps Unity's Debug logging in three calls and adds two object helpers: one sets a layer on an
 * object and, by recursion, on every descendant, and the other builds an empty object with the
 * given name.
 */
using UnityEngine;

/// <summary>
/// Small shared helpers: logging through Debug, layers set down a hierarchy, new objects.
/// </summary>
public static class Helper
{
    public static void Log(object message)
    {
        Debug.Log(message);
    }

    public static void LogWarning(object message)
    {
        Debug.LogWarning(message);
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }

    public static void SetGameObjectLayer(GameObject obj, int layer)
    {
        if (obj == null)
        {
            return;
        }
        obj.layer = layer;
        // Each child call recurses again, so grandchildren and deeper levels are reached too,
        // depth first.
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            SetGameObjectLayer(obj.transform.GetChild(i).gameObject, layer);
        }
    }

    public static GameObject createGameObject(string name)
    {
        return new GameObject(name);
    }
}
