using Noesis;

namespace NoesisExtensions
{
    public static class ResourceDictionaryExtensions
    {
        /// <summary>Sets the resource of that key, adding it when missing.</summary>
        public static void AddOrUpdate(this ResourceDictionary resources, object key, object value)
        {
            resources[key] = value;
        }
    }
}
