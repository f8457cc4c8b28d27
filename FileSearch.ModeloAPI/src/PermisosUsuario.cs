/*
 * Plain data holder of four boolean flags, false unless set, and two nullable ints, null unless
 * set.
 */
namespace FileSearch.ModeloAPI
{
    public class PermisosUsuario
    {
        public bool Leer { get; set; }
        public bool Agregar { get; set; }
        public bool Editar { get; set; }
        public bool Eliminar { get; set; }
        public int? EmpresaExternaId { get; set; }
        public int? LicenciaId { get; set; }
    }
}
