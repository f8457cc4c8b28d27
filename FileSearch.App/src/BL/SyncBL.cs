/*
 * Wraps the API's two sync endpoints: a paged list of cargas and a bundle of dropdown reference
 * data. Both calls go through RestHelpers.Get with the shared HttpClient, the configured base
 * address and version, and the auth service.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using FileSearch.App.BL.Interfaces;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport.Interfaces;
using Valrotra.XamSupport.Rest;

namespace FileSearch.App.BL
{
    public class SyncBL : ISyncBL
    {
        string methodUrl = "/api/Sync/";

        HttpClient client;
        string baseUrl;
        string apiVersion;
        IAuthService authService;

        public SyncBL(HttpClient client, IAppConfig appConfig, IAuthService authService)
        {
            this.client = client;
            this.authService = authService;
            baseUrl = appConfig.ApiBaseUrl;
            // The version is sent as the enum member's name, so VersionAPI.last becomes "last".
            apiVersion = appConfig.ApiVersion.ToString();
        }

        /// <summary>
        /// ProcesoSincronizacion requests page 0 first, so Pagina counts from zero. Callers treat a
        /// null result as a failed request.
        /// </summary>
        public async Task<CargasSyncModel> ObtenerCargas(int Pagina)
        {
            String url = this.methodUrl + "Cargas?Pagina=" + Pagina;
            return  await RestHelpers.Get<CargasSyncModel>(this.client, this.baseUrl, url, this.apiVersion, this.authService);
            
        }

        public async Task<DropdownSyncModel> ObtenerDropdowns()
        {
            String url = this.methodUrl + "Dropdown";
            return await RestHelpers.Get<DropdownSyncModel>(this.client, this.baseUrl, url, this.apiVersion, this.authService);
            
        }
    }

}
