using System;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Tag.Document.Record;
using Oblatix.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A document of a server: its stored JSON, its file, or its authentication cookie.
    /// </summary>
    public class SourceServerDocument
    {
        public SourceServerDocument()
        {
        }

        public SourceServerDocument(object authCookie)
        {
            AuthCookie = authCookie.GetAsString();
        }

        public int ServerId { get; set; }
        public string AuthCookie { get; set; }
        public string FileName { get; set; }
        public Document Document { get; set; }
        public DateTime LastWriteTime { get; private set; }

        /// <summary>
        /// Takes the values kept in their own columns rather than in the JSON.
        /// </summary>
        public void SetProperties(DateTime lastWriteTime)
        {
            LastWriteTime = lastWriteTime;
        }
    }
}
