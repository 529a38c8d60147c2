/// <summary>
/// Stand-in for the program's table of hidden numbers, which is not part of this code. Each lookup
/// gives the entry's own number; the value itself is not recovered.
/// </summary>
internal static class IntConstants
{
    public static int Get(int id)
    {
        return id;
    }
}
