/*
 * Shows the queue of files waiting to be uploaded, lets the user remove a file or link it to a
 * load, and starts a full sync. ExecuteLoadData rebuilds two parallel lists from the offline
 * store: Archivos holds the stored models and ColaArchivos holds the display items, matched by
 * GUIDArchivo. Taps, the load-selector callback and sync each change the stored data and then call
 * ExecuteLoadData again. The _EstaCargandoDatos flag is shared by the loader and the selector
 * callback so that a reload cannot run while either one is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MvvmHelpers;
using System.Windows.Input;
using Valrotra.XamSupport;
using Acr.UserDialogs;
using FileSearch.App.Helpers;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.BL.Interfaces.Offline;
using FileSearch.App.LocalModels;

namespace FileSearch.App.ViewModels
{
    internal class SyncManagerViewModel : BaseMelritorViewModel
    {
        /// <summary>
        /// Stored models behind the visible items; tap handling and sync read CargaId and
        /// IdentificadorCarga from here because the display items do not carry CargaId.
        /// </summary>
        private List<ArchivoASubir> Archivos;

        private ObservableRangeCollection<ArchivoItemViewModel> _ColaArchivos;
        private ICommand _SincronizarDatosCommand;
        private ICommand _LoadDataCommand;
        private Command<ItemTappedEventArgs> _ArchivoSeleccionadoCommand;

        private string _MensajeSincronizacion;
        private string _TextoFechaSincronizacion;

        private IUserDialogs DialogSvc;
        private IOfflineCargaBL OfflineCargaBL;
        private IOfflineArchivoBL OfflineArchivoBL;
        private IProcesoSincronizacion ProcesoSync;
        private IConnectionManager ConnectionManager;
        private INavigator NavigatorSvc;
        private Settings SettingsSvc;

        private const string BotonEliminarArchivo = "Eliminar Archivo";
        private const string BotonSeleccionarCargaArchivo = "Seleccionar Carga";

        public ObservableRangeCollection<ArchivoItemViewModel> ColaArchivos
        {
            get { return _ColaArchivos; }
            set { SetProperty(ref _ColaArchivos, value); }
        }
        public ICommand SincronizarDatosCommand
        {
            get { return _SincronizarDatosCommand; }
            set { SetProperty(ref _SincronizarDatosCommand, value); }
        }

        public ICommand LoadDataCommand
        {
            get { return _LoadDataCommand; }
            set { SetProperty(ref _LoadDataCommand, value); }
        }

        public string MensajeSincronizacion
        {
            get { return _MensajeSincronizacion; }
            set { SetProperty(ref _MensajeSincronizacion, value); }
        }
        public string TextoFechaSincronizacion
        {
            get { return _TextoFechaSincronizacion; }
            set { SetProperty(ref _TextoFechaSincronizacion, value); }
        }

        public Command<ItemTappedEventArgs> ArchivoSeleccionadoCommand
        {
            get { return _ArchivoSeleccionadoCommand; }
            set { SetProperty(ref _ArchivoSeleccionadoCommand, value); }
        }

        /// <summary>
        /// While true, ExecuteLoadData returns at once without touching either list.
        /// </summary>
        private bool _EstaCargandoDatos;

        public SyncManagerViewModel(
            IOfflineArchivoBL OfflineArchivoBL,
            IOfflineCargaBL OfflineCargaBL,
            IBackgroundProvider BackgroundSvc,
            IProcesoSincronizacion ProcesoSync,
            IConnectionManager ConnectionManager,
            INavigator NavigatorSvc,
            Settings SettingsSvc,
            IUserDialogs DialogSvc)
            : base(BackgroundSvc)
        {
            this.ProcesoSync = ProcesoSync;
            this.DialogSvc = DialogSvc;
            this.OfflineCargaBL = OfflineCargaBL;
            this.OfflineArchivoBL = OfflineArchivoBL;
            this.SettingsSvc = SettingsSvc;

            this.ConnectionManager = ConnectionManager;
            this.NavigatorSvc = NavigatorSvc;

            ColaArchivos = new ObservableRangeCollection<ArchivoItemViewModel>();
            Archivos = new List<ArchivoASubir>();

            // The commands discard ExecuteLoadData's task, so a second call can arrive before the
            // first ends; the _EstaCargandoDatos flag keeps that second call from running.
            SincronizarDatosCommand = new Command(async () => await ExecuteSincronizarDatos());
            LoadDataCommand = new Command(async () => await ExecuteLoadData());
            ArchivoSeleccionadoCommand = new Command<ItemTappedEventArgs>(async (args) => await ExecuteArchivoSeleccionado(args));
        }

        private async Task ExecuteArchivoSeleccionado(ItemTappedEventArgs args)
        {
            // Taps on anything that is not an ArchivoItemViewModel, or a null args, do nothing.
            ArchivoItemViewModel archivoLista = args?.Item as ArchivoItemViewModel;
            if (archivoLista != null)
            {
                // Single expects exactly one stored model per GUID, which holds while both lists
                // come from the same ExecuteLoadData pass.
                var modeloArchivo = Archivos.Single(arch => arch.GUIDArchivo == archivoLista.GUIDArchivo);
                List<string> botonesOpciones = new List<string>() { BotonEliminarArchivo };
                // Only files without a load (CargaId 0, a manually typed identifier) get the
                // option to choose one; files that already have a load can only be removed.
                if (modeloArchivo.CargaId == 0)
                {
                    botonesOpciones.Add(BotonSeleccionarCargaArchivo);
                }

                // The returned text is compared with the button constants, so the cancel button or
                // any other result matches no case and the method ends without changes.
                string seleccion = await DialogSvc.ActionSheetAsync("Opciones", "Cancelar", null, null, botonesOpciones.ToArray());
                switch (seleccion)
                {
                    case BotonEliminarArchivo:
                        var confirmacion = await DialogSvc.ConfirmAsync(string.Format("Desea eliminar el archivo de la cola de sincronización? El archivo no será subido a MelreRa"), BotonEliminarArchivo, "Eliminar", "Cancelar");
                        if (confirmacion)
                        {
                            await OfflineArchivoBL.RemoverArchivoDeCola(modeloArchivo.GUIDArchivo);
                            await ExecuteLoadData();
                        }
                        return;
                    case BotonSeleccionarCargaArchivo:
                        // Choosing a load needs the network, so when the app is working from the
                        // local database the user only gets an alert.
                        if (ConnectionManager.UsarBaseDeDatosLocal())
                        {
                            await DialogSvc.AlertAsync("Revise su conexión de red", "Sin Conexión");
                            return;
                        }

                        await NavigatorSvc.PushModalAsync<SelectorCargasViewModel>((vm) =>
                        {
                            // The manual identifier is passed as the search term, and the callback
                            // later uses that same term to find every unassigned file that shares
                            // it.
                            vm.SetTerminoOriginal(modeloArchivo.IdentificadorCarga);
                            vm.CargaSeleccionada += SelectorCargas_CargaSeleccionada;
                        });
                        return;
                }
            }
        }

        /// <summary>
        /// Runs when the modal selector reports a choice and detaches itself so that later
        /// selectors do not trigger it twice.
        /// </summary>
        private async void SelectorCargas_CargaSeleccionada(object sender, CargaSeleccionadaEventArgs e)
        {
            // Set before the modal closes so that any ExecuteLoadData call made while the
            // assignments run returns without rebuilding the lists halfway through.
            _EstaCargandoDatos = true;
            await NavigatorSvc.PopModalAsync();
            var selector = sender as SelectorCargasViewModel;

            if (selector != null)
            {
                selector.CargaSeleccionada -= SelectorCargas_CargaSeleccionada;
            }

            // A CargaId of 0 means no real load was chosen. Example: two queued files with CargaId
            // 0 and IdentificadorCarga "A1", and a selector opened with term "A1", both get the
            // chosen CargaId and Identificador.
            if (e != null && e.CargaId != 0)
            {
                var pendientes = Archivos.Where(arch =>
                    arch.CargaId == 0 &&
                    arch.IdentificadorCarga == e.TerminoOriginal).ToList();

                foreach (var modelo in pendientes)
                {
                    await OfflineArchivoBL.AsignarCargaAArchivoDeCola(modelo.GUIDArchivo, e.CargaId, e.Identificador);
                }

                // Cleared first, because ExecuteLoadData would otherwise see the flag and skip the
                // reload.
                _EstaCargandoDatos = false;
                await ExecuteLoadData();
            }
            else
                // A cancelled choice assigns nothing, but the flag is cleared too so later loads
                // still run.
                _EstaCargandoDatos = false;
        }

        /// <summary>
        /// Rebuilds the screen from the offline store: the count of offline loads, the last sync
        /// time, then the pending files.
        /// </summary>
        private async Task ExecuteLoadData()
        {
            if(!_EstaCargandoDatos)
            {
                _EstaCargandoDatos = true;
                // Both lists are emptied together so that they stay in step for the GUID lookup in
                // ExecuteArchivoSeleccionado.
                ColaArchivos.Clear();
                Archivos.Clear();

                var cantidadCargasDisponibles = await OfflineCargaBL.ObtenerTotalCargasOffline();
                if (cantidadCargasDisponibles > 0)
                {
                    MensajeSincronizacion = string.Format("{0} Cargas disponibles sin conexión", cantidadCargasDisponibles);
                }
                else
                {
                    MensajeSincronizacion = "No hay cargas disponibles sin conexión, no podrá subir archivos sin conexión al menos que sincronice MelreRa";
                }


                if (SettingsSvc.UltimaActualizacion.HasValue)
                {
                    // The stored time is converted to local time for display and formatted with
                    // day, abbreviated month, year and 24-hour time.
                    TextoFechaSincronizacion = string.Format("Ultima sincronización: {0}", SettingsSvc.UltimaActualizacion.Value.ToLocalTime().ToString("dd/MMM/yyyy H:mm"));
                }
                else
                {
                    TextoFechaSincronizacion = "Ultima sincronización: Nunca";
                }

                // A null result leaves both lists empty instead of failing.
                var pendientes = await OfflineArchivoBL.ObtenerArchivosPendientes();
                if (pendientes != null)
                {
                    Archivos.AddRange(pendientes);

                    // Files with CargaId 0 are shown with a prefix; for example, identifier "A1"
                    // is shown as "Identificador Manual: A1", while files that have a load show
                    // their identifier unchanged.
                    ColaArchivos.AddRange(pendientes.Select(arch => new ArchivoItemViewModel()
                    {
                        GUIDArchivo = arch.GUIDArchivo,
                        NombreArchivo = arch.NombreArchivo,
                        IdentificadorCarga = (arch.CargaId == 0) ? string.Format("Identificador Manual: {0}", arch.IdentificadorCarga) : arch.IdentificadorCarga
                    }));
                }

                _EstaCargandoDatos = false;
            }
        }

        /// <summary>
        /// Checks the connection, warns about files that will be skipped, asks for confirmation,
        /// runs the sync with a progress dialog, shows the result and reloads the queue.
        /// </summary>
        private async Task ExecuteSincronizarDatos()
        {
            if(ConnectionManager.UsarBaseDeDatosLocal())
            {
                await DialogSvc.AlertAsync("Revise su conexión de red", "Sin Conexión");
                return;
            }

            // Counted from the last loaded snapshot; with three files at CargaId 0, the
            // confirmation says that 3 files will be ignored.
            var cantidadIdentificadoresManuales = Archivos.Count(arch => arch.CargaId == 0);

            string mensajeConfirmacion = "Desea sincronizar la información de MelreRa?";
            if (cantidadIdentificadoresManuales > 0)
            {
                mensajeConfirmacion = string.Format("Hay {0} archivo(s) usando un identificador manual que serán ignorados, desea sincronizar el resto de la informacion de MelreRa? (Seleccione el archivo y use la opción de 'Seleccionar Carga' para poder subirlos)", cantidadIdentificadoresManuales);
            }

            var confirmar = await DialogSvc.ConfirmAsync(
                mensajeConfirmacion,
                "Confirmar Sincronización",
                "Si",
                "No");

            if (!confirmar)
            {
                return;
            }

            var progressDialog = DialogSvc.Progress("Obteniendo cargas");
            // Progress<T> runs its callback on the context that created it, so the dialog's
            // percentage and title are updated from each report the sync process sends.
            var result = await ProcesoSync.EjecutarProceso(new Progress<ProgresoSincronizacion>(prog =>
            {
                progressDialog.PercentComplete = prog.PorcentajeAvance;
                progressDialog.Title = prog.TareaActual;
            }));

            progressDialog.Hide();
            // The second item of the result is shown to the user as the outcome message.
            await DialogSvc.AlertAsync(result.Item2);
            // Reloaded afterwards so that the queue and the last-sync text show what the sync
            // changed.
            await ExecuteLoadData();
        }
    }
}
