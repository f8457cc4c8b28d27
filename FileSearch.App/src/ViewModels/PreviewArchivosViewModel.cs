/*
 * Loads and shows the files of one cargo. SetCarga stores the cargo and runs ExecuteRefreshData,
 * which asks ArchivoBL.ObtenerPreviewDeCarga for results and turns each one into an item view
 * model through the injected factory. The filter page and the file detail page are opened through
 * the navigator. Their events (ParametrosActualizados, ArchivoEliminado) lead to RefreshSearch,
 * which runs the same reload behind a loading dialog. The filters chosen on the filter page are
 * kept in ParametrosBusqueda and sent with every later load.
 */
using Acr.UserDialogs;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.Helpers;
using FileSearch.ModeloAPI;
using MvvmHelpers;
using Valrotra.XamSupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
    /// <summary>
    /// Lists the files of one cargo (CargaId), reloading after filter changes or a deletion in the
    /// detail view. Every load is skipped while ConnectionManager reports local-database mode.
    /// </summary>
    public class PreviewArchivosViewModel : BaseMelritorViewModel
    {
        private ObservableRangeCollection<PreviewArchivoItemViewModel> _Archivos;
        public ObservableRangeCollection<PreviewArchivoItemViewModel> Archivos
        {
            get { return _Archivos; }
            set { SetProperty(ref _Archivos, value); }
        }

        private ICommand _RefreshData;
        public ICommand RefreshData
        {
            get { return _RefreshData; }
            set { SetProperty(ref _RefreshData, value); }
        }

        private ICommand _CambiarPreview;
        public ICommand CambiarPreview
        {
            get { return _CambiarPreview; }
            set { SetProperty(ref _CambiarPreview, value); }
        }

        private ICommand _AgregarArchivo;
        public ICommand AgregarArchivo
        {
            get { return _AgregarArchivo; }
            set { SetProperty(ref _AgregarArchivo, value); }
        }

        private ICommand _AbrirFiltrosCommand;
        public ICommand AbrirFiltrosCommand
        {
            get { return _AbrirFiltrosCommand; }
            set { SetProperty(ref _AbrirFiltrosCommand, value); }
        }

        private int _TotalArchivos;
        public int TotalArchivos
        {
            get { return _TotalArchivos; }
            set
            {
                // Titulo has no backing field and is computed from TotalArchivos, so its change
                // notice is raised here; without it the bound title would stay stale.
                SetProperty(ref _TotalArchivos, value, onChanged: () =>
                {
                    OnPropertyChanged("Titulo");
                });
            }
        }

        private bool _UsarPreview;
        public bool UsarPreview
        {
            get { return _UsarPreview; }
            set { SetProperty(ref _UsarPreview, value); }
        }

        private Command<ItemTappedEventArgs> _AbrirArchivoCommand;
        public Command<ItemTappedEventArgs> AbrirArchivoCommand
        {
            get { return _AbrirArchivoCommand; }
            set { SetProperty(ref _AbrirArchivoCommand, value); }
        }

        /// <summary>
        /// With 1 this gives "1 Archivo", with 7 it gives "7 Archivos", and with 0 or any negative
        /// value it gives the not-found text.
        /// </summary>
        public string Titulo
        {
            get
            {
                if (TotalArchivos == 1)
                {
                    return "1 Archivo";
                }
                else if (TotalArchivos > 1)
                {
                    return string.Format("{0} Archivos", TotalArchivos);
                }
                else
                {
                    return "No se encontraron archivos";
                }
            }
        }

        /// <summary>
        /// Stays null until SetCarga runs; both loading and uploading check it first.
        /// </summary>
        private int? CargaId;
        private string IdentificadorCarga;
        /// <summary>
        /// Null until the filter page reports parameters. It is passed unchanged to each load and
        /// to the filter page, so that page opens with the current filters.
        /// </summary>
        private ParametrosBusquedaArchivo ParametrosBusqueda;
        private IArchivoBL ArchivoBL;
        private IUserDialogs DialogSvc;
        private INavigator NavigatorSvc;
        private IConnectionManager ConnectionManager;
        private Func<ResultadoPreviewArchivoItem, PreviewArchivoItemViewModel> ItemVMFactory;

        /// <summary>
        /// The last pushed detail and filter view models are kept so their event handlers can be
        /// detached before the next push.
        /// </summary>
        private ArchivoTabViewModel ArchivoViewModel;
        private FiltrosArchivosViewModel FiltrosVM;
        /// <summary>
        /// Set while the upload modal is open, so repeated taps on AgregarArchivo do not push a
        /// second one.
        /// </summary>
        private bool EstaSubiendo;

        public PreviewArchivosViewModel(IBackgroundProvider BackgroundSvc, IArchivoBL ArchivoBL, IUserDialogs DialogSvc, INavigator NavigatorSvc, IConnectionManager ConnectionManager, Func<ResultadoPreviewArchivoItem, PreviewArchivoItemViewModel> ItemVMFactory) : base(BackgroundSvc)
        {
            this.Archivos = new ObservableRangeCollection<PreviewArchivoItemViewModel>();
            this.ItemVMFactory = ItemVMFactory;
            this.DialogSvc = DialogSvc;
            this.ArchivoBL = ArchivoBL;
            this.NavigatorSvc = NavigatorSvc;
            this.ConnectionManager = ConnectionManager;

            UsarPreview = false;

            // Each async method is wrapped in an async lambda because Command takes a plain
            // delegate.
            this.RefreshData = new Command(async () => await ExecuteRefreshData());
            this.CambiarPreview = new Command(ExecuteCambiarPreview);
            this.AgregarArchivo = new Command(async () => await ExecuteAgregarArchivo());
            this.AbrirArchivoCommand = new Command<ItemTappedEventArgs>(async args => await ExecuteAbrirArchivo(args));
            this.AbrirFiltrosCommand = new Command(async () => await ExecuteAbrirFiltros());
        }

        private async Task ExecuteAbrirArchivo(ItemTappedEventArgs args)
        {
            var Archivo = args.Item as PreviewArchivoItemViewModel;
            if (Archivo != null)
            {
                // Detaching from the previous detail view model keeps handlers from piling up,
                // which would refresh the list once per old page when a file is deleted.
                if (ArchivoViewModel != null)
                {
                    ArchivoViewModel.ArchivoEliminado -= ArchivoViewModel_ArchivoEliminado;
                }

                // PushAsync returns the new view model after SetArchivo has run on it, so the
                // handler is attached to the page that is shown.
                ArchivoViewModel = await NavigatorSvc.PushAsync<ArchivoTabViewModel>(vm => vm.SetArchivo(Archivo.Archivo));
                ArchivoViewModel.ArchivoEliminado += ArchivoViewModel_ArchivoEliminado;
            }
        }

        /// <summary>
        /// This is async void because it is an event handler; the reload runs without the raiser
        /// awaiting it.
        /// </summary>
        private async void ArchivoViewModel_ArchivoEliminado(object sender, EventArgs e)
        {
            await RefreshSearch();
        }

        private async Task ExecuteAbrirFiltros()
        {
            // Offline, the filter page is not opened at all, so ParametrosBusqueda cannot change.
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                return;
            }

            if (FiltrosVM != null)
            {
                FiltrosVM.ParametrosActualizados -= FiltrosVM_ParametrosActualizados;
            }
            FiltrosVM = await NavigatorSvc.PushAsync<FiltrosArchivosViewModel>(vm => vm.SetParametros(ParametrosBusqueda));
            FiltrosVM.ParametrosActualizados += FiltrosVM_ParametrosActualizados;
        }

        private async void FiltrosVM_ParametrosActualizados(object sender, ParametrosBusquedaArchivo e)
        {
            // The new parameters are stored, the list is reloaded, and only then is the filter
            // page popped, so the user returns to results that are already updated.
            ParametrosBusqueda = e;
            await RefreshSearch();
            await NavigatorSvc.PopAsync();
        }

        private async Task RefreshSearch()
        {
            // HideLoading runs even when ExecuteRefreshData returns early because the app is
            // offline.
            DialogSvc.ShowLoading("Cargando");
            await this.ExecuteRefreshData();
            DialogSvc.HideLoading();
        }

        private async Task ExecuteRefreshData()
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                DialogSvc.Toast("El listado de archivos no está disponible sin conexion", TimeSpan.FromSeconds(10));
                return;
            }

            // Before SetCarga has run there is no cargo, so the refresh does nothing.
            if (CargaId.HasValue)
            {
                // The old results are cleared before the fetch. If the result or its list is null,
                // the list stays empty and Titulo shows the not-found text.
                this.Archivos.Clear();
                this.TotalArchivos = 0;
                var Resultado = await ArchivoBL.ObtenerPreviewDeCarga(CargaId.Value, ParametrosBusqueda);
                if (Resultado?.Archivos != null)
                {
                    this.Archivos.AddRange(from arch in Resultado.Archivos select this.ItemVMFactory(arch));
                    // The total is taken from the result, not counted from the items that were
                    // added.
                    this.TotalArchivos = Resultado.TotalArchivos;
                }

                // IsBusy is reset here for the pull-to-refresh bound to RefreshData; it is not
                // reset on the offline or no-cargo paths.
                IsBusy = false;
            }
        }

        private void ExecuteCambiarPreview()
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                return;
            }

            // Only flips the flag; how the items use UsarPreview is left to the bindings.
            UsarPreview = !UsarPreview;
        }

        private async Task ExecuteAgregarArchivo()
        {
            if (!EstaSubiendo)
            {
                EstaSubiendo = true;
                // Without a cargo, nothing is pushed, but the flag is still reset below.
                if (CargaId.HasValue)
                {
                    // Awaiting the modal push keeps EstaSubiendo true until the push finishes.
                    await NavigatorSvc.PushModalAsync<SubirArchivoViewModel>(vm => vm.SetCarga(CargaId.Value, IdentificadorCarga));
                }
                EstaSubiendo = false;
            }
        }

        /// <summary>
        /// Entry point after navigation: store the cargo identity, then load its first page behind
        /// a loading dialog.
        /// </summary>
        public async Task SetCarga(int CargaId, string IdentificadorCarga)
        {
            // Both values must be set before the refresh, because ExecuteRefreshData reads CargaId
            // and the upload uses IdentificadorCarga.
            this.CargaId = CargaId;
            this.IdentificadorCarga = IdentificadorCarga;
            DialogSvc.ShowLoading("Cargando Imagenes");
            await this.ExecuteRefreshData();
            DialogSvc.HideLoading();
        }
    }
}
