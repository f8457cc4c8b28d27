// Stand-in for the Xam.Plugin.Media package, which is not served here: only the members FileSearch calls.
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>
    /// The phone host sets Current to its own IMedia before the app starts.
    /// </summary>
    public static class CrossMedia
    {
        public static IMedia Current { get; set; }
    }
}
