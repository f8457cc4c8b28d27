/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Valrotra.XamSupport.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MostrarArchivoPage : ContentPage
    {
        public MostrarArchivoPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
