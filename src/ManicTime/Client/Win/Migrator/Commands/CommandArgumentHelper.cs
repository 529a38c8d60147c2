/*
 * Matches a command-line switch against a key, ignoring case, and checks its value; the setter
 * runs only when both pass, and false lets the caller try the next key.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands
{
    public static class CommandArgumentHelper
    {
        public static bool TryParse(string arg, string value, string key, Func<string, bool> set)
        {
            // This overload treats its function as the validator alone and passes a setter that
            // does nothing.
            return TryParse(arg, value, key, set, v => { });
        }

        public static bool TryParse(string arg, string value, string key, Func<string, bool> isValid, Action<string> set)
        {
            if (!StringComparer.OrdinalIgnoreCase.Equals(arg, key))
            {
                return false;
            }

            if (!isValid(value))
            {
                return false;
            }

            set(value);
            return true;
        }
    }
}
