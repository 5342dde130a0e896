/*
 * Pairs a dictionary for lookup with a linked list ordered from most to least recently set, so
 * insert, refresh and eviction stay constant time; the indexer only sets, and only setting
 * reorders entries.
 */
using System.Collections.Generic;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Logging
{
    /// <summary>
    /// Thread-safe cache that keeps the most recently set entries; setting a new key at full
    /// capacity drops the least recently set one.
    /// </summary>
    public class LruCache<TKey, TValue> where TKey : notnull
    {
        private readonly int _capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _entries = new();
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _usage = new();
        private readonly object _lock = new();

        public LruCache(int capacity)
        {
            _capacity = capacity;
        }

        public bool ContainsKey(TKey key)
        {
            lock (_lock)
                return _entries.ContainsKey(key);
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (_lock)
                {
                    // Setting an existing key unlinks its node so the new value goes back to the
                    // front without evicting anything.
                    if (_entries.TryGetValue(key, out var node))
                    {
                        _usage.Remove(node);
                    }
                    else if (_entries.Count >= _capacity)
                    {
                        // At capacity the tail, which is the least recently set entry, is dropped
                        // from both structures to keep them in step.
                        _entries.Remove(_usage.Last!.Value.Key);
                        _usage.RemoveLast();
                    }

                    _entries[key] = _usage.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
                }
            }
        }
    }
}
