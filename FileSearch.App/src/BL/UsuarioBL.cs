/*
 * Fetches the signed-in user's permissions, and the external companies or licenses they may act
 * for, from the API. Permissions are cached in memory for up to 15 minutes, keyed to the EmpresaId
 * and LicenciaId in Settings. The cache is dropped whenever the auth service reports a token
 * change, so the next ObtenerPermisos call goes back to the server.
 */
using FileSearch.App.BL.Interfaces;
using FileSearch.App.BL.Model;
using FileSearch.App.Helpers;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport.Interfaces;
using Valrotra.XamSupport.Rest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace FileSearch.App.BL
{
    public class UsuarioBL : IUsuarioBL
    {
        /// <summary>
        /// Holds the last successful permission result, tagged with the context it was fetched for.
        /// It is null until the first success and after a token change.
        /// </summary>
        PermisoUsuario CachePermisos;
        DateTime? LastUpdate;

        Settings settingsSvc;
        HttpClient client;
        string baseUrl;
        string apiVersion;
        IAuthService authService;

        string methodUrl = "/api/Usuario";

        public async Task<PermisoUsuario> ObtenerPermisos()
        {
            // The cache is reused only if it was built for the EmpresaId and LicenciaId now in
            // Settings and the last request began at most 15 minutes ago by local time. Switching
            // context or waiting longer forces a new request.
            if
            (
                CachePermisos != null &&
                CachePermisos.EmpresaId == settingsSvc.EmpresaId &&
                CachePermisos.LicenciaId == settingsSvc.LicenciaId &&
                LastUpdate.HasValue &&
                DateTime.Now.Subtract(LastUpdate.Value).TotalMinutes <= 15
            ) return CachePermisos;

            // The timestamp is set before the request, so the 15-minute window counts from when
            // the request was made.
            LastUpdate = DateTime.Now;
            String url = methodUrl + "/Permisos";
            ClienteContextoModel contexto = settingsSvc.ContextoCliente;

            // Without a client context the URL carries no query. A license context with id 7
            // requests Permisos?LicenciaId=7.
            if(contexto != null)
            {
                url += "?" + contexto.GetUrlString();
            }

            PermisosUsuario res = await RestHelpers.Get<PermisosUsuario>(this.client, this.baseUrl, url, this.apiVersion, this.authService);

            // A failed call (a refused token, no network) gives no permissions; callers read null
            // as no read permission.
            if (res == null)
                return null;

            PermisoUsuario result = new PermisoUsuario
            {
                EmpresaId = settingsSvc.EmpresaId,
                LicenciaId = settingsSvc.LicenciaId,
                Agregar = res.Agregar,
                Editar = res.Editar,
                Eliminar = res.Eliminar,
                Leer = res.Leer
            };

            this.CachePermisos = result;
            return result;
        }

        public UsuarioBL(HttpClient client, Settings settingsSvc, IAppConfig appConfig, IAuthService authService)
        {
            this.settingsSvc = settingsSvc;
            this.client = client;
            this.authService = authService;
            baseUrl = appConfig.ApiBaseUrl;
            apiVersion = appConfig.ApiVersion.ToString();
            authService.OnAuthTokenChanged += AuthService_OnAuthTokenChanged;
        }

        /// <summary>
        /// Clearing CachePermisos alone is enough to force a refetch, because the cache check
        /// requires it to be non-null.
        /// </summary>
        private void AuthService_OnAuthTokenChanged(object sender, EventArgs e)
        {
            CachePermisos = null;
        }

        /// <summary>
        /// This result is not cached, so each call goes to the API. It returns null when the
        /// request fails; otherwise it maps each EmpresaExterna to a ContextoPermisos with its
        /// company id, license id and name.
        /// </summary>
        public async Task<IList<ContextoPermisos>> ObtenerOpcionesPermisos()
        {
            String url = methodUrl + "/EmpresasExternas";
            IList<EmpresaExterna> empresas = await RestHelpers.Get<IList<EmpresaExterna>>(this.client, this.baseUrl, url, this.apiVersion, this.authService);

            if (empresas == null)
                return null;

            return empresas.Select(
                emp => new ContextoPermisos
                {
                    EmpresaId = emp.EmpresaExternaId,
                    LicenciaId = emp.LicenciaId,
                    Nombre = emp.Nombre
                }
            ).ToList();
        }
    }
}
