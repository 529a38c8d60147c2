// Placeholders for types that later issues write; each is deleted when its issue lands.
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core { public class TargetCoreDatabase { } }
internal class MigrationStartupService : Oblatix.ManicTime.Shared.StartupServices.IStartupService
{
    public System.Threading.Tasks.Task<Oblatix.ManicTime.Shared.StartupServices.StartupServiceStartResult> StartAsync(System.Threading.CancellationToken c) => System.Threading.Tasks.Task.FromResult(Oblatix.ManicTime.Shared.StartupServices.StartupServiceStartResult.Continue);
    public System.Threading.Tasks.Task StopAsync(System.Threading.CancellationToken c) => System.Threading.Tasks.Task.FromResult(0);
}
