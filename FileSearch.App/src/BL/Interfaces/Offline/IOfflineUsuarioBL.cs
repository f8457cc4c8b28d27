/*
 * Local copy of permissions: the read methods match the online user queries, and the Actualizar
 * methods replace the stored contexts and permissions with sync data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;

namespace FileSearch.App.BL.Interfaces.Offline
{
    public interface IOfflineUsuarioBL
    {
        Task<PermisoUsuario> ObtenerPermisos();
        Task<IList<ContextoPermisos>> ObtenerOpcionesPermisos();
        Task<bool> ActualizarOpcionesPermisosOffline(IList<EmpresaExterna> Empresas);
        Task<bool> ActualizarPermisosOffline(IList<PermisosUsuario> Permisos);
    }
}
