/*
 * Code-behind for a compiled-XAML Xamarin.Forms page that adds no logic beyond loading its markup.
 */
using FileSearch.App.ViewModels;
using Valrotra.XamSupport.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditarArchivoPage : ContentPage
    {
        public EditarArchivoPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
