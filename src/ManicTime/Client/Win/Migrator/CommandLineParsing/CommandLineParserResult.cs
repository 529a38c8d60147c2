/*
 * Holds the parser's output and maps the command word to the command type to run.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParserResult
    {
        private readonly string command;
        private readonly IReadOnlyDictionary<string, string> parameters;

        public string Command { get { return command; } }
        public IReadOnlyDictionary<string, string> Parameters { get { return parameters; } }

        /// <summary>
        /// The command "migrate" runs the migration; any other command shows the help.
        /// </summary>
        public System.Type CommandType
        {
            get
            {
                // The comparison ignores case, so "Migrate" selects MigrateCommand, while a null
                // or unknown command falls through to HelpCommand.
                return string.Equals(command, "migrate", System.StringComparison.OrdinalIgnoreCase)
                    ? typeof(Commands.Migrate.MigrateCommand)
                    : typeof(HelpCommand);
            }
        }

        public CommandLineParserResult(string command, IReadOnlyDictionary<string, string> parameters)
        {
            this.command = command;
            this.parameters = parameters;
        }
    }
}
