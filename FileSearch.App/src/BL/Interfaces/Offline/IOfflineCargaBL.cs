/*
 * Local-database side of cargo data: Actualizar methods store synced cargos, ships and companies,
 * and a count tells how many cargos are stored. The read methods match the online cargo queries
 * except the paged search.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FileSearch.ModeloAPI;

namespace FileSearch.App.BL.Interfaces.Offline
{
    public interface IOfflineCargaBL
    {
        Task<bool> ActualizarCargasOffline(IList<DatosCarga> Cargas);
        Task<bool> ActualizarBarcosOffline(IList<ModeloBarco> Barcos);
        Task<bool> ActualizarEmpresasOffline(IList<Empresa> Empresas);
        Task<int> ObtenerTotalCargasOffline();

        Task<IList<string>> ObtenerBarcos();
        Task<DatosCarga> ObtenerDatosCarga(int CargaId);
        Task<IList<ResultadoBusquedaOCR>> BuscarTextoOcr(string TextoOcr);
        Task<IList<Empresa>> ObtenerEmpresas();
    }
}
