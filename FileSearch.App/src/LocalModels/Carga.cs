/*
 * Local table row describing one load by vehicle, ports, shipping line, ship, voyage and status.
 * Id is supplied by the caller and is not generated, and FechaZarpe may be null.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace FileSearch.App.LocalModels
{
    [Table("Carga")]
    class Carga
    {
        [PrimaryKey]
        public int Id { get; set; }
        public String Empresa { get; set; }
        public String Identificador { get; set; }
        public String Vehiculo { get; set; }
        public String Marca { get; set; }
        public String Modelo { get; set; }
        public String PuertoLoading { get; set; }
        public String PuertoDischarge { get; set; }
        public String LineaNaviera { get; set; }
        public String Barco { get; set; }
        public String Viaje { get; set; }
        public DateTime? FechaZarpe { get; set; }
        public String Estatus { get; set; }
        /// <summary>
        /// Not stored as a column. SQLiteNetExtensions fills it from CargaTieneEmpresa rows whose
        /// CargaId equals this Id when children are loaded.
        /// </summary>
        [OneToMany]
        public List<CargaTieneEmpresa> Empresas { get; set; }
    }
}
