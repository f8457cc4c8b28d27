// Stand-in for the Xam.Plugin.Geolocator package, which is not served here: the event argument
// type named by IGeolocator.PositionChanged.
using System;

namespace Plugin.Geolocator.Abstractions
{
    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }
}
