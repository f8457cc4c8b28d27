// The phone: a console program that does the platform's part for the app and no more. It shows
// the visible page as text and reads one command a line (see README). Stand-in for a device.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FileSearch.Phone
{
    static class Program
    {
        static HiloUI UI;
        static readonly Pantalla Pantalla = new Pantalla();
        static readonly TimeSpan Quietud = TimeSpan.FromMilliseconds(
            int.TryParse(Environment.GetEnvironmentVariable("PHONE_QUIET_MS"), out var ms) ? ms : 400);

        static int Main()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            DiagnosticListener.AllListeners.Subscribe(new ObservadorHttp());

            UI = Preparar();
            UI.Invocar(() => new FileSearch.App.App()).Wait();
            Mostrar();

            string linea;
            while ((linea = Console.ReadLine()) != null)
            {
                linea = linea.Trim();
                if (linea.Length == 0 || linea.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + linea);
                if (linea == "quit")
                    break;

                var pregunta = Dialogos.Pendiente;
                if (pregunta != null)
                {
                    if (!pregunta.Responder(linea))
                        Console.WriteLine("(respuesta no válida)");
                }
                else
                {
                    try
                    {
                        UI.Invocar(() => Ejecutar(linea)).Wait();
                    }
                    catch (AggregateException ex)
                    {
                        Console.WriteLine("(" + ex.InnerException.Message + ")");
                    }
                }
                Mostrar();
            }
            return 0;
        }

        /// <summary>The platform's part: the UI thread, Forms' platform services and the devices.</summary>
        public static HiloUI Preparar()
        {
            var ui = new HiloUI();
            Device.PlatformServices = new ServiciosPlataforma(ui);
            Device.Info = new InfoDispositivo();
            DependencyService.Register<ISystemResourcesProvider, RecursosSistema>();
            Dispositivo.Instalar();
            return ui;
        }

        /// <summary>Waits until the app is idle, then prints the dialog waiting for an answer, or the page.</summary>
        static void Mostrar()
        {
            for (int vuelta = 0; vuelta < 10; vuelta++)
            {
                EsperarInactivo();
                if (Dialogos.Pendiente != null)
                    break;
                bool cambio = false;
                UI.Invocar(() => cambio = Pantalla.ActualizarAparicion() | Pantalla.MostrarFilas()).Wait();
                if (!cambio)
                    break;
            }

            var pregunta = Dialogos.Pendiente;
            if (pregunta != null)
            {
                Console.WriteLine(pregunta.Texto);
                return;
            }
            string texto = null;
            UI.Invocar(() => texto = Pantalla.Dibujar()).Wait();
            Console.Write(texto);
        }

        static void EsperarInactivo()
        {
            var limite = DateTime.UtcNow.AddSeconds(120);
            long completados = -1;
            var actividadFondo = DateTime.UtcNow;
            while (DateTime.UtcNow < limite)
            {
                Thread.Sleep(50);
                if (Dialogos.Pendiente != null || Dispositivo.EsperandoEntrada)
                    return;
                // Work the app sends to the thread pool (local database queries, searches started
                // from a timer) counts as activity too.
                ThreadPool.GetMaxThreads(out var maximo, out _);
                ThreadPool.GetAvailableThreads(out var disponibles, out _);
                if (ThreadPool.CompletedWorkItemCount != completados || ThreadPool.PendingWorkItemCount > 0 || maximo - disponibles > 0)
                {
                    completados = ThreadPool.CompletedWorkItemCount;
                    actividadFondo = DateTime.UtcNow;
                }
                // A command still running (an awaited delay, say) gets a longer quiet time. Timers
                // are asked first: one that has just run has already stamped the UI's activity.
                var quietud = UI.Operaciones > 0 ? Quietud + TimeSpan.FromMilliseconds(1200) : Quietud;
                if (!UI.TimerProximo(TimeSpan.FromSeconds(1))
                    && UI.Pendientes == 0 && ObservadorHttp.EnCurso == 0
                    && DateTime.UtcNow - UI.UltimaActividad > quietud && DateTime.UtcNow - actividadFondo > quietud)
                    return;
            }
        }

        static void Ejecutar(string linea)
        {
            var partes = linea.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var orden = partes[0];
            string resto = linea.Length > orden.Length ? linea.Substring(orden.Length).Trim() : "";

            switch (orden)
            {
                case "tap": Tocar(Objetivo(partes)); return;
                case "type":
                    var objetivo = Objetivo(partes);
                    var texto = partes.Length > 2 ? partes[2] : "";
                    if (objetivo is InputView entrada) entrada.Text = texto;
                    else if (objetivo is SearchBar busqueda) busqueda.Text = texto;
                    else throw new InvalidOperationException("no se puede escribir ahí");
                    return;
                case "search": ((SearchBar)Objetivo(partes)).OnSearchButtonPressed(); return;
                case "pick":
                    var selector = Objetivo(partes);
                    if (selector is Picker picker) picker.SelectedIndex = int.Parse(partes[2]);
                    else if (selector is DatePicker fecha) fecha.Date = DateTime.ParseExact(partes[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    return;
                case "step": ((Stepper)Objetivo(partes)).Value = double.Parse(partes[2], CultureInfo.InvariantCulture); return;
                case "tab":
                    var pestanas = Pantalla.Pestanas ?? throw new InvalidOperationException("no hay pestañas");
                    pestanas.CurrentPage = pestanas.Children[int.Parse(partes[1])];
                    return;
                case "back": Atras(); return;
                case "net": Dispositivo.Conexion.Conectar(resto == "on"); return;
                case "gps":
                    Dispositivo.Posicion(double.Parse(partes[1], CultureInfo.InvariantCulture), double.Parse(partes[2], CultureInfo.InvariantCulture));
                    return;
                case "camera": Dispositivo.Camara(resto); return;
                case "gallery": Dispositivo.Galeria(resto); return;
                case "scan": Dispositivo.Escanear(resto); return;
            }
            throw new InvalidOperationException("orden desconocida: " + orden);
        }

        static object Objetivo(string[] partes)
        {
            int numero = int.Parse(partes[1]);
            if (numero < 1 || numero > Pantalla.Objetivos.Count)
                throw new InvalidOperationException("no hay [" + numero + "] en la pantalla");
            return Pantalla.Objetivos[numero - 1];
        }

        static void Tocar(object objetivo)
        {
            switch (objetivo)
            {
                case Button boton: boton.SendClicked(); break;
                case MenuItem menu: ((IMenuItemController)menu).Activate(); break;
                case ListView lista: lista.BeginRefresh(); break;
                case Pantalla.Fila fila: fila.Lista.NotifyRowTapped(fila.Indice, fila.Celda); break;
                case Cell celda: Pantalla.TocarCelda(celda); break;
                case Xamarin.Forms.Switch interruptor: interruptor.IsToggled = !interruptor.IsToggled; break;
                case View vista:
                    foreach (var gesto in vista.GestureRecognizers.OfType<TapGestureRecognizer>())
                        gesto.SendTapped(vista);
                    break;
                default: throw new InvalidOperationException("no se puede tocar");
            }
        }

        /// <summary>The back button: the top modal page, else the navigation stack.</summary>
        static void Atras()
        {
            var principal = Application.Current.MainPage;
            var modal = principal.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    principal.Navigation.PopModalAsync();
                return;
            }
            // If the main page does not handle back, a message is printed and nothing else
            // happens; an Android device would leave the app at this point.
            if (!principal.SendBackButtonPressed())
                Console.WriteLine("(no hay página anterior)");
        }
    }
}
