/*
 * Answers permission questions from SQLite, using the client context stored in Settings.
 * ObtenerPermisos picks the stored permission row for that context's company or licence. The
 * Actualizar methods replace the context and permission tables with synced API models through
 * DeleteAndFillTable.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.BL.Interfaces.Offline;
using FileSearch.App.Helpers;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;
using SQLite;

namespace FileSearch.App.BL
{
    /// <summary>
    /// The user's permissions and company options as stored by the last sync.
    /// </summary>
    class OfflineUsuarioBL : IOfflineUsuarioBL
    {
        private SQLiteAsyncConnection SQLClient;
        /// <summary>
        /// Source of ContextoCliente, the company or licence context used to choose which
        /// permission row applies.
        /// </summary>
        private Settings SettingsSvc;

        public OfflineUsuarioBL(SQLiteAsyncConnection SQLClient, Settings SettingsSvc)
        {
            this.SQLClient = SQLClient;
            this.SettingsSvc = SettingsSvc;
        }

        /// <summary>
        /// The permissions of the company or licence in use; null when the sync stored none for
        /// it.
        /// </summary>
        public async Task<PermisoUsuario> ObtenerPermisos()
        {
            // Without a chosen context no row can be matched, so null is returned before any query
            // runs.
            var contexto = SettingsSvc.ContextoCliente;
            if (contexto == null)
                return null;

            var permisosQuery = SQLClient.Table<PermisoUsuario>();

            // EMPRESA matches on company id, and any other value matches on licence id. Example: a
            // context with permiso EMPRESA and empresa_id 7 returns the first row whose EmpresaId
            // is 7.
            if (contexto.permiso == TipoPermiso.EMPRESA)
                permisosQuery = permisosQuery.Where(per => per.EmpresaId == contexto.empresa_id);
            else
                permisosQuery = permisosQuery.Where(per => per.LicenciaId == contexto.licencia_id);

            // Null when no row matches; the query has no ordering, so it does not say which of
            // several matching rows is returned.
            return await permisosQuery.FirstOrDefaultAsync();
        }

        public async Task<IList<ContextoPermisos>> ObtenerOpcionesPermisos()
        {
            // Sorted by name for display.
            return await SQLClient.Table<ContextoPermisos>().OrderBy(ctx => ctx.Nombre).ToListAsync();
        }

        public Task<bool> ActualizarOpcionesPermisosOffline(IList<EmpresaExterna> Empresas)
        {
            // EmpresaExternaId is stored as EmpresaId, the column ObtenerPermisos filters on.
            var registros = Empresas.Select(emp => new ContextoPermisos
            {
                EmpresaId = emp.EmpresaExternaId,
                LicenciaId = emp.LicenciaId,
                Nombre = emp.Nombre
            }).ToList();
            return SQLiteHelpers.DeleteAndFillTable(SQLClient, registros);
        }

        public Task<bool> ActualizarPermisosOffline(IList<PermisosUsuario> Permisos)
        {
            // Uses the same id mapping as the contexts, so a context's ids lead to its permission
            // row.
            var registros = Permisos.Select(per => new PermisoUsuario
            {
                EmpresaId = per.EmpresaExternaId,
                LicenciaId = per.LicenciaId,
                Leer = per.Leer,
                Agregar = per.Agregar,
                Editar = per.Editar,
                Eliminar = per.Eliminar
            }).ToList();
            return SQLiteHelpers.DeleteAndFillTable(SQLClient, registros);
        }
    }
}
