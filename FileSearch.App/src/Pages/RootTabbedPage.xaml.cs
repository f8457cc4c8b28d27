/*
 * Code-behind for a second BindableTabbedPage; like the other pages, it only loads XAML compiled
 * at build time.
 */
using Valrotra.XamSupport.CustomPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valrotra.XamSupport;
using Autofac;
using FileSearch.App.ViewModels;
using FileSearch.App.Services;
using FileSearch.App.Pages;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootTabbedPage : BindableTabbedPage
    {
        public RootTabbedPage()
        {
            // Without this call the page would have none of its XAML-declared content.
            InitializeComponent();
        }
    }
}
