/*
 * Records entity changes as Log rows and reads log rows back as LogEntry objects. The Log methods
 * hand each change to LogRepository.Insert with a fresh Guid, the operation type, the entity's
 * runtime type, the entity itself and the current UTC time. The Many variants log each list item
 * in order. QueryLog runs caller SQL through SimpleOrmExtensions.SetParameters and rebuilds
 * entries, deserialising Data into the type named in the EntityType column.
 */
using Microsoft.Data.Sqlite;
using SqliteExtensions.SimpleOrm;
using SqliteExtensions.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqliteExtensions.Logging
{
    /// <summary>
    /// Writes every local change as a row of the Log table, numbered in the order of the changes.
    /// </summary>
    public static class LoggingExtensions
    {
        /// <summary>
        /// GetType gives the runtime type, so an object passed as its base type is logged under its
        /// derived type. A null entity throws here.
        /// </summary>
        public static void LogInsert<T>(this SqliteCommand command, T entity, IJsonSerializer jsonSerializer) => command.Log(entity, LogType.Insert, entity.GetType(), jsonSerializer);
        public static void LogUpdate<T>(this SqliteCommand command, T entity, IJsonSerializer jsonSerializer) => command.Log(entity, LogType.Update, entity.GetType(), jsonSerializer);
        public static void LogDelete<T>(this SqliteCommand command, T entity, IJsonSerializer jsonSerializer) => command.Log(entity, LogType.Delete, entity.GetType(), jsonSerializer);
        /// <summary>
        /// Each item goes through its own LogInsert call, in list order. An empty list logs
        /// nothing.
        /// </summary>
        public static void LogInsertMany<T>(this SqliteCommand command, List<T> entities, IJsonSerializer jsonSerializer) => entities.ForEach(x => command.LogInsert(x, jsonSerializer));
        public static void LogUpdateMany<T>(this SqliteCommand command, List<T> entities, IJsonSerializer jsonSerializer) => entities.ForEach(x => command.LogUpdate(x, jsonSerializer));
        public static void LogDeleteMany<T>(this SqliteCommand command, List<T> entities, IJsonSerializer jsonSerializer) => entities.ForEach(x => command.LogDelete(x, jsonSerializer));

        public static void Log(this SqliteCommand command, object data, LogType logType, Type entityType, IJsonSerializer jsonSerializer)
        {
            // CreationDate is taken in UTC.
            LogRepository.Insert(command, "Log", new LogEntry
            {
                Id = Guid.NewGuid(),
                Type = logType,
                EntityType = entityType,
                Data = data,
                CreationDate = DateTime.UtcNow
            }, jsonSerializer);
        }

        /// <summary>
        /// Same as the overload below, with no parameters bound.
        /// </summary>
        public static List<LogEntry> QueryLog(this SqliteCommand command, string query, IJsonSerializer jsonSerializer) => command.QueryLog(query, jsonSerializer, null);

        /// <summary>
        /// The query must return columns named Id, OrderNumber, Type, EntityType, Data and
        /// CreationDate. GetOrdinal throws if any of them is missing.
        /// </summary>
        public static List<LogEntry> QueryLog(this SqliteCommand command, string query, IJsonSerializer jsonSerializer, object parameters)
        {
            var result = new List<LogEntry>();
            SimpleOrmExtensions.SetParameters(command, query, parameters);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The entity type is resolved first because Data is deserialised into that
                    // type.
                    var entityType = LogHelper.GetEntityTypeFromString(reader.GetString(reader.GetOrdinal("EntityType")));
                    result.Add(new LogEntry
                    {
                        Id = Guid.Parse(reader.GetString(reader.GetOrdinal("Id"))),
                        OrderNumber = reader.GetInt64(reader.GetOrdinal("OrderNumber")),
                        Type = (LogType)reader.GetInt64(reader.GetOrdinal("Type")),
                        EntityType = entityType,
                        Data = jsonSerializer.Deserialize(reader.GetString(reader.GetOrdinal("Data")), entityType),
                        CreationDate = reader.GetDateTime(reader.GetOrdinal("CreationDate"))
                    });
                }
            }
            // Parameters are cleared only after a complete read. An exception while reading leaves
            // them on the command.
            command.Parameters.Clear();
            return result;
        }

        /// <summary>
        /// Creates and disposes its own command. That works because QueryLog returns a fully read
        /// List before the command is disposed.
        /// </summary>
        public static IEnumerable<LogEntry> QueryLog(this SqliteConnection connection, string query, IJsonSerializer jsonSerializer)
        {
            using (var command = connection.CreateCommand())
            {
                return command.QueryLog(query, jsonSerializer);
            }
        }
    }
}
