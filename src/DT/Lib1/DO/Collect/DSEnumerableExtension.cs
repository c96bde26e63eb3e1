using System.Collections;
using System.Text;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Collect
{
    /// <summary>
    /// Writes a table as a "key=value&amp;key=value" string, the form DSHashtable.FromString reads.
    /// </summary>
    public static class DSEnumerableExtension
    {
        /// <summary>
        /// With encode and the "&amp;"/"=" pair, values are query-string encoded, as FromString
        /// decodes them for that pair.
        /// </summary>
        public static string ToString(this IDictionary ht, string sp, string sp1, bool encode = true)
        {
            if (ht == null) return null;

            StringBuilder s = new StringBuilder();
            foreach (DictionaryEntry e in ht)
            {
                if (e.Key == null || e.Key.ToString() == "") continue;

                string v = (e.Value != null) ? e.Value.ToString() : "";
                if (encode && sp == "&" && sp1 == "=") v = DSConvert.QStrEncode(v);

                if (s.Length > 0) s.Append(sp);
                s.Append(e.Key.ToString()).Append(sp1).Append(v);
            }
            return s.ToString();
        }
    }
}
