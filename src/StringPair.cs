/// <summary>
/// Holds two strings as a pair; the shown code assigns no meaning to either value.
/// </summary>
internal class StringPair
{
	public string FirstValue { get; set; }

	public string SecondValue { get; set; }
}
