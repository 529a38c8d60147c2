using Autofac;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DeviceInformation;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Shared
{
    /// <summary>
    /// Registers the shared services and every startup service, so the controller can resolve each
    /// one by its type when its turn comes.
    /// </summary>
    public class SharedModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<StartupServiceController>().SingleInstance();
            builder.RegisterType<GlobalAppSettings>().SingleInstance();
            builder.RegisterType<TempFileHandler>().SingleInstance();
            builder.RegisterType<DeviceInfoReader>().As<IDeviceInfoReader>().SingleInstance();
            builder.RegisterAssemblyTypes(ThisAssembly).AssignableTo<IStartupService>().AsSelf();
        }
    }
}
