/*
 * Holds DSVisual items; Clear calls Dispose on each non-null item and sets its slot to null before
 * the base list is cleared.
 */
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Drawing.Visual
{
    public class DSVisualList : DSArrayList<DSVisual>
    {
        public override void Clear()
        {
            for (int n = 0; n < Count; n++)
            {
                var q = this[n];
                if (q != null)
                {
                    q.Dispose();
                }
                this[n] = null;
            }
            base.Clear();
        }
    }
}
