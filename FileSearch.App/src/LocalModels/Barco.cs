/*
 * Local table of named boats with a generated id and optional EmpresaId and LicenciaId values.
 */
using System;
using SQLite;

namespace FileSearch.App.LocalModels
{
    [Table("Barco")]
    class Barco
    {
        [PrimaryKey]
        [AutoIncrement]
        public int BarcoId { get; set; }

        public int? EmpresaId { get; set; }
        public int? LicenciaId { get; set; }
        public String Nombre { get; set; }
    }
}
