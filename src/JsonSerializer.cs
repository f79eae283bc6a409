/*
 * Implements IJsonSerializer by passing objects and type-directed deserialization straight to
 * Newtonsoft.Json's JsonConvert with default settings.
 */
using System;
using Newtonsoft.Json;
using SqliteExtensions.Utilities;

namespace TELTALIA
{
    public class JsonSerializer : IJsonSerializer
    {
        public string Serialize(object entity) => JsonConvert.SerializeObject(entity);
        public object Deserialize(string serializedEntity, Type type) => JsonConvert.DeserializeObject(serializedEntity, type);
    }
}
