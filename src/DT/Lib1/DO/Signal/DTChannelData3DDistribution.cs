/*
 * Stores a three-dimensional channel of values of type T in an IDSArray indexed by row, column and
 * depth, where the first index is shifted by an offset. Rows below the offset go to the base
 * class's offset handlers, and rows at or above it map to array row i - offset. Sizing methods
 * (SetSize, initValues, SetOffsetSize) allocate through CreateDataArray, usually adding buffer
 * spare rows, and swap the new array into the shared values field while holding thisLock. Element
 * access and bulk copies convert between double and T through GetDoubleValue and GetTValue, which
 * each concrete subclass overrides; the subclasses also set bytes_per_item and data_type for the
 * double, byte, float, ushort, Int32 and IDSData item types. ToHashtable and FromHashtable move
 * the array as base64-encoded bytes together with its three extents.
 */
using System;
using System.Text;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.IO.Xml;
using GALRALIX.DT.Lib1.RD.MathLib;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// 3D channel
    /// </summary>
    public class DTChannelData3D<T> : DTChannelDataBase<T>
    {
        // variables -----------------------------------------------------
        /// <summary>
        /// 3d array size next dimension
        /// </summary>
        private Int32 sizeY = 1;

        /// <summary>
        /// 3d array size next dimension
        /// </summary>
        private Int32 sizeZ = 1;

        /// <summary>
        /// Allocates nothing itself, so sizeY and sizeZ keep their default of 1 until a sizing call
        /// replaces them.
        /// </summary>
        public DTChannelData3D()
            : base()
        {
        }

        /// <summary>
        /// Allocates l rows plus the buffer, each l1 by l2, through initValues, which also resets
        /// the offset.
        /// </summary>
        public DTChannelData3D(Int64 l, Int64 l1, Int64 l2)
            : base()
        {
            initValues(l, l1, l2);
        }

        // USE SWITCH TO PREVENT CASTING PROBLEMS { DONT USE BASE; INHERITED MUST CREATE }------
        /// <summary>
        /// CreateDataArray
        /// </summary>
        public override IDSArray<T> CreateDataArray(long size0, long size1 = 1, long size2 = 1)
        {
            // WITH EMPTY CHUNKS USE DSArray ONLY
            if ((ArrayType != 1) || (EnableEmptyChunks && (DataChunkSize > 0)))
            {
                // Chooses the chunked form whenever ArrayType is not 1, or when empty chunks are
                // enabled with a positive chunk size. It also passes InvalidValue converted to T,
                // the chunk size, the array type and the empty-chunk flag along with the three
                // extents.
                return DSArray<T>.CreateArray(DataChunkSize, GetTValue(InvalidValue), 1, ArrayType, EnableEmptyChunks, size0, size1, size2);
            }
            else
            {
                // Only reached for ArrayType 1 without active empty chunks, so a plain array of
                // the three extents is built.
                return DSArray<T>.CreateArray(size0, size1, size2);
            }
        }

        /// <summary>
        /// number of dimensions
        /// </summary>
        public override int Dimensions
        {
            // GetSize accepts dimension indices 0 to 3, but only the first three come from the
            // array; index 3 is fixed at 1.
            get { return 3; }
        }

        /// <summary>
        /// usage double k = ChannelData[i]; // only write for MinMax
        /// </summary>
        public override double GetValue(long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            // The row check compares i - offset with the stored length, so valid logical rows run
            // from 0 to length + offset - 1. For example, with offset 5 and 10 stored rows, i = 14
            // reads array row 9 and i = 15 is rejected. Negative indices and a null array are
            // rejected as well, and i3 is passed through without a check.
            if ((values == null) || (values.GetLength(0) <= i - offset) || (values.GetLength(1) <= i1) || (values.GetLength(2) <= i2) || (i < 0) || (i1 < 0) || (i2 < 0))
            {
                // Out-of-range reads return InvalidValue instead of throwing, so callers must test
                // for it.
                return InvalidValue;
            }

            // return others
            if (i < offset)
            {
                // Rows below the offset are not in the array at all and are served by the base
                // class's offset storage.
                return GetOffsetValue(i, i1, i2, i3);
            }
            else
            {
                // The stored T is turned into a double by the subclass's GetDoubleValue override.
                return GetDoubleValue(values[i - offset, i1, i2, i3]);
            }
        }

        /// <summary>
        /// usage ChannelData[i] = 123.98; // not increasing buffer
        /// </summary>      
        public override void SetValue(double v, long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            // Same bounds rule as GetValue; a write outside the allocated area is dropped without
            // any error and never grows the array.
            if ((values == null) || (values.GetLength(0) <= i - offset) || (values.GetLength(1) <= i1) || (values.GetLength(2) <= i2) || (i < 0) || (i1 < 0) || (i2 < 0))
            {
                return;
            }

            if (i < offset)
            {
                // Writes below the offset go to the offset storage, and the early return keeps
                // them out of the array.
                SetOffsetValue(v, i, i1, i2, i3);
                return;
            }

            // For integer item types GetTValue truncates, so writing 123.98 into an Int32 channel
            // stores 123.
            values[i - offset, i1, i2, i3] = GetTValue(v);
        }

        /// <summary>
        /// GetObj
        /// </summary>
        public override IDSData GetObj(long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            // Same bounds rule as GetValue; out-of-range requests give null instead of an object.
            if ((values == null) || (values.GetLength(0) <= i - offset) || (values.GetLength(1) <= i1) || (values.GetLength(2) <= i2) || (i < 0) || (i1 < 0) || (i2 < 0))
            {
                return null;
            }


            if (i < offset)
            {
                // Offset rows come from the base class's object handler, as in GetValue.
                return GetOffsetObj(i, i1, i2, i3);
            }

            // GetObjValue wraps the stored T as an IDSData for the caller.
            return GetObjValue(values[i - offset, i1, i2, i3]);
        }

        /// <summary>
        /// Mirrors SetValue for IDSData input: out-of-range writes are ignored, offset rows are
        /// routed to SetOffsetObj, and the rest are converted by the IDSData overload of GetTValue.
        /// </summary>
        public override void SetObj(IDSData v, long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            if ((values == null) || (values.GetLength(0) <= i - offset) || (values.GetLength(1) <= i1) || (values.GetLength(2) <= i2) || (i < 0) || (i1 < 0) || (i2 < 0))
            {
                return;
            }

            if (i < offset)
            {
                SetOffsetObj(v, i, i1, i2, i3);
                return;
            }

            values[i - offset, i1, i2, i3] = GetTValue(v);
        }

        /// <summary>
        /// GetSize
        /// </summary>      
        public override double GetSize(int dimension = 0)
        {
            // Every dimension reports 0 while no array exists, even if size, sizeY or sizeZ hold
            // other values.
            if (values == null)
            {
                return 0;
            }

            if (dimension == 0)
            {
                // Dimension 0 is the logical row count in size, not the array length, which also
                // holds buffer rows and is shifted by the offset.
                return size;
            }
            else if (dimension == 1)
            {
                // Dimensions 1 and 2 come from the real array extents, not from the sizeY and
                // sizeZ fields.
                return GetSizeY();
            }
            else if (dimension == 2)
            {
                return GetSizeZ();
            }
            else if (dimension == 3)
            {
                // A fourth dimension always reports 1, and any other index reports 0.
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// GetSize
        /// </summary>
        public override double GetSizeY()
        {
            if (values == null)
            {
                return 0;
            }

            return values.GetLength(1);
        }

        /// <summary>
        /// GetSize
        /// </summary>
        public override double GetSizeZ()
        {
            if (values == null)
            {
                return 0;
            }

            return values.GetLength(2);
        }

        /// <summary>
        /// setdefault size
        /// </summary>
        public override void SetSizeY(long l)
        {
            // Only records a default extent for later SetSize(l) or initValues(l) calls; the
            // existing array is not reshaped here, and the long is truncated to Int32.
            sizeY = (Int32)l;
        }

        /// <summary>
        /// setdefault size
        /// </summary>
        public override void SetSizeZ(long l)
        {
            sizeZ = (Int32)l;
        }

        /// <summary>
        /// override SetSize
        /// </summary>
        public override void SetSize(long l)
        {
            // Reuses the stored sizeY and sizeZ, so calling SetSizeY or SetSizeZ first and then
            // SetSize(l) changes the shape.
            SetSize(l, sizeY, sizeZ);
        }

        /// <summary>
        /// Changes the logical shape to l rows of l1 by l2, keeping existing data where it can and
        /// taking spare rows from the buffer before it reallocates.
        /// </summary>
        public void SetSize(long l, long l1, long l2)
        {
            // This check runs without the lock and compares against the reported size and the
            // current array extents; when all three match, nothing is done.
            if ((l == GetSize(0)) && (l1 == GetSizeY()) && (l2 == GetSizeZ()))
            {
                return;
            }

            lock (thisLock)
            {
                // In these cases the array is rebuilt from scratch by initValues, which drops the
                // old contents and resets the offset. This covers no array, a request for zero
                // rows or columns, or an empty current array or size.
                if ((values == null) || (l == 0) || (l1 == 0) || (values.GetLength(0) + offset == 0) || (values.GetLength(1) == 0) || (values.GetLength(2) == 0) || (size == 0))
                {
                    initValues(l, l1, l2);
                    return;
                }

                // The new row count fits when it lies within the last buffer rows of the
                // allocation, and then only size changes. For example, with offset 0, buffer 10
                // and 110 stored rows, any l from 100 to 110 is accepted here; 99 or 111 falls
                // through to reallocation.
                if ((l - offset <= values.GetLength(0)) && (l - offset >= values.GetLength(0) - buffer))
                {
                    size = l;
                    return;
                }

                // increase also array size
                IDSArray<T> n = null;

                // BUG ON SHIFT BUFFER
                if (offset > l)
                {
                    // Clamps the offset to the new row count so that l - offset in the allocations
                    // below is not negative.
                    offset = (int)l;
                }

                if (l == 0 && l1 == 0 && l2 == 0)
                {
                    n = CreateDataArray(buffer, l1, l2);
                }
                else
                {
                    // A change in column or depth extent needs a new array and a cell-by-cell
                    // copy, because the existing array can only be resized along its first
                    // dimension.
                    if ((values == null) || (l1 != values.GetLength(1)) || (l2 != values.GetLength(2)))
                    {
                        // The new array holds l - offset + buffer rows, so the spare buffer is
                        // rebuilt after a reshape.
                        n = CreateDataArray(l - offset + buffer, l1, l2);

                        long nl = l;
                        // Limits copied rows to those that exist in the old array, counted in
                        // logical rows including the offset.
                        if (nl > values.GetLength(0) + offset)
                        {
                            nl = values.GetLength(0) + offset;
                        }

                        long nl1 = l1;
                        if (nl1 > values.GetLength(1))
                        {
                            // Columns and depth are also limited to the smaller of the old and new
                            // extents.
                            nl1 = values.GetLength(1);
                        }

                        long nl2 = l2;
                        if (nl2 > values.GetLength(2))
                        {
                            nl2 = values.GetLength(2);
                        }

                        // Logical rows start at the offset and go to index i - offset in both
                        // arrays, so each row keeps its position relative to the offset.
                        for (int i = offset; i < nl; i++)
                        {
                            for (int j = 0; j < nl1; j++)
                            {
                                for (int k = 0; k < nl2; k++)
                                {
                                    // Cells beyond the copied overlap keep whatever
                                    // CreateDataArray put in them.
                                    n[i - offset, j, k] = values[i - offset, j, k];
                                }
                            }
                        }
                    }
                    else
                    {
                        // With unchanged column and depth extents, the same array object is kept
                        // and only resized along the first dimension, with no copy loop here.
                        n = values;
                        n.Resize(l - offset + buffer);
                    }
                }

                // The default extents follow the request, so later SetSize(l) calls keep this
                // shape.
                sizeY = (int)l1;
                sizeZ = (int)l2;

                values = null;
                // The finished array is published under the lock together with the new size.
                values = n;
                size = l;
            }
        }

        /// <summary>
        /// Uses the stored sizeY and sizeZ as the column and depth extents.
        /// </summary>
        public override void initValues(long l)
        {
            initValues(l, sizeY, sizeZ);
        }

        public void initValues(long l, long l1, long l2)
        {
            // ResetOffset runs before the lock is taken, so the fresh array is indexed against the
            // reset offset.
            ResetOffset();

            lock (thisLock)
            {
                // Allocates l + buffer rows; old contents are discarded, not copied. For example,
                // l = 100 with buffer 10 gives 110 stored rows and size 100.
                IDSArray<T> n = CreateDataArray(l + buffer, l1, l2);

                sizeY = (Int32)l1;
                sizeZ = (Int32)l2;

                values = null;
                values = n;

                // size is the logical row count and never includes the buffer rows.
                size = l;
            }
        }


        /// <summary>
        /// Copies a double block in whole and makes the channel exactly that shape, with each cell
        /// converted through GetTValue.
        /// </summary>
        public void initValues(double[,,] a)
        {
            // buffer stays 0 after this call, so later SetSize and initValues allocations get no
            // spare rows until it is set again.
            buffer = 0; // DISABLE BUFFER
            ResetOffset();

            lock (thisLock)
            {
                values = CreateDataArray(a.GetLength(0), a.GetLength(1), a.GetLength(2));
                sizeY = a.GetLength(1);
                sizeZ = a.GetLength(2);

                for (int i = 0; i < a.GetLength(0); i++)
                {
                    for (int j = 0; j < a.GetLength(1); j++)
                    {
                        for (int k = 0; k < a.GetLength(2); k++)
                        {
                            values[i, j, k] = GetTValue(a[i, j, k]);
                        }
                    }
                }


                // The logical size equals the source row count, because no buffer rows were added.
                size = values.GetLength(0);
            }
        }

        /// <summary>
        /// Fills the caller's array in place and returns that same array; target cells outside the
        /// overlap are left untouched.
        /// </summary>
        public double[,,] CopyToArray(double[,,] a)
        {
            lock (thisLock)
            {
                // The number of rows copied is the smaller of the stored length including the
                // offset and the target length. Rows below the offset come from the offset
                // handling, the rest from the array shifted by the offset.
                long nl = values.GetLength(0) + offset;
                // For example, with offset 2 and 5 stored rows the limit is 7; a 6-row target
                // gives rows 0 and 1 from offset storage and rows 2 to 5 from array rows 0 to 3.
                if (a.GetLength(0) < nl)
                {
                    nl = a.GetLength(0);
                }

                long nl1 = values.GetLength(1);
                if (a.GetLength(1) < nl1)
                {
                    nl1 = a.GetLength(1);
                }

                long nl2 = values.GetLength(2);
                if (a.GetLength(2) < nl2)
                {
                    nl2 = a.GetLength(2);
                }

                for (int i = 0; i < nl; i++)
                {
                    for (int j = 0; j < nl1; j++)
                    {
                        for (int k = 0; k < nl2; k++)
                        {
                            if (i >= offset)
                            {
                                a[i, j, k] = GetDoubleValue(values[i - offset, j, k]);
                            }
                            else
                            {
                                a[i, j, k] = GetOffsetValue(i, j, k);
                            }
                        }
                    }
                }

                return a;
            }
        }

        /// <summary>
        /// Same as the double overload; each int is widened to double before GetTValue converts it
        /// to T.
        /// </summary>
        public void initValues(int[,,] a)
        {
            // As in the double overload, the buffer stays disabled for later allocations.
            buffer = 0; // DISABLE BUFFER
            ResetOffset();

            lock (thisLock)
            {
                values = CreateDataArray(a.GetLength(0), a.GetLength(1), a.GetLength(2));
                sizeY = a.GetLength(1);
                sizeZ = a.GetLength(2);

                for (int i = 0; i < a.GetLength(0); i++)
                {
                    for (int j = 0; j < a.GetLength(1); j++)
                    {
                        for (int k = 0; k < a.GetLength(2); k++)
                        {
                            values[i, j, k] = GetTValue(a[i, j, k]);
                        }
                    }
                }

                size = values.GetLength(0);
            }
        }

        /// <summary>
        /// Same row, column and depth limits and offset routing as the double overload, with each
        /// value cast to int.
        /// </summary>
        public Array CopyToArray(int[,,] a)
        {
            lock (thisLock)
            {
                long nl = values.GetLength(0) + offset;
                if (a.GetLength(0) < nl)
                {
                    nl = a.GetLength(0);
                }

                long nl1 = values.GetLength(1);
                if (a.GetLength(1) < nl1)
                {
                    nl1 = a.GetLength(1);
                }

                long nl2 = values.GetLength(2);
                if (a.GetLength(2) < nl2)
                {
                    nl2 = a.GetLength(2);
                }

                for (int i = 0; i < nl; i++)
                {
                    for (int j = 0; j < nl1; j++)
                    {
                        for (int k = 0; k < nl2; k++)
                        {
                            if (i >= offset)
                            {
                                // The cast to int truncates toward zero, so 2.7 becomes 2 and -2.7
                                // becomes -2.
                                a[i, j, k] = (int)GetDoubleValue(values[i - offset, j, k]);
                            }
                            else
                            {
                                a[i, j, k] = (int)GetOffsetValue(i, j, k);
                            }
                        }
                    }
                }

                return a;
            }
        }

        /// <summary>
        /// initValues
        /// </summary>
        public void initValues(byte[,,] a)
        {
            // Byte variant of the block load; the buffer is disabled and the offset is reset as in
            // the other overloads.
            buffer = 0; // DISABLE BUFFER
            ResetOffset();

            lock (thisLock)
            {
                values = CreateDataArray(a.GetLength(0), a.GetLength(1), a.GetLength(2));
                sizeY = a.GetLength(1);
                sizeZ = a.GetLength(2);

                for (int i = 0; i < a.GetLength(0); i++)
                {
                    for (int j = 0; j < a.GetLength(1); j++)
                    {
                        for (int k = 0; k < a.GetLength(2); k++)
                        {
                            values[i, j, k] = GetTValue(a[i, j, k]);
                        }
                    }
                }

                size = values.GetLength(0);
            }
        }

        /// <summary>
        /// Same limits and offset routing as the double overload, with each value cast to byte.
        /// </summary>
        public Array CopyToArray(byte[,,] a)
        {
            lock (thisLock)
            {
                long nl = values.GetLength(0) + offset;
                if (a.GetLength(0) < nl)
                {
                    nl = a.GetLength(0);
                }

                long nl1 = values.GetLength(1);
                if (a.GetLength(1) < nl1)
                {
                    nl1 = a.GetLength(1);
                }

                long nl2 = values.GetLength(2);
                if (a.GetLength(2) < nl2)
                {
                    nl2 = a.GetLength(2);
                }

                for (int i = 0; i < nl; i++)
                {
                    for (int j = 0; j < nl1; j++)
                    {
                        for (int k = 0; k < nl2; k++)
                        {
                            if (i >= offset)
                            {
                                // Fractions are truncated, so 200.9 is stored as 200.
                                a[i, j, k] = (byte)GetDoubleValue(values[i - offset, j, k]);
                            }
                            else
                            {
                                a[i, j, k] = (byte)GetOffsetValue(i, j, k);
                            }
                        }
                    }
                }

                return a;
            }
        }

        /// <summary>
        /// Allocates stored rows plus the offset, so buffer rows beyond the logical size are
        /// included too. The fill is then delegated to the typed overload that matches T.
        /// </summary>
        public override Array CopyToArray()
        {
            lock (thisLock)
            {
                T[,,] a = new T[values.GetLength(0) + offset, values.GetLength(1), values.GetLength(2)];

                // Casting through object lets the generic array be tested at runtime and passed to
                // the typed overload. For any other T none of the three branches runs, and the new
                // array is returned as allocated.
                if ((object)a is double[,,])
                {
                    CopyToArray((object)a as double[,,]);
                }
                else if ((object)a is byte[,,])
                {
                    CopyToArray((object)a as byte[,,]);
                }
                else if ((object)a is int[,,])
                {
                    CopyToArray((object)a as int[,,]);
                }

                return a;
            }
        }

        /// <summary>
        /// return data
        /// </summary>
        public override string ToXML()
        {
            // Writes every logical cell (buffer rows excluded) with comma between rows, pipe
            // between columns and ampersand between depth values. For example, a 2x2x2 channel
            // yields a&b|c&d,e&f|g&h.
            DSStringBuilder s = new DSStringBuilder();
            DTChannelData3D<T> c = this;

            s.Append("<channel_data>");

            for (int i = 0; i < c.GetSize(0); i++)
            {
                if (i != 0)
                {
                    s.Append(",");
                }
                for (int j = 0; j < c.GetSizeY(); j++)
                {
                    if (j != 0)
                    {
                        s.Append("|");
                    }
                    for (int k = 0; k < c.GetSizeZ(); k++)
                    {
                        if (k != 0)
                        {
                            s.Append("&");
                        }
                        // GetValue applies the offset routing and returns InvalidValue for cells
                        // outside the array.
                        s.Append(c.GetValue(i, j, k));
                    }
                }
            }

            // The closing tag is followed by a newline, so several channel blocks stay on separate
            // lines.
            s.Append("</channel_data>\n");

            return s.ToString();

        }

        /// <summary>
        /// updates offset
        /// </summary>        
        public override void SetOffsetSize(int m)
        {
            // Rebuilds the array so that logical rows below m leave the array. For example, with
            // size 100, offset 0, m = 20 and buffer 10, the new array has 90 rows, logical row 20
            // lands at index 0 and row 99 at index 79.
            IDSArray<T> n = CreateDataArray((int)GetSize(0) - m + buffer, values.GetLength(1), values.GetLength(2));

            for (int i = 0; i < GetSize(0); i++)
            {
                // A row is copied only when it has a slot in the new array and exists in the old
                // one; rows below m are dropped from the array.
                if ((i - m >= 0) && (i - m < n.GetLength(0)) &&
                    (i - offset >= 0) && (i - offset < values.GetLength(0)))
                {
                    for (int j = 0; j < values.GetLength(1); j++)
                    {
                        for (int k = 0; k < values.GetLength(2); k++)
                        {
                            n[i - m, j, k] = values[i - offset, j, k];
                        }
                    }
                }
            }

            // Only the array is replaced here; the offset field is left as it was.
            values = n;
        }

        // save / load xml
        // save / load xml
        // save / load xml

        /// <summary>
        /// converts it to hashtable
        /// </summary>
        public override DSHashtable ToHashtable()
        {
            // The base class fills the shared keys first, and this override adds the
            // three-dimensional array on top of them.
            DSHashtable hashtable = base.ToHashtable();

            // must write it again; because for list it writes TYPE  when initialized as field
            hashtable["ClassType"] = GetType().ToString();

            if (values != null)
            {
                // The physical extents are stored so that FromHashtable can decode the byte stream
                // into the same shape, including buffer rows.
                hashtable["ValuesSize"] = values.GetLength(0);
                hashtable["ValuesSize1"] = values.GetLength(1);
                hashtable["ValuesSize2"] = values.GetLength(2);
                // The array is encoded as rank-3 bytes using the channel's type codes, then made
                // text-safe with base64.
                hashtable["Values"] = Convert.ToBase64String(DSConvert.EncodeArray<T>(values, 3, data_type, data_type1, 1, values.GetLength(0), values.GetLength(1), values.GetLength(2)));
            }
            else
            {
                // A null entry tells FromHashtable to clear the array, unlike a missing key.
                hashtable["Values"] = null;
            }

            return hashtable;
        }

        /// <summary>
        /// fills it from hashtable
        /// </summary>        
        public override void FromHashtable(IDSHashtable ht)
        {
            // The base class reads its keys first; a null table returns after that without
            // touching this class's fields.
            base.FromHashtable(ht);

            if (ht == null)
            {
                return;
            }

            // Each size key falls back to the current reported value when absent, and the result
            // is truncated to int.
            double s = GetSize(0);
            if (ht.ContainsKey("Size"))
            {
                s = DSConvert.ToDouble(ht["Size"]);
            }
            size = (int)s;

            double sy = GetSizeY();
            if (ht.ContainsKey("SizeY"))
            {
                sy = DSConvert.ToDouble(ht["SizeY"]);
            }
            sizeY = (int)sy;

            double sz = GetSizeZ();
            if (ht.ContainsKey("SizeZ"))
            {
                sz = DSConvert.ToDouble(ht["SizeZ"]);
            }
            sizeZ = (int)sz;

            // The decode shape defaults to the logical sizes when the ValuesSize keys are missing.
            int sv = (int)size;
            if (ht.ContainsKey("ValuesSize"))
            {
                sv = DSConvert.ToInt(ht["ValuesSize"]);
            }

            int sv1 = sizeY;
            if (ht.ContainsKey("ValuesSize1"))
            {
                sv1 = DSConvert.ToInt(ht["ValuesSize1"]);
            }

            int sv2 = sizeZ;
            if (ht.ContainsKey("ValuesSize2"))
            {
                sv2 = DSConvert.ToInt(ht["ValuesSize2"]);
            }

            if (ht.ContainsKey("Values"))
            {
                if (ht["Values"] != null)
                {
                    try
                    {
                        // Spaces are turned back into plus signs, because a base64 plus can arrive
                        // as a space after URL-style text decoding. Any decode error is swallowed,
                        // which leaves the previous array in place.
                        this.values = DSConvert.DecodeArray<T>(Convert.FromBase64String(DSConvert.GetString(ht["Values"]).Replace(" ", "+")), 3, data_type, data_type1, 1, sv, sv1, sv2);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // An explicit null clears the array, while a missing Values key leaves it
                    // unchanged.
                    this.values = null;
                }
            }
        }
    }


    /// <summary>
    /// 3D Double channel
    /// </summary>
    public class DTChannelData3D : DTChannelData3DDouble
    {
        // variables -----------------------------------------------------

        public DTChannelData3D()
            : base()
        {
        }

        /// <summary>
        /// Non-generic name for the double channel; all behaviour comes from DTChannelData3DDouble.
        /// </summary>
        public DTChannelData3D(long l, long l1, long l2)
            : base(l, l1, l2)
        {
        }
    }

    /// <summary>
    /// 3D Double channel
    /// </summary>
    public class DTChannelData3DDouble : DTChannelData3D<double>
    {
        // variables -----------------------------------------------------

        public DTChannelData3DDouble()
            : base()
        {
            // Each item is a 64-bit double, which matches GetBytesFromValue below.
            bytes_per_item = 8;
            data_type = DSDataType.Double64;
        }

        public DTChannelData3DDouble(long l, long l1, long l2)
            : this()
        {
            // this() runs first, so the item size and data type are set before initValues
            // allocates.
            initValues(l, l1, l2);
        }

        /// <summary>
        /// GetDoubleValue
        /// </summary>
        public override double GetDoubleValue(double value)
        {
            // Items are already doubles, so no conversion is needed in either direction.
            return value;
        }

        /// <summary>
        /// GetTValue
        /// </summary>
        public override double GetTValue(double value)
        {
            return value;
        }

        /// <summary>
        /// GetBytesFromValue
        /// </summary>
        public override byte[] GetBytesFromValue(double d)
        {
            // BitConverter uses the machine's byte order, so the bytes match GetValueFromBytes
            // only on the same endianness.
            return BitConverter.GetBytes((Double)d);
        }

        /// <summary>
        /// GetValueFromBytes
        /// </summary>
        public override double GetValueFromBytes(byte[] ba)
        {
            // CHECK for invalid values
            if (ba == null || ba.Length == 0)
            {
                // Null or empty input returns InvalidValue instead of throwing.
                return InvalidValue;
            }

            // Reads the first eight bytes; a non-empty array shorter than that makes BitConverter
            // throw.
            return BitConverter.ToDouble(ba, 0);
        }
    }

    /// <summary>
    /// One channel
    /// </summary>	
    public class DTChannelData3DByte : DTChannelData3D<byte>
    {
        public DTChannelData3DByte()
            : base()
        {
            // One byte per item, matching the single-byte encoding below.
            bytes_per_item = 1;
            data_type = DSDataType.Byte;
        }

        public DTChannelData3DByte(long l, long l1, long l2)
            : this()
        {
            initValues(l, l1, l2);
        }

        /// <summary>
        /// GetDoubleValue
        /// </summary>
        public override double GetDoubleValue(byte value)
        {
            return value;
        }

        public override byte GetTValue(double value)
        {
            // Truncates fractions, so 12.9 is stored as 12.
            return (byte)value;
        }


        /// <summary>
        /// GetBytesFromValue
        /// </summary>
        public override byte[] GetBytesFromValue(double d)
        {
            // Produces exactly one byte, so GetValueFromBytes reads only ba[0].
            return (new byte[] { (byte)d });
        }

        /// <summary>
        /// GetValueFromBytes
        /// </summary>
        public override double GetValueFromBytes(byte[] ba)
        {
            // CHECK for invalid values
            if (ba == null || ba.Length == 0)
            {
                return InvalidValue;
            }

            return ba[0];
        }
    }


    /// <summary>
    /// One channel
    /// </summary>	
    public class DTChannelData3DFloat32 : DTChannelData3D<float>
    {
        public DTChannelData3DFloat32()
            : base()
        {
            // Four bytes per item, the size of a float.
            bytes_per_item = 4;
            data_type = DSDataType.Float32;
        }

        public DTChannelData3DFloat32(long l, long l1, long l2)
            : this()
        {
            initValues(l, l1, l2);
        }

        /// <summary>
        /// GetDoubleValue
        /// </summary>
        public override double GetDoubleValue(float value)
        {
            return value;
        }

        public override float GetTValue(double value)
        {
            // Narrows to the nearest float, so values lose precision beyond about seven
            // significant digits.
            return (float)value;
        }

        /// <summary>
        /// GetBytesFromValue
        /// </summary>
        public override byte[] GetBytesFromValue(double d)
        {
            return BitConverter.GetBytes((float)d);
        }

        /// <summary>
        /// GetValueFromBytes
        /// </summary>
        public override double GetValueFromBytes(byte[] ba)
        {
            // CHECK for invalid values
            if (ba == null || ba.Length == 0)
            {
                return InvalidValue;
            }

            // Reads four bytes from the start of the array in machine byte order.
            return BitConverter.ToSingle(ba, 0);
        }
    }


    /// <summary>
    /// One channel
    /// </summary>	
    public class DTChannelData3DUInt16 : DTChannelData3D<ushort>
    {
        public DTChannelData3DUInt16()
            : base()
        {
            // Two bytes per item, the size of a ushort.
            bytes_per_item = 2;
            data_type = DSDataType.UInt16;
        }

        public DTChannelData3DUInt16(long l, long l1, long l2)
            : this()
        {
            initValues(l, l1, l2);
        }

        /// <summary>
        /// GetDoubleValue
        /// </summary>
        public override double GetDoubleValue(ushort value)
        {
            return value;
        }

        public override ushort GetTValue(double value)
        {
            // Truncates fractions, so 65535.7 becomes 65535.
            return (ushort)value;
        }


        /// <summary>
        /// GetBytesFromValue
        /// </summary>
        public override byte[] GetBytesFromValue(double d)
        {
            return BitConverter.GetBytes((ushort)d);
        }

        /// <summary>
        /// GetValueFromBytes
        /// </summary>
        public override double GetValueFromBytes(byte[] ba)
        {
            // CHECK for invalid values
            if (ba == null || ba.Length == 0)
            {
                return InvalidValue;
            }

            // Reads two bytes from the start of the array in machine byte order.
            return BitConverter.ToUInt16(ba, 0);
        }
    }


    /// <summary>
    /// One channel
    /// </summary>	
    public class DTChannelData3DInt32 : DTChannelData3D<Int32>
    {
        public DTChannelData3DInt32()
            : base()
        {
            // Four bytes per item, the size of an Int32.
            bytes_per_item = 4;
            data_type = DSDataType.Int32;
        }

        public DTChannelData3DInt32(long l, long l1, long l2)
            : this()
        {
            initValues(l, l1, l2);
        }

        /// <summary>
        /// GetDoubleValue
        /// </summary>
        public override double GetDoubleValue(Int32 value)
        {
            return value;
        }

        public override Int32 GetTValue(double value)
        {
            // The cast truncates toward zero, so -3.9 becomes -3.
            return (Int32)value;
        }

        /// <summary>
        /// GetBytesFromValue
        /// </summary>
        public override byte[] GetBytesFromValue(double d)
        {
            return BitConverter.GetBytes((Int32)d);
        }

        /// <summary>
        /// GetValueFromBytes
        /// </summary>
        public override double GetValueFromBytes(byte[] ba)
        {
            // CHECK for invalid values
            if (ba == null || ba.Length == 0)
            {
                return InvalidValue;
            }

            // Reads four bytes from the start of the array in machine byte order.
            return BitConverter.ToInt32(ba, 0);
        }
    }


    /// <summary>
    /// One channel
    /// </summary>	
    public class DTChannelData3DObj<T> : DTChannelData3D<T> where T : IDSData
    {
        public DTChannelData3DObj()
            : base()
        {
            // Object items have no fixed byte size, so the item size is marked variable and the
            // data type set to DSData.
            this.IsFixItemDataSize = false;
            data_type = DSDataType.DSData;

            // IF NOT IN INTERVAL IT WILL CALL IDSDATA MEMBER
            data_type1 = 0;
            data_type2 = 0;
            offset_enable = 0;
        }

        public DTChannelData3DObj(long l, long l1, long l2)
            : this()
        {
            initValues(l, l1, l2);
        }

        /// <summary>
        /// GetDoubleValue shouldnt be called 
        /// </summary>
        public override double GetDoubleValue(T value)
        {
            // A null object slot reads as InvalidValue.
            if (value == null)
            {
                return InvalidValue;
            }

            // The numeric value comes from the stored object itself.
            return value.GetValue();
        }

        public override T GetTValue(double value)
        {
            // Uses the base class conversion from double to T, since there is no direct numeric
            // form for object items.
            return base.GetTValue(value);
        }

        /// <summary>
        /// GetBytesFromValue shouldnt be called 
        /// </summary>
        public override byte[] GetBytesFromValue(double d)
        {
            return null;
        }

        /// <summary>
        /// GetValueFromBytes
        /// </summary>
        public override double GetValueFromBytes(byte[] ba)
        {
            // CHECK for invalid values
            if (ba == null || ba.Length == 0)
            {
                return InvalidValue;
            }

            // The bytes are turned back into an object first, and its GetValue supplies the
            // number; a failed decode gives InvalidValue.
            IDSData m = GetObjFromBytes(ba);

            if (m != null)
            {
                return m.GetValue();
            }

            return InvalidValue;
        }



        /// <summary>
        /// Builds a DSArray directly instead of going through CreateDataArray, so ArrayType and
        /// chunk settings do not apply to this load.
        /// </summary>
        public void initValues(T[,,] a)
        {
            buffer = 0; // DISABLE BUFFER
            ResetOffset();

            lock (thisLock)
            {
                values = new DSArray<T>(a.GetLength(0), a.GetLength(1), a.GetLength(2));

                for (int i = 0; i < a.GetLength(0); i++)
                {
                    for (int j = 0; j < a.GetLength(1); j++)
                    {
                        for (int k = 0; k < a.GetLength(2); k++)
                        {
                            values[i, j, k] = a[i, j, k];
                        }
                    }
                }

                // SetSizeY and SetSizeZ only record the extents, and the array built above already
                // has them.
                SetSizeY(values.GetLength(1));
                SetSizeZ(values.GetLength(2));

                size = values.GetLength(0);
            }
        }

        public Array CopyToArray(T[,,] a)
        {
            long nl = values.GetLength(0) + offset;
            // The row limit is taken from the first extent of the target.
            if (a.GetLength(0) < nl)
            {
                nl = a.GetLength(0);
            }

            // The column and depth limits come from the stored array extents, not from the target
            // array.
            double nl1 = GetSizeY();
            double nl2 = GetSizeZ();

            for (int i = 0; i < nl; i++)
            {
                for (int j = 0; j < nl1; j++)
                {
                    for (int k = 0; k < nl2; k++)
                    {
                        a[i, j, k] = values[i, j, k];
                    }
                }
            }

            return a;
        }

    }


    /// <summary>
    /// One channel
    /// </summary>	
    public class DTChannelData3DObj : DTChannelData3DObj<IDSData>
    {
        /// <summary>
        /// Non-generic object channel whose items are typed as IDSData.
        /// </summary>
        public DTChannelData3DObj()
            : base()
        {
        }

        public DTChannelData3DObj(long l, long l1, long l2)
            : base(l, l1, l2)
        {
        }
    }
}
