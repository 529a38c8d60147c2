namespace Oblatix.ManicTime.Shared.DocumentTracking
{
    /// <summary>
    /// Names of the tracked document types; their folders are "Web Sites" and "Files".
    /// </summary>
    public static class DocumentTypes
    {
        public const string WebSite = "Web Site";
        public const string File = "File";
    }
}
