/*
 * Permission context rows. With no Table attribute, sqlite-net names the table after the class.
 */
using System;
using SQLite;

namespace FileSearch.App.LocalModels
{
    public class ContextoPermisos
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int? EmpresaId { get; set; }
        public int? LicenciaId { get; set; }
        public String Nombre { get; set; }
    }
}
