/*
 * Turns one cargo search result into a display row. The constructor formats the identifier, port,
 * departure date and brand into ready-made strings, and copies the file count and id. Two commands
 * reuse the stored CargaId and Identificador: one opens the cargo's detail tabs and the other
 * opens the upload modal, both through the injected navigator. Only the two-argument constructor
 * sets that navigator.
 */
using FileSearch.ModeloAPI;
using MvvmHelpers;
using Valrotra.XamSupport;
using Valrotra.XamSupport.Extensions;
using System.Windows.Input;
using System.Threading.Tasks;

namespace FileSearch.App.ViewModels
{
    public class CargaItemViewModel : ObservableObject 
	{
		ICommand _AbrirDetalles;
        public ICommand AbrirDetalles
		{
			get { return _AbrirDetalles; }
			set	{ SetProperty(ref _AbrirDetalles, value, nameof(AbrirDetalles)); }
		}

        ICommand _SubirArchivo;
        public ICommand SubirArchivo
		{
			get { return _SubirArchivo; }
			set	{ SetProperty(ref _SubirArchivo, value, nameof(SubirArchivo)); }
		}

        public string Identificador { get; set; }
        public string PuertoLoad { get; set; }
        public string FechaYMarca { get; set; }
        public int NumeroArchivos { get; set; }
        public int CargaId { get; set; }
        INavigator NavigatorSvc;

        public CargaItemViewModel(INavigator NavigatorSvc, ResultadoBusquedaCargaItem carga)
        {
            this.NavigatorSvc = NavigatorSvc;

            // A missing departure date gives "Zarpe: Sin Fecha". The MMM pattern writes the month
            // as the current culture's abbreviated name.
            var fechaTexto = "Zarpe: " + (carga.FechaZarpe?.ToString("d/MMM/yyyy") ?? "Sin Fecha");

            var marca = "";

            AbrirDetalles = new Xamarin.Forms.Command(async () => await ExecuteAbrirDetalles());

            SubirArchivo = new Xamarin.Forms.Command(async () => await ExecuteSubirArchivo());

            CargaId = carga.Id;

            // GetValueOrDefault supplies "Sin Identificador" when the result has no identifier.
            // The port text falls back to "Sin Puerto" and is title-cased after "Origen: ".
            Identificador = carga.Identificador.GetValueOrDefault("Sin Identificador");
            PuertoLoad = "Origen: " + carga.PuertoLoading.GetValueOrDefault("Sin Puerto").ToTitleCase();

            // A blank brand and a blank model together give "Sin Marca". When only the model is
            // null, it shows as "N/A" after the brand.
            if (string.IsNullOrWhiteSpace(carga.Marca) && string.IsNullOrWhiteSpace(carga.Modelo))
                marca = "Sin Marca";
            else
                marca = $"Marca: {carga.Marca.ToTitleCase() ?? "N/A"} {carga.Modelo ?? "N/A"}";
            // The two parts are joined with " - ", for example "Zarpe: Sin Fecha - Sin Marca".
            FechaYMarca = $"{fechaTexto} - {marca}";

			NumeroArchivos = carga.NumeroArchivos;
        }

        /// <summary>
        /// Parameterless constructor leaves the navigator and both commands null.
        /// </summary>
        public CargaItemViewModel() {
        }

        /// <summary>
        /// Pushes the detail tabs; the callback hands the new view model this cargo's id and
        /// identifier.
        /// </summary>
        async Task ExecuteAbrirDetalles() {
            await NavigatorSvc.PushAsync((CargaTabViewModel vm) => {
                vm.SetCargaId(CargaId, Identificador);
            });
        }

        /// <summary>
        /// Opens the upload screen modally, preset with this cargo's id and identifier.
        /// </summary>
        async Task ExecuteSubirArchivo() {
            await NavigatorSvc.PushModalAsync((SubirArchivoViewModel vm) => {
                vm.SetCarga(CargaId, Identificador);
            });
        }
    }
}
