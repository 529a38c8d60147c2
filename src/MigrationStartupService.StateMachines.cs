/*
 * Runs four migration steps as async state machines: recent searches, QuickBooks settings, dynamic
 * settings and tag sources. Each step loads data through the owner's source reader and saves it
 * through one of the owner's target databases. Each Migrate...Async method fills a struct with the
 * owner, arguments and token, sets State to -1 and starts it. MoveNext runs until a save is still
 * pending, stores the awaiter and resume state in the struct and returns, then runs again when the
 * save completes. Each machine opens an OperationScope on first entry and disposes it only when it
 * finishes or throws, so the scope spans the whole step. The small sealed classes hold captured
 * data and predicates for lookups over source folders and known ids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.QuickBooksSettings;

internal partial class MigrationStartupService : IStartupService
{
  private partial struct RecentSearchesStateMachine : IAsyncStateMachine
  {
    /// <summary>
    /// Each call either starts the work (State -1) or resumes after a pending save (State 0). On
    /// finish, State becomes -2 and the builder's task is completed or faulted.
    /// </summary>
    void IAsyncStateMachine.MoveNext()
    {
      int state = this.State;
      MigrationStartupService owner = this.Owner;
      try
      {
        // The scope is opened only on first entry. On resumption it is already held in the
        // disposable field, so beginning again would open a second scope.
        if (state != 0)
          this.disposable = OperationScope.Begin(StringTable.Get(20958), null);
        try
        {
          if (state != 0)
          {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(StringTable.Get(20939)));
            RecentSearches recentSearches = RecentSearchMigrator.LoadRecentSearches(owner.sourceDatabaseReader, this.Info, this.CancelToken);
            // A null result means there is nothing to save: the step ends without writing and the
            // task completes successfully.
            if (recentSearches != null)
            {
              ConfiguredTaskAwaitable.ConfiguredTaskAwaiter currentAwaiter = owner.recentSearchesDatabase.SaveAsync(recentSearches, this.CancelToken).ConfigureAwait(false).GetAwaiter();
              // If the save is still running, the state and awaiter go into the struct and
              // MoveNext returns. The builder calls it again with State 0 once the save completes.
              if (!currentAwaiter.IsCompleted)
              {
                state = 0;
                this.State = 0;
                this.awaiter = currentAwaiter;
                // The fields must be set before this call, because the builder resumes the machine
                // from the struct as it stands here.
                this.Builder.AwaitUnsafeOnCompleted<ConfiguredTaskAwaitable.ConfiguredTaskAwaiter, RecentSearchesStateMachine>(ref currentAwaiter, ref this);
                return;
              }
              // GetResult rethrows any fault or cancellation from the save, which the outer catch
              // turns into a faulted task.
              currentAwaiter.GetResult();
            }
          }
          else
          {
            // On the resume path the stored awaiter is taken and its field cleared. State returns
            // to -1 before GetResult, so the finally below disposes the scope even if the save
            // failed.
            ConfiguredTaskAwaitable.ConfiguredTaskAwaiter currentAwaiter = this.awaiter;
            this.awaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
            state = -1;
            this.State = -1;
            currentAwaiter.GetResult();
          }
        }
        finally
        {
          // While suspended (state 0) the scope must stay open for the resumed call. It is
          // disposed only when the machine runs to its end or throws.
          if (state < 0 && this.disposable != null)
            this.disposable.Dispose();
        }
        // Clearing the field ensures a finished machine holds no reference to the disposed scope.
        this.disposable = null;
      }
      catch (Exception ex)
      {
        // -2 marks the machine as finished. SetException hands the error to the Task returned by
        // MigrateRecentSearchesAsync, so callers see it when they await.
        this.State = -2;
        this.Builder.SetException(ex);
        return;
      }
      this.State = -2;
      this.Builder.SetResult();
    }

    [DebuggerHidden]
    void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
    {
      // Forwards to the builder, as the IAsyncStateMachine contract requires.
      this.Builder.SetStateMachine(stateMachine);
    }
  }

  [StructLayout(LayoutKind.Auto)]
  private struct QuickBooksSettingsStateMachine : IAsyncStateMachine
  {
    public int State;
    public AsyncTaskMethodBuilder Builder;
    public MigrationStartupService Owner;
    public CancellationToken CancelToken;
    private IDisposable resource;
    private ConfiguredTaskAwaitable<QuickBooksSettings>.ConfiguredTaskAwaiter taskAwaiter;

    /// <summary>
    /// Follows the same pattern as the recent-search machine. Here the save yields the stored
    /// settings, which GetResult reads and then discards.
    /// </summary>
    void IAsyncStateMachine.MoveNext()
    {
      int state = this.State;
      MigrationStartupService owner = this.Owner;
      try
      {
        if (state != 0)
          this.resource = OperationScope.Begin(StringTable.Get(20974), null);
        try
        {
          if (state != 0)
          {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(StringTable.Get(20871)));
            QuickBooksSettings quickBooksSettings = QuickBooksSettingsMigrator.LoadQuickBooksSettings(owner.sourceDatabaseReader, this.CancelToken);
            // When the source has no QuickBooks settings, nothing is written and the task
            // completes normally.
            if (quickBooksSettings != null)
            {
              ConfiguredTaskAwaitable<QuickBooksSettings>.ConfiguredTaskAwaiter currentAwaiter = owner.quickBooksSettingsDatabase.SaveAsync(quickBooksSettings, this.CancelToken).ConfigureAwait(false).GetAwaiter();
              if (!currentAwaiter.IsCompleted)
              {
                state = 0;
                this.State = 0;
                this.taskAwaiter = currentAwaiter;
                this.Builder.AwaitUnsafeOnCompleted<ConfiguredTaskAwaitable<QuickBooksSettings>.ConfiguredTaskAwaiter, QuickBooksSettingsStateMachine>(ref currentAwaiter, ref this);
                return;
              }
              currentAwaiter.GetResult();
            }
          }
          else
          {
            ConfiguredTaskAwaitable<QuickBooksSettings>.ConfiguredTaskAwaiter currentAwaiter = this.taskAwaiter;
            this.taskAwaiter = default(ConfiguredTaskAwaitable<QuickBooksSettings>.ConfiguredTaskAwaiter);
            state = -1;
            this.State = -1;
            currentAwaiter.GetResult();
          }
        }
        finally
        {
          if (state < 0 && this.resource != null)
            this.resource.Dispose();
        }
        this.resource = null;
      }
      catch (Exception ex)
      {
        this.State = -2;
        this.Builder.SetException(ex);
        return;
      }
      this.State = -2;
      this.Builder.SetResult();
    }

    [DebuggerHidden]
    void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
    {
      this.Builder.SetStateMachine(stateMachine);
    }
  }

  [StructLayout(LayoutKind.Auto)]
  private struct SettingsStateMachine : IAsyncStateMachine
  {
    public int State;
    public AsyncTaskMethodBuilder Builder;
    public MigrationStartupService Owner;
    public MigrationInfo Info;
    public CancellationToken CancelToken;
    private IDisposable resource;
    private ConfiguredTaskAwaitable<DynamicSettings>.ConfiguredTaskAwaiter taskAwaiter;

    /// <summary>
    /// This step always saves, because the DynamicSettings object is built fresh here rather than
    /// loaded, so even an unchanged object is written.
    /// </summary>
    void IAsyncStateMachine.MoveNext()
    {
      int state = this.State;
      MigrationStartupService owner = this.Owner;
      try
      {
        if (state != 0)
          this.resource = OperationScope.Begin(StringTable.Get(20902), null);
        try
        {
          ConfiguredTaskAwaitable<DynamicSettings>.ConfiguredTaskAwaiter currentAwaiter;
          if (state != 0)
          {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(StringTable.Get(20821)));
            // The same settings variable is passed by ref through each call in turn, so later
            // calls see what earlier ones set. Server settings are applied first.
            DynamicSettings dynamicSettings = new DynamicSettings();
            owner.MigrateServerSettings(this.Info, ref dynamicSettings, this.CancelToken);
            owner.ApplyUsersCountSetting(ref dynamicSettings, this.CancelToken);
            owner.ApplyTagShortcuts(ref dynamicSettings, this.CancelToken);
            owner.ApplyPinnedTags(ref dynamicSettings, this.CancelToken);
            currentAwaiter = owner.settingsDatabase.SaveAsync(dynamicSettings, this.CancelToken).ConfigureAwait(false).GetAwaiter();
            if (!currentAwaiter.IsCompleted)
            {
              state = 0;
              this.State = 0;
              this.taskAwaiter = currentAwaiter;
              this.Builder.AwaitUnsafeOnCompleted<ConfiguredTaskAwaitable<DynamicSettings>.ConfiguredTaskAwaiter, SettingsStateMachine>(ref currentAwaiter, ref this);
              return;
            }
          }
          else
          {
            currentAwaiter = this.taskAwaiter;
            this.taskAwaiter = default(ConfiguredTaskAwaitable<DynamicSettings>.ConfiguredTaskAwaiter);
            state = -1;
            this.State = -1;
          }
          // Both paths meet here: the synchronous path and the resumed path read the save result
          // through the same local.
          currentAwaiter.GetResult();
        }
        finally
        {
          if (state < 0 && this.resource != null)
            this.resource.Dispose();
        }
        this.resource = null;
      }
      catch (Exception ex)
      {
        this.State = -2;
        this.Builder.SetException(ex);
        return;
      }
      this.State = -2;
      this.Builder.SetResult();
    }

    [DebuggerHidden]
    void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
    {
      this.Builder.SetStateMachine(stateMachine);
    }
  }

  [StructLayout(LayoutKind.Auto)]
  private struct TagSourceStateMachine : IAsyncStateMachine
  {
    public int State;
    public AsyncTaskMethodBuilder Builder;
    public MigrationStartupService Owner;
    public MigrationInfo Info;
    public CancellationToken CancelToken;
    private IDisposable resource;
    private Dictionary<int, int> idMap;
    private Tuple<int, TagSourceInstanceDocument>[] documents;
    private int documentIndex;
    private int tagId;
    private ConfiguredTaskAwaitable<TagSourceInstanceDocument>.ConfiguredTaskAwaiter documentAwaiter;
    private TagCombinationListDto[] combinations;
    private ConfiguredTaskAwaitable<TagCombinationListDto>.ConfiguredTaskAwaiter combinationAwaiter;

    /// <summary>
    /// There are two resume points: State 0 waits on a document save and State 1 on a combination
    /// save. The scope is opened only when neither applies.
    /// </summary>
    void IAsyncStateMachine.MoveNext()
    {
      int state = this.State;
      MigrationStartupService owner = this.Owner;
      try
      {
        if (state != 0 && state != 1)
          this.resource = OperationScope.Begin(StringTable.Get(20803), null);
        try
        {
          // Resuming in the combination loop (State 1) skips the whole document phase, whose
          // fields are already filled.
          if (state != 1)
          {
            if (state != 0)
            {
              MigratorConsoleWriter.Write(new ConsoleEntry.Info(StringTable.Get(20848)));
              Tuple<int, TagSourceInstanceDocument>[] loadedDocuments = TagSourceHelper.CreateTagSourceInstanceDocuments(owner.sourceDatabaseReader, this.Info, this.CancelToken);
              // The map collects each source tag id (Item1) with the Id of its saved document. The
              // combination documents are later built from it.
              this.idMap = new Dictionary<int, int>();
              this.documents = loadedDocuments;
              this.documentIndex = 0;
            }
            // The state == 0 test lets a resumed call re-enter the loop body to finish the pending
            // save before the index is checked. An empty document array goes straight to the
            // combinations.
            while (state == 0 || this.documentIndex < this.documents.Length)
            {
              ConfiguredTaskAwaitable<TagSourceInstanceDocument>.ConfiguredTaskAwaiter currentDocumentAwaiter;
              if (state == 0)
              {
                currentDocumentAwaiter = this.documentAwaiter;
                this.documentAwaiter = default(ConfiguredTaskAwaitable<TagSourceInstanceDocument>.ConfiguredTaskAwaiter);
                state = -1;
                this.State = -1;
              }
              else
              {
                // Item1 is stored in a field because the save may suspend before the map entry is
                // written, and locals do not survive that.
                Tuple<int, TagSourceInstanceDocument> entry = this.documents[this.documentIndex];
                this.tagId = entry.Item1;
                TagSourceInstanceDocument sourceInstanceDocument = entry.Item2;
                currentDocumentAwaiter = owner.tagSourceInstanceDatabase.SaveAsync(sourceInstanceDocument, this.CancelToken).ConfigureAwait(false).GetAwaiter();
                if (!currentDocumentAwaiter.IsCompleted)
                {
                  state = 0;
                  this.State = 0;
                  this.documentAwaiter = currentDocumentAwaiter;
                  this.Builder.AwaitUnsafeOnCompleted<ConfiguredTaskAwaitable<TagSourceInstanceDocument>.ConfiguredTaskAwaiter, TagSourceStateMachine>(ref currentDocumentAwaiter, ref this);
                  return;
                }
              }
              TagSourceInstanceDocument savedDocument = currentDocumentAwaiter.GetResult();
              // For example, an entry (7, doc) whose saved copy has Id 42 adds 7 → 42. A repeated
              // tag id overwrites its earlier entry.
              this.idMap[this.tagId] = savedDocument.Id;
              this.documentIndex += 1;
            }
            // The documents are released once all are saved. The combinations are built only now
            // because they need the complete map.
            this.documents = null;
            TagCombinationListDto[] loadedCombinations = TagSourceHelper.CreateTagSourceInstanceCacheDocuments(owner.sourceDatabaseReader, this.idMap, this.CancelToken);
            this.combinations = loadedCombinations;
            // documentIndex is reused as the position in the combinations array.
            this.documentIndex = 0;
          }
          // As in the document loop, state == 1 re-enters the body after resuming. An empty
          // combinations array ends the step at once.
          while (state == 1 || this.documentIndex < this.combinations.Length)
          {
            ConfiguredTaskAwaitable<TagCombinationListDto>.ConfiguredTaskAwaiter currentCombinationAwaiter;
            if (state == 1)
            {
              currentCombinationAwaiter = this.combinationAwaiter;
              this.combinationAwaiter = default(ConfiguredTaskAwaitable<TagCombinationListDto>.ConfiguredTaskAwaiter);
              state = -1;
              this.State = -1;
            }
            else
            {
              TagCombinationListDto tagCombinationListDto = this.combinations[this.documentIndex];
              currentCombinationAwaiter = owner.tagCombinationListDatabase.SaveAsync(tagCombinationListDto, this.CancelToken).ConfigureAwait(false).GetAwaiter();
              if (!currentCombinationAwaiter.IsCompleted)
              {
                // A distinct state, 1, tells the next MoveNext to resume here rather than in the
                // document loop.
                state = 1;
                this.State = 1;
                this.combinationAwaiter = currentCombinationAwaiter;
                this.Builder.AwaitUnsafeOnCompleted<ConfiguredTaskAwaitable<TagCombinationListDto>.ConfiguredTaskAwaiter, TagSourceStateMachine>(ref currentCombinationAwaiter, ref this);
                return;
              }
            }
            currentCombinationAwaiter.GetResult();
            this.documentIndex += 1;
          }
          // Both arrays and the map are released before completion, since the machine may stay
          // reachable through its task.
          this.combinations = null;
          this.idMap = null;
        }
        finally
        {
          if (state < 0 && this.resource != null)
            this.resource.Dispose();
        }
        this.resource = null;
      }
      catch (Exception ex)
      {
        this.State = -2;
        this.Builder.SetException(ex);
        return;
      }
      this.State = -2;
      this.Builder.SetResult();
    }

    [DebuggerHidden]
    void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
    {
      this.Builder.SetStateMachine(stateMachine);
    }
  }

  internal sealed class KnownIdChecker
  {
    public Dictionary<int, int> KnownIds;

    /// <summary>
    /// Returns true when a is not a key of KnownIds, and false when it is.
    /// </summary>
    internal bool ContainsId(int a)
    {
      return !this.KnownIds.ContainsKey(a);
    }
  }

  internal sealed class SourceFolderFinder
  {
    public Dictionary<int, SourceFolder> FoldersById;
    public Func<string, SourceFolder> FolderSelector;

    /// <summary>
    /// Returns true when no folder in FoldersById has a Key equal to a. This includes an empty
    /// dictionary, because All over no elements is true.
    /// </summary>
    internal bool AllFoldersMatch(string a)
    {
      FolderNameMatcher matcher = new FolderNameMatcher();
      matcher.Name = a;
      return this.FoldersById.Values.All<SourceFolder>(new Func<SourceFolder, bool>(matcher.MatchesName));
    }

    /// <summary>
    /// Returns the first folder whose Key equals a. The order follows the dictionary's enumeration,
    /// and First throws InvalidOperationException when none matches.
    /// </summary>
    internal SourceFolder FindFolder(string a)
    {
      FolderNameFilter filter = new FolderNameFilter();
      filter.Name = a;
      return this.FoldersById.Values.First<SourceFolder>(new Func<SourceFolder, bool>(filter.MatchesFilter));
    }
  }

  internal sealed class FolderNameMatcher
  {
    public string Name;

    /// <summary>
    /// Returns true for any folder whose Key differs from Name, which makes AllFoldersMatch a test
    /// that the name is unused.
    /// </summary>
    internal bool MatchesName(SourceFolder a) => a.Key != this.Name;
  }

  internal sealed class FolderNameFilter
  {
    public string Name;

    internal bool MatchesFilter(SourceFolder a) => a.Key == this.Name;
  }

  internal sealed partial class SourceGroupLookup
  {
    public Dictionary<int, SourceGroup> GroupsById;
    public Func<string, SourceGroup> GroupSelector;
  }

  private partial struct RecentSearchesStateMachine
  {
    public int State;
    public AsyncTaskMethodBuilder Builder;
    public MigrationStartupService Owner;
    public MigrationInfo Info;
    public CancellationToken CancelToken;
    private IDisposable disposable;
    private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter awaiter;
  }

  /// <summary>
  /// Writes the recent searches made on migrated timelines, under the timelines' new keys.
  /// </summary>
  private Task MigrateRecentSearchesAsync(MigrationInfo info, CancellationToken cancellationToken)
  {
    // State -1 marks a fresh run. Start runs MoveNext on the calling thread up to the first
    // pending save, so loading and console output happen before this method returns.
    RecentSearchesStateMachine stateMachine = new RecentSearchesStateMachine();
    stateMachine.Builder = AsyncTaskMethodBuilder.Create();
    stateMachine.Owner = this;
    stateMachine.Info = info;
    stateMachine.CancelToken = cancellationToken;
    stateMachine.State = -1;
    stateMachine.Builder.Start<RecentSearchesStateMachine>(ref stateMachine);
    // The task completes when MoveNext calls SetResult and faults when it calls SetException.
    return stateMachine.Builder.Task;
  }

  /// <summary>
  /// Writes the QuickBooks export settings, when the source has them.
  /// </summary>
  private Task MigrateQuickBooksSettingsAsync(CancellationToken cancellationToken)
  {
    QuickBooksSettingsStateMachine stateMachine = new QuickBooksSettingsStateMachine();
    stateMachine.Builder = AsyncTaskMethodBuilder.Create();
    stateMachine.Owner = this;
    stateMachine.CancelToken = cancellationToken;
    // Only the token is passed, because loading QuickBooks settings needs no MigrationInfo.
    stateMachine.State = -1;
    stateMachine.Builder.Start<QuickBooksSettingsStateMachine>(ref stateMachine);
    return stateMachine.Builder.Task;
  }

  /// <summary>
  /// Writes the settings: the servers (which fills the server map), the users count, the tag
  /// shortcuts and the pinned tags.
  /// </summary>
  private Task MigrateSettingsAsync(MigrationInfo info, CancellationToken cancellationToken)
  {
    SettingsStateMachine stateMachine = new SettingsStateMachine();
    stateMachine.Builder = AsyncTaskMethodBuilder.Create();
    stateMachine.Owner = this;
    stateMachine.Info = info;
    stateMachine.CancelToken = cancellationToken;
    // Any work before the settings save, including the server migration, runs synchronously inside
    // Start.
    stateMachine.State = -1;
    stateMachine.Builder.Start<SettingsStateMachine>(ref stateMachine);
    return stateMachine.Builder.Task;
  }

  /// <summary>
  /// Writes the tag source documents, then their tag combinations under the documents' new ids.
  /// </summary>
  private Task MigrateTagSourcesAsync(MigrationInfo info, CancellationToken cancellationToken)
  {
    TagSourceStateMachine stateMachine = new TagSourceStateMachine();
    stateMachine.Builder = AsyncTaskMethodBuilder.Create();
    stateMachine.Owner = this;
    stateMachine.Info = info;
    stateMachine.CancelToken = cancellationToken;
    // Documents and combinations are saved one at a time, so a failure stops the step at that
    // element and faults the task.
    stateMachine.State = -1;
    stateMachine.Builder.Start<TagSourceStateMachine>(ref stateMachine);
    return stateMachine.Builder.Task;
  }
}
