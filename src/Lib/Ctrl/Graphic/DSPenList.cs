/*
 * Holds pens in an indexed list that can mirror a brush list slot for slot, with null slots
 * allowed. Create sizes a new list to the brush count, then gives each slot whose brush is
 * non-null a pen of that brush's color and the given thickness. Dispose releases the pens and
 * empties the list.
 */
using System;
using System.Linq;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    public class DSPenList : DSArrayList<DSPen>
    {


        //--------------------------
        // public 


        public bool IsDisposed
        {
            get;
            protected set;
        }
        public bool IsShared = false;

        public DSPenList() : base()
        {

        }

        public DSPenList(int count) : base()
        {
            for (int i = 0; i < count; i++)
            {
                this.Add(null);
            }
        }

        /// <summary>
        /// Returns null for a null brush list. For brushes [red, null, blue] the result has three
        /// slots [red pen, null, blue pen], so indexes stay aligned with the brushes.
        /// </summary>
        public static DSPenList Create(DSBrushList gBrushes, double penThickness = 1)
        {
            if (gBrushes == null)
            {
                return null;
            }

            DSPenList gPens = new DSPenList(gBrushes.Count);
            for (int i = 0; i < gBrushes.Count; i++)
            {
                if (gBrushes[i] != null)
                {
                    gPens[i] = DSPen.GatPen(gBrushes[i].GetColor(), penThickness);
                }
            }
            return gPens;
        }

        public override DSPen this[int index]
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
        ///  Disposable implementation dispose any pen in the array
        /// </summary>
        /// 
        public void Dispose()
        {
            // The flag is set before the loop, so it already reads true while pens are still being
            // released.
            IsDisposed = true;

            for (int i = 0; i < this.Count; i++)
            {
                if (this[i] != null)
                {
                    this[i].Dispose();
                    this[i] = null;
                }
            }
            this.Clear();
        }
    }
}
