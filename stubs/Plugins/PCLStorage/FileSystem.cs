// Stand-in for the PCLStorage package, which is not served here: FileSystem.Current over System.IO.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public class FileSystem : IFileSystem
    {
        /// <summary>
        /// The folder behind LocalStorage. The phone host sets it to its data folder; otherwise it
        /// is the user's local application data folder.
        /// </summary>
        public static string LocalStoragePath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public static IFileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage => new FileSystemFolder(LocalStoragePath);

        /// <summary>
        /// Null when no file exists at the path.
        /// </summary>
        public Task<IFile> GetFileFromPathAsync(string path)
        {
            IFile file = null;
            if (File.Exists(path))
            {
                file = new FileSystemFile(path);
            }
            return Task.FromResult(file);
        }

        /// <summary>
        /// Null when no folder exists at the path.
        /// </summary>
        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            IFolder folder = null;
            if (Directory.Exists(path))
            {
                folder = new FileSystemFolder(path);
            }
            return Task.FromResult(folder);
        }
    }
}
