using System;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// The cached tags of one tag source instance; Id is that instance's id, and the key it is
    /// stored under.
    /// </summary>
    public class TagCombinationListDto
    {
        [JsonProperty]
        public int Id { get; private set; }

        [JsonProperty]
        public TagCombinationDto[] TagCombinations { get; private set; }

        [JsonProperty]
        public DateTime Modified { get; private set; }

        public void SetId(int id)
        {
            Id = id;
        }

        public void AssignTagCombinations(TagCombinationDto[] tagCombinations)
        {
            TagCombinations = tagCombinations;
        }

        public void SetModified(DateTime modified)
        {
            Modified = modified;
        }
    }

    public class TagCombinationDto
    {
        public string TagId { get; set; }

        public string TagValue { get; set; }
    }
}
