using Microsoft.Data.Sqlite;
using SqliteExtensions.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqliteExtensions.DataMigration
{
    public interface IMigrationScript
    {
        /// <summary>
        /// The command already belongs to the migration's transaction.
        /// </summary>
        void Execute(SqliteCommand command);
    }

    public class MigrationScriptInfo
    {
        public int Version { get; set; }
        public IMigrationScript MigrationScript { get; set; }
    }

    public interface IDataMigrator
    {
        IEnumerable<MigrationScriptInfo> MigrationScripts { get; }
        void RunMigrationScripts(IEnumerable<MigrationScriptInfo> migrationScripts, SqliteTransaction transaction);
    }

    /// <summary>
    /// Marks a migration script that also runs on the data each synchronization brings in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RunMigrationScriptOnSynchronizationAttribute : Attribute { }

    /// <summary>
    /// Runs each migration script once per database, in the order of their versions, and records
    /// the versions that ran in the MigrationHistory table.
    /// </summary>
    public class DataMigrator : IDataMigrator
    {
        public IEnumerable<MigrationScriptInfo> MigrationScripts { get; }

        public DataMigrator(IEnumerable<MigrationScriptInfo> migrationScripts)
        {
            MigrationScripts = migrationScripts.OrderBy(x => x.Version).ToList();
        }

        /// <summary>
        /// Makes the database ready for the synchronization and runs the scripts it has not run
        /// yet, all in one transaction.
        /// </summary>
        public void Migrate(SqliteConnection connection)
        {
            using (var transaction = connection.BeginTransaction())
            {
                var doneVersions = new HashSet<long>();
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    SynchronizationTables.Create(command);
                    command.CommandText = "CREATE TABLE IF NOT EXISTS MigrationHistory (Version INTEGER PRIMARY KEY)";
                    command.ExecuteNonQuery();
                    command.CommandText = "SELECT Version FROM MigrationHistory";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read()) doneVersions.Add(reader.GetInt64(0));
                    }
                }
                RunMigrationScripts(MigrationScripts.Where(x => !doneVersions.Contains(x.Version)), transaction);
                transaction.Commit();
            }
        }

        public void RunMigrationScripts(IEnumerable<MigrationScriptInfo> migrationScripts, SqliteTransaction transaction)
        {
            foreach (var script in migrationScripts)
            {
                using (var command = transaction.Connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    script.MigrationScript.Execute(command);
                    command.Parameters.Clear();
                    command.CommandText = "INSERT OR IGNORE INTO MigrationHistory (Version) VALUES (@Version)";
                    command.Parameters.AddWithValue("@Version", script.Version);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
