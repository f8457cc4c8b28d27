/*
 * Countries keyed by an ISO code of at most three characters, supplied by the caller.
 */
using SQLite;

namespace FileSearch.App.LocalModels
{
    [Table("Pais")]
    class Pais
    {
        [PrimaryKey]
        [MaxLength(3)]
        public string CodigoISO { get; set; }

        public string Nombre { get; set; }
    }
}
