namespace FileSearch.App.Services
{
    /// <summary>
    /// Where the platform keeps the app's files; the phone head hands an implementation to
    /// DependencyService.
    /// </summary>
    public interface IFileHelper
    {
        string GetLocalFilePath(string FileName);
    }
}
