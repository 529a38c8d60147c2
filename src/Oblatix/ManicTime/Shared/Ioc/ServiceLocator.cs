/*
 * Wraps an Autofac container behind IServiceLocator, so callers resolve services by type and each
 * call goes straight to the container.
 */
using Autofac;

namespace Oblatix.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T Resolve<T>();
    }

    public class ServiceLocator : IServiceLocator
    {
        private readonly IContainer container;

        public ServiceLocator(IContainer container)
        {
            this.container = container;
        }

        public T Resolve<T>()
        {
            return container.Resolve<T>();
        }
    }
}
