// Stand-in for the Xam.Plugin.Connectivity package, which is not served here: only the members FileSearch calls.
namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}
