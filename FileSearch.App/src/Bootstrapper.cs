/*
 * Builds the Autofac container for the app and then chooses its first page. ConfigureContainer
 * registers the platform plugins, one shared offline SQLite connection, the ArchivoBL, CargaBL and
 * UsuarioBL groups, the services, the view models and the pages. RegisterViews pairs each screen's
 * view model with its page for the view factory. ConfigureApplication receives the built container
 * and shows either the root tabbed page or the login page, depending on the single AuthService.
 * That AuthService's handlers keep the stored settings in step with token changes, and they empty
 * the local tables when a different user signs in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using FileSearch.App.BL;
using FileSearch.App.BL.Interfaces;
using Valrotra.XamSupport;
using Valrotra.XamSupport.Interfaces;
using Acr.UserDialogs;
using FileSearch.App.Helpers;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using FileSearch.App.Services;
using PCLStorage;

using System.Net.Http;
using FileSearch.App.Pages;
using FileSearch.App.BL.Interfaces.Offline;
using FileSearch.App.ViewModels;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using LocalModels = FileSearch.App.LocalModels;
using ZXing.Mobile;
using Autofac.Core;
using SQLite;
using Xamarin.Forms;

namespace FileSearch.App
{
    /// <summary>
    /// Keeps the App so that ConfigureApplication can set its MainPage once the container is built.
    /// </summary>
    class Bootstrapper : AutofacBootstrapper
    {
        private readonly App _application;
        public Bootstrapper(App application) : base()
        {
            _application = application;
        }

        protected override void ConfigureContainer(ContainerBuilder builder)
        {

            // The base registrations come first. Autofac lets a later registration of the same
            // service win by default, so anything below replaces a base registration for that
            // service.
            base.ConfigureContainer(builder);

            builder.RegisterType<ProductionAppConfig>().As<IAppConfig>();

            // Plugins
            builder.Register(c => CrossConnectivity.Current).As<IConnectivity>();
            // With no lifetime given, each of these lambdas runs on every resolve and returns
            // whatever the plugin's Current holds at that moment.
            builder.Register(c => CrossMedia.Current).As<IMedia>();
            builder.Register(c => FileSystem.Current).As<IFileSystem>();
            builder.Register(c => CrossPermissions.Current).As<IPermissions>();
            builder.Register(c => CrossGeolocator.Current).As<IGeolocator>();
            builder.Register(c => CrossSettings.Current).As<ISettings>();


            // DependencyService picks the platform's implementation at resolve time, not while the
            // container is being built.
            builder.Register(c => DependencyService.Get<IImageEditor>()).As<IImageEditor>();

            // Offline Database

            var dbPath = DependencyService.Get<IFileHelper>().GetLocalFilePath("offlinedata.db3");

            // The path is computed once, while the container is configured, so IFileHelper must
            // already be available through DependencyService then. The second argument is
            // sqlite-net's storeDateTimeAsTicks flag.
            builder.Register(c => new SQLiteAsyncConnection(dbPath, true))
                .SingleInstance()
                .OnActivated(args =>
                {
                    // The three batches run at the same time on the one shared connection, and
                    // the first resolve waits for all of them, so no query reaches a table that
                    // does not exist yet and a failure surfaces to that resolve.
                    var creaciones = new List<Task>();

                    creaciones.Add(args.Instance.CreateTablesAsync<LocalModels.Pais, LocalModels.Estado,
                        LocalModels.Ciudad, LocalModels.Categoria>());

                    creaciones.Add(args.Instance.CreateTablesAsync<LocalModels.Usuario, LocalModels.Carga,
                        LocalModels.Barco, LocalModels.ArchivoASubir>());

                    creaciones.Add(args.Instance.CreateTablesAsync<LocalModels.Empresa,
                        LocalModels.CargaTieneEmpresa, LocalModels.ContextoPermisos,
                        LocalModels.PermisoUsuario>());

                    // This is a blocking wait inside activation. GetAwaiter().GetResult() rethrows
                    // the first failure as it is, not wrapped in an AggregateException.
                    Task.WhenAll(creaciones).GetAwaiter().GetResult();
                });

            // ArchivoBL is registered only as its own concrete type, so anything asking for
            // IArchivoBL gets MixedArchivoBL instead. The Carga and Usuario groups below follow
            // the same pattern.
            builder.RegisterType<ArchivoBL>();
            builder.RegisterType<OfflineArchivoBL>().As<IOfflineArchivoBL>();
            builder.RegisterType<MixedArchivoBL>().As<IArchivoBL>();


            builder.RegisterType<CargaBL>();
            builder.RegisterType<OfflineCargaBL>().As<IOfflineCargaBL>();
            builder.RegisterType<MixedCargaBL>().As<ICargaBL>();

            // UsuarioBL, unlike ArchivoBL and CargaBL, is a single instance, so every resolve
            // shares one object and its state.
            builder.RegisterType<UsuarioBL>().SingleInstance();
            builder.RegisterType<OfflineUsuarioBL>().As<IOfflineUsuarioBL>();
            builder.RegisterType<MixedUsuarioBL>().As<IUsuarioBL>();


            builder.RegisterType<SyncBL>().As<ISyncBL>();
            builder.RegisterType<ProcesoSincronizacion>().As<IProcesoSincronizacion>();


            builder.RegisterType<ConnectionManager>().As<IConnectionManager>();
            builder.RegisterType<FileFunctions>().As<IFileFunctions>();
            builder.RegisterType<ImageCapture>().As<IImageCapture>();
            // The ZXing scanner is created fresh on each resolve, like the other types here that
            // have no lifetime set.
            builder.RegisterType<MobileBarcodeScanner>().As<IMobileBarcodeScanner>();
            builder.RegisterType<Settings>();
            // There is one HttpClient for the whole container, and the Geocoder below receives
            // this same instance.
            builder.RegisterType<HttpClient>().SingleInstance();
            builder.RegisterType<UrlOpener>().As<IUrlOpener>().SingleInstance();
            builder.RegisterType<BackgroundProvider>().As<IBackgroundProvider>();
            builder.RegisterType<FileFunctions>().As<IFileFunctions>();
            builder.Register(c => new Geocoder(c.Resolve<HttpClient>(), "YOUR_GEOCODING_API_KEY")).As<IGeocoder>();
            builder.Register(c => new GoogleOCRService("YOUR_VISION_API_KEY")).As<IOCRService>();
            // The UserDialogs singleton is handed out as IUserDialogs so view models can take it
            // through their constructors.
            builder.Register(c => UserDialogs.Instance).As<IUserDialogs>();


            // The service is seeded from the stored token, user name and expiration, so a session
            // saved earlier is restored when the container first builds it.
            builder.Register(c => {
                var _settings = c.Resolve<Settings>();

                return new AuthService(c.Resolve<IAppConfig>(), _settings.AuthToken, _settings.CurrentUserName,
                    _settings.AuthServiceExpiration);
            })
                .As<IAuthService>()
                .SingleInstance()
                .OnActivated(e =>
                {
                    // These are resolved once, when the single AuthService is activated, and the
                    // handlers below capture them for the life of the app. Settings has no
                    // lifetime set, so the instance captured here is separate from the ones other
                    // classes get.
                    var _NavigatorSvc = e.Context.Resolve<INavigator>();
                    var settingsSvc = e.Context.Resolve<Settings>();
                    var DBConnection = e.Context.Resolve<SQLiteAsyncConnection>();

                    e.Instance.OnAuthTokenChanged += async (sender, args) =>
                    {
                        // Expiration and token are saved on every token change, even when the user
                        // stays the same.
                        settingsSvc.AuthServiceExpiration = e.Instance.Expiration;
                        settingsSvc.AuthToken = e.Instance.AuthToken;

                        // A blank user name never triggers a wipe. For example, with "user1"
                        // stored and "user2" arriving, the reset runs; "user1" arriving again does
                        // nothing beyond saving the token.
                        if(!string.IsNullOrWhiteSpace(e.Instance.UserName) && settingsSvc.CurrentUserName != e.Instance.UserName)
                        {
                            // The last-update mark and the selected EmpresaId and LicenciaId are
                            // cleared, so nothing chosen under the previous user carries over.
                            settingsSvc.UltimaActualizacion = null;
                            settingsSvc.EmpresaId = null;
                            settingsSvc.LicenciaId = null;

                            // The new name is saved before the first await. A second token change
                            // that arrives while the deletes run therefore sees a matching name
                            // and does not start another wipe.
                            settingsSvc.CurrentUserName = e.Instance.UserName;

                            // The delete order follows the listing below. CargaTieneEmpresa,
                            // Empresa and the previous user's PermisoUsuario go last.
                            await DBConnection.DeleteTable<LocalModels.Pais>();
                            await DBConnection.DeleteTable<LocalModels.Estado>();
                            await DBConnection.DeleteTable<LocalModels.Ciudad>();

                            await DBConnection.DeleteTable<LocalModels.Categoria>();

                            await DBConnection.DeleteTable<LocalModels.Usuario>();
                            await DBConnection.DeleteTable<LocalModels.Carga>();

                            await DBConnection.DeleteTable<LocalModels.Barco>();

                            await DBConnection.DeleteTable<LocalModels.ArchivoASubir>();

                            await DBConnection.DeleteTable<LocalModels.ContextoPermisos>();
                            await DBConnection.DeleteTable<LocalModels.CargaTieneEmpresa>();
                            await DBConnection.DeleteTable<LocalModels.Empresa>();
                            await DBConnection.DeleteTable<LocalModels.PermisoUsuario>();
                        }
                    };

                    // On an auth error the login page is placed under the root tabbed page, which
                    // holds the cargo list, and the stack is popped to the root. That leaves login
                    // as the only page, with no back navigation into user data.
                    e.Instance.OnAuthError += async (sender, args) =>
                    {
                        _NavigatorSvc.InsertPageBefore<LoginViewModel, RootTabbedViewModel>();
                        // Popping to the root, after the insert above, removes every page that was
                        // above login.
                        await _NavigatorSvc.PopToRootAsync();
                    };
                });

            RegisterViewModels(builder);
            RegisterPages(builder);

        }

        /// <summary>
        /// IAuthService is a single instance, so the object resolved here is the same one whose
        /// handlers were attached during activation.
        /// </summary>
        protected override void ConfigureApplication(IContainer container)
        {

            NavigationPage _MainPage;

            var viewFactory = container.Resolve<IViewFactory>();

            var authSvc = container.Resolve<IAuthService>();

            // UsuarioInicioSesion alone decides the start page. Both branches wrap the page in a
            // NavigationPage with white bar text, so later screens can be pushed onto it.
            if (authSvc.UsuarioInicioSesion)
            {

                // The view factory is asked for the view model type, and the page it returns
                // becomes the navigation root.
                _MainPage = new NavigationPage(viewFactory.Resolve<RootTabbedViewModel>())
                {
                    BarTextColor = Color.White
                };

                _application.MainPage = _MainPage;
            }
            else
            {
                _MainPage = new NavigationPage(viewFactory.Resolve<LoginViewModel>())
                {
                    BarTextColor = Color.White
                };

                _application.MainPage = _MainPage;

            }

        }

        /// <summary>
        /// Each view model here is paired with one page. CargaItemViewModel and
        /// PreviewArchivoItemViewModel are registered in RegisterViewModels but get no page.
        /// </summary>
        protected override void RegisterViews(IViewFactory viewFactory)
        {
            viewFactory.Register<LoginViewModel, LoginPage>();
            viewFactory.Register<ListaCargasViewModel, ListaCargasPage>();
            viewFactory.Register<PreviewArchivosViewModel, PreviewArchivosPage>();
            viewFactory.Register<SubirArchivoViewModel, SubirArchivoPage>();
            viewFactory.Register<SelectorCargasViewModel, SelectorCargasPage>();
            viewFactory.Register<MostrarArchivoViewModel, MostrarArchivoPage>();
            viewFactory.Register<ArchivoTabViewModel, ArchivoTabPage>();
            viewFactory.Register<ArchivoDatosViewModel, ArchivoDatosPage>();
            viewFactory.Register<EditarArchivoViewModel, EditarArchivoPage>();
            viewFactory.Register<FiltrosCargasViewModel, FiltrosCargasPage>();
            viewFactory.Register<FiltrosArchivosViewModel, FiltrosArchivosPage>();
            viewFactory.Register<CargaDatosViewModel, CargaDatosPage>();
            viewFactory.Register<CargaTabViewModel, CargaTabPage>();
            viewFactory.Register<QRScannerViewModel, QRScannerPage>();
            viewFactory.Register<OCRScannerViewModel, OCRScannerPage>();
            viewFactory.Register<ListaArchivosViewModel, ListaArchivosPage>();
            viewFactory.Register<RootTabbedViewModel, RootTabbedPage>();
            viewFactory.Register<SyncManagerViewModel, SyncManagerPage>();
        }

        /// <summary>
        /// With no lifetime set, Autofac builds a new view model on every resolve, so no screen
        /// state outlives its page unless a service holds it.
        /// </summary>
        private void RegisterViewModels(ContainerBuilder builder)
        {
            builder.RegisterType<LoginViewModel>();
            builder.RegisterType<ListaCargasViewModel>();
            builder.RegisterType<PreviewArchivosViewModel>();
            builder.RegisterType<CargaItemViewModel>();
            builder.RegisterType<SubirArchivoViewModel>();
            builder.RegisterType<SelectorCargasViewModel>();
            builder.RegisterType<MostrarArchivoViewModel>();
            builder.RegisterType<PreviewArchivoItemViewModel>();
            builder.RegisterType<ArchivoTabViewModel>();
            builder.RegisterType<ArchivoDatosViewModel>();
            builder.RegisterType<EditarArchivoViewModel>();
            builder.RegisterType<FiltrosCargasViewModel>();
            builder.RegisterType<FiltrosArchivosViewModel>();
            builder.RegisterType<CargaTabViewModel>();
            builder.RegisterType<CargaDatosViewModel>();
            builder.RegisterType<QRScannerViewModel>();
            builder.RegisterType<OCRScannerViewModel>();
            builder.RegisterType<ListaArchivosViewModel>();
            builder.RegisterType<SyncManagerViewModel>();
            builder.RegisterType<RootTabbedViewModel>();
        }

        /// <summary>
        /// Every page paired in RegisterViews is registered here as its own type, also with a new
        /// instance per resolve.
        /// </summary>
        private void RegisterPages(ContainerBuilder builder)
        {
            builder.RegisterType<LoginPage>();
            builder.RegisterType<ListaCargasPage>();
            builder.RegisterType<PreviewArchivosPage>();
            builder.RegisterType<SubirArchivoPage>();
            builder.RegisterType<SelectorCargasPage>();
            builder.RegisterType<MostrarArchivoPage>();
            builder.RegisterType<ArchivoTabPage>();
            builder.RegisterType<ArchivoDatosPage>();
            builder.RegisterType<EditarArchivoPage>();
            builder.RegisterType<FiltrosCargasPage>();
            builder.RegisterType<FiltrosArchivosPage>();
            builder.RegisterType<CargaTabPage>();
            builder.RegisterType<CargaDatosPage>();
            builder.RegisterType<QRScannerPage>();
            builder.RegisterType<OCRScannerPage>();
            builder.RegisterType<ListaArchivosPage>();
            builder.RegisterType<SyncManagerPage>();
            builder.RegisterType<RootTabbedPage>();
        }
    }
}
