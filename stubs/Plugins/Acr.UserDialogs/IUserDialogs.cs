// Stand-in for the Acr.UserDialogs package, which is not served here: only the members FileSearch calls.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(string message);

        Task AlertAsync(string message, string title = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);

        Task<DatePromptResult> DatePromptAsync(string title, DateTime? selectedDate);

        void Toast(string message, TimeSpan? dismissTimer = null);

        void ShowLoading(string title);

        void HideLoading();

        IProgressDialog Progress(string title);
    }
}
