/*
 * Collects assemblies and prebuilt objects through chained calls, then builds a single Autofac
 * container and wraps it in a service locator. Every WithAssembly and WithInstance call must come
 * before Configure. Configure registers the migrator assembly's modules, a container
 * self-reference, the SQLite provider, the modules of each added assembly and then each collected
 * instance under its service types. A second Configure call after a successful build throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Ioc;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public class ApplicationConfigurator
    {
        /// <summary>
        /// Assemblies whose Autofac modules are registered in Configure, in the order they were
        /// added.
        /// </summary>
        private readonly List<Assembly> assemblies = new List<Assembly>();

        /// <summary>
        /// Maps each object to the service types it will be exposed as, keyed by the object's own
        /// equality.
        /// </summary>
        private readonly Dictionary<object, List<Type>> instances = new Dictionary<object, List<Type>>();

        private bool builderCalled;

        public ApplicationConfigurator WithAssembly(Assembly assembly)
        {
            if (this.assemblies.Contains(assembly))
            {
                throw new InvalidOperationException($"Assembly {assembly} already used.");
            }

            this.assemblies.Add(assembly);
            return this;
        }

        public ApplicationConfigurator WithInstance(object instance)
        {
            // Exposes the object only under its runtime type, not under any interface it
            // implements; a null argument fails here on GetType before the null check below.
            return this.WithInstance(instance, instance.GetType());
        }

        public ApplicationConfigurator WithInstance<TService>(object instance)
        {
            return this.WithInstance(instance, typeof(TService));
        }

        public ApplicationConfigurator WithInstance(object instance, params Type[] serviceTypes)
        {
            if (instance == null)
            {
                throw new ArgumentException("You cannot register null instance.");
            }

            // A second call with an equal object extends its existing type list instead of adding
            // another entry.
            if (!this.instances.TryGetValue(instance, out var types))
            {
                types = new List<Type>();
                this.instances.Add(instance, types);
            }

            types.AddRange(serviceTypes);
            return this;
        }

        public IServiceLocator Configure()
        {
            if (this.builderCalled)
            {
                throw new InvalidOperationException("You cannot call Configure multiple times.");
            }

            // Declared before the registration below so the delegate captures the variable and
            // reads it only at resolve time, after Build has assigned the container.
            IContainer container = null;
            var builder = new ContainerBuilder();

            // Manic Time core assemblies.
            builder.RegisterAssemblyModules(
                Assembly.Load("ManicTime.Client.Win.Migrator"));


            builder.Register(x => container).As<IContainer>();

            // THIS IS VERY IMPORTANT - DO NOT END UP SINGLETON!
            builder.RegisterType<SqliteDatabaseProvider>().AsSelf().As<ISqliteDatabaseProvider>();

            // Added assemblies' modules are registered after the built-in ones, and instances
            // last, so under Autofac's last-registration-wins rule an instance becomes the default
            // for a service type registered earlier.
            this.RegisterAssemblies(builder);
            Action<KeyValuePair<object, List<Type>>> registerInstance =
                x => builder.RegisterInstance(x.Key).As(x.Value.ToArray());
            this.instances.Each(registerInstance);

            container = builder.Build(ContainerBuildOptions.None);
            // Set only after Build returns, so if the build throws, Configure can still be called
            // again.
            this.builderCalled = true;
            return new ServiceLocator(container);
        }

        private void RegisterAssemblies(ContainerBuilder builder)
        {
            foreach (var assembly in this.assemblies)
            {
                builder.RegisterAssemblyModules(assembly);
            }
        }
    }
}
