/*
 * Generic typed storage layer for channel data: it holds the samples in an IDSArray<T> and
 * converts each element between T, double and IDSData wrappers by checking typeof(T) against a
 * fixed list of numeric and wrapper types. Derived classes read and write through these
 * conversions, and the IList<T> members expose the array to callers. Indexers honour offset by
 * routing through GetValue/SetValue when it is nonzero, while the list operations act on the raw
 * array directly, ignoring offset and the logical size.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// Implements IList&lt;T&gt; over the array, but Count reports the logical size while the other
    /// list members see every array slot.
    /// </summary>
    public class DTChannelDataBase<T> : DTChannelDataBase, IDSChannelDataBase<T>, IList<T>
    {
        #region Members
        /// <summary>
        /// Sample storage that derived classes index by logical index minus offset; it is null
        /// until storage is created.
        /// </summary>
        public IDSArray<T> values;
        public DSArray<IDSData> values1;
        #endregion

        #region Constructors
        public DTChannelDataBase() { }

        public DTChannelDataBase(long l) : base(l) { }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the same array reference as the public values field.
        /// </summary>
        public IDSArray<T> Values { get { return values; } }

        /// <summary>
        /// Reports 0 while no array exists, otherwise the array's own dimension count.
        /// </summary>
        public override int Dimensions { get { return Values == null ? 0 : Values.Dimensions; } }

        #endregion

        // ################################################################################
        #region Tools
        public virtual IDSArray<T> CreateDataArray(long size0, long size1 = 1, long size2 = 1)
        {
            // Chunked arrays are created when ArrayType is not 1, or when empty chunks are on with
            // a positive DataChunkSize, and they receive InvalidValue converted to T; otherwise a
            // plain array of the three sizes is created.
            if (ArrayType != 1 ||
                (EnableEmptyChunks && DataChunkSize > 0))
            {
                return DSArray<T>.CreateArray(DataChunkSize, GetTValue(InvalidValue), 1, ArrayType, EnableEmptyChunks, size0, size1, size2);
            }
            else
            {
                return DSArray<T>.CreateArray(size0, size1, size2);
            }
        }
        #endregion

        // ------------------------------------------------------------------------------------------------
        #region Calibration

        public override void SetInvalidValue(double invalidValue, double invalidMin, double invalidMax)
        {
            InvalidMin = invalidMin;
            InvalidMax = invalidMax;
            InvalidValue = invalidValue;

            // Existing storage is given the new invalid value converted to T; without storage only
            // the fields change, and CreateDataArray picks the value up later.
            if (values != null)
            {
                values.SetInvalidValue(GetTValue(InvalidValue));
            }
        }

        #endregion

        // ################################################################################
        #region DataTypes
        public virtual double GetDoubleValue(T value)
        {
            // Boxes through object to cast T to its concrete numeric type; long and ulong values
            // above 2^53 can lose precision as doubles. IDSData types report their own GetValue,
            // and any other T throws NotImplementedException.
            double d = 0;

            // -------------------
            if (typeof(T) == typeof(double))
                d = (double)(object)value;
            else if (typeof(T) == typeof(float))
                d = (float)(object)value;
            else if (typeof(T) == typeof(long))
                d = (long)(object)value;
            else if (typeof(T) == typeof(ulong))
                d = (ulong)(object)value;
            else if (typeof(T) == typeof(int))
                d = (int)(object)value;
            else if (typeof(T) == typeof(uint))
                d = (uint)(object)value;
            else if (typeof(T) == typeof(short))
                d = (short)(object)value;
            else if (typeof(T) == typeof(ushort))
                d = (ushort)(object)value;
            else if (typeof(T) == typeof(byte))
                d = (byte)(object)value;
            else if (typeof(IDSData).IsAssignableFrom(typeof(T)))
            {
                d = ((IDSData)(object)value).GetValue();
            }
            else throw new NotImplementedException();

            return d;
        }

        public virtual IDSData GetObjValue(T value)
        {
            // Returns IDSData values as they are and wraps numbers in a new object: int, short and
            // ushort become DSDataInt, byte becomes DSDataByte, and double, float, long, ulong and
            // uint become DSDataDouble. Any other T, or a null reference, yields null.
            IDSData iData = null;

            if (value is IDSData)
            {
                iData = (IDSData)(object)value;
            }
            // -------------------
            else if (typeof(T) == typeof(double))
            {
                DSDataDouble x = new DSDataDouble();
                x.SetValue((double)(object)value);
                iData = x;
            }
            else if (typeof(T) == typeof(float))
            {
                DSDataDouble x = new DSDataDouble();
                x.SetValue((float)(object)value);
                iData = x;
            }
            else if (typeof(T) == typeof(long))
            {
                DSDataDouble x = new DSDataDouble();
                x.SetValue((long)(object)value);
                iData = x;
            }
            else if (typeof(T) == typeof(ulong))
            {
                DSDataDouble x = new DSDataDouble();
                x.SetValue((ulong)(object)value);
                iData = x;
            }
            else if (typeof(T) == typeof(int))
            {
                DSDataInt x = new DSDataInt();
                x.SetValue((int)(object)value);
                iData = x;
            }
            else if (typeof(T) == typeof(uint))
            {
                DSDataDouble x = new DSDataDouble();
                x.SetValue((uint)(object)value);
                iData = x;
            }
            else if (typeof(T) == typeof(short))
            {
                DSDataInt x = new DSDataInt();
                x.SetValue((short)(object)value);
                iData = x;
            }
            else if (typeof(T) == typeof(ushort))
            {
                DSDataInt x = new DSDataInt();
                x.SetValue((ushort)(object)value);
                iData = x;
            }
            else if (typeof(T) == typeof(byte))
            {
                DSDataByte x = new DSDataByte();
                x.SetValue((byte)(object)value);
                iData = x;
            }
            // -------------------
            return iData;
        }

        public virtual T GetTValue(double value)
        {
            // Casting to an integer type truncates toward zero, e.g. 2.9 gives 2 and -2.9 gives
            // -2. Wrapper types get a fresh object on each call, and any T outside the list throws
            // NotImplementedException, which also reaches the chunked branch of CreateDataArray
            // and SetInvalidValue.
            T t;

            // -------------------
            if (typeof(T) == typeof(double))
                t = (T)(object)(double)value;
            else if (typeof(T) == typeof(float))
                t = (T)(object)(float)value;
            else if (typeof(T) == typeof(long))
                t = (T)(object)(long)value;
            else if (typeof(T) == typeof(ulong))
                t = (T)(object)(ulong)value;
            else if (typeof(T) == typeof(int))
                t = (T)(object)(int)value;
            else if (typeof(T) == typeof(uint))
                t = (T)(object)(uint)value;
            else if (typeof(T) == typeof(short))
                t = (T)(object)(short)value;
            else if (typeof(T) == typeof(ushort))
                t = (T)(object)(ushort)value;
            else if (typeof(T) == typeof(byte))
                t = (T)(object)(byte)value;
            else if (typeof(T) == typeof(DSDataDouble))
            {
                DSDataDouble d = new DSDataDouble();
                d.SetValue(value);
                t = (T)(object)d;
            }
            else if (typeof(T) == typeof(DSDataInt))
            {
                DSDataInt d = new DSDataInt();
                d.SetValue(value);
                t = (T)(object)d;
            }
            else if (typeof(T) == typeof(DSDataByte))
            {
                DSDataByte d = new DSDataByte();
                d.SetValue(value);
                t = (T)(object)d;
            }
            // -------------------
            else throw new NotImplementedException();
            // -------------------
            return t;
        }

        public virtual T GetTValue(IDSData value)
        {
            // A null object stands for an invalid sample: numeric T receive InvalidValue cast to
            // that type, e.g. an InvalidValue of -1.5 stored as int gives -1; for every other T,
            // null is cast to T.
            T t;

            // -------------------
            if (value == null)
            {
                // -------------------
                if (typeof(T) == typeof(double))
                    t = (T)(object)InvalidValue;
                else if (typeof(T) == typeof(float))
                    t = (T)(object)(float)InvalidValue;
                else if (typeof(T) == typeof(long))
                    t = (T)(object)(long)InvalidValue;
                else if (typeof(T) == typeof(ulong))
                    t = (T)(object)(ulong)InvalidValue;
                else if (typeof(T) == typeof(int))
                    t = (T)(object)(int)InvalidValue;
                else if (typeof(T) == typeof(uint))
                    t = (T)(object)(uint)InvalidValue;
                else if (typeof(T) == typeof(short))
                    t = (T)(object)(short)InvalidValue;
                else if (typeof(T) == typeof(ushort))
                    t = (T)(object)(ushort)InvalidValue;
                else if (typeof(T) == typeof(byte))
                    t = (T)(object)(byte)InvalidValue;
                else
                    t = (T)(object)null;

                return t;
            }
            else
            if (value is T)
            {
                // An object already of type T is returned as the same reference. A different
                // wrapper type is rebuilt from its number, e.g. a DSDataDouble given to DSDataInt
                // storage becomes a new DSDataInt.
                t = (T)(object)value;
            }

            // -------------------
            else if (typeof(T) == typeof(double))
                t = (T)(object)(double)value.GetValue();
            else if (typeof(T) == typeof(float))
                t = (T)(object)(float)value.GetValue();
            else if (typeof(T) == typeof(long))
                t = (T)(object)(long)value.GetValue();
            else if (typeof(T) == typeof(ulong))
                t = (T)(object)(ulong)value.GetValue();
            else if (typeof(T) == typeof(int))
                t = (T)(object)(int)value.GetValue();
            else if (typeof(T) == typeof(uint))
                t = (T)(object)(uint)value.GetValue();
            else if (typeof(T) == typeof(short))
                t = (T)(object)(short)value.GetValue();
            else if (typeof(T) == typeof(ushort))
                t = (T)(object)(ushort)value.GetValue();
            else if (typeof(T) == typeof(byte))
                t = (T)(object)(byte)value.GetValue();
            else
                t = GetTValue(value.GetValue());

            return t;
        }

        public override IDSData GetObjFromBytes(byte[] ba)
        {
            // Null or empty input gives null.
            if (ba == null || ba.Length == 0) return null;

            // ----------------------
            if (typeof(T) == typeof(DSDataDouble))
            {
                // Wrapper, array, hashtable and video element types rebuild themselves from the
                // bytes through FromBytes.
                DSDataDouble v = new DSDataDouble();
                v.FromBytes(ba);
                return v;
            }
            if (typeof(T) == typeof(DSDataInt))
            {
                DSDataInt v = new DSDataInt();
                v.FromBytes(ba);
                return v;
            }
            if (typeof(T) == typeof(DSDataByte))
            {
                DSDataByte v = new DSDataByte();
                v.FromBytes(ba);
                return v;
            }
            // ----------------------
            if (typeof(T) == typeof(DSDataDoubleArray))
            {
                DSDataDoubleArray v = new DSDataDoubleArray();
                v.FromBytes(ba);
                return v;
            }
            if (typeof(T) == typeof(DSDataByteArray))
            {
                DSDataByteArray v = new DSDataByteArray();
                v.FromBytes(ba);
                return v;
            }
            // ----------------------
            if (typeof(T) == typeof(DSDataHashtable))
            {
                DSDataHashtable v = new DSDataHashtable();
                v.FromBytes(ba);
                return v;
            }
            if (typeof(T) == typeof(DSDataVideo))
            {
                DSDataVideo v = new DSDataVideo();
                v.FromBytes(ba);
                return v;
            }
            // ------------------
            if (typeof(T) == typeof(DSDataDoubleArray2))
            {
                DSDataDoubleArray2 v = new DSDataDoubleArray2();
                v.FromBytes(ba);
                return v;
            }
            if (typeof(T) == typeof(DSDataByteArray2))
            {
                DSDataByteArray2 v = new DSDataByteArray2();
                v.FromBytes(ba);
                return v;
            }
            // ----------------------
            double d = GetValueFromBytes(ba);
            // ----------------------
            IDSData iData = null;
            // -------------------
            if (typeof(T) == typeof(double))
            {
                // For numeric T the bytes are first decoded by the virtual GetValueFromBytes,
                // which reads an 8-byte double in DTChannelData1D and a single byte in the byte
                // subclass. The result is then wrapped with the same type mapping as GetObjValue,
                // and a T that matches nothing returns null.
                DSDataDouble x = new DSDataDouble();
                x.SetValue((double)(object)d);
                iData = x;
            }
            else if (typeof(T) == typeof(float))
            {
                DSDataDouble x = new DSDataDouble();
                x.SetValue((float)d);
                iData = x;
            }
            else if (typeof(T) == typeof(long))
            {
                DSDataDouble x = new DSDataDouble();
                x.SetValue((long)d);
                iData = x;
            }
            else if (typeof(T) == typeof(ulong))
            {
                DSDataDouble x = new DSDataDouble();
                x.SetValue((ulong)d);
                iData = x;
            }
            else if (typeof(T) == typeof(int))
            {
                DSDataInt x = new DSDataInt();
                x.SetValue((int)d);
                iData = x;
            }
            else if (typeof(T) == typeof(uint))
            {
                DSDataDouble x = new DSDataDouble();
                x.SetValue((uint)d);
                iData = x;
            }
            else if (typeof(T) == typeof(short))
            {
                DSDataInt x = new DSDataInt();
                x.SetValue((short)d);
                iData = x;
            }
            else if (typeof(T) == typeof(ushort))
            {
                DSDataInt x = new DSDataInt();
                x.SetValue((ushort)d);
                iData = x;
            }
            else if (typeof(T) == typeof(byte))
            {
                DSDataByte x = new DSDataByte();
                x.SetValue((byte)d);
                iData = x;
            }
            // -------------------
            return iData;
        }

        #endregion
        // ------------------------------------------------------------------------------------------------
        #region List<T> methods

        public T this[int index]
        {
            get
            {
                // With no offset the array indexer is used directly, with no InvalidValue handling
                // for out-of-range indices; otherwise the read goes through GetValue and a round
                // trip through double, so an out-of-range read gives InvalidValue converted to T.
                if (offset == 0)
                    return values[index];
                else
                    return GetTValue(GetValue(index));
            }
            set
            {
                // Writes go straight to the array only when offset is 0; with an offset they pass
                // through double, and the one-dimensional SetValue drops out-of-range writes.
                if (offset == 0)
                    values[index] = value;
                else
                    SetValue(GetDoubleValue(value), index);
            }
        }

        public T this[long i, long i1 = 0, long i2 = 0, long i3 = 0]
        {
            get
            {
                // Same offset rule as the int indexer, passing all four indices to the array or to
                // GetValue.
                if (offset == 0)
                    return values[i, i1, i2, i3];
                else
                    return GetTValue(GetValue(i, i1, i2, i3));
            }
            set
            {
                if (offset == 0)
                    values[i, i1, i2, i3] = value;
                else
                    SetValue(GetDoubleValue(value), i, i1, i2, i3);
            }
        }


        /// <summary>
        /// Logical size cast to int, not the array length.
        /// </summary>
        public int Count { get { return (int)GetSize(0); } }

        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Reallocates through initValues(0), which resets offset and sets size to 0, leaving only
        /// buffer spare slots.
        /// </summary>
        public void Clear() { initValues(0); }

        /// <summary>
        /// This and the following list members act on the raw array: they see buffer slots past
        /// size and ignore offset, and Add, Remove, Insert and RemoveAt do not update size.
        /// </summary>
        public void CopyTo(Array array, int arrayIndex) { values.CopyTo(array, arrayIndex); }

        public void CopyTo(T[] array, int index) { values.CopyTo(array, index); }

        public bool Contains(T value) { return values.Contains(value); }

        public int IndexOf(T value) { return values.IndexOf(value); }

        public void Add(T value) { values.Add(value); }

        public bool Remove(T value) { return values.Remove(value); }

        public void Insert(int index, T value) { values.Insert(index, value); }

        public void RemoveAt(int index) { values.RemoveAt(index); }

        public IEnumerator<T> GetEnumeratorT() { return values.GetEnumeratorT(); }

        /// <summary>
        /// Hides the base class GetEnumerator with a typed one; both enumerators walk the whole
        /// array.
        /// </summary>
        public new IEnumerator<T> GetEnumerator() { return values.GetEnumeratorT(); }

        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }

        #endregion
        // ################################################################################
    }
}
