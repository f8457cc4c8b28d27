using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.Helpers;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport.Interfaces;
using Valrotra.XamSupport.Rest;

namespace FileSearch.App.BL
{
    /// <summary>
    /// Shipment search and lookup calls; most append the stored client context.
    /// </summary>
    public class CargaBL : ICargaBL
    {
        private HttpClient client;
        private string baseUrl;
        private string apiVersion;
        private Settings settingsSvc;
        private IAuthService authService;

        public CargaBL(HttpClient client, Settings settingsSvc, IAppConfig appConfig, IAuthService authService)
        {
            this.settingsSvc = settingsSvc;
            this.client = client;
            this.authService = authService;
            baseUrl = appConfig.ApiBaseUrl;
            apiVersion = appConfig.ApiVersion.ToString();
        }

        private string methodUrl = "/api/Cargas";

        public async Task<ResultadoBusquedaCarga> Buscar(string FiltroTexto = null, ParametrosBusquedaCarga FiltroAvanzado = null, int Pagina = 0)
        {
            // A null filter becomes an empty string so the parameter is always present.
            FiltroTexto = Uri.EscapeDataString(FiltroTexto ?? "");
            var fullUrl =
               $"{methodUrl}/" +
               $"Buscar?FiltroTexto={FiltroTexto}&Pagina={Pagina}";
            // A null advanced filter adds no parameters, as in the file preview call.
            if (FiltroAvanzado != null)
                fullUrl += "&" + FiltroAvanzado.GetUrlString();
           
            return await RestHelpers.Get<ResultadoBusquedaCarga>(client, baseUrl, fullUrl, apiVersion, authService);
        }

        public async Task<IList<string>> ObtenerBarcos()
        {
            var fullUrl = $"{methodUrl}/Barcos";

            // Si tiene un contexto de cliente se agrega al url
            // Consulta si hay algún tipo de cliente en el contexto
            //  para mandarlo como parámetro a la url
            if (settingsSvc.ContextoCliente != null)
                fullUrl += $"?{settingsSvc.ContextoCliente.GetUrlString()}";

            var Barcos = await RestHelpers.Get<IList<string>>(client, baseUrl, fullUrl, apiVersion, authService);
            // Empty and missing lists both come back as null.
            if (Barcos == null || !Barcos.Any())
                return null;
            return Barcos;
        }

        public async Task<DatosCarga> ObtenerDatosCarga(int CargaId)
        {
            var fullUrl = $"{methodUrl}/{CargaId}";

            // Si tiene un contexto de cliente se agrega al url
            // Consulta si hay algún tipo de cliente en el contexto
            //  para mandarlo como parámetro a la url
            if (settingsSvc.ContextoCliente != null)
                fullUrl += $"?{settingsSvc.ContextoCliente.GetUrlString()}";

            return await RestHelpers.Get<DatosCarga>(client, baseUrl, fullUrl, apiVersion, authService);
        }

        public async Task<IList<ResultadoBusquedaOCR>> BuscarTextoOcr(string TextoOcr)
        {
            TextoOcr = Uri.EscapeDataString(TextoOcr ?? "");
            var fullUrl = $"{methodUrl}/BuscarOCR?TextoOCR={TextoOcr}";

            // Si tiene un contexto de cliente se agrega al url
            // Consulta si hay algún tipo de cliente en el contexto
            //  para mandarlo como parámetro a la url
            if (settingsSvc.ContextoCliente != null)
                fullUrl += $"&{settingsSvc.ContextoCliente.GetUrlString()}";

            return await RestHelpers.Get<IList<ResultadoBusquedaOCR>>(client, baseUrl, fullUrl, apiVersion, authService);
        }

        public async Task<IList<Empresa>> ObtenerEmpresas()
        {
            var fullUrl = $"{methodUrl}/Empresas";

            // Si tiene un contexto de cliente se agrega al url
            // Consulta si hay algún tipo de cliente en el contexto
            //  para mandarlo como parámetro a la url
            if (settingsSvc.ContextoCliente != null)
                fullUrl += $"?{settingsSvc.ContextoCliente.GetUrlString()}";

            var empresas = await RestHelpers.Get<IList<Empresa>>(client, baseUrl, fullUrl, apiVersion, authService);
            // Unlike the other lookups, a missing result becomes an empty list, so callers never
            // get null.
            if (empresas == null)
                return new List<Empresa>();

            // Sorting by name gives a stable alphabetical order for display.
            return empresas.OrderBy(emp => emp.Nombre).ToList();
        }
    }
}
