using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using SqliteExtensions.Logging;
using System.Collections.Generic;
using System.Linq;

namespace SqliteExtensions.Synchronization
{
    public interface ILogMerge
    {
        void Merge(SqliteCommand command, LogRepository outgoingLogs, LogRepository incomingLogs, LogRepository mergedOutgoingLogs, LogRepository mergedIncomingLogs);
    }

    /// <summary>
    /// Decides per entity (entity type and id) between the local and the server changes.
    /// Rule: an entity changed on one side only keeps all its changes (local ones are uploaded,
    /// server ones applied). An entity changed on both sides goes to the side whose newest change
    /// has the later CreationDate (the server on a tie; local dates were clamped into the window
    /// of this synchronization before); the other side's changes are dropped, and the winner's are
    /// replaced by one change that brings the other side to the winner's last state: a Delete when
    /// the winner deleted the entity, an Insert when the other side no longer has it, else an
    /// Update.
    /// </summary>
    public class LogMerge : ILogMerge
    {
        public void Merge(SqliteCommand command, LogRepository outgoingLogs, LogRepository incomingLogs, LogRepository mergedOutgoingLogs, LogRepository mergedIncomingLogs)
        {
            var local = outgoingLogs.GetAll().GroupBy(entityKey).ToDictionary(x => x.Key, x => x.ToList());
            var server = incomingLogs.GetAll().GroupBy(entityKey).ToDictionary(x => x.Key, x => x.ToList());
            var toUpload = new List<LogEntry>();
            var toApply = new List<LogEntry>();

            foreach (var entity in local)
            {
                if (!server.TryGetValue(entity.Key, out var serverLogs))
                    toUpload.AddRange(entity.Value);
                else if (entity.Value.Last().CreationDate > serverLogs.Last().CreationDate)
                    toUpload.Add(lastState(entity.Value, serverLogs));
            }
            foreach (var entity in server)
            {
                if (!local.TryGetValue(entity.Key, out var localLogs))
                    toApply.AddRange(entity.Value);
                else if (entity.Value.Last().CreationDate >= localLogs.Last().CreationDate)
                    toApply.Add(lastState(entity.Value, localLogs));
            }
            mergedOutgoingLogs.AddRange(toUpload.OrderBy(x => x.OrderNumber));
            mergedIncomingLogs.AddRange(toApply.OrderBy(x => x.OrderNumber));
        }

        private static LogEntry lastState(List<LogEntry> winner, List<LogEntry> loser)
        {
            var last = winner.Last();
            var type = LogType.Update;
            if (last.Type == LogType.Delete)
                type = LogType.Delete;
            else if (loser.Last().Type == LogType.Delete)
                type = LogType.Insert;
            return new LogEntry { Id = last.Id, OrderNumber = last.OrderNumber, Type = type, EntityType = last.EntityType, Data = last.Data, CreationDate = last.CreationDate };
        }

        private static string entityKey(LogEntry log)
        {
            var type = log.Data.GetType();
            var id = type.GetField("id")?.GetValue(log.Data) ?? type.GetProperty("id")?.GetValue(log.Data) ?? JsonConvert.SerializeObject(log.Data);
            return log.EntityType.FullName + "|" + id;
        }
    }
}
