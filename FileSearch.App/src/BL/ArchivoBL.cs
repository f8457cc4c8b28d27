using System;
using System.Net.Http;
using System.Threading.Tasks;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.Helpers;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport.Extensions;
using Valrotra.XamSupport.Interfaces;
using Valrotra.XamSupport.Rest;
using System.Collections.Generic;
using System.Linq;

namespace FileSearch.App.BL
{
    /// <summary>
    /// File operations against the archive API; list, edit, delete and read calls append the stored
    /// client context as query parameters.
    /// </summary>
    public class ArchivoBL : IArchivoBL
    {
        private HttpClient client;
        private Settings settingsSvc;
        private string baseUrl;
        private string apiVersion;
        private IAuthService authService;
        private IFileFunctions fileFunctions;

        public ArchivoBL(HttpClient client, Settings settingsSvc, IAppConfig appConfig, IAuthService authService, IFileFunctions fileFunctions)
        {
            this.settingsSvc = settingsSvc;
            this.client = client;
            this.authService = authService;
            this.fileFunctions = fileFunctions;
            baseUrl = appConfig.ApiBaseUrl;
            apiVersion = appConfig.ApiVersion.ToString();
        }

        private string methodUrl = "/api/Archivos/";

        public async Task<ResultadoPreviewArchivo> ObtenerPreviewDeCarga(int CargaId, ParametrosBusquedaArchivo ParametrosBusqueda)
        {
            // methodUrl already ends with "/", so this appends directly; the "?" starts the query
            // and later parts join with "&".
            string fullUrl =
                $"{methodUrl}ObtenerPreview?CargaId={CargaId}";

            // Si tiene un contexto de cliente se agrega al url
            // Consulta si hay algún tipo de cliente en el contexto
            //  para mandarlo como parámetro a la url
            if (settingsSvc.ContextoCliente != null)
                fullUrl += $"&{settingsSvc.ContextoCliente.GetUrlString()}";

            // Agrega los parámetros a la URL
            if (ParametrosBusqueda != null)
                fullUrl += "&" + ParametrosBusqueda.GetUrlString();

            return await RestHelpers.Get<ResultadoPreviewArchivo>(client, baseUrl, fullUrl, apiVersion, authService);
        }

        public async Task<IList<ModeloPais>> ObtenerPaises()
        {
            // methodUrl ends with "/", so this produces a double slash in the path.
            var fullUrl = $"{methodUrl}/Paises";

            return await RestHelpers.Get<IList<ModeloPais>>(client, baseUrl, fullUrl, apiVersion, authService);
        }

        public async Task<IList<string>> ObtenerEstados(string CodigoISO)
        {
            var fullUrl = $"{methodUrl}/Estados?CodigoISO={CodigoISO}";

            return await RestHelpers.Get<IList<string>>(client, baseUrl, fullUrl, apiVersion, authService);
        }

        public async Task<IList<string>> ObtenerCiudades(string CodigoISO, string NombreEstado)
        {
            // State names may contain spaces or accents, so they are escaped before going into the
            // query string; a null name would throw here.
            NombreEstado = Uri.EscapeDataString(NombreEstado);
            var fullUrl = $"{methodUrl}/Ciudades?CodigoISO={CodigoISO}&NombreEstado={NombreEstado}";
            return await RestHelpers.Get<IList<string>>(client, baseUrl, fullUrl, apiVersion, authService);
        }

        public async Task<IList<string>> ObtenerCategorias()
        {
            var fullUrl = $"{methodUrl}/Categorias";
            var categorias = await RestHelpers.Get<IList<string>>(client, baseUrl, fullUrl, apiVersion, authService);
            // Empty and missing lists are both reported as null, so callers check for null only.
            if (categorias == null || !categorias.Any())
                return null;

            // Normalmente los nombres de categorías vienen en mayúsculas, así que para elegancia 
            //  se capitaliza el nombre de las categorías
            categorias = categorias?.Select(cat => cat.Trim().ToTitleCase()).ToList();
            // Ordering runs after title-casing so the sort matches the displayed names.
            return categorias.OrderBy(cat => cat).ToList(); // Ordena las categorías en orden alfabético
        }

        /// <summary>
        /// Uploads a local file, then deletes the local copy only after the server accepts it; on
        /// any failure the file stays on the device for a retry.
        /// </summary>
        public async Task<RestResponse> GuardarArchivo(ArchivoASubir Archivo, IProgress<DownloadBytesProgress> ProgressReporter)
        {
            // Primero revisa pseudo precondición que el modelo tenga CargaId
            if (Archivo.CargaId == 0)
                return new RestResponse() { ResponseSuccess = false, ResponseMessage = "El archivo no está asociado a una carga" };

            // Revisa que pueda leer el archivo
            var datosArchivo = await fileFunctions.ReadFile(Archivo.PathArchivo);
            // Returns a failed response instead of throwing when the file can't be read.
            if (datosArchivo == null)
                return new RestResponse() { ResponseSuccess = false, ResponseMessage = "No se pudo leer el archivo en el dispositivo" };

            // Convierte el archivo a un modelo de la API
            var archivoModel = new ModeloArchivoNuevo()
            {
                Categoria = Archivo.Categoria,
                OfflineGuid = Archivo.GUIDArchivo,
                Ciudad = Archivo.Ciudad,
                Comentarios = Archivo.Comentarios,
                CargaId = Archivo.CargaId,
                DatosArchivo = datosArchivo,
                Estado = Archivo.Estado,
                Latitud = Archivo.Latitud,
                Longitud = Archivo.Longitud,
                NombreArchivo = Archivo.NombreArchivo,
                Ubicacion = Archivo.Ubicacion,
                Pais = new ModeloPais()
                {
                    CodigoISO = Archivo.CodigoISOPais,
                    Nombre = Archivo.NombrePais
                }
            };

            var url =
                $"{methodUrl}Subir";

            // Si se proporciona el ID de empresa o el ID de licencia
            //  se pasan como parámetros
            if(Archivo.EmpresaId.HasValue)
                url += $"?EmpresaExternaId={Archivo.EmpresaId}";
            // Uses the ids carried on the file rather than the settings context; if both are set,
            // the licence joins the query with "&".
            if(Archivo.LicenciaId.HasValue)
                url += (Archivo.EmpresaId.HasValue ? "&" : "?") + $"LicenciaId={Archivo.LicenciaId}";

            var result = await RestHelpers.Post<string>(client, baseUrl, url,
                authService, ProgressReporter, archivoModel, "", apiVersion);
            if (result.ResponseSuccess)
            {
                // Deletion comes after a successful upload so a failed upload never loses the only
                // copy.
                await fileFunctions.DeleteFile(Archivo.PathArchivo);
                return new RestResponse() { ResponseSuccess = true, HttpResponseCode = result.HttpResponseCode };
            }
            else return new RestResponse() { ResponseSuccess = false, ResponseMessage = result.ErrorMessage ?? result.ResponseContents, HttpResponseCode = result.HttpResponseCode };
        }

		public async Task<bool> EditarArchivo(ModeloEditarArchivo Archivo)
		{
			var fullUrl = $"{methodUrl}Editar";

			// Si tiene un contexto de cliente se agrega al url
			// Consulta si hay algún tipo de cliente en el contexto
			//  para mandarlo como parámetro a la url
			if (settingsSvc.ContextoCliente != null)
				fullUrl += $"?{settingsSvc.ContextoCliente.GetUrlString()}";

			// Here the context begins the query with "?" because this URL has no other parameters.
			return await RestHelpers.Post(client, baseUrl, fullUrl, authService, Archivo, apiVersion);
		}

        public async Task<bool> EliminarArchivo(int ArchivoId)
        {
            // The ArchivoId already opened the query, so the context is joined with "&".
            var fullUrl = $"{methodUrl}Eliminar/?ArchivoId={ArchivoId}";

            // Si tiene un contexto de cliente se agrega al url
            // Consulta si hay algún tipo de cliente en el contexto
            //  para mandarlo como parámetro a la url
            if (settingsSvc.ContextoCliente != null)
                fullUrl += $"&{settingsSvc.ContextoCliente.GetUrlString()}";

            return await RestHelpers.Post(client, baseUrl, fullUrl, authService, null, apiVersion);
        }

		public async Task<DatosArchivo> ObtenerDatosArchivo(int ArchivoId)
		{
			var fullUrl = $"{methodUrl}{ArchivoId}";

			// Si tiene un contexto de cliente se agrega al url
			// Consulta si hay algún tipo de cliente en el contexto
			//  para mandarlo como parámetro a la url
			if (settingsSvc.ContextoCliente != null)
				fullUrl += $"?{settingsSvc.ContextoCliente.GetUrlString()}";

			return await RestHelpers.Get<DatosArchivo>(client, baseUrl, fullUrl, apiVersion, authService);
		}
	}
}
