using GALRALIX.DT.Lib2.IO.BMF;
using Xunit;

// The app keeps its preferences and contexts in process-wide singletons, so the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DT.Tests
{
    public class DSFHeaderTests
    {
        [Fact]
        public void ChunkHeaderRoundTripsAtAnOffset()
        {
            var h = new DTDSFHeader { name0 = 'D', name1 = 'S', name2 = 'F', name3 = '1', size = 0x01020304, type = 1 };
            byte[] b = h.ToByteArray();
            Assert.Equal(DTDSFHeader.Size(), b.Length);
            var buf = new byte[3 + b.Length];
            b.CopyTo(buf, 3);
            var r = new DTDSFHeader();
            r.FromByteArray(buf, 3);
            Assert.Equal("DSF1", new string(new[] { r.name0, r.name1, r.name2, r.name3 }));
            Assert.Equal(0x01020304u, r.size);
            Assert.Equal((byte)1, r.type);
        }
    }
}
