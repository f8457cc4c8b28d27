/*
 * Result shapes for searches: a list of cargo rows with a total count, plus a slim
 * id-and-identifier shape for OCR matches.
 */
using System;
using System.Collections.Generic;

namespace FileSearch.ModeloAPI
{
    public class ResultadoBusquedaCarga
    {
        public IList<ResultadoBusquedaCargaItem> Cargas { get; set; }
        /// <summary>
        /// Kept apart from the list, so it can exceed Cargas.Count when only a part of the matches
        /// is returned.
        /// </summary>
        public int TotalCargas { get; set; }
    }

    public class ResultadoBusquedaCargaItem
    {
        public int Id { get; set; }
        public string Identificador { get; set; }
        public string Vehiculo { get; set; }
        public string Marca { get; set; }
        public string Modelo { get; set; }
        public string PuertoLoading { get; set; }
        public string PuertoDischarge { get; set; }
        public string LineaNaviera { get; set; }
        public string Barco { get; set; }
        public string Viaje { get; set; }
        public DateTime? FechaZarpe { get; set; }
        public string Estatus { get; set; }
        /// <summary>
        /// A 0 here is the default and cannot be told apart from never set.
        /// </summary>
        public int NumeroArchivos { get; set; }
    }


    public class ResultadoBusquedaOCR
    {
        public int Id { get; set; }
        public string Identificador { get; set; }
    }
}
