/*
 * Handles a barcode scanner screen. Each decoded code is cleaned up and searched as a load
 * identifier through ICargaBL, and the chosen result leaves through the CargaSeleccionada event.
 * IsScanning and IsAnalyzing start true and act as a latch: a scan result is processed only while
 * IsAnalyzing is true, and both are turned off while a search runs. They come back on when the
 * search ends without a selection, and they stay off after a selection or a cancel.
 */
using System;
using System.Windows.Input;
using FileSearch.App.BL.Interfaces;
using Xamarin.Forms;
using ZXing;
using FileSearch.ModeloAPI;
using Acr.UserDialogs;
using ZXing.Mobile;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FileSearch.App.ViewModels
{
    public class QRScannerViewModel : BaseMelritorViewModel
    {
        /// <summary>
        /// Carries the chosen result, or null from ExecuteCancelar, so handlers must accept null.
        /// </summary>
        public event EventHandler<ResultadoBusquedaOCR> CargaSeleccionada;

        private ICargaBL CargaBL;
        private IUserDialogs DialogSvc;

        public QRScannerViewModel(IBackgroundProvider BackgroundSvc, IUserDialogs DialogSvc, ICargaBL CargaBL) : base(BackgroundSvc)
        {
            this.CargaBL = CargaBL;
            this.DialogSvc = DialogSvc;
            ScannerOptions = new MobileBarcodeScanningOptions()
            {
                PossibleFormats = new List<BarcodeFormat>() { BarcodeFormat.All_1D, BarcodeFormat.QR_CODE, BarcodeFormat.DATA_MATRIX, BarcodeFormat.AZTEC, BarcodeFormat.PDF_417 }
            };
            this.IsScanning = true;
            this.IsAnalyzing = true;

            ScanResultCommand = new Command<ZXing.Result>(async (ZXing.Result r) => await ExecuteScanResult(r));
            CancelarCommand = new Command(ExecuteCancelar);
        }


        private bool _IsScanning;
        public bool IsScanning
        {
            get { return _IsScanning; }
            set { SetProperty(ref _IsScanning, value); }
        }

        private Command<ZXing.Result> _ScanResultCommand;
        public Command<ZXing.Result> ScanResultCommand
        {
            get { return _ScanResultCommand; }
            set
            {
                SetProperty(ref _ScanResultCommand, value);
            }
        }

        private MobileBarcodeScanningOptions _ScannerOptions;
        public MobileBarcodeScanningOptions ScannerOptions
        {
            get { return _ScannerOptions; }
            set
            {
                SetProperty(ref _ScannerOptions, value);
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

        private bool _IsAnalyzing;

        public bool IsAnalyzing
        {
            get { return _IsAnalyzing; }
            set
            {
                SetProperty(ref _IsAnalyzing, value);
            }
        }

        /// <summary>
        /// Scanning is switched off before the event is raised, so the scanner stops handing in
        /// results once the screen is being left.
        /// </summary>
        private void ExecuteCancelar()
        {
            this.IsAnalyzing = false;
            this.IsScanning = false;
            CargaSeleccionada?.Invoke(this, null);
        }


        /// <summary>
        /// Only the first result after analysis is re-enabled gets handled. IsAnalyzing is cleared
        /// at once, so results that arrive during the search fail the guard and are dropped.
        /// </summary>
        private async Task ExecuteScanResult(Result Result)
        {
            if (Result != null && IsAnalyzing)
            {
                IsAnalyzing = false;
                IsScanning = false;
                var textoQR = Result.Text;
                // Spaces are removed and the text is cut to 17 characters. For example, "1HG CM826
                // 33A 004352 X" becomes "1HGCM82633A004352X" (18 characters) and then
                // "1HGCM82633A004352".
                textoQR = textoQR.Replace(" ", "");
                if (textoQR.Length > 17)
                {
                    textoQR = textoQR.Substring(0, 17);
                }
                DialogSvc.ShowLoading("Buscando VIN");
                var resultadosAPI = await CargaBL.BuscarTextoOcr(textoQR);
                DialogSvc.HideLoading();
                if (resultadosAPI != null)
                {
                    if (resultadosAPI.Any())
                    {
                        // An exact first match is selected without asking, and the early return
                        // leaves scanning off.
                        if (resultadosAPI.First().Identificador == textoQR)
                        {
                            CargaSeleccionada?.Invoke(this, resultadosAPI.First());
                            return;
                        }
                        var textoItems = resultadosAPI.Select(car => car.Identificador).ToArray();
                        string resultadoActionSheet = await DialogSvc.ActionSheetAsync("Seleccione una carga", "Cancelar", null, null, textoItems);
                        var cargaSeleccionada = resultadosAPI.FirstOrDefault(car => car.Identificador == resultadoActionSheet);
                        // A pick that matches no identifier falls through to the end, which turns
                        // scanning back on.
                        if (cargaSeleccionada != null)
                        {
                            CargaSeleccionada?.Invoke(this, cargaSeleccionada);
                            return;
                        }
                    }
                    else
                    {
                        await DialogSvc.AlertAsync("No se encontró la carga");
                    }
                }


                // Reached on an empty result, on a null answer from the search (which shows no
                // alert) or on an unmatched pick, so the scanner resumes looking for codes.
                this.IsScanning = true;
                this.IsAnalyzing = true;
            }
        }

    }
}
