// Stand-in for the PCLStorage package, which is not served here: a folder over System.IO.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Creates the file empty. With GenerateUniqueName a taken name becomes "name (2).ext",
        /// "name (3).ext" and so on; with ReplaceExisting an existing file is emptied.
        /// </summary>
        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            Directory.CreateDirectory(Path);
            string filePath = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.GenerateUniqueName)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(desiredName);
                string extension = System.IO.Path.GetExtension(desiredName);
                int number = 2;
                while (File.Exists(filePath))
                {
                    filePath = System.IO.Path.Combine(Path, name + " (" + number + ")" + extension);
                    number++;
                }
            }
            File.WriteAllBytes(filePath, new byte[0]);
            IFile file = new FileSystemFile(filePath);
            return Task.FromResult(file);
        }
    }
}
