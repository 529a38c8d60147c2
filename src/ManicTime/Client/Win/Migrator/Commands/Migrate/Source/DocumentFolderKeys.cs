/*
 * Resolves SHA-1 hashes of the document folder keys to the unmodified document type values and to
 * their display names. The keys are the web site and file document types with spaces removed. A
 * hash first goes through a map built once from the space-free keys' hashes, and the type value it
 * yields is then looked up for its name. A hash of a type that still has its spaces matches
 * nothing and gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared.DocumentTracking;
using Oblatix.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
  #region Nested Type: DocumentFolderKeys

  public class DocumentFolderKeys
  {
    private static readonly string WebSitesPath = DocumentTypes.WebSite;
    private static readonly string FilesPath = DocumentTypes.File;

    public static readonly string WebSites = WebSitesPath.RemoveSpaces();
    public static readonly string Files = FilesPath.RemoveSpaces();

    private static readonly Dictionary<string, string> _displayKeyFromKeyMap = new Dictionary<string, string>
    {
      {WebSites, WebSitesPath},
      {Files, FilesPath}
    };

    private static readonly Dictionary<string, string> _displayNameKeyMap = new Dictionary<string, string>
    {
      {WebSitesPath, "Web Sites"},
      {FilesPath, "Files"}
    };

    /// <summary>
    /// The hashes are taken from the space-free keys, not from the type values, so a lookup needs a
    /// hash made the same way.
    /// </summary>
    private static readonly Dictionary<string, string> _keyFromKeyHashMap =
      _displayKeyFromKeyMap.ToDictionary(x => GetKeyHashFromKey(x.Key), x => x.Value);

    public static string GetDisplayKeyFromKeyHash(string keyHash)
    {
      string displayKey;
      _keyFromKeyHashMap.TryGetValue(keyHash, out displayKey);

      return displayKey;
    }

    public static string GetDisplayNameFromKeyHash(string keyHash)
    {
      string matchedDisplayKey = GetDisplayKeyFromKeyHash(keyHash);

      if (matchedDisplayKey != null)
      {
        return _displayNameKeyMap.GetValueOrDefault(matchedDisplayKey);
      }

      return null;
    }

    public static string GetKeyHashFromKey(string key)
    {
      return HashHelper.GetStringSha1Hash(key);
    }
  }

  #endregion
}
