/*
 * Maps plain objects to SQLite rows by reflection. GetColumns turns a type's public instance
 * fields and read-write properties into Column accessors. Insert, Update and Delete build SQL from
 * those names and bind every column through execute. Query runs caller SQL and copies matching
 * result columns into new objects. ToDatabase and FromDatabase convert nulls, Guids, enums and
 * dates between CLR values and what SQLite stores. Every call replaces the command's text and
 * parameters, so one command can serve successive calls but not concurrent ones.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SqliteExtensions.SimpleOrm
{
    /// <summary>
    /// A table is named after the entity's class and its columns after the class's public fields
    /// and properties. Rows are found by the column "id"; a class without one is keyed by all its
    /// columns.
    /// </summary>
    public static class SimpleOrmExtensions
    {
        /// <summary>
        /// Compared case-sensitively with member names, so a property named Id is not treated as
        /// the key.
        /// </summary>
        private const string _keyColumn = "id";

        /// <summary>
        /// Uses the runtime type, so a subclass passed as T is written to the table named after the
        /// subclass.
        /// </summary>
        public static void Insert<T>(this SqliteCommand command, T entity) => command.Insert(entity, entity.GetType());

        public static void InsertMany<T>(this SqliteCommand command, List<T> entities) => entities.ForEach(x => command.Insert(x));

        public static void Insert(this SqliteCommand command, object data, Type entityType)
        {
            var columns = GetColumns(entityType);
            execute(command, data, columns, $"INSERT INTO {entityType.Name} ({string.Join(", ", columns.Select(x => x.Name))}) VALUES ({string.Join(", ", columns.Select(x => "@" + x.Name))})");
        }

        public static void Update<T>(this SqliteCommand command, T entity) => command.Update(entity, entity.GetType());

        public static void UpdateMany<T>(this SqliteCommand command, List<T> entities) => entities.ForEach(x => command.Update(x));

        /// <summary>
        /// Every column except id is assigned. A type without an id assigns every column and also
        /// matches on every column in WHERE.
        /// </summary>
        public static void Update(this SqliteCommand command, object data, Type entityType)
        {
            var columns = GetColumns(entityType);
            // Example: columns id and name give "name = @name".
            var values = columns.Where(x => x.Name != _keyColumn).Select(x => $"{x.Name} = @{x.Name}");
            execute(command, data, columns, $"UPDATE {entityType.Name} SET {string.Join(", ", values)} WHERE {keyCondition(columns)}");
        }

        public static void Delete<T>(this SqliteCommand command, T entity) => command.Delete(entity, entity.GetType());

        public static void DeleteMany<T>(this SqliteCommand command, List<T> entities) => entities.ForEach(x => command.Delete(x));

        /// <summary>
        /// Without an id column, a row is deleted only when all its columns equal the entity's
        /// values.
        /// </summary>
        public static void Delete(this SqliteCommand command, object data, Type entityType)
        {
            var columns = GetColumns(entityType);
            execute(command, data, columns, $"DELETE FROM {entityType.Name} WHERE {keyCondition(columns)}");
        }

        /// <summary>
        /// Same as the overload below, with no parameters bound.
        /// </summary>
        public static List<T> Query<T>(this SqliteCommand command, string query) => command.Query<T>(query, null);

        /// <summary>
        /// Each public property of <paramref name="parameters"/> becomes the parameter @Name.
        /// </summary>
        public static List<T> Query<T>(this SqliteCommand command, string query, object parameters)
        {
            // Result columns are matched to members by name, ignoring case. Result columns with no
            // matching member are skipped, and members absent from the result keep whatever the
            // parameterless constructor set.
            var result = new List<T>();
            // ToDictionary throws if two members differ only by case, such as a field and a
            // property.
            var columns = GetColumns(typeof(T)).ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);
            SetParameters(command, query, parameters);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // T must have a parameterless constructor.
                    var entity = Activator.CreateInstance<T>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (columns.TryGetValue(reader.GetName(i), out var column))
                        {
                            column.SetValue(entity, FromDatabase(reader.GetValue(i), column.Type));
                        }
                    }
                    result.Add(entity);
                }
            }
            // Cleared only after a complete read, as in QueryLog.
            command.Parameters.Clear();
            return result;
        }

        /// <summary>
        /// Replaces the command's text and parameters; parameter names are taken from the
        /// properties of an anonymous object.
        /// </summary>
        public static void SetParameters(SqliteCommand command, string query, object parameters)
        {
            // Clearing first drops parameters left over from an earlier call on the same command.
            command.Parameters.Clear();
            command.CommandText = query;
            if (parameters == null) return;
            // Only properties are read, so an object that carries its values in fields binds
            // nothing.
            foreach (var property in parameters.GetType().GetProperties())
            {
                // Values go through ToDatabase, so Guids and enums bind in the same form as stored
                // entity values.
                command.Parameters.AddWithValue("@" + property.Name, ToDatabase(property.GetValue(parameters)));
            }
        }

        /// <summary>
        /// Fields come first, then properties, each in the order reflection returns them. That
        /// order is the column order of INSERT. Read-only properties, write-only properties and
        /// indexers are left out.
        /// </summary>
        public static List<Column> GetColumns(Type entityType)
        {
            var fields = entityType.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(x => new Column(x.Name, x.FieldType, x.GetValue, x.SetValue));
            var properties = entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0)
                .Select(x => new Column(x.Name, x.PropertyType, x.GetValue, x.SetValue));
            return fields.Concat(properties).ToList();
        }

        /// <summary>
        /// null becomes DBNull, so the parameter binds as SQL NULL. A Guid becomes its hyphenated
        /// text. An enum becomes its Int64 value, for example SceneType.Video becomes 2. Any other
        /// value passes through unchanged.
        /// </summary>
        public static object ToDatabase(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is Guid guid) return guid.ToString();
            if (value is Enum) return Convert.ToInt64(value);
            return value;
        }

        /// <summary>
        /// Reverses ToDatabase for a member's type. Nullable targets are unwrapped first, so an
        /// int? member is converted as an int.
        /// </summary>
        public static object FromDatabase(object value, Type type)
        {
            var targetType = Nullable.GetUnderlyingType(type) ?? type;
            // NULL gives the default for non-nullable value types (0, false, Guid.Empty) and null
            // for everything else.
            if (value == null || value is DBNull) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (targetType == typeof(Guid)) return Guid.Parse(value.ToString());
            if (targetType.IsEnum) return Enum.ToObject(targetType, Convert.ToInt64(value));
            // Dates stored as text are parsed with the invariant culture.
            if (targetType == typeof(DateTime)) return value is DateTime ? value : DateTime.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            // Blobs and string values pass through. Anything else goes through Convert.ChangeType,
            // for example SQLite's Int64 5 stored into an int member becomes 5.
            if (targetType == typeof(byte[]) || targetType == typeof(string) && value is string) return value;
            return Convert.ChangeType(value, targetType, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void execute(SqliteCommand command, object data, List<Column> columns, string sql)
        {
            command.Parameters.Clear();
            command.CommandText = sql;
            foreach (var column in columns)
            {
                command.Parameters.AddWithValue("@" + column.Name, ToDatabase(column.GetValue(data)));
            }
            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }

        private static string keyCondition(List<Column> columns)
        {
            if (columns.Any(x => x.Name == _keyColumn)) return $"{_keyColumn} = @{_keyColumn}";
            return string.Join(" AND ", columns.Select(x => $"{x.Name} IS @{x.Name}"));
        }

        /// <summary>
        /// Wraps a field's or property's getter and setter as delegates, so fields and properties
        /// are handled alike.
        /// </summary>
        public class Column
        {
            public string Name { get; }
            public Type Type { get; }
            private readonly Func<object, object> _getValue;
            private readonly Action<object, object> _setValue;

            public Column(string name, Type type, Func<object, object> getValue, Action<object, object> setValue)
            {
                Name = name;
                Type = type;
                _getValue = getValue;
                _setValue = setValue;
            }

            public object GetValue(object entity) => _getValue(entity);
            public void SetValue(object entity, object value) => _setValue(entity, value);
        }
    }
}
