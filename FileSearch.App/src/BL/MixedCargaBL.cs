/*
 * Routes load searches and lookups to an online or an offline service according to
 * ConnectionManager.UsarBaseDeDatosLocal(), checked on each call. When a client context exists,
 * Buscar first narrows the filter to the company or licence from Settings, so both sides receive
 * the same restricted parameters. ObtenerBarcos cleans and sorts ship names, and the remaining
 * calls pass results through unchanged.
 */
using FileSearch.App.BL.Interfaces;
using FileSearch.App.BL.Interfaces.Offline;
using FileSearch.App.Helpers;
using FileSearch.ModeloAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FileSearch.App.BL
{
    class MixedCargaBL : ICargaBL
    {
        CargaBL OnlineCargaBL;

        Settings SettingsSvc;

        IOfflineCargaBL OfflineCargaBL;

        IConnectionManager ConnectionManager;

        public MixedCargaBL(CargaBL OnlineCargaBL, Settings SettingsSvc, IOfflineCargaBL OfflineCargaBL, IConnectionManager ConnectionManager)
        {
            this.SettingsSvc = SettingsSvc;
            this.ConnectionManager = ConnectionManager;
            this.OnlineCargaBL = OnlineCargaBL;
            this.OfflineCargaBL = OfflineCargaBL;
        }

        public Task<ResultadoBusquedaCarga> Buscar(string FiltroTexto = null, ParametrosBusquedaCarga FiltroAvanzado = null, int Pagina = 0)
        {
			// The restriction is written to FiltroAvanzado.Clone(), or to a fresh
			// ParametrosBusquedaCarga when no filter is given, never directly to the
			// FiltroAvanzado argument.
			ParametrosBusquedaCarga ParametrosBusquedaFiltradoPorListaEmpresas = FiltroAvanzado?.Clone() ?? new ParametrosBusquedaCarga();
			
			if (SettingsSvc.ContextoCliente != null)
            {
				// EMPRESA permission restricts by company, and any other permission restricts by
				// licence. Only one of the two ids is set, and .Value expects that id to be
				// present in Settings.
				if (SettingsSvc.ContextoCliente.permiso == TipoPermiso.EMPRESA)
				{
					ParametrosBusquedaFiltradoPorListaEmpresas.EmpresaId = SettingsSvc.EmpresaId.Value;
				}
				else
				{
					ParametrosBusquedaFiltradoPorListaEmpresas.LicenciaId = SettingsSvc.LicenciaId.Value;
				}
			}

			if (ConnectionManager.UsarBaseDeDatosLocal())
			{
				// The cast calls the offline object's ICargaBL.Buscar, and throws
				// InvalidCastException if that object does not implement ICargaBL.
				return ((ICargaBL)OfflineCargaBL).Buscar(FiltroTexto, ParametrosBusquedaFiltradoPorListaEmpresas, Pagina);
			}

			return OnlineCargaBL.Buscar(FiltroTexto, ParametrosBusquedaFiltradoPorListaEmpresas, Pagina);
		}

        public Task<IList<ResultadoBusquedaOCR>> BuscarTextoOcr(string TextoOcr)
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                return OfflineCargaBL.BuscarTextoOcr(TextoOcr);
            }

            return OnlineCargaBL.BuscarTextoOcr(TextoOcr);
        }

        public async Task<IList<string>> ObtenerBarcos()
        {
            IList<string> Barcos;
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                Barcos = await OfflineCargaBL.ObtenerBarcos();
            }
            else
            {
                Barcos = await OnlineCargaBL.ObtenerBarcos();
            }
            
            if (Barcos != null)
            {
                // Nulls are dropped, names are trimmed and then sorted, and duplicates stay. For
                // [" Zeta", null, "Alfa "] the result is ["Alfa","Zeta"].
                return Barcos.Where(bar => bar != null).Select(bar => bar.Trim()).OrderBy(bar => bar).ToList();
            }

            // A null source gives an empty list, so callers of this method never receive null.
            return new List<string>();
        }

        public Task<DatosCarga> ObtenerDatosCarga(int CargaId)
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                return OfflineCargaBL.ObtenerDatosCarga(CargaId);
            }

            return OnlineCargaBL.ObtenerDatosCarga(CargaId);
        }

        public Task<IList<Empresa>> ObtenerEmpresas()
        {
            if (ConnectionManager.UsarBaseDeDatosLocal())
            {
                return OfflineCargaBL.ObtenerEmpresas();
            }

            return OnlineCargaBL.ObtenerEmpresas();
        }
    }
}
