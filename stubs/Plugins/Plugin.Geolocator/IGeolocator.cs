// Stand-in for the Xam.Plugin.Geolocator package, which is not served here: the members that
// FileSearch's MockLocationService implements.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        bool AllowsBackgroundUpdates { get; set; }

        double DesiredAccuracy { get; set; }

        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        bool IsListening { get; }

        bool PausesLocationUpdatesAutomatically { get; set; }

        bool SupportsHeading { get; }

        event EventHandler<PositionEventArgs> PositionChanged;

        event EventHandler<PositionErrorEventArgs> PositionError;

        Task<Position> GetLastKnownLocationAsync();

        Task<Position> GetPositionAsync(int timeoutMilliseconds = -1, CancellationToken? token = null, bool includeHeading = false);

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);

        Task<bool> StartListeningAsync(int minTime, double minDistance, bool includeHeading = false);

        Task<bool> StopListeningAsync();
    }
}
