/*
 * Collects assemblies, then builds the Autofac container once and returns its service locator;
 * WithAssembly calls must come before Configure, since the container built there only sees
 * assemblies added by then.
 */
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ioc
{
    /// <summary>
    /// Builds the Autofac container: the infrastructure services first, then the Autofac modules
    /// of each assembly; their module initializers run once the container is built.
    /// </summary>
    public class ApplicationConfigurator
    {
        /// <summary>
        /// Assemblies that Configure scans, in the order added; adding the same assembly twice
        /// registers its modules and initializers twice, so each initializer runs twice.
        /// </summary>
        private readonly List<Assembly> _assemblies = new();

        public ApplicationConfigurator WithAssembly(Assembly assembly)
        {
            _assemblies.Add(assembly);
            return this;
        }

        public IServiceLocator Configure()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<WindowManager>().As<IWindowManager>().SingleInstance();
            builder.RegisterType<ViewWindowInitializerFinder>().SingleInstance();
            builder.RegisterType<ViewModelBinder>().SingleInstance();
            builder.RegisterType<AutofacServiceLocator>().As<IServiceLocator>().SingleInstance();

            foreach (var assembly in _assemblies)
            {
                builder.RegisterAssemblyModules(assembly);
                // Each class that implements IModuleInitializer is registered as one, so the
                // IEnumerable resolve below collects it.
                builder.RegisterAssemblyTypes(assembly).Where(t => t.ImplementsInterface<IModuleInitializer>()).As<IModuleInitializer>();
            }

            var container = builder.Build();

            // Initializers run only after Build, because they may resolve services that exist only
            // in the finished container.
            foreach (var moduleInitializer in container.Resolve<IEnumerable<IModuleInitializer>>())
                moduleInitializer.Initialize();

            return container.Resolve<IServiceLocator>();
        }
    }
}
