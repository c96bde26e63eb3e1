/*
 * Keeps a channel as a grid of T values, with rows along the first index and a column count along
 * the second, and reads and writes it as doubles or IDSData objects. The typed subclasses at the
 * end supply the conversions between T, double and bytes. Row i is stored at values[i - offset,
 * j], and rows below offset go to GetOffsetValue and its siblings. The first dimension holds size
 * logical rows plus up to buffer spare rows. SetSize and initValues hold thisLock while they
 * replace values, size and sizeY together. ToHashtable and FromHashtable carry the stored array as
 * Base64 along with its two lengths.
 */
using System;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// Two-dimensional channel (for example a spectrum or CWT row per sample), built as
    /// DTChannelData3D&lt;T&gt; with the third size fixed at 1.
    /// </summary>
    public class DTChannelData2D<T> : DTChannelDataBase<T>
    {
        /// <summary>
        /// Remembered column count: the one-argument SetSize and initValues build arrays with this
        /// many columns, and the other size changes update it.
        /// </summary>
        private Int32 sizeY = 1;

        public DTChannelData2D()
            : base()
        {
        }

        public DTChannelData2D(long l, long l1)
            : base()
        {
            initValues(l, l1);
        }

        public override IDSArray<T> CreateDataArray(long size0, long size1 = 1, long size2 = 1)
        {
            // Uses a chunked array when ArrayType is not 1, or when empty chunks are enabled with
            // a positive chunk size, passing InvalidValue converted to T; otherwise it uses a
            // plain size0 by size1 array.
            if ((ArrayType != 1) || (EnableEmptyChunks && (DataChunkSize > 0)))
            {
                return DSArray<T>.CreateArray(DataChunkSize, GetTValue(InvalidValue), 1, ArrayType, EnableEmptyChunks, size0, size1);
            }
            else
            {
                return DSArray<T>.CreateArray(size0, size1);
            }
        }

        public override int Dimensions
        {
            get { return 2; }
        }

        private bool OutOfRange(long i, long i1)
        {
            // The limits come from the stored array, not from size, so spare buffer rows are
            // reachable. Example: with offset 3 and 10 stored rows, i from 0 to 12 passes; 0 to 2
            // go to the offset store, and i = 5 reads stored row 2.
            return (values == null) || (values.GetLength(0) <= i - offset) || (values.GetLength(1) <= i1) || (i < 0) || (i1 < 0);
        }

        public override double GetValue(long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            // Reads outside the grid give InvalidValue rather than throwing; the setters below
            // ignore them silently.
            if (OutOfRange(i, i1)) return InvalidValue;

            if (i < offset) return GetOffsetValue(i, i1, i2, i3);

            return GetDoubleValue(values[i - offset, i1]);
        }

        public override void SetValue(double v, long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            if (OutOfRange(i, i1)) return;

            if (i < offset)
            {
                SetOffsetValue(v, i, i1, i2, i3);
                return;
            }

            values[i - offset, i1] = GetTValue(v);
        }

        public override IDSData GetObj(long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            if (OutOfRange(i, i1)) return null;

            if (i < offset) return GetOffsetObj(i, i1, i2, i3);

            return GetObjValue(values[i - offset, i1]);
        }

        public override void SetObj(IDSData v, long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            if (OutOfRange(i, i1)) return;

            if (i < offset)
            {
                SetOffsetObj(v, i, i1, i2, i3);
                return;
            }

            values[i - offset, i1] = GetTValue(v);
        }

        public override double GetSize(int dimension = 0)
        {
            if (values == null) return 0;

            // Returns the logical row count, which can be up to buffer rows less than the stored
            // length.
            if (dimension == 0) return size;
            if (dimension == 1) return GetSizeY();
            if (dimension == 2 || dimension == 3) return 1;

            return 0;
        }

        public override double GetSizeY()
        {
            if (values == null) return 0;

            return values.GetLength(1);
        }

        public override double GetSizeZ()
        {
            return (values == null) ? 0 : 1;
        }

        /// <summary>
        /// Sets the second size used by the next SetSize(l) or initValues(l).
        /// </summary>
        public override void SetSizeY(long l)
        {
            sizeY = (Int32)l;
        }

        public override void SetSize(long l)
        {
            // Keeps the current column count unless SetSizeY changed it beforehand, in which case
            // the columns change too.
            SetSize(l, sizeY);
        }

        public void SetSize(long l, long l1)
        {
            // A request for the current shape does nothing and does not take the lock.
            if ((l == GetSize(0)) && (l1 == GetSizeY())) return;

            lock (thisLock)
            {
                // With no array, or any zero length, the grid is rebuilt from scratch through
                // initValues, which also resets the offset and drops all old rows.
                if ((values == null) || (l == 0) || (l1 == 0) || (values.GetLength(0) + offset == 0) || (values.GetLength(1) == 0) || (size == 0))
                {
                    initValues(l, l1);
                    return;
                }

                // Within the spare buffer only the logical size moves.
                if ((l - offset <= values.GetLength(0)) && (l - offset >= values.GetLength(0) - buffer) && (l1 == values.GetLength(1)))
                {
                    // Example: with offset 0, buffer 5 and 105 stored rows, any l from 100 to 105
                    // only moves size. l = 99 or l = 106 falls through to a resize.
                    size = l;
                    return;
                }

                // Clamping keeps l - offset from going negative when the new length is shorter
                // than the offset.
                if (offset > l) offset = (int)l;

                IDSArray<T> n = null;
                if (l1 != values.GetLength(1))
                {
                    // A new column count needs a fresh array. Only the rows and columns present in
                    // both arrays are copied; new cells keep whatever the new array starts with.
                    n = CreateDataArray(l - offset + buffer, l1);

                    // Copies through row l - 1 or the last stored row, whichever comes first, both
                    // counted with the offset.
                    long nl = System.Math.Min(l, values.GetLength(0) + offset);
                    long nl1 = System.Math.Min(l1, values.GetLength(1));
                    for (long i = offset; i < nl; i++)
                    {
                        for (long j = 0; j < nl1; j++)
                        {
                            n[i - offset, j] = values[i - offset, j];
                        }
                    }
                }
                else
                {
                    // With the same columns, the existing array is resized in place to l - offset
                    // + buffer rows.
                    n = values;
                    n.Resize(l - offset + buffer);
                }

                // These three assignments come after the new array is ready, so readers holding
                // the lock never see a new size with the old array.
                sizeY = (int)l1;
                values = n;
                size = l;
            }
        }

        public override void initValues(long l)
        {
            initValues(l, sizeY);
        }

        public void initValues(long l, long l1)
        {
            // The offset is reset outside the lock; every old value is discarded, and l + buffer
            // rows are allocated.
            ResetOffset();

            lock (thisLock)
            {
                IDSArray<T> n = CreateDataArray(l + buffer, l1);
                sizeY = (Int32)l1;
                values = n;
                size = l;
            }
        }

        public void initValues(double[,] a)
        {
            // Buffer is set to 0 so the stored array matches a exactly, and size equals its row
            // count.
            buffer = 0;
            ResetOffset();

            lock (thisLock)
            {
                values = CreateDataArray(a.GetLength(0), a.GetLength(1));
                sizeY = a.GetLength(1);
                for (int i = 0; i < a.GetLength(0); i++)
                {
                    for (int j = 0; j < a.GetLength(1); j++)
                    {
                        values[i, j] = GetTValue(a[i, j]);
                    }
                }
                size = values.GetLength(0);
            }
        }

        /// <summary>
        /// Copies rows up to the smaller of the stored and target lengths (both counted with the
        /// offset).
        /// </summary>
        public double[,] CopyToArray(double[,] a)
        {
            lock (thisLock)
            {
                // Row i of a comes from the offset store when i is below offset and from values
                // otherwise. Columns stop at the narrower of the two arrays.
                long nl = System.Math.Min(values.GetLength(0) + offset, a.GetLength(0));
                long nl1 = System.Math.Min(values.GetLength(1), a.GetLength(1));
                for (int i = 0; i < nl; i++)
                {
                    for (int j = 0; j < nl1; j++)
                    {
                        a[i, j] = (i >= offset) ? GetDoubleValue(values[i - offset, j]) : GetOffsetValue(i, j, 0, 0);
                    }
                }
                return a;
            }
        }

        public override Array CopyToArray()
        {
            // The target includes spare buffer rows, so the result can have more rows than
            // GetSize(0).
            double[,] a = new double[values.GetLength(0) + offset, values.GetLength(1)];
            return CopyToArray(a);
        }

        public override string ToXML()
        {
            DSStringBuilder s = new DSStringBuilder();
            s.Append("<channel_data>");
            // Rows are separated by commas and the entries of a row by bars.
            for (int i = 0; i < GetSize(0); i++)
            {
                if (i != 0) s.Append(",");
                for (int j = 0; j < GetSizeY(); j++)
                {
                    if (j != 0) s.Append("|");
                    s.Append(GetValue(i, j));
                }
            }
            s.Append("</channel_data>\n");
            return s.ToString();
        }

        public override void SetOffsetSize(int m)
        {
            // Rebuilds the array so that row i moves from index i - offset to index i - m; rows
            // below m and rows not stored are left out. Example: with offset 0, m 2 and size 10,
            // row 5 moves from index 5 to index 3.
            IDSArray<T> n = CreateDataArray((int)GetSize(0) - m + buffer, values.GetLength(1));
            for (int i = 0; i < GetSize(0); i++)
            {
                if ((i - m >= 0) && (i - m < n.GetLength(0)) && (i - offset >= 0) && (i - offset < values.GetLength(0)))
                {
                    for (int j = 0; j < values.GetLength(1); j++)
                    {
                        n[i - m, j] = values[i - offset, j];
                    }
                }
            }
            values = n;
        }

        public override DSHashtable ToHashtable()
        {
            DSHashtable hashtable = base.ToHashtable();
            hashtable["ClassType"] = GetType().ToString();

            if (values != null)
            {
                // The stored lengths, buffer rows included, are saved so that FromHashtable can
                // decode the Base64 block into the right shape.
                hashtable["ValuesSize"] = values.GetLength(0);
                hashtable["ValuesSize1"] = values.GetLength(1);
                hashtable["Values"] = Convert.ToBase64String(DSConvert.EncodeArray<T>(values, 2, data_type, data_type1, 1, values.GetLength(0), values.GetLength(1)));
            }
            else
            {
                hashtable["Values"] = null;
            }
            return hashtable;
        }

        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null) return;

            // Each size falls back to the current one when its key is missing. ValuesSize falls
            // back to the restored size, and ValuesSize1 to the restored sizeY.
            double s = GetSize(0);
            if (ht.ContainsKey("Size")) s = DSConvert.ToDouble(ht["Size"]);
            size = (int)s;

            double sy = GetSizeY();
            if (ht.ContainsKey("SizeY")) sy = DSConvert.ToDouble(ht["SizeY"]);
            sizeY = (int)sy;

            int sv = (int)size;
            if (ht.ContainsKey("ValuesSize")) sv = DSConvert.ToInt(ht["ValuesSize"]);
            int sv1 = sizeY;
            if (ht.ContainsKey("ValuesSize1")) sv1 = DSConvert.ToInt(ht["ValuesSize1"]);

            if (ht.ContainsKey("Values"))
            {
                if (ht["Values"] != null)
                {
                    try
                    {
                        // Base64 has no spaces, so any space is turned into '+' before decoding. A
                        // failed decode is swallowed and leaves the previous array in place.
                        this.values = DSConvert.DecodeArray<T>(Convert.FromBase64String(DSConvert.GetString(ht["Values"]).Replace(" ", "+")), 2, data_type, data_type1, 1, sv, sv1);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // An explicit null Values entry clears the grid, so the getters then report
                    // sizes of 0.
                    this.values = null;
                }
            }
        }
    }

    /// <summary>
    /// 2D Double channel
    /// </summary>
    public class DTChannelData2D : DTChannelData2DDouble
    {
        /// <summary>
        /// Non-generic name for the double grid; both constructors just pass through to
        /// DTChannelData2DDouble.
        /// </summary>
        public DTChannelData2D()
            : base()
        {
        }

        public DTChannelData2D(long l, long l1)
            : base(l, l1)
        {
        }
    }

    public class DTChannelData2DDouble : DTChannelData2D<double>
    {
        public DTChannelData2DDouble()
            : base()
        {
            // Byte width and type code are read by ToHashtable when it encodes values.
            bytes_per_item = 8;
            data_type = DSDataType.Double64;
        }

        public DTChannelData2DDouble(long l, long l1)
            : this()
        {
            initValues(l, l1);
        }

        public override double GetDoubleValue(double value)
        {
            return value;
        }

        public override double GetTValue(double value)
        {
            return value;
        }

        public override byte[] GetBytesFromValue(double d)
        {
            return BitConverter.GetBytes(d);
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;

            return BitConverter.ToDouble(ba, 0);
        }
    }

    public class DTChannelData2DByte : DTChannelData2D<byte>
    {
        public DTChannelData2DByte()
            : base()
        {
            bytes_per_item = 1;
            data_type = DSDataType.Byte;
        }

        public DTChannelData2DByte(long l, long l1)
            : this()
        {
            initValues(l, l1);
        }

        public override double GetDoubleValue(byte value)
        {
            return value;
        }

        public override byte GetTValue(double value)
        {
            // A cast truncates toward zero, so 3.7 is stored as 3; the UInt16, Int32 and Float32
            // grids narrow the same way.
            return (byte)value;
        }

        public override byte[] GetBytesFromValue(double d)
        {
            return new byte[] { (byte)d };
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            // An empty or missing byte block reads as InvalidValue, as in every typed grid here.
            if (ba == null || ba.Length == 0) return InvalidValue;

            return ba[0];
        }
    }

    public class DTChannelData2DUInt16 : DTChannelData2D<ushort>
    {
        public DTChannelData2DUInt16()
            : base()
        {
            bytes_per_item = 2;
            data_type = DSDataType.UInt16;
        }

        public DTChannelData2DUInt16(long l, long l1)
            : this()
        {
            initValues(l, l1);
        }

        public override double GetDoubleValue(ushort value)
        {
            return value;
        }

        public override ushort GetTValue(double value)
        {
            return (ushort)value;
        }

        public override byte[] GetBytesFromValue(double d)
        {
            return BitConverter.GetBytes((ushort)d);
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;

            return BitConverter.ToUInt16(ba, 0);
        }
    }

    public class DTChannelData2DInt32 : DTChannelData2D<Int32>
    {
        public DTChannelData2DInt32()
            : base()
        {
            bytes_per_item = 4;
            data_type = DSDataType.Int32;
        }

        public DTChannelData2DInt32(long l, long l1)
            : this()
        {
            initValues(l, l1);
        }

        public override double GetDoubleValue(Int32 value)
        {
            return value;
        }

        public override Int32 GetTValue(double value)
        {
            return (Int32)value;
        }

        public override byte[] GetBytesFromValue(double d)
        {
            return BitConverter.GetBytes((Int32)d);
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;

            return BitConverter.ToInt32(ba, 0);
        }
    }

    public class DTChannelData2DFloat32 : DTChannelData2D<float>
    {
        public DTChannelData2DFloat32()
            : base()
        {
            bytes_per_item = 4;
            data_type = DSDataType.Float32;
        }

        public DTChannelData2DFloat32(long l, long l1)
            : this()
        {
            initValues(l, l1);
        }

        public override double GetDoubleValue(float value)
        {
            return value;
        }

        public override float GetTValue(double value)
        {
            return (float)value;
        }

        public override byte[] GetBytesFromValue(double d)
        {
            return BitConverter.GetBytes((float)d);
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;

            return BitConverter.ToSingle(ba, 0);
        }
    }

    /// <summary>
    /// 2D channel of objects (IDSData).
    /// </summary>
    public class DTChannelData2DObj : DTChannelData2D<IDSData>
    {
        public DTChannelData2DObj()
            : base()
        {
            // Objects have no fixed byte width, so no bytes_per_item is set and the item size is
            // marked as variable.
            this.IsFixItemDataSize = false;
            data_type = DSDataType.DSData;
            data_type1 = 0;
            data_type2 = 0;
            offset_enable = 0;
        }

        public DTChannelData2DObj(long l, long l1)
            : this()
        {
            initValues(l, l1);
        }

        public override double GetDoubleValue(IDSData value)
        {
            // An empty cell reads as InvalidValue; otherwise the object's own GetValue supplies
            // the number.
            if (value == null) return InvalidValue;

            return value.GetValue();
        }

        public override byte[] GetBytesFromValue(double d)
        {
            // A double cannot be turned into an object's bytes, so this returns null.
            return null;
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;

            // Bytes are first decoded into an object, and its value is returned; if decoding gives
            // no object, the result is InvalidValue.
            IDSData m = GetObjFromBytes(ba);
            return (m != null) ? m.GetValue() : InvalidValue;
        }
    }
}
