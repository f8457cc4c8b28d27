// Stand-in for the Xam.Plugins.Settings package, which is not served here: the settings store,
// keeping each value in one JSON file.
using System.IO;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// Typed values by key, read from the file once and written back whole on every change.
    /// </summary>
    public class JsonFileSettings : ISettings
    {
        private readonly string filePath;
        private readonly JObject values;

        public JsonFileSettings(string filePath)
        {
            this.filePath = filePath;
            if (File.Exists(filePath))
            {
                values = JObject.Parse(File.ReadAllText(filePath));
            }
            else
            {
                values = new JObject();
            }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            JToken value;
            if (values.TryGetValue(key, out value))
            {
                return value.ToObject<T>();
            }
            return defaultValue;
        }

        public void AddOrUpdateValue<T>(string key, T value)
        {
            if (value == null)
            {
                values[key] = JValue.CreateNull();
            }
            else
            {
                values[key] = JToken.FromObject(value);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllText(filePath, values.ToString());
        }
    }
}
