/*
 * Holds a single static Completed flag that any code in the process can set or read.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public static class MigrationResult
    {
        private static bool _completed;

        public static bool Completed
        {
            get => _completed;
            set => _completed = value;
        }
    }
}
