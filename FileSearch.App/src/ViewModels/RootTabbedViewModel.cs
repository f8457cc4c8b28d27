/*
 * Supplies the pages for the root tab bar: the constructor resolves each page from its view model
 * through the view factory and puts them in an observable collection that a tabbed view can bind
 * to.
 */
using Autofac;
using FileSearch.App.BL.Interfaces;
using Valrotra.XamSupport;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
    /// <summary>
    /// Holds the root tab pages in this order: the shipment list, then the sync manager.
    /// </summary>
    internal class RootTabbedViewModel : BaseMelritorViewModel
    {
        public RootTabbedViewModel(IBackgroundProvider BackgroundSvc, IViewFactory ViewFactory) : base(BackgroundSvc)
        {
            Tabs = new System.Collections.ObjectModel.ObservableCollection<Page>();
            // Resolve takes a view model type and returns the Page to add, so the factory maps
            // each view model to its page.
            Tabs.Add(ViewFactory.Resolve<ListaCargasViewModel>());
            Tabs.Add(ViewFactory.Resolve<SyncManagerViewModel>());
        }
        private System.Collections.ObjectModel.ObservableCollection<Page> _Tabs;

        public System.Collections.ObjectModel.ObservableCollection<Page> Tabs
        {
            get { return _Tabs; }
            set { SetProperty(ref _Tabs, value); }
        }
    }
}
