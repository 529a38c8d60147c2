/*
 * Holds a tag array and notes, both fixed at construction; the array is kept as given, so changes
 * to its elements show through Tags.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
  #region Nested Type: TagNoteCombination

  public class TagNoteCombination
  {
    private readonly string[] _tags;
    private readonly string _notes;

    public string[] Tags { get { return _tags; } }

    public string Notes { get { return _notes; } }

    public TagNoteCombination(string[] tags, string notes)
    {
      _tags = tags;
      _notes = notes;
    }
  }

  #endregion
}
