/*
 * Drives the upload form. The user picks files through a list page, a cargo through search,
 * barcode or photo-text pages, and a category and a country, state and city cascade; then every
 * file is saved with the same metadata. Setting Pais reloads the states and setting Estado reloads
 * the cities, except while ExecuteInitForm restores the choices stored in Settings. Picker pages
 * are pushed modally, report back through events their handlers unsubscribe from, and are popped
 * by those handlers. Saving goes file by file through IArchivoBL, keeps only the failures for a
 * retry, and writes the location choices back to Settings.
 */
using Acr.UserDialogs;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.Helpers;
using FileSearch.ModeloAPI;
using Plugin.Geolocator.Abstractions;
using Valrotra.XamSupport;
using Valrotra.XamSupport.Rest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using LocalModels = FileSearch.App.LocalModels;

namespace FileSearch.App.ViewModels
{
	/// <summary>
	/// Upload form: the files, the cargo, and the metadata saved with each file. Values
	/// "Seleccionar" in the pickers mean nothing chosen.
	/// </summary>
	public class SubirArchivoViewModel : BaseMelritorViewModel
	{
		#region Propiedades
		private ICommand _InitFormCommand;
		public ICommand InitFormCommand
		{
			get { return _InitFormCommand; }
			set { SetProperty(ref _InitFormCommand, value); }
		}

		private ICommand _SeleccionarArchivoCommand;
		public ICommand SeleccionarArchivoCommand
		{
			get { return _SeleccionarArchivoCommand; }
			set { SetProperty(ref _SeleccionarArchivoCommand, value); }
		}

		private ICommand _SeleccionarCargaCommand;
		public ICommand SeleccionarCargaCommand
		{
			get { return _SeleccionarCargaCommand; }
			set { SetProperty(ref _SeleccionarCargaCommand, value); }
		}

		private ICommand _GuardarArchivoCommand;
		public ICommand GuardarArchivoCommand
		{
			get { return _GuardarArchivoCommand; }
			set { SetProperty(ref _GuardarArchivoCommand, value); }
		}

		private ICommand _CerrarFormaCommand;
		public ICommand CerrarFormaCommand
		{
			get { return _CerrarFormaCommand; }
			set { SetProperty(ref _CerrarFormaCommand, value); }
		}

		private string _TextoBotonArchivos;
		public string TextoBotonArchivos
		{
			get { return _TextoBotonArchivos; }
			set { SetProperty(ref _TextoBotonArchivos, value); }
		}

		private bool _HayArchivos;
		public bool HayArchivos
		{
			get { return _HayArchivos; }
			set { SetProperty(ref _HayArchivos, value); }
		}

		private string _TextoBotonCarga;
		public string TextoBotonCarga
		{
			get { return _TextoBotonCarga; }
			set { SetProperty(ref _TextoBotonCarga, value); }
		}

		private bool _HayCarga;
		public bool HayCarga
		{
			get { return _HayCarga; }
			set { SetProperty(ref _HayCarga, value); }
		}

		private string _Comentarios;
		public string Comentarios
		{
			get { return _Comentarios; }
			set { SetProperty(ref _Comentarios, value); }
		}

		private string _Ubicacion;
		public string Ubicacion
		{
			get { return _Ubicacion; }
			set { SetProperty(ref _Ubicacion, value); }
		}

		private IList<string> _Categorias;
		public IList<string> Categorias
		{
			get { return _Categorias; }
			set { SetProperty(ref _Categorias, value); }
		}

		private string _Categoria;
		public string Categoria
		{
			get { return _Categoria; }
			set { SetProperty(ref _Categoria, value); }
		}

		private IList<string> _Paises;
		public IList<string> Paises
		{
			get { return _Paises; }
			set { SetProperty(ref _Paises, value); }
		}

		private string _Pais;
		public string Pais
		{
			get { return _Pais; }
			// Setting the country runs CargarEstados, which clears the state and city before
			// loading new states.
			set { SetProperty(ref _Pais, value, callback: async () => await CargarEstados()); }
		}

		private IList<string> _Estados;
		public IList<string> Estados
		{
			get { return _Estados; }
			set { SetProperty(ref _Estados, value); }
		}

		private string _Estado;
		public string Estado
		{
			get { return _Estado; }
			// Setting the state runs CargarCiudades; this also happens when CargarEstados resets
			// Estado to null or Seleccionar, which clears the cities.
			set { SetProperty(ref _Estado, value, callback: async () => await CargarCiudades()); }
		}

		private IList<string> _Ciudades;
		public IList<string> Ciudades
		{
			get { return _Ciudades; }
			set { SetProperty(ref _Ciudades, value); }
		}

		private string _Ciudad;
		public string Ciudad
		{
			get { return _Ciudad; }
			set { SetProperty(ref _Ciudad, value); }
		}
		#endregion

		#region Constructores
		public SubirArchivoViewModel(IBackgroundProvider BackgroundSvc, IArchivoBL ArchivoBL, Settings SettingsSvc, IGeolocator GeolocatorSvc,
			IGeocoder GeocoderSvc, INavigator NavigatorSvc, IUserDialogs DialogSvc) : base(BackgroundSvc)
		{
			this.ArchivoBL = ArchivoBL;
			this.SettingsSvc = SettingsSvc;
			this.GeolocatorSvc = GeolocatorSvc;
			this.GeocoderSvc = GeocoderSvc;
			this.NavigatorSvc = NavigatorSvc;
			this.DialogSvc = DialogSvc;

			// Starts empty so that ActualizarArchivos and ExecuteGuardarArchivo can use Any and
			// Count without a null check.
			Archivos = new List<ArchivoItemViewModel>();
			ActualizarArchivos();
			// With no identifier yet, HayCarga is false and the cargo button reads "Seleccionar
			// carga".
			ActualizarCarga();

			// The page runs InitFormCommand; the flags checked in ExecuteInitForm make every call
			// after the first one do nothing.
			InitFormCommand = new Command(async () => await ExecuteInitForm());
			SeleccionarArchivoCommand = new Command(async () => await ExecuteSeleccionarArchivo());
			SeleccionarCargaCommand = new Command(async () => await ExecuteSeleccionarCarga());
			GuardarArchivoCommand = new Command(async () => await ExecuteGuardarArchivo());
			// Closing pops the modal without saving anything.
			CerrarFormaCommand = new Command(async () => await NavigatorSvc.PopModalAsync());
		}
		#endregion

		#region Variables
		/// <summary>
		/// Placeholder entry in the pickers; ValorSeleccionado turns it into null before anything
		/// is saved.
		/// </summary>
		private const string Seleccionar = "Seleccionar";
		/// <summary>
		/// Action sheet labels; ExecuteSeleccionarCarga compares the returned choice against these
		/// same constants, so the text shown and the case labels cannot drift apart.
		/// </summary>
		private const string BotonBuscar = "Buscar";
		private const string BotonCodigoBarras = "Código de barras";
		private const string BotonTextoFoto = "Texto de foto";

		IArchivoBL ArchivoBL;
		Settings SettingsSvc;
		IGeolocator GeolocatorSvc;
		IGeocoder GeocoderSvc;
		INavigator NavigatorSvc;
		IUserDialogs DialogSvc;

		/// <summary>
		/// Country models kept alongside the name list, so a chosen name can be turned back into
		/// its ISO code.
		/// </summary>
		IList<ModeloPais> ModelosPaises;
		IList<ArchivoItemViewModel> Archivos;
		/// <summary>
		/// Set only through SetCarga; HayCarga depends on the identifier, not on this id.
		/// </summary>
		int CargaId;
		string IdentificadorCarga;
		/// <summary>
		/// Both stay 0 when no position was obtained, and are saved as they are.
		/// </summary>
		double Latitud;
		double Longitud;

		bool EstaInicializando;
		bool FormaInicializada;
		/// <summary>
		/// Held for the whole upload loop, so a second tap on save returns at once.
		/// </summary>
		bool EstaGuardando;
		#endregion

		#region Métodos de inicialización

		/// <summary>
		/// Called before the page is shown; CargaId 0 is a manual identifier.
		/// </summary>
		public void SetCarga(int CargaId, string IdentificadorCarga)
		{
			this.CargaId = CargaId;
			this.IdentificadorCarga = IdentificadorCarga;
			// Refreshes HayCarga and the button text from the new identifier.
			ActualizarCarga();
		}

		/// <summary>
		/// Runs once: the page appears again each time a picker closed over it, and the form must
		/// keep what the user chose. EstaInicializando keeps the Pais and Estado setters from
		/// resetting the cascade while the stored choice is put back.
		/// </summary>
		private async Task ExecuteInitForm()
		{
			// The EstaInicializando check also catches a second call made while the awaits below
			// are still pending.
			if (EstaInicializando || FormaInicializada)
				return;

			EstaInicializando = true;
			DialogSvc.ShowLoading("Cargando");

			Categorias = await ArchivoBL.ObtenerCategorias();
			// The first entry is the default; a null list leaves Categoria null.
			Categoria = Categorias?.FirstOrDefault();

			ModelosPaises = await ArchivoBL.ObtenerPaises();
			// The pickers show names; ObtenerModeloPais maps a name back to its model.
			Paises = ModelosPaises?.Select(ps => ps.Nombre).ToList();
			// Example: a stored country still in Paises is restored; one no longer there falls
			// back to the first entry.
			Pais = ValorGuardadoOPrimero(Paises, SettingsSvc.PaisSeleccionado);

			// Each level loads only when the level above holds a real choice, because
			// CargarEstados and CargarCiudades do nothing during initialization.
			if (ValorSeleccionado(Pais) != null)
			{
				Estados = await ArchivoBL.ObtenerEstados(ObtenerModeloPais()?.CodigoISO);
				Estado = ValorGuardadoOPrimero(Estados, SettingsSvc.EstadoSeleccionado);

				if (ValorSeleccionado(Estado) != null)
				{
					// Cities need both the country's ISO code and the state name.
					Ciudades = await ArchivoBL.ObtenerCiudades(ObtenerModeloPais()?.CodigoISO, Estado);
					Ciudad = ValorGuardadoOPrimero(Ciudades, SettingsSvc.CiudadSeleccionada);
				}
			}

			// Cleared before the location lookup, so picker changes made after this point cascade
			// normally.
			EstaInicializando = false;
			FormaInicializada = true;
			// The loading dialog is hidden before the position lookup, which is given a 10-second
			// timeout.
			DialogSvc.HideLoading();

			await ObtenerUbicacion();
		}

		/// <summary>
		/// The form stays usable while the position is looked up; no position leaves 0, 0.
		/// </summary>
		private async Task ObtenerUbicacion()
		{
			Position posicion;
			try
			{
				posicion = await GeolocatorSvc.GetPositionAsync(TimeSpan.FromSeconds(10));
			}
			catch (Exception)
			{
				// No permission, GPS off or timeout: the file is saved without a position.
				return;
			}
			// A null position is handled like a failure: the coordinates stay 0.
			if (posicion == null)
				return;

			Latitud = posicion.Latitude;
			Longitud = posicion.Longitude;

			// The coordinates are kept even if the address lookup returns nothing.
			var direccion = await GeocoderSvc.GetAddress(Latitud, Longitud);
			// Takes the first result's formatted address; a null model, a null results list or an
			// empty one gives null.
			var textoDireccion = direccion?.results?.FirstOrDefault()?.formatted_address;
			// Checked after the lookup: what the user typed meanwhile wins.
			if (string.IsNullOrWhiteSpace(Ubicacion) && !string.IsNullOrWhiteSpace(textoDireccion))
			{
				Ubicacion = textoDireccion;
			}
		}

		private async Task CargarEstados()
		{
			// During ExecuteInitForm this callback does nothing; the init code loads each level
			// itself with the stored choice.
			if (!EstaInicializando)
			{
				// Everything below the country is cleared first, so a state or city from the old
				// country never stays with the new one; setting Estado to null here also runs
				// CargarCiudades.
				Estados = null;
				Estado = null;

				Ciudades = null;
				Ciudad = null;

				if (ValorSeleccionado(Pais) != null)
				{
					Estados = await ArchivoBL.ObtenerEstados(ObtenerModeloPais()?.CodigoISO);
					// Assigning the placeholder runs CargarCiudades, which finds no real state and
					// leaves the cities empty.
					Estado = Seleccionar;
				}
			}
		}

		private async Task CargarCiudades()
		{
			if (!EstaInicializando)
			{
				Ciudades = null;
				Ciudad = null;

				if (ValorSeleccionado(Estado) != null)
				{
					// The country code is looked up again from the current Pais.
					Ciudades = await ArchivoBL.ObtenerCiudades(ObtenerModeloPais()?.CodigoISO, Estado);
					// The city shows the placeholder until the user picks one.
					Ciudad = Seleccionar;
				}
			}
		}
		#endregion

		#region Comandos
		private async Task ExecuteSeleccionarArchivo()
		{
			// The list page receives the current files and reports the final set through
			// ArchivosCambiados.
			await NavigatorSvc.PushModalAsync<ListaArchivosViewModel>(vm =>
			{
				vm.SetArchivos(Archivos);
				vm.ArchivosCambiados += ListaArchivos_ArchivosCambiados;
			});
		}

		private async void ListaArchivos_ArchivosCambiados(object sender, IList<ArchivoItemViewModel> e)
		{
			((ListaArchivosViewModel)sender).ArchivosCambiados -= ListaArchivos_ArchivosCambiados;
			// A copy: the list handed over is the other view model's own collection.
			Archivos = e.ToList();
			ActualizarArchivos();
			// This handler, not the list page, closes the modal.
			await NavigatorSvc.PopModalAsync();
		}

		private async Task ExecuteSeleccionarCarga()
		{
			// Cancel, or any answer that matches no case, opens nothing.
			var seleccion = await DialogSvc.ActionSheetAsync("Seleccionar carga", "Cancelar", null, null,
				BotonBuscar, BotonCodigoBarras, BotonTextoFoto);
			switch (seleccion)
			{
				case BotonBuscar:
					// Each picker page gets a handler that detaches itself and closes the modal
					// when the page answers.
					await NavigatorSvc.PushModalAsync<SelectorCargasViewModel>(vm => vm.CargaSeleccionada += SelectorCargas_CargaSeleccionada);
					break;
				case BotonCodigoBarras:
					await NavigatorSvc.PushModalAsync<QRScannerViewModel>(vm => vm.CargaSeleccionada += Escaner_CargaSeleccionada);
					break;
				case BotonTextoFoto:
					await NavigatorSvc.PushModalAsync<OCRScannerViewModel>(vm => vm.CargaSeleccionada += Escaner_CargaSeleccionada);
					break;
			}
		}

		/// <summary>
		/// Null means the search was closed: the cargo stays as it was.
		/// </summary>
		private async void SelectorCargas_CargaSeleccionada(object sender, CargaSeleccionadaEventArgs e)
		{
			((SelectorCargasViewModel)sender).CargaSeleccionada -= SelectorCargas_CargaSeleccionada;
			// The modal is popped whether or not a cargo came back.
			await NavigatorSvc.PopModalAsync();
			if (e != null)
			{
				SetCarga(e.CargaId, e.Identificador);
			}
		}

		/// <summary>
		/// Shared by the barcode and the photo-text scanners, which raise the same type.
		/// </summary>
		private async void Escaner_CargaSeleccionada(object sender, ResultadoBusquedaOCR e)
		{
			// Only the two scanner types are unsubscribed; the modal is popped whatever the sender
			// is.
			if (sender is QRScannerViewModel qr)
				qr.CargaSeleccionada -= Escaner_CargaSeleccionada;
			else if (sender is OCRScannerViewModel ocr)
				ocr.CargaSeleccionada -= Escaner_CargaSeleccionada;

			await NavigatorSvc.PopModalAsync();
			if (e != null)
			{
				// Scanner results carry the id as Id, which becomes CargaId.
				SetCarga(e.Id, e.Identificador);
			}
		}

		private async Task ExecuteGuardarArchivo()
		{
			// A tap while an upload is running returns without a message.
			if (EstaGuardando)
				return;

			// These checks run before EstaGuardando is set, so an alert never leaves the form
			// locked.
			if (!Archivos.Any())
			{
				await DialogSvc.AlertAsync("Seleccione al menos un archivo");
				return;
			}
			// HayCarga comes from a non-blank identifier, so a manual cargo with id 0 passes.
			if (!HayCarga)
			{
				await DialogSvc.AlertAsync("Seleccione una carga");
				return;
			}

			EstaGuardando = true;
			// The country model is resolved once for all files; the placeholder gives a null name
			// and ISO code.
			var modeloPais = ValorSeleccionado(Pais) != null ? ObtenerModeloPais() : null;
			var fallidos = new List<ArchivoItemViewModel>();
			var errores = new StringBuilder();

			// One progress dialog is reused for every file; its title and percentage are reset for
			// each file.
			var dialogoProgreso = DialogSvc.Progress("Subiendo archivos");
			try
			{
				for (int i = 0; i < Archivos.Count; i++)
				{
					var item = Archivos[i];
					// Example: the second of three files shows "Subiendo archivo 2 de 3".
					dialogoProgreso.Title = $"Subiendo archivo {i + 1} de {Archivos.Count}";
					dialogoProgreso.PercentComplete = 0;

					// Every file gets the same metadata; only NombreArchivo and PathArchivo
					// differ.
					var archivo = new LocalModels.ArchivoASubir
					{
						CargaId = CargaId,
						IdentificadorCarga = IdentificadorCarga,
						Categoria = ValorSeleccionado(Categoria),
						NombreArchivo = item.NombreArchivo,
						NombrePais = modeloPais?.Nombre,
						CodigoISOPais = modeloPais?.CodigoISO,
						Estado = ValorSeleccionado(Estado),
						Ciudad = ValorSeleccionado(Ciudad),
						Comentarios = Comentarios,
						Latitud = Latitud,
						Longitud = Longitud,
						Ubicacion = Ubicacion,
						PathArchivo = item.Path
					};

					// Files are sent one at a time, each awaited. A failed response does not stop
					// the loop; an exception ends it, and the finally block still hides the dialog
					// and clears EstaGuardando before the exception propagates.
					var resultado = await ArchivoBL.GuardarArchivo(archivo, new Progress<DownloadBytesProgress>(prog =>
					{
						// A zero total is skipped, and 100L keeps the product in 64 bits. Example:
						// 512 of 2048 bytes gives 25.
						if (prog.TotalBytes > 0)
							dialogoProgreso.PercentComplete = (int)(prog.BytesReceived * 100L / prog.TotalBytes);
					}));

					// A failed response keeps the item and its message; every other file counts as
					// saved.
					if (!resultado.ResponseSuccess)
					{
						fallidos.Add(item);
						errores.AppendLine($"{item.NombreArchivo}: {resultado.ResponseMessage}");
					}
				}
			}
			finally
			{
				dialogoProgreso.Hide();
				EstaGuardando = false;
			}

			// Written even when some files failed; a null choice falls back to the Settings
			// default. A stored placeholder is restored next time by ValorGuardadoOPrimero, as
			// long as the list contains it.
			SettingsSvc.PaisSeleccionado = Pais ?? Settings.PaisSeleccionadoDefault;
			SettingsSvc.EstadoSeleccionado = Estado ?? Settings.EstadoSeleccionadoDefault;
			SettingsSvc.CiudadSeleccionada = Ciudad ?? Settings.CiudadSeleccionadaDefault;

			// Example: 3 files with 1 failure give "Se guardaron 2 de 3 archivo(s)", followed by
			// the failed file's name and message.
			var guardados = Archivos.Count - fallidos.Count;
			var mensaje = $"Se guardaron {guardados} de {Archivos.Count} archivo(s)";
			if (fallidos.Any())
			{
				mensaje += $"\nNo se pudieron guardar:\n{errores.ToString().TrimEnd()}";
			}

			// Only the failed files stay, so a retry does not send the saved ones again.
			Archivos = fallidos;
			// The button now shows the count of failed files, or "Seleccionar archivos" when none
			// failed.
			ActualizarArchivos();

			await DialogSvc.AlertAsync(mensaje);
			// The form closes only when every file was saved; otherwise it stays open with the
			// failures, ready for a retry.
			if (!fallidos.Any())
			{
				await NavigatorSvc.PopModalAsync();
			}
		}
		#endregion

		#region Métodos auxiliares
		private void ActualizarArchivos()
		{
			// Example: 2 files give "2 archivo(s) seleccionado(s)".
			HayArchivos = Archivos.Any();
			TextoBotonArchivos = HayArchivos ? $"{Archivos.Count} archivo(s) seleccionado(s)" : "Seleccionar archivos";
		}

		private void ActualizarCarga()
		{
			// An identifier of only whitespace counts as no cargo.
			HayCarga = !string.IsNullOrWhiteSpace(IdentificadorCarga);
			TextoBotonCarga = HayCarga ? IdentificadorCarga : "Seleccionar carga";
		}

		private ModeloPais ObtenerModeloPais()
		{
			// Matched by display name; duplicate names give the first match, and an unmatched or
			// null Pais gives null.
			return ModelosPaises?.FirstOrDefault(ps => ps.Nombre == Pais);
		}

		/// <summary>
		/// The stored choice when the list still has it, else the list's first entry
		/// ("Seleccionar").
		/// </summary>
		private static string ValorGuardadoOPrimero(IList<string> Lista, string ValorGuardado)
		{
			if (Lista == null)
				return null;
			// Example: with the list [Seleccionar, A, B], a stored "A" gives "A" and a stored "X"
			// gives "Seleccionar"; an empty list gives null.
			return Lista.Contains(ValorGuardado) ? ValorGuardado : Lista.FirstOrDefault();
		}

		/// <summary>
		/// Null for an empty value or the "Seleccionar" placeholder.
		/// </summary>
		private static string ValorSeleccionado(string Valor)
		{
			// Example: "  " and "Seleccionar" give null, and "A" gives "A".
			return string.IsNullOrWhiteSpace(Valor) || Valor == Seleccionar ? null : Valor;
		}
		#endregion
	}
}
