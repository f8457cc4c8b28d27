/*
 * Code-behind for a content page whose layout and bindings come entirely from its compiled XAML;
 * the constructor only loads that markup.
 */
using viewModel = FileSearch.App.ViewModels;
using controls = FileSearch.App.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;

using Corcav.Behaviors;
using Valrotra.XamSupport.Behaviors;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CargaDatosPage : ContentPage
    {
        public CargaDatosPage ()
        {
            // Builds the XAML-declared elements; code using named elements must run after this
            // call.
            InitializeComponent();
        }
    }
}
