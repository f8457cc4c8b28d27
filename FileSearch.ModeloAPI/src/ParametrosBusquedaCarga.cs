/*
 * Filter values for a cargo search, where a null field applies no limit.
 */
using System;

namespace FileSearch.ModeloAPI
{
    public class ParametrosBusquedaCarga
    {
        public DateTime? ZarpeDesde { get; set; }
        public DateTime? ZarpeHasta { get; set; }
        public string Estado { get; set; }
        public string TipoCarga { get; set; }
        public string PuertoLoading { get; set; }
        public string PuertoDischarge { get; set; }
        public string LineaNaviera { get; set; }
        public string Barco { get; set; }
        public string Viaje { get; set; }
        public int? EmpresaId { get; set; }
        public int? LicenciaId { get; set; }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, but since every field is a nullable value or an
        /// immutable string, edits to the copy never reach the original.
        /// </summary>
        public ParametrosBusquedaCarga Clone()
        {
            return MemberwiseClone() as ParametrosBusquedaCarga;
        }
    }
}
