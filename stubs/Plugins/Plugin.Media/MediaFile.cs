// Stand-in for the Xam.Plugin.Media package, which is not served here: only the members FileSearch calls.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// A photo the host has placed at Path.
    /// </summary>
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        /// <summary>Each stream is the caller's to dispose; the photo holds nothing else open.</summary>
        public void Dispose()
        {
        }
    }
}
