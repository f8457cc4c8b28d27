/*
 * Wraps a PCLStorage file system to delete, read and write files by path. SaveFile writes to the
 * local-storage root, while EditFile writes into the folder of a given path. Both return the path
 * actually created, which can differ from the requested name when a unique name is generated.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PCLStorage;
using Plugin.Permissions;

namespace FileSearch.App.Helpers
{
    public class FileFunctions : IFileFunctions
    {
        private IFileSystem FileSystem;

        public FileFunctions(IFileSystem FileSystem)
        {
            this.FileSystem = FileSystem;
        }

        #region IFileFunctions

        /// <summary>
        /// Returns a user-facing message when the lookup finds no file at the path, and an empty
        /// string after a deletion.
        /// </summary>
        public async Task<string> DeleteFile(string Path)
        {
            IFile TheFile;
            TheFile = await FileSystem.GetFileFromPathAsync(Path);
            if (TheFile == null)
                return "El archivo no existe";
            else
            {
                await TheFile.DeleteAsync();
            }

            return "";
        }

        /// <summary>
        /// Loads the whole file into memory, and returns null instead of throwing when the lookup
        /// finds no file.
        /// </summary>
        public async Task<byte[]> ReadFile(string PathArch)
        {
            IFile TheFile;
            TheFile = await FileSystem.GetFileFromPathAsync(PathArch);
            if (TheFile != null)
            {
                using (var stream = await TheFile.OpenAsync(PCLStorage.FileAccess.Read))
                using (MemoryStream ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);
                    return ms.ToArray();
                }
            }

            return null;
        }

        public async Task<string> SaveFile(string FileName, byte[] FileData, bool ModifyIfExists = false)
        {
            using (MemoryStream data = new MemoryStream(FileData))
            {
                return await SaveFile(FileName, data, ModifyIfExists);
            }
        }

        /// <summary>
        /// By default a name collision produces a uniquely renamed file, while ModifyIfExists
        /// overwrites the existing one instead. Copying starts from the stream's current position.
        /// </summary>
        public async Task<string> SaveFile(string FileName, Stream FileData, bool ModifyIfExists = false)
        {
            CreationCollisionOption Opcion = CreationCollisionOption.GenerateUniqueName;
            if (ModifyIfExists)
            {
                Opcion = CreationCollisionOption.ReplaceExisting;
            }

            var picFolder = FileSystem.LocalStorage;
            IFile File = await picFolder.CreateFileAsync(FileName, Opcion);

            using (Stream fileStream = await File.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                await FileData.CopyToAsync(fileStream);
            }

            return File.Path;
        }

        /// <summary>
        /// Does not overwrite anything: the file is created in FilePath's folder with
        /// GenerateUniqueName. If FilePath already exists, the data goes to a renamed file, and
        /// that new path is returned.
        /// </summary>
        public async Task<string> EditFile(string FilePath, byte[] FileData)
        {
            string Carpeta = System.IO.Path.GetDirectoryName(FilePath);

            var picFolder = await FileSystem.GetFolderFromPathAsync(Carpeta);

            IFile File = await picFolder.CreateFileAsync(System.IO.Path.GetFileName(FilePath), CreationCollisionOption.GenerateUniqueName);

            using (Stream fileStream = await File.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                using (MemoryStream data = new MemoryStream(FileData))
                {
                    await data.CopyToAsync(fileStream);
                    return File.Path;
                }
            }
        }

        #endregion
    }
}
