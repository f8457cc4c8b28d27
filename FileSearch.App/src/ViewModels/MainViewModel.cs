/*
 * Navigation view model with only an empty parameterless constructor.
 */
using Acr.UserDialogs;
using MvvmHelpers;
using Xamarin.Forms;
using Valrotra.XamSupport;

namespace FileSearch.App.ViewModels
{
	class MainViewModel : Valrotra.XamSupport.ViewModel.BaseNavigationViewModel
	{
		public MainViewModel()
		{
        }
	}
}
