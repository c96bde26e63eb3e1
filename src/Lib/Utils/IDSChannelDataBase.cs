/*
 * Channel data contracts that can be saved to and loaded from a hashtable, with dimensions and
 * per-dimension lengths. The generic form adds list access, a four-index indexer and a typed
 * enumerator.
 */
using System.Collections;
using System.Collections.Generic;

namespace GALRALIX.Lib.Utils
{
    public interface IDSChannelDataBase : IDSHashtableSerializable
    {
        int Dimensions { get; }

        long GetLength(int dimension);
        double GetSize(int dimension = 0);
    }

    public interface IDSChannelDataBase<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, IDSChannelDataBase, IDSHashtableSerializable
    {
        T this[long i, long i1 = 0, long i2 = 0, long i3 = 0] { get; set; }

        IEnumerator<T> GetEnumeratorT();
    }
}
