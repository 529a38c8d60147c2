/*
 * Carries one source server. The five-argument constructor converts the raw column values of the
 * client key, name, secret, status tracker info and address to strings. Every other property stays
 * at its default until it is set.
 */
using System;
using Oblatix.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A server the client synchronised with: its authentication row or its Server row.
    /// </summary>
    public class SourceServer
    {
        public SourceServer()
        {
        }

        public SourceServer(object clientKey, object clientName, object clientSecret, object statusTrackerInfo, object address)
        {
            ClientKey = clientKey.GetAsString();
            ClientName = clientName.GetAsString();
            ClientSecret = clientSecret.GetAsString();
            StatusTrackerInfo = statusTrackerInfo.GetAsString();
            Address = address.GetAsString();
        }

        /// <summary>
        /// Id, type, enabled flag, computer name, times and approving type are all set through the
        /// properties, never by a constructor.
        /// </summary>
        public int Id { get; set; }
        public SourceServerType ServerType { get; set; }
        public bool IsEnabled { get; set; }
        public string ClientKey { get; set; }
        public string ClientName { get; set; }
        public string ClientSecret { get; set; }
        public string StatusTrackerInfo { get; set; }
        public string Address { get; set; }
        public string ComputerName { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Changed and Renamed may be absent, unlike Created and the two merge times.
        /// </summary>
        public DateTime? Changed { get; set; }
        public DateTime? Renamed { get; set; }
        public DateTime LastMergeFrom { get; set; }
        public DateTime LastMergeTo { get; set; }
        public ApproveServerTagsType ApprovingType { get; set; }
    }
}
