/*
 * Records which client context the user is acting in, either a license or an external company, and
 * renders it as a query-string pair.
 */
using FileSearch.App.BL.Interfaces;

namespace FileSearch.App.BL.Model
{
    public class ClienteContextoModel
    {
        public int? licencia_id { get; private set; }
        public int? empresa_id { get; private set; }
        public TipoPermiso permiso { get; private set; }

        /// <summary>
        /// Exactly one of the two ids is set. LICENCIA fills licencia_id, and any other TipoPermiso
        /// value fills empresa_id.
        /// </summary>
        public ClienteContextoModel(TipoPermiso tipoPermiso, int permisoId)
        {
            licencia_id = null;
            empresa_id = null;
            permiso = tipoPermiso;

            if(tipoPermiso == TipoPermiso.LICENCIA)
                licencia_id = permisoId;
            else
                empresa_id = permisoId;
        }

        /// <summary>
        /// Returns the pair without a leading separator. For example, a license context with id 7
        /// yields LicenciaId=7, and the caller adds the question mark.
        /// </summary>
        public string GetUrlString()
        {
            if (permiso == TipoPermiso.LICENCIA) return "LicenciaId=" + licencia_id;
            else return "EmpresaExternaId=" + this.empresa_id;
        }

    }
}
