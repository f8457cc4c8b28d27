/*
 * Drives a camera screen that photographs a label, runs text recognition on the picture and turns
 * the result into a load lookup. TomarFotoCommand checks camera support and permissions, takes the
 * photo and stores its bytes in ImageData. DetectarFotoCommand takes bytes as its parameter, sends
 * them to IOCRService, filters the recognized words and searches the joined text through ICargaBL.
 * The outcome leaves only through the CargaSeleccionada event, which carries the chosen result, or
 * null on cancel. Crop offsets, ratios and brightness feed ImageTransformations, a transformation
 * list that is rebuilt whenever one of them changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using FileSearch.App.BL.Interfaces;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Acr.UserDialogs;
using FileSearch.ModeloAPI;

namespace FileSearch.App.ViewModels
{
    public class OCRScannerViewModel : BaseMelritorViewModel
    {
        private IMedia MediaSvc;
        private IPermissions PermissionsSvc;
        private IUserDialogs DialogSvc;
        private IOCRService OCRService;
        private ICargaBL CargaBL;

        /// <summary>
        /// Raised with a search result once a load is settled, or with null by ExecuteCancelar, so
        /// handlers must accept a null argument. It is not raised when no result is found, when the
        /// search fails or when the pick in the choice sheet matches no identifier.
        /// </summary>
        public event EventHandler<ResultadoBusquedaOCR> CargaSeleccionada;

        public OCRScannerViewModel(IBackgroundProvider BackgroundSvc, IMedia MediaSvc, IPermissions PermissionsSvc, IUserDialogs DialogSvc, IOCRService OCRService, ICargaBL CargaBL)
            : base(BackgroundSvc)
        {
            this.MediaSvc = MediaSvc;
            this.PermissionsSvc = PermissionsSvc;
            this.DialogSvc = DialogSvc;
            this.OCRService = OCRService;
            this.CargaBL = CargaBL;

            // The list before any change; UpdateOffsets rebuilds it when an offset, ratio or the
            // brightness changes.
            ImageTransformations = new List<ITransformation> {
                new CropTransformation(1, 0, this.YOffset, this.WidthRatio, this.HeightRatio),
                new ColorSpaceTransformation(FFImageLoading.Forms.ColorExtensions.ColorToMatrix(Color.White, this.Brightness))
            };

            TomarFotoCommand = new Command(async () => await ExecuteTomarFoto());
            // The photo bytes arrive as the command parameter rather than being read from
            // ImageData, so whatever the caller passes is what gets scanned.
            DetectarFotoCommand = new Command<byte[]>(async (byte[] foto) => await ExecuteDetectarFoto(foto));
            CancelarCommand = new Command(ExecuteCancelar);
        }


        private IList<ITransformation> _ImageTransformations;
        /// <summary>
        /// Always replaced with a new list instead of being edited in place, so each rebuild goes
        /// through SetProperty with a different reference.
        /// </summary>
        public IList<ITransformation> ImageTransformations
        {
            get
            {
                return _ImageTransformations;
            }
            set
            {
                SetProperty(ref _ImageTransformations, value);
            }
        }


        private ICommand _CancelarCommand;
       

        public ICommand CancelarCommand
        {
            get { return _CancelarCommand; }
            set
            {
                SetProperty(ref _CancelarCommand, value);
            }
        }

        private byte[] _ImageData;
        public byte[] ImageData
        {
            get { return _ImageData; }
            set
            {
                SetProperty(ref _ImageData, value);
            }
        }

        private ICommand _TomarFotoCommand;
        public ICommand TomarFotoCommand
        {
            get { return _TomarFotoCommand; }
            set
            {
                SetProperty(ref _TomarFotoCommand, value);
            }
        }

        private Command<byte[]> _DetectarFotoCommand;
        public Command<byte[]> DetectarFotoCommand
        {
            get { return _DetectarFotoCommand; }
            set
            {
                SetProperty(ref _DetectarFotoCommand, value);
            }
        }

        double _YOffset;
        public double YOffset
        {
            get { return _YOffset; }
            set
            {
                SetProperty(ref _YOffset, value, callback: UpdateOffsets);
            }
        }

        double _XOffset;
        public double XOffset
        {
            get { return _XOffset; }
            set
            {
                SetProperty(ref _XOffset, value, callback: UpdateOffsets);
            }
        }


        /// <summary>
        /// The defaults give a crop four times as wide as it is tall (WidthRatio 4, HeightRatio 1),
        /// with zero offsets and zero brightness until the setters change them.
        /// </summary>
        double _WidthRatio = 4d;
        public double WidthRatio
        {
            get { return _WidthRatio; }
            set
            {
                SetProperty(ref _WidthRatio, value, callback: UpdateOffsets);
            }
        }

        /// <summary>
        /// Mirror of WidthRatio with the sign flipped: setting it to -3 stores WidthRatio 3 and
        /// rebuilds the transformations. It has no backing field, and only WidthRatio raises a
        /// change notification.
        /// </summary>
        public double InvertedWidthRatio
        {
            get { return (-this.WidthRatio); }
            set
            {
                this.WidthRatio = -value;
            }
        }

        double _HeightRatio = 1d;
        public double HeightRatio
        {
            get { return _HeightRatio; }
            set
            {
                SetProperty(ref _HeightRatio, value, callback: UpdateOffsets);
            }
        }

        float _Brightness;
        public float Brightness
        {
            get { return _Brightness; }
            set
            {
                SetProperty(ref _Brightness, value, callback: UpdateOffsets);
            }
        }

        private void ExecuteCancelar()
        {
            CargaSeleccionada?.Invoke(this, null);
        }

        /// <summary>
        /// Shows a loading dialog for the whole run. Every exit hides it: the early return hides it
        /// itself, and the other paths hide it through the call at the end.
        /// </summary>
        private async Task ExecuteDetectarFoto(byte[] foto)
        {
            DialogSvc.ShowLoading("Procesando Foto");
            var result = await OCRService.DetectText(foto);
            if (!string.IsNullOrWhiteSpace(result))
            {
                // Split() with no separators breaks on any whitespace, including line breaks in
                // the recognized text.
                var palabras = result.Split();
                List<string> palabrasFiltradas = new List<string>();
                foreach (var palabra in palabras)
                {
                    // Only words longer than two characters that contain at least one non-letter
                    // are kept, and they are then joined without spaces. For the text "LOTE AB12
                    // 34 XYZ9", "LOTE" is dropped because it is all letters and "34" because it is
                    // too short, giving "AB12XYZ9".
                    if (palabra.Length > 2)
                    {
                        if (!palabra.ToCharArray().All((ch) => char.IsLetter(ch)))
                        {
                            palabrasFiltradas.Add(palabra);
                        }
                    }
                }
                var textoABuscar = String.Join("", palabrasFiltradas);
                // Reached when every word was all letters or two characters or shorter. The
                // loading dialog must be hidden here because this return skips the call at the
                // end.
                if (string.IsNullOrWhiteSpace(textoABuscar))
                {
                    DialogSvc.HideLoading();
                    await DialogSvc.AlertAsync("No se detectó texto en la imagen");
                    return;
                }

                DialogSvc.Toast(string.Format("Buscando {0}", textoABuscar));
                var resultadosAPI = await CargaBL.BuscarTextoOcr(textoABuscar);
                DialogSvc.HideLoading();
                if (resultadosAPI != null)
                {
                    if (resultadosAPI.Any())
                    {
                        // An exact match between the first result and the searched text is taken
                        // without asking. Otherwise the user picks from all returned identifiers.
                        if (resultadosAPI.First().Identificador == textoABuscar)
                        {
                            CargaSeleccionada?.Invoke(this, resultadosAPI.First());
                        }
                        else
                        {
                            var textoItems = resultadosAPI.Select(car => car.Identificador).ToArray();
                            string resultadoActionSheet = await DialogSvc.ActionSheetAsync("Seleccione una carga", "Cancelar", null, null, textoItems);
                            // The picked string is matched back by identifier. With duplicate
                            // identifiers the first one wins, and a choice that matches none
                            // raises nothing.
                            var cargaSeleccionada = resultadosAPI.FirstOrDefault(car => car.Identificador == resultadoActionSheet);
                            if (cargaSeleccionada != null)
                            {
                                CargaSeleccionada?.Invoke(this, cargaSeleccionada);
                            }
                        }
                    }
                    else
                    {
                        await DialogSvc.AlertAsync("No se encontró la carga");
                    }
                }
                else
                {
                    await DialogSvc.AlertAsync("Hubo un error buscando la carga");
                }
            }
            else
            {
                await DialogSvc.AlertAsync("No se detectó texto en la imagen");
            }
            // Covers every branch that did not return early; on the search paths it repeats the
            // call already made right after the search.
            DialogSvc.HideLoading();
        }

        /// <summary>
        /// Returns silently, leaving ImageData unchanged, when the device has no usable camera or
        /// when either the camera or the storage permission is not granted.
        /// </summary>
        private async Task ExecuteTomarFoto()
        {
            if (!MediaSvc.IsCameraAvailable || !MediaSvc.IsTakePhotoSupported)
            {
                return;
            }
            var permissions = await PermissionsSvc.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
            if (permissions[Permission.Camera] != PermissionStatus.Granted || permissions[Permission.Storage] != PermissionStatus.Granted)
            {
                return;
            }

            await Task.Delay(1000);


            var media = await MediaSvc.TakePhotoAsync(new StoreCameraMediaOptions
            {
                DefaultCamera = CameraDevice.Rear,
                CompressionQuality = 60,
                SaveToAlbum = false,
                AllowCropping = true,
                PhotoSize = PhotoSize.Medium
            });

            // media is null when no photo comes back, and ImageData then keeps its previous value.
            if (media != null)
            {
                using (media)
                using (var fileStream = media.GetStream())
                using (var OcrImage = new MemoryStream())
                {
                    // The whole stream is copied, however many reads that takes.
                    await fileStream.CopyToAsync(OcrImage);
                    // Setting ImageData is the only output of this method; nothing is searched
                    // until DetectarFotoCommand runs.
                    ImageData = OcrImage.ToArray();
                }
            }
        }

        /// <summary>
        /// Called by each offset, ratio and brightness setter after the stored value changes. It
        /// reads all current values, so the order in which they are set does not matter.
        /// </summary>
        private void UpdateOffsets()
        {
            ImageTransformations = new List<ITransformation> {
                    new CropTransformation(1, 0, this.YOffset, this.WidthRatio, this.HeightRatio),
                    new ColorSpaceTransformation(FFImageLoading.Forms.ColorExtensions.ColorToMatrix(Color.White, this.Brightness))
                };
        }
    }
}
