/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in XAML.
 */
namespace FileSearch.App.Pages
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using FileSearch.App.Controls;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FiltrosArchivosPage : ContentPage
	{
		public FiltrosArchivosPage()
		{
			// Loads the XAML-declared content, which the attribute compiles at build time.
			InitializeComponent();
		}
	}
}
