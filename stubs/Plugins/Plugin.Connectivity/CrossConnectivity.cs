// Stand-in for the Xam.Plugin.Connectivity package, which is not served here: only the members FileSearch calls.
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    /// <summary>
    /// The phone host sets Current to its own IConnectivity before the app starts.
    /// </summary>
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; set; }

        /// <summary>
        /// True once the host has set Current.
        /// </summary>
        public static bool IsSupported => Current != null;
    }
}
