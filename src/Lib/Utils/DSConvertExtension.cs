/*
 * Offers DSConvert's conversions as extension methods, so a value can be written as o.ToInt()
 * instead of DSConvert.ToInt(o). Every method forwards its arguments unchanged, except MaxLength,
 * which cuts the string itself.
 */
using System;
using System.Collections;


namespace GALRALIX.Lib.Utils {
    public static class DSConvertExtension
    {
        /// <summary>
        /// DSConvert's readings of a value, written on the value itself.
        /// </summary>
        public static bool ToBool(this object o)
        {
            return DSConvert.ToBool(o);
        }

        public static string GetString(this object o)
        {
            return DSConvert.GetString(o);
        }

        public static int ToInt(this object o, int default_value = 0)
        {
            return DSConvert.ToInt(o, default_value);
        }

        public static long ToInt64(this object o, long default_value = 0)
        {
            return DSConvert.ToInt64(o, default_value);
        }

        public static double ToDouble(this object o, double default_value = 0)
        {
            return DSConvert.ToDouble(o, default_value);
        }

        public static bool IsEmpty(this String s)
        {
            return DSConvert.IsEmpty(s);
        }

        public static bool IsNotEmpty(this String s)
        {
            return DSConvert.IsNotEmpty(s);
        }

        /// <summary>
        /// Null and empty strings come back as they are; otherwise the string is cut to its first
        /// max_length characters, so "abcdef" with 4 gives "abcd" and with 6 or more stays whole.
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
