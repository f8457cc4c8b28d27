/*
 * A result list of file previews with a separate total, each item holding file metadata and two
 * URLs.
 */
using System.Collections.Generic;
using System;

namespace FileSearch.ModeloAPI
{
    public class ResultadoPreviewArchivoItem
    {
        public int ArchivoId { get; set; }
        public string Categoria { get; set; }
        public string Pais { get; set; }
        public string Estado { get; set; }
        public string Ciudad { get; set; }
        public string Ubicacion { get; set; }
        public string Formato { get; set; }
        public DateTime? FechaCaptura { get; set; }
        public string Autor { get; set; }
        /// <summary>
        /// Held as text, so sorting by size needs the value parsed first.
        /// </summary>
        public string Tamano { get; set; }
        public string Comentarios { get; set; }
        public string ThumbnailUrl { get; set; }
        public string FileUrl { get; set; }
        public string FileName { get; set; }
    }

    public class ResultadoPreviewArchivo
    {
        public IList<ResultadoPreviewArchivoItem> Archivos { get; set; }
        /// <summary>
        /// Independent of Archivos.Count, so it may describe more files than the list holds.
        /// </summary>
        public int TotalArchivos { get; set; }
    }
}
