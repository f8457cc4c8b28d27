using Autofac;
using Valrotra.XamSupport.Navigation;

namespace Valrotra.XamSupport
{
    /// <summary>
    /// Starts an application: builds the container, registers the views with the view factory
    /// and then lets the application set itself up from the container.
    /// </summary>
    public abstract class AutofacBootstrapper
    {
        public void Run()
        {
            var builder = new ContainerBuilder();

            ConfigureContainer(builder);

            var container = builder.Build();

            var viewFactory = container.Resolve<IViewFactory>();

            RegisterViews(viewFactory);

            ConfigureApplication(container);
        }

        /// <summary>
        /// Registers the view factory and the navigator, one instance each for the whole
        /// application. Overrides call this before adding their own registrations.
        /// </summary>
        protected virtual void ConfigureContainer(ContainerBuilder builder)
        {
            builder.RegisterType<ViewFactory>().As<IViewFactory>().SingleInstance();
            builder.RegisterType<Navigator>().As<INavigator>().SingleInstance();
        }

        protected abstract void RegisterViews(IViewFactory viewFactory);

        protected abstract void ConfigureApplication(IContainer container);
    }
}
