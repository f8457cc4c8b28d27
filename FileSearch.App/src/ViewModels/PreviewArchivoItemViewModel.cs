/*
 * Wraps one file preview result for a list cell. The constructor turns its category, place and
 * capture date into display strings, and the raw result stays available in Archivo.
 */
using FileSearch.ModeloAPI;
using MvvmHelpers;
using Valrotra.XamSupport;
using Valrotra.XamSupport.Extensions;

namespace FileSearch.App.ViewModels
{
	public class PreviewArchivoItemViewModel : ObservableObject
	{
		string _Categoria;
		public string Categoria
		{
			get { return _Categoria; }
			set { SetProperty(ref _Categoria, value, nameof(Categoria)); }
		}

		string _FechaCaptura;
		public string FechaCaptura
		{
			get { return _FechaCaptura; }
			set { SetProperty(ref _FechaCaptura, value, nameof(FechaCaptura)); }
		}

		string _Ubicacion;
		public string Ubicacion
		{
			get { return _Ubicacion; }
			set { SetProperty(ref _Ubicacion, value, nameof(Ubicacion)); }
		}

		string _ThumbnailUrl;
		public string ThumbnailUrl
		{
			get { return _ThumbnailUrl; }
			set { SetProperty(ref _ThumbnailUrl, value, nameof(ThumbnailUrl)); }
		}

		public ResultadoPreviewArchivoItem Archivo { get; set; }
		INavigator NavigatorSvc;


		public PreviewArchivoItemViewModel(INavigator NavigatorSvc, ResultadoPreviewArchivoItem Archivo)
        {
            this.Archivo = Archivo;
            this.NavigatorSvc = NavigatorSvc;

            // The category is title-cased, and the thumbnail address is copied unchanged.
            this.Categoria = Archivo.Categoria.ToTitleCase();
            this.ThumbnailUrl = Archivo.ThumbnailUrl;

            // A blank place gives "Sin Lugar de Captura". Otherwise the place is title-cased after
            // "Lugar Captura: ".
            if (!string.IsNullOrWhiteSpace(Archivo.Ubicacion))
                this.Ubicacion = string.Format("Lugar Captura: {0}", Archivo.Ubicacion.ToTitleCase());
            else
                this.Ubicacion = "Sin Lugar de Captura";

            // The date is written as day, abbreviated month and four-digit year after "Capturado:
            // ". A null date gives "Sin fecha de captura".
            if(Archivo.FechaCaptura != null)
                this.FechaCaptura = string.Format("Capturado: {0:d/MMM/yyyy}", Archivo.FechaCaptura);
            else
                this.FechaCaptura = "Sin fecha de captura";
        }
	}
}
