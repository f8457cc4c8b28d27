/*
 * Builds the application from its compiled XAML, then hands startup to Bootstrapper along with
 * this application instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FileSearch.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            new Bootstrapper(this).Run();
        }
    }
}
