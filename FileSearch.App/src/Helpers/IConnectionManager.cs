/*
 * Tells whether the local database should be used instead of the server.
 */
namespace FileSearch.App.Helpers
{
    public interface IConnectionManager
    {
        bool UsarBaseDeDatosLocal();
    }
}
