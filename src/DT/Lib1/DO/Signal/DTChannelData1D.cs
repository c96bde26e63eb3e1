/*
 * Stores one-dimensional channel samples of type T in a single IDSArray, mapping a logical index i
 * to values[i - offset] and handing indices below offset to the base class's
 * GetOffsetValue/SetOffsetValue family. The array is allocated with buffer spare slots beyond the
 * logical size, so SetSize can often just move size inside that slack, while initValues resets
 * offset and reallocates. Element conversion goes through the virtual GetDoubleValue/GetTValue
 * pair, which the typed subclasses override. Sizing and whole-array conversions take thisLock,
 * single-element reads and writes do not, and ToHashtable/FromHashtable carry the raw array as
 * Base64 text.
 */
using System;
using System.Collections.Generic;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// Takes its T storage, conversions and IList&lt;T&gt; surface from DTChannelDataBase&lt;T&gt;
    /// and fixes the layout to one dimension.
    /// </summary>
    public class DTChannelData1D<T> : DTChannelDataBase<T>
    {
        public DTChannelData1D() { }

        /// <summary>
        /// Allocates l + buffer slots through initValues, which also resets offset.
        /// </summary>
        public DTChannelData1D(long l) { initValues(l); }

        /// <summary>
        /// Only size0 is passed on; size1 and size2 are accepted to match the base signature but
        /// dropped. The chunked factory is chosen when ArrayType is not 1, or when empty chunks are
        /// enabled with a positive DataChunkSize, and it also receives InvalidValue converted to T.
        /// </summary>
        public override IDSArray<T> CreateDataArray(long size0, long size1 = 1, long size2 = 1)
        {
            if (ArrayType != 1 ||
                (EnableEmptyChunks && DataChunkSize > 0))
            {
                return DSArray<T>.CreateArray(DataChunkSize, GetTValue(InvalidValue), 1, ArrayType, EnableEmptyChunks, size0);
            }
            else
            {
                return DSArray<T>.CreateArray(size0);
            }
        }

        #region Properties

        /// <summary>
        /// Fixed at 1, overriding the base version that asks the array.
        /// </summary>
        public override int Dimensions { get { return 1; } }

        #endregion

        // ################################################################################

        #region Calibration
        // ------------------------------------------------------------------------------------------------
        public override double GetValue(long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            // Valid logical indices run from 0 to array length + offset - 1, and the bound uses
            // the array length, not size, so buffer slots past size are still readable. For
            // example with offset 3 and a 10-slot array, i = 12 reads values[9], i = 13 returns
            // InvalidValue and i = 1 goes to GetOffsetValue.
            if (values == null || values.GetLength(0) <= i - offset || i < 0) return InvalidValue;

            if (i >= offset)
            {
                return GetDoubleValue(values[i - offset]);
            }
            return GetOffsetValue(i, i1, i2, i3);
        }

        public override void SetValue(double v, long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            // Same bounds as GetValue; an out-of-range write is silently dropped rather than
            // growing the array.
            if (values == null || values.GetLength(0) <= i - offset || i < 0) return;

            if (i >= offset)
            {
                // GetTValue converts the double to T, so integer element types lose the fractional
                // part.
                values[i - offset] = GetTValue(v);
                return;
            }
            SetOffsetValue(v, i, i1, i2, i3);
        }

        public override void GetValues(IList<double> to_date, int to_start, int from_start, int size)
        {
            // The guard only checks the first source index; each element is range-checked again in
            // the loop, and destination entries whose source index is out of range are left as
            // they were instead of being set to InvalidValue.
            if (values == null || values.GetLength(0) <= from_start - offset) return;

            long l = values.GetLength(0);
            double v = 0;
            int index = 0;
            for (int i = 0; i < size; i++)
            {
                index = from_start + i;
                if (index >= 0 && l > index - offset)
                {
                    if (index >= offset)
                    {
                        v = GetDoubleValue(values[index - offset]);
                    }
                    else
                    {
                        v = GetOffsetValue(index, 0, 0, 0);
                    }

                    // to_start + i is not range-checked against to_date, so the caller must size
                    // the destination to hold size entries from to_start.
                    to_date[to_start + i] = v;
                }
            }
        }

        public override void SetValues(IList<double> from_date, int from_start, int to_start, int size)
        {
            // Mirrors GetValues: from_date must hold from_start + size entries, and targets
            // outside 0 to array length + offset - 1 are skipped.
            if (values == null || values.GetLength(0) <= to_start - offset) return;

            long l = values.GetLength(0);
            double v = 0;
            int index = 0;
            for (int i = 0; i < size; i++)
            {
                v = from_date[from_start + i];
                index = to_start + i;
                if (index >= 0 && l > index - offset)
                {
                    if (index >= offset)
                    {
                        values[index - offset] = GetTValue(v);
                    }
                    else
                    {
                        SetOffsetValue(v, index, 0, 0, 0);
                    }
                }
            }
        }

        #endregion

        // ------------------------------------------------------------------------------------------------
        #region HashData
        public override IDSData GetObj(long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            if (values == null || values.GetLength(0) <= i - offset || i < 0) return null;

            if (i >= offset)
            {
                return GetObjValue(values[i - offset]);
            }
            return GetOffsetObj(i, i1, i2, i3);
        }

        public override void SetObj(IDSData v, long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            if (values == null || values.GetLength(0) <= i - offset || i < 0) return;

            if (i >= offset)
            {
                values[i - offset] = GetTValue(v);
                return;
            }
            SetOffsetObj(v, i, i1, i2, i3);
        }
        #endregion
        // ################################################################################
        #region Size

        public override double GetSize(int dimension = 0)
        {
            // Dimension 0 reports the logical size field, which can be smaller than the allocated
            // array because of buffer slots; dimension 3 is always 1 and anything above 3 gives 0.
            if (values == null) return 0;

            if (dimension == 0) return size;
            if (dimension == 1) return GetSizeY();
            if (dimension == 2) return GetSizeZ();
            if (dimension == 3) return 1;

            return 0;
        }

        public override void SetSize(long l)
        {
            // Requesting the current size is a no-op.
            if (l == GetSize(0)) return;

            lock (thisLock)
            {
                // With no array, a zero target, a zero stored range or a zero current size, the
                // array is rebuilt from scratch through initValues, which also resets offset.
                if (values == null || l == 0 || (values.GetLength(0) + offset) == 0 || size == 0)
                {
                    initValues(l);
                    return;
                }

                // Fast path: when the new stored length l - offset still fits in the array and
                // leaves no more than buffer unused slots, only size moves. For example with
                // offset 0, buffer 10 and a 110-slot array, any l from 100 to 110 keeps the array,
                // while l = 120 falls through to a resize.
                if ((l - offset) <= values.GetLength(0) && (l - offset) >= (values.GetLength(0) - buffer))
                {
                    size = l;
                    return;
                }
                IDSArray<T> data = null;

                // offset may not exceed the new logical size, so it is clamped to l before the new
                // length l - offset + buffer is computed.
                if (offset > l)
                {
                    offset = (int)l;
                }

                if (l == 0)
                {
                    data = CreateDataArray(buffer);
                }
                else if (values == null)
                {
                    data = CreateDataArray((long)(l - offset + buffer));
                    long _l = l;
                    if (_l > (values.GetLength(0) + offset))
                    {
                        _l = values.GetLength(0) + offset;
                    }
                    for (int i = offset; i < _l; i++)
                    {
                        data[i - offset] = values[i - offset];
                    }
                }
                else
                {
                    // Grows or shrinks the existing array object to l - offset + buffer slots,
                    // e.g. l = 120, offset 0, buffer 10 gives 130.
                    data = values;
                    data.Resize(l - offset + buffer);
                }
                values = null;
                values = data;
                size = l;
            }
        }

        public override void initValues(long l)
        {
            ResetOffset();
            lock (thisLock)
            {
                // Adds buffer spare slots beyond l so later small SetSize changes can reuse this
                // array; size records only l.
                IDSArray<T> data = CreateDataArray((long)(l + buffer));
                values = null;
                values = data;
                size = l;
            }
        }
        #endregion
        // ################################################################################
        #region Convert
        public void initValues(double[] a)
        {
            // Conversions from a plain array size the storage exactly: buffer is set to 0 and
            // stays 0 for later SetSize calls, and offset is reset so a[i] maps to values[i].
            buffer = 0;
            ResetOffset();

            lock (thisLock)
            {
                values = CreateDataArray(a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    values[i] = GetTValue(a[i]);
                }
                size = values.GetLength(0);
            }
        }

        public Array CopyToArray(double[] a)
        {
            lock (thisLock)
            {
                // Copies logical indices from 0 up to the shorter of a and the stored range (array
                // length + offset), which includes buffer slots beyond size; entries of a past
                // that range are left untouched, and a itself is returned.
                long minl = values.GetLength(0) + offset;
                if (a.Length < minl) minl = a.Length;
                for (int i = 0; i < minl; i++)
                {
                    if (i >= offset)
                    {
                        a[i] = GetDoubleValue(values[i - offset]);
                    }
                    else
                    {
                        a[i] = GetOffsetValue(i, 0, 0, 0);
                    }
                }
            }
            return a;
        }

        /// <summary>
        /// Same steps as the double[] overload, each int converted through GetTValue.
        /// </summary>
        public void initValues(int[] a)
        {
            buffer = 0;
            ResetOffset();

            lock (thisLock)
            {
                values = CreateDataArray(a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    values[i] = GetTValue(a[i]);
                }
                size = values.GetLength(0);
            }
        }

        public Array CopyToArray(int[] a)
        {
            lock (thisLock)
            {
                long minl = values.GetLength(0) + offset;
                if (a.Length < minl) minl = a.Length;
                for (int i = 0; i < minl; i++)
                {
                    if (i >= offset)
                    {
                        // Casting the double to int drops its fractional part, e.g. 2.9 becomes 2.
                        a[i] = (int)GetDoubleValue(values[i - offset]);
                    }
                    else
                    {
                        a[i] = (int)GetOffsetValue(i, 0, 0, 0);
                    }
                }
            }
            return a;
        }

        /// <summary>
        /// Same steps as the double[] overload: buffer 0, offset reset, one slot per input byte.
        /// </summary>
        public void initValues(byte[] a)
        {
            buffer = 0;
            ResetOffset();

            lock (thisLock)
            {
                values = CreateDataArray(a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    values[i] = GetTValue(a[i]);
                }
                size = values.GetLength(0);
            }
        }

        public Array CopyToArray(byte[] a)
        {
            lock (thisLock)
            {
                long minl = values.GetLength(0) + offset;
                if (a.Length < minl) minl = a.Length;
                for (int i = 0; i < minl; i++)
                {
                    if (i >= offset)
                    {
                        // The byte cast drops the fractional part in the same way.
                        a[i] = (byte)GetDoubleValue(values[i - offset]);
                    }
                    else
                    {
                        a[i] = (byte)GetOffsetValue(i, 0, 0, 0);
                    }
                }
            }
            return a;
        }

        /// <summary>
        /// Same steps as the double[] overload, one slot per input ushort.
        /// </summary>
        public void initValues(ushort[] a)
        {
            buffer = 0;
            ResetOffset();

            lock (thisLock)
            {
                values = CreateDataArray(a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    values[i] = GetTValue(a[i]);
                }
                size = values.GetLength(0); ;
            }
        }

        public Array CopyToArray(ushort[] a)
        {
            lock (thisLock)
            {
                long minl = values.GetLength(0) + offset;
                if (a.Length < minl) minl = a.Length;
                for (int i = 0; i < minl; i++)
                {
                    if (i >= offset)
                    {
                        a[i] = (ushort)GetDoubleValue(values[i - offset]);
                    }
                    else
                    {
                        a[i] = (ushort)GetOffsetValue(i, 0, 0, 0);
                    }
                }
            }
            return a;
        }

        public override Array CopyToArray()
        {
            lock (thisLock)
            {
                // The result has one slot per stored logical index, buffer slots and the offset
                // region included; for T other than double, byte, int or ushort no branch matches
                // and the array comes back holding default values. The nested CopyToArray calls
                // take thisLock again, which a C# lock allows on the same thread.
                T[] a = new T[values.GetLength(0) + offset];
                if (a is double[])
                {
                    CopyToArray(a as double[]);
                }
                else if (a is byte[])
                {
                    CopyToArray(a as byte[]);
                }
                else if (a is int[])
                {
                    CopyToArray(a as int[]);
                }
                else if (a is ushort[])
                {
                    CopyToArray(a as ushort[]);
                }
                return a;
            }
        }
        #endregion
        // ------------------------------------------------------------------------------------------------
        public override string ToXML()
        {
            DSStringBuilder s = new DSStringBuilder();
            DTChannelData1D<T> d = this;
            s.Append("<channel_data>");
            // Writes the logical range 0 to size - 1 through GetValue, so offset indices appear
            // too; three values produce three entries separated by ", " inside one channel_data
            // element followed by a newline.
            for (int i = 0; i < d.GetSize(0); i++)
            {
                if (i != 0) s.Append(", ");
                s.Append(d.GetValue(i));
            }
            s.Append("</channel_data>\n");
            return s.ToString();
        }
        // ------------------------------------------------------------------------------------------------
        public override void SetOffsetSize(int m)
        {
            // Rebuilds the array so that logical index i lands at data[i - m] instead of values[i
            // - offset]. With size 10, offset 0, m 3 and buffer 0 the new array has 7 slots
            // holding the old values[3] to values[9], and indices below m are left out of the
            // array. This method does not assign offset itself and takes no lock.
            IDSArray<T> data = CreateDataArray((long)GetSize(0) - (long)m + buffer);
            for (int i = 0; i < GetSize(0); i++)
            {
                if (i - m >= 0 && i - m < data.Length && i - offset >= 0 && i - offset < values.GetLength(0))
                    data[i - m] = values[i - offset];
            }
            values = data;
        }
        // ################################################################################
        #region Link
        #region byte
        public override byte[] GetBytesFromValue(double d)
        {
            // Encodes the value in BitConverter's 8-byte double layout, in the machine's byte
            // order, whatever T is.
            return BitConverter.GetBytes(d);
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;

            // Reads the first 8 bytes; BitConverter throws if fewer than 8 remain.
            return BitConverter.ToDouble(ba, 0);
        }
        #endregion
        #endregion
        // ################################################################################
        #region Serializable Methods

        public override DSHashtable ToHashtable()
        {
            DSHashtable ret = base.ToHashtable();
            // ClassType records the runtime type name, so a subclass such as the byte version is
            // stored under its own name.
            ret["ClassType"] = GetType().ToString();
            if (values != null)
            {
                // ValuesSize is the full array length, buffer slots included, and FromHashtable
                // uses it as the decode length; the encoder is given data_type and data_type1
                // along with the array.
                ret["ValuesSize"] = values.GetLength(0);
                ret["Values"] = Convert.ToBase64String(DSConvert.EncodeArray<T>(values, 1, data_type, data_type1, 1, (int)values.GetLength(0)));
            }
            else
            {
                ret["Values"] = null;
            }
            return ret;
        }

        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null) return;

            // Size falls back to the current logical size when the key is absent and is cast to
            // int.
            double _size = GetSize(0);
            if (ht.ContainsKey("Size"))
            {
                _size = DSConvert.ToDouble(ht["Size"]);
            }
            size = (int)_size;

            long ls = size;
            // Decode length prefers ValuesSize and falls back to size, so data written without
            // ValuesSize must hold exactly size elements.
            if (ht.ContainsKey("ValuesSize"))
            {
                ls = DSConvert.ToInt(ht["ValuesSize"]);
            }
            // A missing Values key leaves the array as it was, while an explicit null clears it.
            if (ht.ContainsKey("Values"))
            {
                if (ht["Values"] != null)
                {
                    try
                    {
                        string s = DSConvert.GetString(ht["Values"]);
                        // Turns spaces back into '+' so Base64 text whose '+' signs became spaces
                        // still decodes.
                        s = s.Replace(" ", "+");
                        // Any exception from the Base64 conversion or the decode is caught and
                        // ignored, and values then keeps its previous content.
                        values = DSConvert.DecodeArray<T>(Convert.FromBase64String(s), 1, data_type, data_type1, 1, (int)ls);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    values = null;
                }
            }
        }

        #endregion
    }
}
