/*
 * Checks start-up in the phone's UI context. A new App must show the sign-in page inside a
 * NavigationPage. After the bootstrapper runs, every view model it registered must resolve through
 * the container's IViewFactory to a page of the registered type, bound to an instance of that view
 * model. Arranque records the registrations and keeps the container, so the test can list the
 * pairs and resolve each one.
 */
using Autofac;
using FileSearch.Phone;
using Valrotra.XamSupport;
using Xamarin.Forms;

namespace FileSearch.Tests
{
    using App = FileSearch.App.App;
    using Bootstrapper = FileSearch.App.Bootstrapper;

    /// <summary>The start as the phone makes it: App, then every page that Bootstrapper registers.</summary>
    public class InicioTests
    {
        /// <summary>Bootstrapper as it is, keeping what it registers and its container.</summary>
        class Arranque(App app) : Bootstrapper(app)
        {
            public readonly Dictionary<Type, Type> Paginas = new Dictionary<Type, Type>();
            public IContainer Contenedor;

            protected override void RegisterViews(IViewFactory viewFactory)
            {
                // The recording factory gets the registrations first, filling Paginas with each
                // view-model type mapped to its page type; the real factory then gets the same
                // registrations.
                base.RegisterViews(new Registro(Paginas));
                base.RegisterViews(viewFactory);
            }

            /// <summary>
            /// The base is not called; the override only keeps the container for the test to
            /// resolve from.
            /// </summary>
            protected override void ConfigureApplication(IContainer container) => Contenedor = container;
        }

        class Registro(Dictionary<Type, Type> paginas) : IViewFactory
        {
            public void Register<TViewModel, TView>() where TViewModel : class where TView : Page =>
                paginas[typeof(TViewModel)] = typeof(TView);

            public Page Resolve<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class =>
                throw new NotSupportedException();

            public Page Resolve<TViewModel>(ref TViewModel viewModel, Action<TViewModel> setStateAction) where TViewModel : class =>
                throw new NotSupportedException();
        }

        [Fact]
        public void The_app_starts_on_sign_in_and_every_registered_page_shows_with_its_view_model()
        {
            Environment.SetEnvironmentVariable("PHONE_DATA", Directory.CreateTempSubdirectory("filesearch-inicio-").FullName);
            var ui = Program.Preparar();
            ui.Invocar(() =>
            {
                var app = new App();
                Assert.Equal("LoginPage", ((NavigationPage)app.MainPage).CurrentPage.GetType().Name);

                var arranque = new Arranque(app);
                arranque.Run();
                var fabrica = arranque.Contenedor.Resolve<IViewFactory>();
                var resolver = typeof(IViewFactory).GetMethods().Single(m => m.Name == "Resolve" && m.GetParameters().Length == 1);
                // One entry per distinct view-model type, since Registro overwrites a repeated
                // key; adding or removing a registered page changes this count.
                Assert.Equal(18, arranque.Paginas.Count);
                foreach (var (vistaModelo, tipoPagina) in arranque.Paginas)
                {
                    var pagina = (Page)resolver.MakeGenericMethod(vistaModelo).Invoke(fabrica, new object[] { null });
                    Assert.IsType(tipoPagina, pagina);
                    Assert.IsType(vistaModelo, pagina.BindingContext);
                }
            }).Wait();
        }
    }
}
