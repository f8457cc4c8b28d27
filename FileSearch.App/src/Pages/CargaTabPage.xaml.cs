/*
 * Code-behind for a tabbed page derived from BindableTabbedPage, whose tabs are declared in
 * compiled XAML and loaded by the constructor.
 */
using viewModel = FileSearch.App.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valrotra.XamSupport.CustomPages;
using Valrotra.XamSupport.Behaviors;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CargaTabPage : BindableTabbedPage
    {
        public CargaTabPage ()
        {
            // Creates the XAML-declared tabs and children.
            InitializeComponent ();
        }
	}
}
