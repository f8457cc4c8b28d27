// Stand-in for the PCLStorage package, which is not served here: a file over System.IO.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream;
            if (fileAccess == FileAccess.Read)
            {
                stream = File.Open(Path, FileMode.Open, System.IO.FileAccess.Read);
            }
            else
            {
                stream = File.Open(Path, FileMode.Open, System.IO.FileAccess.ReadWrite);
            }
            return Task.FromResult(stream);
        }

        public Task DeleteAsync()
        {
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}
