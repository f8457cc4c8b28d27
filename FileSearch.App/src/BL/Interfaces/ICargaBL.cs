/*
 * Online cargo queries: a paged search by free text or advanced parameters, each defaulting to
 * none and page 0. It also gives ship and company lists, one cargo's data and an OCR text lookup.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FileSearch.ModeloAPI;

namespace FileSearch.App.BL.Interfaces
{
    public interface ICargaBL
    {
        Task<ResultadoBusquedaCarga> Buscar(string FiltroTexto = null, ParametrosBusquedaCarga FiltroAvanzado = null, int Pagina = 0);
        Task<IList<string>> ObtenerBarcos();
        Task<DatosCarga> ObtenerDatosCarga(int CargaId);
        Task<IList<ResultadoBusquedaOCR>> BuscarTextoOcr(string TextoOcr);
        Task<IList<Empresa>> ObtenerEmpresas();
    }
}
