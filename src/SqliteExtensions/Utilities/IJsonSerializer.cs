using System;

namespace SqliteExtensions.Utilities
{
    /// <summary>
    /// Turns the entities kept in logs and async actions into text and back.
    /// </summary>
    public interface IJsonSerializer
    {
        string Serialize(object entity);
        object Deserialize(string serializedEntity, Type type);
    }
}
