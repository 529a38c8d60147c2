/// <summary>
/// Holds two strings as a pair.
/// </summary>
internal class StringPair
{
	public string FirstValue { get; set; }

	public string SecondValue { get; set; }
}
