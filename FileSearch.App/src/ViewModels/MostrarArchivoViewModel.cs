/*
 * Prepares a single file for display. An image is shown through a generated HTML page, and any
 * other file is kept as a URL that AbrirArchivoExterno opens through IUrlOpener. SetArchivo
 * chooses between the two by the URL's ending and sets EsImagen, which stays null until the first
 * call.
 */
using FileSearch.ModeloAPI;
using Valrotra.XamSupport.Interfaces;
using Valrotra.XamSupport.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace FileSearch.App.ViewModels
{
    public class MostrarArchivoViewModel : BaseNavigationViewModel
    {
        #region Miembros

        private bool? _EsImagen;
        private string _HtmlImagen;
        private ICommand _AbrirArchivoExterno;

        /// <summary>
        /// Matched against the end of the URL without a leading dot and ignoring case; filled once
        /// by the static constructor.
        /// </summary>
        private static readonly IReadOnlyCollection<string> ExtensionesImagenes;

        /// <summary>
        /// Assigned only for non-image files.
        /// </summary>
        private string FileUrl;
        private IUrlOpener UrlOpener;
        #endregion

        #region Propiedades
        public string HtmlImagen { get => _HtmlImagen; set => SetProperty(ref _HtmlImagen, value); }
        public ICommand AbrirArchivoExterno { get => _AbrirArchivoExterno; set => SetProperty(ref _AbrirArchivoExterno, value); }
        public bool? EsImagen { get => _EsImagen; set => SetProperty(ref _EsImagen, value); }
        #endregion
        static MostrarArchivoViewModel()
        {
            ExtensionesImagenes = new ReadOnlyCollection<string>(new List<string>()
            {
                "jpg",
                "jpeg",
                "gif",
                "tiff",
                "bmp",
                "png",
            });
        }
        public MostrarArchivoViewModel(IUrlOpener UrlOpener)
        {
            this.UrlOpener = UrlOpener;
            this.AbrirArchivoExterno = new Command(ExecuteAbrirArchivoExterno);
        }

        #region Comandos
        private void ExecuteAbrirArchivoExterno()
        {
            // Does nothing while no non-image URL has been stored.
            if (!string.IsNullOrWhiteSpace(FileUrl))
            {
                UrlOpener.OpenUrl(FileUrl);
            }
        }
        #endregion

        public void SetArchivo(ResultadoPreviewArchivoItem Archivo)
        {
            // For example, a URL ending in '.PNG' matches 'png' and is shown as an image, while
            // one ending in '.pdf' takes the external-open path.
            if (ExtensionesImagenes.Any(ext => Archivo.FileUrl.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
            {
                this.EsImagen = true;
                // The image URL goes only into the HTML, so FileUrl is left as it was.
                this.HtmlImagen = ObtenerHTMLDeImagen(Archivo.FileUrl);
            }
            else
            {
                this.EsImagen = false;
                this.FileUrl = Archivo.FileUrl;
            }
        }

        /// <summary>
        /// The URL is HTML-encoded into the src attribute, so a quote in it cannot end the attribute
        /// early. The viewport allows pinch zoom up to 3x, and the image is scaled to the page
        /// width.
        /// </summary>
        private string ObtenerHTMLDeImagen(string UrlImagen)
        {
            // Doubled braces in this interpolated verbatim string produce literal CSS braces, and
            // doubled quotes produce single quote characters in the markup.
            return $@"<!DOCTYPE html>
                <html lang=""en-us"">
                <head>
                    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0, maximum-scale=3.0, user-scalable=yes"" />
                    <title></title>
                    <style>
                        body {{
                            margin: 1em;
                            font-family: HelveticaNeue-Light, HelveticaNeue-UltraLight, Helvetica, Consolas, 'Courier New';
                        }}
                    </style>
                </head>
                <body>
                    <img src=""{System.Net.WebUtility.HtmlEncode(UrlImagen)}"" style=""width: 100%"" />
                </body>
                </html>";
        }
    }
}
