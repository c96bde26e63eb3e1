using System;
using System.Collections.Generic;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public static class DTListExtension
    {
        /// <summary>
        /// Disposes every item of the list, then empties it.
        /// </summary>
        public static void DisposeAndClearT<T>(this IList<T> list) where T : IDisposable
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i]?.Dispose();
            }
            list.Clear();
        }
    }
}
