/*
 * Local state list with a generated id, indexed by a country code of at most three characters.
 */
using System;
using SQLite;

namespace FileSearch.App.LocalModels
{
    [Table("Estado")]
    class Estado
    {
        [PrimaryKey]
        [AutoIncrement]
        public int EstadoId { get; set; }

        [Indexed]
        [MaxLength(3)]
        public String CodigoISOPais { get; set; }

        public String Nombre { get; set; }
    }
}
