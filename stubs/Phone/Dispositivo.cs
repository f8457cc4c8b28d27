// The phone's devices, plain stand-ins set on the plugins' Current/Instance: dialogs printed and
// answered on the console, network switch, camera and gallery fed with files, GPS, permissions,
// file folder and image editing (SkiaSharp). Part of the phone stand-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FileSearch.App.Services;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace FileSearch.Phone
{
    /// <summary>A question on the console; the next line answers it.</summary>
    class Pregunta
    {
        public string Texto;
        public Func<string, bool> Responder;
    }

    static class Dialogos
    {
        static Pregunta _Pendiente;
        public static Pregunta Pendiente => _Pendiente;

        public static Task<T> Preguntar<T>(string texto, Func<string, (bool valida, T valor)> interpretar)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            _Pendiente = new Pregunta
            {
                Texto = texto,
                Responder = linea =>
                {
                    var (valida, valor) = interpretar(linea.Trim());
                    if (!valida)
                        return false;
                    _Pendiente = null;
                    tcs.SetResult(valor);
                    return true;
                }
            };
            return tcs.Task;
        }
    }

    class DialogosTelefono : IUserDialogs
    {
        public void Alert(string message) => Console.WriteLine("[alerta] " + message);

        /// <summary>
        /// The task completes as soon as the line is printed, whereas in Acr.UserDialogs it
        /// completes only after the user dismisses the alert.
        /// </summary>
        public Task AlertAsync(string message, string title = null)
        {
            Console.WriteLine("[alerta] " + (title != null ? title + ": " : "") + message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The okText and cancelText arguments are ignored, so the prompt always shows (y/n) rather
        /// than the caller's button labels.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null) =>
            Dialogos.Preguntar("[confirmar] " + (title != null ? title + ": " : "") + message + " (y/n)", linea =>
            {
                var l = linea.ToLowerInvariant();
                if (l == "y" || l == "s" || l == "si" || l == "sí" || l == "yes") return (true, true);
                if (l == "n" || l == "no" || l == "cancel") return (true, false);
                return (false, false);
            });

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var opciones = (destructive != null ? new[] { destructive } : new string[0]).Concat(buttons ?? new string[0]).ToList();
            var texto = "[opciones] " + title + "\n" + string.Join("\n", opciones.Select((o, i) => "  " + (i + 1) + ". " + o))
                + (cancel != null ? "\n  cancel. " + cancel : "");
            return Dialogos.Preguntar(texto, linea =>
            {
                if (linea == "cancel") return (true, cancel);
                if (int.TryParse(linea, out var n) && n >= 1 && n <= opciones.Count) return (true, opciones[n - 1]);
                return (false, null);
            });
        }

        public Task<DatePromptResult> DatePromptAsync(string title, DateTime? selectedDate) =>
            Dialogos.Preguntar("[fecha] " + title + " (yyyy-mm-dd o cancel)", linea =>
            {
                if (linea == "cancel") return (true, new DatePromptResult(false, selectedDate ?? DateTime.Today));
                if (DateTime.TryParseExact(linea, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out var fecha))
                    return (true, new DatePromptResult(true, fecha));
                return (false, null);
            });

        /// <summary>
        /// The dismissTimer argument is ignored and the message is only printed, whereas
        /// Acr.UserDialogs shows a toast for that length of time.
        /// </summary>
        public void Toast(string message, TimeSpan? dismissTimer = null) => Console.WriteLine("[aviso] " + message);

        public void ShowLoading(string title) => Console.WriteLine("[cargando] " + title);

        /// <summary>
        /// This does nothing, whereas Acr.UserDialogs closes the loading dialog opened by
        /// ShowLoading.
        /// </summary>
        public void HideLoading()
        {
        }

        public IProgressDialog Progress(string title)
        {
            Console.WriteLine("[progreso] " + title);
            return new Progreso { Title = title };
        }

        class Progreso : IProgressDialog
        {
            int _PercentComplete;
            public int PercentComplete
            {
                get => _PercentComplete;
                set { _PercentComplete = value; Console.WriteLine("[progreso] " + Title + ": " + value + "%"); }
            }
            public string Title { get; set; }
            /// <summary>
            /// Hide does nothing here, whereas the library's progress dialog closes when it is
            /// hidden.
            /// </summary>
            public void Hide() { }
        }
    }

    class ConexionTelefono : IConnectivity
    {
        public bool IsConnected { get; private set; } = true;

        public void Conectar(bool conectado)
        {
            IsConnected = conectado;
            Console.WriteLine("[red] " + (conectado ? "conectada" : "sin conexión"));
        }
    }

    /// <summary>
    /// Camera and gallery: each hands the next file given with `camera PATH` / `gallery PATH`,
    /// waiting for one when none was given yet.
    /// </summary>
    class CamaraTelefono : IMedia
    {
        readonly ConcurrentQueue<string> Fotos = new ConcurrentQueue<string>();
        readonly ConcurrentQueue<string> Galeria = new ConcurrentQueue<string>();
        TaskCompletionSource<string> EsperaFoto, EsperaGaleria;
        int Capturas;

        public Task Initialize() => Task.CompletedTask;
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// The options are ignored, so their Directory and Name settings do not apply; the copy
        /// always lands under camara with an IMG_ number.
        /// </summary>
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
            Copiar(await Siguiente(Fotos, ref EsperaFoto, "[cámara] escriba: camera RUTA"), "camara", "IMG_" + (++Capturas).ToString("0000"));

        /// <summary>A picked photo, like a captured one, is copied into the app's own folder.</summary>
        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            var ruta = await Siguiente(Galeria, ref EsperaGaleria, "[galería] escriba: gallery RUTA");
            return Copiar(ruta, "galeria", Path.GetFileNameWithoutExtension(ruta ?? ""));
        }

        static MediaFile Copiar(string ruta, string carpeta, string nombre)
        {
            if (string.IsNullOrEmpty(ruta))
                return null;
            carpeta = Path.Combine(Dispositivo.Datos, carpeta, DateTime.Now.Ticks.ToString());
            Directory.CreateDirectory(carpeta);
            var copia = Path.Combine(carpeta, nombre + Path.GetExtension(ruta));
            File.Copy(ruta, copia);
            return new MediaFile(copia);
        }

        Task<string> Siguiente(ConcurrentQueue<string> cola, ref TaskCompletionSource<string> espera, string aviso)
        {
            if (cola.TryDequeue(out var ruta))
                return Task.FromResult(ruta);
            Console.WriteLine(aviso);
            espera = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            Dispositivo.EsperandoEntrada = true;
            return espera.Task;
        }

        public void Dar(bool camara, string ruta)
        {
            if (!string.IsNullOrEmpty(ruta) && !File.Exists(ruta))
                throw new InvalidOperationException("no existe " + ruta);
            var espera = camara ? EsperaFoto : EsperaGaleria;
            if (espera != null && !espera.Task.IsCompleted)
            {
                Dispositivo.EsperandoEntrada = false;
                espera.SetResult(ruta);
            }
            else
                (camara ? Fotos : Galeria).Enqueue(ruta);
        }
    }

    class GpsTelefono : IGeolocator
    {
        public Position Actual;

        public bool AllowsBackgroundUpdates { get; set; }
        public double DesiredAccuracy { get; set; }
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled => Actual != null;
        /// <summary>
        /// This is always false, and StartListeningAsync below returns false, so no listening
        /// session starts and PositionChanged and PositionError are never raised, unlike the
        /// Geolocator plugin.
        /// </summary>
        public bool IsListening => false;
        public bool PausesLocationUpdatesAutomatically { get; set; }
        public bool SupportsHeading => false;

        public event EventHandler<PositionEventArgs> PositionChanged;
        public event EventHandler<PositionErrorEventArgs> PositionError;

        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Actual);

        /// <summary>Without a fix (`gps LAT LON`) the request times out, as on a device.</summary>
        public Task<Position> GetPositionAsync(int timeoutMilliseconds = -1, CancellationToken? token = null, bool includeHeading = false) =>
            Actual != null ? Task.FromResult(Actual) : Task.FromException<Position>(new TaskCanceledException("sin señal de GPS"));

        /// <summary>
        /// The timeout is dropped, and the other overload also ignores its timeout: without a fix
        /// both fail at once instead of waiting as the plugin does.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false) =>
            GetPositionAsync(-1, token, includeHeading);

        public Task<bool> StartListeningAsync(int minTime, double minDistance, bool includeHeading = false) => Task.FromResult(false);
        public Task<bool> StopListeningAsync() => Task.FromResult(true);
    }

    class PermisosTelefono : IPermissions
    {
        /// <summary>
        /// Every requested permission is granted at once without asking, whereas the Permissions
        /// plugin prompts the user and can return Denied.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
    }

    class ArchivosTelefono : IFileHelper
    {
        public string GetLocalFilePath(string FileName) => Path.Combine(Dispositivo.Datos, FileName);
    }

    class EditorImagenes : IImageEditor
    {
        public Task<Size> GetSize(byte[] ImageData)
        {
            using (var codec = SKCodec.Create(new MemoryStream(ImageData)))
                return Task.FromResult(new Size(codec.Info.Width, codec.Info.Height));
        }

        public Task<byte[]> Resize(byte[] ImageData, int Width, int Height)
        {
            using (var original = SKBitmap.Decode(ImageData))
            using (var redimensionada = original.Resize(new SKImageInfo(Width, Height), new SKSamplingOptions(SKFilterMode.Linear)))
            using (var imagen = SKImage.FromBitmap(redimensionada))
            using (var datos = imagen.Encode(SKEncodedImageFormat.Jpeg, 90))
                return Task.FromResult(datos.ToArray());
        }
    }

    static class Dispositivo
    {
        public static string Datos;
        public static volatile bool EsperandoEntrada;
        public static ConexionTelefono Conexion = new ConexionTelefono();
        static readonly CamaraTelefono Camara_ = new CamaraTelefono();
        static readonly GpsTelefono Gps = new GpsTelefono();
        static TaskCompletionSource<ZXing.Result> EsperaCodigo;

        /// <summary>Sets the device stand-ins and the data folder (PHONE_DATA, else ./phone-data).</summary>
        public static void Instalar()
        {
            Datos = Path.GetFullPath(Environment.GetEnvironmentVariable("PHONE_DATA") ?? "phone-data");
            Directory.CreateDirectory(Datos);
            Plugin.Settings.CrossSettings.Folder = Datos;
            PCLStorage.FileSystem.LocalStoragePath = Datos;

            UserDialogs.Instance = new DialogosTelefono();
            CrossConnectivity.Current = Conexion;
            CrossMedia.Current = Camara_;
            CrossGeolocator.Current = Gps;
            CrossPermissions.Current = new PermisosTelefono();
            DependencyService.Register<IFileHelper, ArchivosTelefono>();
            DependencyService.Register<IImageEditor, EditorImagenes>();
            MobileBarcodeScanner.ScanHandler = () =>
            {
                Console.WriteLine("[escáner] escriba: scan TEXTO");
                EsperaCodigo = new TaskCompletionSource<ZXing.Result>(TaskCreationOptions.RunContinuationsAsynchronously);
                EsperandoEntrada = true;
                return EsperaCodigo.Task;
            };
        }

        public static void Posicion(double latitud, double longitud) =>
            Gps.Actual = new Position { Latitude = latitud, Longitude = longitud };

        public static void Camara(string ruta) => Camara_.Dar(true, ruta);
        public static void Galeria(string ruta) => Camara_.Dar(false, ruta);

        /// <summary>A code read by the scanner view on the page, or by a scan the app started.</summary>
        public static void Escanear(string texto)
        {
            var resultado = new ZXing.Result(texto, null, null, ZXing.BarcodeFormat.QR_CODE);
            if (EsperaCodigo != null && !EsperaCodigo.Task.IsCompleted)
            {
                EsperandoEntrada = false;
                EsperaCodigo.SetResult(resultado);
                return;
            }
            var pagina = new Pantalla().PaginaVisible(out _) as ContentPage;
            var vista = Buscar(pagina?.Content) ?? throw new InvalidOperationException("no hay escáner en la pantalla");
            vista.ReportScanResult(resultado);
        }

        static ZXingScannerView Buscar(Element elemento)
        {
            if (elemento is ZXingScannerView vista)
                return vista;
            IEnumerable<Element> hijos = elemento is ContentView cv ? new Element[] { cv.Content }
                : elemento is Layout l ? ((ILayoutController)l).Children : new Element[0];
            return hijos.Select(Buscar).FirstOrDefault(v => v != null);
        }
    }
}
