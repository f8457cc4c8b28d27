/*
 * Local-database counterpart of the file operations: a queue of files waiting to upload, looked up
 * by GUID and tied to a cargo later, plus the category and location lists read offline. The
 * Actualizar methods replace those lists with synced data. GuardarArchivo has the same signature
 * as the online one, so callers can use either.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport.Rest;

namespace FileSearch.App.BL.Interfaces.Offline
{
    public interface IOfflineArchivoBL
    {
        Task<RestResponse> GuardarArchivo(ArchivoASubir Archivo, IProgress<DownloadBytesProgress> ProgressReporter);
        Task<IList<ArchivoASubir>> ObtenerArchivosPendientes();
        Task<bool> RemoverArchivoDeCola(string GUIDArchivo);
        Task<bool> AsignarCargaAArchivoDeCola(string GUIDArchivo, int CargaId, string IdentificadorCarga);

        Task<IList<string>> ObtenerCategorias();
        Task<IList<ModeloPais>> ObtenerPaises();
        Task<IList<string>> ObtenerEstados(string CodigoISO);
        Task<IList<string>> ObtenerCiudades(string CodigoISO, string NombreEstado);

        Task<bool> ActualizarCategoriasOffline(IList<string> Categorias);
        Task<bool> ActualizarPaisesOffline(IList<ModeloPais> Paises);
        Task<bool> ActualizarEstadosOffline(IList<ModeloEstado> Estados);
        Task<bool> ActualizarCiudadesOffline(IList<ModeloCiudad> Ciudades);
    }
}
