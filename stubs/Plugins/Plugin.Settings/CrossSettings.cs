// Stand-in for the Xam.Plugins.Settings package, which is not served here: only the members FileSearch calls.
using System;
using System.IO;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static ISettings current;

        /// <summary>
        /// The folder that holds settings.json. The phone host sets it to its data folder before
        /// Current is first read; otherwise it is the user's local application data folder.
        /// </summary>
        public static string Folder { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public static ISettings Current
        {
            get
            {
                if (current == null)
                {
                    current = new JsonFileSettings(Path.Combine(Folder, "settings.json"));
                }
                return current;
            }
        }
    }
}
