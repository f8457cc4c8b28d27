/*
 * File operations on paths and bytes: delete, read, save from bytes or from a stream with an
 * option to modify an existing file, and edit. Results come back as strings or bytes.
 */
using System.IO;
using System.Threading.Tasks;

namespace FileSearch.App.Helpers
{
    public interface IFileFunctions
    {
        Task<string> DeleteFile(string Path);
        Task<byte[]> ReadFile(string PathArch);
        Task<string> SaveFile(string FileName, byte[] FileData, bool ModifyIfExists = false);
        Task<string> SaveFile(string FileName, Stream FileData, bool ModifyIfExists = false);
        Task<string> EditFile(string FilePath, byte[] FileData);
    }
}
