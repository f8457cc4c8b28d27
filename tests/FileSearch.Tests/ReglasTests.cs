/*
 * Checks three sets of rules below the screens: how RestHelpers builds a query string and fails on
 * bad replies, how OfflineCargaBL searches, pages and lists vessels from a local SQLite database,
 * and what SQLiteHelpers' table operations do and answer. RestHelpersTests calls a local
 * HttpListener, a port with no listener and the shared API process. It sits in the "Telefono"
 * collection, so it shares that API and does not run alongside the phone tests. BaseLocal gives
 * each offline test its own database and JSON settings file in a new temporary folder, made in
 * InitializeAsync and removed in DisposeAsync.
 */
using System.Net;
using System.Net.Sockets;
using FileSearch.App.BL;
using FileSearch.App.Helpers;
using FileSearch.App.LocalModels;
using FileSearch.ModeloAPI;
using Plugin.Settings;
using SQLite;
using Valrotra.XamSupport.Interfaces;
using Valrotra.XamSupport.Rest;
using FilaEmpresa = FileSearch.App.LocalModels.Empresa;

namespace FileSearch.Tests
{
    /// <summary>RestHelpers (Valrotra.XamSupport.Rest): the query string and the failure paths.</summary>
    [Collection("Telefono")]
    public class RestHelpersTests(Api api)
    {
        static readonly HttpClient Cliente = new HttpClient();

        /// <summary>
        /// Always signed in, with a fixed token that the shared API refuses; RaiseAuthError only
        /// counts its calls, so tests can check how often a request reported an auth failure.
        /// </summary>
        class Sesion : IAuthService
        {
            public int ErroresAuth;
            public event EventHandler OnAuthTokenChanged { add { } remove { } }
            public event EventHandler OnAuthError { add { } remove { } }
            public string AuthToken => "token-vencido";
            public bool UsuarioInicioSesion => true;
            public DateTime Expiration => DateTime.MaxValue;
            public string UserName => "ana";
            public Task<string> CerrarSesion() => Task.FromResult("");
            public Task<string> IniciarSesion(string Usuario, string Password) => Task.FromResult("");
            public void RaiseAuthError() => ErroresAuth++;
            public bool UsuarioEsValido(string Usuario) => true;
        }

        [Fact]
        public void GetUrlString_gives_non_null_properties_escaped_with_dates()
        {
            var parametros = new ParametrosBusquedaCarga
            {
                ZarpeDesde = new DateTime(2025, 3, 1, 8, 30, 0),
                Estado = "Abierto",
                Barco = "MV Golfo Azul",
                Viaje = "a&b=ñ",
                EmpresaId = 1,
            };
            // Unset properties are left out and the date is written as yyyy-MM-ddTHH:mm:ss. Values
            // are percent-encoded: colons as %3A, spaces as %20, & and = escaped, and ñ as its two
            // UTF-8 bytes %C3%B1.
            Assert.Equal("ZarpeDesde=2025-03-01T08%3A30%3A00&Estado=Abierto&Barco=MV%20Golfo%20Azul&Viaje=a%26b%3D%C3%B1&EmpresaId=1",
                parametros.GetUrlString());
            // With nothing set the result is an empty string, not null.
            Assert.Equal("", new ParametrosBusquedaCarga().GetUrlString());
        }

        [Fact]
        public async Task Get_answers_default_on_a_server_error_or_no_server()
        {
            var escucha = new HttpListener();
            int puerto = PuertoLibre();
            escucha.Prefixes.Add($"http://127.0.0.1:{puerto}/");
            escucha.Start();
            // Answers one request with status 500; the test awaits this before stopping the
            // listener.
            var servidor = Task.Run(async () =>
            {
                var contexto = await escucha.GetContextAsync();
                contexto.Response.StatusCode = 500;
                contexto.Response.Close();
            });
            var sesion = new Sesion();
            // A 500 reply gives null, the default for the list, and is not taken as an auth error.
            Assert.Null(await RestHelpers.Get<List<string>>(Cliente, $"http://127.0.0.1:{puerto}", "api/Archivos/Paises", null, sesion));
            await servidor;
            escucha.Stop();
            // A fresh free port has nothing listening, so the connection fails; Get still answers
            // null instead of throwing.
            Assert.Null(await RestHelpers.Get<List<string>>(Cliente, $"http://127.0.0.1:{PuertoLibre()}", "api/Archivos/Paises", null, sesion));
            Assert.Equal(0, sesion.ErroresAuth);
        }

        [Fact]
        public async Task A_refused_token_raises_the_auth_error()
        {
            var sesion = new Sesion();
            // The API refuses the fixed token, so Get answers null and calls RaiseAuthError once;
            // Post then answers false and calls it again.
            Assert.Null(await RestHelpers.Get<List<string>>(Cliente, api.Url, "api/Archivos/Paises", null, sesion));
            Assert.Equal(1, sesion.ErroresAuth);
            Assert.False(await RestHelpers.Post(Cliente, api.Url, "api/Archivos/Editar?EmpresaExternaId=1", sesion, new { ArchivoId = 1 }, null));
            Assert.Equal(2, sesion.ErroresAuth);
        }

        /// <summary>
        /// Port 0 makes the system choose a free loopback port; the listener is stopped at once, so
        /// the port is free when returned but not reserved.
        /// </summary>
        static int PuertoLibre()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return puerto;
        }
    }

    /// <summary>A temporary offline database and settings file.</summary>
    public abstract class BaseLocal : IAsyncLifetime
    {
        readonly string Carpeta = Directory.CreateTempSubdirectory("filesearch-db-").FullName;
        private protected SQLiteAsyncConnection Db;
        private protected Settings Ajustes;

        public virtual async Task InitializeAsync()
        {
            Db = new SQLiteAsyncConnection(Path.Combine(Carpeta, "local.db3"), true);
            // Only these four tables exist; Pais has none, which Each_answers_false_when_it_fails
            // relies on.
            await Db.CreateTablesAsync<Carga, CargaTieneEmpresa, Barco, FilaEmpresa>();
            // Settings live in a JSON file in the same folder, so values set by one test never
            // reach another.
            Ajustes = new Settings(new JsonFileSettings(Path.Combine(Carpeta, "settings.json")));
        }

        public async Task DisposeAsync()
        {
            await Db.CloseAsync();
            Directory.Delete(Carpeta, true);
        }
    }

    /// <summary>OfflineCargaBL's search over the local database: words, filters, company links, pages.</summary>
    public class OfflineCargaBLTests : BaseLocal
    {
        OfflineCargaBL Bl;

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            Bl = new OfflineCargaBL(Db, Ajustes);
            // Seeds four cargos: cargo 1 is linked to company 1, cargo 2 to companies 1 and 2,
            // cargo 3 to company 3 with licence 100, and cargo 4 to no company.
            Assert.True(await Bl.ActualizarCargasOffline(new List<DatosCarga>
            {
                C(1, "ABCU1234567", "MV Aurora Austral", "Contenedor 20 DV", "Abierto", new DateTime(2025, 1, 1), (1, null)),
                C(2, "MSCU7654321", "MV Golfo Azul", "Contenedor 20 DV", "Cerrado", new DateTime(2025, 3, 15), (1, null), (2, null)),
                C(3, "3VWFE21C03M137851", "MV Nordic Sun", "Vehiculo - Sedán", "Abierto", new DateTime(2025, 3, 31), (3, 100)),
                C(4, "SINLIGA0001", "MV Aurora Austral", "Contenedor 40 HC", "Abierto", new DateTime(2025, 2, 1)),
            }));
        }

        /// <summary>
        /// Other text fields are empty strings; each tuple becomes one company link with an
        /// optional licence.
        /// </summary>
        static DatosCarga C(int id, string identificador, string barco, string vehiculo, string estatus, DateTime zarpe,
            params (int? empresa, int? licencia)[] empresas) => new DatosCarga
            {
                Id = id, Identificador = identificador, Barco = barco, Vehiculo = vehiculo, Estatus = estatus, FechaZarpe = zarpe,
                Marca = "", Modelo = "", LineaNaviera = "", Viaje = "", PuertoLoading = "", PuertoDischarge = "",
                Empresas = empresas.Select(e => new EmpresaExterna { EmpresaExternaId = e.empresa, LicenciaId = e.licencia }).ToList(),
            };

        /// <summary>
        /// Ids are sorted, so assertions don't depend on the order Buscar returns; the page
        /// defaults to the first.
        /// </summary>
        async Task<int[]> Ids(string texto, ParametrosBusquedaCarga filtro, int pagina = 0) =>
            (await Bl.Buscar(texto, filtro, pagina)).Cargas.Select(c => c.Id).OrderBy(id => id).ToArray();

        [Fact]
        public async Task Each_word_widens_the_match_and_case_is_ignored()
        {
            var empresa1 = new ParametrosBusquedaCarga { EmpresaId = 1 };
            // Words are alternatives: "abcu" matches cargo 1's identifier and "golfo" matches
            // cargo 2's vessel, and either is enough.
            Assert.Equal(new[] { 1, 2 }, await Ids("abcu golfo", empresa1));
            Assert.Equal(new[] { 1 }, await Ids("aurora", empresa1));
            // Only cargo 3 matches "nordic", and it isn't linked to company 1.
            Assert.Empty(await Ids("nordic", empresa1));
            // Case doesn't matter: upper-case "ABCU" finds cargo 1 and "msc" finds cargo 2, so
            // TotalCargas is 2.
            Assert.Equal(2, (await Bl.Buscar("ABCU msc", empresa1)).TotalCargas);
        }

        [Fact]
        public async Task Advanced_filters_narrow_the_list()
        {
            Assert.Equal(new[] { 1, 2 }, await Ids(null, new ParametrosBusquedaCarga { EmpresaId = 1, Estado = "Todos", TipoCarga = "Todos" }));
            // State compares without case: "cerrado" finds "Cerrado".
            Assert.Equal(new[] { 2 }, await Ids(null, new ParametrosBusquedaCarga { EmpresaId = 1, Estado = "cerrado" }));
            Assert.Equal(new[] { 3 }, await Ids(null, new ParametrosBusquedaCarga { LicenciaId = 100, TipoCarga = "vehiculo" }));
            // Spaces around the vessel text are ignored, and case doesn't matter.
            Assert.Equal(new[] { 1 }, await Ids(null, new ParametrosBusquedaCarga { EmpresaId = 1, Barco = " aurora " }));
            // Both ends of the range count: cargo 2 sails on its first day and cargo 3 on its
            // last.
            var marzo = new ParametrosBusquedaCarga { ZarpeDesde = new DateTime(2025, 3, 15), ZarpeHasta = new DateTime(2025, 3, 31) };
            marzo.EmpresaId = 1;
            Assert.Equal(new[] { 2 }, await Ids(null, marzo));
            marzo.EmpresaId = null;
            marzo.LicenciaId = 100;
            Assert.Equal(new[] { 3 }, await Ids(null, marzo));
        }

        [Fact]
        public async Task Only_cargos_linked_to_the_company_or_licence_show()
        {
            Assert.Equal(new[] { 2 }, await Ids(null, new ParametrosBusquedaCarga { EmpresaId = 2 }));
            Assert.Equal(new[] { 3 }, await Ids(null, new ParametrosBusquedaCarga { LicenciaId = 100 }));
            // With both a licence and a company given, both must match: cargo 3 carries licence
            // 100 under company 3, so company 1 finds nothing.
            Assert.Equal(new[] { 3 }, await Ids(null, new ParametrosBusquedaCarga { LicenciaId = 100, EmpresaId = 3 }));
            Assert.Empty(await Ids(null, new ParametrosBusquedaCarga { LicenciaId = 100, EmpresaId = 1 }));
            // With no filter, cargo 4, which has no company link, isn't found even by its exact
            // identifier.
            Assert.DoesNotContain(4, await Ids("SINLIGA0001", null));
        }

        [Fact]
        public async Task Pages_hold_100_cargos_and_the_total_counts_all()
        {
            // Adds 150 cargos, ids 10 to 159, to company 7; the four seeded cargos stay, as the
            // total of 154 shows.
            await Bl.ActualizarCargasOffline(Enumerable.Range(10, 150)
                .Select(i => C(i, "TGHU" + i, "MV Pacific Dawn", "Contenedor 40 HC", "Abierto", new DateTime(2025, 5, 1), (7, null))).ToList());
            var filtro = new ParametrosBusquedaCarga { EmpresaId = 7 };
            var paginas = new[] { await Bl.Buscar("tghu", filtro, 0), await Bl.Buscar("tghu", filtro, 1), await Bl.Buscar("tghu", filtro, 2) };
            // Pages hold 100: the 150 matches split into 100 and 50, and a third page is empty.
            Assert.Equal(new[] { 100, 50, 0 }, paginas.Select(p => p.Cargas.Count));
            Assert.All(paginas, p => Assert.Equal(150, p.TotalCargas));
            // The first two pages share no cargo and together hold all 150.
            Assert.Equal(150, paginas[0].Cargas.Concat(paginas[1].Cargas).Select(c => c.Id).Distinct().Count());
            Assert.Equal(154, await Bl.ObtenerTotalCargasOffline());
        }

        [Fact]
        public async Task Vessels_follow_the_context_in_settings()
        {
            Assert.True(await Bl.ActualizarBarcosOffline(new List<ModeloBarco>
            {
                new ModeloBarco { Nombre = "MV Aurora Austral", EmpresaExternaId = 1 },
                new ModeloBarco { Nombre = "MV Golfo Azul", EmpresaExternaId = 2 },
                new ModeloBarco { Nombre = "MV Nordic Sun", LicenciaId = 100 },
            }));
            // With company 2 in settings, only its vessel is listed.
            Ajustes.EmpresaId = 2;
            Assert.Equal(new[] { "MV Golfo Azul" }, await Bl.ObtenerBarcos());
            // Once a licence is set, the licence's vessel is listed even though the company is
            // still 2.
            Ajustes.LicenciaId = 100;
            Assert.Equal(new[] { "MV Nordic Sun" }, await Bl.ObtenerBarcos());
        }
    }

    /// <summary>SQLiteHelpers: what each table operation does and answers.</summary>
    public class SQLiteHelpersTests : BaseLocal
    {
        static List<FilaEmpresa> Filas(params (int id, string nombre)[] filas) =>
            filas.Select(f => new FilaEmpresa { EmpresaId = f.id, Nombre = f.nombre }).ToList();

        /// <summary>
        /// Rows as "id:name", sorted by id, for comparison.
        /// </summary>
        async Task<string[]> Nombres() =>
            (await Db.Table<FilaEmpresa>().ToListAsync()).OrderBy(e => e.EmpresaId).Select(e => e.EmpresaId + ":" + e.Nombre).ToArray();

        [Fact]
        public async Task DeleteAndFillTable_replaces_every_row()
        {
            await Db.InsertAllAsync(Filas((1, "a"), (2, "b")));
            Assert.True(await SQLiteHelpers.DeleteAndFillTable(Db, Filas((3, "c"))));
            // Both old rows are gone; only the new one remains.
            Assert.Equal(new[] { "3:c" }, await Nombres());
        }

        [Fact]
        public async Task UpdateTable_merges_rows_by_the_match()
        {
            await Db.InsertAllAsync(Filas((1, "a"), (2, "b")));
            Assert.True(await SQLiteHelpers.UpdateTable(Db, Filas((2, "B"), (3, "c")), (x, y) => x.EmpresaId == y.EmpresaId));
            // Row 2 is updated and row 3 inserted; row 1, absent from the new list, is kept.
            Assert.Equal(new[] { "1:a", "2:B", "3:c" }, await Nombres());
        }

        [Fact]
        public async Task DeleteTable_empties_the_table()
        {
            await Db.InsertAllAsync(Filas((1, "a")));
            Assert.True(await Db.DeleteTable<FilaEmpresa>());
            Assert.Empty(await Nombres());
        }

        [Fact]
        public async Task Each_answers_false_when_it_fails()
        {
            // Pais has no table in this database, so each operation fails and answers false
            // instead of throwing.
            Assert.False(await SQLiteHelpers.DeleteAndFillTable(Db, new List<Pais> { new Pais() }));
            Assert.False(await SQLiteHelpers.UpdateTable(Db, new List<Pais> { new Pais() }, (x, y) => true));
            Assert.False(await Db.DeleteTable<Pais>());
        }
    }
}
