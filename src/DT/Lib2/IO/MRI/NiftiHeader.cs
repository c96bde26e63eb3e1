/*
 * Reads and writes the fixed 348-byte header of a single-file NIfTI-1 image. read fills a
 * NiftiHeader from a stream, detecting the byte order from the sizeof_hdr field, and encodeHeader
 * does the reverse in the header's own byte order. Both go through Order and Put, which reverse
 * the field bytes when the file's byte order differs from the machine's. Fields not stored here
 * are zero on write. NiftiHeader does not read or write the voxels that follow at vox_offset.
 */
using System;
using System.IO;
using System.Text;

namespace GALRALIX.DT.Lib2.IO.MRI
{
    /// <summary>
    /// The 348-byte header of a NIfTI-1 single file (.nii): dimensions, voxel datatype, the
    /// offset of the voxels, the value scaling and the display range. scl2_slope/scl2_inter
    /// record the rescale NiftiVolume.Read applied to the values.
    /// </summary>
    public class NiftiHeader
    {
        /// <summary>
        /// The NIfTI-1 value of sizeof_hdr; it is both the length read and written and the marker
        /// read uses to detect the byte order.
        /// </summary>
        public const int HEADER_SIZE = 348;

        public string filename;
        public bool little_endian = true;
        public short[] dim = new short[8];
        /// <summary>
        /// Defaults describe 64-bit float voxels (code 64, DT_FLOAT64, 64 bits), matching the
        /// double volumes of the sized constructor.
        /// </summary>
        public short datatype = 64;
        public short bitpix = 64;
        public float[] pixdim = new float[8];
        /// <summary>
        /// 352 is the 348-byte header plus the 4 extension bytes that a single-file NIfTI-1 places
        /// before the voxel data.
        /// </summary>
        public float vox_offset = 352;
        /// <summary>
        /// In NIfTI-1 a scl_slope of 0 means the stored values are used unscaled.
        /// </summary>
        public float scl_slope = 0;
        public float scl_inter = 0;
        public float cal_max = 0;
        public float cal_min = 0;
        public double scl2_slope = 1;
        public double scl2_inter = 0;
        public string descrip = "";
        public string magic = "n+1";

        public NiftiHeader()
        {
            // Every dimension and voxel size starts at 1, so unused axes count as length 1; dim[0]
            // holds how many axes are in use, here 4.
            for (int i = 0; i < 8; i++) { dim[i] = 1; pixdim[i] = 1; }
            dim[0] = 4;
            pixdim[0] = 1;
        }

        /// <summary>
        /// A header for nx * ny * nz voxels and dim volumes of double values.
        /// </summary>
        public NiftiHeader(int nx, int ny, int nz, int dim) : this()
        {
            // The casts to short wrap sizes above 32767.
            this.dim[1] = (short)nx;
            this.dim[2] = (short)ny;
            this.dim[3] = (short)nz;
            this.dim[4] = (short)dim;
        }

        public static string decodeDatatype(int code)
        {
            // Codes not listed, such as 3, give "INVALID_NIFTI_DATATYPE".
            switch (code)
            {
                case 0: return "DT_UNKNOWN";
                case 1: return "DT_BINARY";
                case 2: return "DT_UINT8";
                case 4: return "DT_INT16";
                case 8: return "DT_INT32";
                case 16: return "DT_FLOAT32";
                case 32: return "DT_COMPLEX64";
                case 64: return "DT_FLOAT64";
                case 128: return "DT_RGB24";
                case 255: return "DT_ALL";
                case 256: return "DT_INT8";
                case 512: return "DT_UINT16";
                case 768: return "DT_UINT32";
                case 1024: return "DT_INT64";
                case 1280: return "DT_UINT64";
                case 1536: return "DT_FLOAT128";
                case 1792: return "DT_COMPLEX128";
                case 2048: return "DT_COMPLEX256";
            }
            return "INVALID_NIFTI_DATATYPE";
        }

        /// <summary>
        /// Reads the header at the stream's position; the byte order follows from sizeof_hdr.
        /// </summary>
        public static NiftiHeader read(Stream s, string filename)
        {
            byte[] b = new byte[HEADER_SIZE];
            int n = 0;
            // Stream.Read may return fewer bytes than asked, so reading loops until all 348 are
            // in; a stream that ends first throws IOException.
            while (n < b.Length)
            {
                int r = s.Read(b, n, b.Length - n);
                if (r <= 0) throw new IOException("Nifti-1 header is too short in " + filename);
                n += r;
            }

            NiftiHeader h = new NiftiHeader();
            h.filename = filename;
            // sizeof_hdr is first decoded as little-endian and, if that is not 348, as big-endian.
            // If neither gives 348, the stream is rejected.
            h.little_endian = BitConverter.ToInt32(Order(b, 0, 4, !BitConverter.IsLittleEndian), 0) == HEADER_SIZE;
            if (!h.little_endian && BitConverter.ToInt32(Order(b, 0, 4, BitConverter.IsLittleEndian), 0) != HEADER_SIZE)
                throw new IOException("Not a nifti-1 header: " + filename);

            bool swap = h.little_endian != BitConverter.IsLittleEndian;
            // Offsets follow the NIfTI-1 layout: dim at 40, datatype 70, bitpix 72, pixdim 76,
            // vox_offset 108, scl_slope 112, scl_inter 116, cal_max 124, cal_min 128.
            for (int i = 0; i < 8; i++) h.dim[i] = BitConverter.ToInt16(Order(b, 40 + 2 * i, 2, swap), 0);
            h.datatype = BitConverter.ToInt16(Order(b, 70, 2, swap), 0);
            h.bitpix = BitConverter.ToInt16(Order(b, 72, 2, swap), 0);
            for (int i = 0; i < 8; i++) h.pixdim[i] = BitConverter.ToSingle(Order(b, 76 + 4 * i, 4, swap), 0);
            h.vox_offset = BitConverter.ToSingle(Order(b, 108, 4, swap), 0);
            h.scl_slope = BitConverter.ToSingle(Order(b, 112, 4, swap), 0);
            h.scl_inter = BitConverter.ToSingle(Order(b, 116, 4, swap), 0);
            h.cal_max = BitConverter.ToSingle(Order(b, 124, 4, swap), 0);
            h.cal_min = BitConverter.ToSingle(Order(b, 128, 4, swap), 0);
            // Text fields are NUL-padded in the file, so trailing NULs are trimmed.
            h.descrip = Encoding.ASCII.GetString(b, 148, 80).TrimEnd('\0');
            h.magic = Encoding.ASCII.GetString(b, 344, 4).TrimEnd('\0');
            return h;
        }

        /// <summary>
        /// The header as the 348 bytes that precede the voxels, in the header's byte order.
        /// </summary>
        public byte[] encodeHeader()
        {
            byte[] b = new byte[HEADER_SIZE];
            bool swap = little_endian != BitConverter.IsLittleEndian;
            Put(b, 0, BitConverter.GetBytes(HEADER_SIZE), swap);
            // Byte 38 is the 'regular' field, which NIfTI-1 sets to 'r'.
            b[38] = (byte)'r';
            for (int i = 0; i < 8; i++) Put(b, 40 + 2 * i, BitConverter.GetBytes(dim[i]), swap);
            Put(b, 70, BitConverter.GetBytes(datatype), swap);
            // bitpix is written from the datatype so the two agree, e.g. datatype 4 writes 16; an
            // unlisted datatype keeps the bitpix field.
            Put(b, 72, BitConverter.GetBytes(BitPix(datatype, bitpix)), swap);
            for (int i = 0; i < 8; i++) Put(b, 76 + 4 * i, BitConverter.GetBytes(pixdim[i]), swap);
            Put(b, 108, BitConverter.GetBytes(vox_offset), swap);
            Put(b, 112, BitConverter.GetBytes(scl_slope), swap);
            Put(b, 116, BitConverter.GetBytes(scl_inter), swap);
            Put(b, 124, BitConverter.GetBytes(cal_max), swap);
            Put(b, 128, BitConverter.GetBytes(cal_min), swap);
            byte[] d = Encoding.ASCII.GetBytes(descrip ?? "");
            // At most 79 description bytes and 3 magic bytes are copied, so each field ends in at
            // least one NUL from the zeroed array.
            Array.Copy(d, 0, b, 148, Math.Min(d.Length, 79));
            byte[] m = Encoding.ASCII.GetBytes(magic ?? "n+1");
            Array.Copy(m, 0, b, 344, Math.Min(m.Length, 3));
            return b;
        }

        private static short BitPix(short datatype, short bitpix)
        {
            switch (datatype)
            {
                case 2: case 256: return 8;
                case 4: case 512: return 16;
                case 8: case 16: case 768: return 32;
                case 32: case 64: case 1024: case 1280: return 64;
                case 128: return 24;
            }
            return bitpix;
        }

        /// <summary>
        /// Works on a copy, so the header bytes stay as read.
        /// </summary>
        private static byte[] Order(byte[] b, int offset, int length, bool swap)
        {
            byte[] r = new byte[length];
            Array.Copy(b, offset, r, 0, length);
            if (swap) Array.Reverse(r);
            return r;
        }

        private static void Put(byte[] b, int offset, byte[] v, bool swap)
        {
            // Reverses v in place; each caller passes a fresh array from BitConverter.GetBytes.
            if (swap) Array.Reverse(v);
            Array.Copy(v, 0, b, offset, v.Length);
        }
    }
}
