// Which set of resources a path belongs to; URResources maps each to a path prefix.
public enum ResourceType
{
    NONE,
    SHARED,
    IP_SPECIFIC
}
