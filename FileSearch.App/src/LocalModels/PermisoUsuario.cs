/*
 * One row per EmpresaId and LicenciaId pair holding the four flags Leer, Agregar, Editar and
 * Eliminar. Each row has its own generated id.
 */
using SQLite;

namespace FileSearch.App.LocalModels
{
    [Table("PermisoUsuario")]
    public class PermisoUsuario
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int? EmpresaId { get; set; }
        public int? LicenciaId { get; set; }
        public bool Leer { get; set; }
        public bool Agregar { get; set; }
        public bool Editar { get; set; }
        public bool Eliminar { get; set; }
    }
}
