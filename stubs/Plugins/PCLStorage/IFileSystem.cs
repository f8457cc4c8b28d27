// Stand-in for the PCLStorage package, which is not served here: only the members FileSearch calls.
using System.Threading.Tasks;

namespace PCLStorage
{
    public interface IFileSystem
    {
        IFolder LocalStorage { get; }

        Task<IFile> GetFileFromPathAsync(string path);

        Task<IFolder> GetFolderFromPathAsync(string path);
    }
}
