/*
 * Backs a load search screen driven by typed input. Changes to TerminoBusqueda are debounced,
 * searched through ICargaBL.Buscar and shown as CargaItemViewModel rows built by the injected
 * factory. When ConnectionManager reports local-database mode, a manual row with the typed
 * identifier is added unless a result already matches it. A row tap, a close or a tap on anything
 * else leaves through CargaSeleccionada, carrying a CargaSeleccionadaEventArgs or null.
 * SetTerminoOriginal seeds both the original term and the search text, which starts a search at
 * once if the term has at least three characters.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using FileSearch.ModeloAPI;
using Xamarin.Forms;
using System.Linq;
using MvvmHelpers;
using System.Collections.Generic;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.Helpers;
using Acr.UserDialogs;

namespace FileSearch.App.ViewModels
{
    public class SelectorCargasViewModel : BaseMelritorViewModel
    {

        

        public SelectorCargasViewModel(IBackgroundProvider BackgroundSvc, ICargaBL CargaBL, IConnectionManager ConnectionManager, IUserDialogs DialogSvc, Func<ResultadoBusquedaCargaItem, CargaItemViewModel> ItemViewModelFactory) : base(BackgroundSvc)
        {
            this.CargaBL = CargaBL;
            this.ItemViewModelFactory = ItemViewModelFactory;
            this.ConnectionManager = ConnectionManager;
            this.DialogSvc = DialogSvc;
            TextoError = "Ingrese al menos 3 caracteres para buscar";
            Cargas = new ObservableRangeCollection<CargaItemViewModel>();
            ItemTappedCommand = new Command<ItemTappedEventArgs>(args => ExecuteItemTapped(args));
            CerrarFormaCommand = new Command(ExecuteCerrarForma);
            InitCommand = new Command(ExecuteInit);
        }

        /// <summary>
        /// Stays as SetTerminoOriginal set it while TerminoBusqueda follows the typing. It is
        /// copied into every selection, so the caller gets back the term it started with.
        /// </summary>
        public string TerminoOriginal { get; private set; }

        private string _TerminoBusqueda;

        private ICargaBL CargaBL;
        private IConnectionManager ConnectionManager;
        private IUserDialogs DialogSvc;
        private Func<ResultadoBusquedaCargaItem, CargaItemViewModel> ItemViewModelFactory;

        public string TerminoBusqueda
        {
            get { return _TerminoBusqueda; }
            set { SetProperty(ref _TerminoBusqueda, value, callback: TerminoCambiado); }
        }

        private string _TextoError;

        public string TextoError
        {
            get { return _TextoError; }
            set { SetProperty(ref _TextoError, value); }
        }

        private ObservableRangeCollection<CargaItemViewModel> _Cargas;

        public ObservableRangeCollection<CargaItemViewModel> Cargas
        {
            get { return _Cargas; }
            set { SetProperty(ref _Cargas, value); }
        }
        private ICommand _InitCommand;

        public ICommand InitCommand
        {
            get { return _InitCommand; }
            set
            {
                SetProperty(ref _InitCommand, value);
            }
        }

        private ICommand _CerrarFormaCommand;

        public ICommand CerrarFormaCommand
        {
            get { return _CerrarFormaCommand; }
            set { SetProperty(ref _CerrarFormaCommand, value); }
        }

        private Command<ItemTappedEventArgs> _ItemTappedCommand;

        public Command<ItemTappedEventArgs> ItemTappedCommand
        {
            get { return _ItemTappedCommand; }
            set { SetProperty(ref _ItemTappedCommand, value); }
        }

        private void ExecuteInit()
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                DialogSvc.Toast("Sin conexión, podrá buscar cargas guardadas o ingresar un identificador manualmente");
            }
        }
        private void ExecuteCerrarForma()
        {
            CargaSeleccionada(this, null);

        }

        private void ExecuteItemTapped(ItemTappedEventArgs args)
        {
            // A null argument or an item that is not a CargaItemViewModel is treated like closing,
            // and the event is raised with null.
            var carga = args?.Item as CargaItemViewModel;
            if (carga == null)
            {
                CargaSeleccionada?.Invoke(this, null);
                return;
            }
            var eventArgs = new CargaSeleccionadaEventArgs()
            {
                CargaId = carga.CargaId,
                Identificador = carga.Identificador,
                TerminoOriginal = TerminoOriginal
            };
            CargaSeleccionada?.Invoke(this, eventArgs);
        }

        public event EventHandler<CargaSeleccionadaEventArgs> CargaSeleccionada;

        /// <summary>
        /// TerminoBusqueda is set through its property, which runs TerminoCambiado, so this call
        /// can start a search.
        /// </summary>
        public void SetTerminoOriginal(string TerminoOriginal)
        {
            this.TerminoOriginal = TerminoOriginal;
            this.TerminoBusqueda = TerminoOriginal;

        }

        /// <summary>
        /// True while a debounce timer is pending; TerminoCambiado starts no second timer while it
        /// is set.
        /// </summary>
        public bool EstaBuscando { get; set; }


        /// <summary>
        /// The timer ticks every 500 ms and keeps running while the term differs from the one seen
        /// at the previous tick. It searches only after a whole tick passes with no change. Typing
        /// "ABC" at 0 ms and "ABCD" at 300 ms: the 300 ms change starts no timer, the 500 ms tick
        /// sees "ABCD" and keeps going, and the 1000 ms tick searches "ABCD".
        /// </summary>
        private void TerminoCambiado()
        {
            if (!string.IsNullOrWhiteSpace(TerminoBusqueda) && TerminoBusqueda.Length > 2 && !EstaBuscando)
            {
                EstaBuscando = true;
                var BusquedaAlInicio = TerminoBusqueda;
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    if (!BusquedaAlInicio.Equals(TerminoBusqueda))
                    {
                        BusquedaAlInicio = TerminoBusqueda;
                        return true;
                    }
                    // The search runs on the main thread, as the list it fills is bound; each
                    // answer replaces the list whole. EstaBuscando is cleared first, so typing
                    // during the request can start a new timer. A failed search is shown.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        EstaBuscando = false;
                        try
                        {
                            await RefrescarBusqueda();
                        }
                        catch (Exception)
                        {
                            IsBusy = false;
                            TextoError = "Hubo un error buscando la carga";
                        }
                    });
                    return false;
                });
            }
            else if (string.IsNullOrWhiteSpace(TerminoBusqueda) || TerminoBusqueda.Length <= 2)
            {
                TextoError = "Ingrese al menos 3 caracteres para buscar";
                Cargas.Clear();
            }
        }
        /// <summary>
        /// The length is checked again because the term can change between the timer tick and this
        /// call.
        /// </summary>
        private async Task RefrescarBusqueda()
        {
            if (!string.IsNullOrWhiteSpace(TerminoBusqueda) && TerminoBusqueda.Length > 2)
            {
                IsBusy = true;
                var resultadosApi = await CargaBL.Buscar(TerminoBusqueda);
                // The list is cleared only after the search returns. If Buscar throws, the
                // previous rows stay and the caller's catch resets IsBusy.
                Cargas.Clear();
                if (resultadosApi?.Cargas != null)
                {
                    this.Cargas.AddRange(resultadosApi.Cargas.Select(car => ItemViewModelFactory(car)));
                    if (!resultadosApi.Cargas.Any())
                    {
                        TextoError = $"Sin Resultados, trata de cambiar los terminos de busqueda";
                    }
                    else
                    {
                        TextoError = "";
                    }
                }
                else
                {
                    TextoError = $"Sin Resultados, trata de cambiar los terminos de busqueda";
                }

                // In local-database mode the typed term is offered as a manual row unless a row
                // already has that identifier, compared ignoring case under the current culture.
                // Offline, with results ["XYZ1"] for "abc123", a row "ABC123" with CargaId 0 is
                // appended. This happens even while the no-results text is shown.
                if (ConnectionManager.UsarBaseDeDatosLocal() && !Cargas.Any(car => TerminoBusqueda.Equals(car.Identificador, StringComparison.CurrentCultureIgnoreCase)))
                {
                    Cargas.Add(new CargaItemViewModel() { Identificador = TerminoBusqueda.ToUpperInvariant(), CargaId = 0, PuertoLoad = "Identificador manual" });
                }
                IsBusy = false;
            }
            else
            {
                TextoError = "Ingrese al menos 3 caracteres para buscar";
            }
        }
    }

    /// <summary>
    /// Plain data passed with CargaSeleccionada. A manual row from RefrescarBusqueda arrives with
    /// CargaId 0 and the uppercased typed term as Identificador.
    /// </summary>
    public class CargaSeleccionadaEventArgs
    {
        public CargaSeleccionadaEventArgs()
        {

        }

        public int CargaId { get; set; }
        public string Identificador { get; set; }
        public string TerminoOriginal { get; set; }
    }
}
