/*
 * Code-behind for a ModalPage subclass whose XAML is compiled at build time; it only loads that
 * markup.
 */
using Corcav.Behaviors;
using FileSearch.App.Controls;
using Valrotra.XamSupport.CustomPages;
using Valrotra.XamSupport.Converters;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FileSearch.App.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubirArchivoPage : ModalPage
	{
		public SubirArchivoPage()
		{
			// Generated from the XAML; until it runs, the page's named elements stay null.
			InitializeComponent();
		}
	}
}
