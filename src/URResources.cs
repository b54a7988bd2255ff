/*
 * Loads resources by forwarding each call to TRResources after prefixing the path with a string
 * chosen from ResourceType. The plain, typed, async and load-all overloads differ only in which
 * TRResources method receives the prefixed path.
 */
using Object = UnityEngine.Object;

public static class URResources
{
    public static Object Load(ResourceType type, string path)
    {
        return TRResources.Load(GetPrefixForResourceType(type) + path);
    }

    public static T Load<T>(ResourceType type, string path) where T : Object
    {
        return TRResources.Load<T>(GetPrefixForResourceType(type) + path);
    }

    public static Object Load(ResourceType type, string path, System.Type systemTypeInstance)
    {
        return TRResources.Load(GetPrefixForResourceType(type) + path, systemTypeInstance);
    }

    public static TRResourceRequest LoadAsync(ResourceType type, string path)
    {
        return TRResources.LoadAsync(GetPrefixForResourceType(type) + path);
    }

    public static TRResourceRequest LoadAsync<T>(ResourceType type, string path) where T : Object
    {
        return TRResources.LoadAsync<T>(GetPrefixForResourceType(type) + path);
    }

    public static TRResourceRequest LoadAsync(ResourceType type, string path, System.Type objectType)
    {
        return TRResources.LoadAsync(GetPrefixForResourceType(type) + path, objectType);
    }

    public static T[] LoadAll<T>(ResourceType type, string path) where T : Object
    {
        return TRResources.LoadAll<T>(GetPrefixForResourceType(type) + path);
    }

    /// <summary>
    /// Every case, including default, breaks to the same return, so the prefix is empty for each
    /// type and paths reach TRResources unchanged.
    /// </summary>
    public static string GetPrefixForResourceType(ResourceType type)
    {
        switch (type)
        {
            case ResourceType.NONE:            break;
            case ResourceType.SHARED:          break;
            case ResourceType.IP_SPECIFIC:     break;
            default:                           break;
        }
        return string.Empty;
    }
}
