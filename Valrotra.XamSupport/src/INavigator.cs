using System;
using System.Threading.Tasks;

namespace Valrotra.XamSupport
{
    /// <summary>
    /// Navigates by view model: each push resolves the page registered for the view model and
    /// returns the view model shown.
    /// </summary>
    public interface INavigator
    {
        Task<TViewModel> PushAsync<TViewModel>(Action<TViewModel> setStateAction = null)
            where TViewModel : class;

        Task<TViewModel> PushModalAsync<TViewModel>(Action<TViewModel> setStateAction = null)
            where TViewModel : class;

        Task PopAsync();

        Task PopModalAsync();

        Task PopToRootAsync();

        /// <summary>
        /// Puts a new page for TViewModel in the navigation stack right under the page showing
        /// TBeforeViewModel. Does nothing when no page in the stack shows TBeforeViewModel.
        /// </summary>
        void InsertPageBefore<TViewModel, TBeforeViewModel>()
            where TViewModel : class
            where TBeforeViewModel : class;
    }
}
