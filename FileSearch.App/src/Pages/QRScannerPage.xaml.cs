/*
 * On each appearance, the page toggles the scanner torch and binds the overlay to itself.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FileSearch.App.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QRScannerPage
	{
		public QRScannerPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// This toggles rather than sets, so each reappearance flips the current torch state.
			zxingScannerView.ToggleTorch();

			// The overlay's bindings resolve against its own properties.
			zxingScannerOverlay.BindingContext = zxingScannerOverlay;
		}
	}
}
