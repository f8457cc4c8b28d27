// The phone's screen: the visible page written out as text, each thing that can be touched
// numbered. Part of the phone stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;

namespace FileSearch.Phone
{
    class Pantalla
    {
        /// <summary>What each number of the last screen stands for.</summary>
        public readonly List<object> Objetivos = new List<object>();
        public TabbedPage Pestanas { get; private set; }

        readonly ConditionalWeakTable<ListView, HashSet<object>> FilasMostradas = new ConditionalWeakTable<ListView, HashSet<object>>();
        Page UltimaPagina;

        /// <summary>A row of a list: tapping it goes through the list.</summary>
        public class Fila
        {
            public ListView Lista;
            public int Indice;
            public Cell Celda;
        }

        public static Page PaginaSuperior()
        {
            var principal = Application.Current?.MainPage;
            if (principal == null)
                return null;
            return principal.Navigation.ModalStack.LastOrDefault() ?? principal;
        }

        /// <summary>The page whose content shows, below navigation and tab pages.</summary>
        public Page PaginaVisible(out TabbedPage pestanas)
        {
            pestanas = null;
            var pagina = PaginaSuperior();
            while (true)
            {
                if (pagina is NavigationPage nav && nav.CurrentPage != null)
                    pagina = nav.CurrentPage;
                else if (pagina is TabbedPage tab && tab.CurrentPage != null)
                {
                    pestanas = tab;
                    pagina = tab.CurrentPage;
                }
                else
                    return pagina;
            }
        }

        /// <summary>Sends Appearing to a page that has just come into view.</summary>
        public bool ActualizarAparicion()
        {
            // A real platform's renderers raise Appearing and Disappearing as pages are shown and
            // hidden. Here they are sent only when this is called and the innermost visible page
            // has changed since the last call.
            var pagina = PaginaVisible(out _);
            if (pagina == UltimaPagina)
                return false;
            UltimaPagina?.SendDisappearing();
            UltimaPagina = pagina;
            pagina?.SendAppearing();
            return true;
        }

        /// <summary>Raises ItemAppearing for the rows of the visible page that haven't appeared yet.</summary>
        public bool MostrarFilas()
        {
            var pagina = PaginaVisible(out _);
            bool alguna = false;
            foreach (var lista in Listas(pagina as ContentPage == null ? null : ((ContentPage)pagina).Content))
            {
                var mostradas = FilasMostradas.GetOrCreateValue(lista);
                var filas = lista.TemplatedItems;
                for (int i = 0; i < filas.Count; i++)
                {
                    var celda = filas[i];
                    var item = celda.BindingContext;
                    if (item != null && mostradas.Add(item))
                    {
                        // Each bound item of each visible list is reported as appearing once,
                        // whether or not its row would fit on a screen. A real ListView renderer
                        // raises ItemAppearing only as rows scroll into view.
                        lista.SendCellAppearing(celda);
                        alguna = true;
                    }
                }
            }
            return alguna;
        }

        IEnumerable<ListView> Listas(Element elemento)
        {
            if (elemento == null || (elemento is VisualElement ve && !ve.IsVisible))
                yield break;
            if (elemento is ListView lista)
            {
                yield return lista;
                yield break;
            }
            foreach (var hijo in Hijos(elemento))
                foreach (var l in Listas(hijo))
                    yield return l;
        }

        static IEnumerable<Element> Hijos(Element elemento)
        {
            switch (elemento)
            {
                case ScrollView scroll: return new Element[] { scroll.Content };
                case ContentView contenido: return new Element[] { contenido.Content };
                case Layout layout: return ((ILayoutController)layout).Children;
                default: return new Element[0];
            }
        }

        public string Dibujar()
        {
            Objetivos.Clear();
            var texto = new StringBuilder();
            var pagina = PaginaVisible(out var pestanas);
            Pestanas = pestanas;
            if (pagina == null)
                return "(sin página)";

            texto.AppendLine("==== " + (pagina.Title ?? pagina.GetType().Name) + " ====");
            if (pestanas != null)
                texto.AppendLine("Pestañas: " + string.Join("  ", pestanas.Children.Select((p, i) =>
                    "tab " + i + ": " + p.Title + (p == pestanas.CurrentPage ? " *" : ""))));

            var barra = pagina.ToolbarItems.Concat(pestanas?.ToolbarItems ?? new List<ToolbarItem>()).ToList();
            if (barra.Any())
                texto.AppendLine("Barra: " + string.Join("  ", barra.Select(t => Numerar(t) + " " + t.Text)));

            var partes = new List<string>();
            if (pagina is ContentPage cp)
                Ver(cp.Content, partes);
            foreach (var parte in partes)
                texto.AppendLine(parte);
            return texto.ToString();
        }

        string Numerar(object objetivo)
        {
            Objetivos.Add(objetivo);
            return "[" + Objetivos.Count + "]";
        }

        void Ver(Element elemento, List<string> partes)
        {
            if (elemento == null || (elemento is VisualElement ve && !ve.IsVisible))
                return;

            string tocar = "";
            if (elemento is View vista && vista.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                tocar = Numerar(vista) + " ";

            switch (elemento)
            {
                case Label label:
                    var textoLabel = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(textoLabel) || tocar != "")
                        partes.Add(tocar + textoLabel);
                    return;
                case Button boton:
                    partes.Add(Numerar(boton) + " (" + boton.Text + ")" + (boton.IsEnabled ? "" : " [desactivado]"));
                    return;
                case SearchBar busqueda:
                    partes.Add(Numerar(busqueda) + " " + (busqueda.Placeholder ?? "Buscar") + ": «" + busqueda.Text + "»");
                    return;
                case Entry entrada:
                    var valor = entrada.IsPassword ? new string('*', entrada.Text?.Length ?? 0) : entrada.Text;
                    partes.Add(Numerar(entrada) + " " + (entrada.Placeholder ?? "") + ": «" + valor + "»" + (entrada.IsEnabled ? "" : " [desactivado]"));
                    return;
                case Editor editor:
                    partes.Add(Numerar(editor) + " " + (editor.Placeholder ?? "") + ": «" + editor.Text + "»");
                    return;
                case Picker selector:
                    var opciones = new List<string>();
                    for (int i = 0; i < selector.Items.Count; i++)
                        opciones.Add(i + "=" + selector.Items[i]);
                    partes.Add(Numerar(selector) + " " + (selector.Title ?? "") + ": «" + (selector.SelectedIndex >= 0 && selector.SelectedIndex < selector.Items.Count ? selector.Items[selector.SelectedIndex] : "") + "» {" + string.Join(", ", opciones) + "}");
                    return;
                case DatePicker fecha:
                    partes.Add(Numerar(fecha) + " " + fecha.Date.ToString("yyyy-MM-dd"));
                    return;
                case Stepper paso:
                    partes.Add(Numerar(paso) + " " + paso.Value + " (" + paso.Minimum + ".." + paso.Maximum + ")");
                    return;
                case Switch interruptor:
                    partes.Add(Numerar(interruptor) + " " + (interruptor.IsToggled ? "sí" : "no"));
                    return;
                case ActivityIndicator actividad:
                    if (actividad.IsRunning)
                        partes.Add("(cargando…)");
                    return;
                case Image imagen:
                    partes.Add(tocar + "[imagen " + Fuente(imagen.Source) + "]");
                    return;
                case WebView web:
                    var fuenteWeb = web.Source is UrlWebViewSource url ? url.Url : (web.Source as HtmlWebViewSource)?.Html;
                    partes.Add("[web " + System.Text.RegularExpressions.Regex.Replace(fuenteWeb ?? "", @"\s+", " ") + "]");
                    return;
                case ListView lista:
                    VerLista(lista, partes);
                    return;
                case TableView tabla:
                    foreach (var seccion in tabla.Root)
                    {
                        if (!string.IsNullOrWhiteSpace(seccion.Title))
                            partes.Add("-- " + seccion.Title + " --");
                        foreach (var celda in seccion)
                            partes.Add(Numerar(celda) + " " + Celda(celda));
                    }
                    return;
            }

            if (tocar != "")
                partes.Add(tocar + "(tocar)");
            foreach (var hijo in Hijos(elemento))
                Ver(hijo, partes);
        }

        void VerLista(ListView lista, List<string> partes)
        {
            if (lista.IsPullToRefreshEnabled)
                partes.Add(Numerar(lista) + " (deslizar para actualizar)");
            if (lista.Header is View cabecera)
                Ver(cabecera, partes);
            else if (lista.Header != null)
                partes.Add(lista.Header.ToString());

            var filas = lista.TemplatedItems;
            for (int i = 0; i < filas.Count; i++)
            {
                var celda = filas[i];
                partes.Add(Numerar(new Fila { Lista = lista, Indice = i, Celda = celda }) + " " + Celda(celda));
                foreach (var accion in celda.ContextActions)
                    partes.Add("      " + Numerar(accion) + " " + accion.Text);
            }

            if (lista.Footer is View pie)
                Ver(pie, partes);
            else if (lista.Footer != null)
                partes.Add(lista.Footer.ToString());
        }

        /// <summary>A cell on one line; the controls inside it keep their own numbers.</summary>
        string Celda(Cell celda)
        {
            switch (celda)
            {
                case ImageCell imagen:
                    return Unir(imagen.Text, imagen.Detail) + " [imagen " + Fuente(imagen.ImageSource) + "]";
                case TextCell texto:
                    return Unir(texto.Text, texto.Detail);
                case EntryCell entrada:
                    return Unir(entrada.Label, "«" + entrada.Text + "»");
                case SwitchCell interruptor:
                    return Unir(interruptor.Text, interruptor.On ? "sí" : "no");
                case ViewCell vista:
                    var partes = new List<string>();
                    Ver(vista.View, partes);
                    return string.Join(" | ", partes);
            }
            return celda.GetType().Name;
        }

        static string Unir(params string[] textos) =>
            string.Join(" | ", textos.Where(t => !string.IsNullOrWhiteSpace(t)));

        static string Fuente(ImageSource fuente)
        {
            switch (fuente)
            {
                case FileImageSource archivo: return archivo.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return "-";
                default: return fuente.GetType().Name;
            }
        }

        public static void TocarCelda(Cell celda)
        {
            typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(celda, null);
        }
    }
}
