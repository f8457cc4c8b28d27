// Stand-in for the Plugin.Permissions package, which is not served here: only the members FileSearch calls.
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    /// <summary>
    /// The phone host sets Current to its own IPermissions before the app starts.
    /// </summary>
    public static class CrossPermissions
    {
        public static IPermissions Current { get; set; }
    }
}
