/*
 * Local list of category names, each keyed by a generated id.
 */
using System;
using SQLite;

namespace FileSearch.App.LocalModels
{
    [Table("Categoria")]
    class Categoria
    {
        [PrimaryKey]
        [AutoIncrement]
        public int CategoriaId { get; set; }
        public String Nombre { get; set; }
    }
}
