/*
 * Holds one progress snapshot of the sync process: how many tasks are done, how many there are in
 * total, and a label for the current one. The percentage is derived from the two counts.
 */
namespace FileSearch.App.BL.Interfaces
{
    public class ProgresoSincronizacion
    {
        /// <summary>
        /// The percentage is truncated toward zero, so 2 of 3 tasks gives 66. A TotalTareas of zero
        /// or below returns 0 instead of dividing. Nothing clamps the result, so TareasCompletas
        /// above TotalTareas gives more than 100.
        /// </summary>
        public int PorcentajeAvance
        {
            get
            {
                if (TotalTareas > 0)
                {
                    return (int)(((float)TareasCompletas / (float)TotalTareas) * 100);
                }
                else
                {
                    return 0;
                }
            }
        }

        public int TareasCompletas { get; set; }
        public int TotalTareas { get; set; }
        public string TareaActual { get; set; }

        public ProgresoSincronizacion(int TareasCompletas, int TotalTareas, string TareaActual)
        {
            this.TareaActual = TareaActual;
            this.TareasCompletas = TareasCompletas;
            this.TotalTareas = TotalTareas;
        }
    }
}
