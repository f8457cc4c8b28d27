using System;
using Xamarin.Forms;

namespace Valrotra.XamSupport
{
    /// <summary>
    /// Maps each view model type to the page that shows it.
    /// </summary>
    public interface IViewFactory
    {
        void Register<TViewModel, TView>()
            where TViewModel : class
            where TView : Page;

        /// <summary>
        /// Resolves the view model, runs setStateAction on it (when given) and returns its page
        /// with the view model as BindingContext.
        /// </summary>
        Page Resolve<TViewModel>(Action<TViewModel> setStateAction = null)
            where TViewModel : class;

        /// <summary>
        /// Same as Resolve, also handing the resolved view model back through viewModel.
        /// </summary>
        Page Resolve<TViewModel>(ref TViewModel viewModel, Action<TViewModel> setStateAction)
            where TViewModel : class;
    }
}
