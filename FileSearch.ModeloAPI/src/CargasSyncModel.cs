/*
 * Plain data carriers with no logic: CargasSyncModel holds a list of DatosCarga records plus a
 * page total, and each DatosCarga can hold EmpresaExterna entries. No property has an initializer,
 * so lists start as null and whoever builds an object must set them.
 */
using System.Collections.Generic;

namespace FileSearch.ModeloAPI
{
    public class CargasSyncModel
    {
        public IList<DatosCarga> Cargas { get; set; }
        /// <summary>
        /// A plain int, so it reads 0 when never set, the same as an empty result.
        /// </summary>
        public int TotalPaginas { get; set; }
    }

    public class DatosArchivo
    {
        public int ArchivoId { get; set; }
        public string Categoria { get; set; }
        public string Pais { get; set; }
        public string Estado { get; set; }
        public string Ciudad { get; set; }
        public string Ubicacion { get; set; }
        public string Formato { get; set; }
        public System.DateTime? FechaCaptura { get; set; }
        public string Autor { get; set; }
        public string Tamano { get; set; }
        public string Comentarios { get; set; }
        public string ThumbnailUrl { get; set; }
        public string FileUrl { get; set; }
        public string FileName { get; set; }
    }

    public class DatosCarga
    {
        public int Id { get; set; }
        /// <summary>
        /// Stored alongside the single Empresa string, and nothing here keeps the two in agreement.
        /// </summary>
        public IList<EmpresaExterna> Empresas { get; set; }
        public string Empresa { get; set; }
        public string Identificador { get; set; }
        public string Vehiculo { get; set; }
        public string Marca { get; set; }
        public string Modelo { get; set; }
        public string PuertoLoading { get; set; }
        public string PuertoDischarge { get; set; }
        public string LineaNaviera { get; set; }
        public string Barco { get; set; }
        public string Viaje { get; set; }
        public System.DateTime? FechaZarpe { get; set; }
        public string Estatus { get; set; }
    }

    public class EmpresaExterna
    {
        /// <summary>
        /// Both ids are nullable, unlike Empresa.EmpresaId, so an entry may carry only a name.
        /// </summary>
        public int? EmpresaExternaId { get; set; }
        public int? LicenciaId { get; set; }
        public string Nombre { get; set; }
    }

    public class Empresa
    {
        public int EmpresaId { get; set; }
        public int? LicenciaId { get; set; }
        public string Nombre { get; set; }
    }
}
