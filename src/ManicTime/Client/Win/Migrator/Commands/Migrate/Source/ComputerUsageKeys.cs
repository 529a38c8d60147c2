/*
 * Translates SHA-1 hashes of the four computer usage keys back into those keys and into short
 * display names. Each public key is a constant path under the shared prefix. A hash is resolved in
 * two steps: first to its path, through a map built once from the keys' hashes, then from that
 * path to its name. A hash that matches none of the keys gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
  #region Nested Type: ComputerUsageKeys

  public static class ComputerUsageKeys
  {
    private const string PathPrefix = "ManicTime/";
    private const string ActivePath = PathPrefix + "Active";
    private const string AwayPath = PathPrefix + "Away";
    private const string SessionLockedPath = PathPrefix + "SessionLocked";
    private const string PowerOffPath = PathPrefix + "PowerOff";

    public static readonly string Active = ActivePath;
    public static readonly string Away = AwayPath;
    public static readonly string SessionLocked = SessionLockedPath;
    public static readonly string PowerOff = PowerOffPath;

    private static readonly Dictionary<string, string> _displayKeyFromKeyMap = new Dictionary<string, string>
    {
      {Active, ActivePath},
      {Away, AwayPath},
      {SessionLocked, SessionLockedPath},
      {PowerOff, PowerOffPath}
    };

    private static readonly Dictionary<string, string> _displayNameKeyMap = new Dictionary<string, string>
    {
      {ActivePath, "Active"},
      {AwayPath, "Away"},
      {SessionLockedPath, "Locked"},
      {PowerOffPath, "PowerOff"}
    };

    /// <summary>
    /// This map is built from the one above, so it must stay declared after it. Static initializers
    /// run in textual order, and reordering them would leave that map null here.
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
