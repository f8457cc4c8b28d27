// Stand-in for the Xam.Plugins.Settings package, which is not served here: only the members FileSearch calls.
namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);

        void AddOrUpdateValue<T>(string key, T value);
    }
}
