/*
 * Plain data holder of seven settable string properties, from NombreArchivo to Ciudad; nothing
 * here checks them, so any may be null.
 */
namespace FileSearch.ModeloAPI
{
    public class ParametrosBusquedaArchivo
    {
        public string NombreArchivo { get; set; }
        public string Categoria { get; set; }
        public string Formato { get; set; }
        public string Ubicacion { get; set; }
        public string Pais { get; set; }
        public string Estado { get; set; }
        public string Ciudad { get; set; }
    }
}
