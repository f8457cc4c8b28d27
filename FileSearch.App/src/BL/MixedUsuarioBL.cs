/*
 * Reads user permissions and permission options from the offline service when
 * ConnectionManager.UsarBaseDeDatosLocal() says so, otherwise from the online one, deciding anew
 * on each call.
 */
using FileSearch.App.LocalModels;
using System.Collections.Generic;
using FileSearch.ModeloAPI;
using System.Threading.Tasks;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.BL.Interfaces.Offline;
using FileSearch.App.Helpers;

namespace FileSearch.App.BL
{
    public class MixedUsuarioBL : IUsuarioBL
    {
        UsuarioBL OnlineBL;

        IOfflineUsuarioBL OfflineBL;

        IConnectionManager ConnectionManager;

        public MixedUsuarioBL(UsuarioBL OnlineBL, IOfflineUsuarioBL OfflineBL, IConnectionManager ConnectionManager)
        {
            this.OnlineBL = OnlineBL;
            this.OfflineBL = OfflineBL;
            this.ConnectionManager = ConnectionManager;
        }

        public async Task<PermisoUsuario> ObtenerPermisos()
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                return await OfflineBL.ObtenerPermisos();
            }

            return await OnlineBL.ObtenerPermisos();
        }

        /// <summary>
        /// Returns the chosen service's task unawaited, unlike ObtenerPermisos. An exception the
        /// service throws synchronously therefore surfaces at this call instead of inside the
        /// returned task.
        /// </summary>
        public Task<IList<ContextoPermisos>> ObtenerOpcionesPermisos()
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                return OfflineBL.ObtenerOpcionesPermisos();
            }

            return OnlineBL.ObtenerOpcionesPermisos();
        }
    }
}
