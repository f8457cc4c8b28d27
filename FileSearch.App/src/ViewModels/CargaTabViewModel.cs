/*
 * Builds the two tab pages for one load, a file preview list and the load's data page, each set up
 * with the given id.
 */
using Valrotra.XamSupport;
using Valrotra.XamSupport.ViewModel;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
	class CargaTabViewModel : BaseNavigationViewModel
	{
		#region Propiedades 

		private ObservableCollection<Page> _Tabs;
		public ObservableCollection<Page> Tabs
		{
			get { return _Tabs; }
			set { SetProperty(ref _Tabs, value); }
		}

		#endregion

		#region Constructores
		public CargaTabViewModel(IViewFactory ViewFactory)
		{
			Tabs = new ObservableCollection<Page>();
			this.ViewFactory = ViewFactory;
		}
		#endregion

		#region Métodos de inicialización

		public void SetCargaId(int CargaId, string IdentificadorCarga)
		{
			// Clearing first makes a repeated call replace the two tabs rather than add to them.
			Tabs.Clear();
			Tabs.Add(ViewFactory.Resolve<PreviewArchivosViewModel>(async vm =>
			{
				await vm.SetCarga(CargaId, IdentificadorCarga);
			}));
			Tabs.Add(ViewFactory.Resolve<CargaDatosViewModel>(async vm =>
			{
				await vm.SetCargaId(CargaId);
			}));
		}
		#endregion

		#region Variables
		IViewFactory ViewFactory;
		#endregion
	}
}
