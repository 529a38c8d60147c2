/*
 * Removes every plain space; tabs and other whitespace stay.
 */
namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class StringExtensions
    {
        public static string RemoveSpaces(this string text)
        {
            return text.Replace(" ", string.Empty);
        }
    }
}
