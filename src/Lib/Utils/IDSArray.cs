using System;
using System.Collections;
using System.Collections.Generic;
using GALRALIX.Lib.Collections;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// A resizable array of up to four dimensions, with lengths reported through GetLength and
    /// GetSize.
    /// </summary>
    public interface IDSArray
    {
        /// <summary>
        /// Sets the size of the first dimension.
        /// </summary>
        void Resize(long size0);

        int Dimensions { get; }

        int Length { get; }

        /// <summary>
        /// Length of:
        /// 1. array with 1 dimension;
        /// 0. 1st dimension of 2-d array.
        /// -1. 2nd dimension of 2-d array.
        /// -2. 3rd dimension of 3-d array.
        /// -3. 4th dimension of 4-d array.
        /// </summary>
        int Size { get; }

        long GetLength(int dimension);
        long GetSize(int dimension = 0);

        void Dispose();
    }

    public interface IDSArray<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, IDSArray
    {
        /// <summary>
        /// The overloads with more indices address higher-dimension elements, one index per
        /// dimension.
        /// </summary>
        T this[long index] { get; set; }
        T this[long index0, long index1] { get; set; }
        T this[long index0, long index1, long index2] { get; set; }
        T this[long index0, long index1, long index2, long index3] { get; set; }

        IEnumerator<T> GetEnumeratorT();

        void CopyTo(Array array, int arrayIndex);

        /// <summary>
        /// Sets the value that marks an element as invalid.
        /// </summary>
        void SetInvalidValue(T b);
    }
}
