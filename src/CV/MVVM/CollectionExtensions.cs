/*
 * Two helpers: one copies a sequence into a new ObservableCollection, the other gets a dictionary
 * value, building it on the first miss.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CV.MVVM
{
    public static class CollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);

        public static TValue GetOrCreate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                // create runs only on a miss; its result is stored, so a later call with the same
                // key returns that same object, even null.
                value = create();
                dictionary[key] = value;
            }
            return value;
        }
    }
}
