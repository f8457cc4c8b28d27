using Acr.UserDialogs;
using FileSearch.App.BL.Interfaces;
using FileSearch.ModeloAPI;
using Valrotra.XamSupport;
using Valrotra.XamSupport.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
    public class FiltrosCargasViewModel : BaseMelritorViewModel
    {
        #region Miembros
        private ICommand _InitFormCommand;
        private ICommand _SeleccionarFechaDesde;
        private ICommand _SeleccionarFechaHasta;

        private ObservableCollection<string> _Tipos;
        private ObservableCollection<string> _Barcos;
        private ObservableCollection<string> _Estados;
        private ObservableCollection<Empresa> _Empresas;

        private DateTime? _ZarpeDesde;
        private DateTime? _ZarpeHasta;

        private string _Estado;

        private string _Tipo;
        private string _Barco;
        private string _PuertoLoading;
        private string _PuertoDischarge;
        private string _LineaNaviera;
        private string _Viaje;
        /// <summary>
        /// Bound to the company picker, where the entry with EmpresaId -1 means no company filter.
        /// </summary>
        private Empresa _EmpresaSeleccionada;
        private ICommand _ConfirmarParametrosCommand;

        /// <summary>
        /// Parameters handed over by SetParametrosBusqueda and read only by ExecuteInitForm, so
        /// they must be set before the form is initialised; while null, the ?. reads below yield
        /// null and the defaults apply.
        /// </summary>
        private ParametrosBusquedaCarga Params;
        private INavigator NavigatorSvc;
        private IUserDialogs DialogSvc;
        private ICargaBL CargaBL;
        #endregion

        #region Propiedades
        public Empresa EmpresaSeleccionada { get => _EmpresaSeleccionada; set => SetProperty(ref _EmpresaSeleccionada, value); }
        public string Viaje { get => _Viaje; set => SetProperty(ref _Viaje, value); }
        public string LineaNaviera { get => _LineaNaviera; set => SetProperty(ref _LineaNaviera, value); }
        public string PuertoDischarge { get => _PuertoDischarge; set => SetProperty(ref _PuertoDischarge, value); }
        public string PuertoLoading { get => _PuertoLoading; set => SetProperty(ref _PuertoLoading, value); }
        public string Barco { get => _Barco; set => SetProperty(ref _Barco, value); }
        public string Tipo { get => _Tipo; set => SetProperty(ref _Tipo, value); }
        public string Estado { get => _Estado; set => SetProperty(ref _Estado, value); }

        /// <summary>
        /// Shows the date as day, abbreviated month and four-digit year, with the month name taken
        /// from the current culture, or the prompt word 'Seleccionar' while no date is chosen.
        /// </summary>
        public string TextoZarpeDesde => ZarpeDesde.HasValue ? ZarpeDesde.Value.ToString("dd/MMM/yyyy") : "Seleccionar";
        public string TextoZarpeHasta => ZarpeHasta.HasValue ? ZarpeHasta.Value.ToString("dd/MMM/yyyy") : "Seleccionar";

        public DateTime? ZarpeDesde
        {
            get => _ZarpeDesde;
            // Passes a callback that raises a change for TextoZarpeDesde, because that computed
            // text has no setter of its own to notify the view.
            set => SetProperty(ref _ZarpeDesde, value, nameof(ZarpeDesde), () => OnPropertyChanged(nameof(this.TextoZarpeDesde)));
        }

        public DateTime? ZarpeHasta
        {
            get => _ZarpeHasta;
            set => SetProperty(ref _ZarpeHasta, value, nameof(ZarpeHasta), () => OnPropertyChanged(nameof(this.TextoZarpeHasta)));
        }
        public ObservableCollection<string> Estados { get => _Estados; set => SetProperty(ref _Estados, value); }
        public ObservableCollection<string> Barcos { get => _Barcos; set => SetProperty(ref _Barcos, value); }
        public ObservableCollection<string> Tipos { get => _Tipos; set => SetProperty(ref _Tipos, value); }
        public ObservableCollection<Empresa> Empresas { get => _Empresas; set => SetProperty(ref _Empresas, value); }
        public ICommand InitFormCommand { get => _InitFormCommand; set => SetProperty(ref _InitFormCommand, value); }
        public ICommand SeleccionarFechaDesde { get => _SeleccionarFechaDesde; set => SetProperty(ref _SeleccionarFechaDesde, value); }
        public ICommand SeleccionarFechaHasta { get => _SeleccionarFechaHasta; set => SetProperty(ref _SeleccionarFechaHasta, value); }
        public ICommand ConfirmarParametrosCommand { get => _ConfirmarParametrosCommand; set => SetProperty(ref _ConfirmarParametrosCommand, value); }

        /// <summary>
        /// Raised by ExecuteConfirmarParametros with a freshly built parameters object; with no
        /// subscribers nothing is raised.
        /// </summary>
        public event EventHandler<ParametrosBusquedaCarga> ParametrosActualizados;

        #endregion
        public FiltrosCargasViewModel(
            IBackgroundProvider BackgroundSvc,
            INavigator NavigatorSvc,
            Acr.UserDialogs.IUserDialogs DialogSvc,
            ICargaBL CargaBL
            ) : base(BackgroundSvc)
        {
            this.NavigatorSvc = NavigatorSvc;
            this.DialogSvc = DialogSvc;
            this.CargaBL = CargaBL;
            // Only Empresas is created here; Estados, Tipos and Barcos stay null until
            // ExecuteInitForm assigns them.
            this.Empresas = new ObservableCollection<Empresa>();
            this.InitFormCommand = new Command(async () => await this.ExecuteInitForm());
            this.SeleccionarFechaHasta = new Command(async () => await this.ExecuteSeleccionarFechaHasta());
            this.SeleccionarFechaDesde = new Command(async () => await this.ExecuteSeleccionarFechaDesde());
            this.ConfirmarParametrosCommand = new Command(ExecuteConfirmarParametros);
        }

        #region Comandos
        private void ExecuteConfirmarParametros()
        {
            // Stays null for no selection or for the 'Todas' entry with id -1, so no company
            // filter is sent; selecting a company with id 7 sends 7.
            int? empresaId = null;

            if(EmpresaSeleccionada != null && EmpresaSeleccionada.EmpresaId != -1)
            {
                empresaId = EmpresaSeleccionada.EmpresaId;
            }

            // Only the ship and company placeholders become null here; Estado and TipoCarga are
            // copied as they stand, and each date is passed on whether or not the other is set.
            ParametrosBusquedaCarga evt = new ParametrosBusquedaCarga()
            {
                Barco = this.Barco != "Todos" ? this.Barco : null,
                Estado = this.Estado,
                LineaNaviera = this.LineaNaviera,
                PuertoDischarge = this.PuertoDischarge,
                PuertoLoading = this.PuertoLoading,
                TipoCarga = this.Tipo,
                Viaje = this.Viaje,
                ZarpeDesde = this.ZarpeDesde,
                ZarpeHasta = this.ZarpeHasta,
                EmpresaId = empresaId
            };
            this.ParametrosActualizados?.Invoke(this, evt);
        }

        private async Task ExecuteSeleccionarFechaDesde()
        {
            var result = await DialogSvc.DatePromptAsync("Fecha Inicial", this.ZarpeDesde);
            // Confirming stores the picked date, while cancelling the prompt clears it rather than
            // keeping the old value, which is how a user removes this bound.
            if (result.Ok)
            {
                this.ZarpeDesde = result.SelectedDate;
            }
            else
            {
                this.ZarpeDesde = null;
            }
        }
        private async Task ExecuteSeleccionarFechaHasta()
        {
            var result = await DialogSvc.DatePromptAsync("Fecha Final", this.ZarpeHasta);
            if (result.Ok)
            {
                this.ZarpeHasta = result.SelectedDate;
            }
            else
            {
                this.ZarpeHasta = null;
            }
        }
        private async Task ExecuteInitForm()
        {
            // Cleared first because ExecuteInitForm can run more than once; the companies are
            // re-added below rather than appended to the old list.
            Empresas.Clear();
            PuertoLoading = Params?.PuertoLoading;
            PuertoDischarge = Params?.PuertoDischarge;
            LineaNaviera = Params?.LineaNaviera;
            Viaje = Params?.Viaje;
            ZarpeDesde = Params?.ZarpeDesde;
            ZarpeHasta = Params?.ZarpeHasta;
            Estados = new ObservableCollection<string>() { "Todos", "Abierto", "Cerrado" };
            if (!string.IsNullOrWhiteSpace(Params?.Estado))
            {
                Estado = Params.Estado;
            }
            else
            {
                Estado = "Todos";
            }

            Tipos = new ObservableCollection<string>() { "Todos", "Vehiculo", "Contenedor", "Carga Suelta" };
            if (!string.IsNullOrWhiteSpace(Params?.TipoCarga))
            {
                Tipo = Params.TipoCarga;
            }
            else
            {
                Tipo = "Todos";
            }

            var barcosRes = await this.CargaBL.ObtenerBarcos();
            if(barcosRes != null)
            {
               var listaBarcos = barcosRes.Select(bar => bar.ToTitleCase()).ToList();
                listaBarcos.Insert(0, "Todos");
                Barcos = new ObservableCollection<string>(listaBarcos);
            }


            var empresasRes = await this.CargaBL.ObtenerEmpresas();
            if(empresasRes != null)
            {
                foreach (var emp in empresasRes)
                {
                    Empresas.Add(emp);
                }
            }
            // The 'Todas' entry is inserted even when no companies come back, so Empresas always
            // holds at least one item and the First call below cannot throw.
            Empresas.Insert(0, new Empresa() { EmpresaId = -1, Nombre = "Todas" });
            if(Params?.EmpresaId != null)
            {
                // Yields null when no loaded company has the stored id, which then falls through
                // to the 'Todas' entry.
                EmpresaSeleccionada = Empresas.Where(emp => emp.EmpresaId == Params.EmpresaId).FirstOrDefault();
            }

            if(EmpresaSeleccionada == null)
            {
                // Picks the 'Todas' entry at index 0 whenever no company is selected at this
                // point.
                EmpresaSeleccionada = Empresas.First();
            }
            if (!string.IsNullOrWhiteSpace(Params?.Barco))
            {
                // Restored exactly as stored, without the title-casing applied to the list entries
                // above.
                Barco = Params.Barco;
            }
            else
            {
                Barco = "Todos";
            }

            return;
        }

        #endregion
        /// <summary>
        /// Only stores the reference; nothing on the form changes until InitFormCommand runs.
        /// </summary>
        public void SetParametrosBusqueda(ParametrosBusquedaCarga Params)
        {
            this.Params = Params;
        }
    }
}
