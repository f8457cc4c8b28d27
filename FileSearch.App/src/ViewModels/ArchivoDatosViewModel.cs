/*
 * Shows one stored file's details as label and value pairs, and offers edit and delete actions
 * gated by the user's permissions. SetArchivo stores the id and calls ObtenerDatosArchivo, which
 * loads permissions and file data behind a loading indicator and fills DatosArchivo and the two
 * permission flags. The options menu lists only the allowed actions and dispatches on the text the
 * user picks. Editing pushes an EditarArchivoViewModel and listens for its ArchivoEditado event so
 * that a successful save reloads the data. Deleting asks for confirmation, calls the service,
 * raises ArchivoEliminado and pops the page. Edit and delete read ArchivoId.Value, so SetArchivo
 * must run before either.
 */
using Acr.UserDialogs;
using FileSearch.App.BL.Interfaces;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
	public class ArchivoDatosViewModel : BaseMelritorViewModel
	{
		#region Eventos

		/// <summary>
		/// Raised after a successful delete and before the success alert and page pop, so listeners
		/// hear of it while this page is still on the stack.
		/// </summary>
		public event EventHandler ArchivoEliminado;

		#endregion
		#region Propiedades
		private ICommand _AbrirMenuCommand;
		public ICommand AbrirMenuCommand
		{
			get { return _AbrirMenuCommand; }
			set { SetProperty(ref _AbrirMenuCommand, value); }
		}

		private ICommand _EliminarCommand;
		public ICommand EliminarCommand
		{
			get { return _EliminarCommand; }
			set { SetProperty(ref _EliminarCommand, value); }
		}

		private ICommand _EditarCommand;
		public ICommand EditarCommand
		{
			get { return _EditarCommand; }
			set { SetProperty(ref _EditarCommand, value); }
		}

		private Command<ItemTappedEventArgs> _ItemTappedCommand;
		public Command<ItemTappedEventArgs> ItemTappedCommand
		{
			get { return _ItemTappedCommand; }
			set { SetProperty(ref _ItemTappedCommand, value); }
		}



		private Dictionary<string, string> _DatosArchivo;
		public Dictionary<string, string> DatosArchivo
		{
			get { return _DatosArchivo; }
			set { SetProperty(ref _DatosArchivo, value); }
		}

		/// <summary>
		/// Stays false until permissions load; if the permission call returns null, both flags keep
		/// their previous values.
		/// </summary>
		private bool _PuedeEditar;
		public bool PuedeEditar
		{
			get { return _PuedeEditar; }
			set { SetProperty(ref _PuedeEditar, value); }
		}

		private bool _PuedeEliminar;
		public bool PuedeEliminar
		{
			get { return _PuedeEliminar; }
			set { SetProperty(ref _PuedeEliminar, value); }
		}


		#endregion
		#region Constructores
		public ArchivoDatosViewModel(IBackgroundProvider BGProvider, IUsuarioBL UsuarioBL, IUserDialogs DialogSvc, IArchivoBL ArchivoBL, INavigator NavigatorSvc) : base(BGProvider)
		{
			this.UsuarioBL = UsuarioBL;
			this.DialogSvc = DialogSvc;
			this.NavigatorSvc = NavigatorSvc;
			this.ArchivoBL = ArchivoBL;

			EditarCommand = new Command(async () =>
			{
				await EditarArchivo();
			});

			EliminarCommand = new Command(async () =>
			{
				await EliminarArchivo();
			});

			AbrirMenuCommand = new Command(async () =>
			 {
				 await ExecuteAbrirMenu();
			 });

			ItemTappedCommand = new Command<ItemTappedEventArgs>(args => 
			{ 
				ExecuteItemTapped(args);
			});
		}
		#endregion
		/// <summary>
		/// These strings are both the menu labels and the switch cases that match the chosen
		/// answer, so changing one changes both.
		/// </summary>
		const string TextoOpcionEditar = "Editar Información";
		const string TextoOpcionEliminar = "Eliminar Archivo";

		
		#region Métodos

		private async Task ExecuteAbrirMenu()
		{
			// With neither permission, an alert is shown in place of an empty menu.
			if(!PuedeEliminar && !PuedeEditar)
			{
				DialogSvc.Alert("Usted no tiene permisos para editar o eliminar archivos");
				return;
			}

			var opciones = new List<string>();
			string eliminarActionSheet = null;

			if (PuedeEditar)
				opciones.Add(TextoOpcionEditar);

			if (PuedeEliminar)
				eliminarActionSheet = TextoOpcionEliminar;

			// Delete is passed as the destructive button rather than in the option list, and is
			// null when not allowed. Any other answer, such as cancel, matches neither case and
			// does nothing.
			string action = await DialogSvc.ActionSheetAsync("Opciones", "Cancelar", eliminarActionSheet, null, opciones.ToArray());

			switch(action)
			{
				case TextoOpcionEditar:
					await EditarArchivo();
					break;
				case TextoOpcionEliminar:
					await EliminarArchivo();
					break;
			}
		}

		private async Task EditarArchivo()
		{

			if (!PuedeEditar)
			{
				DialogSvc.Alert("No tiene permisos para editar archivos");
				return;
			}

			// Detaches from the previously pushed edit page, so only the newest one can trigger a
			// reload here.
			if (EditVM != null)
					EditVM.ArchivoEditado -= EditVM_ArchivoEditado;		

			await Task.Delay(1);

			// The file's data is asked for again: offline that answers "No disponible en modo
			// offline" and no edit page opens.
			Archivo = await ArchivoBL.ObtenerDatosArchivo(ArchivoId.Value);
			if (Archivo == null)
				return;
			
			// The init callback hands the fresh data to the new page. The reference is kept so its
			// handler can be detached on the next edit.
			EditVM = await NavigatorSvc.PushAsync<EditarArchivoViewModel>(async vm => { await vm.SetArchivo(Archivo); });
			EditVM.ArchivoEditado += EditVM_ArchivoEditado;
		}

		private async Task EliminarArchivo()
		{
			if (!PuedeEliminar)
			{
				DialogSvc.Alert("No tiene permisos para eliminar archivos");
				return;
			}

			if (await DialogSvc.ConfirmAsync("¿Está seguro de eliminar el archivo?", "Confirmar", "Eliminar", "No"))
			{
				DialogSvc.ShowLoading("Eliminando");

				// Shown after the user confirms; the loading indicator covers only the service
				// call.
				var eliminado = await ArchivoBL.EliminarArchivo(ArchivoId.Value);

				DialogSvc.HideLoading();

				if (eliminado)
				{
					ArchivoEliminado?.Invoke(this, EventArgs.Empty);
					await DialogSvc.AlertAsync("El archivo fue eliminado");
					await this.NavigatorSvc.PopAsync();
				}
				else
				{
					await DialogSvc.AlertAsync("Hubo un error al eliminar el archivo"); 
				}
			}
		}
		
		/// <summary>
		/// Reloads only when the edit page reports a saved change.
		/// </summary>
		private async void EditVM_ArchivoEditado(object sender, bool editado)
		{
			if(editado)
			{
				await ObtenerDatosArchivo();
			}
		}
		#endregion
		#region Variables
		private INavigator NavigatorSvc;
		private IArchivoBL ArchivoBL;
		private IUserDialogs DialogSvc;
		private IUsuarioBL UsuarioBL;
		private DatosArchivo Archivo;
		private EditarArchivoViewModel EditVM;
		/// <summary>
		/// Null until SetArchivo runs; while null, ObtenerDatosArchivo does nothing.
		/// </summary>
		private int? ArchivoId;
		#endregion
		#region Métodos auxiliares
		public async Task SetArchivo(int ArchivoId)
		{
			this.ArchivoId = ArchivoId;
			await ObtenerDatosArchivo();
		}

		private async Task ObtenerDatosArchivo()
		{
			if (ArchivoId.HasValue)
			{
				DialogSvc.ShowLoading("Cargando Datos");
				// Permissions and data are fetched one after the other, and the indicator is
				// hidden before either is checked. A null file leaves the previous Archivo and
				// DatosArchivo in place.
				var permisos = await UsuarioBL.ObtenerPermisos();
				var archivo = await ArchivoBL.ObtenerDatosArchivo(ArchivoId.Value);
				DialogSvc.HideLoading();

				if (permisos != null)
				{
					PuedeEditar = permisos.Editar;
					PuedeEliminar = permisos.Eliminar;
				}

				if (archivo != null)
				{
					Archivo = archivo;
					// A new dictionary is assigned rather than the old one changed, so the setter
					// notifies bindings. The capture date is shown as day, culture-abbreviated
					// month and four-digit year, or "No Capturada" when absent.
					DatosArchivo = new Dictionary<string, string>
					{
						{"Nombre", archivo.FileName },
						{"Tipo", archivo.Formato },
						{"Clase", archivo.Categoria },
						{"Pais", archivo.Pais },
						{"Estado", archivo.Estado },
						{"Ciudad", archivo.Ciudad },
						{"Autor",  archivo.Autor },
						{"Captura", archivo.FechaCaptura.HasValue ? archivo.FechaCaptura.Value.ToString("dd/MMM/yyyy") : "No Capturada"},
						{"Tamaño", archivo.Tamano },
						{"Comentarios", archivo.Comentarios },
					};				
				}
			}
		}
		#endregion
		#region Commands
		/// <summary>
		/// Tapping a row toasts "Key: Value"; for example, key "Tipo" with value "PDF" gives "Tipo:
		/// PDF". Null arguments and items that are not string pairs are ignored.
		/// </summary>
		private void ExecuteItemTapped(ItemTappedEventArgs args)
		{
			if (args?.Item is KeyValuePair<string, string>)
			{
				var item = (KeyValuePair<string, string>)args?.Item;
				var texto = $"{item.Key}: {item.Value}";
				DialogSvc.Toast(texto);
			}
		}

		#endregion
	}
}
