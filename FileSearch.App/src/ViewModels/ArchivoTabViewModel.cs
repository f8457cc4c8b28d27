/*
 * Builds the two tab pages for one file, a viewer page and the data page, and forwards the data
 * page's deletion event to this model's own listeners.
 */
using FileSearch.ModeloAPI;
using Valrotra.XamSupport;
using Valrotra.XamSupport.ViewModel;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
	class ArchivoTabViewModel : BaseNavigationViewModel
	{
		#region Eventos
		public event EventHandler ArchivoEliminado;
		#endregion

		#region Propiedades 

		private ObservableCollection<Page> _Tabs;
		public ObservableCollection<Page> Tabs
		{
			get { return _Tabs; }
			set { SetProperty(ref _Tabs, value); }
		}

		#endregion

		#region Constructores
		public ArchivoTabViewModel(IViewFactory ViewFactory)
		{
			this.ViewFactory = ViewFactory;
			Tabs = new ObservableCollection<Page>();
		}
		#endregion

		#region Métodos de inicialización

		/// <summary>
		/// Unsubscribes from the earlier data model before Resolve replaces the field, so the old
		/// model stops forwarding. Tabs is not cleared here, so each call appends two pages.
		/// </summary>
		public void SetArchivo(ResultadoPreviewArchivoItem Archivo)
		{
			if (DatosViewModel != null)
				DatosViewModel.ArchivoEliminado -= DatosViewModel_ArchivoEliminado;

			Tabs.Add(ViewFactory.Resolve<MostrarArchivoViewModel>(vm =>
			{
				vm.SetArchivo(Archivo);
			}));
			// Resolve fills DatosViewModel through ref, and the subscription below depends on
			// that.
			Tabs.Add(ViewFactory.Resolve<ArchivoDatosViewModel>(ref DatosViewModel, async vm =>
			{
				await vm.SetArchivo(Archivo.ArchivoId);
			}));

			DatosViewModel.ArchivoEliminado += DatosViewModel_ArchivoEliminado;
		}
		#endregion

		#region Variables
		IViewFactory ViewFactory;
		ArchivoDatosViewModel DatosViewModel;
		#endregion

		#region Métodos auxiliares 

		private void DatosViewModel_ArchivoEliminado(object sender, EventArgs e)
		{
			// The original sender is passed on unchanged.
			ArchivoEliminado?.Invoke(sender, e);
		}
		#endregion
	}
}
