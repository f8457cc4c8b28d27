// Stand-in for the PCLStorage package, which is not served here: only the members FileSearch calls.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public interface IFile
    {
        string Path { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess);

        Task DeleteAsync();
    }
}
