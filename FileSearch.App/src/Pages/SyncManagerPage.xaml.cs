/*
 * Code-behind for a Xamarin.Forms page whose content comes wholly from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncManagerPage : ContentPage
    {
        public SyncManagerPage()
        {
            // Builds the XAML-declared controls, so it must run before any of them is used.
            InitializeComponent();
        }
    }
}
