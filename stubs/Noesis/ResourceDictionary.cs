// Stand-in for NoesisGUI (not the real library): ResourceDictionary, the keyed resources of an
// element.
using System.Collections.Generic;

namespace Noesis
{
    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> _entries = new Dictionary<object, object>();

        /// <summary>The value of the key, null when missing; setting adds or replaces.</summary>
        public object this[object key]
        {
            get { return key != null && _entries.TryGetValue(key, out var value) ? value : null; }
            set { _entries[key] = value; }
        }

        public bool Contains(object key)
        {
            return key != null && _entries.ContainsKey(key);
        }
    }
}
