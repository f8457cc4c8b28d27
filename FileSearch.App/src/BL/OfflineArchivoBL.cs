/*
 * Keeps the offline side of file handling in SQLite through one async connection: an upload queue
 * of ArchivoASubir rows keyed by GUID, and category, country, state and city tables. Queue methods
 * insert, list and remove queued files, or attach a cargo to one. The list readers sort by name in
 * SQL and map rows to plain strings or ModeloPais. Each Actualizar method maps incoming models to
 * rows and passes them to SQLiteHelpers.DeleteAndFillTable, so a sync replaces a whole table
 * rather than merging into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FileSearch.App.BL.Interfaces.Offline;
using FileSearch.App.Helpers;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;
using SQLite;
using Valrotra.XamSupport.Extensions;
using Valrotra.XamSupport.Rest;

namespace FileSearch.App.BL
{
    /// <summary>
    /// Lists and the upload queue kept in the local database for offline use.
    /// </summary>
    class OfflineArchivoBL : IOfflineArchivoBL
    {
        /// <summary>
        /// Connection supplied by the caller; every query in this class goes through it.
        /// </summary>
        private SQLiteAsyncConnection SQLClient;

        public OfflineArchivoBL(SQLiteAsyncConnection SQLClient)
        {
            this.SQLClient = SQLClient;
        }

        #region Cola de archivos

        /// <summary>
        /// Queues the file for the next sync; the file itself stays where it is until it is
        /// uploaded.
        /// </summary>
        public async Task<RestResponse> GuardarArchivo(ArchivoASubir Archivo, IProgress<DownloadBytesProgress> ProgressReporter)
        {
            // InsertOrReplace works on the primary key, so queueing a file with the same key again
            // overwrites its row instead of adding a second one.
            await SQLClient.InsertOrReplaceAsync(Archivo);
            return new RestResponse() { ResponseSuccess = true, ResponseMessage = "El archivo se guardó en la cola de sincronización" };
        }

        public async Task<IList<ArchivoASubir>> ObtenerArchivosPendientes()
        {
            // Returns every queued row; the query sets no order.
            return await SQLClient.Table<ArchivoASubir>().ToListAsync();
        }

        public async Task<bool> RemoverArchivoDeCola(string GUIDArchivo)
        {
            // DeleteAsync by primary key returns the number of rows removed, so false means no
            // queued file had this GUID.
            return await SQLClient.DeleteAsync<ArchivoASubir>(GUIDArchivo) > 0;
        }

        public async Task<bool> AsignarCargaAArchivoDeCola(string GUIDArchivo, int CargaId, string IdentificadorCarga)
        {
            // An unknown GUID makes Find return null, and the method answers false without
            // writing.
            var archivo = await SQLClient.FindAsync<ArchivoASubir>(GUIDArchivo);
            if (archivo == null)
                return false;

            archivo.CargaId = CargaId;
            archivo.IdentificadorCarga = IdentificadorCarga;
            // Update rewrites the row by its key; true when one row changed.
            return await SQLClient.UpdateAsync(archivo) > 0;
        }

        #endregion

        #region Listas

        public async Task<IList<string>> ObtenerCategorias()
        {
            var categorias = await SQLClient.Table<Categoria>().OrderBy(cat => cat.Nombre).ToListAsync();
            return categorias.Select(cat => cat.Nombre).ToList();
        }

        public async Task<IList<ModeloPais>> ObtenerPaises()
        {
            var paises = await SQLClient.Table<Pais>().OrderBy(pai => pai.Nombre).ToListAsync();
            // Rows are mapped to the API model so callers get the same type online and offline.
            return paises.Select(pai => new ModeloPais { CodigoISO = pai.CodigoISO, Nombre = pai.Nombre }).ToList();
        }

        public async Task<IList<string>> ObtenerEstados(string CodigoISO)
        {
            // Filters by country code; an unknown code yields an empty list.
            var estados = await SQLClient.Table<Estado>().Where(est => est.CodigoISOPais == CodigoISO)
                .OrderBy(est => est.Nombre).ToListAsync();
            return estados.Select(est => est.Nombre).ToList();
        }

        public async Task<IList<string>> ObtenerCiudades(string CodigoISO, string NombreEstado)
        {
            // The country code is matched as well as the state name, so a state name shared by two
            // countries returns only the chosen country's cities.
            var ciudades = await SQLClient.Table<Ciudad>().Where(ciu => ciu.CodigoISOPais == CodigoISO && ciu.NombreEstado == NombreEstado)
                .OrderBy(ciu => ciu.Nombre).ToListAsync();
            return ciudades.Select(ciu => ciu.Nombre).ToList();
        }

        /// <summary>
        /// Stored title-cased, as ArchivoBL gives them online; ObtenerCategorias sorts them.
        /// </summary>
        public Task<bool> ActualizarCategoriasOffline(IList<string> Categorias)
        {
            // A null list becomes an empty one, which clears the table; each name is trimmed
            // before it is title-cased.
            var registros = (Categorias ?? new List<string>()).Select(cat => new Categoria { Nombre = cat.Trim().ToTitleCase() }).ToList();
            return SQLiteHelpers.DeleteAndFillTable(SQLClient, registros);
        }

        public Task<bool> ActualizarPaisesOffline(IList<ModeloPais> Paises)
        {
            // A null list throws here, before the table is touched; an empty list clears the
            // table.
            var registros = Paises.Select(pai => new Pais { CodigoISO = pai.CodigoISO, Nombre = pai.Nombre }).ToList();
            return SQLiteHelpers.DeleteAndFillTable(SQLClient, registros);
        }

        public Task<bool> ActualizarEstadosOffline(IList<ModeloEstado> Estados)
        {
            // Each state keeps its country code, the column ObtenerEstados filters on.
            var registros = Estados.Select(est => new Estado { CodigoISOPais = est.CodigoISOPais, Nombre = est.Nombre }).ToList();
            return SQLiteHelpers.DeleteAndFillTable(SQLClient, registros);
        }

        public Task<bool> ActualizarCiudadesOffline(IList<ModeloCiudad> Ciudades)
        {
            // Cities keep both the country code and the state name, the pair ObtenerCiudades
            // matches.
            var registros = Ciudades.Select(ciu => new Ciudad
            {
                CodigoISOPais = ciu.CodigoISOPais,
                NombreEstado = ciu.NombreEstado,
                Nombre = ciu.Nombre
            }).ToList();
            return SQLiteHelpers.DeleteAndFillTable(SQLClient, registros);
        }

        #endregion
    }
}
