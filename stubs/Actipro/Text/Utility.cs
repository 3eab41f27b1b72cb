// Stand-in for Actipro's text utilities (ActiproSoftware.Text.Utility): written from this project's
// callers.
using System;
using System.Collections.Generic;

namespace ActiproSoftware.Text.Utility
{
    public enum OrderPlacement
    {
        After
    }

    /// <summary>Places an item after the item with the given key; nothing here orders taggers, so
    /// neither is kept.</summary>
    public class Ordering
    {
        public Ordering(string key, OrderPlacement placement)
        {
        }
    }

    /// <summary>Values keyed by any object, read back with their own type.</summary>
    public class PropertyDictionary
    {
        private readonly Dictionary<object, object> _values = new Dictionary<object, object>();

        public bool Remove(object key) => _values.Remove(key);

        /// <summary>True when the key holds a value of type T.</summary>
        public bool TryGetValue<T>(object key, out T value)
        {
            if (_values.TryGetValue(key, out var stored) && stored is T typed)
            {
                value = typed;
                return true;
            }
            value = default(T);
            return false;
        }

        public T GetOrCreateSingleton<T>(object key, Func<T> create)
        {
            if (!TryGetValue(key, out T value))
            {
                value = create();
                _values[key] = value;
            }
            return value;
        }
    }
}
