using System;
using SQLite;

namespace FileSearch.App.LocalModels
{
    /// <summary>
    /// Rows are written here before upload. The string key is never generated, so the caller must
    /// set a unique GUIDArchivo; saving a row whose key is already stored replaces that row.
    /// </summary>
    [Table("ArchivoASubir")]
    public class ArchivoASubir
    {
        [PrimaryKey]
        public String GUIDArchivo { get; set; }

        /// <summary>
        /// Indexed so the pending files of one cargo record can be found without scanning the
        /// table.
        /// </summary>
        [Indexed]
        public int CargaId { get; set; }

        public String IdentificadorCarga { get; set; } 

        public String Categoria { get; set; }

        public String NombreArchivo { get; set; }

        public String NombrePais { get; set; }

        public String CodigoISOPais { get; set; }

        public String Estado { get; set; }

        public String Ciudad { get; set; }

        public String Comentarios { get; set; }

        public Double Latitud { get; set; }

        public Double Longitud { get; set; }

        public String Ubicacion { get; set; }

        public String PathArchivo { get; set; }

        public int? EmpresaId { get; set; }

        public int? LicenciaId { get; set; }
    }
}
