/*
 * Reads the user's permissions and the permission contexts that can be chosen between.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FileSearch.App.LocalModels;

namespace FileSearch.App.BL.Interfaces
{
    public interface IUsuarioBL
    {
        Task<PermisoUsuario> ObtenerPermisos();
        Task<IList<ContextoPermisos>> ObtenerOpcionesPermisos();
    }
}
