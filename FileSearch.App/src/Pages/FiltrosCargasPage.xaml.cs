/*
 * Xamarin.Forms page code-behind whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FiltrosCargasPage : ContentPage
    {
        public FiltrosCargasPage()
        {
            // Builds the XAML-declared controls; they are unavailable before this runs.
            InitializeComponent();
        }
    }
}
