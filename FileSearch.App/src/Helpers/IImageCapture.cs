/*
 * Gets an image as a file item, from the camera or a picker, and lists which of those sources are
 * available.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FileSearch.App.ViewModels;

namespace FileSearch.App.Helpers
{
    public enum ImageCaptureType
    {
        Camara,
        Picker
    }

    public interface IImageCapture
    {
        Task<ArchivoItemViewModel> ObtenerImagen(ImageCaptureType TipoCaptura);
        Task<IList<ImageCaptureType>> ObtenerTiposDisponibles();
    }
}
