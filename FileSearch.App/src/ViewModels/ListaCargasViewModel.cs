/*
 * Drives the cargo list screen. A refresh checks read permission, runs page 0 of a search built
 * from the typed text and the filter parameters, and refills the bound collection. A next-page
 * command appends later pages until one comes back empty. Typing is debounced on a timer before
 * refreshing, and the filters screen hands back new parameters through an event. The company
 * switch stores the chosen company or licence in settings and then reloads. Every reload goes
 * through ExecuteRefreshData, which resets ParametrosBusqueda-driven paging state shared with the
 * next-page path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.Helpers;
using FileSearch.ModeloAPI;
using MvvmHelpers;
using Acr.UserDialogs;
using FileSearch.App.BL.Model;
using FileSearch.App.LocalModels;
using Valrotra.XamSupport;
using Valrotra.XamSupport.Interfaces;

namespace FileSearch.App.ViewModels
{
    public class ListaCargasViewModel : BaseMelritorViewModel
	{
        /// <summary>
        /// Filter state passed to every search. It starts with Estado "Abierto" and is replaced
        /// whole when the filters screen reports new values.
        /// </summary>
        ParametrosBusquedaCarga ParametrosBusqueda;
        /// <summary>
        /// Index of the last page loaded. A refresh resets it to 0, and each next-page request
        /// advances it first.
        /// </summary>
        int PaginaActual;
        ICargaBL CargaBL;
        IUserDialogs DialogSvc;
        IAuthService AuthSvc;
        INavigator NavigatorSvc;
        IUsuarioBL UsuarioBL;
        Settings SettingsSvc;
        /// <summary>
        /// Builds one row view model for each search result.
        /// </summary>
        Func<ResultadoBusquedaCargaItem, CargaItemViewModel> ItemViewModelFactory;
        /// <summary>
        /// Set at the start of each refresh and read only by ExecuteLoadData.
        /// </summary>
        DateTime? LastUpdate;

        #region Metodos de inicializacion

        public ListaCargasViewModel(IBackgroundProvider BackgroundSvc,
            ICargaBL CargaBL, IUserDialogs DialogSvc, IAuthService AuthSvc,
            INavigator NavigatorSvc, IUsuarioBL UsuarioBL, Settings SettingsSvc,
            Func<ResultadoBusquedaCargaItem, CargaItemViewModel> ItemViewModelFactory) :
            base(BackgroundSvc)
        {
            this.CargaBL = CargaBL;
            this.DialogSvc = DialogSvc;
            this.AuthSvc = AuthSvc;
            this.NavigatorSvc = NavigatorSvc;
            this.UsuarioBL = UsuarioBL;
            this.SettingsSvc = SettingsSvc;
            this.ItemViewModelFactory = ItemViewModelFactory;


            LoadData = new Xamarin.Forms.Command(async () => await ExecuteLoadData());
            RefreshData = new Xamarin.Forms.Command(async () => await ExecuteRefreshData());
            LoadNextPage = new Xamarin.Forms.Command(async () => await ExecuteLoadNextPage());
            LogoutCommand = new Xamarin.Forms.Command(async () => await ExecuteLogout());
            AbrirMenuCommand = new Xamarin.Forms.Command(async () => await ExecuteAbrirMenu());
            SubirArchivoCommand = new Xamarin.Forms.Command(async () => await ExecuteSubirArchivo());
            SubirArchivoACarga = new Xamarin.Forms.Command<CargaItemViewModel>(async (CargaItemViewModel carg) => await ExecuteSubirArchivo(carg));
            AbrirFiltrosCommand = new Xamarin.Forms.Command(async () => await ExecuteAbrirFiltros());
            RefreshSearch = new Xamarin.Forms.Command(async () => await ExecuteRefreshSearch());
            CambiarEmpresaCommand = new Xamarin.Forms.Command(async () => await ExecuteCambiarEmpresa());

            ParametrosBusqueda = new ParametrosBusquedaCarga
            {
                Estado = "Abierto"
            };

            // The collection is created once here and later cleared and filled in place, so the
            // list stays bound to the same instance.
            Cargas = new ObservableRangeCollection<CargaItemViewModel>();
        }

        async Task ExecuteAbrirMenu()
        {
            // The returned text is the tapped label, so the switch below compares it against the
            // exact option strings. Cancelar or a dismissed sheet falls to default and does
            // nothing.
            var respuesta = await DialogSvc.ActionSheetAsync("Opciones", "Cancelar", null,
                null, "Cerrar Sesión", "Cambiar Empresa");

            switch (respuesta)
            {
                case "Cerrar Sesión":
                    await ExecuteLogout();
                    break;
                case "Cambiar Empresa":
                    await ExecuteCambiarEmpresa();
                    break;
                default:
                    break;
            }
        }

        async Task ExecuteCambiarEmpresa()
        {
            var empresas = await UsuarioBL.ObtenerOpcionesPermisos();

            // A null or empty company list ends here with an alert, and nothing is stored or
            // reloaded.
            if (empresas == null || empresas.Count == 0)
            {
                await DialogSvc.AlertAsync("No tiene empresas disponibles");
                return;
            }

			// With a single company there is nothing to choose, so it is stored straight away, the
			// user is told and the list loads.
			if (empresas.Count == 1) {
				SettingsSvc.EmpresaId = empresas.Single ().EmpresaId;
				SettingsSvc.LicenciaId = empresas.Single ().LicenciaId;
				await DialogSvc.AlertAsync ($"Solo tiene acceso a {empresas.Single ().Nombre}");
				await ExecuteRefreshData ();
				return;
			}

			var contextoUsuario = SettingsSvc.ContextoCliente;


            // Builds the sheet labels and prefixes "(Actual) " to the current entry. With no saved
            // context, the current entry is the one with neither EmpresaId nor LicenciaId.
            // Otherwise a company-level permission matches on empresa_id and a licence-level one
            // on licencia_id.
            var empresasString = empresas.Select(emp =>
            {
                if (contextoUsuario == null && emp.EmpresaId == null && emp.LicenciaId == null)
                    return $"(Actual) {emp.Nombre}";
                else if (contextoUsuario == null)
                    return emp.Nombre;

                if (contextoUsuario.permiso == TipoPermiso.EMPRESA && emp.EmpresaId == contextoUsuario.empresa_id)
                    return $"(Actual) {emp.Nombre}";
                else if (contextoUsuario.permiso == TipoPermiso.LICENCIA && emp.LicenciaId == contextoUsuario.licencia_id)
                    return $"(Actual) {emp.Nombre}";
                else
                    return emp.Nombre;
            })
            .ToArray();

            string opcion = await DialogSvc.ActionSheetAsync(
				"Seleccionar Empresa",
				"Cancelar",
				null,
				null,
				empresasString
			);

			// The selection is matched back by exact Nombre. An "(Actual)" label, Cancelar or a
			// dismissed sheet therefore matches nothing and leaves settings unchanged. If two
			// companies share a name, the first one wins.
			var empresaElegida = empresas.FirstOrDefault (emp => opcion == emp.Nombre);

			if (empresaElegida != null) {
				SettingsSvc.EmpresaId = empresaElegida.EmpresaId;
				SettingsSvc.LicenciaId = empresaElegida.LicenciaId;
				// The filter's EmpresaId is cleared before the reload, so it carries nothing over
				// from the previous company.
				ParametrosBusqueda.EmpresaId = null;
				await DialogSvc.AlertAsync ($"Mostrando información para {empresaElegida.Nombre}", "Empresa Cambiada");
				await ExecuteRefreshData ();
			}
        }

		/// <summary>
		/// The filters screen currently subscribed to, kept so its handler can be detached later.
		/// </summary>
		FiltrosCargasViewModel FiltrosVM;

		async Task ExecuteAbrirFiltros()
		{
			// Detaching from the previous filters screen first stops an older instance from also
			// replacing the parameters and triggering another reload.
			if (FiltrosVM != null)
				FiltrosVM.ParametrosActualizados -= FiltrosVM_ParametrosActualizados;

			FiltrosVM = await NavigatorSvc.PushAsync(
				(FiltrosCargasViewModel vm) => {
					vm.SetParametrosBusqueda(ParametrosBusqueda);
				});
			FiltrosVM.ParametrosActualizados += FiltrosVM_ParametrosActualizados;
		}

		/// <summary>
		/// Adopts the parameters from the filters screen, closes that screen, and then searches
		/// again with the loading dialog shown.
		/// </summary>
		async void FiltrosVM_ParametrosActualizados (object sender, ParametrosBusquedaCarga e)
		{
			ParametrosBusqueda = e;
			await NavigatorSvc.PopAsync();
			await ExecuteRefreshSearch ();
		}
		#endregion

		#region Binding Propiedades

		/// <summary>
		/// For example, TotalCargas 1 gives "1 Carga", 12 gives "12 Cargas", and 0 gives "No se
		/// encontraron cargas".
		/// </summary>
		public string Titulo {
			get {
				if (TotalCargas == 1) {
					return "1 Carga";
				} else if (TotalCargas > 1) {
					return string.Format("{0} Cargas", TotalCargas);
				} else {
					return "No se encontraron cargas";
				}
			}
		}

		int _TotalCargas;
		public int TotalCargas
		{
			get { return _TotalCargas; }
			// The callback also raises Titulo's change, since Titulo is computed from this value.
			set	{ SetProperty(ref _TotalCargas, value, nameof(TotalCargas),
					() => OnPropertyChanged(nameof(Titulo))); }
		}

		ObservableRangeCollection<CargaItemViewModel> _Cargas;
		public ObservableRangeCollection<CargaItemViewModel> Cargas
		{
			get { return _Cargas; }
			set	{ SetProperty(ref _Cargas, value, nameof(Cargas)); }
		}

		ICommand _LoadData;
		public ICommand LoadData
		{
			get { return _LoadData; }
			set	{ SetProperty(ref _LoadData, value, nameof(LoadData)); }
		}

        ICommand _CambiarEmpresaCommand;
		public ICommand CambiarEmpresaCommand
		{
			get { return _CambiarEmpresaCommand; }
			set	{ SetProperty(ref _CambiarEmpresaCommand, value, nameof(CambiarEmpresaCommand)); }
		}

        ICommand _RefreshData;
        public ICommand RefreshData
        {
            get { return _RefreshData; }
            set { SetProperty(ref _RefreshData, value, nameof(RefreshData)); }
        }

        ICommand _LoadNextPage;
        public ICommand LoadNextPage
        {
            get { return _LoadNextPage; }
            set { SetProperty(ref _LoadNextPage, value, nameof(LoadNextPage)); }
        }

        ICommand _LogoutCommand;
        public ICommand LogoutCommand
        {
            get { return _LogoutCommand; }
            set { SetProperty(ref _LogoutCommand, value, nameof(LogoutCommand)); }
        }

        ICommand _SubirArchivoCommand;
        public ICommand SubirArchivoCommand
        {
            get { return _SubirArchivoCommand; }
            set { SetProperty(ref _SubirArchivoCommand, value, nameof(SubirArchivoCommand)); }
        }

        ICommand _RefreshSearch;
        public ICommand RefreshSearch
        {
            get { return _RefreshSearch; }
            set { SetProperty(ref _RefreshSearch, value, nameof(RefreshSearch)); }
        }

		string _FiltroBusqueda;
        /// <summary>
        /// Texto de búsqueda.
        /// </summary>
        public string FiltroBusqueda
		{
			get { return _FiltroBusqueda; }
            // Each change runs TerminoCambiado, which debounces the search.
            set { SetProperty(ref _FiltroBusqueda, value, nameof(FiltroBusqueda), TerminoCambiado); }
		}

        bool _IsLoadingNextPage;
        public bool IsLoadingNextPage
        {
            get { return _IsLoadingNextPage; }
            set { SetProperty(ref _IsLoadingNextPage, value, nameof(IsLoadingNextPage)); }
        }

		Xamarin.Forms.Command<CargaItemViewModel> _SubirArchivoACarga;
		public Xamarin.Forms.Command<CargaItemViewModel> SubirArchivoACarga
		{
			get { return _SubirArchivoACarga; }
			set	{ SetProperty(ref _SubirArchivoACarga, value, nameof(SubirArchivoACarga)); }
		}

        ICommand _AbrirFiltrosCommand;
        public ICommand AbrirFiltrosCommand
        {
            get { return _AbrirFiltrosCommand; }
            set { SetProperty(ref _AbrirFiltrosCommand, value, nameof(AbrirFiltrosCommand)); }
        }

        ICommand _AbrirMenuCommand;
        public ICommand AbrirMenuCommand
        {
            get { return _AbrirMenuCommand; }
            set { SetProperty(ref _AbrirMenuCommand, value, nameof(AbrirMenuCommand)); }
        }

        #endregion

        #region Ejecución de comandos
        async Task ExecuteLoadData()
		{
			// The difference from LastUpdate to now is never positive, and nothing clears
			// LastUpdate, so after the first load this never reloads.
			if (LastUpdate == null || LastUpdate.Value.Subtract (DateTime.Now).TotalHours > 0) {
				DialogSvc.ShowLoading ("Cargando");
				await ExecuteRefreshData();
				DialogSvc.HideLoading();
			}
        }

        async Task ExecuteRefreshSearch()
        {
            DialogSvc.ShowLoading("Cargando");
            await ExecuteRefreshData();
            DialogSvc.HideLoading();
        }

        async Task ExecuteRefreshData()
        {
            LastUpdate = DateTime.Now;

			// The count is reset first, so the title shows the not-found text while the new search
			// runs.
			TotalCargas = 0;

            // Cleared before the permission check and the search, so a refused or failed load
            // leaves the list empty rather than stale.
            Cargas.Clear();

			var permisos = await UsuarioBL.ObtenerPermisos();

			if (permisos?.Leer != true) {
				// Without a company or licence chosen, the user is sent to pick one instead of
				// being shown the permission error; the loading dialog is hidden first so the
				// sheet is not covered.
				if (SettingsSvc.ContextoCliente == null)
				{
					DialogSvc.HideLoading();
					await ExecuteCambiarEmpresa ();
					IsBusy = false;
					return;
				}

				await DialogSvc.AlertAsync ("Usted no tiene permiso para leer en el explorador");
                IsBusy = false;
                return;
			}

            // Always requests page 0. The same term and filter are reused by later next-page
            // loads.
            var datosCargas = await CargaBL.Buscar(FiltroBusqueda, ParametrosBusqueda, 0);

            if (datosCargas?.Cargas != null)
            {
                // A successful search re-enables paging and rewinds the page counter. TotalCargas
                // takes the total reported by the search, not the number of rows added.
                CanLoadMore = true;
                PaginaActual = 0;
				TotalCargas = datosCargas.TotalCargas;

				// The add is posted to the main thread, where the list is bound.
				Xamarin.Forms.Device.BeginInvokeOnMainThread (() => {
					Cargas.AddRange(datosCargas.Cargas.Select(car => ItemViewModelFactory.Invoke(car)));
				});
            }

            IsBusy = false;
        }

        async Task ExecuteLoadNextPage()
        {
            // Skips the request while the view model is marked busy or after an empty page has
            // ended paging.
            if (CanLoadMore && !IsBusy)
            {
				IsLoadingNextPage = true;
                // Advanced before the request, so after a refresh the first call asks for page 1.
                PaginaActual++;

                var datosCargas = await CargaBL.Buscar(FiltroBusqueda, ParametrosBusqueda, PaginaActual);

                // A null or empty page turns CanLoadMore off. No further page is requested until
                // the next successful refresh sets it again.
                if (datosCargas?.Cargas != null && datosCargas.Cargas.Any())
				    Cargas.AddRange(datosCargas.Cargas.Select(car => ItemViewModelFactory.Invoke(car)));
                else
                    CanLoadMore = false;

				IsLoadingNextPage = false;
			}
		}
        #endregion

        #region Utilerias

        /// <summary>
        /// True while a debounce timer is pending, which stops a second timer from starting.
        /// </summary>
        public bool EstaBuscando { get; set; }

        /// <summary>
        /// Debounces the typed term. A timer checks every 500 ms; while the text differs from its
        /// last snapshot, it takes a new snapshot and keeps ticking. Once a tick finds the text
        /// unchanged, the timer stops and one refresh runs. Typing "ab" and then "abc" within 500
        /// ms therefore delays the search by one more tick. A blank box starts no timer.
        /// </summary>
        void TerminoCambiado()
        {
			if (!string.IsNullOrWhiteSpace(FiltroBusqueda) && !EstaBuscando)
			{
				EstaBuscando = true;
				var BusquedaAlInicio = FiltroBusqueda;

				Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
				{
					if (!BusquedaAlInicio.Equals(FiltroBusqueda))
					{
						BusquedaAlInicio = FiltroBusqueda;
						return true;
					}

					// The search runs on the main thread, as the list it clears and fills is bound.
					Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
					{
						EstaBuscando = false;
						await ExecuteRefreshData();
					});

					return false;
				});
			}
        }

        async Task ExecuteLogout()
        {
            var confirmar = await DialogSvc.ConfirmAsync("¿Desea cerrar sesión?");

            if (!confirmar)
                return;

            try
            {
                // The loading dialog covers the sign-out call. The returned message is shown only
                // if the service still reports a signed-in user afterwards.
                DialogSvc.ShowLoading("Cerrando Sesión");
                var msg = await this.AuthSvc.CerrarSesion();
                if (this.AuthSvc.UsuarioInicioSesion == true)
                    DialogSvc.Toast(msg);
            }
            catch (Exception)
            {
                DialogSvc.Toast("Hubo un error al cerrar sesión");
            }
            finally
            {
                // Runs even when sign-out throws. The login page is inserted before the tabbed
                // root and the stack is popped to root, which leaves the login page as the root.
                DialogSvc.HideLoading();
                NavigatorSvc.InsertPageBefore<LoginViewModel, RootTabbedViewModel>();
                await NavigatorSvc.PopToRootAsync();
            }
        }

		/// <summary>
		/// Prevents a second upload modal from being pushed while a push is in progress. The flag
		/// is reset once the push returns.
		/// </summary>
		bool EstaSubiendoArchivo;

        async Task ExecuteSubirArchivo(CargaItemViewModel Carga = null)
        {
			if (EstaSubiendoArchivo)
				return;

			EstaSubiendoArchivo = true;

			// Without a row, the modal opens with no cargo preset. From a row, it receives that
			// cargo's id and identifier.
			if (Carga == null)
				await NavigatorSvc.PushModalAsync<SubirArchivoViewModel> (null);
			else
				await NavigatorSvc.PushModalAsync ((SubirArchivoViewModel vm) => {
					vm.SetCarga(Carga.CargaId, Carga.Identificador);
				});

			EstaSubiendoArchivo = false;
        }
        #endregion

    }
}
