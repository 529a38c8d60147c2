/*
 * Defines the fixed set of switches the migrator recognizes, each pairing a dash-prefixed name
 * with whether the following argument is its value.
 */
namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParameter
    {
        private readonly string name;
        /// <summary>
        /// When true, the parser takes the next argument as this switch's value; when false, it
        /// records an empty string.
        /// </summary>
        private readonly bool hasValue;
        public string Name { get { return name; } }
        public bool HasValue { get { return hasValue; } }

        public CommandLineParameter(string name, bool hasValue)
        {
            this.name = name;
            this.hasValue = hasValue;
        }
    }

    public static class CommandLineParameters
    {
        public static readonly CommandLineParameter DataDir = new CommandLineParameter("-dataDir", true);
        public static readonly CommandLineParameter LogsDir = new CommandLineParameter("-logsDir", true);
        public static readonly CommandLineParameter TempDir = new CommandLineParameter("-tempDir", true);
        public static readonly CommandLineParameter Profiler = new CommandLineParameter("-profiler", false);
        public static readonly CommandLineParameter Password = new CommandLineParameter("-pass", true);
        public static readonly CommandLineParameter SourceDatabaseFile = new CommandLineParameter("-sourceDatabaseFile", true);

        /// <summary>
        /// Gathers every switch above into one array, which fits the params CommandLineParameter[]
        /// argument of CommandLineParser.Parse.
        /// </summary>
        public static readonly CommandLineParameter[] All =
        {
            DataDir,
            LogsDir,
            TempDir,
            Profiler,
            Password,
            SourceDatabaseFile,
        };
    }
}
