using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    /// <summary>
    /// Hides the cursor while the run writes its progress, and shows it again when the run stops.
    /// </summary>
    public class ConsoleWritingStartupService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            SetCursorVisible(false);
            return Task.FromResult(StartupServiceStartResult.Continue);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            SetCursorVisible(true);
            return Task.FromResult(true);
        }

        private static void SetCursorVisible(bool visible)
        {
            if (!Console.IsOutputRedirected)
                Console.CursorVisible = visible;
        }
    }
}
