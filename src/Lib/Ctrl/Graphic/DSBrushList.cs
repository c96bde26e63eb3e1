/*
 * Holds brushes in an indexed list whose slots may be null, and can start with a given number of
 * empty slots. Dispose releases every non-null brush, marks the list disposed and empties it.
 */
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    public class DSBrushList : DSArrayList<DSBrush>
    {


        //--------------------------
        // public 


        public bool IsDisposed
        {
            get;
            protected set;
        }
        public bool IsShared = false;

        public DSBrushList() : base()
        {

        }

        /// <summary>
        /// Adds count null slots so callers can assign brushes by index straight away; a count of
        /// zero or less leaves the list empty.
        /// </summary>
        public DSBrushList(int count) : base()
        {
            for (int i = 0; i < count; i++)
            {
                this.Add(null);
            }
        }


        public override DSBrush this[int index]
        {

            get
            {

                if (base[index] == null)
                {
                    return null;
                }
                return base[index];
            }
            set
            {
                
                base[index] = value;
               
            }
        }

        /// <summary>
        ///  Disposable implementation dispose any brush in the array
        /// </summary>
        /// 
        public void Dispose()
        {
            IsDisposed = true;

            for (int i = 0; i < this.Count; i++)
            {
                if (this[i] != null)
                {
                    this[i].Dispose();
                    this[i] = null;
                }
            }
            // Clear runs after the loop, so the slots nulled above are removed and Count ends at
            // zero.
            this.Clear();
        }
    }
}
