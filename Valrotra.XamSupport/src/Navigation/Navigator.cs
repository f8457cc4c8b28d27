/*
 * Turns navigation requests made by view model type into page operations. Each push asks the view
 * factory for a page bound to a new view model, pushes it and returns that view model to the
 * caller. Pops go straight to the platform navigation, and InsertPageBefore finds its anchor page
 * by the type of its BindingContext.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valrotra.XamSupport.Navigation
{
    /// <summary>
    /// Navigates through the INavigation of the application's main page. The main page is looked
    /// up at each call, so the navigator can be created before the main page exists and keeps
    /// working when the main page is replaced.
    /// </summary>
    public class Navigator : INavigator
    {
        private readonly IViewFactory _ViewFactory;

        public Navigator(IViewFactory viewFactory)
        {
            _ViewFactory = viewFactory;
        }

        private INavigation Navigation
        {
            // Application.Current and its MainPage must be set before any navigation call, or this
            // throws a NullReferenceException.
            get { return Application.Current.MainPage.Navigation; }
        }

        public async Task<TViewModel> PushAsync<TViewModel>(Action<TViewModel> setStateAction = null)
            where TViewModel : class
        {
            TViewModel viewModel = null;
            // Resolve fills viewModel through ref, so the caller gets the same instance the page
            // is bound to, with setStateAction already run on it.
            var view = _ViewFactory.Resolve(ref viewModel, setStateAction);
            await Navigation.PushAsync(view);
            return viewModel;
        }

        public async Task<TViewModel> PushModalAsync<TViewModel>(Action<TViewModel> setStateAction = null)
            where TViewModel : class
        {
            TViewModel viewModel = null;
            var view = _ViewFactory.Resolve(ref viewModel, setStateAction);
            await Navigation.PushModalAsync(view);
            return viewModel;
        }

        public Task PopAsync()
        {
            return Navigation.PopAsync();
        }

        public Task PopModalAsync()
        {
            return Navigation.PopModalAsync();
        }

        public Task PopToRootAsync()
        {
            return Navigation.PopToRootAsync();
        }

        public void InsertPageBefore<TViewModel, TBeforeViewModel>()
            where TViewModel : class
            where TBeforeViewModel : class
        {
            var navigation = Navigation;

            // Takes the page nearest the root whose view model is a TBeforeViewModel or derives
            // from it.
            var before = navigation.NavigationStack.FirstOrDefault(page => page.BindingContext is TBeforeViewModel);

            if (before == null)
                return;

            navigation.InsertPageBefore(_ViewFactory.Resolve<TViewModel>(), before);
        }
    }
}
