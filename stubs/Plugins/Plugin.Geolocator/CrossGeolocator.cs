// Stand-in for the Xam.Plugin.Geolocator package, which is not served here: only the members FileSearch calls.
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    /// <summary>
    /// The phone host sets Current to its own IGeolocator before the app starts.
    /// </summary>
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; set; }
    }
}
