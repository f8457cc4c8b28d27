/*
 * EmpresaId is supplied by the caller, not generated. LicenciaId has a non-unique index, so many
 * rows may share it.
 */
using SQLite;

namespace FileSearch.App.LocalModels
{
    [Table("Empresa")]
    class Empresa
    {
        [PrimaryKey]
        [Indexed(Unique = false)]
        public int EmpresaId { get; set; }

        [Indexed(Unique = false)]
        public int? LicenciaId { get; set; }

        public string Nombre { get; set; }
    }
}
