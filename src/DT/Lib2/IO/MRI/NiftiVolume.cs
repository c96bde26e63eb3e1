/*
 * Loads and saves NIfTI volumes. A volume is a NiftiHeader paired with an IDSArray of voxel
 * values. The public Read parses the header from the start of the stream, then goes back to the
 * caller's position and calls the private Read. That method checks the extents against the bytes
 * left in the stream, builds storage through the header constructor and CreateData, and decodes
 * voxels with x varying fastest. Unless raw values are requested, each voxel is scaled by the
 * header's slope and intercept, then optionally mapped onto a target range. Write reverses the
 * path: it encodes the header, pads up to vox_offset, and converts each stored value back through
 * the slope and intercept.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.IO.MRI
{
    /// <summary>
    /// I/O class for NIFTI files
    /// </summary>
    public class NiftiVolume
    {
        /// <summary>
        /// hdr - the header information for the volume
        /// </summary>
        public NiftiHeader header;
        /// <summary>
        /// data - the data of the volume
        /// </summary>
        public IDSArray data;
        /// <summary>
        /// Initialize the NiftiVolume with dimensions
        /// </summary>
        /// <param name="nx"></param>
        /// <param name="ny"></param>
        /// <param name="nz"></param>
        /// <param name="dim"></param>
        public NiftiVolume(int nx, int ny, int nz, int dim)
        {
            // Neither flag is passed, so CreateData takes its fallback branch and this volume
            // always gets float storage, whatever datatype the new header reports.
            header = new NiftiHeader(nx, ny, nz, dim);
            /* malloc the volume image data area */
            data = CreateData(header.datatype, nx, ny, nz, dim);
        }
        /// <summary>
        /// Initializes the NiftiVolume with a specified NiftiHeader
        /// </summary>
        /// <param name="hdr"></param>
        /// <param name="do_row_data"></param>
        /// <param name="xyz_scale"></param>
        /// <param name="time_scale"></param>
        /// <param name="data_scale_to_size"></param>
        public NiftiVolume(NiftiHeader hdr, bool do_row_data = false,
            double xyz_scale = 1, double time_scale = 1, double data_scale_to_size = 0)
        {
            // The header is kept by reference, so later changes such as the scl2 fields set by
            // Read or the filename set by Write show up on the caller's object too.
            this.header = hdr;
            int x, y, z, d;
            // Datatype 32 holds two floats per voxel, so the first extent is doubled to match the
            // element count that Read walks through.
            if (hdr.datatype == 32)
            {
                x = (int)(hdr.dim[1] * 2 * xyz_scale);
                // Rounds a fractional extent up, so every index (int)(i * xyz_scale) that Read
                // produces fits. For example, dim[1] = 181 with scale 0.5 gives 90.5, truncated to
                // 90 and bumped to 91, which covers the largest index, 180 * 0.5 = 90.
                if (x != hdr.dim[1] * 2 * xyz_scale) x++;
            }
            else
            {
                x = (int)(hdr.dim[1] * xyz_scale);
                if (x != hdr.dim[1] * xyz_scale) x++;
            }
            y = (int)(hdr.dim[2] * xyz_scale);
            if (y != hdr.dim[2] * xyz_scale) y++;
            z = (int)(hdr.dim[3] * xyz_scale);
            if (z != hdr.dim[3] * xyz_scale) z++;
            d = (int)(hdr.dim[4] * time_scale);
            if (d != hdr.dim[4] * time_scale) d++;
            // A header declaring two dimensions gets a single slice, whatever dim[3] holds.
            if (hdr.dim[0] == 2) z = 1;
            // A zero fourth extent still gives one volume, so the array is never empty along time.
            if (d == 0) d = 1;
            data = CreateData(hdr.datatype, x, y, z, d, do_row_data, data_scale_to_size);
        }
        /// <summary>
        /// Allocates the CreateData for the specified type and sizes
        /// </summary>
        /// <param name="datatype">datatype - the datatype</param>
        /// <param name="nx">nx - the x dimension</param>
        /// <param name="ny">ny - the y dimension</param>
        /// <param name="nz">nz - the z dimension</param>
        /// <param name="dim">dim - the diffusion dimension</param>
        /// <param name="do_row_data">do_row_data - true to allocate as a row file</param>
        /// <param name="data_rescale_to_size">data_rescale_to_size - the size to rescale the data</param>
        public IDSArray CreateData(int datatype, int nx, int ny, int nz, int dim,
            bool do_row_data = false, double data_rescale_to_size = 0)
        {
            // Returns null only if no branch runs, and every path below assigns da.
            IDSArray da = null;
            int mem_max = 5000000;
            // Counts the elements in one x position across the other three extents. It uses long
            // so a large product cannot overflow int before the division.
            long plane = (long)ny * nz * dim;
            // The result is passed as the first DSArray argument. For example, ny = nz = 256 with
            // dim = 1 gives plane 65536 and page 76. With dim = 30, plane is 1,966,080, so page is
            // 2 and is then raised to 64. A zero extent leaves page at 0, which is also raised to
            // 64.
            int page = plane > 0 ? (int)(mem_max / plane) : 0;

            if (page < 64)
            {
                page = 64;
            }

            const bool autosize = true;

            // Single-volume data gets a three-extent array, and its page argument is forced to 1
            // whatever was computed above.
            if (dim <= 1)
            {
                page = 1;
                if (do_row_data || data_rescale_to_size == 256 || data_rescale_to_size == 65536)
                {
                    // Branch order settles overlaps. Datatype 2 without a 65536 target, or a 256
                    // target, wins first, so datatype 2 with a 65536 target gets ushort storage,
                    // and a 256 target gives byte storage for any datatype. The 4294967296 and
                    // 16777216 targets reach their branches only when do_row_data is set, since
                    // otherwise the outer test admits only 256 and 65536.
                    if ((datatype == 2 && data_rescale_to_size != 65536) || data_rescale_to_size == 256)
                    {
                        da = new DSArray<byte>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else if (datatype == 512 || data_rescale_to_size == 65536)
                    {
                        da = new DSArray<ushort>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else if (datatype == 8 || data_rescale_to_size == 4294967296)
                    {
                        da = new DSArray<int>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else if (datatype == 16 || data_rescale_to_size == 16777216)
                    {
                        da = new DSArray<float>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else if (datatype == 768)
                    {
                        da = new DSArray<uint>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else if (datatype == 64)
                    {
                        da = new DSArray<double>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else if (datatype == 4)
                    {
                        da = new DSArray<int>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else if (datatype == 32)
                    {
                        da = new DSArray<double>(page, 0, 1, 1, true, nx, ny, nz);
                    }
                    else if (datatype == 128)
                    {
                        da = new DSArray<int>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else if (datatype == 256)
                    {
                        // Signed 8-bit values are kept in short, which SetDouble and GetDouble handle.
                        da = new DSArray<short>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else if (datatype == 1024)
                    {
                        da = new DSArray<long>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else if (datatype == 1280)
                    {
                        da = new DSArray<ulong>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                    else
                    {
                        da = new DSArray<double>(page, 0, 1, 1, autosize, nx, ny, nz);
                    }
                }
                else
                {
                    // When raw data is not requested and no 256 or 65536 target is given, every
                    // datatype is stored as float.
                    da = new DSArray<float>(page, 0, 1, 1, autosize, nx, ny, nz);
                }
            }
            else
            {
                // Chooses storage for the four-extent case with the same branch order, and the
                // same overlap rules, as the three-extent case above. The only differences are
                // that dim is passed as the fourth extent and page is kept.
                if (do_row_data || data_rescale_to_size == 256 || data_rescale_to_size == 65536)
                {
                    if ((datatype == 2 && data_rescale_to_size != 65536) || data_rescale_to_size == 256)
                    {
                        da = new DSArray<byte>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 512 || data_rescale_to_size == 65536)
                    {
                        da = new DSArray<ushort>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 8 || data_rescale_to_size == 4294967296)
                    {
                        da = new DSArray<int>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 16 || data_rescale_to_size == 16777216)
                    {
                        da = new DSArray<float>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 768)
                    {
                        da = new DSArray<uint>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 64)
                    {
                        da = new DSArray<double>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 4)
                    {
                        da = new DSArray<int>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 32)
                    {
                        da = new DSArray<double>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 128)
                    {
                        da = new DSArray<int>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 256)
                    {
                        da = new DSArray<short>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 1024)
                    {
                        da = new DSArray<long>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else if (datatype == 1280)
                    {
                        da = new DSArray<ulong>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                    else
                    {
                        da = new DSArray<double>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                    }
                }
                else
                {
                    // Same float fallback as the three-extent case, with dim as the fourth extent.
                    da = new DSArray<float>(page, 0, 1, 1, autosize, nx, ny, nz, dim);
                }
            }

            return da;
        }
        /// <summary>
        /// Initializes the NiftiVolume with specified data and dimensions
        /// </summary>
        /// <param name="data">The 4D data to put into the volume</param>
        public NiftiVolume(double[][][][] data)
        {
            int x, y, z, d;
            // Each extent is measured along its axis of the jagged array, and the header is built
            // from those four values.
            x = (int)DSMatrix.GetSize(data, 0);
            y = (int)DSMatrix.GetSize(data, 1);
            z = (int)DSMatrix.GetSize(data, 2);
            d = (int)DSMatrix.GetSize(data, 3);
            // The array starts with zero extents, and Init then sizes and fills it from the given
            // values.
            DSArray<double> array = new DSArray<double>(0L, 0L, 0L, 0L);
            array.Init(data);
            this.data = array;
            this.header = new NiftiHeader(x, y, z, d);
        }
        /// <summary>
        /// Read the NIFTI volume.
        /// </summary>
        /// <param name="iss">input stream</param>
        /// <param name="filename">Name of the file being read</param>
        /// <param name="do_row_data">If True, will leave the data in the original row scale (non-rescaled)</param>
        /// <param name="xyz_scale">For resampling, scale for x,y,z</param>
        /// <param name="time_scale">For resampling, scale for time dimension</param>
        /// <param name="data_rescale_to_size">Scales to specified size</param>
        /// <returns>The NiftiVolume resulting from ht eread operation</returns>
        public static async Task<NiftiVolume> Read(Stream iss, string filename = null, bool do_row_data = false,
            double xyz_scale = 1, double time_scale = 1, double data_rescale_to_size = 0)
        {
            // Closing this wrapper in the finally block also closes the caller's stream, so the
            // stream cannot be used after Read returns.
            BufferedStream bis = new BufferedStream(iss);

            try
            {
                // The header is always parsed from offset 0. The position is then restored because
                // the private Read seeks vox_offset relative to the current position.
                long oldpos = bis.Position;
                bis.Seek(0, SeekOrigin.Begin);
                NiftiHeader hdr = NiftiHeader.read(bis, filename);
                bis.Seek(oldpos, SeekOrigin.Begin);
                // The private Read finishes all its reading synchronously here, before the finally
                // block closes the stream.
                return Read(bis, hdr, do_row_data, xyz_scale, time_scale, data_rescale_to_size);
            }
            finally
            {
                bis.Close();
            }
        }
        /// <summary>
        /// Read the NIFTI volume
        /// </summary>
        /// <param name="iss">input stream with the header information</param>
        /// <param name="hdr">NiftiHeader with the header information</param>
        /// <param name="do_row_data">If true, do row data</param>
        /// <param name="xyz_scale">for resampling: scale for x,y,z dimenstions</param>
        /// <param name="time_scale">for resampling: scale for time dimension</param>
        /// <param name="data_rescale_to_size">for NifTI 1.5 data a scale is specified to reduce the size to</param>
        /// <returns>a new NiftiVolume with the data</returns>
        private static NiftiVolume
            Read(BufferedStream iss, NiftiHeader hdr, bool do_row_data = false,
                 double xyz_scale = 1, double time_scale = 1, double data_rescale_to_size = 0)
        {
            int y, z, d;

            // The seek is relative, so the voxel data is found at vox_offset past the position the
            // caller's stream held when Read was called. That is the file offset only if the
            // stream started at 0.
            iss.Seek((long)hdr.vox_offset, System.IO.SeekOrigin.Current);
            if (hdr.datatype == 32)
            {
                // For datatype 32 the innermost loop runs twice per voxel, once for each float the
                // voxel holds.
                y = hdr.dim[1] * 2;
            }
            else
            {
                y = hdr.dim[1];
            }
            z = hdr.dim[2];
            d = hdr.dim[3];
            // The names here are shifted: y is the x count, z the y count, d the z count, and dim
            // the time count.
            int dim = hdr.dim[4];
            if (hdr.dim[0] == 2)
            {
                d = 1;
            }
            if (dim == 0)
            {
                dim = 1;
            }
            // Rejects any non-positive extent before anything is allocated, including negative
            // values from a corrupt header.
            if (y <= 0 || z <= 0 || d <= 0 || dim <= 0
                || (hdr.dim[0] != 2 && hdr.dim[3] <= 0))
            {
                throw new IOException("Invalid nifti-1 dimensions in " + hdr.filename);
            }
            // Each element takes at least one byte, so an element count above the remaining byte
            // count cannot be satisfied.
            long remaining = iss.Length - iss.Position;
            long count = y;
            // The product is checked after every multiplication, so it never exceeds remaining
            // before the next step, which keeps the long from overflowing. For example, 256,
            // 65536, 3,932,160 and then 117,964,800 elements against 100 MiB (104,857,600 bytes)
            // fails only at the last step.
            if (count > remaining
                || (count *= z) > remaining
                || (count *= d) > remaining
                || (count *= dim) > remaining)
            {
                throw new IOException("Nifti-1 dimensions exceed the available data in " + hdr.filename);
            }

            // The volume's extents include the resampling scales, so the index mapping in the
            // SetDouble call below stays inside the array.
            NiftiVolume nvol = new NiftiVolume(hdr, do_row_data, xyz_scale, time_scale, data_rescale_to_size);
            // Multi-byte values are decoded in the byte order the header declares.
            DSBinaryReader dis = new DSBinaryReader(iss, hdr.little_endian);
            double v = 0;
            double scale = 1;
            double offset = 0;
            // Maps the calibration range onto 0..target. For example, with cal_min 100, cal_max
            // 1100 and target 256, scale is 0.256 and a voxel of 600 becomes (600 - 100) * 0.256 =
            // 128. If cal_max equals cal_min, scale stays 1 and offset 0, so no rescale happens.
            if (data_rescale_to_size != 0)
            {
                if (hdr.cal_max - hdr.cal_min != 0)
                {
                    offset = -hdr.cal_min;
                    scale = data_rescale_to_size / (hdr.cal_max - hdr.cal_min);
                }
            }

            for (int l = 0; l < dim; l++)
            {
                for (int k = 0; k < d; ++k)
                {
                    for (int j = 0; j < z; ++j)
                    {
                        for (int i = 0; i < y; ++i)
                        {
                            // The datatype sets how many bytes each iteration consumes. Every type
                            // that is not read throws on the first element, before any value is
                            // stored.
                            switch (hdr.datatype)
                            {
                                case 1:
                                    throw new IOException(
                                        "Sorry, cannot yet read nifti-1 datatype "
                                        + NiftiHeader.decodeDatatype(hdr.datatype));
                                case 2:
                                    v = dis.ReadByte();
                                    break;
                                case 4:
                                    v = dis.ReadInt16();
                                    break;
                                case 8:
                                    v = dis.ReadInt32();
                                    break;
                                case 16:
                                    v = dis.ReadSingle();
                                    break;
                                // The real and imaginary parts are read as two consecutive floats
                                // and stored in adjacent x slots.
                                case 32:
                                    v = dis.ReadSingle();
                                    break;
                                case 64:
                                    v = dis.ReadDouble();
                                    break;
                                case 128:
                                    throw new IOException(
                                        "Sorry, cannot yet read nifti-1 datatype "
                                        + NiftiHeader.decodeDatatype(hdr.datatype));
                                case 255:
                                    throw new IOException(
                                        "Sorry, cannot yet read nifti-1 datatype "
                                        + NiftiHeader.decodeDatatype(hdr.datatype));
                                case 256:
                                    v = dis.ReadSByte();
                                    break;
                                case 512:
                                    v = dis.ReadUInt16();
                                    break;
                                case 768:
                                    v = dis.ReadUInt32();
                                    break;
                                case 1024:
                                    v = dis.ReadInt64();
                                    break;
                                case 1280:
                                    // Values above 2^53 lose precision when converted to double.
                                    v = (double)dis.ReadUInt64();
                                    break;
                                case 1536:
                                    throw new IOException(
                                        "Sorry, cannot yet read nifti-1 datatype "
                                        + NiftiHeader.decodeDatatype(hdr.datatype));
                                case 1792:
                                    throw new IOException(
                                        "Sorry, cannot yet read nifti-1 datatype "
                                        + NiftiHeader.decodeDatatype(hdr.datatype));
                                case 2048:
                                    throw new IOException(
                                        "Sorry, cannot yet read nifti-1 datatype "
                                        + NiftiHeader.decodeDatatype(hdr.datatype));
                                default:
                                    throw new IOException(
                                        "Sorry, cannot yet read nifti-1 datatype "
                                        + NiftiHeader.decodeDatatype(hdr.datatype));
                            }
                            // A slope of 0 means no scaling is applied. Raw-data reads skip this
                            // step so the stored values stay as they are in the file.
                            if (!do_row_data)
                            {
                                if (hdr.scl_slope != 0)
                                {
                                    // The rescale below runs after this step, so the calibration
                                    // range is compared with the slope-adjusted value.
                                    v = v * hdr.scl_slope + hdr.scl_inter;
                                }
                            }
                            if (scale != 0)
                            {
                                if (scale != 1 || offset != 0)
                                {
                                    v = (v + offset) * scale;
                                }
                            }
                            // Indices are scaled and truncated. With xyz_scale 0.5, x = 0 and x =
                            // 1 both land in slot 0, and the later value overwrites the earlier
                            // one. The third extent uses xyz_scale and the fourth uses time_scale,
                            // matching the constructor.
                            nvol.data.SetDouble(v,
                                                (int)(i * xyz_scale), (int)(j * xyz_scale),
                                                (int)(k * xyz_scale), (int)(l * time_scale));
                        }
                    }
                }
            }
            // The rescale factors are stored on the same header object the volume holds, so
            // callers can undo the mapping.
            if (scale != 1 || offset != 0)
            {
                hdr.scl2_slope = scale;
                hdr.scl2_inter = offset;
            }
            return nvol;
        }
        /// <summary>
        /// Write the NIFTI volume out
        /// </summary>
        /// <param name="oss">Stream to output the volume</param>
        /// <param name="filename">Name of the file being written</param>
        public void Write(Stream oss, string filename)
        {
            NiftiHeader hdr = this.header;
            hdr.filename = filename;
            // Missing or non-positive third and fourth extents are written as 1. The first two
            // extents are used as they stand.
            int t = hdr.dim[4] > 0 ? hdr.dim[4] : 1;
            int z = hdr.dim[3] > 0 ? hdr.dim[3] : 1;
            int y = hdr.dim[2];
            int x = hdr.dim[1];
            if (hdr.datatype == 32)
            {
                // Datatype 32 writes two floats per voxel, matching the doubled extent used by
                // Read.
                x *= 2;
            }
            DSBinaryWriter dos =
                new DSBinaryWriter(new BufferedStream(oss), hdr.little_endian);
            byte[] b = hdr.encodeHeader();
            dos.Write(b);
            // Pads the encoded header with zero bytes up to vox_offset. If vox_offset is smaller
            // than the encoded header, the array size is negative and allocation throws before any
            // voxel is written.
            byte[] padding = new byte[(int)hdr.vox_offset - b.Length];
            dos.Write(padding);
            for (int l = 0; l < t; ++l)
            {
                for (int k = 0; k < z; ++k)
                {
                    for (int j = 0; j < y; ++j)
                    {
                        for (int i = 0; i < x; ++i)
                        {
                            // Values are read exactly as stored, so this is the inverse of Read
                            // only when slope handling matches what was applied at load time.
                            double v = data.GetDouble(i, j, k, l);
                            switch (hdr.datatype)
                            {
                                // Types 2 and 256 are both written as a one-byte cast, and the
                                // cast truncates. For example, with slope 2 and intercept 10, a
                                // stored 50 is written as (50 - 10) / 2 = 20.
                                case 2:
                                case 256:
                                    if (hdr.scl_slope == 0)
                                    {
                                        dos.Write((byte)v);
                                    }
                                    else
                                    {
                                        dos.Write((byte)((v - hdr.scl_inter) / hdr.scl_slope));
                                    }
                                    break;
                                // Types 4 and 512 are both written as 16-bit signed casts.
                                case 4:
                                case 512:
                                    if (hdr.scl_slope == 0)
                                    {
                                        dos.Write((Int16)(v));
                                    }
                                    else
                                    {
                                        dos.Write((Int16)((v - hdr.scl_inter) / hdr.scl_slope));
                                    }
                                    break;
                                case 8:
                                case 768:
                                    if (hdr.scl_slope == 0)
                                    {
                                        dos.Write((int)v);
                                    }
                                    else
                                    {
                                        dos.Write((int)((v - hdr.scl_inter) / hdr.scl_slope));
                                    }
                                    break;
                                // The 64-bit types round to the nearest integer before casting.
                                // The narrower integer cases truncate instead.
                                case 1024:
                                case 1280:
                                    if (hdr.scl_slope == 0)
                                    {
                                        dos.Write((long)Math.Round(v));
                                    }
                                    else
                                    {
                                        dos.Write((long)Math.Round((v - hdr.scl_inter) / hdr.scl_slope));
                                    }
                                    break;
                                case 16:
                                    if (hdr.scl_slope == 0)
                                    {
                                        dos.Write((float)v);
                                    }
                                    else
                                    {
                                        dos.Write((float)((v - hdr.scl_inter) / hdr.scl_slope));
                                    }
                                    break;
                                case 64:
                                    if (hdr.scl_slope == 0)
                                    {
                                        dos.Write(v);
                                    }
                                    else
                                    {
                                        dos.Write((v - hdr.scl_inter) / hdr.scl_slope);
                                    }
                                    break;
                                // Types 0, 1 and 32 are written as floats. For 32, each real and
                                // imaginary part passes through here separately.
                                case 0:
                                case 1:
                                case 32:
                                    if (hdr.scl_slope == 0)
                                    {
                                        dos.Write((float)v);
                                    }
                                    else
                                    {
                                        dos.Write((float)((v - hdr.scl_inter) / hdr.scl_slope));
                                    }
                                    break;
                                // These datatypes have no encoding here, so Write throws on the
                                // first voxel, after the header and padding have already been
                                // written.
                                case 128:
                                case 255:
                                case 1536:
                                case 1792:
                                case 2048:
                                default:
                                    throw new IOException(
                                        "Sorry, cannot yet write nifti-1 datatype "
                                        + NiftiHeader.decodeDatatype(hdr.datatype));
                            }
                        }
                    }
                }
            }
            // All output goes through the BufferedStream created above, so some bytes may still be
            // held there until this call.
            dos.Close();
        }
    }
}
