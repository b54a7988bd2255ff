/*
 * Wraps the engine's Resources loader. Each synchronous method passes its path, and the type when
 * one is given, straight to Resources.Load or LoadAll and returns the result. The async methods
 * wrap the engine's ResourceRequest in a TRResourceRequest, which callers poll through isDone
 * before reading asset.
 */
using UnityEngine;
using Object = UnityEngine.Object;

// The game's loader: every load goes to the engine's Resources folder.
public static class TRResources
{
    public static Object Load(string path)
    {
        return Resources.Load(path);
    }

    public static T Load<T>(string path) where T : Object
    {
        return Resources.Load<T>(path);
    }

    public static Object Load(string path, System.Type systemTypeInstance)
    {
        return Resources.Load(path, systemTypeInstance);
    }

    public static TRResourceRequest LoadAsync(string path)
    {
        return new TRResourceRequest(Resources.LoadAsync(path));
    }

    public static TRResourceRequest LoadAsync<T>(string path) where T : Object
    {
        return new TRResourceRequest(Resources.LoadAsync<T>(path));
    }

    public static TRResourceRequest LoadAsync(string path, System.Type objectType)
    {
        return new TRResourceRequest(Resources.LoadAsync(path, objectType));
    }

    public static T[] LoadAll<T>(string path) where T : Object
    {
        return Resources.LoadAll<T>(path);
    }
}
