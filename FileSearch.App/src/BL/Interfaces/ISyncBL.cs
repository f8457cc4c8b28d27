/*
 * Fetches sync data: one page of cargos, and the dropdown lists.
 */
using System.Threading.Tasks;
using FileSearch.ModeloAPI;

namespace FileSearch.App.BL.Interfaces
{
    public interface ISyncBL
    {
        Task<CargasSyncModel> ObtenerCargas(int Pagina);
        Task<DropdownSyncModel> ObtenerDropdowns();
    }
}
