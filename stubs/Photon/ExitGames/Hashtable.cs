// Stand-in for ExitGames.Client.Photon.Hashtable (Photon client library, by Exit Games), written for
// this project: a dictionary whose indexer gives null for a missing key and that enumerates as
// DictionaryEntry, as the custom properties of players and rooms are read.
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public new object this[object key]
        {
            get
            {
                object value;
                return key != null && TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
            {
                yield return new DictionaryEntry(pair.Key, pair.Value);
            }
        }

        internal Hashtable Copy()
        {
            Hashtable copy = new Hashtable();
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this) copy.Add(pair.Key, pair.Value);
            return copy;
        }
    }
}
