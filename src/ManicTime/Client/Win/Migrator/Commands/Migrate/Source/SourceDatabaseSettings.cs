/*
 * Carries one source database's id, its instance name and whether that name is the default
 * instance, all fixed at construction. It also holds a user name, a Windows-user flag and a
 * settings dictionary, which can be set afterwards.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
  #region Nested Type: SourceDatabaseSettings

  public class SourceDatabaseSettings
  {
    private readonly string _databaseId;
    private readonly string _instanceName;
    private readonly bool? _isDefaultInstanceName;

    public string DatabaseId { get { return _databaseId; } }

    public string InstanceName { get { return _instanceName; } }

    public bool? IsDefaultInstanceName { get { return _isDefaultInstanceName; } }

    public string UserName { get; set; }

    /// <summary>
    /// Whether UserName is the Windows user's name; null when the document does not say.
    /// </summary>
    public bool? UseWindowsUser { get; set; }

    /// <summary>
    /// Stays null until assigned, because the constructor never creates it.
    /// </summary>
    public Dictionary<string, object> Settings { get; set; }

    public SourceDatabaseSettings(string databaseId, string instanceName, bool? isDefaultInstanceName)
    {
      _databaseId = databaseId;
      _instanceName = instanceName;
      _isDefaultInstanceName = isDefaultInstanceName;
    }
  }

  #endregion
}
