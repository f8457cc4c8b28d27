/*
 * Manages the list of files picked or photographed for sending. SetArchivos seeds the list, and
 * the two capture commands add one image at a time from the gallery picker or the camera. Tapping
 * an item asks for confirmation before removing it, and ConfirmarFotosCommand hands the list back
 * through ArchivosCambiados. Captures are refused once 40 files are held.
 */
using Acr.UserDialogs;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.Helpers;
using FileSearch.ModeloAPI;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
    public class ListaArchivosViewModel : BaseMelritorViewModel
    {
        #region Miembros
        private ObservableRangeCollection<ArchivoItemViewModel> _ArchivosSeleccionados;
        private ICommand _SeleccionarFotoCommand;
        private ICommand _TomarFotoCommand;
        private ICommand _ConfirmarFotosCommand;
        private Xamarin.Forms.Command<Xamarin.Forms.ItemTappedEventArgs> _QuitarArchivoCommand;

        /// <summary>
        /// Capture types the device supports, fetched on the first capture request and then reused
        /// for the rest of this object's lifetime.
        /// </summary>
        private IList<ImageCaptureType> TiposDisponibles;
        private IImageCapture ImageCaptureSvc;
        private IUserDialogs DialogSvc;
        #endregion

        #region Propiedades
        public ObservableRangeCollection<ArchivoItemViewModel> ArchivosSeleccionados { get => _ArchivosSeleccionados; set => SetProperty(ref _ArchivosSeleccionados, value); }
        public ICommand SeleccionarFotoCommand { get => _SeleccionarFotoCommand; set => SetProperty(ref _SeleccionarFotoCommand, value); }
        public ICommand TomarFotoCommand { get => _TomarFotoCommand; set => SetProperty(ref _TomarFotoCommand, value); }
        public ICommand ConfirmarFotosCommand { get => _ConfirmarFotosCommand; set => SetProperty(ref _ConfirmarFotosCommand, value); }
        public Command<ItemTappedEventArgs> QuitarArchivoCommand { get => _QuitarArchivoCommand; set => SetProperty(ref _QuitarArchivoCommand, value); }
        #endregion
        public ListaArchivosViewModel(IBackgroundProvider BackgroundSvc, IImageCapture ImageCaptureSvc, IUserDialogs DialogSvc) : base(BackgroundSvc)
        {
            this.DialogSvc = DialogSvc;
            this.ImageCaptureSvc = ImageCaptureSvc;
            this.ArchivosSeleccionados = new ObservableRangeCollection<ArchivoItemViewModel>();
            this.SeleccionarFotoCommand = new Command(async () => await this.ObtenerImagen(ImageCaptureType.Picker));
            this.TomarFotoCommand = new Command(async () => await this.ObtenerImagen(ImageCaptureType.Camara));
            this.ConfirmarFotosCommand = new Command(ExecuteConfirmarFotos);
            this.QuitarArchivoCommand = new Command<ItemTappedEventArgs>(async (evt) => await this.ExecuteQuitarArchivo(evt));
            
        }

        #region Comandos
        private async Task ExecuteQuitarArchivo(ItemTappedEventArgs evt)
        {
            // A null event, or a tap on anything that is not an ArchivoItemViewModel, is ignored
            // without a prompt.
            var archivo = evt?.Item as ArchivoItemViewModel;
            if(archivo != null)
            {
                var continuar = await this.DialogSvc.ConfirmAsync($"Desea eliminar el archivo {archivo.NombreArchivo}", "Eliminar archivo", "Si", "No");
                if (continuar)
                {
                    this.ArchivosSeleccionados.Remove(archivo);
                }
            }
        }

        private void ExecuteConfirmarFotos()
        {
            // Passes the live collection itself, so the receiver sees later additions and removals
            // unless it copies it.
            this.ArchivosCambiados?.Invoke(this, ArchivosSeleccionados);
        }
        #endregion
        public event EventHandler<IList<ArchivoItemViewModel>> ArchivosCambiados;

        public void SetArchivos(IList<ArchivoItemViewModel> Archivos)
        {
            // Keeps the same collection instance, emptying and refilling it, so existing items are
            // dropped rather than merged with the new ones.
            this.ArchivosSeleccionados.Clear();
            this.ArchivosSeleccionados.AddRange(Archivos);
        }

        private async Task ObtenerImagen(ImageCaptureType TipoCaptura)
        {
            // The limit is checked before capturing: with 39 files a capture may still add the
            // 40th, and the next request is refused with an alert.
            if(ArchivosSeleccionados.Count >= 40)
            {
                await DialogSvc.AlertAsync("Limite de archivos alcanzado");
                return;
            }
            if (TiposDisponibles == null)
            {
                TiposDisponibles = await ImageCaptureSvc.ObtenerTiposDisponibles();
            }
            if (!TiposDisponibles.Contains(TipoCaptura))
            {
                await DialogSvc.AlertAsync("Tipo de captura no disponible");
                return;
            }

            // A null result leaves the list unchanged.
            var res = await ImageCaptureSvc.ObtenerImagen(TipoCaptura);
            if(res != null)
            {
                ArchivosSeleccionados.Add(res);
            }
        }
    }
}
