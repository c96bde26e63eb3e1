using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;
using Xunit;

namespace DT.Tests
{
    public class Lib1ProcChannelTests
    {
        // The heart-rate belt collector keeps RR intervals in an Int32 channel with a 300-sample
        // buffer and grows it by one for every beat (SetSizeC, then the indexer).
        [Fact]
        public void RRChannelGrowsPastItsBufferAndReadsBackByIndex()
        {
            var ch = new DTChannel();
            ch.data = new DTChannelData1DInt32();
            ch.initDataWithBuffer(300, 0);

            for (int k = 0; k < 1000; k++)
            {
                ch.SetSizeC(k + 1);
                ch[k] = 600 + k % 400;
            }

            Assert.Equal(1000, ch.Size);
            for (int k = 0; k < 1000; k++)
                Assert.Equal(600 + k % 400, ch[k]);
        }

        // A spectrum channel written to a table and made again from it keeps its class, shape and
        // values.
        [Fact]
        public void TwoDimensionalChannelRoundTripsThroughItsTable()
        {
            var d = new DTChannelData2DUInt16(3, 4);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 4; j++)
                    d.SetValue(i * 10 + j, i, j);

            DTChannelDataBase r = DTChannelDataBase.FromHashtableObj(d.ToHashtable());

            Assert.IsType<DTChannelData2DUInt16>(r);
            Assert.Equal(3, r.GetSize(0));
            Assert.Equal(4, r.GetSizeY());
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 4; j++)
                    Assert.Equal(i * 10 + j, r.GetValue(i, j));
        }
    }
}
