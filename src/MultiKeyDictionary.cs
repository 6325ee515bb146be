using System.Collections.Generic;

/// <summary>
/// Dictionary of Dictionary that can be used as easily as a standard single-key dictionary.
/// Indexing an unknown key adds an empty inner dictionary.
/// </summary>
public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>> {
    /// <summary>
    /// Never returns null. Reading a missing outer key inserts an empty inner dictionary, so reads
    /// grow the dictionary.
    /// </summary>
    public new Dictionary<T2, T3> this[T1 key] {
        get {
            if (!ContainsKey(key)) {
                Add(key, new Dictionary<T2, T3>());
            }

            Dictionary<T2, T3> dict;
            TryGetValue(key, out dict);

            return dict;
        }
    }

    /// <summary>
    /// Unlike the indexer, this check never adds entries. A missing outer key gives false.
    /// </summary>
    public bool ContainsKey(T1 key1, T2 key2) {
        Dictionary<T2, T3> innerDict;
        TryGetValue(key1, out innerDict);
        if (innerDict == null) {
            return false;
        }

        return innerDict.ContainsKey(key2);
    }
}
