/*
 * Runs one full offline synchronisation. It downloads every page of cargas and the dropdown
 * reference data from the API, replaces the local offline copies with them, then uploads each
 * queued file and removes it from the queue once the server has it. Progress is pushed through the
 * supplied IProgress as numbered tasks, and the method returns a success flag with a user-facing
 * message. A failed download ends the run early, before any local data is written. A failed upload
 * is only counted, and the run continues.
 */
using FileSearch.App.BL.Interfaces;
using FileSearch.App.BL.Interfaces.Offline;
using FileSearch.App.Helpers;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport.Rest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FileSearch.App.BL
{
    class ProcesoSincronizacion : IProcesoSincronizacion
    {
        ISyncBL SyncBL;
        IOfflineCargaBL OfflineCargaBL;
        IOfflineArchivoBL OfflineArchivoBL;
        IOfflineUsuarioBL OfflineUsuarioBL;

        ArchivoBL OnlineArchivoBL;
        Settings SettingsSvc;
        

        public ProcesoSincronizacion
            (IOfflineCargaBL OfflineCargaBL, IOfflineArchivoBL OfflineArchivoBL, IOfflineUsuarioBL OfflineUsuarioBL, ArchivoBL OnlineArchivoBL, ISyncBL SyncBL, Settings SettingsSvc)
        {
            this.SyncBL = SyncBL;
            this.OfflineArchivoBL = OfflineArchivoBL;
            this.OfflineCargaBL = OfflineCargaBL;
            this.OfflineUsuarioBL = OfflineUsuarioBL;
            this.OnlineArchivoBL = OnlineArchivoBL;
            this.SettingsSvc = SettingsSvc;
        }

        /// <summary>
        /// Returns (false, message) on the first null response from the API and (true, summary)
        /// otherwise. ProgressReporter must not be null, because it is reported to without a check.
        /// </summary>
        public async Task<Tuple<bool,String>> EjecutarProceso(IProgress<ProgresoSincronizacion> ProgressReporter)
        {
            IList<ArchivoASubir> colaArchivos = await OfflineArchivoBL.ObtenerArchivosPendientes();
            // Files with CargaId 0 stay in the local queue untouched and are left out of the
            // progress total.
            colaArchivos = colaArchivos.Where(arch => arch.CargaId != 0).ToList();

            List<DatosCarga> Cargas = new List<DatosCarga>();

            CargasSyncModel ResultadoActual = await SyncBL.ObtenerCargas(0);
            if (ResultadoActual == null)
                return new Tuple<bool, string>(false, "Hubo un error obteniendo cargas, verifique su conexion de red");
                
            // There is one task per page of cargas, one for the dropdown download, one for saving,
            // and one per file. For example, 3 pages and 2 files give 3 + 2 + 2 = 7 tasks.
            int totalDeTareas = ResultadoActual.TotalPaginas + 2 + colaArchivos.Count;
            int tareaActual = 1;

            ProgressReporter.Report(new ProgresoSincronizacion(tareaActual, totalDeTareas, "Obteniendo cargas"));

            Cargas.AddRange(ResultadoActual.Cargas);

            //Hace las consultar pesadas primero para terminar la transaccion lo antes posible
            if (ResultadoActual.TotalPaginas > 1)
            {
                // Page 0 was fetched above, so the loop requests pages 1 to TotalPaginas - 1 and
                // labels them from 2/N onward. The loop bound is read from the latest response on
                // each pass.
                for (int pag = 1; pag < ResultadoActual.TotalPaginas; pag++)
                {
                    ProgressReporter.Report(new ProgresoSincronizacion(++tareaActual, totalDeTareas, "Obteniendo cargas (" + (pag + 1) + "/" + ResultadoActual.TotalPaginas + ")"));
                    ResultadoActual = await SyncBL.ObtenerCargas(pag);
                    if (ResultadoActual == null)
                        return new Tuple<bool, string>(false, "Hubo un error obteniendo cargas, verifique su conexion de red");

                    Cargas.AddRange(ResultadoActual.Cargas);
                }
            }

            ProgressReporter.Report(new ProgresoSincronizacion(++tareaActual, totalDeTareas,  "Obteniendo información adicional"));
            DropdownSyncModel datosDropdowns = await SyncBL.ObtenerDropdowns();
            if (datosDropdowns == null)
                return new Tuple<bool, string>(false, "Hubo un error obteniendo información adicional, verifique su conexion de red");
            


            ProgressReporter.Report(new ProgresoSincronizacion(++tareaActual, totalDeTareas,  "Guardando información"));
            // Saving starts only after all downloads have succeeded, so a download failure never
            // reaches these writes.
            await OfflineArchivoBL.ActualizarCiudadesOffline(datosDropdowns.Ciudades);
            await OfflineArchivoBL.ActualizarEstadosOffline (datosDropdowns.Estados);
            await OfflineArchivoBL.ActualizarPaisesOffline (datosDropdowns.Paises);
            await OfflineArchivoBL.ActualizarCategoriasOffline (datosDropdowns.Categorias);

            // Cargas holds the items gathered from every page, passed in a single call.
            await OfflineCargaBL.ActualizarCargasOffline (Cargas);
            await OfflineCargaBL.ActualizarBarcosOffline (datosDropdowns.ModelosBarcos);
            await OfflineCargaBL.ActualizarEmpresasOffline (datosDropdowns.Empresas);

            await OfflineUsuarioBL.ActualizarOpcionesPermisosOffline(datosDropdowns.EmpresasExternas);
            await OfflineUsuarioBL.ActualizarPermisosOffline(datosDropdowns.Permisos);

            int archivoActual = 0;
            int archivosExitosos = 0;
            int archivosConError = 0;

            foreach (ArchivoASubir archivo in colaArchivos)
            {
                ProgressReporter.Report(new ProgresoSincronizacion(++tareaActual, totalDeTareas, "Subiendo archivos (" + (++archivoActual) + "/" + colaArchivos.Count + ")"));
                // A new Progress object is passed here, so byte-level upload progress is not shown
                // through ProgressReporter.
                RestResponse subida = await OnlineArchivoBL.GuardarArchivo(archivo, new Progress<DownloadBytesProgress>());
                // A 409 response means the server already has the file, so it is treated as
                // uploaded and dequeued by GUIDArchivo. Any other failure leaves the file queued
                // for the next run.
                if (subida.ResponseSuccess || subida.HttpResponseCode == 409) // si ya existia el archivo
                {
                    archivosExitosos++;
                    await OfflineArchivoBL.RemoverArchivoDeCola(archivo.GUIDArchivo);
                }
                else
                {
                    archivosConError++;
                }
            }

            // Forces the final snapshot to totalDeTareas of totalDeTareas, which PorcentajeAvance
            // shows as 100.
            ProgressReporter.Report(new ProgresoSincronizacion(totalDeTareas, totalDeTareas ,"Proceso Finalizado"));

            String mensaje;

            // For example, 40 cargas, 3 uploads and 1 failure give "40 Cargas obtenidas, 3
            // Archivos sincronizados, 1 Archivos fallaron al sincronizar, intente mas tarde".
            if (archivosConError > 0)
            {
                mensaje = Cargas.Count + " Cargas obtenidas, " + archivosExitosos + " Archivos sincronizados, " + archivosConError + " Archivos fallaron al sincronizar, intente mas tarde";
            }
            else
            {
                mensaje = Cargas.Count + " Cargas obtenidas, " + archivosExitosos + " Archivos sincronizados";
            }

            // The timestamp is recorded whenever the run gets this far, even if some uploads
            // failed, but not after an early return.
            SettingsSvc.UltimaActualizacion = DateTime.UtcNow;

            return new Tuple<bool, string>(true, mensaje);
        }
    }
}
