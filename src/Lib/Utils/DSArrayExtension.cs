/*
 * Reads and writes one element of an IDSArray as a double, whatever its numeric element type. Each
 * method tests the array's runtime type against nine closed IDSArray<T> forms in turn and uses the
 * first match's four-index indexer, converting the element to or from double.
 */
using GALRALIX.Lib.Es;
using GALRALIX.Lib.IO;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// Extension methods that let callers treat a typed IDSArray as if it held doubles.
    /// </summary>
    public static class DSArrayExtension
    {
        /// <summary>
        /// Converts the element implicitly to double, so a long or ulong above 2^53 may come back
        /// rounded. The trailing indexes default to 1, so GetDouble(ar, 5) reads [5, 1, 1, 1]. An
        /// array of any other element type, or a null ar, matches none of the tests and yields 0
        /// rather than throwing.
        /// </summary>
        public static double GetDouble(this IDSArray ar, long index, long index1 = 1, long index2 = 1, long index3 = 1)
        {
            if (ar is IDSArray<double>)
            {
                return ((IDSArray<double>)ar)[index, index1, index2, index3];
            }
            else if (ar is IDSArray<float>)
            {
                return ((IDSArray<float>)ar)[index, index1, index2, index3];
            }
            else if (ar is IDSArray<short>)
            {
                return ((IDSArray<short>)ar)[index, index1, index2, index3];
            }
            else if (ar is IDSArray<int>)
            {
                return ((IDSArray<int>)ar)[index, index1, index2, index3];
            }
            else if (ar is IDSArray<long>)
            {
                return ((IDSArray<long>)ar)[index, index1, index2, index3];
            }
            else if (ar is IDSArray<byte>)
            {
                return ((IDSArray<byte>)ar)[index, index1, index2, index3];
            }
            else if (ar is IDSArray<ushort>)
            {
                return ((IDSArray<ushort>)ar)[index, index1, index2, index3];
            }
            else if (ar is IDSArray<uint>)
            {
                return ((IDSArray<uint>)ar)[index, index1, index2, index3];
            }
            else if (ar is IDSArray<ulong>)
            {
                return ((IDSArray<ulong>)ar)[index, index1, index2, index3];
            }
            return 0;
        }

        /// <summary>
        /// Narrows v with an explicit cast into the element type, which drops any fraction toward
        /// zero: 3.7 is stored as 3 in an int array and -3.7 as -3. If the runtime type matches
        /// none of the nine forms, or ar is null, nothing is written and no error is raised.
        /// </summary>
        public static void SetDouble(this IDSArray ar, double v, long index, long index1 = 1, long index2 = 1, long index3 = 1)
        {
            if (ar is IDSArray<double>)
            {
                ((IDSArray<double>)ar)[index, index1, index2, index3] = v;
            }
            else if (ar is IDSArray<float>)
            {
                ((IDSArray<float>)ar)[index, index1, index2, index3] = (float)v;
            }
            else if (ar is IDSArray<short>)
            {
                ((IDSArray<short>)ar)[index, index1, index2, index3] = (short)v;
            }
            else if (ar is IDSArray<int>)
            {
                ((IDSArray<int>)ar)[index, index1, index2, index3] = (int)v;
            }
            else if (ar is IDSArray<long>)
            {
                ((IDSArray<long>)ar)[index, index1, index2, index3] = (long)v;
            }
            else if (ar is IDSArray<byte>)
            {
                ((IDSArray<byte>)ar)[index, index1, index2, index3] = (byte)v;
            }
            else if (ar is IDSArray<ushort>)
            {
                ((IDSArray<ushort>)ar)[index, index1, index2, index3] = (ushort)v;
            }
            else if (ar is IDSArray<uint>)
            {
                ((IDSArray<uint>)ar)[index, index1, index2, index3] = (uint)v;
            }
            else if (ar is IDSArray<ulong>)
            {
                ((IDSArray<ulong>)ar)[index, index1, index2, index3] = (ulong)v;
            }
        }
    }
}
