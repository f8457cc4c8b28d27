/*
 * A Xamarin.Forms page whose layout comes from its build-time compiled XAML.
 */
namespace FileSearch.App.Pages {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectorCargasPage : ContentPage {
        public SelectorCargasPage() {
            // Builds the controls declared in the XAML; without it the page shows nothing.
            InitializeComponent();
        }
    }
}
