/*
 * Shows one load's data as label and value pairs. SetCargaId stores the id and calls RefreshData,
 * which fetches from the load service only when the id differs from the one last shown. A null
 * answer clears the pairs and the remembered id and shows an error toast. Tapping a row toasts its
 * pair.
 */
using Acr.UserDialogs;
using FileSearch.App.BL.Interfaces;
using FileSearch.ModeloAPI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
	public class CargaDatosViewModel : BaseMelritorViewModel
	{
		#region Eventos

		#endregion
		#region Propiedades 
		private Command<ItemTappedEventArgs> _ItemTappedCommand;
		public Command<ItemTappedEventArgs> ItemTappedCommand
		{
			get { return _ItemTappedCommand; }
			set { SetProperty(ref _ItemTappedCommand, value); }
		}

		private Dictionary<string, string> _DatosCarga;
		public Dictionary<string, string> DatosCarga
		{
			get { return _DatosCarga; }
			set { SetProperty(ref _DatosCarga, value); }
		}
		#endregion

		#region Constructores
		public CargaDatosViewModel(IBackgroundProvider BackgroundSvc, ICargaBL CargaBL, IUserDialogs DialogSvc) : base(BackgroundSvc)
		{
			this.CargaBL = CargaBL;
			this.DialogSvc = DialogSvc;
			ItemTappedCommand = new Command<ItemTappedEventArgs>(args=> ExecuteItemTapped(args));
		}
		#endregion
		#region Variables
		ICargaBL CargaBL;
		IUserDialogs DialogSvc;
		/// <summary>
		/// Holds the Id the service returned for the data now shown. The skip in RefreshData only
		/// works when that Id equals the requested one.
		/// </summary>
		int? IdDatosActuales;
		int? CargaId;
		#endregion
		#region Métodos de inicialización 
		#endregion
		#region Métodos auxiliares 
		/// <summary>
		/// Null arguments and items that are not string pairs are ignored.
		/// </summary>
		private void ExecuteItemTapped(ItemTappedEventArgs args)
		{
			if (args?.Item is KeyValuePair<string, string>)
			{
				var item = (KeyValuePair<string, string>)args?.Item;
				var texto = $"{item.Key}: {item.Value}";
				DialogSvc.Toast(texto);
			}
		}

		private async Task RefreshData()
		{
			// For example, SetCargaId(7) called twice, with the service returning Id 7, fetches
			// once; the second call finds IdDatosActuales equal to 7 and returns.
			if(CargaId.HasValue && CargaId != IdDatosActuales)
			{
				var datosCarga = await CargaBL.ObtenerDatosCarga(CargaId.Value);

				if(datosCarga == null)
				{
					// Forgetting the id lets a later call with the same id try again.
					DatosCarga = null;
					IdDatosActuales = null;
					DialogSvc.Toast("Hubo un error al obtener los datos");
					return;
				}

				// A missing departure date shows as an empty string.
				DatosCarga = new Dictionary<string, string>
				{
					{"Identificador", datosCarga.Identificador },
					{"Empresa (s)", datosCarga.Empresa },
					{"Vehículo", datosCarga.Vehiculo },
					{"Marca", datosCarga.Marca },
					{"Modelo", datosCarga.Modelo },
					{"Origen", datosCarga.PuertoLoading},
					{"Destino", datosCarga.PuertoDischarge},
					{"Linea Naviera", datosCarga.LineaNaviera },
					{"Barco", datosCarga.Barco},
					{"Viaje", datosCarga.Viaje },
					{"Fecha de Zarpe", datosCarga.FechaZarpe.HasValue ? datosCarga.FechaZarpe.Value.ToString("dd/MMM/yyyy") : "" },
					{"Estatus", datosCarga.Estatus }
				};

				IdDatosActuales = datosCarga.Id;
			}
		}
		#endregion
		public async Task SetCargaId(int CargaId)
		{
			this.CargaId = CargaId;
			await RefreshData();
		}
	}
}
