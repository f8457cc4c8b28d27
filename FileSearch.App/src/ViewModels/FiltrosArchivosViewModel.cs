/*
 * Holds the state of a file search filter form: option lists for format, category, country, state
 * and city, the choice made in each, and a free file name and location. SetParametros stores
 * earlier search parameters, and InitFormCommand then fills the lists, mostly through IArchivoBL,
 * restoring those choices or taking each list's first entry. Picking a country reloads its states
 * and picking a state reloads its cities, clearing the levels below; the EstaInicializando flag
 * turns these cascades off while the form is being filled. ConfirmarParametrosCommand packs the
 * current choices into a new ParametrosBusquedaArchivo and raises ParametrosActualizados with it.
 */
using FileSearch.App.BL.Interfaces;
using FileSearch.ModeloAPI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
    public class FiltrosArchivosViewModel : BaseMelritorViewModel
    {
        #region Campos

        private ObservableCollection<string> _Ciudades;
        private ObservableCollection<string> _Estados;
        private ObservableCollection<string> _Paises;
        private ObservableCollection<string> _Formatos;
        private ObservableCollection<string> _Categorias;

        private string _Ciudad;
        private string _Estado;
        private string _Pais;
        private string _Ubicacion;
        private string _Formato;

        private string _Categoria;
        private string _NombreArchivo;

        private ICommand _InitFormCommand;
        private ICommand _ConfirmarParametrosCommand;

        private IArchivoBL ArchivoBL;
        /// <summary>
        /// Earlier search parameters given through SetParametros; ExecuteInitForm reads them to
        /// restore the form, and null means every field falls back to its default.
        /// </summary>
        private ParametrosBusquedaArchivo Parametros;
        /// <summary>
        /// Full country records from ObtenerPaises; the UI lists only names, so the selected name
        /// is looked up here to get the CodigoISO that the state and city requests need.
        /// </summary>
        private IList<ModeloPais> ModelosPaises;

        /// <summary>
        /// Poor man's async lock
        /// </summary>
        private bool EstaInicializando;

        #endregion Campos

        #region Eventos

        /// <summary>
        /// Raised only by ExecuteConfirmarParametros, each time with a newly built parameters
        /// object.
        /// </summary>
        public event EventHandler<ParametrosBusquedaArchivo> ParametrosActualizados;

        #endregion Eventos

        #region Constructor

        public FiltrosArchivosViewModel(IBackgroundProvider BackgroundSvc, IArchivoBL ArchivoBL) : base(BackgroundSvc)
        {
            this.ArchivoBL = ArchivoBL;

            // The async init method is wrapped so the command can start it; its EstaInicializando
            // check rejects a second start while the first is still awaiting.
            InitFormCommand = new Command(async () => await ExecuteInitForm());

            ConfirmarParametrosCommand = new Command(ExecuteConfirmarParametros);
        }

        #endregion Constructor

        #region Propiedades

        /// <summary>
        /// Lista de ciudades seleccionables.
        /// </summary>
        public ObservableCollection<string> Ciudades
        {
            get { return _Ciudades; }
            set { SetProperty(ref _Ciudades, value); }
        }

        /// <summary>
        /// Lista de estados seleccionables.
        /// </summary>
        public ObservableCollection<string> Estados
        {
            get { return _Estados; }
            set { SetProperty(ref _Estados, value); }
        }

        /// <summary>
        /// Lista de paises seleccionables.
        /// </summary>
        public ObservableCollection<string> Paises
        {
            get { return _Paises; }
            set { SetProperty(ref _Paises, value); }
        }

        /// <summary>
        /// Lista de formatos de archivo admitidos.
        /// </summary>
        public ObservableCollection<string> Formatos
        {
            get { return _Formatos; }
            set { SetProperty(ref _Formatos, value); }
        }

        /// <summary>
        /// Lista de categorias seleccionables.
        /// </summary>
        public ObservableCollection<string> Categorias
        {
            get { return _Categorias; }
            set { SetProperty(ref _Categorias, value); }
        }

        /// <summary>
        /// Ciudad segun la UI.
        /// </summary>
        public string Ciudad
        {
            get { return _Ciudad; }
            set { SetProperty(ref _Ciudad, value); }
        }

        /// <summary>
        /// Estado segun la UI.
        /// </summary>
        public string Estado
        {
            get { return _Estado; }
            set
            {
                // Handing CargarCiudades to SetProperty ties the city list to the chosen state;
                // CargarCiudades does nothing while EstaInicializando is set.
                SetProperty(ref _Estado, value, async () => await CargarCiudades());
            }
        }

        /// <summary>
        /// País segun la UI.
        /// </summary>
        public string Pais
        {
            get { return _Pais; }
            set
            {
                // Handing CargarEstados to SetProperty ties the state list to the chosen country;
                // CargarEstados does nothing while EstaInicializando is set.
                SetProperty(ref _Pais, value, async () => await CargarEstados());
            }
        }

        /// <summary>
        /// String crudo de la ubicacion.
        /// </summary>
        public string Ubicacion
        {
            get { return _Ubicacion; }
            set { SetProperty(ref _Ubicacion, value); }
        }

        /// <summary>
        /// Formato de archivo segun la UI.
        /// </summary>
        public string Formato
        {
            get { return _Formato; }
            set { SetProperty(ref _Formato, value); }
        }

        /// <summary>
        /// Categoria segun la UI.
        /// </summary>
        public string Categoria
        {
            get { return _Categoria; }
            set { SetProperty(ref _Categoria, value); }
        }

        /// <summary>
        /// Nombre segun la UI.
        /// </summary>
        public string NombreArchivo
        {
            get { return _NombreArchivo; }
            set { SetProperty(ref _NombreArchivo, value); }
        }

        /// <summary>
        /// Comando en ejecución cuando se inicializa la vista.
        /// </summary>
        public ICommand InitFormCommand
        {
            get { return _InitFormCommand; }
            set { SetProperty(ref _InitFormCommand, value); }
        }

        /// <summary>
        /// Comando con el que se confirman los parámetros seleccionados.
        /// </summary>
        public ICommand ConfirmarParametrosCommand
        {
            get { return _ConfirmarParametrosCommand; }
            set { SetProperty(ref _ConfirmarParametrosCommand, value); }
        }

        #endregion Propiedades

        #region Comandos

        /// <summary>
        /// Fills country, then state, then city, each only when the level above holds a real
        /// choice, because states need the country's CodigoISO and cities need both that code and
        /// the state name.
        /// </summary>
        private async Task ExecuteInitForm()
        {
            if (!EstaInicializando)
            {
                EstaInicializando = true;

                NombreArchivo = Parametros?.NombreArchivo;

                Formatos = new ObservableCollection<string>() { "Seleccionar", "Imagen", "Documento", "Video" };
                // Example: with no saved parameters, or a saved Formato of null, Formato becomes
                // "Seleccionar", the first entry.
                Formato = Parametros?.Formato ?? Formatos.First();

                Ubicacion = Parametros?.Ubicacion;

                // A null result leaves the previous Categorias and Categoria untouched.
                IList<string> Categorias = await ArchivoBL.ObtenerCategorias();
                if (Categorias != null)
                {
                    this.Categorias = new ObservableCollection<string>(Categorias);
                    Categoria = Parametros?.Categoria ?? this.Categorias?.FirstOrDefault();
                }

                ModelosPaises = await ArchivoBL.ObtenerPaises();
                if (this.ModelosPaises != null)
                {
                    Paises = new ObservableCollection<string>(ModelosPaises.Select(ps => ps.Nombre));
                    // Since EstaInicializando is set, this assignment does not start
                    // CargarEstados, so states and the saved Estado are not wiped before they are
                    // loaded below.
                    this.Pais = Parametros?.Pais ?? this.Paises?.FirstOrDefault();
                }

                // An empty country, the placeholder and a saved country missing from the list all
                // mean no country, so no states are requested; a duplicate name takes the first.
                var modeloPais = ModelosPaises?.FirstOrDefault(ps => ps.Nombre == Pais);
                if (!String.IsNullOrWhiteSpace(Pais) && Pais != "Seleccionar" && modeloPais != null)
                {
                    IList<string> Estados = await ArchivoBL.ObtenerEstados(modeloPais.CodigoISO);
                    if (Estados != null)
                    {
                        this.Estados = new ObservableCollection<string>(Estados);
                        // As with Pais, this does not start CargarCiudades during initialization;
                        // the cities are loaded just below with the saved Ciudad.
                        this.Estado = Parametros?.Estado ?? this.Estados?.FirstOrDefault();
                    }

                    if (!String.IsNullOrWhiteSpace(Estado) && Estado != "Seleccionar")
                    {
                        // Estado here is the saved or first state, or, if ObtenerEstados returned
                        // null, whatever Estado held before.
                        IList<string> Ciudades = await ArchivoBL.ObtenerCiudades(modeloPais.CodigoISO, Estado);
                        if (Ciudades != null)
                        {
                            this.Ciudades = new ObservableCollection<string>(Ciudades);
                            this.Ciudad = Parametros?.Ciudad ?? this.Ciudades?.FirstOrDefault();
                        }
                    }
                }

                // Cleared only after every await has finished, so from here on the user's country
                // and state changes start the cascades again.
                EstaInicializando = false;
            }
        }

        /// <summary>
        /// Example: a category of "Sin Especificar" is sent as null; every other field, the
        /// "Seleccionar" placeholder included, goes out exactly as shown in the form.
        /// </summary>
        private void ExecuteConfirmarParametros()
        {
            ParametrosBusquedaArchivo NuevosParametros = new ParametrosBusquedaArchivo()
            {
                Categoria = Categoria != "Sin Especificar" ? Categoria : null,
                Ciudad = Ciudad,
                Estado = Estado,
                Formato = Formato,
                NombreArchivo = NombreArchivo,
                Pais = Pais,
                Ubicacion = Ubicacion
            };

            // With no handler attached the new parameters are simply dropped.
            ParametrosActualizados?.Invoke(this, NuevosParametros);
        }

        /// <summary>
        /// Clears the city list and choice first, so cities of the previous state never stay on
        /// screen while the request runs; an empty state or the placeholder stops after this reset.
        /// </summary>
        private async Task CargarCiudades()
        {
            if(!EstaInicializando)
            {
                Ciudades = null;
                Ciudad = null;

                if (!String.IsNullOrWhiteSpace(Estado) && Estado != "Seleccionar")
                {
                    var EstadoConsultado = Estado;
                    // The ISO code comes from the country currently named in Pais, matched by
                    // exact name in ModelosPaises.
                    IList<string> Ciudades = await ArchivoBL.ObtenerCiudades(ModelosPaises.Single(ps => ps.Nombre == Pais).CodigoISO, Estado);
                    // The cities of a state chosen before the current one are dropped.
                    if (Ciudades != null && EstadoConsultado == Estado)
                    {
                        this.Ciudades = new ObservableCollection<string>(Ciudades);
                        // After a user change the city starts at the placeholder, unlike
                        // initialization, which takes the saved or first city.
                        this.Ciudad = "Seleccionar";
                    }
                }
            }
        }

        /// <summary>
        /// Clears states and cities together, because both belong to the previous country, then
        /// loads the new country's states unless Pais is empty or the placeholder.
        /// </summary>
        private async Task CargarEstados()
        {
            if(!EstaInicializando)
            {
                Estados = null;
                Estado = null;
                
                Ciudades = null;
                Ciudad = null;

                if (!String.IsNullOrWhiteSpace(Pais) && Pais != "Seleccionar")
                {
                    var PaisConsultado = Pais;
                    IList<string> Estados = await ArchivoBL.ObtenerEstados(ModelosPaises.Single(ps => ps.Nombre == Pais).CodigoISO);
                    // The states of a country chosen before the current one are dropped.
                    if (Estados != null && PaisConsultado == Pais)
                    {
                        this.Estados = new ObservableCollection<string>(Estados);
                        // With the placeholder as Estado, the state check in CargarCiudades makes
                        // no city request.
                        this.Estado = "Seleccionar";
                    }
                }
            }
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Must be called before InitFormCommand runs for the saved choices to be restored; the
        /// object is only read here, never changed.
        /// </summary>
        public void SetParametros(ParametrosBusquedaArchivo Parametros)
        {
            this.Parametros = Parametros;
        }
        #endregion Metodos
    }
}
