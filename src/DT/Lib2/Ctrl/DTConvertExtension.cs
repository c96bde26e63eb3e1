using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2
{
    /// <summary>
    /// The DSConvert conversions written as calls on the value (v.ToInt(), id.ToInt64() ...), as the
    /// pages and controls of Lib2 call them.
    /// </summary>
    public static class DTConvertExtension
    {
        public static bool ToBool(this object o)
        {
            return DSConvert.ToBool(o);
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

        public static string GetString(this object o)
        {
            return DSConvert.GetString(o);
        }
    }
}
