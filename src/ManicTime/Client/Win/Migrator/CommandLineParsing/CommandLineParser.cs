/*
 * Turns raw arguments into a command word plus a case-insensitive map of recognized switches,
 * keyed by name without leading dashes. Tokens that match no given switch are skipped.
 */
using System.Collections.Generic;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParser
    {
        public static CommandLineParserResult Parse(string[] args, params CommandLineParameter[] commandLineParameters)
        {
            // With no arguments there is no command, so callers get null rather than a result and
            // must check for it.
            if (args.Length < 1)
            {
                return null;
            }

            var command = args[0];

            var inputParameters = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

            for (int i = 1; i < args.Length; i++)
            {
                // Matching ignores case, so "-DATADIR" matches "-dataDir".
                var parameter = commandLineParameters.FirstOrDefault(x => string.Equals(x.Name, args[i], System.StringComparison.OrdinalIgnoreCase));

                if (parameter == null)
                {
                    continue;
                }

                string value = null;

                if (parameter.HasValue)
                {
                    // Consumes the value token so it is not rescanned as a switch. A valued switch
                    // that is the last argument gets no value and is dropped.
                    i++;

                    if (i < args.Length)
                    {
                        value = args[i];
                    }
                }
                else
                {
                    value = string.Empty;
                }

                if (value == null)
                {
                    continue;
                }

                // The first occurrence wins; for example, "-dataDir a -dataDir b" keeps "a".
                if (inputParameters.ContainsKey(parameter.Name.TrimStart('-')))
                {
                    continue;
                }

                inputParameters.Add(parameter.Name.TrimStart('-'), value);
            }

            return new CommandLineParserResult(command, inputParameters);
        }
    }
}
