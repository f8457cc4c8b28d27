/*
 * Runs the two programs the end-to-end tests drive. Api starts the built API as a dotnet child
 * process on a free loopback port and polls it until it answers; the "Telefono" collection makes
 * one instance shared by its tests, which run one at a time. Telefono starts the built phone
 * program with its own data folder, its proxy and GOOGLE_APIS_URL pointing at the API. It collects
 * both output streams into one buffer and turns each command line into the text printed after its
 * echo, once a screen has appeared and output has gone quiet. N finds a target's number by its
 * label on the last screen, and the tap, type, pick and option helpers build their commands from
 * it.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit.Abstractions;

namespace FileSearch.Tests
{
    /// <summary>The API stand-in, once per test run, on a free loopback port.</summary>
    public sealed class Api : IDisposable
    {
        /// <summary>
        /// Walks up from the test binaries to the folder holding FileSearch.sln.
        /// </summary>
        public static readonly string Raiz = BuscarRaiz();
        /// <summary>
        /// The folder above the target-framework folder, e.g. Debug for bin/Debug/net10.0, so the
        /// projects are loaded from the tests' own build configuration.
        /// </summary>
        static readonly string Configuracion = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;

        Process Proceso;
        public int Puerto { get; private set; }
        public string Url => "http://127.0.0.1:" + Puerto;

        public Api() => Iniciar();

        /// <summary>The built program of a stand-in project (Phone, FileSearchApi).</summary>
        public static string Dll(string proyecto) =>
            Path.Combine(Raiz, "stubs", proyecto, "bin", Configuracion, "net10.0", proyecto + ".dll");

        public static string Semilla(string archivo) => Path.Combine(Raiz, "stubs", "FileSearchApi", "files", archivo);

        /// <summary>A restart brings back the seed and signs everyone out.</summary>
        public void Reiniciar()
        {
            Detener();
            Iniciar();
        }

        void Iniciar()
        {
            // Port 0 makes the system pick a free port, which is released at once so the API can
            // bind it.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();

            // Both streams are read as they arrive, so their text can go into a start-up failure
            // message.
            var inicio = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in new[] { Dll("FileSearchApi"), "--urls", Url })
                inicio.ArgumentList.Add(a);
            Proceso = Process.Start(inicio);
            var salida = new StringBuilder();
            Proceso.OutputDataReceived += (s, e) => { lock (salida) salida.AppendLine(e.Data); };
            Proceso.ErrorDataReceived += (s, e) => { lock (salida) salida.AppendLine(e.Data); };
            Proceso.BeginOutputReadLine();
            Proceso.BeginErrorReadLine();

            using var cliente = new HttpClient();
            var limite = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                try
                {
                    // Any HTTP reply, whatever its status, means the API is up. A failed
                    // connection surfaces from .Result as AggregateException and leads to another
                    // try every 200 ms.
                    cliente.GetAsync(Url + "/api/Archivos/Paises").Result.Dispose();
                    return;
                }
                catch (AggregateException)
                {
                    // Gives up after 60 seconds, or at once if the process has exited, with all it
                    // printed.
                    if (DateTime.UtcNow > limite || Proceso.HasExited)
                        lock (salida) throw new InvalidOperationException("the API stand-in did not start:\n" + salida);
                    Thread.Sleep(200);
                }
            }
        }

        void Detener()
        {
            if (!Proceso.HasExited)
                Proceso.Kill(true);
            Proceso.WaitForExit();
            Proceso.Dispose();
        }

        public void Dispose() => Detener();

        static string BuscarRaiz()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "FileSearch.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>Phone tests share the API and run one at a time.</summary>
    [CollectionDefinition("Telefono")]
    public class ColeccionTelefono : ICollectionFixture<Api> { }

    /// <summary>
    /// The phone run as a person uses it: one command a line, each answered by the screen the phone
    /// prints once the app is idle. Targets are found by their label on the last screen.
    /// </summary>
    public sealed class Telefono : IDisposable
    {
        /// <summary>
        /// A screen counts as printed once a line begins with a "==== " header, an [opciones],
        /// [confirmar] or [fecha] tag, or "(sin página)".
        /// </summary>
        static readonly Regex FinDePantalla = new Regex(@"^(==== |\[(opciones|confirmar|fecha)\]|\(sin página\))", RegexOptions.Multiline);

        readonly Process Proceso;
        /// <summary>
        /// Both streams in arrival order; this buffer and UltimaSalida are only touched under this
        /// lock.
        /// </summary>
        readonly StringBuilder Todo = new StringBuilder();
        readonly ITestOutputHelper Salida;
        /// <summary>
        /// Only a folder this instance made is deleted on Dispose; one passed in belongs to the
        /// caller.
        /// </summary>
        readonly bool CarpetaPropia;
        DateTime UltimaSalida = DateTime.UtcNow;

        public string Datos { get; }
        /// <summary>What the phone printed after the last command.</summary>
        public string Ultimo { get; private set; }
        public string Transcripcion { get { lock (Todo) return Todo.ToString(); } }

        public Telefono(Api api, ITestOutputHelper salida, string datos = null)
        {
            Salida = salida;
            CarpetaPropia = datos == null;
            Datos = datos ?? Directory.CreateTempSubdirectory("filesearch-phone-").FullName;
            var inicio = new ProcessStartInfo("dotnet", new[] { Api.Dll("Phone") })
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                WorkingDirectory = Datos,
            };
            inicio.Environment["PHONE_DATA"] = Datos;
            inicio.Environment["HTTP_PROXY"] = api.Url;
            inicio.Environment["GOOGLE_APIS_URL"] = api.Url;
            Proceso = Process.Start(inicio);
            Leer(Proceso.StandardOutput);
            Leer(Proceso.StandardError);
            Ultimo = Esperar(0, null);
        }

        /// <summary>
        /// Reads raw chunks, not lines, so text not yet ended by a newline is seen; each chunk
        /// resets the quiet timer.
        /// </summary>
        void Leer(StreamReader lector) => Task.Run(async () =>
        {
            var bloque = new char[8192];
            int n;
            while ((n = await lector.ReadAsync(bloque, 0, bloque.Length)) > 0)
                lock (Todo)
                {
                    Todo.Append(bloque, 0, n);
                    UltimaSalida = DateTime.UtcNow;
                }
        });

        /// <summary>Writes one line and returns what the phone printed for it.</summary>
        public string Enviar(string linea)
        {
            linea = linea.Trim();
            int inicio;
            lock (Todo) inicio = Todo.Length;
            Proceso.StandardInput.WriteLine(linea);
            Proceso.StandardInput.Flush();
            return Ultimo = Esperar(inicio, "> " + linea + "\n");
        }

        /// <summary>Output after the echo, complete once a screen or dialog has printed and the phone is quiet.</summary>
        string Esperar(int inicio, string eco)
        {
            var limite = DateTime.UtcNow.AddSeconds(150);
            while (true)
            {
                Thread.Sleep(50);
                string nuevo;
                DateTime ultima;
                lock (Todo)
                {
                    nuevo = Todo.ToString(inicio, Todo.Length - inicio);
                    ultima = UltimaSalida;
                }
                // Without an echo, all new output counts; with one, only what follows it counts,
                // and while the echo is missing i is -1 and nothing returns.
                int i = eco == null ? 0 : nuevo.IndexOf(eco, StringComparison.Ordinal);
                var tras = i < 0 ? "" : nuevo.Substring(i + (eco?.Length ?? 0));
                // A marker alone isn't enough, since a screen may still be printing; 300 ms with
                // no new output is also required.
                if (i >= 0 && FinDePantalla.IsMatch(tras) && DateTime.UtcNow - ultima > TimeSpan.FromMilliseconds(300))
                    return tras;
                // An exited phone returns what it printed with a note, once the same quiet time
                // has passed.
                if (Proceso.HasExited && DateTime.UtcNow - ultima > TimeSpan.FromMilliseconds(300))
                    return tras + "\n(el teléfono terminó)";
                if (DateTime.UtcNow > limite)
                    throw new TimeoutException("el teléfono no contestó a «" + eco?.Trim() + "»");
            }
        }

        /// <summary>The number of a target by its label on the last screen; a field's label gives the control beside it.</summary>
        public int N(string etiqueta)
        {
            // Searches from the last "==== " header, so labels of earlier screens in the same
            // output are ignored.
            var pantalla = Ultimo.Substring(Math.Max(0, Ultimo.LastIndexOf("==== ", StringComparison.Ordinal)));
            // Matches "[n] label" or "[n] (label" not followed by a letter or digit, then an
            // optional " | [m]". For "[3] Email | [4]" this gives 4, the control beside the label;
            // a lone "[3] Email" gives 3.
            var m = Regex.Match(pantalla, @"\[(\d+)\] \(?" + Regex.Escape(etiqueta) + @"(?![\p{L}\d])(?: \| \[(\d+)\])?");
            Assert.True(m.Success, "no hay «" + etiqueta + "» en la pantalla:\n" + pantalla);
            return int.Parse(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value);
        }

        public string Tocar(string etiqueta) => Enviar("tap " + N(etiqueta));
        public string Escribir(string etiqueta, string texto) => Enviar("type " + N(etiqueta) + " " + texto);

        /// <summary>Picks a picker's item by its text.</summary>
        public string Elegir(string etiqueta, string opcion)
        {
            int n = N(etiqueta);
            // Takes the braced option list on target n's line and the number before "=opcion",
            // closed by a comma or brace, ignoring case: "{0=Todas, 1=Otra}" with "otra" sends
            // "pick n 1".
            var m = Regex.Match(Ultimo, @"\[" + n + @"\] .*\{.*?(\d+)=" + Regex.Escape(opcion) + @"(,|\})", RegexOptions.IgnoreCase);
            Assert.True(m.Success, "no hay «" + opcion + "» en [" + n + "]:\n" + Ultimo);
            return Enviar("pick " + n + " " + m.Groups[1].Value);
        }

        /// <summary>Answers the action sheet with the option of that text.</summary>
        public string Opcion(string texto)
        {
            // Sheet lines are indented "k. text", with "(Actual) " before the current choice; k is
            // sent.
            var m = Regex.Match(Ultimo, @"^\s+(\d+)\. (\(Actual\) )?" + Regex.Escape(texto) + @"\s*$", RegexOptions.Multiline);
            Assert.True(m.Success, "no hay la opción «" + texto + "»:\n" + Ultimo);
            return Enviar(m.Groups[1].Value);
        }

        public string IniciarSesion(string email, string contrasena)
        {
            Escribir("Email", email);
            Escribir("Contraseña", contrasena);
            return Tocar("Iniciar Sesión");
        }

        /// <summary>Asserts that the output of the last command shows each text.</summary>
        public void Muestra(params string[] textos)
        {
            foreach (var texto in textos)
                Assert.True(Ultimo.Contains(texto), "se esperaba «" + texto + "»; el teléfono mostró:\n" + Ultimo);
        }

        public void NoMuestra(string texto) =>
            Assert.False(Ultimo.Contains(texto), "no se esperaba «" + texto + "»; el teléfono mostró:\n" + Ultimo);

        /// <summary>Closes the input, so the phone quits, and checks it ran without an unhandled error.</summary>
        public void Cerrar()
        {
            // After exit, a short pause lets the readers append the last output before the
            // transcript is checked.
            Proceso.StandardInput.Close();
            Assert.True(Proceso.WaitForExit(30000), "el teléfono no terminó");
            Thread.Sleep(200);
            var todo = Transcripcion;
            Assert.False(todo.Contains("[error]") || todo.Contains("Unhandled exception"), "el teléfono dio un error:\n" + todo);
        }

        public void Dispose()
        {
            // Also runs after a failed assertion: it stops a phone still running and writes the
            // whole transcript to the test output.
            if (!Proceso.HasExited)
                Proceso.Kill(true);
            Proceso.WaitForExit();
            Salida.WriteLine(Transcripcion);
            if (CarpetaPropia)
                Directory.Delete(Datos, true);
        }
    }
}
