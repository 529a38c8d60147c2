namespace Shared.Services
{
    /// <summary>
    /// The environment (device) that the database belongs to.
    /// </summary>
    public class EnvironmentDocument
    {
        public string EnvironmentId { get; set; }
    }
}
