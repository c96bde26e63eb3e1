/*
 * Channel contracts. IDSChannel gives dimensions, per-dimension lengths and sizes, and a
 * frequency. IDSChannel<T> adds list access and a four-index indexer. IDSChannelList holds
 * channels by index.
 */
using System.Collections;
using System.Collections.Generic;

namespace GALRALIX.Lib.Utils
{
    public interface IDSChannel
    {
        int Dimensions { get; }

        long GetLength(int dimension);
        double GetSize(int dimension = 0);

        double Frequency { get; }
    }

    public interface IDSChannel<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, IDSChannel
    {
        T this[long i, long i1 = 0, long i2 = 0, long i3 = 0] { get; set; }
    }

    public interface IDSChannelList
    {
        IDSChannel<double> GetIChannel(int index);

        void Clear();

        bool IsReadOnly { get; }

        int Count { get; }

        /// <summary>
        /// GetSize returns long here, while IDSChannel.GetSize returns double.
        /// </summary>
        long GetSize(int dimension = 0);

        IList<IList<double>> As2DList();
    }
}
