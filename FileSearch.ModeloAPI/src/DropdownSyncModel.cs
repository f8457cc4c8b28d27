/*
 * Groups the lookup lists sent in one exchange: countries, states, cities, companies, permissions,
 * categories and ships. Every list starts as null until the caller assigns it.
 */
using System.Collections.Generic;

namespace FileSearch.ModeloAPI
{
    public class DropdownSyncModel
    {
        public IList<ModeloPais> Paises { get; set;}
        public IList<ModeloEstado> Estados { get; set; }
        public IList<ModeloCiudad> Ciudades { get; set; }
        public IList<Empresa> Empresas { get; set; }
        public IList<EmpresaExterna> EmpresasExternas { get; set; }
        public IList<PermisosUsuario> Permisos { get; set; }
        public IList<string> Categorias { get; set; }
        public IList<string> Barcos { get; set; }
        /// <summary>
        /// Carries ship names together with company and licence ids, while Barcos holds bare names
        /// only.
        /// </summary>
        public IList<ModeloBarco> ModelosBarcos { get; set; }
    }

    public class ModeloEstado
    {
        public string CodigoISOPais { get; set; }
        public string Nombre { get; set; }
    }

    public class ModeloCiudad
    {
        public string CodigoISOPais { get; set; }
        /// <summary>
        /// A city is tied to its state by country code plus state name, so both strings must match
        /// exactly.
        /// </summary>
        public string NombreEstado { get; set; }
        public string Nombre { get; set; }
    }

    public class ModeloBarco
    {
        public int? EmpresaExternaId { get; set; }
        public int? LicenciaId { get; set; }
        public string Nombre { get; set; }
    }
}
