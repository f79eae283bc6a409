/*
 * Creates the synchronisation tables only where they are missing: five log tables, each with an
 * OrderNumber index, plus SynchronizationLog and AsyncAction. Every statement uses IF NOT EXISTS,
 * so calling Create again changes nothing. The command is left holding the last statement text.
 */
using Microsoft.Data.Sqlite;

namespace SqliteExtensions.Synchronization
{
    /// <summary>
    /// The tables SynchronizationService works with. The five log tables share one column layout,
    /// so rows can be copied between them with SELECT *.
    /// </summary>
    public static class SynchronizationTables
    {
        private static readonly string[] _logTables = { "Log", "IncomingLog", "OutgoingLog", "MergedIncomingLog", "MergedOutgoingLog" };

        public static void Create(SqliteCommand command)
        {
            foreach (var table in _logTables)
            {
                // Two statements in one command text, run in order by ExecuteNonQuery. Id is text
                // to hold Guid strings and Type holds the enum's integer, as ToDatabase and
                // QueryLog expect.
                command.CommandText = $@"CREATE TABLE IF NOT EXISTS {table} (
                    Id TEXT PRIMARY KEY, OrderNumber INTEGER NOT NULL, Type INTEGER NOT NULL,
                    EntityType TEXT NOT NULL, Data TEXT NOT NULL, CreationDate DATETIME NOT NULL);
                    CREATE INDEX IF NOT EXISTS IX_{table}_OrderNumber ON {table} (OrderNumber);";
                command.ExecuteNonQuery();
            }
            // SynchronizationLog and AsyncAction get integer ids from AUTOINCREMENT, unlike the
            // Guid-keyed log tables.
            command.CommandText = @"
                CREATE TABLE IF NOT EXISTS SynchronizationLog (Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    LocalLogId TEXT NULL, ServerLogId TEXT NULL, StartedAt DATETIME NOT NULL, ForceReset INTEGER NOT NULL);
                CREATE TABLE IF NOT EXISTS AsyncAction (Id INTEGER PRIMARY KEY AUTOINCREMENT, ActionType TEXT NOT NULL, Data TEXT NOT NULL);";
            command.ExecuteNonQuery();
        }
    }
}
