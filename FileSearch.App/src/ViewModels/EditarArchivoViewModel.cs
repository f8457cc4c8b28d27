/*
 * Edit form for a file's metadata with linked country, state and city pickers. SetArchivo checks
 * edit permission, then fills the fields and lists while EstaInicializando is set, so the Pais and
 * Estado setters do not reset values that are still loading. After that, picking a country clears
 * the state and city and loads that country's states, and picking a state clears the city and
 * loads its cities. Saving checks the name, sends a ModeloEditarArchivo, raises ArchivoEditado
 * with true and pops the page on success.
 */
using Acr.UserDialogs;
using FileSearch.App.BL.Interfaces;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport;
using Valrotra.XamSupport.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
	class EditarArchivoViewModel : BaseMelritorViewModel
	{
		#region Eventos

		/// <summary>
		/// Raised only with true, after a successful save.
		/// </summary>
		public event EventHandler<bool> ArchivoEditado;

		#endregion
		#region Propiedades 
		private ICommand _GuardarArchivoCommand;
		public ICommand GuardarArchivoCommand
		{
			get { return _GuardarArchivoCommand; }
			set { SetProperty(ref _GuardarArchivoCommand, value); }
		}

		private IList<string> _Categorias;
		public IList<string> Categorias
		{
			get { return _Categorias; }
			set { SetProperty(ref _Categorias, value); }
		}

		private IList<string> _Paises;
		public IList<string> Paises
		{
			get { return _Paises; }
			set { SetProperty(ref _Paises, value); }
		}

		private IList<string> _Estados;
		public IList<string> Estados
		{
			get { return _Estados; }
			set { SetProperty(ref _Estados, value); }
		}

		private IList<string> _Ciudades;
		public IList<string> Ciudades
		{
			get { return _Ciudades; }
			set { SetProperty(ref _Ciudades, value); }
		}

		private int? _ArchivoId;
		public int? ArchivoId
		{
			get { return _ArchivoId; }
			set { SetProperty(ref _ArchivoId, value); }
		}

		private string _FileName;
		public string FileName
		{
			get { return _FileName; }
			set { SetProperty(ref _FileName, value); }
		}

		private string _Categoria;
		public string Categoria
		{
			get { return _Categoria; }
			set { SetProperty(ref _Categoria, value); }
		}

		private string _Pais;
		public string Pais
		{
			get { return _Pais; }
			set {
				// Passes CargarEstados as the setter's change callback, which starts the
				// country-to-state reload.
				SetProperty(ref _Pais, value, nameof(Pais), async () => await CargarEstados()); 
			}
		}

		private string _Estado;
		public string Estado
		{
			get { return _Estado; }
			set {
				// Passes CargarCiudades as the setter's change callback, which starts the
				// state-to-city reload.
				SetProperty(ref _Estado, value, nameof(Estado), async () => await CargarCiudades() );
			}
		}

		private string _Ciudad;
		public string Ciudad
		{
			get { return _Ciudad; }
			set { SetProperty(ref _Ciudad, value); }
		}

		private string _Ubicacion;
		public string Ubicacion
		{
			get { return _Ubicacion; }
			set { SetProperty(ref _Ubicacion, value); }
		}

		private string _Comentarios;
		public string Comentarios
		{
			get { return _Comentarios; }
			set { SetProperty(ref _Comentarios, value); }
		}


		#endregion
		#region Constructores
		public EditarArchivoViewModel(IBackgroundProvider BGProvider, IArchivoBL ArchivoBL, IUsuarioBL UsuarioBL, INavigator NavigatorSvc, IUserDialogs DialogSvc) : base(BGProvider)
		{
			this.NavigatorSvc = NavigatorSvc;
			this.UsuarioBL = UsuarioBL;
			this.DialogSvc = DialogSvc;
			this.ArchivoBL = ArchivoBL;

			GuardarArchivoCommand = new Command(async () => {
				await ExecuteGuardarArchivo();
			});
		}
		#endregion

		#region Variables
		IUsuarioBL UsuarioBL;
		INavigator NavigatorSvc;
		IUserDialogs DialogSvc;
		IArchivoBL ArchivoBL;
		/// <summary>
		/// True while SetArchivo is loading. It makes a second SetArchivo call a no-op and turns
		/// off the picker reloads.
		/// </summary>
		bool EstaInicializando;
		#endregion

		#region Métodos de inicialización

		/// <summary>
		/// An empty name shows an alert and stays on the screen without saving, so the other edits
		/// are kept. ArchivoId.Value requires SetArchivo to have run first.
		/// </summary>
		private async Task ExecuteGuardarArchivo()
		{
			if(string.IsNullOrWhiteSpace(FileName))
			{
				await DialogSvc.AlertAsync("El nombre de archivo es obligatorio");
				return;
			}

			// Values are sent as they stand, including the placeholder "Seleccionar" if a picker
			// was left on it.
			var modelo = new ModeloEditarArchivo
			{
				ArchivoId = ArchivoId.Value,
				Categoria = Categoria,
				Ciudad = Ciudad,
				Comentarios = Comentarios,
				Estado = Estado,
				Pais = Pais,
				Ubicacion = Ubicacion,
				FileName = FileName
			};

			DialogSvc.ShowLoading("Guardando");
			var resultado = await ArchivoBL.EditarArchivo(modelo);
			DialogSvc.HideLoading();

			// On failure the page stays open with the user's edits intact.
			if(resultado)
			{
				await DialogSvc.AlertAsync("El archivo se ha editado exitosamente");
				ArchivoEditado?.Invoke(this, true);
				await NavigatorSvc.PopAsync();
			}
			else
			{
				await DialogSvc.AlertAsync("Hubo un error al guardar los cambios");
			}
		}

		public async Task SetArchivo(DatosArchivo Archivo)
		{
			if (!EstaInicializando)
			{
				EstaInicializando = true;
				DialogSvc.ShowLoading("Cargando");
				var permisosUsuario = await UsuarioBL.ObtenerPermisos();

				// After the permission alert and pop, nothing more is loaded for the closed page.
				// A null answer (permissions that could not be had) counts as no permission.
				if (permisosUsuario?.Editar != true)
				{
					DialogSvc.HideLoading();
					await DialogSvc.AlertAsync("Usted no tiene permisos para editar archivos");
					await NavigatorSvc.PopAsync();
					return;
				}

				// ArchivoId must be set here for a later save to succeed.
				FileName = Archivo.FileName;
				ArchivoId = Archivo.ArchivoId;
				Comentarios = Archivo.Comentarios;
				Ubicacion = Archivo.Ubicacion;

				// The list is title-cased, so the stored value is put into the same form.
				Categorias = await ArchivoBL.ObtenerCategorias();
				Categoria = Archivo.Categoria?.Trim().ToTitleCase();

				ModelosPaises = await ArchivoBL.ObtenerPaises();
				Paises = ModelosPaises.Select(ps => ps.Nombre).ToList();
				// The reload this setter starts is turned off during loading, so states are
				// fetched below instead.
				Pais = Archivo.Pais; 

				// A stored country missing from the list (none was chosen) loads no states, and a
				// missing state loads no cities; both can still be picked.
				var modeloPais = ModelosPaises.FirstOrDefault(ps => ps.Nombre == Pais);
				Estados = modeloPais == null ? null : await ArchivoBL.ObtenerEstados(modeloPais.CodigoISO);
				Estado = Archivo.Estado;

				// Cities are fetched only when the country was found and a state is present.
				Ciudades = modeloPais == null || string.IsNullOrWhiteSpace(Estado) ? null : await ArchivoBL.ObtenerCiudades(modeloPais.CodigoISO, Estado);
				Ciudad = Archivo.Ciudad;

				// Cleared only after every field is set, so later changes by the user start the
				// reloads.
				EstaInicializando = false;
				DialogSvc.HideLoading();
			}
		}

		/// <summary>
		/// Kept so the reloads can map a chosen country name to its CodigoISO.
		/// </summary>
		IList<ModeloPais> ModelosPaises;
		private async Task CargarEstados()
		{
			if(!EstaInicializando)
			{
				Estados = null;
				Estado = null;

				Ciudades = null;
				Ciudad = null;

				// A blank value or the placeholder means no country is chosen, and the lists stay
				// null.
				if (!string.IsNullOrWhiteSpace(Pais) && Pais != "Seleccionar")
				{
					// Single requires exactly one country with this name in the list, and it
					// throws otherwise. Setting Estado to the placeholder then runs
					// CargarCiudades, which leaves the cities empty.
					Estados = await ArchivoBL.ObtenerEstados(ModelosPaises.Single(ps => ps.Nombre == Pais).CodigoISO);
					Estado = "Seleccionar";
				}
			}
		}

		private async Task CargarCiudades()
		{
			if (!EstaInicializando)
			{
				Ciudades = null;
				Ciudad = null;

				if (!string.IsNullOrWhiteSpace(Estado) && Estado != "Seleccionar")
				{
					// Uses the current Pais to find the code, so it needs a country that is in the
					// list.
					Ciudades = await ArchivoBL.ObtenerCiudades(ModelosPaises.Single(ps => ps.Nombre == Pais).CodigoISO, Estado);
					Ciudad = "Seleccionar";
				}
			}
		}
		#endregion

		#region Métodos auxiliares 
		#endregion
	}
}
