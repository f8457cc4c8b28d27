// Stand-in for the PCLStorage package, which is not served here: only the members FileSearch calls.
using System.Threading.Tasks;

namespace PCLStorage
{
    public interface IFolder
    {
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
    }
}
