/*
 * Code-behind for a tabbed page built on BindableTabbedPage; its constructor only loads markup
 * that the XamlCompilation attribute compiles at build time.
 */
using Valrotra.XamSupport.CustomPages;
using FileSearch.App.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport.Navigation;
using FileSearch.App.Pages;
using FileSearch.App.Helpers;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArchivoTabPage : BindableTabbedPage
    {
        public ArchivoTabPage()
        {
            // Creates the XAML-declared content.
            InitializeComponent();
        }
    }
}
