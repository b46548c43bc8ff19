// Stand-in for ExitGames.Client.Photon.Hashtable and PUN classic's extension helpers (Extensions.ToStringFull, GameObjectExtensions.GetActive).
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        // A missing key reads as null, as Photon's Hashtable does.
        public new object this[object key]
        {
            // A null key also reads as null in this stub, whereas Photon's Hashtable passes it to
            // the underlying Dictionary, which throws.
            get { object v; return key != null && TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        public override string ToString() { return ((IDictionary)this).ToStringFull(); }
    }
}

public static class Extensions
{
    public static string ToStringFull(this IDictionary origin)
    {
        if (origin == null) return "null";
        StringBuilder sb = new StringBuilder("{");
        bool first = true;
        foreach (DictionaryEntry e in origin)
        {
            if (!first) sb.Append(", ");
            first = false;
            sb.Append('(').Append(e.Key == null ? "null" : e.Key.GetType().Name).Append(')').Append(e.Key)
              .Append("=(").Append(e.Value == null ? "null" : e.Value.GetType().Name).Append(')').Append(e.Value);
        }
        return sb.Append('}').ToString();
    }
}

public static class GameObjectExtensions
{
    public static bool GetActive(this GameObject target) { return target.activeInHierarchy; }
}
