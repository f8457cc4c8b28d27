// Stand-in for the FileSearch REST API and for Google Vision / Geocoding, which can't be had here.
// Routes, query parameters and bodies follow the app's callers (ArchivoBL, CargaBL, UsuarioBL, SyncBL,
// AuthService, Geocoder, GoogleOCRService); every answer is computed from seed.json and what the app sends.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using FileSearch.ModeloAPI;
using Microsoft.AspNetCore.StaticFiles;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:31500");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;          // PascalCase, as the app's Newtonsoft models
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
    o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
});
var app = builder.Build();

var jsonOpts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
var seedDir = AppContext.BaseDirectory;
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(seedDir, "seed.json")), jsonOpts);
var archivos = seed.Archivos.Select(a => { a.Bytes = File.ReadAllBytes(Path.Combine(seedDir, a.Ruta)); a.Ext = Extension(a.Ruta, a.Bytes); return a; }).ToList();
var iconoDocumento = File.ReadAllBytes(Path.Combine(seedDir, "files", "documento.png"));
var sesiones = new ConcurrentDictionary<string, (Usuario Usuario, DateTime Expira)>();
var guidsVistos = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
var candado = new object();
const int PorPagina = 20;
const int DuracionSesion = 86400;

// ---------------------------------------------------------------- helpers
Empresa EmpresaPorId(int id) => seed.Empresas.FirstOrDefault(e => e.EmpresaId == id);
bool EnContexto(Carga c, int? emp, int? lic) =>
    lic.HasValue ? c.Empresas.Any(id => EmpresaPorId(id)?.LicenciaId == lic) : emp.HasValue && c.Empresas.Contains(emp.Value);
// With a context (EmpresaExternaId or LicenciaId) only that context's permission counts; without one, any of the user's.
IEnumerable<PermisosUsuario> DelContexto(Usuario u, int? emp, int? lic) =>
    u.Permisos.Where(p => (emp == null && lic == null) || (lic != null ? p.LicenciaId == lic : p.EmpresaExternaId == emp));
bool Permite(Usuario u, int? emp, int? lic, Carga c, Func<PermisosUsuario, bool> que) =>
    DelContexto(u, emp, lic).Any(p => que(p) && EnContexto(c, p.EmpresaExternaId, p.LicenciaId));
IEnumerable<Carga> Visibles(Usuario u, int? emp, int? lic) => seed.Cargas.Where(c => Permite(u, emp, lic, c, p => p.Leer));
string NombreContexto(PermisosUsuario p) => p.LicenciaId.HasValue
    ? seed.Licencias.FirstOrDefault(l => l.LicenciaId == p.LicenciaId)?.Nombre
    : EmpresaPorId(p.EmpresaExternaId ?? 0)?.Nombre;
IEnumerable<Empresa> EmpresasDe(Usuario u, int? emp, int? lic) => seed.Empresas.Where(e =>
    DelContexto(u, emp, lic).Any(p => p.Leer && (p.LicenciaId.HasValue ? e.LicenciaId == p.LicenciaId : e.EmpresaId == p.EmpresaExternaId)));

// The app's query strings are joined oddly at times ("Subir?EmpresaExternaId=1?LicenciaId=2"): split on both '?' and '&'.
Dictionary<string, string> Q(HttpContext ctx)
{
    var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    foreach (var parte in (ctx.Request.QueryString.Value ?? "").Split(new[] { '?', '&' }, StringSplitOptions.RemoveEmptyEntries))
    {
        var i = parte.IndexOf('=');
        if (i <= 0) continue;
        var v = Uri.UnescapeDataString(parte[(i + 1)..].Replace('+', ' ')).Trim();
        if (v.Length > 0) d[Uri.UnescapeDataString(parte[..i])] = v;
    }
    return d;
}
string S(Dictionary<string, string> q, string k) =>
    q.TryGetValue(k, out var v) && v != ModeloArchivoNuevo.EmptyValuePlaceholder && !v.Equals("todos", StringComparison.OrdinalIgnoreCase) ? v : null;
int? I(Dictionary<string, string> q, string k) => int.TryParse(S(q, k), out var n) ? n : null;
DateTime? F(Dictionary<string, string> q, string k) =>
    DateTime.TryParse(S(q, k), CultureInfo.InvariantCulture, DateTimeStyles.None, out var f) ? f : null;
string Limpio(string v) => string.IsNullOrWhiteSpace(v) || v == ModeloArchivoNuevo.EmptyValuePlaceholder ? null : v.Trim();
string Plano(string s) => new string((s ?? "").Normalize(NormalizationForm.FormD)
    .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant();
bool Contiene(string campo, string buscado) => campo != null && Plano(campo).Contains(Plano(buscado));
bool Igual(string campo, string buscado) => campo != null && Plano(campo) == Plano(buscado);
// JSON bodies are read whatever Content-Type the client set; null when the body isn't JSON of that shape.
async Task<T> Cuerpo<T>(HttpContext ctx) where T : class
{
    try { return await JsonSerializer.DeserializeAsync<T>(ctx.Request.Body, jsonOpts); }
    catch (JsonException) { return null; }
}
IResult Error(int codigo, string mensaje) => Results.Json(new { Message = mensaje }, statusCode: codigo);
Usuario U(HttpContext ctx) => (Usuario)ctx.Items["usuario"];
string Base(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

int Levenshtein(string a, string b)
{
    var d = new int[b.Length + 1];
    for (var j = 0; j <= b.Length; j++) d[j] = j;
    for (var i = 1; i <= a.Length; i++)
    {
        int previo = d[0]; d[0] = i;
        for (var j = 1; j <= b.Length; j++)
        {
            var t = d[j];
            d[j] = Math.Min(Math.Min(d[j] + 1, d[j - 1] + 1), previo + (a[i - 1] == b[j - 1] ? 0 : 1));
            previo = t;
        }
    }
    return d[b.Length];
}
double Similitud(string a, string b) => a.Length + b.Length == 0 ? 1 : 1.0 - (double)Levenshtein(a, b) / Math.Max(a.Length, b.Length);
string SoloAlfanum(string s) => new string(s.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();

// The kind is read off the bytes first (the name may lack or misstate it), else off the name.
string Extension(string nombre, byte[] datos)
{
    if (datos.Length > 3 && datos[0] == 0x89 && datos[1] == 'P') return "png";
    if (datos.Length > 2 && datos[0] == 0xFF && datos[1] == 0xD8) return "jpg";
    if (datos.Length > 3 && datos[0] == 'G' && datos[1] == 'I' && datos[2] == 'F') return "gif";
    if (datos.Length > 3 && datos[0] == '%' && datos[1] == 'P' && datos[2] == 'D' && datos[3] == 'F') return "pdf";
    if (datos.Length > 8 && Encoding.ASCII.GetString(datos, 4, 4) == "ftyp") return "mp4";
    var ext = Path.GetExtension(nombre ?? "").TrimStart('.').ToLowerInvariant();
    return ext.Length > 0 ? ext : "bin";
}
string Formato(string ext) => ext switch
{
    "png" or "jpg" or "jpeg" or "gif" or "bmp" or "tiff" => "Imagen",
    "mp4" or "mov" or "3gp" or "avi" => "Video",
    _ => "Documento",
};
string Tamano(long n) => n < 1024 ? $"{n} B" : n < 1048576 ? (n / 1024.0).ToString("0.0", CultureInfo.InvariantCulture) + " KB"
    : (n / 1048576.0).ToString("0.0", CultureInfo.InvariantCulture) + " MB";
T Llenar<T>(HttpContext ctx, Archivo a) where T : new()
{
    var ext = a.Ext;
    var datos = new DatosArchivo
    {
        ArchivoId = a.ArchivoId, Categoria = a.Categoria, Pais = a.Pais, Estado = a.Estado, Ciudad = a.Ciudad,
        Ubicacion = a.Ubicacion, Formato = Formato(ext), FechaCaptura = a.FechaCaptura, Autor = a.Autor,
        Tamano = Tamano(a.Bytes.Length), Comentarios = a.Comentarios, FileName = a.FileName,
        FileUrl = $"{Base(ctx)}/files/{a.ArchivoId}.{ext}",
        ThumbnailUrl = Formato(ext) == "Imagen" ? $"{Base(ctx)}/files/{a.ArchivoId}/thumbnail.{ext}" : $"{Base(ctx)}/files/{a.ArchivoId}/thumbnail.png",
    };
    // DatosArchivo and ResultadoPreviewArchivoItem carry the same properties.
    var r = new T();
    foreach (var p in typeof(T).GetProperties()) p.SetValue(r, typeof(DatosArchivo).GetProperty(p.Name)!.GetValue(datos));
    return r;
}
List<EmpresaExterna> Vinculos(Carga c) => c.Empresas.Select(EmpresaPorId).Where(e => e != null)
    .Select(e => new EmpresaExterna { EmpresaExternaId = e.EmpresaId, LicenciaId = e.LicenciaId, Nombre = e.Nombre }).ToList();
DatosCarga Datos(Carga c) => new DatosCarga
{
    Id = c.Id, Empresas = Vinculos(c), Empresa = string.Join(", ", Vinculos(c).Select(e => e.Nombre)), Identificador = c.Identificador,
    Vehiculo = c.Vehiculo, Marca = c.Marca, Modelo = c.Modelo, PuertoLoading = c.PuertoLoading, PuertoDischarge = c.PuertoDischarge,
    LineaNaviera = c.LineaNaviera, Barco = c.Barco, Viaje = c.Viaje, FechaZarpe = c.FechaZarpe, Estatus = c.Estatus,
};
List<Archivo> Vivos() { lock (candado) return archivos.Where(a => !a.Eliminado).ToList(); }

// ---------------------------------------------------------------- pipeline
// Paths as the app builds them: "/api/Archivos//Paises", "Eliminar/?ArchivoId=": collapse slashes, drop a trailing one.
app.Use((ctx, next) =>
{
    var p = Regex.Replace(ctx.Request.Path.Value ?? "/", "/{2,}", "/");
    ctx.Request.Path = p.Length > 1 ? p.TrimEnd('/') : p;
    return next(ctx);
});
app.UseRouting(); // after the rewrite, so routes match the normalized path
// Every /api route but login needs "Authorization: Bearer <token>" of a live session.
app.Use(async (ctx, next) =>
{
    var ruta = ctx.Request.Path.Value ?? "";
    if (ruta.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) && !ruta.Equals("/api/account/Login", StringComparison.OrdinalIgnoreCase))
    {
        var auth = ctx.Request.Headers.Authorization.ToString();
        var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : null;
        if (token == null || !sesiones.TryGetValue(token, out var s) || s.Expira < DateTime.UtcNow)
        {
            await Error(401, "Authorization has been denied for this request.").ExecuteAsync(ctx);
            return;
        }
        ctx.Items["usuario"] = s.Usuario;
        ctx.Items["token"] = token;
    }
    await next(ctx);
});

// ---------------------------------------------------------------- account
app.MapPost("/api/account/Login", async (HttpContext ctx) =>
{
    var m = await Cuerpo<RegistroModel>(ctx);
    var email = (m?.Email ?? m?.UserName)?.Trim();
    if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(m?.Password))
        return Error(400, "Debe indicar usuario y contraseña.");
    var u = seed.Usuarios.FirstOrDefault(x => x.Email.Equals(email, StringComparison.OrdinalIgnoreCase) && x.Password == m.Password);
    if (u == null) // AuthService shows the raw body of a 401 as the message
        return Results.Text("Usuario o contraseña incorrectos.", "text/plain; charset=utf-8", Encoding.UTF8, 401);
    var token = System.Security.Cryptography.RandomNumberGenerator.GetHexString(64);
    sesiones[token] = (u, DateTime.UtcNow.AddSeconds(DuracionSesion));
    return Results.Json(new { access_token = token, token_type = "bearer", expires_in = DuracionSesion, userName = u.Email });
});
app.MapPost("/api/account/Logout", (HttpContext ctx) =>
{
    sesiones.TryRemove((string)ctx.Items["token"], out _);
    return Results.Json(new { Message = "Sesión cerrada." });
});

// ---------------------------------------------------------------- cargas
app.MapGet("/api/Cargas/Buscar", (HttpContext ctx) =>
{
    var q = Q(ctx);
    // MixedCargaBL puts the company context into EmpresaId (company) or LicenciaId (licence, EmpresaId then narrows within it).
    int? lic = I(q, "LicenciaId"), emp = I(q, "EmpresaId") ?? I(q, "EmpresaExternaId");
    var cargas = lic.HasValue ? Visibles(U(ctx), null, lic).Where(c => emp == null || c.Empresas.Contains(emp.Value)) : Visibles(U(ctx), emp, null);
    var texto = S(q, "FiltroTexto");
    if (texto != null)
        foreach (var palabra in texto.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            cargas = cargas.Where(c => new[] { c.Identificador, c.Vehiculo, c.Marca, c.Modelo, c.Barco, c.LineaNaviera, c.Viaje, c.PuertoLoading, c.PuertoDischarge }
                .Any(campo => Contiene(campo, palabra)));
    if (S(q, "Estado") is string estado) cargas = cargas.Where(c => Igual(c.Estatus, estado));
    if (S(q, "TipoCarga") is string tipo) cargas = cargas.Where(c => Contiene(c.Vehiculo, tipo)); // the type leads Vehiculo, as the offline search reads it
    foreach (var (campo, valor) in new (Func<Carga, string>, string)[] { (c => c.PuertoLoading, S(q, "PuertoLoading")), (c => c.PuertoDischarge, S(q, "PuertoDischarge")),
                 (c => c.LineaNaviera, S(q, "LineaNaviera")), (c => c.Barco, S(q, "Barco")), (c => c.Viaje, S(q, "Viaje")) })
        if (valor != null) cargas = cargas.Where(c => Contiene(campo(c), valor));
    if (F(q, "ZarpeDesde") is DateTime desde) cargas = cargas.Where(c => c.FechaZarpe?.Date >= desde.Date);
    if (F(q, "ZarpeHasta") is DateTime hasta) cargas = cargas.Where(c => c.FechaZarpe?.Date <= hasta.Date);
    var lista = cargas.OrderByDescending(c => c.FechaZarpe).ThenBy(c => c.Id).ToList();
    var vivos = Vivos();
    return Results.Json(new ResultadoBusquedaCarga
    {
        TotalCargas = lista.Count,
        Cargas = lista.Skip(Math.Max(0, I(q, "Pagina") ?? 0) * PorPagina).Take(PorPagina).Select(c => new ResultadoBusquedaCargaItem
        {
            Id = c.Id, Identificador = c.Identificador, Vehiculo = c.Vehiculo, Marca = c.Marca, Modelo = c.Modelo, PuertoLoading = c.PuertoLoading,
            PuertoDischarge = c.PuertoDischarge, LineaNaviera = c.LineaNaviera, Barco = c.Barco, Viaje = c.Viaje, FechaZarpe = c.FechaZarpe,
            Estatus = c.Estatus, NumeroArchivos = vivos.Count(a => a.CargaId == c.Id),
        }).ToList(),
    });
});
app.MapGet("/api/Cargas/Barcos", (HttpContext ctx) =>
{
    var q = Q(ctx);
    return Results.Json(Visibles(U(ctx), I(q, "EmpresaExternaId"), I(q, "LicenciaId")).Select(c => c.Barco).Distinct().OrderBy(b => b).ToList());
});
app.MapGet("/api/Cargas/Empresas", (HttpContext ctx) =>
{
    var q = Q(ctx);
    return Results.Json(EmpresasDe(U(ctx), I(q, "EmpresaExternaId"), I(q, "LicenciaId")).OrderBy(e => e.Nombre).ToList());
});
app.MapGet("/api/Cargas/BuscarOCR", (HttpContext ctx) =>
{
    var q = Q(ctx);
    var texto = S(q, "TextoOCR") ?? "";
    // Candidates: each word or line of the text, and the whole text without spaces.
    var partes = texto.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Append(texto).Select(SoloAlfanum).Where(p => p.Length > 0).Distinct().ToList();
    if (partes.Count == 0) return Results.Json(new List<ResultadoBusquedaOCR>());
    return Results.Json(Visibles(U(ctx), I(q, "EmpresaExternaId"), I(q, "LicenciaId"))
        .Select(c => (c, s: partes.Max(p => p.Contains(SoloAlfanum(c.Identificador)) ? 1.0 : Similitud(p, SoloAlfanum(c.Identificador)))))
        .Where(x => x.s >= 0.5).OrderByDescending(x => x.s).ThenBy(x => x.c.Identificador).Take(5)
        .Select(x => new ResultadoBusquedaOCR { Id = x.c.Id, Identificador = x.c.Identificador }).ToList());
});
app.MapGet("/api/Cargas/{id:int}", (HttpContext ctx, int id) =>
{
    var q = Q(ctx);
    var c = Visibles(U(ctx), I(q, "EmpresaExternaId"), I(q, "LicenciaId")).FirstOrDefault(x => x.Id == id);
    return c == null ? Error(404, "No se encontró la carga.") : Results.Json(Datos(c));
});

// ---------------------------------------------------------------- archivos
app.MapGet("/api/Archivos/ObtenerPreview", (HttpContext ctx) =>
{
    var q = Q(ctx);
    var c = Visibles(U(ctx), I(q, "EmpresaExternaId"), I(q, "LicenciaId")).FirstOrDefault(x => x.Id == I(q, "CargaId"));
    if (c == null) return Error(404, "No se encontró la carga.");
    var lista = Vivos().Where(a => a.CargaId == c.Id);
    if (S(q, "NombreArchivo") is string nombre) lista = lista.Where(a => Contiene(a.FileName, nombre));
    if (S(q, "Categoria") is string cat && !Igual(cat, "Sin Especificar")) lista = lista.Where(a => Igual(a.Categoria, cat));
    if (S(q, "Formato") is string formato) lista = lista.Where(a => Igual(Formato(a.Ext), formato));
    if (S(q, "Ubicacion") is string ubic) lista = lista.Where(a => Contiene(a.Ubicacion, ubic));
    if (S(q, "Pais") is string pais) lista = lista.Where(a => Igual(a.Pais, pais));
    if (S(q, "Estado") is string est) lista = lista.Where(a => Igual(a.Estado, est));
    if (S(q, "Ciudad") is string ciudad) lista = lista.Where(a => Igual(a.Ciudad, ciudad));
    var items = lista.OrderByDescending(a => a.FechaCaptura).ThenByDescending(a => a.ArchivoId).Select(a => Llenar<ResultadoPreviewArchivoItem>(ctx, a)).ToList();
    return Results.Json(new ResultadoPreviewArchivo { Archivos = items, TotalArchivos = items.Count });
});
app.MapGet("/api/Archivos/Paises", () => Results.Json(seed.Paises.Select(p => new ModeloPais { CodigoISO = p.CodigoISO, Nombre = p.Nombre }).ToList()));
app.MapGet("/api/Archivos/Estados", (HttpContext ctx) =>
    Results.Json(seed.Paises.Where(p => Igual(p.CodigoISO, S(Q(ctx), "CodigoISO") ?? "")).SelectMany(p => p.Estados).Select(e => e.Nombre).ToList()));
app.MapGet("/api/Archivos/Ciudades", (HttpContext ctx) =>
{
    var q = Q(ctx);
    return Results.Json(seed.Paises.Where(p => Igual(p.CodigoISO, S(q, "CodigoISO") ?? "")).SelectMany(p => p.Estados)
        .Where(e => Igual(e.Nombre, S(q, "NombreEstado") ?? "")).SelectMany(e => e.Ciudades).Select(c => c.Nombre).ToList());
});
app.MapGet("/api/Archivos/Categorias", () => Results.Json(seed.Categorias));
app.MapGet("/api/Archivos/{id:int}", (HttpContext ctx, int id) =>
{
    var q = Q(ctx);
    var a = Vivos().FirstOrDefault(x => x.ArchivoId == id);
    var c = a == null ? null : Visibles(U(ctx), I(q, "EmpresaExternaId"), I(q, "LicenciaId")).FirstOrDefault(x => x.Id == a.CargaId);
    return c == null ? Error(404, "No se encontró el archivo.") : Results.Json(Llenar<DatosArchivo>(ctx, a));
});
app.MapPost("/api/Archivos/Subir", async (HttpContext ctx) =>
{
    var q = Q(ctx);
    var m = await Cuerpo<ModeloArchivoNuevo>(ctx);
    if (m == null) return Error(400, "Solicitud inválida.");
    int? emp = I(q, "EmpresaExternaId"), lic = I(q, "LicenciaId");
    var u = U(ctx);
    var c = seed.Cargas.FirstOrDefault(x => x.Id == m.CargaId);
    if (c == null || !Permite(u, emp, lic, c, p => p.Leer)) return Error(404, "No se encontró la carga.");
    if (!Permite(u, emp, lic, c, p => p.Agregar)) return Error(403, "No tiene permiso para agregar archivos a esta carga.");
    if (m.DatosArchivo == null || m.DatosArchivo.Length == 0) return Error(400, "El archivo está vacío.");
    lock (candado)
    {
        if (!string.IsNullOrWhiteSpace(m.OfflineGuid) && !guidsVistos.Add(m.OfflineGuid))
            return Error(409, "El archivo ya había sido subido.");
        var id = archivos.Max(a => a.ArchivoId) + 1;
        var ext = Extension(m.NombreArchivo, m.DatosArchivo);
        var nombre = Limpio(m.NombreArchivo) ?? $"archivo-{id}";
        archivos.Add(new Archivo
        {
            ArchivoId = id, CargaId = c.Id, Bytes = m.DatosArchivo, Ext = ext,
            FileName = Path.HasExtension(nombre) ? nombre : $"{nombre}.{ext}",
            Categoria = Limpio(m.Categoria), Estado = Limpio(m.Estado), Ciudad = Limpio(m.Ciudad),
            Pais = Limpio(m.Pais?.Nombre) ?? seed.Paises.FirstOrDefault(p => p.CodigoISO == m.Pais?.CodigoISO)?.Nombre,
            Ubicacion = Limpio(m.Ubicacion), Comentarios = Limpio(m.Comentarios), Autor = u.Nombre, FechaCaptura = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified),
        });
        return Results.Json(id.ToString());
    }
});
app.MapPost("/api/Archivos/Editar", async (HttpContext ctx) =>
{
    var q = Q(ctx);
    var m = await Cuerpo<ModeloEditarArchivo>(ctx);
    if (m == null) return Error(400, "Solicitud inválida.");
    int? emp = I(q, "EmpresaExternaId"), lic = I(q, "LicenciaId");
    var a = Vivos().FirstOrDefault(x => x.ArchivoId == m.ArchivoId);
    var c = a == null ? null : seed.Cargas.First(x => x.Id == a.CargaId);
    if (c == null || !Permite(U(ctx), emp, lic, c, p => p.Leer)) return Error(404, "No se encontró el archivo.");
    if (!Permite(U(ctx), emp, lic, c, p => p.Editar)) return Error(403, "No tiene permiso para editar archivos.");
    lock (candado)
    {
        a.FileName = Limpio(m.FileName) ?? a.FileName;
        a.Categoria = Limpio(m.Categoria); a.Pais = Limpio(m.Pais); a.Estado = Limpio(m.Estado); a.Ciudad = Limpio(m.Ciudad);
        a.Ubicacion = Limpio(m.Ubicacion); a.Comentarios = Limpio(m.Comentarios);
    }
    return Results.Json(new { Message = "Archivo actualizado." });
});
app.MapPost("/api/Archivos/Eliminar", (HttpContext ctx) =>
{
    var q = Q(ctx);
    int? emp = I(q, "EmpresaExternaId"), lic = I(q, "LicenciaId");
    var a = Vivos().FirstOrDefault(x => x.ArchivoId == I(q, "ArchivoId"));
    var c = a == null ? null : seed.Cargas.First(x => x.Id == a.CargaId);
    if (c == null || !Permite(U(ctx), emp, lic, c, p => p.Leer)) return Error(404, "No se encontró el archivo.");
    if (!Permite(U(ctx), emp, lic, c, p => p.Eliminar)) return Error(403, "No tiene permiso para eliminar archivos.");
    lock (candado) a.Eliminado = true;
    return Results.Json(new { Message = "Archivo eliminado." });
});

// ---------------------------------------------------------------- sync and usuario
app.MapGet("/api/Sync/Cargas", (HttpContext ctx) =>
{
    var lista = Visibles(U(ctx), null, null).OrderBy(c => c.Id).ToList();
    return Results.Json(new CargasSyncModel
    {
        TotalPaginas = (lista.Count + PorPagina - 1) / PorPagina,
        Cargas = lista.Skip(Math.Max(0, I(Q(ctx), "Pagina") ?? 0) * PorPagina).Take(PorPagina).Select(Datos).ToList(),
    });
});
app.MapGet("/api/Sync/Dropdown", (HttpContext ctx) =>
{
    var u = U(ctx);
    return Results.Json(new DropdownSyncModel
    {
        Paises = seed.Paises.Select(p => new ModeloPais { CodigoISO = p.CodigoISO, Nombre = p.Nombre }).ToList(),
        Estados = seed.Paises.SelectMany(p => p.Estados.Select(e => new ModeloEstado { CodigoISOPais = p.CodigoISO, Nombre = e.Nombre })).ToList(),
        Ciudades = seed.Paises.SelectMany(p => p.Estados.SelectMany(e => e.Ciudades.Select(c =>
            new ModeloCiudad { CodigoISOPais = p.CodigoISO, NombreEstado = e.Nombre, Nombre = c.Nombre }))).ToList(),
        Empresas = EmpresasDe(u, null, null).OrderBy(e => e.Nombre).ToList(),
        EmpresasExternas = u.Permisos.Select(p => new EmpresaExterna { EmpresaExternaId = p.EmpresaExternaId, LicenciaId = p.LicenciaId, Nombre = NombreContexto(p) }).ToList(),
        Permisos = u.Permisos,
        Categorias = seed.Categorias,
        Barcos = seed.Barcos,
        ModelosBarcos = u.Permisos.SelectMany(p => Visibles(u, p.EmpresaExternaId, p.LicenciaId).Select(c => c.Barco).Distinct().OrderBy(b => b)
            .Select(b => new ModeloBarco { EmpresaExternaId = p.LicenciaId.HasValue ? null : p.EmpresaExternaId, LicenciaId = p.LicenciaId, Nombre = b })).ToList(),
    });
});
app.MapGet("/api/Usuario/Permisos", (HttpContext ctx) =>
{
    var q = Q(ctx);
    int? emp = I(q, "EmpresaExternaId"), lic = I(q, "LicenciaId");
    var p = (emp ?? lic) == null ? null : U(ctx).Permisos.FirstOrDefault(x => lic != null ? x.LicenciaId == lic : x.EmpresaExternaId == emp);
    // Without a context (or one the user lacks) nothing is allowed; UsuarioBL reads the fields of whatever comes back.
    return Results.Json(p ?? new PermisosUsuario { EmpresaExternaId = lic == null ? emp : null, LicenciaId = lic });
});
app.MapGet("/api/Usuario/EmpresasExternas", (HttpContext ctx) =>
    Results.Json(U(ctx).Permisos.Select(p => new EmpresaExterna { EmpresaExternaId = p.EmpresaExternaId, LicenciaId = p.LicenciaId, Nombre = NombreContexto(p) }).ToList()));

// ---------------------------------------------------------------- the files themselves (FileUrl, ThumbnailUrl)
var tipos = new FileExtensionContentTypeProvider();
IResult Servir(int id, bool miniatura)
{
    var a = Vivos().FirstOrDefault(x => x.ArchivoId == id);
    if (a == null) return Results.NotFound();
    if (miniatura && Formato(a.Ext) != "Imagen") return Results.Bytes(iconoDocumento, "image/png");
    return Results.Bytes(a.Bytes, tipos.TryGetContentType("x." + a.Ext, out var t) ? t : "application/octet-stream");
}
app.MapGet("/files/{nombre}", (string nombre) => int.TryParse(Path.GetFileNameWithoutExtension(nombre), out var id) ? Servir(id, false) : Results.NotFound());
app.MapGet("/files/{id:int}/{miniatura}", (int id) => Servir(id, true));

// ---------------------------------------------------------------- Google Vision: text of each image by tesseract
app.MapPost("/v1/images:annotate", async (HttpContext ctx) =>
{
    // Google Vision needs an API key or credentials, but this handler reads neither and answers
    // any caller. It also never reads a request's "features", so every image gets text detection
    // whatever feature type was asked for.
    using var doc = await JsonDocument.ParseAsync(ctx.Request.Body);
    var respuestas = new List<object>();
    if (doc.RootElement.TryGetProperty("requests", out var reqs) && reqs.ValueKind == JsonValueKind.Array)
        foreach (var r in reqs.EnumerateArray())
        {
            var archivo = Path.Combine(Path.GetTempPath(), $"filesearch-ocr-{Guid.NewGuid():N}");
            try
            {
                // Only inline base64 "content" is read. An image given through "source" (imageUri
                // or gcsImageUri), which Google accepts, makes GetProperty throw, and that request
                // becomes an error entry in the catch below.
                var contenido = r.GetProperty("image").GetProperty("content").GetString();
                await File.WriteAllBytesAsync(archivo, Convert.FromBase64String(contenido));
                using var proc = Process.Start(new ProcessStartInfo("tesseract", [archivo, "stdout"])
                    { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false });
                var salida = proc.StandardOutput.ReadToEndAsync();
                var errores = proc.StandardError.ReadToEndAsync();
                using var plazo = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                try { await proc.WaitForExitAsync(plazo.Token); }
                catch (OperationCanceledException) { proc.Kill(true); throw new TimeoutException("tesseract no terminó a tiempo"); }
                if (proc.ExitCode != 0) throw new InvalidOperationException((await errores).Trim());
                var texto = (await salida).Replace("\f", "").Trim();
                // Google's text detection also returns "textAnnotations" with each word's bounding
                // box. Here only fullTextAnnotation.text is filled, with no pages, blocks or
                // confidence, and the text comes from the local tesseract program.
                respuestas.Add(texto.Length == 0 ? new { } : (object)new { fullTextAnnotation = new { text = texto + "\n" } });
            }
            catch (Exception e)
            {
                respuestas.Add(new { error = new { code = 3, message = "No se pudo leer la imagen: " + e.Message } });
            }
            finally { File.Delete(archivo); }
        }
    return Results.Json(new { responses = respuestas });
});

// ---------------------------------------------------------------- Google Geocoding: nearest seed city
app.MapGet("/maps/api/geocode/json", (HttpContext ctx) =>
{
    // Google's Geocoding API needs a key, and this stub reads none. Only "latlng" is used; options
    // such as language or result_type are ignored.
    var partes = (S(Q(ctx), "latlng") ?? "").Split(',');
    if (partes.Length != 2 || !double.TryParse(partes[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
        || !double.TryParse(partes[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
        return Results.Json(new { results = Array.Empty<object>(), status = "INVALID_REQUEST", error_message = "Invalid request. Invalid 'latlng' parameter." });
    double Distancia(double la, double lo)
    {
        double R(double g) => g * Math.PI / 180;
        var h = Math.Pow(Math.Sin(R(la - lat) / 2), 2) + Math.Cos(R(lat)) * Math.Cos(R(la)) * Math.Pow(Math.Sin(R(lo - lng) / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Sqrt(h));
    }
    // Google answers a reverse lookup with several results for the point, from the street address
    // up to the country. This stub always gives one locality result: the seed city with the
    // smallest great-circle distance, measured by the haversine formula with a 6371 km radius. It
    // answers "OK" however far away that city is.
    var (pais, estado, ciudad) = seed.Paises.SelectMany(p => p.Estados.SelectMany(e => e.Ciudades.Select(c => (p, e, c))))
        .MinBy(x => Distancia(x.c.Lat, x.c.Lng));
    return Results.Json(new
    {
        results = new[]
        {
            new
            {
                address_components = new[]
                {
                    new { long_name = ciudad.Nombre, short_name = ciudad.Nombre, types = new[] { "locality", "political" } },
                    new { long_name = estado.Nombre, short_name = estado.Abrev ?? estado.Nombre, types = new[] { "administrative_area_level_1", "political" } },
                    new { long_name = pais.Nombre, short_name = pais.CodigoISO, types = new[] { "country", "political" } },
                },
                formatted_address = $"{ciudad.Nombre}, {estado.Abrev ?? estado.Nombre}, {pais.Nombre}",
                place_id = $"seed-{pais.CodigoISO}-{Plano(ciudad.Nombre).Replace(' ', '-')}",
                types = new[] { "locality", "political" },
            },
        },
        status = "OK",
    });
});

app.Run();

// ---------------------------------------------------------------- seed shapes
class Seed
{
    public List<Licencia> Licencias { get; set; }
    public List<Empresa> Empresas { get; set; }
    public List<Usuario> Usuarios { get; set; }
    public List<string> Categorias { get; set; }
    public List<string> Barcos { get; set; }
    public List<PaisSeed> Paises { get; set; }
    public List<Carga> Cargas { get; set; }
    public List<Archivo> Archivos { get; set; }
}
class Licencia { public int LicenciaId { get; set; } public string Nombre { get; set; } }
class Usuario
{
    public string Email { get; set; }
    public string Password { get; set; }
    public string Nombre { get; set; }
    public List<PermisosUsuario> Permisos { get; set; }  // one per company (EmpresaExternaId) or licence (LicenciaId)
}
class PaisSeed { public string CodigoISO { get; set; } public string Nombre { get; set; } public List<EstadoSeed> Estados { get; set; } }
class EstadoSeed { public string Nombre { get; set; } public string Abrev { get; set; } public List<CiudadSeed> Ciudades { get; set; } }
class CiudadSeed { public string Nombre { get; set; } public double Lat { get; set; } public double Lng { get; set; } }
class Carga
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
    public List<int> Empresas { get; set; }  // EmpresaId of each company the cargo belongs to
}
class Archivo
{
    public int ArchivoId { get; set; }
    public int CargaId { get; set; }
    public string Ruta { get; set; }  // seed file, relative to seed.json; uploads keep their bytes in memory only
    public string FileName { get; set; }
    public string Categoria { get; set; }
    public string Pais { get; set; }
    public string Estado { get; set; }
    public string Ciudad { get; set; }
    public string Ubicacion { get; set; }
    public DateTime? FechaCaptura { get; set; }
    public string Autor { get; set; }
    public string Comentarios { get; set; }
    public byte[] Bytes;
    public bool Eliminado;
    public string Ext;  // fixed when the file comes in, so a rename keeps its FileUrl
}
class RegistroModel { public string UserName { get; set; } public string Email { get; set; } public string Password { get; set; } public string ConfirmPassword { get; set; } }
