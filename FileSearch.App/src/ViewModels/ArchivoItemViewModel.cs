/*
 * Plain data holder with four settable strings describing one file entry.
 */
namespace FileSearch.App.ViewModels
{
  public class ArchivoItemViewModel
  {
    public string NombreArchivo { get; set; }
    public string GUIDArchivo { get; set; }
    public string IdentificadorCarga { get; set; }
    public string Path { get; set; }
  }
}
