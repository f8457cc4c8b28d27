/*
 * Backs a Xamarin.Forms page whose layout is compiled from its XAML.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Acr.UserDialogs;
using PCLStorage;

using FileSearch.App.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FileSearch.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviewArchivosPage: Xamarin.Forms.ContentPage
    {
        public PreviewArchivosPage()
		{
			// Must run first, since controls named in the XAML stay null until it does.
			InitializeComponent();
		}
    }
}
