/*
 * Code-behind for a XAML content page; all it does is load its compiled markup.
 */
using FileSearch.App.ViewModels;
using FileSearch.ModeloAPI;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PCLStorage;
using FileSearch.App.Helpers;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArchivoDatosPage : ContentPage
    {
        public ArchivoDatosPage()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
