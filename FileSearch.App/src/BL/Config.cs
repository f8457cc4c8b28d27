/*
 * Provides a geolocator that reports one fixed position given at construction, and three
 * IAppConfig implementations that each return a fixed API base address, API version and
 * forgot-password address. Code that depends on IGeolocator or IAppConfig can be handed one of
 * these. The geolocator answers only the availability checks and position requests. Most of its
 * other members throw NotSupportedException, so it suits callers that only ask where the device
 * is.
 */
using FileSearch.App.BL.Interfaces;
using FileSearch.ModeloAPI;
using System;
using System.Threading.Tasks;

namespace FileSearch.App.BL
{
    class MockLocationService : Plugin.Geolocator.Abstractions.IGeolocator
    {
        /// <summary>
        /// These are read on every GetPositionAsync call, so changing them after construction
        /// changes the next reported position.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public MockLocationService(double Latitude, double Longitude)
        {
            this.Latitude = Latitude;
            this.Longitude = Longitude;
        }

        #region Interface Implementation

        /// <summary>
        /// Only IsGeolocationAvailable, IsGeolocationEnabled and the two GetPositionAsync overloads
        /// give values; the remaining properties and methods throw NotSupportedException, so
        /// callers must not touch them.
        /// </summary>
        public bool AllowsBackgroundUpdates { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public double DesiredAccuracy { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled => true;
        public bool IsListening => throw new NotSupportedException();
        public bool PausesLocationUpdatesAutomatically { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public bool SupportsHeading => throw new NotSupportedException();

        public event EventHandler<Plugin.Geolocator.Abstractions.PositionEventArgs> PositionChanged;
        public event EventHandler<Plugin.Geolocator.Abstractions.PositionErrorEventArgs> PositionError;

        public Task<Plugin.Geolocator.Abstractions.Position> GetLastKnownLocationAsync()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ignores the timeout, cancellation token and heading flag and completes at once with a
        /// Position that holds only the current Latitude and Longitude; every other Position field
        /// keeps its default.
        /// </summary>
        public async Task<Plugin.Geolocator.Abstractions.Position> GetPositionAsync(int timeoutMilliseconds = -1, System.Threading.CancellationToken? token = default(System.Threading.CancellationToken?), bool includeHeading = false)
        {
            return await System.Threading.Tasks.Task.FromResult(new Plugin.Geolocator.Abstractions.Position { Latitude = Latitude, Longitude = Longitude });
        }

        /// <summary>
        /// Behaves like the millisecond overload, for callers that pass the timeout as a TimeSpan.
        /// </summary>
        public async Task<Plugin.Geolocator.Abstractions.Position> GetPositionAsync(TimeSpan? timeout = default(TimeSpan?), System.Threading.CancellationToken? token = default(System.Threading.CancellationToken?), bool includeHeading = false)
        {
            return await System.Threading.Tasks.Task.FromResult(new Plugin.Geolocator.Abstractions.Position { Latitude = Latitude, Longitude = Longitude });
        }

        public Task<bool> StartListeningAsync(int minTime, double minDistance, bool includeHeading = false)
        {
            throw new NotSupportedException();
        }

        public Task<bool> StopListeningAsync()
        {
            throw new NotSupportedException();
        }
        #endregion
    }

    /// <summary>
    /// All three configurations report VersionAPI.last and differ only in their server addresses.
    /// </summary>
    class ProductionAppConfig : IAppConfig
    {
        public string ApiBaseUrl => "http://api.filesearch.example:31500/";

        public VersionAPI ApiVersion => VersionAPI.last;

        public string ForgotPasswordUrl => "http://web.filesearch.example:31554/cuenta/contrasena-olvidada";
    }

    class ValrotraCoAppConfig : IAppConfig
    {
        public string ApiBaseUrl => "http://api.staging.example/";

        public VersionAPI ApiVersion => VersionAPI.last;

        public string ForgotPasswordUrl => "http://web.staging.example/cuenta/contrasena-olvidada";
    }

    class LocalAppConfig : IAppConfig
    {
        public string ApiBaseUrl => "http://192.168.1.110:51177/";

        public VersionAPI ApiVersion => VersionAPI.last;

        /// <summary>
        /// This configuration has no forgot-password page, so reading the property throws
        /// NotSupportedException instead of returning an address.
        /// </summary>
        public string ForgotPasswordUrl => throw new NotSupportedException();
    }
}
