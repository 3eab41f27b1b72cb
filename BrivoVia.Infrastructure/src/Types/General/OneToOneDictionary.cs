/*
 * Keeps a one-to-one pairing by holding two dictionaries, one for each direction, so lookups work
 * both from key and from value. Every add and remove updates both maps together. TryAdd rejects a
 * pair if either side already exists: after (1, "a"), both (1, "b") and (2, "a") return false.
 * Null keys or values make the underlying Dictionary throw ArgumentNullException.
 */
using System.Collections.Generic;

namespace BrivoVia.Infrastructure.Types.General
{
    public class OneToOneDictionary<T1, T2>
    {
        private readonly Dictionary<T1, T2> _keyValue = new Dictionary<T1, T2>();
        private readonly Dictionary<T2, T1> _valueKey = new Dictionary<T2, T1>();

        public bool TryAdd(T1 key, T2 value)
        {
            if (_keyValue.ContainsKey(key) || _valueKey.ContainsKey(value))
            {
                return false;
            }

            _keyValue.Add(key, value);
            _valueKey.Add(value, key);
            return true;
        }

        public bool TryGetValue(T1 key, out T2 value)
        {
            return _keyValue.TryGetValue(key, out value);
        }

        public bool TryGetKey(T2 value, out T1 key)
        {
            return _valueKey.TryGetValue(value, out key);
        }

        public bool TryRemoveFromKey(T1 key)
        {
            if (!_keyValue.TryGetValue(key, out T2 value))
            { 
                return false;
            }

            _keyValue.Remove(key);
            _valueKey.Remove(value);
            return true;
        }

        public bool TryRemoveFromValue(T2 value)
        {
            if (!_valueKey.TryGetValue(value, out T1 key)) 
            {
                return false;
            }

            _keyValue.Remove(key);
            _valueKey.Remove(value);
            return true;
        }

        /// <summary>
        /// Keys and Values both come from the forward map as live views, so they reflect later adds
        /// and removes.
        /// </summary>
        public IEnumerable<T2> Values
        {
            get { return _keyValue.Values; }
        }

        public IEnumerable<T1> Keys
        {
            get { return _keyValue.Keys; }
        }
    }
}
