/*
 * Plain data holder with an int ArchivoId and seven settable string properties, from FileName to
 * Comentarios, with no checks or behaviour.
 */
namespace FileSearch.ModeloAPI
{
    public class ModeloEditarArchivo
    {
        public int ArchivoId { get; set; }
        public string FileName { get; set; }
        public string Categoria { get; set; }
        public string Pais { get; set; }
        public string Estado { get; set; }
        public string Ciudad { get; set; }
        public string Ubicacion { get; set; }
        public string Comentarios { get; set; }
    }
}
