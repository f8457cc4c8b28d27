/*
 * Online file operations: a preview of a cargo's files under search parameters, and country, state
 * and city lists chained by ISO code and state name. It also covers categories, and saving,
 * editing, deleting and reading one file. Saving reports byte progress and returns the whole REST
 * response rather than a flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport.Rest;

namespace FileSearch.App.BL.Interfaces
{
    public interface IArchivoBL
    {
        Task<ResultadoPreviewArchivo> ObtenerPreviewDeCarga(int CargaId, ParametrosBusquedaArchivo ParametrosBusqueda);
        Task<IList<ModeloPais>> ObtenerPaises();
        Task<IList<string>> ObtenerEstados(string CodigoISO);
        Task<IList<string>> ObtenerCiudades(string CodigoISO, string NombreEstado);
        Task<IList<string>> ObtenerCategorias();
        Task<RestResponse> GuardarArchivo(ArchivoASubir Archivo, IProgress<DownloadBytesProgress> ProgressReporter);
        Task<bool> EditarArchivo(ModeloEditarArchivo Archivo);
        Task<bool> EliminarArchivo(int ArchivoId);
        Task<DatosArchivo> ObtenerDatosArchivo(int ArchivoId);
    }
}
