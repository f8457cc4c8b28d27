/*
 * Local city list keyed by a generated id. The country code (at most three characters) and the
 * state name are indexed so cities can be looked up by them.
 */
using System;
using SQLite;

namespace FileSearch.App.LocalModels
{
    [Table("Ciudad")]
    class Ciudad
    {
        [PrimaryKey]
        [AutoIncrement]
        public int CiudadId { get; set; }

        [Indexed]
        [MaxLength(3)]
        public String CodigoISOPais { get; set; }

        [Indexed]
        public String NombreEstado { get; set; }

        public String Nombre { get; set; }
    }
}
