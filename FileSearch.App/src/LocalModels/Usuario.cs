using System;
using SQLite;

namespace FileSearch.App.LocalModels
{
    /// <summary>
    /// User rows keyed by a caller-supplied string id, with UserName indexed. EmpresaId is not
    /// nullable and defaults to 0.
    /// </summary>
    class Usuario
    {
        [PrimaryKey]
        public String UsuarioId { get; set; }

        [Indexed]
        public String UserName { get; set; }

        public int EmpresaId { get; set; }

        public bool PuedeLeer { get; set; }

        public bool PuedeAgregar { get; set; }

        public bool PuedeEditar { get; set; }

        public bool PuedeEliminar { get; set; }
    }
}
