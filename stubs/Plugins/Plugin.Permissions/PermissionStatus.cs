// Stand-in for the Plugin.Permissions package, which is not served here: Granted, which FileSearch
// checks for, and Denied, for a host that refuses.
namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}
