// Stand-in for the Xam.Plugin.Geolocator package, which is not served here: the event argument
// type named by IGeolocator.PositionError.
using System;

namespace Plugin.Geolocator.Abstractions
{
    public class PositionErrorEventArgs : EventArgs
    {
    }
}
