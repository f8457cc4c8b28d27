/*
 * Obtains a photo from the camera or the album through the media plugin, after asking for the
 * matching permission. It then stores a copy scaled so that the shorter side is at most
 * MaxPhotoSize pixels. ObtenerTiposDisponibles reports which capture types the device offers, and
 * ObtenerImagen takes one of them and returns an item view model with the original file name and
 * the stored path. File access goes through IFileFunctions, sizing and resizing go through
 * IImageEditor, and a loading dialog covers the save step.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using FileSearch.App.ViewModels;
using Acr.UserDialogs;
using FileSearch.App.Services;

namespace FileSearch.App.Helpers
{
    public class ImageCapture : IImageCapture
    {
        /// <summary>
        /// Compression quality passed to the media plugin for both sources, followed by the pixel
        /// cap applied to the shorter side of the image.
        /// </summary>
        const int PhotoQuality = 50;
        const int MaxPhotoSize = 1080;

        IMedia MediaManager;
        IPermissions PermissionsManager;
        IFileFunctions FileFunctions;
        IImageEditor ImageEditor;
        IUserDialogs DialogSvc;

        StoreCameraMediaOptions OpcionesCamara;
        PickMediaOptions OpcionesAlbum;

        public ImageCapture(IMedia MediaManager,
            IPermissions PermissionsManager,
            IFileFunctions FileFunctions,
            IImageEditor ImageEditor,
            IUserDialogs DialogSvc)
        {
            this.MediaManager = MediaManager;
            this.PermissionsManager = PermissionsManager;
            this.FileFunctions = FileFunctions;
            this.ImageEditor = ImageEditor;
            this.DialogSvc = DialogSvc;

            //
            // Opciones
            //
            OpcionesCamara = new StoreCameraMediaOptions()
            {
                DefaultCamera = CameraDevice.Rear,
                CompressionQuality = PhotoQuality,
                SaveToAlbum = false,
            };

            // Both option objects are built once and reused for every capture. Camera shots use
            // the rear camera and are not saved to the album.
            OpcionesAlbum = new PickMediaOptions()
            {
                CompressionQuality = PhotoQuality
            };
        }

        #region IImageCapture

        /// <summary>
        /// Returns null when permission is refused or the user cancels; an unknown capture type
        /// throws InvalidOperationException.
        /// </summary>
        public async Task<ArchivoItemViewModel> ObtenerImagen(ImageCaptureType TipoCaptura)
        {
            //
            // Ejecutar acción pertinente, según el tipo de captura
            //
            MediaFile TargetFile = null;
            switch (TipoCaptura)
            {
                case ImageCaptureType.Camara:
                    //
                    // Pedir permisos
                    //
                    var PermisosCamara = await PermissionsManager.RequestPermissionsAsync(Permission.Camera);
                    // Only an explicit grant continues; any other status ends the capture with
                    // null.
                    if (PermisosCamara[Permission.Camera] != PermissionStatus.Granted)
                        return null;

                    //
                    // Tomar foto desde la cámara
                    //
                    TargetFile = await MediaManager.TakePhotoAsync(OpcionesCamara);
                    break;

                case ImageCaptureType.Picker:
                    //
                    // Pedir permisos
                    //
                    var PermisosAlmacenamiento = await PermissionsManager.RequestPermissionsAsync(Permission.Storage);
                    if (PermisosAlmacenamiento[Permission.Storage] != PermissionStatus.Granted)
                        return null;

                    //
                    // Tomar foto desde el álbum
                    //
                    TargetFile = await MediaManager.PickPhotoAsync(OpcionesAlbum);
                    break;

                default:
                    throw new System.InvalidOperationException();
            }

            //
            // Si la foto no se pudo obtener, no hay nada más por hacer
            //
            if (TargetFile == null)
                return null;

            //
            // Redimensionar imagen
            //

            DialogSvc.ShowLoading("Guardando");

            var fileData = await FileFunctions.ReadFile(TargetFile.Path);

            var Tamano = await ImageEditor.GetSize(fileData);
            var TamanoAutilizar = Tamano;

            // The shorter side is compared with the cap, and when it is larger both sides are
            // scaled by the cap divided by that side. For example, 3024 by 4032 uses the width and
            // becomes 1080 by 1440. A square image takes the height branch with the same result.
            if (Tamano.Width < Tamano.Height)
            {
                if (Tamano.Width > MaxPhotoSize)
                    TamanoAutilizar *= (MaxPhotoSize / Tamano.Width);
            }
            else
            {
                if (Tamano.Height > MaxPhotoSize)
                    TamanoAutilizar *= (MaxPhotoSize / Tamano.Height);
            }

            string finalFilePath = TargetFile.Path;

            // An unchanged size means the original file path is returned as it is.
            if (TamanoAutilizar == Tamano)
            {
                // No se requiere ajustar el tamaño.
            }
            else
            {
                // Fractional dimensions are truncated to whole pixels.
                int AnchoMaximo = (int)TamanoAutilizar.Width;
                int AltoMaximo = (int)TamanoAutilizar.Height;

                var resizedData = await ImageEditor.Resize(fileData, AnchoMaximo, AltoMaximo);

                string ext = System.IO.Path.GetExtension(TargetFile.Path);
                string path = System.IO.Path.ChangeExtension(TargetFile.Path, null);
                // The copy is named after the original with _resized before the extension, e.g.
                // IMG_1.jpg becomes IMG_1_resized.jpg; EditFile may still rename it on a
                // collision.
                string newPath = path + "_resized" + ext;

                finalFilePath = await FileFunctions.EditFile(newPath, resizedData);

                // Only a camera original is deleted after resizing; a picked file is left in
                // place.
                if (TipoCaptura == ImageCaptureType.Camara)
                    await this.FileFunctions.DeleteFile(TargetFile.Path);
            }

            DialogSvc.HideLoading();

            // NombreArchivo keeps the original file name even when Path points to the resized
            // copy.
            return new ArchivoItemViewModel()
            {
                NombreArchivo = System.IO.Path.GetFileName(TargetFile.Path),
                Path = finalFilePath
            };
        }

        public async Task<IList<ImageCaptureType>> ObtenerTiposDisponibles()
        {
            List<ImageCaptureType> TiposDisponibles = new List<ImageCaptureType>();

            // The plugin is initialized before its availability flags are read.
            await MediaManager.Initialize();

            // The camera entry needs both an available camera and photo support. The list may come
            // back empty, and when both types are present the camera comes before the picker.
            if (MediaManager.IsCameraAvailable && MediaManager.IsTakePhotoSupported)
            {
                TiposDisponibles.Add(ImageCaptureType.Camara);
            }

            if (MediaManager.IsPickPhotoSupported)
            {
                TiposDisponibles.Add(ImageCaptureType.Picker);
            }

            return TiposDisponibles;
        }

        #endregion

    }
}
