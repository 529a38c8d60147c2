using System;

namespace ManicTime.Client.Win.Migrator
{
    /// <summary>
    /// A source that the migration cannot go on with.
    /// </summary>
    public class MigratorException : Exception
    {
        public MigratorException(string message)
            : base(message)
        {
        }
    }
}
