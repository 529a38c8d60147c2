using System;
using Dapper;
using Mono.Data.Sqlite;

namespace Migrator.Tests
{
    /// <summary>
    /// Makes a source database as the SQL CE stand-in reads it: a SQLite file, encrypted when a
    /// password is given, with the tables (and SQL CE column types) that the reader's SQL implies.
    /// Rows are added with Insert.
    /// </summary>
    public sealed class SourceDatabase : IDisposable
    {
        public const string Schema = @"
CREATE TABLE Setting (Name NVARCHAR(100), Value NTEXT);
CREATE TABLE ClientOptionValue (Identifier NVARCHAR(100), Cache NTEXT);
CREATE TABLE UserSequences (Name NVARCHAR(100), Value INT);
CREATE TABLE Timeline (Id INT, ObjectKey NVARCHAR(100), Guid NVARCHAR(36), Name NVARCHAR(100), Description NTEXT,
  SortOrder INT, ParentTimelineId INT, CanToggleContinuousTiming BIT, TimelineId INT, SequenceId INT);
CREATE TABLE Folder (Id INT, ObjectKey NVARCHAR(100), Guid NVARCHAR(36), Name NVARCHAR(100), Description NTEXT, TimelineId INT);
CREATE TABLE [Group] (Id INT, ObjectKey NVARCHAR(100), Guid NVARCHAR(36), Name NVARCHAR(100), Description NTEXT, GroupListId INT, FolderId INT);
CREATE TABLE GroupList (Id INT, ObjectKey NVARCHAR(100), Guid NVARCHAR(36), Name NVARCHAR(100), Description NTEXT);
CREATE TABLE Activity (Id INT, ObjectKey NVARCHAR(100), Guid NVARCHAR(36), StartTime DATETIME, EndTime DATETIME, TimelineId INT);
CREATE TABLE TimeSheet (Data NTEXT);
CREATE TABLE StatisticsGroup (Id INT, Name NVARCHAR(100), StartTime DATETIME, EndTime DATETIME, SobIds NTEXT, ActivityIds NTEXT, TimelineId INT);
CREATE TABLE Statistics (Id INT, ObjectKey NVARCHAR(100), Guid NVARCHAR(36), Name NVARCHAR(100), AllowMultiselect BIT, StatisticsGroupId INT, TimelineId INT);
CREATE TABLE GroupStatisticsGroup (GroupStatisticsGroupId INT, GroupStatisticsId INT, GroupId INT, FolderId INT);
CREATE TABLE TagShortcut (Data NTEXT);
CREATE TABLE TagSourceInstance (TimelineID INT, TagSourceInstanceTypeID INT, Data NTEXT);
CREATE TABLE TagSourceInstanceDocument (Document NTEXT, TagSource INT, Id BIGINT);
CREATE TABLE TagSourceInstanceCacheDocument (Document NTEXT, TagSource INT, Id BIGINT);
CREATE TABLE HttpAuthentication (ClientKey NVARCHAR(100), ClientName NVARCHAR(100), ClientSecret NVARCHAR(100),
  StatusTracker_Info NTEXT, Address NVARCHAR(500), AuthCookie NTEXT);";

        private readonly SqliteConnection connection;

        public SourceDatabase(string path, string password = null)
        {
            Path = path;
            connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            // Keyed on the open connection, not through a connection string the program also parses.
            if (password != null)
                Insert("PRAGMA key = '" + password.Replace("'", "''") + "'");
            Insert(Schema);
        }

        public string Path { get; }

        /// <summary>
        /// Runs the SQL (any statements) with Dapper parameters taken from values.
        /// </summary>
        public SourceDatabase Insert(string sql, object values = null)
        {
            connection.Execute(sql, values);
            return this;
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
