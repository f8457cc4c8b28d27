// The phone's platform part, for a machine with no phone: one UI thread with its queue and
// timers, and the services Xamarin.Forms asks of a platform. Stand-in, not a real platform.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FileSearch.Phone
{
    /// <summary>
    /// The UI thread: everything the app does runs here, one action at a time.
    /// </summary>
    class HiloUI : SynchronizationContext
    {
        readonly BlockingCollection<Action> Cola = new BlockingCollection<Action>();
        readonly List<(DateTime Cuando, TimeSpan Intervalo, Func<bool> Accion)> Timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        public Thread Hilo { get; private set; }
        public DateTime UltimaActividad = DateTime.UtcNow;
        public int Pendientes;
        /// <summary>Timers taken off the list to run and not finished yet.</summary>
        int Disparando;

        public HiloUI()
        {
            Hilo = new Thread(Ejecutar) { IsBackground = true, Name = "UI" };
            Hilo.Start();
        }

        /// <summary>Async void methods (the app's commands and handlers) started here and not finished yet.</summary>
        public int Operaciones;

        public override void OperationStarted() => Interlocked.Increment(ref Operaciones);
        public override void OperationCompleted() => Interlocked.Decrement(ref Operaciones);

        public override void Post(SendOrPostCallback d, object state) => Encolar(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Hilo) { d(state); return; }
            var hecho = new ManualResetEventSlim();
            Encolar(() => { try { d(state); } finally { hecho.Set(); } });
            hecho.Wait();
        }

        public void Encolar(Action accion)
        {
            Interlocked.Increment(ref Pendientes);
            Cola.Add(accion);
        }

        public Task Invocar(Action accion)
        {
            var tcs = new TaskCompletionSource<bool>();
            Encolar(() => { try { accion(); tcs.SetResult(true); } catch (Exception ex) { tcs.SetException(ex); } });
            return tcs.Task;
        }

        public void AgregarTimer(TimeSpan intervalo, Func<bool> accion)
        {
            lock (Timers) Timers.Add((DateTime.UtcNow + intervalo, intervalo, accion));
        }

        /// <summary>True while a timer runs or will fire within the given time.</summary>
        public bool TimerProximo(TimeSpan dentroDe)
        {
            lock (Timers) return Disparando > 0 || Timers.Any(t => t.Cuando <= DateTime.UtcNow + dentroDe);
        }

        void Ejecutar()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                if (Cola.TryTake(out var accion, 20))
                {
                    try { accion(); }
                    catch (Exception ex) { Console.WriteLine("[error] " + ex.GetType().Name + ": " + ex.Message); }
                    UltimaActividad = DateTime.UtcNow;
                    Interlocked.Decrement(ref Pendientes);
                }
                List<(DateTime Cuando, TimeSpan Intervalo, Func<bool> Accion)> vencidos;
                lock (Timers)
                {
                    vencidos = Timers.Where(t => t.Cuando <= DateTime.UtcNow).ToList();
                    Timers.RemoveAll(t => vencidos.Contains(t));
                    Disparando = vencidos.Count;
                }
                foreach (var t in vencidos)
                {
                    bool repetir = false;
                    try { repetir = t.Accion(); }
                    catch (Exception ex) { Console.WriteLine("[error] " + ex.GetType().Name + ": " + ex.Message); }
                    UltimaActividad = DateTime.UtcNow;
                    if (repetir)
                        AgregarTimer(t.Intervalo, t.Accion);
                }
                lock (Timers) Disparando = 0;
            }
        }
    }

    /// <summary>
    /// Counts the HTTP requests under way, so that the phone knows when the app is waiting.
    /// </summary>
    class ObservadorHttp : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static int EnCurso;

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, (nombre, a, b) => true);
        }

        public void OnNext(KeyValuePair<string, object> evento)
        {
            if (evento.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref EnCurso);
            else if (evento.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref EnCurso);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    class ServiciosPlataforma : IPlatformServices
    {
        readonly HiloUI UI;

        public ServiciosPlataforma(HiloUI UI)
        {
            this.UI = UI;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != UI.Hilo;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// The theme is always Light here, whatever the machine is set to; on a device it follows
        /// the system setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => UI.Encolar(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => UI.AgregarTimer(interval, callback);
        public Ticker CreateTicker() => new TickerTelefono(UI);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var cliente = new HttpClient())
                return new MemoryStream(await cliente.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AlmacenTelefono();

        /// <summary>
        /// The address is only printed and nothing opens it, whereas a device hands it to another
        /// app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[abrir] " + uri);

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures 100 by 40 whatever the constraints, where a real platform measures
        /// the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 40));
    }

    class TickerTelefono : Ticker
    {
        readonly HiloUI UI;
        bool Activo;

        public TickerTelefono(HiloUI UI)
        {
            this.UI = UI;
        }

        protected override void EnableTimer()
        {
            Activo = true;
            UI.AgregarTimer(TimeSpan.FromMilliseconds(16), () => { if (Activo) SendSignals(); return Activo; });
        }

        protected override void DisableTimer() => Activo = false;
    }

    class InfoDispositivo : DeviceInfo
    {
        /// <summary>
        /// A fixed 1080 by 1920 screen at scale 3 is always reported, instead of the device's own
        /// screen.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class RecursosSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The app's private store (Forms keeps its image cache there), in the phone's data folder.</summary>
    class AlmacenTelefono : IIsolatedStorageFile
    {
        static string Ruta(string path) => Path.Combine(Dispositivo.Datos, "almacen", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Ruta(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Ruta(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Ruta(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Ruta(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Ruta(path)));
            return Task.FromResult<Stream>(new FileStream(Ruta(path), mode, access, share));
        }
    }
}
