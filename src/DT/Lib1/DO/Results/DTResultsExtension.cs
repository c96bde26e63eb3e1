using System;

namespace GALRALIX.DT.Lib1.DO.Results
{
    /// <summary>
    /// The value conversion the trend summaries call as value.To&lt;T&gt;().
    /// </summary>
    public static class DTResultsExtension
    {
        public static T To<T>(this double v)
        {
            return (T)Convert.ChangeType(v, typeof(T));
        }
    }
}
