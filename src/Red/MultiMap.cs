using System.Collections.Generic;

/// <summary>
/// A dictionary holding a list of values per key. The indexer gives the key's list, an empty
/// one for a key that has none.
/// </summary>
public class MultiMap<K, V>
{
    private readonly Dictionary<K, List<V>> _map = new Dictionary<K, List<V>>();

    public void Add(K key, V value)
    {
        List<V> values;
        if (!_map.TryGetValue(key, out values))
        {
            values = new List<V>();
            _map.Add(key, values);
        }
        values.Add(value);
    }

    public List<V> this[K key]
    {
        get
        {
            List<V> values;
            return _map.TryGetValue(key, out values) ? values : new List<V>();
        }
    }
}
