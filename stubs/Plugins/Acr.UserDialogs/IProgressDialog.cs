// Stand-in for the Acr.UserDialogs package, which is not served here: only the members FileSearch calls.
namespace Acr.UserDialogs
{
    public interface IProgressDialog
    {
        int PercentComplete { get; set; }

        string Title { get; set; }

        void Hide();
    }
}
