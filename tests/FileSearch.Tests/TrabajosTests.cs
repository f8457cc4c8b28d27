/*
 * End-to-end jobs typed into the phone program against the shared API process, one test per job.
 * The jobs are sign-in, the cargo list, its filters, changing company and signing out, the cargo
 * and file tabs, uploads, sync with its offline queue, and offline use. Each test opens its own
 * Telefono, most through AnaEnAzteca, which signs in the seeded user, picks a company and waits
 * for the 44-cargo list. Every count and text asserted comes from the API's seed data and from the
 * printed screens, where alerts print as "[alerta]" lines and opened links as "[abrir]" lines.
 * Being in the "Telefono" collection, these tests share one API and run one at a time.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit.Abstractions;

namespace FileSearch.Tests
{
    /// <summary>The jobs of PLAN.md, typed into the phone against the API stand-in.</summary>
    [Collection("Telefono")]
    public class TrabajosTests(Api api, ITestOutputHelper salida)
    {
        const string Ana = "ana.lopez@filesearch.example", ClaveAna = "Azteca2025";

        /// <summary>
        /// Given an earlier phone's data folder, the new phone starts on that saved state; without
        /// one it gets a fresh folder that it deletes on dispose.
        /// </summary>
        Telefono Abrir(string datos = null) => new Telefono(api, salida, datos);

        /// <summary>Ana signed in with Transportes Azteca, the list loaded.</summary>
        Telefono AnaEnAzteca()
        {
            var t = Abrir();
            t.IniciarSesion(Ana, ClaveAna);
            t.Opcion("Transportes Azteca");
            t.Muestra("44 Cargas");
            return t;
        }

        /// <summary>
        /// Counts cargo rows by the "Agregar Archivo" text each row carries, so 44 rows give 44.
        /// </summary>
        static int Filas(string pantalla) => Regex.Matches(pantalla, "Agregar Archivo").Count;

        [Fact]
        public void Job1_sign_in()
        {
            using var t = Abrir();
            t.Tocar("Iniciar Sesión");
            t.Muestra("[alerta] Ingrese su Email y Contraseña para continuar");
            t.IniciarSesion(Ana, "Incorrecta1");
            t.Muestra("[alerta] Usuario o contraseña incorrectos.", "==== Iniciar Sesión");
            t.Escribir("Email", "ana.lopez");
            t.Tocar("Iniciar Sesión");
            t.Muestra("[alerta] Ingrese su Email y Contraseña para continuar");
            t.Tocar("¿Olvidó su contraseña?");
            // The expected link is read from ProductionAppConfig, so the test follows that setting
            // rather than a fixed address.
            t.Muestra("[abrir] " + new FileSearch.App.BL.ProductionAppConfig().ForgotPasswordUrl);
            t.IniciarSesion(Ana, ClaveAna);
            t.Opcion("Transportes Azteca");
            t.Muestra("==== Cargas", "44 Cargas");
            // Closing ends the first phone and checks its transcript before a second phone opens
            // the same folder and goes straight to the list.
            t.Cerrar();

            using (var otra = Abrir(t.Datos))
            {
                otra.Muestra("==== Cargas", "44 Cargas");
                otra.Cerrar();
            }

            // After the restart the API no longer accepts the saved session, so a phone on the
            // same data is sent back to sign-in; this phone also reads the API's new port.
            api.Reiniciar();
            using var rechazada = Abrir(t.Datos);
            rechazada.Muestra("==== Iniciar Sesión");
            rechazada.Cerrar();
        }

        [Fact]
        public void Job2_cargo_list()
        {
            using var t = AnaEnAzteca();
            Assert.Equal(44, Filas(t.Ultimo));
            t.Escribir("Búsqueda", "ABCU");
            t.Muestra("3 Cargas", "ABCU1234567", "ABCU1234568", "ABCU1234576");
            Assert.Equal(3, Filas(t.Ultimo));
            t.Escribir("Búsqueda", "");
            t.Muestra("44 Cargas");
            t.Tocar("deslizar para actualizar");
            t.Muestra("44 Cargas");
            Assert.Equal(44, Filas(t.Ultimo));
            t.Cerrar();
        }

        [Fact]
        public void Job3_cargo_filters()
        {
            using var t = AnaEnAzteca();
            t.Tocar("Filtrar");
            t.Muestra("{0=Todas, 1=Transportes Azteca}");
            // Tapping a date field prints a date prompt; the next line sent is taken as the date.
            t.Tocar("Desde");
            t.Enviar("2025-03-01");
            t.Elegir("Estado", "Todos");
            t.Elegir("Tipo", "Contenedor");
            t.Escribir("Origen", "Veracruz");
            t.Tocar("Buscar");
            t.Muestra("6 Cargas");
            // Each of the six rows shows the typed origin and a sailing month from March to June,
            // none earlier than the start date.
            Assert.Equal(6, Regex.Matches(t.Ultimo, @"Origen: Veracruz \| Zarpe: \d+/(Mar|Apr|May|Jun)/2025").Count);
            t.Tocar("Filtrar");
            t.Tocar("Hasta");
            t.Enviar("2025-03-31");
            t.Escribir("Destino", "Long Beach");
            t.Tocar("Buscar");
            t.Muestra("1 Carga", "ABCU1234576");
            t.Tocar("Filtrar");
            // The destination is cleared so it stops narrowing the list; Elegir matches the
            // vessel's option text without regard to case.
            t.Escribir("Destino", "");
            t.Escribir("Linea Naviera", "Atlántica");
            t.Elegir("Barco", "Mv Aurora Austral");
            t.Escribir("Viaje", "117W");
            t.Tocar("Buscar");
            t.Muestra("1 Carga", "TGHU7698401");
            t.Cerrar();
        }

        [Fact]
        public void Job4_change_company_and_sign_out()
        {
            using var t = Abrir();
            t.IniciarSesion(Ana, ClaveAna);
            t.Muestra("[opciones] Seleccionar Empresa");
            t.Opcion("Transportes Azteca");
            t.Tocar("Cambiar Empresa");
            t.Muestra("(Actual) Transportes Azteca", "Importadora Sol");
            // Choosing a licence entry switches the list to that licence's six cargos.
            t.Opcion("Grupo Pacífico (licencia)");
            t.Muestra("Empresa Cambiada", "6 Cargas");
            Assert.Equal(6, Filas(t.Ultimo));
            t.Tocar("Cambiar Empresa");
            t.Opcion("Importadora Sol");
            t.Muestra("[alerta] Usted no tiene permiso para leer en el explorador", "No se encontraron cargas");
            Assert.Equal(0, Filas(t.Ultimo));
            t.Tocar("Cerrar Sesión");
            t.Enviar("y");
            t.Muestra("==== Iniciar Sesión");

            t.IniciarSesion("luis.ramirez@filesearch.example", "Golfo2025");
            // This second user has one company, so sign-in skips the choice, shows a notice and
            // loads its six cargos.
            t.Muestra("[alerta] Solo tiene acceso a Naviera del Golfo", "6 Cargas", "MSCU7654321");
            Assert.Equal(6, Filas(t.Ultimo));
            t.Cerrar();
        }

        [Fact]
        public void Job5_cargo_tabs()
        {
            using var t = AnaEnAzteca();
            t.Escribir("Búsqueda", "ABCU1234567");
            t.Tocar("ABCU1234567");
            t.Muestra("3 Archivos", "Documento |", "Daño |", "Fotografia |");
            // "tab 1" switches to the cargo's detail tab and "tab 0" back to its files.
            t.Enviar("tab 1");
            t.Muestra("Identificador | ABCU1234567", "Barco | MV Aurora Austral", "Viaje | 024E");
            t.Enviar("tab 0");
            t.Tocar("Filtrar");
            // Choosing a country and then a state fills the city picker with that state's cities.
            t.Elegir("País", "México");
            t.Elegir("Estado", "Colima");
            t.Muestra("1=Manzanillo, 2=Colima}");
            t.Elegir("Ciudad", "Manzanillo");
            t.Elegir("Formato", "Imagen");
            t.Tocar("Buscar");
            t.Muestra("2 Archivos", "Daño |", "Fotografia |");
            t.NoMuestra("Documento |");
            // Preview toggles thumbnails: the first tap shows thumbnail URLs, the second hides
            // them.
            t.Tocar("Preview");
            t.Muestra("2 Archivos", "/thumbnail.");
            t.Tocar("Preview");
            t.NoMuestra("/thumbnail.");
            t.Cerrar();
        }

        [Fact]
        public void Job6_file_tabs()
        {
            using var t = AnaEnAzteca();
            t.Escribir("Búsqueda", "ABCU1234567");
            t.Tocar("ABCU1234567");
            t.Tocar("Documento");
            t.Tocar("Abrir Archivo Externo");
            t.Muestra("[abrir] http://api.filesearch.example:31500/files/3.pdf");
            t.Enviar("back");
            t.Enviar("back");

            t.Escribir("Búsqueda", "HLXU6470956");
            t.Tocar("HLXU6470956");
            t.Tocar("Inspeccion");
            t.Muestra("<img src=\"http://api.filesearch.example:31500/files/4.jpg\"");
            t.Enviar("tab 1");
            t.Muestra("Nombre | rayon-costado.jpg", "Ciudad | Long Beach");
            t.Tocar("Editar");
            t.Muestra("«Inspeccion» {0=Seleccionar,");
            // An emptied name is refused and the edit form stays open.
            t.Escribir("Nombre de Archivo", "");
            t.Tocar("Guardar");
            t.Muestra("[alerta] El nombre de archivo es obligatorio", "==== Editar Archivo");
            t.Escribir("Nombre de Archivo", "rayon-lateral.jpg");
            t.Elegir("Pais", "México");
            t.Elegir("Estado", "Veracruz");
            t.Elegir("Ciudad", "Xalapa");
            t.Tocar("Guardar");
            t.Muestra("[alerta] El archivo se ha editado exitosamente", "Nombre | rayon-lateral.jpg", "Estado | Veracruz", "Ciudad | Xalapa");
            t.Tocar("Eliminar");
            t.Muestra("[confirmar]");
            t.Enviar("y");
            t.Muestra("[alerta] El archivo fue eliminado", "==== Archivos", "No se encontraron archivos");

            t.Enviar("back");
            t.Tocar("Cambiar Empresa");
            // Under this company the user can view the file but neither edit nor delete it, and
            // its details stay as they were.
            t.Opcion("Naviera del Golfo");
            t.Escribir("Búsqueda", "MSCU7654321");
            t.Tocar("MSCU7654321");
            t.Tocar("Sello");
            t.Enviar("tab 1");
            t.Tocar("Editar");
            t.Muestra("[alerta] No tiene permisos para editar archivos");
            t.Tocar("Eliminar");
            t.Muestra("[alerta] No tiene permisos para eliminar archivos", "Nombre | placa-mscu7654321.jpg");
            t.Cerrar();
        }

        [Fact]
        public async Task Job7_upload_photos()
        {
            using var t = AnaEnAzteca();
            var grande = Path.Combine(t.Datos, "grande.jpg");
            // The 1100 by 1300 picture is written into the phone's data folder before it is
            // offered to the camera.
            EscribirBmp(grande, 1100, 1300);
            // "gps" sets the phone's position, which the upload form shows as a place name.
            t.Enviar("gps 19.17 -96.13");
            t.Escribir("Búsqueda", "CS-253065");
            t.Tocar("CS-253065");
            t.Muestra("No se encontraron archivos");
            t.Tocar("Agregar Archivos");
            t.Muestra("Carga | CS-253065", "Ubicación | [9] : «Veracruz, Ver., México»");
            t.Tocar("Archivo");
            // Each "gallery" or "camera" line is sent before the tap that uses it and names the
            // file that pick returns.
            t.Enviar("gallery " + Api.Semilla("danio-puerta.jpg"));
            t.Tocar("Galería");
            t.Enviar("camera " + grande);
            t.Tocar("Cámara");
            t.Muestra("danio-puerta.jpg", "IMG_0001.jpg");
            t.Tocar("Confirmar");
            t.Muestra("2 archivo(s) seleccionado(s)");
            t.Elegir("Clase", "Daño");
            t.Elegir("Pais", "México");
            t.Elegir("Estado", "Veracruz");
            t.Elegir("Ciudad", "Veracruz");
            t.Tocar("Guardar");
            t.Muestra("[alerta] Se guardaron 2 de 2 archivo(s)");

            t.Enviar("back");
            t.Tocar("CS-253065");
            t.Muestra("2 Archivos");
            Assert.Equal(2, Regex.Matches(t.Ultimo, @"Daño \| Capturado: .* \| Lugar Captura: Veracruz").Count);
            var medidas = new List<(int, int)>();
            // Opens each uploaded file and downloads the image its page shows, through the API as
            // proxy just as the phone is set up, then reads the JPEG's size.
            foreach (Match fila in Regex.Matches(t.Ultimo, @"\[(\d+)\] Daño \|"))
            {
                t.Enviar("tap " + fila.Groups[1].Value);
                var src = Regex.Match(t.Ultimo, "<img src=\"([^\"]+)\"");
                Assert.True(src.Success, t.Ultimo);
                using var cliente = new HttpClient(new HttpClientHandler { Proxy = new WebProxy(api.Url) });
                medidas.Add(MedidasJpeg(await cliente.GetByteArrayAsync(src.Groups[1].Value)));
                t.Enviar("back");
            }
            // One image is 200 by 140, and the 1100 by 1300 picture comes back 1080 wide with its
            // shape kept: 1300 × 1080 / 1100 is about 1276.4, stored as 1276.
            Assert.Contains((200, 140), medidas);
            Assert.Contains((1080, 1276), medidas);
            t.Cerrar();
        }

        [Fact]
        public void Job7_upload_refusals_and_cargo_choice()
        {
            using var t = AnaEnAzteca();
            t.Tocar("Subir");
            // Saving with no file is refused; with a file but no cargo the refusal asks for a
            // cargo.
            t.Tocar("Guardar");
            t.Muestra("[alerta] Seleccione al menos un archivo");
            t.Tocar("Archivo");
            t.Enviar("gallery " + Api.Semilla("danio-puerta.jpg"));
            t.Tocar("Galería");
            t.Tocar("Confirmar");
            t.Tocar("Guardar");
            t.Muestra("[alerta] Seleccione una carga");

            // The cargo can be set three ways: by search, by a barcode whose text the "scan" line
            // supplies, and by text detected in a photo.
            t.Tocar("Carga");
            t.Opcion("Buscar");
            t.Escribir("Buscar", "ABCU1234568");
            t.Tocar("ABCU1234568");
            t.Muestra("Carga | ABCU1234568");
            t.Tocar("Carga");
            t.Opcion("Código de barras");
            t.Enviar("scan ABCU1234576");
            t.Muestra("Carga | ABCU1234576");
            t.Tocar("Carga");
            t.Opcion("Texto de foto");
            t.Enviar("camera " + Api.Semilla("contenedor-abcu1234567.png"));
            t.Tocar("Tomar");
            t.NoMuestra("[imagen -]");
            t.Tocar("Detectar");
            t.Muestra("Carga | ABCU1234567");
            t.Cerrar();
        }

        [Fact]
        public void Job8_sync_and_queue()
        {
            using var t = AnaEnAzteca();
            t.Enviar("tab 1");
            t.Muestra("Ultima sincronización: Nunca", "No hay archivos en la cola");
            Sincronizar(t);
            t.Muestra("[alerta] 66 Cargas obtenidas, 0 Archivos sincronizados", "66 Cargas disponibles sin conexión");
            t.NoMuestra("Nunca");

            // "net off" cuts the phone's network, so the next two uploads go into the queue
            // instead of being sent.
            t.Enviar("net off");
            t.Enviar("tab 0");
            SubirSinRed(t, "danio-puerta.jpg", "NUEVO123");
            SubirSinRed(t, "placa-mscu7654321.jpg", "SEGU2117203");
            t.Enviar("tab 1");
            // The queue shows the typed identifier for the entry that matched no cargo, and the
            // found cargo's identifier for the other.
            t.Muestra("danio-puerta.jpg | Identificador Manual: NUEVO123", "placa-mscu7654321.jpg | SEGU2117203");
            t.Enviar("net on");
            t.Tocar("danio-puerta.jpg");
            t.Opcion("Seleccionar Carga");
            t.Tocar("Cancelar");
            t.Tocar("placa-mscu7654321.jpg");
            t.Opcion("Eliminar Archivo");
            t.Enviar("y");
            t.NoMuestra("placa-mscu7654321.jpg");
            t.Tocar("danio-puerta.jpg");
            t.Opcion("Seleccionar Carga");
            t.Escribir("Buscar", "SEGU2117203");
            t.Tocar("SEGU2117203");
            t.Muestra("danio-puerta.jpg | SEGU2117203");
            // With the network back, sync sends the one file still queued and empties the queue.
            Sincronizar(t);
            t.Muestra("1 Archivos sincronizados", "No hay archivos en la cola");
            t.Enviar("tab 0");
            t.Escribir("Búsqueda", "SEGU2117203");
            t.Tocar("SEGU2117203");
            t.Muestra("1 Archivo", "Daño |");
            // Uploaded with no place, it still opens for editing, and a country loads its states.
            t.Tocar("Daño");
            t.Enviar("tab 1");
            t.Tocar("Editar");
            t.Elegir("Pais", "México");
            t.Muestra("=Veracruz");
            t.Cerrar();
        }

        [Fact]
        public void Job9_offline()
        {
            using var t = AnaEnAzteca();
            t.Enviar("tab 1");
            Sincronizar(t);
            t.Enviar("tab 0");
            t.Escribir("Búsqueda", "ABCU1234567");
            t.Tocar("ABCU1234567");
            t.Enviar("net off");
            // Offline, opening a file, deleting it and editing it are each refused, and the edit
            // form never opens.
            t.Tocar("Fotografia");
            t.Muestra("[alerta] No disponible en modo offline");
            t.Enviar("tab 1");
            t.Tocar("Eliminar");
            t.Enviar("y");
            t.Muestra("[alerta] No disponible en modo offline");
            t.Tocar("Editar");
            t.Muestra("[alerta] No disponible en modo offline");
            t.NoMuestra("==== Editar Archivo");
            t.Enviar("back");
            t.Enviar("back");
            t.Escribir("Búsqueda", "ABCU");
            t.Muestra("3 Cargas", "ABCU1234567", "ABCU1234568", "ABCU1234576");
            // Offline, a cargo opens without its file list, but the details tab still shows its
            // synced data.
            t.Tocar("ABCU1234567");
            t.Muestra("[aviso] El listado de archivos no está disponible sin conexion");
            t.Enviar("tab 1");
            t.Muestra("Identificador | ABCU1234567", "Barco | MV Aurora Austral");
            t.Enviar("back");
            t.Tocar("Filtrar");
            t.Muestra("=Transportes Azteca", "Aurora Austral");
            t.Elegir("Barco", "Mv Aurora Austral");
            t.Tocar("Buscar");
            t.Muestra("2 Cargas", "ABCU1234567", "ABCU1234576");
            // The upload form still offers the file classes and loads a country's states offline.
            t.Tocar("Subir");
            t.Muestra("{0=Seleccionar, 1=Daño, 2=Documento, 3=Fotografia");
            t.Elegir("Pais", "México");
            t.Muestra("=Veracruz");

            t.Tocar("Cancelar");
            t.Enviar("net on");
            // After signing out and in as the second user, the sync tab shows no offline cargos
            // and no sync time.
            t.Tocar("Cerrar Sesión");
            t.Enviar("y");
            t.IniciarSesion("luis.ramirez@filesearch.example", "Golfo2025");
            t.Enviar("tab 1");
            t.Muestra("No hay cargas disponibles sin conexión", "Ultima sincronización: Nunca");
            // Ana's synced permissions are not Luis's.
            t.Enviar("net off");
            t.Enviar("tab 0");
            t.Tocar("deslizar para actualizar");
            t.Muestra("[alerta] Usted no tiene permiso para leer en el explorador");
            t.Cerrar();
        }

        static void Sincronizar(Telefono t)
        {
            t.Tocar("Sincronizar");
            t.Muestra("[confirmar] Confirmar Sincronización");
            t.Enviar("y");
        }

        /// <summary>An upload without network, of a seed photo to the cargo found by the text.</summary>
        static void SubirSinRed(Telefono t, string foto, string carga)
        {
            t.Tocar("Subir");
            t.Tocar("Archivo");
            t.Enviar("gallery " + Api.Semilla(foto));
            t.Tocar("Galería");
            t.Tocar("Confirmar");
            t.Tocar("Carga");
            t.Opcion("Buscar");
            t.Escribir("Buscar", carga);
            t.Tocar(carga);
            t.Elegir("Clase", "Daño");
            t.Tocar("Guardar");
            t.Muestra("[alerta] Se guardaron 1 de 1 archivo(s)");
        }

        /// <summary>A photo larger than the app keeps: a 24-bit BMP (the phone decodes by content).</summary>
        static void EscribirBmp(string ruta, int ancho, int alto)
        {
            // Each pixel row takes 3 bytes a pixel, padded up to a multiple of 4: 1100 pixels give
            // 3300 bytes, already a multiple of 4, and 1300 rows give 4,290,000 data bytes.
            int fila = (ancho * 3 + 3) / 4 * 4, datos = fila * alto;
            using var w = new BinaryWriter(File.Create(ruta));
            // File header: "BM", the file size as 54 header bytes plus the data, one zero int
            // covering both reserved fields, and 54 as the offset of the pixels.
            w.Write((byte)'B'); w.Write((byte)'M'); w.Write(54 + datos); w.Write(0); w.Write(54);
            // Info header: its own size 40, width, a positive height (rows stored bottom-up), one
            // plane and 24 bits a pixel.
            w.Write(40); w.Write(ancho); w.Write(alto); w.Write((short)1); w.Write((short)24);
            w.Write(0); w.Write(datos); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
            var pixeles = new byte[datos];
            for (int i = 0; i < datos; i++)
                pixeles[i] = (byte)(i % fila * 255 / fila);
            w.Write(pixeles);
        }

        /// <summary>Width and height from a JPEG's frame header; (0, 0) when it is not a JPEG.</summary>
        static (int, int) MedidasJpeg(byte[] d)
        {
            // Requires the FF D8 start marker, then walks segments from offset 2. Each segment is
            // a marker pair followed by a big-endian length that counts its own two bytes, so the
            // next marker is at i + 2 + length.
            for (int i = 2; d.Length > 1 && d[0] == 0xFF && d[1] == 0xD8 && i + 8 < d.Length; i += 2 + (d[i + 2] << 8 | d[i + 3]))
                if (d[i + 1] >= 0xC0 && d[i + 1] <= 0xC3)
                    return (d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
            return (0, 0);
        }
    }
}
