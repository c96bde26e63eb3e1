/*
 * Maps channel numbers onto four fixed slots, each pairing a channel number with a frequency and a
 * data type. IsChs finds which slot a set of channel numbers hits, IsCh and GetChs build on the
 * same search, and SetCh uses the slot found to fill a DTChannel's frequency, group and data type.
 */
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTQHWChSettings
    {
        public double f;
        public double f1;
        public double f2;
        public double f3;
        /// <summary>
        /// Slot channel numbers; fields with the same suffix (none, 1, 2 or 3) describe one slot.
        /// </summary>
        public int c;
        public int c1;
        public int c2;
        public int c3;
        public DSDataType data_type;
        public DSDataType data_type1;
        public DSDataType data_type2;
        public DSDataType data_type3;
        public int c_bp;
        public bool IsCh(int c)
        {
            return IsCh(new int[] { c });
        }
        public bool IsCh(params int[] cc)
        {
            if (this.IsChs(cc) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the one-based slot index, or 0 for a null array or no match; slots are tried in
        /// order, so with c=5 and c1=7 the input {7, 5} gives 1.
        /// </summary>
        public int IsChs(int[] cc)
        {
            if (cc == null)
            {
                return 0;
            }
            for (int i = 0; i < cc.Length; i++)
            {
                if (cc[i] == this.c) { return 1; }
            }
            for (int i = 0; i < cc.Length; i++)
            {
                if (cc[i] == this.c1) { return 2; }
            }
            for (int i = 0; i < cc.Length; i++)
            {
                if (cc[i] == this.c2) { return 3; }
            }
            for (int i = 0; i < cc.Length; i++)
            {
                if (cc[i] == this.c3) { return 4; }
            }
            return 0;
        }
        /// <summary>
        /// Same search as IsChs, but returns the matched slot's channel number instead of its
        /// index.
        /// </summary>
        public int GetChs(int[] cc)
        {
            if (cc == null)
            {
                return 0;
            }
            for (int i = 0; i < cc.Length; i++)
            {
                if (cc[i] == this.c) { return this.c; }
            }
            for (int i = 0; i < cc.Length; i++)
            {
                if (cc[i] == this.c1) { return this.c1; }
            }
            for (int i = 0; i < cc.Length; i++)
            {
                if (cc[i] == this.c2) { return this.c2; }
            }
            for (int i = 0; i < cc.Length; i++)
            {
                if (cc[i] == this.c3) { return this.c3; }
            }
            return 0;
        }
        /// <summary>
        /// Changes and returns the passed channel itself; with no match it comes back unchanged.
        /// </summary>
        public DTChannel SetCh(DTChannel chE, params int[] cc)
        {
            if (this.IsChs(cc) == 1)
            {
                chE.frequency = this.f;
                // Group is the zero-based slot index, one less than the result of IsChs.
                chE.group = 0;
                chE.DataType = this.data_type;
            }
            else if (this.IsChs(cc) == 2)
            {
                chE.frequency = this.f1;
                chE.group = 1;
                chE.DataType = this.data_type1;
            }
            else if (this.IsChs(cc) == 3)
            {
                chE.frequency = this.f2;
                chE.group = 2;
                chE.DataType = this.data_type2;
            }
            else if (this.IsChs(cc) == 4)
            {
                chE.frequency = this.f3;
                chE.group = 3;
                chE.DataType = this.data_type3;
            }
            return chE;
        }
    }
}
