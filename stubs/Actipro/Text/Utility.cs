// Stand-in for Actipro's text utilities (ActiproSoftware.Text.Utility): written from this project's
// callers.
using System;
using System.Collections.Generic;

namespace ActiproSoftware.Text.Utility
{
    public enum OrderPlacement
    {
        Before,
        After
    }

    /// <summary>Places an item before or after the item with the given key.</summary>
    public class Ordering
    {
        public Ordering(string key, OrderPlacement placement)
        {
            Key = key;
            Placement = placement;
        }

        public string Key { get; }

        public OrderPlacement Placement { get; }
    }

    /// <summary>Values keyed by any object, read back with their own type.</summary>
    public class PropertyDictionary
    {
        private readonly Dictionary<object, object> _values = new Dictionary<object, object>();

        public object this[object key]
        {
            get => _values.TryGetValue(key, out var value) ? value : null;
            set => _values[key] = value;
        }

        public bool ContainsKey(object key) => _values.ContainsKey(key);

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
