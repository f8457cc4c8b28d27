// Stand-in for the Plugin.Permissions package, which is not served here: only the values FileSearch uses.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Storage
    }
}
