using System;
using System.Collections;


namespace GALRALIX.Lib.Utils {
    public static class DSConvertExtension
    {
        public static bool IsEmpty(this String s)
        {
            return DSConvert.IsEmpty(s);
        }

        public static bool IsNotEmpty(this String s)
        {
            return DSConvert.IsNotEmpty(s);
        }

        /// <summary>
        /// Null or empty input is returned unchanged. For example, ("abcdef", 3) gives "abc". A
        /// negative max_length throws from Substring.
        /// </summary>
        public static String MaxLength(this String s, int max_length)
        {
            if (s == null || s == "")
                return s;

            if (s.Length <= max_length)
                return s;
            else
                return s.Substring(0, max_length);
        }

        public static int GetCount(this ArrayList s)
        {
            return DSConvert.GetCount(s);
        }
    }
}
