using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace Oblatix.ManicTime.Shared.StartupServices
{
    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    public enum StartupServiceStartResult
    {
        Continue,
        Stop,
        RequirementsAreNotSatisfied
    }

    public interface IStartupServiceRegistry
    {
        IReadOnlyList<Type> Services { get; }

        IStartupServiceRegistry Add<T>() where T : IStartupService;

        IStartupServiceRegistry Remove<T>() where T : IStartupService;
    }

    /// <summary>
    /// Ordered list of startup service types; the services start in the order they were added.
    /// </summary>
    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<Type> services = new List<Type>();

        public IReadOnlyList<Type> Services => services;

        public IStartupServiceRegistry Add<T>() where T : IStartupService
        {
            services.Add(typeof(T));
            return this;
        }

        public IStartupServiceRegistry Remove<T>() where T : IStartupService
        {
            services.Remove(typeof(T));
            return this;
        }
    }

    /// <summary>
    /// Starts the registered services one by one and stops the started ones in reverse order. Each
    /// service is resolved only when its turn comes, so it can depend on what an earlier service
    /// registered in the container.
    /// </summary>
    public class StartupServiceController
    {
        private readonly IStartupServiceRegistry registry;
        private readonly IContainer container;
        private readonly List<IStartupService> started = new List<IStartupService>();

        public StartupServiceController(IStartupServiceRegistry registry, IContainer container)
        {
            this.registry = registry;
            this.container = container;
        }

        public async Task<StartupServiceStartResult> Start(CancellationToken cancellationToken)
        {
            foreach (var type in registry.Services.ToArray())
            {
                cancellationToken.ThrowIfCancellationRequested();
                var service = (IStartupService)container.Resolve(type);
                started.Add(service);
                var result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
                if (result != StartupServiceStartResult.Continue)
                    return result;
            }

            return StartupServiceStartResult.Continue;
        }

        /// <summary>
        /// The services get a token that ends after the timeout, not the run's token, so they still
        /// stop after a cancelled start.
        /// </summary>
        public async Task Stop(TimeSpan timeout, CancellationToken cancellationToken)
        {
            using (var timeoutSource = new CancellationTokenSource(timeout))
            {
                for (var i = started.Count - 1; i >= 0; i--)
                    await started[i].StopAsync(timeoutSource.Token).ConfigureAwait(false);
            }

            started.Clear();
        }
    }
}
