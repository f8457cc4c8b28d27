namespace Valrotra.XamSupport.Interfaces
{
    /// <summary>
    /// Opens an address outside the application.
    /// </summary>
    public interface IUrlOpener
    {
        void OpenUrl(string Url);
    }
}
