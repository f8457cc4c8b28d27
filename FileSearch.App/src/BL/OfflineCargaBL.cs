/*
 * Keeps a local SQLite copy of ships, cargo records, companies and cargo–company links, and
 * answers searches against that copy. The Actualizar methods map server-side models to local rows
 * and pass them to SQLiteHelpers, returning its success flag. Buscar builds a LinqKit predicate
 * that SQLite evaluates, then filters the loaded rows by company and license in memory and cuts
 * out one page. Ship and company lists are scoped by the client context read from Settings: none,
 * company permission, or otherwise license. BuscarTextoOcr ranks every stored identifier by
 * Levenshtein similarity to a scanned text.
 */
using FileSearch.App.BL.Interfaces;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;
using SimMetrics.Net.Metric;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FileSearch.App.BL.Interfaces.Offline;
using SQLite;
using LinqKit;
using SQLiteNetExtensionsAsync.Extensions;
using FileSearch.App.Helpers;
using FileSearch.App.BL.Model;

namespace FileSearch.App.BL
{
    class OfflineCargaBL : IOfflineCargaBL, ICargaBL
    {
        private SQLiteAsyncConnection SQLClient;
        private Settings SettingsSvc;

        /// <summary>
        /// Page size for Buscar: page 0 covers matches 0–99, and page 2 skips 200 and takes up to
        /// 100.
        /// </summary>
        private const int CargasPorPagina = 100;

        public OfflineCargaBL(SQLiteAsyncConnection SQLClient, Settings SettingsSvc)
        {
            this.SettingsSvc = SettingsSvc;
            this.SQLClient = SQLClient;
        }

        /// <summary>
        /// Each API ship becomes one local row, with EmpresaExternaId stored as EmpresaId; the
        /// helper's bool result is returned unchanged.
        /// </summary>
        public Task<bool> ActualizarBarcosOffline(IList<ModeloBarco> Barcos)
        {
            var barcos = Barcos.Select(bar => new Barco
            {
                Nombre = bar.Nombre,
                EmpresaId = bar.EmpresaExternaId,
                LicenciaId = bar.LicenciaId
            }).ToList();

            return SQLiteHelpers.DeleteAndFillTable(SQLClient, barcos);
        }

        /// <summary>
        /// Cargo rows go through UpdateTable, matched by Id, while the cargo–company link rows go
        /// through DeleteAndFillTable.
        /// </summary>
        public async Task<bool> ActualizarCargasOffline(IList<DatosCarga> Cargas)
        {
            var registrosCargas = Cargas.Select(car => ConvertirModeloARegistroDB(car)).ToList();

            // One link row per cargo and company pair: a cargo with two companies gives two rows,
            // one with an empty Empresas list gives none, and a null Empresas list makes
            // SelectMany throw.
            var registrosCargasTienenEmpresa = Cargas.SelectMany(car => car.Empresas, (car, emp) => new CargaTieneEmpresa
            {
                CargaId = car.Id,
                LicenciaId = emp.LicenciaId,
                EmpresaId = emp.EmpresaExternaId
            }).ToList();

            // The non-short-circuit & runs both awaits even when the first returns false; the
            // result is true only if both helpers return true.
            return await SQLiteHelpers.UpdateTable(SQLClient, registrosCargas, (car1, car2) => car1.Id == car2.Id)
                & await SQLiteHelpers.DeleteAndFillTable(SQLClient, registrosCargasTienenEmpresa);
        }

        /// <summary>
        /// Text words are ORed across nine fields, the advanced filter's filled fields are ANDed,
        /// and both groups are ANDed together before the query runs.
        /// </summary>
        public async Task<ResultadoBusquedaCarga> Buscar(string FiltroTexto = null, ParametrosBusquedaCarga FiltroAvanzado = null, int Pagina = 0)
        {
            var Resultado = new ResultadoBusquedaCarga();

            ExpressionStarter<Carga> Predicado = PredicateBuilder.New<Carga>();

            if (!String.IsNullOrWhiteSpace(FiltroTexto))
            {
                // Only spaces separate words, and empty entries are dropped, so "  abc  12 " gives
                // the two words "abc" and "12".
                var Palabras = FiltroTexto.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                ExpressionStarter<Carga> PredicadoTextoBusqueda = PredicateBuilder.New<Carga>();

                foreach (var palabra in Palabras)
                {
                    // The word and the stored field are both lowered, so the match ignores case.
                    string palabraTemp = palabra.ToLowerInvariant();

                    // Every word adds nine alternatives, so "abc 12" yields eighteen; a cargo
                    // matches if any of those fields contains either word.
                    PredicadoTextoBusqueda = PredicadoTextoBusqueda.Or(car => car.Identificador.ToLower().Contains(palabraTemp));
                    PredicadoTextoBusqueda = PredicadoTextoBusqueda.Or(car => car.Barco.ToLower().Contains(palabraTemp));
                    PredicadoTextoBusqueda = PredicadoTextoBusqueda.Or(car => car.Vehiculo.ToLower().Contains(palabraTemp));
                    PredicadoTextoBusqueda = PredicadoTextoBusqueda.Or(car => car.Marca.ToLower().Contains(palabraTemp));
                    PredicadoTextoBusqueda = PredicadoTextoBusqueda.Or(car => car.Modelo.ToLower().Contains(palabraTemp));
                    PredicadoTextoBusqueda = PredicadoTextoBusqueda.Or(car => car.LineaNaviera.ToLower().Contains(palabraTemp));
                    PredicadoTextoBusqueda = PredicadoTextoBusqueda.Or(car => car.Viaje.ToLower().Contains(palabraTemp));
                    PredicadoTextoBusqueda = PredicadoTextoBusqueda.Or(car => car.PuertoDischarge.ToLower().Contains(palabraTemp));
                    PredicadoTextoBusqueda = PredicadoTextoBusqueda.Or(car => car.PuertoLoading.ToLower().Contains(palabraTemp));
                }

                Predicado = Predicado.And(PredicadoTextoBusqueda);
            }

            if (FiltroAvanzado != null)
            {
                // Values are lowered and trimmed once here so that each clause below compares
                // against an already normalized string.
                string PuertoLoading = FiltroAvanzado.PuertoLoading?.ToLower()?.Trim();
                string PuertoDischarge = FiltroAvanzado.PuertoDischarge?.ToLower()?.Trim();
                string LineaNaviera = FiltroAvanzado.LineaNaviera?.ToLower()?.Trim();
                string Barco = FiltroAvanzado.Barco?.ToLower()?.Trim();
                string Viaje = FiltroAvanzado.Viaje?.ToLower()?.Trim();
                string TipoCarga = FiltroAvanzado?.TipoCarga?.ToLower()?.Trim();
                string Estado = FiltroAvanzado?.Estado?.ToLower()?.Trim();

                // Started with true so that ANDing clauses narrows from "all rows"; each filled
                // field must then match.
                ExpressionStarter<Carga> PredicadoFiltroAvanzado = PredicateBuilder.New<Carga>(true);

                if (!String.IsNullOrWhiteSpace(Barco))
                    PredicadoFiltroAvanzado = PredicadoFiltroAvanzado.And(car => car.Barco != null && car.Barco.ToLower().Contains(Barco));

                if (!String.IsNullOrWhiteSpace(Estado) && Estado != "todos")
                    PredicadoFiltroAvanzado = PredicadoFiltroAvanzado.And(car => car.Estatus != null && car.Estatus.ToLower() == Estado);

                if (!String.IsNullOrWhiteSpace(LineaNaviera))
                    PredicadoFiltroAvanzado = PredicadoFiltroAvanzado.And(car => car.LineaNaviera != null && car.LineaNaviera.ToLower().Contains(LineaNaviera));

                if (!String.IsNullOrWhiteSpace(PuertoDischarge))
                    PredicadoFiltroAvanzado = PredicadoFiltroAvanzado.And(car => car.PuertoDischarge != null && car.PuertoDischarge.ToLower().Contains(PuertoDischarge));

                if (!String.IsNullOrWhiteSpace(PuertoLoading))
                    PredicadoFiltroAvanzado = PredicadoFiltroAvanzado.And(car => car.PuertoLoading != null && car.PuertoLoading.ToLower().Contains(PuertoLoading));

                if (!String.IsNullOrWhiteSpace(Viaje))
                    PredicadoFiltroAvanzado = PredicadoFiltroAvanzado.And(car => car.Viaje != null && car.Viaje.ToLower().Contains(Viaje));

                if (!String.IsNullOrWhiteSpace(TipoCarga) && TipoCarga != "todos")
                    PredicadoFiltroAvanzado = PredicadoFiltroAvanzado.And(car => car.Vehiculo != null && car.Vehiculo.ToLower().Contains(TipoCarga));

                var ZarpeDesde = FiltroAvanzado.ZarpeDesde;
                // Both date bounds are inclusive; giving both yields a closed range on FechaZarpe,
                // and rows without a date are excluded.
                if (ZarpeDesde != null)
                    PredicadoFiltroAvanzado = PredicadoFiltroAvanzado.And(car => car.FechaZarpe != null && car.FechaZarpe >= FiltroAvanzado.ZarpeDesde);

                var ZarpeHasta = FiltroAvanzado.ZarpeHasta;
                if (ZarpeHasta != null)
                    PredicadoFiltroAvanzado = PredicadoFiltroAvanzado.And(car => car.FechaZarpe != null && car.FechaZarpe <= FiltroAvanzado.ZarpeHasta);

                Predicado = Predicado.And(PredicadoFiltroAvanzado);
            }

            // Loading with children fills each cargo's Empresas links, which the in-memory company
            // filter below needs.
            List<Carga> Cargas = await SQLClient.GetAllWithChildrenAsync<Carga>(Predicado);

            var licenciaId = FiltroAvanzado?.LicenciaId;
            var empresaId = FiltroAvanzado?.EmpresaId;

            // With both ids, a link must match the exact pair; with one id, only that id must
            // match; with neither, only links whose two ids are both null count.
            Func<CargaTieneEmpresa, bool> condicionRelacionEmpresas;
            if (licenciaId.HasValue && empresaId.HasValue)
                condicionRelacionEmpresas = emp => emp.LicenciaId == licenciaId.Value && emp.EmpresaId == empresaId.Value;
            else if (licenciaId.HasValue)
                condicionRelacionEmpresas = emp => emp.LicenciaId == licenciaId.Value;
            else if (empresaId.HasValue)
                condicionRelacionEmpresas = emp => emp.EmpresaId == empresaId.Value;
            else
                condicionRelacionEmpresas = emp => !emp.EmpresaId.HasValue && !emp.LicenciaId.HasValue;

            // A cargo with no link rows never matches, since Any over an empty list is false.
            var cargasCumplenCondicion = Cargas.Where(car => car.Empresas.Any(condicionRelacionEmpresas));

            // The total is taken before paging. The Where is deferred, so it is evaluated again
            // for the page: with 250 matches, page 1 skips 100 and returns 100, and page 2 returns
            // 50.
            Resultado.TotalCargas = cargasCumplenCondicion.Count();

            var cargasMostradasPagina = cargasCumplenCondicion.Skip(Pagina * CargasPorPagina).Take(CargasPorPagina).ToList();

            Resultado.Cargas = cargasMostradasPagina.Select(car => ConvertirRegistroDBAModeloBusqueda(car)).ToList();

            return Resultado;
        }

        /// <summary>
        /// Loads every cargo, lowers both texts and scores them with SimMetrics' Levenstein
        /// similarity, keeping scores of at least 0.5, best first, at most five results; a null
        /// TextoOcr throws at ToLowerInvariant.
        /// </summary>
        public async Task<IList<ResultadoBusquedaOCR>> BuscarTextoOcr(string TextoOcr)
        {
            List<Carga> cargas = await SQLClient.Table<Carga>().ToListAsync();
            TextoOcr = TextoOcr.ToLowerInvariant();
            var comparadorDistancia = new Levenstein();

            var cargasConSimilitud = (from car in cargas
                                 select new { Id = car.Id, Identificador = car.Identificador, similitud = comparadorDistancia.GetSimilarity(TextoOcr, car.Identificador.ToLowerInvariant()) });

            // LINQ to Objects ordering is stable, so equal scores keep the table's order.
            return (from car in cargasConSimilitud
                    where car.similitud >= 0.5
                    orderby car.similitud descending
                    select new ResultadoBusquedaOCR
                    {
                        Id = car.Id,
                        Identificador = car.Identificador
                    }).Take(5).ToList();
        }

        /// <summary>
        /// Returns only ship names visible to the current client context, with duplicates kept.
        /// </summary>
        public async Task<IList<string>> ObtenerBarcos()
        {
            var contextoCliente = SettingsSvc.ContextoCliente;

            var barcosQuery = SQLClient.Table<Barco>();

            // No context shows only ships with both ids null; EMPRESA permission filters by
            // company id, and any other permission filters by license id.
            if (contextoCliente == null)
                barcosQuery = barcosQuery.Where(bar => bar.EmpresaId == null && bar.LicenciaId == null);
            else if (contextoCliente.permiso == TipoPermiso.EMPRESA)
                barcosQuery = barcosQuery.Where(bar => bar.EmpresaId == contextoCliente.empresa_id);
            else
                barcosQuery = barcosQuery.Where(bar => bar.LicenciaId == contextoCliente.licencia_id);

            var registros = await barcosQuery.ToListAsync();

            return registros.Select(bar => bar.Nombre).ToList();
        }

        /// <summary>
        /// Reads the plain row without children, so the result carries no company links; a missing
        /// id gives null.
        /// </summary>
        public async Task<DatosCarga> ObtenerDatosCarga(int CargaId)
        {
            var registroCarga = await SQLClient.Table<Carga>().Where(car => car.Id == CargaId).FirstOrDefaultAsync();

            if (registroCarga == null)
                return null;

            return ConvertirRegistroDBAModelo(registroCarga);
        }

        /// <summary>
        /// Copies the scalar fields only; Empresas is not set here.
        /// </summary>
        private DatosCarga ConvertirRegistroDBAModelo(Carga cargaDB)
        {
            return new DatosCarga
            {
                Id = cargaDB.Id,
                Empresa = cargaDB.Empresa,
                Barco = cargaDB.Barco,
                Estatus = cargaDB.Estatus,
                FechaZarpe = cargaDB.FechaZarpe,
                Identificador = cargaDB.Identificador,
                LineaNaviera = cargaDB.LineaNaviera,
                Marca = cargaDB.Marca,
                Modelo = cargaDB.Modelo,
                PuertoDischarge = cargaDB.PuertoDischarge,
                PuertoLoading = cargaDB.PuertoLoading,
                Vehiculo = cargaDB.Vehiculo,
                Viaje = cargaDB.Viaje
            };
        }

        /// <summary>
        /// NumeroArchivos is set to 0 for every result built from local rows.
        /// </summary>
        private ResultadoBusquedaCargaItem ConvertirRegistroDBAModeloBusqueda(Carga cargaDB)
        {
            return new ResultadoBusquedaCargaItem
            {
                Id = cargaDB.Id,
                Barco = cargaDB.Barco,
                Estatus = cargaDB.Estatus,
                FechaZarpe = cargaDB.FechaZarpe,
                Identificador = cargaDB.Identificador,
                LineaNaviera = cargaDB.LineaNaviera,
                Marca = cargaDB.Marca,
                Modelo = cargaDB.Modelo,
                PuertoDischarge = cargaDB.PuertoDischarge,
                PuertoLoading = cargaDB.PuertoLoading,
                Vehiculo = cargaDB.Vehiculo,
                Viaje = cargaDB.Viaje,
                NumeroArchivos = 0,
            };
        }

        /// <summary>
        /// The cargo's companies are not part of this row; ActualizarCargasOffline stores them
        /// separately as CargaTieneEmpresa rows.
        /// </summary>
        private Carga ConvertirModeloARegistroDB(DatosCarga cargaModelo)
        {
            return new Carga
            {
                Id = cargaModelo.Id,
                Empresa = cargaModelo.Empresa,
                Barco = cargaModelo.Barco,
                Estatus = cargaModelo.Estatus,
                FechaZarpe = cargaModelo.FechaZarpe,
                Identificador = cargaModelo.Identificador,
                LineaNaviera = cargaModelo.LineaNaviera,
                Marca = cargaModelo.Marca,
                Modelo = cargaModelo.Modelo,
                PuertoDischarge = cargaModelo.PuertoDischarge,
                PuertoLoading = cargaModelo.PuertoLoading,
                Vehiculo = cargaModelo.Vehiculo,
                Viaje = cargaModelo.Viaje,
            };
        }

        /// <summary>
        /// Counts every local cargo row, without any client-context or company filter.
        /// </summary>
        public Task<int> ObtenerTotalCargasOffline()
        {
            return SQLClient.Table<Carga>().CountAsync();
        }

        /// <summary>
        /// Companies visible to the current context, sorted by name after being read.
        /// </summary>
        public async Task<IList<ModeloAPI.Empresa>> ObtenerEmpresas()
        {
            var contextoUsuario = SettingsSvc.ContextoCliente;

            var empresasQuery = SQLClient.Table<LocalModels.Empresa>();

            // With no context, only the license id must be null here, whereas ObtenerBarcos also
            // requires a null company id.
            if (contextoUsuario == null)
                empresasQuery = empresasQuery.Where(emp => emp.LicenciaId == null);
            else if (contextoUsuario.permiso == TipoPermiso.EMPRESA)
                empresasQuery = empresasQuery.Where(emp => emp.EmpresaId == contextoUsuario.empresa_id);
            else
                empresasQuery = empresasQuery.Where(emp => emp.LicenciaId == contextoUsuario.licencia_id);

            var registros = await empresasQuery.ToListAsync();

            return registros.Select(emp => new ModeloAPI.Empresa
            {
                EmpresaId = emp.EmpresaId,
                LicenciaId = emp.LicenciaId,
                Nombre = emp.Nombre
            }).OrderBy(emp => emp.Nombre).ToList();
        }

        /// <summary>
        /// Maps each API company to a local row and hands the whole list to DeleteAndFillTable,
        /// returning its bool result.
        /// </summary>
        public Task<bool> ActualizarEmpresasOffline(IList<ModeloAPI.Empresa> Empresas)
        {
            var registrosEmpresas = Empresas.Select(emp => new LocalModels.Empresa
            {
                EmpresaId = emp.EmpresaId,
                LicenciaId = emp.LicenciaId,
                Nombre = emp.Nombre,
            }).ToList();

            return SQLiteHelpers.DeleteAndFillTable(SQLClient, registrosEmpresas);
        }
    }
}
