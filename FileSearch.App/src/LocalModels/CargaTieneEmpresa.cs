/*
 * Link rows with their own generated id, so one Carga can be tied to many EmpresaId and LicenciaId
 * pairs.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace FileSearch.App.LocalModels
{
    [Table("CargaTieneEmpresa")]
    class CargaTieneEmpresa
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Lets the OneToMany on Carga.Empresas find these rows.
        /// </summary>
        [ForeignKey(typeof(Carga))]
        public int CargaId { get; set; }

        [Indexed(Unique = false)]
        public int? EmpresaId { get; set; }

        [Indexed(Unique = false)]
        public int? LicenciaId { get; set; }
    }
}
