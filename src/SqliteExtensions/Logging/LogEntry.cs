using System;

namespace SqliteExtensions.Logging
{
    public enum LogType
    {
        Insert,
        Update,
        Delete
    }

    /// <summary>
    /// One change of one entity, as a row of Log or of one of the synchronization's log tables.
    /// </summary>
    public class LogEntry
    {
        public Guid Id { get; set; }
        public long OrderNumber { get; set; }
        public LogType Type { get; set; }
        public Type EntityType { get; set; }
        public object Data { get; set; }
        public DateTime CreationDate { get; set; }
    }

    public static class LogHelper
    {
        /// <summary>
        /// Finds a type by the full name stored in a log or an async action, in any loaded
        /// assembly.
        /// </summary>
        public static Type GetEntityTypeFromString(string typeName)
        {
            var type = Type.GetType(typeName);
            if (type != null) return type;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null) return type;
            }
            throw new TypeLoadException($"Type {typeName} not found.");
        }
    }
}
