/*
 * Supplies a background value as a string; view model base constructors take one.
 */
namespace FileSearch.App.BL.Interfaces
{
    public interface IBackgroundProvider
    {
        string GetBackground();
    }
}
