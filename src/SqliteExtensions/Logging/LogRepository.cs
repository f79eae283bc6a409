using Microsoft.Data.Sqlite;
using SqliteExtensions.Utilities;
using System;
using System.Collections.Generic;

namespace SqliteExtensions.Logging
{
    /// <summary>
    /// Reads and appends the rows of one log table (Log, IncomingLog, OutgoingLog,
    /// MergedIncomingLog or MergedOutgoingLog, which share one column layout).
    /// </summary>
    public class LogRepository
    {
        private readonly SqliteConnection _connection;
        private readonly SqliteTransaction _transaction;
        private readonly IJsonSerializer _jsonSerializer;

        public string TableName { get; }

        public LogRepository(SqliteConnection connection, SqliteTransaction transaction, IJsonSerializer jsonSerializer, string tableName)
        {
            _connection = connection;
            _transaction = transaction;
            _jsonSerializer = jsonSerializer;
            TableName = tableName;
        }

        /// <summary>
        /// The logs in their order.
        /// </summary>
        public List<LogEntry> GetAll()
        {
            using (var command = createCommand())
            {
                return command.QueryLog($"SELECT * FROM {TableName} ORDER BY OrderNumber", _jsonSerializer);
            }
        }

        /// <summary>
        /// Adds the log keeping its Id, type, data, date and order number; a log without an order
        /// number is appended at the end of the table.
        /// </summary>
        public void Add(LogEntry log)
        {
            using (var command = createCommand())
            {
                Insert(command, TableName, log, _jsonSerializer);
            }
        }

        public void AddRange(IEnumerable<LogEntry> logs)
        {
            foreach (var log in logs) Add(log);
        }

        internal static void Insert(SqliteCommand command, string tableName, LogEntry log, IJsonSerializer jsonSerializer)
        {
            command.Parameters.Clear();
            command.CommandText = $@"INSERT INTO {tableName} (Id, OrderNumber, Type, EntityType, Data, CreationDate)
                VALUES (@Id, IFNULL(@OrderNumber, (SELECT IFNULL(MAX(OrderNumber), 0) + 1 FROM {tableName})), @Type, @EntityType, @Data, @CreationDate)";
            command.Parameters.AddWithValue("@Id", log.Id.ToString());
            command.Parameters.AddWithValue("@OrderNumber", log.OrderNumber > 0 ? (object)log.OrderNumber : DBNull.Value);
            command.Parameters.AddWithValue("@Type", (long)log.Type);
            command.Parameters.AddWithValue("@EntityType", log.EntityType.FullName);
            command.Parameters.AddWithValue("@Data", jsonSerializer.Serialize(log.Data));
            command.Parameters.AddWithValue("@CreationDate", log.CreationDate);
            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }

        private SqliteCommand createCommand()
        {
            var command = _connection.CreateCommand();
            command.Transaction = _transaction;
            return command;
        }
    }
}
