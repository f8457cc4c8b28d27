/*
 * Decides whether the local database should be used, based on the device's connection state.
 */
using FileSearch.App.Helpers;
using FileSearch.ModeloAPI;
using Plugin.Connectivity.Abstractions;

namespace FileSearch.App.Helpers
{
    class ConnectionManager : IConnectionManager
    {
        private IConnectivity ConnectivityInstance;

        public ConnectionManager(IConnectivity ConnectivityInstance)
        {
            this.ConnectivityInstance = ConnectivityInstance;
        }

        #region IConnectionManager

        public bool UsarBaseDeDatosLocal()
        {
            // When the connectivity plugin is unsupported the local database is never chosen;
            // otherwise it is chosen while the device is offline.
            if (!Plugin.Connectivity.CrossConnectivity.IsSupported)
                return false;

            return !ConnectivityInstance.IsConnected;
        }

        #endregion

    }
}
