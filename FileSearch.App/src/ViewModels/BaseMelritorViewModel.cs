/*
 * Base for screens with a background image. SetBackgroundCommand asks the background provider for
 * a value and stores it in BackgroundImage, whose setter notifies bindings.
 */
using FileSearch.App.BL.Interfaces;
using Valrotra.XamSupport;
using Valrotra.XamSupport.ViewModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
	public abstract class BaseMelritorViewModel : BaseNavigationViewModel
	{
		#region Propiedades 
		private ICommand _SetBackgroundCommand;
		public ICommand SetBackgroundCommand
		{
			get { return _SetBackgroundCommand; }
			set { SetProperty(ref _SetBackgroundCommand, value); }
		}

		private string _BackgroundImage;
		public string BackgroundImage
		{
			get { return _BackgroundImage; }
			set { SetProperty(ref _BackgroundImage, value); }
		}
		#endregion
		#region Constructores
		public BaseMelritorViewModel(IBackgroundProvider BackgroundSvc)
		{
			this.BackgroundSvc = BackgroundSvc;
			// The image is fetched only when the command runs, so BackgroundImage stays null until
			// the view executes it.
			SetBackgroundCommand = new Command(ExecuteSetBackground);
		}
		#endregion
		#region Variables
		IBackgroundProvider BackgroundSvc;
		#endregion
		#region Métodos de inicialización 

		private void ExecuteSetBackground()
		{
			BackgroundImage = BackgroundSvc.GetBackground();
		}
		#endregion
	}
}
