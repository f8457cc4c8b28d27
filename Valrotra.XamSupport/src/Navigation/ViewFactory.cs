using System;
using System.Collections.Generic;
using Autofac;
using Xamarin.Forms;

namespace Valrotra.XamSupport.Navigation
{
    /// <summary>
    /// Builds pages and view models from the container. Both must be registered in the container,
    /// and each view model must be mapped to its page with Register.
    /// </summary>
    public class ViewFactory : IViewFactory
    {
        private readonly IDictionary<Type, Type> _Map = new Dictionary<Type, Type>();
        private readonly ILifetimeScope _Scope;

        public ViewFactory(ILifetimeScope scope)
        {
            _Scope = scope;
        }

        public void Register<TViewModel, TView>()
            where TViewModel : class
            where TView : Page
        {
            _Map[typeof(TViewModel)] = typeof(TView);
        }

        public Page Resolve<TViewModel>(Action<TViewModel> setStateAction = null)
            where TViewModel : class
        {
            TViewModel viewModel = null;
            return Resolve(ref viewModel, setStateAction);
        }

        public Page Resolve<TViewModel>(ref TViewModel viewModel, Action<TViewModel> setStateAction)
            where TViewModel : class
        {
            viewModel = _Scope.Resolve<TViewModel>();

            // The state is set before the page is bound, so the page starts with it.
            setStateAction?.Invoke(viewModel);

            var view = (Page)_Scope.Resolve(_Map[typeof(TViewModel)]);
            view.BindingContext = viewModel;

            return view;
        }
    }
}
