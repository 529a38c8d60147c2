/// <summary>
/// Stand-in for the program's table of hidden strings, which is not part of this code. Each lookup
/// gives a placeholder that names the entry by its number, so messages and keys built from it stay
/// distinct; the text itself is not recovered.
/// </summary>
internal static class StringTable
{
    public static string Get(int id)
    {
        return "[" + id + "]";
    }
}
