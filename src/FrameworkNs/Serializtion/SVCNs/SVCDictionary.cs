/*
 * Keeps SVC containers under string keys in a list the serializer can persist. A lookup scans for
 * the first pair with an equal key and returns false with a null SVC when none matches.
 */
using System;
using System.Collections.Generic;

namespace FrameworkNs.Serializtion.SVCNs
{
    /// <summary>
    /// Named SVC containers, kept as a serializable list.
    /// </summary>
    [Serializable]
    public class SVCDictionary
    {
        [Serializable]
        public class Pair
        {
            public string Key;
            public SVC Value;
        }

        public List<Pair> pairs = new List<Pair>();

        public bool TryGetValue(string key, out SVC svc)
        {
            var pair = pairs.Find(p => p.Key == key);
            svc = pair?.Value;
            return pair != null;
        }

        public SVCDictionary GenericClone()
        {
            var clone = new SVCDictionary();
            foreach (var pair in pairs)
            {
                // Each value is cloned in turn, so the copy shares no entries with the source;
                // null values stay null.
                clone.pairs.Add(new Pair { Key = pair.Key, Value = pair.Value?.GenericClone() });
            }
            return clone;
        }
    }
}
