/*
 * Describes one new file to upload: the file's bytes and name, the CargaId it belongs to, and
 * location data.
 */
namespace FileSearch.ModeloAPI
{
    public class ModeloArchivoNuevo
    {
        /// <summary>
        /// A const, so its value is compiled into every assembly that references it and needs a
        /// rebuild to change.
        /// </summary>
        public const string EmptyValuePlaceholder = "Seleccionar";

        public int CargaId { get; set; }
        public string OfflineGuid { get; set; }
        public string Categoria { get; set; }
        public byte[] DatosArchivo { get; set; }
        public string NombreArchivo { get; set; }
        public ModeloPais Pais { get; set; }
        public string Estado { get; set; }
        public string Ciudad { get; set; }
        public string Comentarios { get; set; }
        public double Latitud { get; set; }
        public double Longitud { get; set; }
        public string Ubicacion { get; set; }
    }

    public class ModeloPais
    {
        public string CodigoISO { get; set; }
        public string Nombre { get; set; }
    }
}
