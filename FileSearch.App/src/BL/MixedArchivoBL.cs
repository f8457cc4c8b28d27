/*
 * Chooses, on every call, between an online and an offline file service according to
 * ConnectionManager.UsarBaseDeDatosLocal(). Editing, deleting and reading file data are refused
 * offline with an alert and a false or null result, and the upload preview comes back empty.
 * Saving and the country, state, city and category lookups go to whichever side is active. Lookup
 * lists get a "Seleccionar" placeholder at their head, and an online category fetch also rewrites
 * the offline category cache.
 */
using FileSearch.App.BL.Interfaces;
using FileSearch.App.BL.Interfaces.Offline;
using FileSearch.App.Helpers;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;
using Acr.UserDialogs;
using Valrotra.XamSupport.Rest;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FileSearch.App.BL
{
    class MixedArchivoBL : IArchivoBL
    {
        #region Servicio Mixto online-offline
        ArchivoBL OnlineBL;

        IOfflineArchivoBL OfflineBL;

        IConnectionManager ConnectionManager;

        IUserDialogs DialogSvc;

        Settings SettingsSvc;

        /// <summary>
        /// The dependencies are stored as given and not checked, so a null one only fails when a
        /// method first uses it.
        /// </summary>
        public MixedArchivoBL(Settings SettingsSvc, ArchivoBL OnlineBL, IOfflineArchivoBL OfflineBL,
            IConnectionManager ConnectionManager, IUserDialogs DialogSvc)
        {
            this.SettingsSvc = SettingsSvc;
            this.OnlineBL = OnlineBL;
            this.OfflineBL = OfflineBL;
            this.ConnectionManager = ConnectionManager;
            this.DialogSvc = DialogSvc;
        }
        #endregion Servicio Mixto online-offline

        public async Task<bool> EditarArchivo(ModeloEditarArchivo Archivo)
        {
            // The mode is asked again on each call rather than stored, so one instance can serve
            // both sides over its lifetime.
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                // AlertAsync is awaited before returning, so the caller only resumes, and sees
                // false, after the user dismisses the alert.
                await DialogSvc.AlertAsync("No disponible en modo offline");
                return false;
            }

            return await OnlineBL.EditarArchivo(Archivo);
        }

        public async Task<bool> EliminarArchivo(int ArchivoId)
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                await DialogSvc.AlertAsync("No disponible en modo offline");
                return false;
            }

            return await OnlineBL.EliminarArchivo(ArchivoId);
        }

        public Task<RestResponse> GuardarArchivo(ArchivoASubir Archivo, IProgress<DownloadBytesProgress> ProgressReporter)
        {
            // Identifiers are stamped before the branch so both services receive them. A new GUID
            // is made on every call, so saving the same object twice gives it two different GUIDs.
            Archivo.GUIDArchivo = Guid.NewGuid().ToString();
            Archivo.EmpresaId = SettingsSvc.EmpresaId;
            Archivo.LicenciaId = SettingsSvc.LicenciaId;

            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                return OfflineBL.GuardarArchivo(Archivo, ProgressReporter);
            }

            return OnlineBL.GuardarArchivo(Archivo, ProgressReporter);
        }

        public async Task<IList<string>> ObtenerCategorias()
        {
            IList<string> categorias;
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                categorias = await OfflineBL.ObtenerCategorias();
            }
            else
            {
                categorias = await OnlineBL.ObtenerCategorias();
                // Each online answer, a null one too, rewrites the offline category cache, so
                // offline mode shows the last list answered online. A failure while saving the
                // cache is not reported.
                await OfflineBL.ActualizarCategoriasOffline((categorias));
            }

            // The placeholder is added only after the cache update has been awaited. Insert
            // changes the returned list in place, and a null list is returned as null without a
            // placeholder. For ["A","B"] the result is ["Seleccionar","A","B"].
            categorias?.Insert(0, "Seleccionar");

            return categorias;
        }

        public async Task<IList<string>> ObtenerCiudades(string CodigoISO, string NombreEstado)
        {
            IList<string> Ciudades;
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                Ciudades = await OfflineBL.ObtenerCiudades(CodigoISO, NombreEstado);
            }
            else
            {
                Ciudades = await OnlineBL.ObtenerCiudades(CodigoISO, NombreEstado);
            }

            // Same placeholder rule as categories, but city lists are not written to any offline
            // store here, so offline mode relies on whatever the offline service already holds.
            Ciudades?.Insert(0, "Seleccionar");

            return Ciudades;
        }

        public async Task<DatosArchivo> ObtenerDatosArchivo(int ArchivoId)
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                await DialogSvc.AlertAsync("No disponible en modo offline");
                // Unlike the edit and delete refusals, this one returns null, so callers must
                // null-check the result.
                return null;
            }

            return await OnlineBL.ObtenerDatosArchivo(ArchivoId);
        }

        public async Task<IList<string>> ObtenerEstados(string CodigoISO)
        {
            IList<string> Estados;
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                Estados = await OfflineBL.ObtenerEstados(CodigoISO);
            }
            else
            {
                Estados = await OnlineBL.ObtenerEstados(CodigoISO);
            }

            Estados?.Insert(0, "Seleccionar");

            return Estados;
        }

        public async Task<IList<ModeloPais>> ObtenerPaises()
        {
            IList<ModeloPais> Paises;
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                Paises = await OfflineBL.ObtenerPaises();
            }
            else
            {
                Paises = await OnlineBL.ObtenerPaises();
            }

            // Only Nombre is set on the placeholder country, and its other properties keep their
            // defaults, so code reading another field from the first entry gets that default.
            Paises?.Insert(0, new ModeloPais() { Nombre = "Seleccionar" });

            return Paises;
        }

        public async Task<ResultadoPreviewArchivo> ObtenerPreviewDeCarga(int CargaId, ParametrosBusquedaArchivo ParametrosBusqueda)
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                // Offline, the preview is an empty ResultadoPreviewArchivo with no alert, so
                // callers get an object instead of null and the user is not told why it holds
                // nothing.
                return new ResultadoPreviewArchivo();
            }

            return await OnlineBL.ObtenerPreviewDeCarga(CargaId, ParametrosBusqueda);
        }
    }
}
