// Stand-in for the Xam.Plugin.Geolocator package, which is not served here: only the members FileSearch uses.
namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
