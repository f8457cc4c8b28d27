/*
 * Code-behind that only builds the page from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaArchivosPage : ContentPage
    {
        public ListaArchivosPage()
        {
            InitializeComponent();
        }
    }
}
