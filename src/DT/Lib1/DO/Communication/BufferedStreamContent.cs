using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib1.DO.Communication
{
    /// <summary>
    /// HTTP body of a measurement file upload (DTDBDataAccess): the file stream is read into memory
    /// once, so the body has a known length and can be sent again.
    /// </summary>
    public class BufferedStreamContent : HttpContent
    {
        private readonly Stream source;
        private byte[] buffer;

        public BufferedStreamContent(Stream stream)
        {
            source = stream;
        }

        private byte[] GetBuffer()
        {
            if (buffer == null)
            {
                using (var ms = new MemoryStream())
                {
                    source.CopyTo(ms);
                    buffer = ms.ToArray();
                }
            }
            return buffer;
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var b = GetBuffer();
            return stream.WriteAsync(b, 0, b.Length);
        }

        protected override bool TryComputeLength(out long length)
        {
            length = GetBuffer().Length;
            return true;
        }
    }
}
