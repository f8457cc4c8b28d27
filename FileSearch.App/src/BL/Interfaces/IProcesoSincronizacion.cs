/*
 * Runs a sync that reports progress and returns a flag with a message.
 */
using System;
using System.Threading.Tasks;

namespace FileSearch.App.BL.Interfaces
{
    public interface IProcesoSincronizacion
    {
        Task<Tuple<bool, string>> EjecutarProceso(IProgress<ProgresoSincronizacion> ProgressReporter);
    }
}
