/*
 * Converts between raw byte buffers, typed arrays and loosely typed values for the rest of the
 * library. Numeric samples are described by DSDataType. GetDataTypeInfo supplies each type's bit
 * width and byte stride, and GetData and SetData read or write one sample at a byte offset in
 * BitConverter's machine byte order. The DecodeArray and EncodeArray families build flat buffers
 * of one to three dimensions on top of them, with z varying fastest, then y, then x. Arrays of
 * IDSData objects use a separate record format: a 16-byte size header, then a 10-byte header and a
 * payload per element. The remaining static methods convert objects to numbers, booleans and text,
 * format strings, gzip and Base64 data, and AES-encrypt strings, with shared state limited to a
 * lazily created Random and a NumberFormatInfo that uses '.' as decimal separator.
 */
using GALRALIX.Lib.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace GALRALIX.Lib.Utils
{
    public class DSConvert
    {

        #region Enum Convert

        /// <summary>
        /// Chooses the storage type for a sample of the given bit width. 10 and 12 bits go into
        /// 16-bit types and 24 bits into 32-bit types, so (12, false, false) gives UInt16 and (24,
        /// true, false) gives Int32. An 8-bit width gives Byte whatever the flags. Floating types
        /// exist only for 32 and 64 bits with is_signed true, so (32, false, true) returns Unknown,
        /// as does every other unmatched combination, such as a 20-bit width.
        /// </summary>
        public static DSDataType GetDataType(int bit, bool is_signed, bool is_float)
        {
            if (bit == 8)
            {
                return DSDataType.Byte;
            }
            else if ((bit == 10 || bit == 12 || bit == 16) && is_signed)
            {
                return DSDataType.Int16;
            }
            else if ((bit == 10 || bit == 12 || bit == 16) && (!is_signed))
            {
                return DSDataType.UInt16;
            }
            else if ((bit == 32 || bit == 24) && is_signed && !is_float)
            {
                return DSDataType.Int32;
            }
            else if ((bit == 32 || bit == 24) && (!is_signed) && !is_float)
            {
                return DSDataType.UInt32;
            }
            else if ((bit == 32) && is_signed & is_float)
            {
                return DSDataType.Float32;
            }
            else if ((bit == 64) && is_signed && !is_float)
            {
                return DSDataType.Int64;
            }
            else if ((bit == 64) && (!is_signed) && !is_float)
            {
                return DSDataType.UInt64;
            }
            else if ((bit == 64) && is_signed && is_float)
            {
                return DSDataType.Double64;
            }
            return DSDataType.Unknown;
        }

        /// <summary>
        /// Flag-less form of GetDataType. It never returns a float type at 32 bits, so (32, true)
        /// is Int32. A signed 64-bit width maps to Double64 rather than Int64, and an unsigned
        /// 64-bit width falls through to Unknown, so the two methods disagree at 64 bits.
        /// </summary>
        public static DSDataType GetDataTypeOld(int bit, bool is_signed)
        {
            if (bit == 8)
            {
                return DSDataType.Byte;
            }
            else if ((bit == 10 || bit == 12 || bit == 16) && is_signed)
            {
                return DSDataType.Int16;
            }
            else if ((bit == 10 || bit == 12 || bit == 16) && (!is_signed))
            {
                return DSDataType.UInt16;
            }
            else if ((bit == 32 || bit == 24) && is_signed)
            {
                return DSDataType.Int32;
            }
            else if ((bit == 32 || bit == 24) && (!is_signed))
            {
                return DSDataType.UInt32;
            }
            else if ((bit == 64) && is_signed)
            {
                return DSDataType.Double64;
            }
            return DSDataType.Unknown;
        }

        /// <summary>
        /// Returns default(T): null for reference and nullable types, and zero or false for numeric
        /// and bool types.
        /// </summary>
        public static T GetEmpty<T>()
        {
            return default(T);
        }

        /// <summary>
        /// Converts a boxed value with the lenient converters below and returns it boxed again, so
        /// the result can be unboxed as T directly. Types not listed here, such as ushort, decimal
        /// or any class, pass through unchanged, so the result only has type T for the listed
        /// types. Narrowing casts wrap silently in the default unchecked context:
        /// ConvertT&lt;byte&gt;("300") reaches 300 through ToInt and becomes 44.
        /// </summary>
        public static object ConvertT<T>(object value)
        {
            if (typeof(T) == typeof(double))
            {
                value = ToDouble(value);
            }
            else if (typeof(T) == typeof(float))
            {
                value = (float)ToDouble(value);
            }
            else if (typeof(T) == typeof(uint))
            {
                // uint goes through ToInt64 rather than ToInt, so inputs between 2147483648 and
                // 4294967295 keep their value. A negative input wraps, so -1 becomes 4294967295.
                value = (uint)ToInt64(value);
            }
            else if (typeof(T) == typeof(short))
            {
                value = (short)ToInt64(value);
            }
            else if (typeof(T) == typeof(long))
            {
                value = (long)ToInt64(value);
            }
            else if (typeof(T) == typeof(ulong))
            {
                // ulong also starts from a signed long, so -1 wraps to 18446744073709551615. The
                // string "18446744073709551615" fails long parsing inside ToInt64 and gives 0.
                value = (ulong)ToInt64(value);
            }
            else if (typeof(T) == typeof(int))
            {
                value = (int)ToInt(value);
            }
            else if (typeof(T) == typeof(byte))
            {
                value = (byte)ToInt(value);
            }
            else if (typeof(T) == typeof(string))
            {
                // A null value stays null, because GetString returns null for null.
                value = (string)GetString(value);
            }
            else if (typeof(T) == typeof(bool))
            {
                value = (bool)ToBool(value);
            }
            return value;
        }

        /// <summary>
        /// Reads one sample of the given type and widens it to double. index is a byte offset, not
        /// an element number, so callers pass elementSize * elementNumber. 10- and 12-bit samples
        /// sit in 16-bit words and are read whole, with no masking to 10 or 12 bits. A type with no
        /// branch below returns 0. Too few bytes after index makes BitConverter throw, and the
        /// array decoders catch that and return null.
        /// </summary>
        public static double GetData(DSDataType data_type, byte[] ba, long index)
        {
            double dv = 0;

            if (data_type == DSDataType.Byte)
            {
                dv = (ba[index]);
            }
            else if (data_type == DSDataType.Int16)
            {
                dv = (BitConverter.ToInt16(ba, (int)index));
            }
            else if (data_type == DSDataType.Int32)
            {
                dv = (BitConverter.ToInt32(ba, (int)index));
            }
            else if (data_type == DSDataType.Int64)
            {
                // Int64 and UInt64 values above 2^53 (9007199254740992) lose low bits when they
                // are widened to double.
                dv = (BitConverter.ToInt64(ba, (int)index));
            }
            else if (data_type == DSDataType.UInt10 || data_type == DSDataType.UInt12 || data_type == DSDataType.UInt16)
            {
                dv = (BitConverter.ToUInt16(ba, (int)index));
            }
            else if (data_type == DSDataType.UInt24)
            {
                // 24-bit samples are built from three bytes by ToUInt24, least significant byte
                // first, so they range from 0 to 16777215.
                dv = ToUInt24(ba, (int)index);
            }
            else if (data_type == DSDataType.UInt32)
            {
                dv = (BitConverter.ToUInt32(ba, (int)index));
            }
            else if (data_type == DSDataType.UInt64)
            {
                dv = (BitConverter.ToUInt64(ba, (int)index));
            }
            else if (data_type == DSDataType.Float32)
            {
                dv = (BitConverter.ToSingle(ba, (int)index));
            }
            else if (data_type == DSDataType.Double64)
            {
                dv = (BitConverter.ToDouble(ba, (int)index));
            }
            else if (data_type == DSDataType.RGBA32)
            {
                // RGBA32 reads the four channel bytes as one packed unsigned 32-bit number and
                // does not separate the channels.
                dv = (BitConverter.ToUInt32(ba, (int)index));
            }
            else if (data_type == DSDataType.UInt10)
            {
                dv = (BitConverter.ToDouble(ba, (int)index));
            }

            return dv;
        }

        /// <summary>
        /// Writes d as one sample of the given type at byte offset index, the inverse of GetData.
        /// The double is cast to the target type first, which drops any fraction toward zero: 3.7
        /// stored as Int16 is 3, and -3.7 is -3. For values outside the target range, C# leaves the
        /// result of an unchecked double-to-integer cast unspecified. The destination needs room
        /// for the whole sample from index on, otherwise CopyTo throws. A type with no branch
        /// writes nothing and leaves the bytes as they were.
        /// </summary>
        public static void SetData(DSDataType data_type, byte[] ba, long index, double d)
        {
            if (data_type == DSDataType.Byte)
            {
                ba[index] = ((byte)d);
            }
            else if (data_type == DSDataType.Int16)
            {
                BitConverter.GetBytes((short)d).CopyTo(ba, index);
            }
            else if (data_type == DSDataType.Int32)
            {
                BitConverter.GetBytes((int)d).CopyTo(ba, index);
            }
            else if (data_type == DSDataType.Int64)
            {
                BitConverter.GetBytes((long)d).CopyTo(ba, index);
            }
            else if (data_type == DSDataType.UInt10 || data_type == DSDataType.UInt12 || data_type == DSDataType.UInt16)
            {
                BitConverter.GetBytes((ushort)d).CopyTo(ba, index);
            }
            else if (data_type == DSDataType.UInt24)
            {
                // Only the low three bytes of the 4-byte uint are copied, so a 24-bit slot never
                // overwrites the next sample. On a little-endian machine 1193046 (0x123456) is
                // stored as 56 34 12, and any value above 16777215 loses its top byte.
                Array.Copy(BitConverter.GetBytes((uint)d), 0, ba, index, 3);
            }
            else if (data_type == DSDataType.UInt32)
            {
                BitConverter.GetBytes((uint)d).CopyTo(ba, index);
            }
            else if (data_type == DSDataType.UInt64)
            {
                BitConverter.GetBytes((ulong)d).CopyTo(ba, index);
            }
            else if (data_type == DSDataType.Float32)
            {
                BitConverter.GetBytes((float)d).CopyTo(ba, index);
            }
            else if (data_type == DSDataType.Double64)
            {
                BitConverter.GetBytes(d).CopyTo(ba, index);
            }
            else if (data_type == DSDataType.RGBA32)
            {
                BitConverter.GetBytes((uint)d).CopyTo(ba, index);
            }
            else if (data_type == DSDataType.UInt10)
            {
                BitConverter.GetBytes(d).CopyTo(ba, index);
                BitConverter.GetBytes((int)0).CopyTo(ba, index + 8);
            }
        }

        /// <summary>
        /// Describes a type as bit width, storage byte count and sign and float flags.
        /// GetDataTypeBits, GetDataTypeBytes and IsDataTypeSigned all read their answer from here,
        /// so the byte counts set here decide the stride of every array encoder and decoder in this
        /// class.
        /// </summary>
        public static void GetDataTypeInfo(DSDataType data_type, int data_type1, int data_type2, out int bit, out int bytes, out bool is_signed, out bool is_float)
        {
            if (data_type == DSDataType.Byte)
            {
                bit = 8;
                is_signed = false;
                is_float = false;
            }
            else if (data_type == DSDataType.Int16)
            {
                bit = 16;
                is_signed = true;
                is_float = false;
            }
            else if (data_type == DSDataType.Int32)
            {
                bit = 32;
                is_signed = true;
                is_float = false;
            }
            else if (data_type == DSDataType.Int64)
            {
                bit = 64;
                is_signed = true;
                is_float = false;
            }
            else if (data_type == DSDataType.UInt10)
            {
                bit = 10;
                is_signed = false;
                is_float = false;
            }
            else if (data_type == DSDataType.UInt12)
            {
                bit = 12;
                is_signed = false;
                is_float = false;
            }
            else if (data_type == DSDataType.UInt16)
            {
                bit = 16;
                is_signed = false;
                is_float = false;
            }
            else if (data_type == DSDataType.UInt24)
            {
                bit = 24;
                is_signed = false;
                is_float = false;
            }
            else if (data_type == DSDataType.UInt32)
            {
                bit = 32;
                is_signed = false;
                is_float = false;
            }
            else if (data_type == DSDataType.UInt64)
            {
                bit = 64;
                is_signed = false;
                is_float = false;
            }
            else if (data_type == DSDataType.Float32)
            {
                bit = 32;
                is_signed = true;
                is_float = true;
            }
            else if (data_type == DSDataType.Double64)
            {
                bit = 64;
                is_signed = true;
                is_float = true;
            }
            else if (data_type == DSDataType.RGBA32)
            {
                bit = 32;
                is_signed = false;
                is_float = false;
            }
            else if (data_type == DSDataType.UInt10)
            {
                bit = 128;
                is_signed = true;
                is_float = true;
            }
            else
            {
                // Every type without its own branch, including Unknown and DSData, is described as
                // a 4-byte unsigned integer, so a stride is defined for every type.
                bit = 32;
                is_signed = false;
                is_float = false;
            }
            // The byte count is the bit width divided by 8, never below 1. Widths that are not
            // whole bytes are then raised to their container size. UInt10 gives 10 / 8 = 1 but is
            // forced to 2, UInt12 is also forced to 2, and widths of 18, 20, 22 and 24 give 3.
            bytes = (int)((int)bit / 8);
            if (bytes <= 0) bytes = 1;
            if (bit == 10 || bit == 12 || bit == 14 || bit == 16) bytes = 2;
            if (bit == 18 || bit == 20 || bit == 22 || bit == 24) bytes = 3;

        }

        /// <summary>
        /// Returns the unsigned counterpart for Int16, Int32 and Int64. Every other type, including
        /// Byte, the floats and types that are already unsigned, comes back unchanged.
        /// </summary>
        public static DSDataType GetDataTypeUnsigned(DSDataType data_type)
        {
            if (data_type == DSDataType.Int16)
            {
                return DSDataType.UInt16;
            }
            else if (data_type == DSDataType.Int32)
            {
                return DSDataType.UInt32;
            }
            else if (data_type == DSDataType.Int64)
            {
                return DSDataType.UInt64;
            }
            return data_type;
        }

        /// <summary>
        /// Mirror of GetDataTypeUnsigned for UInt16, UInt32 and UInt64. UInt10, UInt12, UInt24 and
        /// Byte come back unchanged, so the result is not always a signed type.
        /// </summary>
        public static DSDataType GetDataTypeSigned(DSDataType data_type)
        {
            if (data_type == DSDataType.UInt16)
            {
                return DSDataType.Int16;
            }
            else if (data_type == DSDataType.UInt32)
            {
                return DSDataType.Int32;
            }
            else if (data_type == DSDataType.UInt64)
            {
                return DSDataType.Int64;
            }
            return data_type;
        }

        /// <summary>
        /// Floating types count as signed and unknown types as unsigned, because the answer comes
        /// from GetDataTypeInfo's table.
        /// </summary>
        public static bool IsDataTypeSigned(DSDataType data_type)
        {
            GetDataTypeInfo(data_type, 0, 0, out int bit, out int bytes, out bool is_signed, out bool is_float);
            return is_signed;
        }

        /// <summary>
        /// Storage size of one sample in bytes. This is the stride that every array method
        /// multiplies element numbers by to get byte offsets.
        /// </summary>
        public static int GetDataTypeBytes(DSDataType data_type, int data_type1 = 0, int data_type2 = 0)
        {
            GetDataTypeInfo(data_type, data_type1, data_type2, out int bit, out int bytes, out bool is_signed, out bool is_float);
            return bytes;
        }

        /// <summary>
        /// Nominal bit width; for example UInt10 reports 10 although it occupies 2 bytes.
        /// </summary>
        public static int GetDataTypeBits(DSDataType data_type, int data_type1 = 0, int data_type2 = 0)
        {
            GetDataTypeInfo(data_type, data_type1, data_type2, out int bit, out int bytes, out bool is_signed, out bool is_float);
            return bit;
        }



        #endregion

        #region ARRAYS


        /// <summary>
        /// Decodes a flat buffer of samples into an IDSArray&lt;T&gt; of one, two or three
        /// dimensions, with z varying fastest. A ysize or zsize of 0 or less becomes 1. An xsize of
        /// 0 or less is derived from the buffer length: 1000 bytes of Int16 with ysize 10 and zsize
        /// 1 give 1000 / (2 * 10 * 1) = 50, and the integer division drops any trailing partial
        /// row. A null or empty buffer returns null before any array is created.
        /// </summary>
        public static IDSArray<T> DecodeArray<T>(byte[] ba, int dimensions, DSDataType data_type, int data_type1, int mode, long xsize, long ysize = -1, long zsize = -1)
        {

            int bytes = GetDataTypeBytes(data_type, data_type1);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }


            double dv = 0;

            // Sizes are normalised before the dimension branches, so the xsize derivation below
            // never divides by zero. The element size from GetDataTypeBytes is never below 1.
            if (ysize <= 0) ysize = 1;
            if (zsize <= 0) zsize = 1;
            T t;

            IDSArray<T> data = null;

            // create data

            if (dimensions == 3)
            {
                if (xsize <= 0)
                {
                    xsize = ba.Length / (bytes * ysize * zsize);
                }
                data = DSArray<T>.CreateArray(xsize, ysize, zsize);
            }
            else if (dimensions == 2)
            {
                // A two-dimensional result ignores any zsize the caller passed.
                zsize = 1;
                if (xsize <= 0)
                {
                    xsize = ba.Length / (bytes * ysize * zsize);
                }
                data = DSArray<T>.CreateArray(xsize, ysize);
            }
            else
            {
                // Any dimensions value other than 2 or 3 is treated as one-dimensional and ignores
                // ysize and zsize.
                ysize = 1;
                zsize = 1;
                if (xsize <= 0)
                {
                    xsize = ba.Length / (bytes * ysize * zsize);
                }
                data = DSArray<T>.CreateArray(xsize);
            }

            // try specific type
            if (data_type == DSDataType.DSData && typeof(IDSData).IsAssignableFrom(typeof(T)))
            {

                // Object payloads are decoded by the record-based DSData methods instead of sample
                // by sample, but only when the type is DSData and T implements IDSData. The
                // elements are cast to T outside the try block below. An element of another
                // concrete class therefore throws InvalidCastException to the caller instead of
                // producing null.
                if (dimensions == 3)
                {

                    var f = DecodeArray3DSData(ba, data_type, data_type1, mode, (int)xsize, (int)ysize, (int)zsize);
                    // A null from the record decoder (short buffer, sizes out of range, or any
                    // exception while parsing) is passed on as null.
                    if (f == null) return null;
                    for (int x = 0; x < f.GetLength(0); x++)
                    {
                        for (int y = 0; y < f.GetLength(1); y++)
                        {
                            for (int z = 0; z < f.GetLength(2); z++)
                            {
                                data[x, y, z] = (T)f[x, y, z];
                            }
                        }
                    }

                }
                else if (dimensions == 2)
                {

                    var f = DecodeArray2DSData(ba, data_type, data_type1, mode, (int)xsize, (int)ysize);
                    if (f == null) return null;
                    for (int x = 0; x < f.GetLength(0); x++)
                    {
                        for (int y = 0; y < f.GetLength(1); y++)
                        {
                            data[x, y] = (T)f[x, y];
                        }
                    }

                }
                else
                {
                    var f = DecodeArrayDSData(ba, data_type, data_type1, mode, (int)xsize);
                    if (f == null) return null;
                    for (int x = 0; x < f.GetLength(0); x++)
                    {
                        data[x] = (T)f[x];
                    }
                }

                return data;
            }


            // Any exception while reading turns into a null result rather than a partly filled
            // array. Typically this is BitConverter running past the end of a buffer shorter than
            // xsize * ysize * zsize samples.
            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {
                        for (int z = 0; z < zsize; z++)
                        {

                            // Row-major flat index with z fastest. In a 4 x 5 x 6 volume, element
                            // (1, 2, 3) is 1*30 + 2*6 + 3 = 45, and for Int16 its bytes start at
                            // offset 2 * 45 = 90. The product is cast to int, so the element count
                            // must fit in an int.
                            int index = (int)(x * ysize * zsize + y * zsize + z);

                            dv = GetData(data_type, ba, bytes * index);
                            // t starts as the current element, so a T not handled below is written
                            // back unchanged rather than set to a default.
                            t = data[x, y, z];
                            if (typeof(T) == typeof(double))
                            {
                                // Each branch casts the double to T's exact runtime type before
                                // boxing, because unboxing through (T)(object) only succeeds when
                                // the boxed type is exactly T. Integer targets truncate the
                                // fraction toward zero.
                                t = (T)(object)(double)dv;
                            }
                            else if (typeof(T) == typeof(float))
                            {
                                t = (T)(object)(float)dv;
                            }
                            else if (typeof(T) == typeof(uint))
                            {
                                t = (T)(object)(uint)dv;
                            }
                            else if (typeof(T) == typeof(short))
                            {
                                t = (T)(object)(short)dv;
                            }
                            else if (typeof(T) == typeof(long))
                            {
                                t = (T)(object)(long)dv;
                            }
                            else if (typeof(T) == typeof(ulong))
                            {
                                t = (T)(object)(ulong)dv;
                            }
                            else if (typeof(T) == typeof(int))
                            {
                                t = (T)(object)(int)dv;
                            }
                            else if (typeof(T) == typeof(ushort))
                            {
                                t = (T)(object)(ushort)dv;
                            }
                            else if (typeof(T) == typeof(byte))
                            {
                                t = (T)(object)(byte)dv;
                            }
                            data[x, y, z] = t;

                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return data;

        }

        /// <summary>
        /// Encodes an IDSArray&lt;T&gt; into the flat buffer format that DecodeArray reads. The
        /// buffer size comes from the xsize, ysize and zsize arguments, not from the array, so they
        /// must not exceed the array's extent. ysize and zsize default to 1 for one-dimensional
        /// data.
        /// </summary>
        public static byte[] EncodeArray<T>(IDSArray<T> data, int dimensions, DSDataType data_type, int data_type1, int mode, long xsize, long ysize = 1, long zsize = 1)
        {

            if (data == null)
            {
                return null;
            }

            // Object elements are copied into a plain IDSData array of the array's own extent and
            // handed to the record encoder, which gets the caller's sizes. The record encoder is
            // chosen from data.Dimensions, and a Dimensions value outside 1 to 3 returns null.
            if (data_type == DSDataType.DSData && typeof(IDSData).IsAssignableFrom(typeof(T)))
            {
                if (data.Dimensions == 1)
                {
                    IDSData[] x = new IDSData[data.GetLength(0)];
                    for (int i = 0; i < data.GetLength(0); i++)
                    {
                        x[i] = (IDSData)data[i];
                    }
                    return EncodeArrayDSData(x, data_type, data_type1, mode, (int)xsize);
                }
                else if (data.Dimensions == 2)
                {
                    IDSData[,] x = new IDSData[data.GetLength(0), data.GetLength(1)];
                    for (int i = 0; i < data.GetLength(0); i++)
                    {
                        for (int j = 0; j < data.GetLength(1); j++)
                        {
                            x[i, j] = (IDSData)data[i, j];
                        }
                    }
                    return EncodeArray2DSData(x, data_type, data_type1, mode, (int)xsize, (int)ysize);
                }
                else if (data.Dimensions == 3)
                {
                    IDSData[,,] x = new IDSData[data.GetLength(0), data.GetLength(1), data.GetLength(2)];
                    for (int i = 0; i < data.GetLength(0); i++)
                    {
                        for (int j = 0; j < data.GetLength(1); j++)
                        {
                            for (int k = 0; k < data.GetLength(2); k++)
                            {
                                x[i, j, k] = (IDSData)data[i, j, k];
                            }
                        }
                    }
                    return EncodeArray3DSData(x, data_type, data_type1, mode, (int)xsize, (int)ysize, (int)zsize);
                }

                return null;
            }

            int bytes = GetDataTypeBytes(data_type, data_type1);

            // All four factors are long, so the allocation size is computed in 64 bits. Bytes that
            // SetData does not write stay zero.
            byte[] ba = new byte[xsize * ysize * zsize * bytes];

            double dv = 0;
            T t;

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {
                    for (int z = 0; z < zsize; z++)
                    {

                        int index = (int)(x * ysize * zsize + y * zsize + z);

                        t = data[x, y, z];
                        // dv is reset for each element, so an unsupported T writes 0 rather than
                        // the previous element's value.
                        dv = 0;
                        if (typeof(T) == typeof(double))
                        {
                            // Each branch unboxes to T's exact type and widens to double for
                            // SetData. Values pass through double, so long and ulong values above
                            // 2^53 lose precision before they are stored.
                            dv = (double)(object)t;
                        }
                        else if (typeof(T) == typeof(float))
                        {
                            dv = (float)(object)t;
                        }
                        else if (typeof(T) == typeof(long))
                        {
                            dv = (long)(object)t;
                        }
                        else if (typeof(T) == typeof(ulong))
                        {
                            dv = (ulong)(object)t;
                        }
                        else if (typeof(T) == typeof(int))
                        {
                            dv = (int)(object)t;
                        }
                        else if (typeof(T) == typeof(uint))
                        {
                            dv = (uint)(object)t;
                        }
                        else if (typeof(T) == typeof(short))
                        {
                            dv = (short)(object)t;
                        }
                        else if (typeof(T) == typeof(ushort))
                        {
                            dv = (ushort)(object)t;
                        }
                        else if (typeof(T) == typeof(byte))
                        {
                            dv = (byte)(object)t;
                        }
                        SetData(data_type, ba, index * bytes, dv);
                    }
                }
            }

            return ba;
        }


        /// <summary>
        /// Reads a three-dimensional block of samples into a double array with the same z-fastest
        /// layout and size defaults as DecodeArray. A ysize or zsize of 0 or less becomes 1, and an
        /// xsize of 0 or less is taken from the buffer length. GetData widens each sample to
        /// double, which loses nothing except for 64-bit integers above 2^53.
        /// </summary>
        public static double[,,] DecodeArray3Double(byte[] ba, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {

            if (ysize <= 0) ysize = 1;
            if (zsize <= 0) zsize = 1;
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = ba.Length / (bytes * ysize * zsize);
            }
            double dv = 0;
            var result = new double[xsize, ysize, zsize];


            // GetData throws on the first sample that does not fit, so a buffer shorter than xsize
            // * ysize * zsize samples gives null rather than a partly filled array.
            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {
                        for (int z = 0; z < zsize; z++)
                        {
                            int index = x * ysize * zsize + y * zsize + z;
                            dv = GetData(data_type, ba, bytes * index);
                            result[x, y, z] = dv;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Writes every element of the given extent through SetData at offset index * bytes, so the
        /// output is exactly xsize * ysize * zsize * bytes long. Unlike the int, ushort and byte
        /// encoders, this one uses the sizes as given, with no fallback to the array's lengths. A
        /// size larger than the array throws IndexOutOfRangeException.
        /// </summary>
        public static byte[] EncodeArray3Double(double[,,] data, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {

            if (data == null)
            {
                return null;
            }

            int bytes = GetDataTypeBytes(data_type);
            byte[] ba = new byte[xsize * ysize * zsize * bytes];
            double dv = 0;

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {
                    for (int z = 0; z < zsize; z++)
                    {
                        // The index formula matches the decoder's, so a round trip through
                        // DecodeArray3Double with the same type and sizes restores the values up
                        // to the precision of the chosen type.
                        int index = x * ysize * zsize + y * zsize + z;
                        dv = data[x, y, z];
                        SetData(data_type, ba, index * bytes, dv);
                    }
                }
            }

            return ba;
        }

        /// <summary>
        /// Two-dimensional form with y varying fastest: index = x * ysize + y, so in a 3 x 4 grid
        /// element (2, 1) is sample 9. An xsize of 0 or less means the number of complete rows of
        /// ysize samples in the buffer.
        /// </summary>
        public static double[,] DecodeArray2Double(byte[] ba, DSDataType data_type, int mode, int xsize, int ysize)
        {
            if (ysize <= 0) ysize = 1;
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = ba.Length / (bytes * ysize);
            }
            double dv = 0;
            var result = new double[xsize, ysize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {

                        int index = x * ysize + y;
                        dv = GetData(data_type, ba, bytes * index);
                        result[x, y] = dv;

                    }
                }
            }
            catch
            {
                return null;
            }

            return result;


        }

        /// <summary>
        /// Writes the first xsize by ysize elements row by row, so the data array must be at least
        /// that large.
        /// </summary>
        public static byte[] EncodeArray2Double(double[,] data, DSDataType data_type, int mode, int xsize, int ysize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            byte[] ba = new byte[xsize * ysize * bytes];
            double dv = 0;

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {

                    int index = x * ysize + y;
                    dv = data[x, y];
                    SetData(data_type, ba, index * bytes, dv);

                }
            }

            return ba;

        }

        /// <summary>
        /// One-dimensional decode. An xsize of 0 or less reads as many whole samples as fit, so 10
        /// bytes of Int32 give 2 samples and the last 2 bytes are ignored.
        /// </summary>
        public static double[] DecodeArrayDouble(byte[] ba, DSDataType data_type, int mode, int xsize)
        {
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = (int)(ba.Length / (bytes));
            }
            double dv = 0;
            var result = new double[xsize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    int index = x;
                    dv = GetData(data_type, ba, bytes * index);
                    result[x] = dv;
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// A negative xsize, the default -1, encodes the whole list. A smaller xsize encodes only
        /// the leading elements, a larger one throws from the list indexer, and 0 gives an empty
        /// buffer.
        /// </summary>
        public static byte[] EncodeArrayDouble(IList<double> data, DSDataType data_type, int mode = 0, int xsize = -1)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            if (xsize < 0) xsize = data.Count;
            byte[] ba = new byte[xsize * bytes];
            double dv = 0;
            for (int x = 0; x < xsize; x++)
            {
                int index = x;
                dv = data[x];
                SetData(data_type, ba, index * bytes, dv);
            }
            return ba;
        }

        /// <summary>
        /// Float form of DecodeArray3Double. Each sample is read as double and narrowed to float,
        /// so integer samples above 2^24 (16777216) lose their low bits.
        /// </summary>
        public static float[,,] DecodeArray3Float(byte[] ba, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {
            if (ysize <= 0) ysize = 1;
            if (zsize <= 0) zsize = 1;
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = ba.Length / (bytes * ysize * zsize);
            }
            float dv = 0;
            var result = new float[xsize, ysize, zsize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {
                        for (int z = 0; z < zsize; z++)
                        {
                            int index = x * ysize * zsize + y * zsize + z;
                            dv = (float)GetData(data_type, ba, bytes * index);
                            result[x, y, z] = dv;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Each float is widened to double for SetData, so storing it as Float32 reproduces the
        /// same bit pattern. Integer target types truncate toward zero.
        /// </summary>
        public static byte[] EncodeArray3Float(float[,,] data, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            byte[] ba = new byte[xsize * ysize * zsize * bytes];
            float dv = 0;
            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {
                    for (int z = 0; z < zsize; z++)
                    {
                        int index = x * ysize * zsize + y * zsize + z;
                        dv = data[x, y, z];
                        SetData(data_type, ba, index * bytes, dv);
                    }
                }
            }
            return ba;
        }

        /// <summary>
        /// Two-dimensional float decode with y fastest, with the same size defaults and
        /// null-on-failure as the double form.
        /// </summary>
        public static float[,] DecodeArray2Float(byte[] ba, DSDataType data_type, int mode, int xsize, int ysize)
        {
            if (ysize <= 0) ysize = 1;
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = ba.Length / (bytes * ysize);
            }
            float dv = 0;
            var result = new float[xsize, ysize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {

                        int index = x * ysize + y;
                        dv = (float)GetData(data_type, ba, bytes * index);
                        result[x, y] = dv;

                    }
                }
            }
            catch
            {
                return null;
            }

            return result;


        }

        /// <summary>
        /// Sizes are used as given and must not exceed the array's lengths.
        /// </summary>
        public static byte[] EncodeArray2Float(float[,] data, DSDataType data_type, int mode, int xsize, int ysize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            byte[] ba = new byte[xsize * ysize * bytes];
            float dv = 0;

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {

                    int index = x * ysize + y;
                    dv = data[x, y];
                    SetData(data_type, ba, index * bytes, dv);

                }
            }

            return ba;

        }

        /// <summary>
        /// One-dimensional float decode. An xsize of 0 or less reads every whole sample in the
        /// buffer.
        /// </summary>
        public static float[] DecodeArrayFloat(byte[] ba, DSDataType data_type, int mode, int xsize)
        {
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = (int)(ba.Length / (bytes));
            }
            float dv = 0;
            var result = new float[xsize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    int index = x;
                    dv = (float)GetData(data_type, ba, bytes * index);
                    result[x] = dv;
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Unlike EncodeArrayDouble, xsize has no default and no fallback to data.Count, so the
        /// caller must pass the element count.
        /// </summary>
        public static byte[] EncodeArrayFloat(IList<float> data, DSDataType data_type, int mode, int xsize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            byte[] ba = new byte[xsize * bytes];
            float dv = 0;
            for (int x = 0; x < xsize; x++)
            {
                int index = x;
                dv = data[x];
                SetData(data_type, ba, index * bytes, dv);
            }
            return ba;
        }

        /// <summary>
        /// Integer form: each sample is cast from double to int, truncating toward zero, so a
        /// Float32 sample of 2.9 becomes 2 and -2.9 becomes -2.
        /// </summary>
        public static int[,,] DecodeArray3Int(byte[] ba, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {
            if (ysize <= 0) ysize = 1;
            if (zsize <= 0) zsize = 1;
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = ba.Length / (bytes * ysize * zsize);
            }
            int dv = 0;
            var result = new int[xsize, ysize, zsize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {
                        for (int z = 0; z < zsize; z++)
                        {
                            int index = x * ysize * zsize + y * zsize + z;
                            dv = (int)GetData(data_type, ba, bytes * index);
                            result[x, y, z] = dv;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Negative sizes are replaced by the array's own lengths, so passing -1 for all three
        /// encodes the whole array. Zero sizes are kept and give an empty buffer.
        /// </summary>
        public static byte[] EncodeArray3Int(int[,,] data, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            if (xsize < 0) xsize = data.GetLength(0);
            if (ysize < 0) ysize = data.GetLength(1);
            if (zsize < 0) zsize = data.GetLength(2);
            byte[] ba = new byte[xsize * ysize * zsize * bytes];
            int dv = 0;
            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {
                    for (int z = 0; z < zsize; z++)
                    {
                        int index = x * ysize * zsize + y * zsize + z;
                        dv = data[x, y, z];
                        SetData(data_type, ba, index * bytes, dv);
                    }
                }
            }
            return ba;
        }

        /// <summary>
        /// Two-dimensional int decode with y fastest, using the same defaults as the other 2D
        /// decoders.
        /// </summary>
        public static int[,] DecodeArray2Int(byte[] ba, DSDataType data_type, int mode, int xsize, int ysize)
        {
            if (ysize <= 0) ysize = 1;
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = ba.Length / (bytes * ysize);
            }
            int dv = 0;
            var result = new int[xsize, ysize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {

                        int index = x * ysize + y;
                        dv = (int)GetData(data_type, ba, bytes * index);
                        result[x, y] = dv;

                    }
                }
            }
            catch
            {
                return null;
            }

            return result;


        }

        /// <summary>
        /// Negative sizes fall back to the array's lengths, as in EncodeArray3Int.
        /// </summary>
        public static byte[] EncodeArray2Int(int[,] data, DSDataType data_type, int mode, int xsize, int ysize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            if (xsize < 0) xsize = data.GetLength(0);
            if (ysize < 0) ysize = data.GetLength(1);
            byte[] ba = new byte[xsize * ysize * bytes];
            int dv = 0;

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {

                    int index = x * ysize + y;
                    dv = data[x, y];
                    SetData(data_type, ba, index * bytes, dv);

                }
            }

            return ba;

        }

        /// <summary>
        /// One-dimensional int decode. A 5-byte Byte buffer with xsize 0 gives five values from 0
        /// to 255.
        /// </summary>
        public static int[] DecodeArrayInt(byte[] ba, DSDataType data_type, int mode, int xsize)
        {
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = (int)(ba.Length / (bytes));
            }
            int dv = 0;
            var result = new int[xsize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    int index = x;
                    dv = (int)GetData(data_type, ba, bytes * index);
                    result[x] = dv;
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// A negative xsize, the default, encodes all of data.
        /// </summary>
        public static byte[] EncodeArrayInt(IList<int> data, DSDataType data_type, int mode = 0, int xsize = -1)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            if (xsize < 0) xsize = data.Count;
            byte[] ba = new byte[xsize * bytes];
            int dv = 0;
            for (int x = 0; x < xsize; x++)
            {
                int index = x;
                dv = data[x];
                SetData(data_type, ba, index * bytes, dv);
            }
            return ba;
        }

        /// <summary>
        /// ushort form: samples pass through double and are cast to ushort, dropping any fraction.
        /// Values between 0 and 65535 come back exactly.
        /// </summary>
        public static ushort[,,] DecodeArray3UInt16(byte[] ba, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {
            if (ysize <= 0) ysize = 1;
            if (zsize <= 0) zsize = 1;
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = ba.Length / (bytes * ysize * zsize);
            }
            ushort dv = 0;
            var result = new ushort[xsize, ysize, zsize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {
                        for (int z = 0; z < zsize; z++)
                        {
                            int index = x * ysize * zsize + y * zsize + z;
                            dv = (ushort)GetData(data_type, ba, bytes * index);
                            result[x, y, z] = dv;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Negative sizes default to the array's lengths. The stride still comes from data_type, so
        /// storing ushorts as Byte keeps only values up to 255 exactly.
        /// </summary>
        public static byte[] EncodeArray3UInt16(ushort[,,] data, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            if (xsize < 0) xsize = data.GetLength(0);
            if (ysize < 0) ysize = data.GetLength(1);
            if (zsize < 0) zsize = data.GetLength(2);
            byte[] ba = new byte[xsize * ysize * zsize * bytes];
            ushort dv = 0;
            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {
                    for (int z = 0; z < zsize; z++)
                    {
                        int index = x * ysize * zsize + y * zsize + z;
                        dv = data[x, y, z];
                        SetData(data_type, ba, index * bytes, dv);
                    }
                }
            }
            return ba;
        }

        /// <summary>
        /// Two-dimensional ushort decode with y fastest. It returns null when the buffer holds
        /// fewer than xsize * ysize samples.
        /// </summary>
        public static ushort[,] DecodeArray2UInt16(byte[] ba, DSDataType data_type, int mode, int xsize, int ysize)
        {
            if (ysize <= 0) ysize = 1;
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = ba.Length / (bytes * ysize);
            }
            ushort dv = 0;
            var result = new ushort[xsize, ysize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {

                        int index = x * ysize + y;
                        dv = (ushort)GetData(data_type, ba, bytes * index);
                        result[x, y] = dv;

                    }
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Negative sizes fall back to the array's lengths, and each value is stored through
        /// SetData in the requested type.
        /// </summary>
        public static byte[] EncodeArray2UInt16(ushort[,] data, DSDataType data_type, int mode, int xsize, int ysize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            if (xsize < 0) xsize = data.GetLength(0);
            if (ysize < 0) ysize = data.GetLength(1);
            byte[] ba = new byte[xsize * ysize * bytes];
            ushort dv = 0;

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {

                    int index = x * ysize + y;
                    dv = data[x, y];
                    SetData(data_type, ba, index * bytes, dv);

                }
            }

            return ba;

        }

        /// <summary>
        /// One-dimensional ushort decode. An xsize of 0 or less reads every whole sample.
        /// </summary>
        public static ushort[] DecodeArrayUInt16(byte[] ba, DSDataType data_type, int mode, int xsize)
        {
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = (int)(ba.Length / (bytes));
            }
            ushort dv = 0;
            var result = new ushort[xsize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    int index = x;
                    dv = (ushort)GetData(data_type, ba, bytes * index);
                    result[x] = dv;
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// A negative xsize encodes all of data; otherwise exactly xsize elements are read from it.
        /// </summary>
        public static byte[] EncodeArrayUInt16(IList<ushort> data, DSDataType data_type, int mode, int xsize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            if (xsize < 0) xsize = data.Count;
            byte[] ba = new byte[xsize * bytes];
            ushort dv = 0;
            for (int x = 0; x < xsize; x++)
            {
                int index = x;
                dv = data[x];
                SetData(data_type, ba, index * bytes, dv);
            }
            return ba;
        }

        /// <summary>
        /// Byte form. With data_type Byte each element is a straight copy, while wider types are
        /// read in full and then cast to byte.
        /// </summary>
        public static byte[,,] DecodeArray3Byte(byte[] ba, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {
            if (ysize <= 0) ysize = 1;
            if (zsize <= 0) zsize = 1;
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = ba.Length / (bytes * ysize * zsize);
            }
            byte dv = 0;
            var result = new byte[xsize, ysize, zsize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {
                        for (int z = 0; z < zsize; z++)
                        {
                            int index = x * ysize * zsize + y * zsize + z;
                            dv = (byte)GetData(data_type, ba, bytes * index);
                            result[x, y, z] = dv;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Negative sizes are replaced by the array's lengths. With data_type Byte the output is
        /// the array flattened with z fastest.
        /// </summary>
        public static byte[] EncodeArray3Byte(byte[,,] data, DSDataType data_type, int mode, int xsize, int ysize, int zsize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            if (xsize < 0) xsize = data.GetLength(0);
            if (ysize < 0) ysize = data.GetLength(1);
            if (zsize < 0) zsize = data.GetLength(2);
            byte[] ba = new byte[xsize * ysize * zsize * bytes];
            byte dv = 0;
            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {
                    for (int z = 0; z < zsize; z++)
                    {
                        int index = x * ysize * zsize + y * zsize + z;
                        dv = data[x, y, z];
                        SetData(data_type, ba, index * bytes, dv);
                    }
                }
            }
            return ba;
        }

        /// <summary>
        /// Two-dimensional byte decode. Reading a Byte buffer with ysize w reshapes it into rows of
        /// w bytes, so 6 bytes with ysize 3 give a 2 x 3 array.
        /// </summary>
        public static byte[,] DecodeArray2Byte(byte[] ba, DSDataType data_type, int mode, int xsize, int ysize)
        {
            if (ysize <= 0) ysize = 1;
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = ba.Length / (bytes * ysize);
            }
            byte dv = 0;
            var result = new byte[xsize, ysize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {

                        int index = x * ysize + y;
                        dv = (byte)GetData(data_type, ba, bytes * index);
                        result[x, y] = dv;

                    }
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Flattens row by row with y fastest. Negative sizes use the array's lengths.
        /// </summary>
        public static byte[] EncodeArray2Byte(byte[,] data, DSDataType data_type, int mode, int xsize, int ysize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            if (xsize < 0) xsize = data.GetLength(0);
            if (ysize < 0) ysize = data.GetLength(1);
            byte[] ba = new byte[xsize * ysize * bytes];
            byte dv = 0;

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {

                    int index = x * ysize + y;
                    dv = data[x, y];
                    SetData(data_type, ba, index * bytes, dv);

                }
            }

            return ba;

        }

        /// <summary>
        /// Converts a buffer of samples to one byte per element. With data_type Byte the result is
        /// a copy of the first xsize bytes.
        /// </summary>
        public static byte[] DecodeArrayByte(byte[] ba, DSDataType data_type, int mode, int xsize)
        {
            int bytes = GetDataTypeBytes(data_type);
            if (ba == null || ba.Length == 0)
            {
                return null;
            }
            if (xsize <= 0)
            {
                xsize = (int)(ba.Length / (bytes));
            }
            byte dv = 0;
            var result = new byte[xsize];


            try
            {
                for (int x = 0; x < xsize; x++)
                {
                    int index = x;
                    dv = (byte)GetData(data_type, ba, bytes * index);
                    result[x] = dv;
                }
            }
            catch
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Widens each byte to the requested type. A negative xsize encodes the whole list.
        /// </summary>
        public static byte[] EncodeArrayByte(IList<byte> data, DSDataType data_type, int mode, int xsize)
        {
            if (data == null)
            {
                return null;
            }
            int bytes = GetDataTypeBytes(data_type);
            if (xsize < 0) xsize = data.Count;
            byte[] ba = new byte[xsize * bytes];
            byte dv = 0;
            for (int x = 0; x < xsize; x++)
            {
                int index = x;
                dv = data[x];
                SetData(data_type, ba, index * bytes, dv);
            }
            return ba;
        }

        #endregion

        #region Arrays of IDSData

        /// <summary>
        /// Decodes the record format written by EncodeArray3DSData. Bytes 0-3, 4-7 and 8-11 hold x,
        /// y and z as unsigned 32-bit counts, and bytes 12-15 are not read. From offset 16, each
        /// element has a 10-byte header (payload length, type id, second type id, compress flag,
        /// reserved byte) followed directly by its payload. Sizes passed as 0 or less are taken
        /// from the header.
        /// </summary>
        public static IDSData[,,] DecodeArray3DSData(byte[] ba, DSDataType data_type, int data_type1, int mode, int xsize, int ysize, int zsize)
        {

            // Fewer than 16 bytes cannot hold the size header, so the method returns null before
            // reading anything.
            if (ba == null || ba.Length < 16)
            {
                return null;
            }

            UInt32 ux = BitConverter.ToUInt32(ba, 0);
            if (xsize <= 0)
            {
                xsize = (int)ux;
            }

            UInt32 uy = BitConverter.ToUInt32(ba, 4);
            if (ysize <= 0)
            {
                ysize = (int)uy;
            }
            // A header count above int.MaxValue turns negative in the int cast above, and such a y
            // is reset to 1 here.
            if (ysize < 0) ysize = 1;

            UInt32 uz = BitConverter.ToUInt32(ba, 8);

            if (zsize <= 0)
            {
                zsize = (int)uz;
            }
            if (zsize < 0) zsize = 1;

            IDSData t = null;

            // Size of each per-element header; it must match the value the encoders use.
            int header = 10;

            // Every element needs at least its 10-byte header, so a buffer cannot describe more
            // than (length - 16) / 10 elements. This check bounds the allocation below when the
            // counts come from the header. Both products are computed in long, so large counts
            // cannot overflow before the comparison.
            long max_items = (ba.Length - 16) / header;
            if (xsize < 0 || (long)xsize * ysize > max_items || (long)xsize * ysize * zsize > max_items)
            {
                return null;
            }

            IDSData[,,] result = new IDSData[xsize, ysize, zsize];
            try
            {
                // index2 is 16 plus the total length of all payloads read so far. Each payload
                // sits between its own header and the next header, so header number n starts at n
                // * 10 + index2.
                int index2 = 16;
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {
                        for (int z = 0; z < zsize; z++)
                        {
                            // For two elements with payloads of 5 and 7 bytes, the first header is
                            // at 0 * 10 + 16 = 16 with its payload at 26-30. The second header is
                            // at 1 * 10 + 21 = 31 with its payload at 41-47. That gives a 48-byte
                            // buffer, the size the encoder allocates (16 + 2 * 10 + 12).
                            int index = (x * ysize * zsize + y * zsize + z) * header + index2;
                            UInt32 l = BitConverter.ToUInt32(ba, index);
                            UInt16 mt = BitConverter.ToUInt16(ba, index + 4);
                            UInt16 mt2 = BitConverter.ToUInt16(ba, index + 6);
                            byte compress = ba[index + 8];
                            byte reserved = ba[index + 9];
                            // Only records with a payload and a non-zero type id create an object.
                            // Other records leave the slot null and do not advance index2.
                            if (l > 0 && mt > 0)
                            {

                                // The payload is copied out byte by byte. A length that runs past
                                // the end of the buffer throws IndexOutOfRangeException, which the
                                // catch below turns into null.
                                byte[] ba2 = new byte[l];
                                for (int i = 0; i < l; i++)
                                {
                                    ba2[i] = ba[index + header + i];
                                }
                                // The payload is passed through DSQJson.DecodeData with the
                                // record's compress flag; the encoders here always write 0.
                                // DSDataTools.CreateObj then builds an instance from the two type
                                // ids, and FromBytes fills it, receiving the reserved byte as its
                                // second argument.
                                ba2 = DSQJson.DecodeData(ba2, compress);

                                t = DSDataTools.CreateObj(mt, mt2);
                                t.FromBytes(ba2, reserved);

                                result[x, y, z] = t;

                                index2 += (int)(l);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, whether a bad offset, an unknown type id or a FromBytes error,
                // discards the whole array and returns null.
                return null;
            }

            return result;

        }

        /// <summary>
        /// Serialises a 3D IDSData array in two passes. The first calls ToBytes on every non-null
        /// element, keeps the bytes and sums their lengths so the output can be allocated at its
        /// exact size. The second writes the 16-byte size header and the element records in
        /// z-fastest order. The size arguments decide how many elements are visited and must not
        /// exceed the array's lengths.
        /// </summary>
        public static byte[] EncodeArray3DSData(IDSData[,,] data, DSDataType data_type, int data_type1, int mode, int xsize, int ysize, int zsize)
        {
            if (data == null)
            {
                return null;
            }

            int ba_size = 0;
            IDSData t = null;
            byte[] bat = null;
            // Payloads are cached per element, so ToBytes runs once per element and both passes
            // agree on every length.
            var ba2 = new byte[xsize, ysize, zsize][];

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {
                    for (int z = 0; z < zsize; z++)
                    {
                        t = data[x, y, z];
                        if (t != null)
                        {
                            bat = t.ToBytes();
                            ba2[x, y, z] = bat;
                            if (bat != null) ba_size += bat.Length;
                        }
                    }
                }
            }

            int header = 10;

            // Exact size: 16 header bytes, 10 bytes for every element slot including empty ones,
            // plus all payloads. Bytes 12-15 of the header and the headers of empty slots stay
            // zero.
            byte[] ba = new Byte[16 + xsize * ysize * zsize * header + ba_size];

            // Counts are written as unsigned 32-bit values in BitConverter's machine byte order,
            // matching the decoder's reads.
            byte[] temp = BitConverter.GetBytes((uint)xsize);
            for (int i = 0; i < temp.Length; i++)
            {
                ba[i] = temp[i];
            }
            temp = BitConverter.GetBytes((uint)ysize);
            for (int i = 0; i < temp.Length; i++)
            {
                ba[i + 4] = temp[i];
            }
            temp = BitConverter.GetBytes((uint)zsize);
            for (int i = 0; i < temp.Length; i++)
            {
                ba[i + 8] = temp[i];
            }

            int index2 = 16;

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {
                    for (int z = 0; z < zsize; z++)
                    {


                        int index = (x * ysize * zsize + y * zsize + z) * header + index2;

                        t = data[x, y, z];
                        // Elements that were null, or whose ToBytes returned null, keep an
                        // all-zero 10-byte header, which the decoder reads as an empty slot.
                        bat = ba2[x, y, z];

                        if (bat != null)
                        {
                            UInt32 l = (UInt32)bat.Length;
                            temp = BitConverter.GetBytes(l);
                            for (int i = 0; i < temp.Length; i++)
                            {
                                ba[index + i] = temp[i];
                            }
                            // The type ids come from DSDataTools and are truncated to 16 bits. The
                            // decoder passes these two values to CreateObj to rebuild the element.
                            temp = BitConverter.GetBytes((UInt16)DSDataTools.GetDSDataType1ID(t));
                            for (int i = 0; i < temp.Length; i++)
                            {
                                ba[index + 4 + i] = temp[i];
                            }
                            temp = BitConverter.GetBytes((UInt16)DSDataTools.GetDSDataType2ID(t));
                            for (int i = 0; i < temp.Length; i++)
                            {
                                ba[index + 6 + i] = temp[i];
                            }
                            // The compress flag and reserved byte are written as 0, so the decoder
                            // passes 0 for both.
                            ba[index + 8] = 0;
                            ba[index + 9] = 0;
                            for (int i = 0; i < l; i++)
                            {
                                ba[index + header + i] = bat[i];
                            }
                            // Advancing by the payload length places the next element's header
                            // directly after this payload.
                            index2 += (int)l;
                        }
                        else
                        {
                            index2 += 0;
                        }

                    }
                }
            }

            return ba;
        }



        /// <summary>
        /// Two-dimensional form of DecodeArray3DSData, with the same record layout and y varying
        /// fastest. A negative ysize after the cast from the header is reset to 1.
        /// </summary>
        public static IDSData[,] DecodeArray2DSData(byte[] ba, DSDataType data_type, int data_type1, int mode, int xsize, int ysize)
        {

            if (ba == null || ba.Length < 16)
            {
                return null;
            }

            UInt32 ux = BitConverter.ToUInt32(ba, 0);
            if (xsize <= 0)
            {
                xsize = (int)ux;
            }
            UInt32 uy = BitConverter.ToUInt32(ba, 4);
            if (ysize <= 0)
            {
                ysize = (int)uy;
            }
            if (ysize < 0) ysize = 1;
            UInt32 uz = BitConverter.ToUInt32(ba, 8);

            IDSData t = null;

            int header = 10;

            long max_items = (ba.Length - 16) / header;
            // Same allocation bound as the 3D decoder: xsize * ysize may not exceed the number of
            // 10-byte headers the buffer could hold.
            if (xsize < 0 || (long)xsize * ysize > max_items)
            {
                return null;
            }

            IDSData[,] result = new IDSData[xsize, ysize];
            try
            {
                int index2 = 16;
                for (int x = 0; x < xsize; x++)
                {
                    for (int y = 0; y < ysize; y++)
                    {
                        {
                            // Record n = x * ysize + y starts at n * 10, plus the 16-byte header,
                            // plus the payload bytes of all earlier records.
                            int index = (x * ysize + y) * header + index2;
                            UInt32 l = BitConverter.ToUInt32(ba, index);
                            UInt16 mt = BitConverter.ToUInt16(ba, index + 4);
                            UInt16 mt2 = BitConverter.ToUInt16(ba, index + 6);
                            byte compress = ba[index + 8];
                            byte reserved = ba[index + 9];
                            if (l > 0 && mt > 0)
                            {

                                byte[] ba2 = new byte[l];
                                for (int i = 0; i < l; i++)
                                {
                                    ba2[i] = ba[index + header + i];
                                }
                                ba2 = DSQJson.DecodeData(ba2, compress);

                                t = DSDataTools.CreateObj(mt, mt2);
                                t.FromBytes(ba2, reserved);

                                result[x, y] = t;

                                index2 += (int)(l);
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return result;

        }

        /// <summary>
        /// Two-dimensional encoder. It writes 1 as the z count, so the buffer describes an x by y
        /// by 1 block.
        /// </summary>
        public static byte[] EncodeArray2DSData(IDSData[,] data, DSDataType data_type, int data_type1, int mode, int xsize, int ysize)
        {
            if (data == null)
            {
                return null;
            }

            int ba_size = 0;
            IDSData t = null;
            byte[] bat = null;
            var ba2 = new byte[xsize, ysize][];

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {
                    t = data[x, y];
                    if (t != null)
                    {
                        bat = t.ToBytes();
                        ba2[x, y] = bat;
                        if (bat != null) ba_size += bat.Length;
                    }
                }
            }

            int header = 10;

            byte[] ba = new Byte[16 + xsize * ysize * header + ba_size];

            byte[] temp = BitConverter.GetBytes((uint)xsize);
            for (int i = 0; i < temp.Length; i++)
            {
                ba[i] = temp[i];
            }
            temp = BitConverter.GetBytes((uint)ysize);
            for (int i = 0; i < temp.Length; i++)
            {
                ba[i + 4] = temp[i];
            }
            temp = BitConverter.GetBytes((uint)1);
            for (int i = 0; i < temp.Length; i++)
            {
                ba[i + 8] = temp[i];
            }


            int index2 = 16;

            for (int x = 0; x < xsize; x++)
            {
                for (int y = 0; y < ysize; y++)
                {

                    int index = (x * ysize + y) * header + index2;

                    t = data[x, y];
                    bat = ba2[x, y];

                    if (bat != null)
                    {
                        UInt32 l = (UInt32)bat.Length;
                        temp = BitConverter.GetBytes(l);
                        for (int i = 0; i < temp.Length; i++)
                        {
                            ba[index + i] = temp[i];
                        }
                        temp = BitConverter.GetBytes((UInt16)DSDataTools.GetDSDataType1ID(t));
                        for (int i = 0; i < temp.Length; i++)
                        {
                            ba[index + 4 + i] = temp[i];
                        }
                        temp = BitConverter.GetBytes((UInt16)DSDataTools.GetDSDataType2ID(t));
                        for (int i = 0; i < temp.Length; i++)
                        {
                            ba[index + 6 + i] = temp[i];
                        }
                        ba[index + 8] = 0;
                        ba[index + 9] = 0;
                        for (int i = 0; i < l; i++)
                        {
                            ba[index + header + i] = bat[i];
                        }
                        index2 += (int)l;
                    }
                    else
                    {
                        index2 += 0;
                    }

                }
            }

            return ba;
        }

        /// <summary>
        /// One-dimensional record decoder. An xsize of 0 or less is taken from bytes 0-3, and the
        /// element count may not exceed (length - 16) / 10.
        /// </summary>
        public static IDSData[] DecodeArrayDSData(byte[] ba, DSDataType data_type, int data_type1, int mode, int xsize)
        {

            if (ba == null || ba.Length < 16)
            {
                return null;
            }

            UInt32 ux = BitConverter.ToUInt32(ba, 0);
            if (xsize <= 0)
            {
                xsize = (int)ux;
            }
            UInt32 uy = BitConverter.ToUInt32(ba, 4);
            UInt32 uz = BitConverter.ToUInt32(ba, 8);

            IDSData t = null;

            int header = 10;

            long max_items = (ba.Length - 16) / header;
            if (xsize < 0 || xsize > max_items)
            {
                return null;
            }

            IDSData[] result = new IDSData[xsize];
            try
            {
                int index2 = 16;
                for (int x = 0; x < xsize; x++)
                {
                    {
                        // Record x starts at x * 10 + index2, where index2 is 16 plus the payload
                        // lengths already consumed.
                        int index = x * header + index2;
                        UInt32 l = BitConverter.ToUInt32(ba, index);
                        UInt16 mt = BitConverter.ToUInt16(ba, index + 4);
                        UInt16 mt2 = BitConverter.ToUInt16(ba, index + 6);
                        byte compress = ba[index + 8];
                        byte reserved = ba[index + 9];
                        if (l > 0 && mt > 0)
                        {

                            byte[] ba2 = new byte[l];
                            for (int i = 0; i < l; i++)
                            {
                                ba2[i] = ba[index + header + i];
                            }
                            ba2 = DSQJson.DecodeData(ba2, compress);

                            t = DSDataTools.CreateObj(mt, mt2);
                            t.FromBytes(ba2, reserved);


                            result[x] = t;

                            index2 += (int)(l);
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return result;

        }

        /// <summary>
        /// One-dimensional encoder that writes y and z counts of 1. xsize elements are read from
        /// data, so it must hold at least that many; null entries produce empty slots.
        /// </summary>
        public static byte[] EncodeArrayDSData(IList<IDSData> data, DSDataType data_type, int data_type1, int mode, int xsize)
        {
            if (data == null)
            {
                return null;
            }

            int ba_size = 0;
            IDSData t = null;
            byte[] bat = null;
            var ba2 = new byte[xsize][];

            for (int x = 0; x < xsize; x++)
            {
                t = data[x];
                if (t != null)
                {
                    bat = t.ToBytes();
                    ba2[x] = bat;
                    if (bat != null) ba_size += bat.Length;
                }
            }

            int header = 10;

            byte[] ba = new Byte[16 + xsize * header + ba_size];

            byte[] temp = BitConverter.GetBytes((uint)xsize);
            for (int i = 0; i < temp.Length; i++)
            {
                ba[i] = temp[i];
            }
            temp = BitConverter.GetBytes((uint)1);
            for (int i = 0; i < temp.Length; i++)
            {
                ba[i + 4] = temp[i];
            }
            temp = BitConverter.GetBytes((uint)1);
            for (int i = 0; i < temp.Length; i++)
            {
                ba[i + 8] = temp[i];
            }

            int index2 = 16;

            for (int x = 0; x < xsize; x++)
            {
                int index = x * header + index2;

                t = data[x];
                bat = ba2[x];

                if (bat != null)
                {
                    UInt32 l = (UInt32)bat.Length;
                    temp = BitConverter.GetBytes(l);
                    for (int i = 0; i < temp.Length; i++)
                    {
                        ba[index + i] = temp[i];
                    }
                    temp = BitConverter.GetBytes((UInt16)DSDataTools.GetDSDataType1ID(t));
                    for (int i = 0; i < temp.Length; i++)
                    {
                        ba[index + 4 + i] = temp[i];
                    }
                    temp = BitConverter.GetBytes((UInt16)DSDataTools.GetDSDataType2ID(t));
                    for (int i = 0; i < temp.Length; i++)
                    {
                        ba[index + 6 + i] = temp[i];
                    }
                    ba[index + 8] = 0;
                    ba[index + 9] = 0;
                    for (int i = 0; i < l; i++)
                    {
                        ba[index + header + i] = bat[i];
                    }
                    index2 += (int)l;
                }
                else
                {
                    index2 += 0;
                }

            }

            return ba;
        }




        #endregion

        #region String Convert
        /// <summary>
        /// Shortens s by keeping max_length - 2 characters and appending "..", so ("abcdefgh", 6)
        /// gives "abcd..". A string is returned unchanged only when it is at most max_length - 2
        /// long, so a 6-character string with max_length 6 still becomes "abcd..". With max_length
        /// below 2, Substring throws ArgumentOutOfRangeException for every string.
        /// </summary>
        public static string Substring(string s, int max_length)
        {
            if (s == null) return null;
            if (s.Length <= max_length - 2)
            {
                return s;
            }
            return s.Substring(0, max_length - 2) + "..";
        }

        /// <summary>
        /// Builds an unsigned 24-bit value from three bytes, least significant first, regardless of
        /// machine byte order. Bytes 01 02 03 give 1 + 2 * 256 + 3 * 65536 = 197121. The result
        /// lies in 0 to 16777215, and three bytes must exist from startIndex on, otherwise the
        /// array access throws.
        /// </summary>
        public static int ToUInt24(byte[] value, int startIndex)
        {
            return (value[startIndex + 0] + value[startIndex + 1] * 256 + value[startIndex + 2] * 256 * 256);
        }


        /// <summary>
        /// Returns a value from minValue up to but not including maxValue, using one shared Random
        /// created on the first call. If minValue is greater than maxValue, Next throws
        /// ArgumentOutOfRangeException. The seed uses only the low 16 bits of DSDateTime.NowTicks()
        /// plus RandomCount * 7, so at most 65536 different sequences are possible.
        /// </summary>
        public static int Random(int minValue, int maxValue)
        {
            if (RandomObj == null)
            {
                // RandomObj is never set back to null in this class, so the seed is computed only
                // when the first call finds it null.
                RandomObj = new Random((int)((DSDateTime.NowTicks() + (RandomCount++) * 7) & 0xFFFF));
            }

            return RandomObj.Next(minValue, maxValue);

        }
        /// <summary>
        /// Counter mixed into the seed; it is incremented each time a Random is created.
        /// </summary>
        static int RandomCount = 0;
        /// <summary>
        /// Shared generator, created lazily by Random and then kept.
        /// </summary>
        static Random RandomObj = null;


        /// <summary>
        /// Rounds to the nearest integer with Math.Round's default rule, which sends halves to the
        /// even neighbour: 2.5 gives 2, 3.5 gives 4 and -2.5 gives -2. Any exception gives 0.
        /// </summary>
        public static int ToRoundInt(double o)
        {
            int result = 0;
            try
            {
                result = (int)(Math.Round(o));
            }
            catch
            {
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// Adds 1 to the truncated value whenever o has a fraction: 2.1 gives 3 and 2.0 stays 2.
        /// Truncation is toward zero, so for negative fractions the result is one above the
        /// truncation; -2.5 gives -1.
        /// </summary>
        public static int ToRoundIntUp(double o)
        {
            if (o == (int)o)
            {
                return (int)o;
            }
            else
            {
                return (int)o + 1;
            }
        }

        /// <summary>
        /// Lenient conversion to int that returns default_value for null, empty or unparsable
        /// input. Boxed int, long, byte, bool and double are converted directly: long keeps its low
        /// 32 bits, double truncates toward zero and true is 1. Everything else is turned into a
        /// trimmed string and checked against a fixed set of boolean words and hex literals before
        /// int.TryParse.
        /// </summary>
        public static int ToInt(object o, int default_value = 0)
        {

            int t = default_value;

            if (o == null)
            {
                return default_value;
            }

            if (o is int) return ((int)o);
            if (o is int?) return ((int?)o).Value;

            if (o is long) return ((int)(long)o);
            if (o is long?) return ((int)(long?)o);


            if (o is byte) return ((byte)o);
            if (o is byte?) return ((byte?)o).Value;

            if (o is bool)
            {
                if ((bool)o)
                {
                    return (int)(1);
                }
                else
                {
                    return (int)(0);
                }
            }
            if (o is bool?)
            {
                if ((bool?)o == true)
                {
                    return (int)(1);
                }
                else
                {
                    return (int)(0);
                }
            }

            if (o is double) return ((int)(double)o);
            if (o is double?) return ((int)(double?)o);
            // Other boxed types, such as float, short or decimal, are formatted with the invariant
            // culture. So 2.5f becomes "2.5", reaches the decimal-point fallback below and gives
            // 2.
            string s = null;
            if (o is string)
            {
                s = (string)o;
            }
            else
            {
                s = Convert.ToString(o, CultureInfo.InvariantCulture) ?? "";
            }

            if (s == null || s.Length <= 0)
            {
                return default_value;
            }

            s = s.Trim();


            if (s == null || s.Length <= 0)
            {
                return default_value;
            }

            if (s == "0" || s == "0x0" || s == "0x00" || s == "false" || s == "False" || s == "FALSE" || s == "no" || s == "No" || s == "NO" || s == "N" || s == "F" || s == "n")
            {
                return 0;
            }
            else if (s == "true" || s == "True" || s == "TRUE" || s == "yes" || s == "Yes" || s == "YES" || s == "Y" || s == "T" || s == "y" || s == "0x01" || s == "1")
            {
                return 1;
            }
            else if (s == "0x02")
            {
                return 2;
            }
            else if (s == "0x03")
            {
                return 3;
            }
            else if (s == "0x04")
            {
                return 4;
            }
            else if (s == "0x05")
            {
                return 5;
            }
            else if (s == "0x06")
            {
                return 6;
            }
            else if (s == "0x07")
            {
                return 7;
            }
            else if (s == "0x08")
            {
                return 8;
            }
            else if (s == "0x09")
            {
                return 9;
            }
            else if (s == "0x0A")
            {
                return 10;
            }
            else if (s == "0x0B")
            {
                return 11;
            }
            else if (s == "0x0C")
            {
                return 12;
            }
            else if (s == "0x0D")
            {
                return 13;
            }
            else if (s == "0x0E")
            {
                return 14;
            }
            else if (s == "0x0F")
            {
                return 15;
            }
            else if (s == "0x1F")
            {
                return 16;
            }
            else if (s == "0xFF")
            {
                return 255;
            }

            // int.TryParse uses the current culture. When it fails and the string has a '.' after
            // its first character, the value is parsed as double and truncated, so "12.7" gives
            // 12. ".5", "abc", "3000000000" and hex forms not listed above, such as "0x10", give
            // default_value.
            try
            {
                if (!int.TryParse(s, out t))
                {
                    if (s.IndexOf('.') > 0)
                    {
                        t = (int)(ToDouble(s, default_value));
                    }
                    else
                    {
                        t = default_value;
                    }
                }
            }
            catch
            {
            }
            return t;
        }

        /// <summary>
        /// Long counterpart of ToInt with the same order of checks, where a boxed double truncates
        /// toward zero. Its token list lacks the single letters N, n and F and stops at "0x0F".
        /// Those strings go to long.TryParse and return default_value.
        /// </summary>
        public static long ToInt64(object o, long default_value = 0)
        {
            long t = default_value;

            if (o == null)
            {
                return default_value;
            }

            if (o is int) return ((int)o);
            if (o is int?) return ((int?)o).Value;

            if (o is long) return ((long)o);
            if (o is long?) return ((long?)o).Value;

            if (o is byte) return ((byte)o);
            if (o is byte?) return ((byte?)o).Value;

            if (o is bool)
            {
                if ((bool)o)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            if (o is bool?)
            {
                if ((bool?)o == true)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            if (o is double) return ((long)(double)o);
            if (o is double?) return ((long)(double?)o);

            string s = null;

            if (o is string)
            {
                s = (string)o;
            }
            else
            {
                s = Convert.ToString(o, CultureInfo.InvariantCulture) ?? "";
            }

            if (s == null || s.Length <= 0)
            {
                return default_value;
            }

            s = s.Trim();


            if (s == null || s.Length <= 0)
            {
                return default_value;
            }

            if (s == "0" || s == "0x0" || s == "0x00" || s == "false" || s == "False" || s == "FALSE" || s == "no" || s == "No" || s == "NO")
            {
                return 0;
            }
            else if (s == "true" || s == "True" || s == "TRUE" || s == "yes" || s == "Yes" || s == "YES" || s == "Y" || s == "T" || s == "y" || s == "0x01" || s == "1")
            {
                return 1;
            }
            else if (s == "0x02")
            {
                return 2;
            }
            else if (s == "0x03")
            {
                return 3;
            }
            else if (s == "0x04")
            {
                return 4;
            }
            else if (s == "0x05")
            {
                return 5;
            }
            else if (s == "0x06")
            {
                return 6;
            }
            else if (s == "0x07")
            {
                return 7;
            }
            else if (s == "0x08")
            {
                return 8;
            }
            else if (s == "0x09")
            {
                return 9;
            }
            else if (s == "0x0A")
            {
                return 10;
            }
            else if (s == "0x0B")
            {
                return 11;
            }
            else if (s == "0x0C")
            {
                return 12;
            }
            else if (s == "0x0D")
            {
                return 13;
            }
            else if (s == "0x0E")
            {
                return 14;
            }
            else if (s == "0x0F")
            {
                return 15;
            }

            try
            {
                if (!long.TryParse(s, out t))
                {
                    if (s.IndexOf('.') > 0)
                    {
                        // A string such as "12345678901.5" fails long.TryParse and comes here,
                        // giving 12345678901.
                        t = (long)(ToDouble(s, default_value));
                    }
                    else
                    {
                        t = default_value;
                    }
                }
            }
            catch
            {

            }
            return t;
        }

        /// <summary>
        /// Returns true only for values greater than zero, so negative ints and a byte of 0 give
        /// false. Boxed bools are returned as they are. Anything else goes through ToInt, so "yes"
        /// and "T" are true, "-1" and "abc" are false, and a double 0.4 truncates to 0 and is
        /// false.
        /// </summary>
        public static bool ToBool(object o)
        {
            if (o == null) return false;
            if (o is byte)
            {
                if ((byte)o > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (o is byte?)
            {
                if ((byte?)o > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (o is int)
            {
                if ((int)o > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (o is int?)
            {
                if ((int?)o > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (o is bool) return (bool)o;
            if (o is bool?) return (bool)((bool?)o);
            if (ToInt(o, 0) > 0)
            {
                return true;
            }
            return false;
        }

        static NumberFormatInfo numberFormatInfo = null;

        /// <summary>
        /// Lenient conversion to double. Boxed byte, int, long and double are returned directly.
        /// Any other object, including float and bool, is formatted with the invariant culture and
        /// parsed back. So 0.1f gives 0.1 rather than the float's exact binary value, and a boxed
        /// true becomes "True" and then 1. Strings are trimmed, and the usual boolean words map to
        /// 0 and 1.
        /// </summary>
        public static double ToDouble(object o, double default_value = 0.0)
        {

            double t = default_value;

            if (o == null)
            {
                return default_value;
            }

            if (o is byte) return ((byte)o);
            if (o is byte?) return ((byte?)o).Value;
            if (o is int) return ((int)o);
            if (o is int?) return ((int?)o).Value;
            if (o is long) return ((long)o);
            if (o is long?) return ((long?)o).Value;
            if (o is double?) return ((double?)o).Value;
            if (o is double) return (double)o;

            string s = null;

            if (o is string)
            {
                s = (string)o;
            }
            else
            {
                s = Convert.ToString(o, CultureInfo.InvariantCulture) ?? "";
            }

            if (s == null || s.Length <= 0)
            {
                return default_value;
            }

            s = s.Trim();


            if (s == null || s.Length <= 0)
            {
                return default_value;
            }

            if (s == "0" || s == "0x0" || s == "0x00" || s == "false" || s == "False" || s == "FALSE" || s == "no" || s == "No" || s == "NO")
            {
                return 0;
            }
            else if (s == "true" || s == "True" || s == "TRUE" || s == "yes" || s == "Yes" || s == "YES" || s == "Y" || s == "T" || s == "y" || s == "0x01" || s == "1")
            {
                return 1;
            }

            if (numberFormatInfo == null)
            {
                numberFormatInfo = new NumberFormatInfo();
                numberFormatInfo.NumberDecimalSeparator = ".";
            }

            try
            {
                // Parsing always uses '.' as decimal separator and accepts exponents and ','
                // thousands groups, whatever the current culture: "1,234.5" gives 1234.5 and "1e3"
                // gives 1000. A failed parse returns default_value.
                if (!double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, numberFormatInfo, out t))
                {
                    t = default_value;
                }
            }
            catch
            {

            }
            return t;
        }

        /// <summary>
        /// Returns the same instance when o is already a double[], so changes to the result affect
        /// the input. Any other list is copied.
        /// </summary>
        public static double[] ToDoubleArray(IList<double> o)
        {
            if (o == null)
            {
                return null;
            }
            if (o is double[] r1)
            {
                return r1;
            }
            var r = new double[o.Count];
            for (int i = 0; i < o.Count; i++)
            {
                r[i] = o[i];
            }
            return r;
        }

        public static double[][] ToDoubleJArray(IList<IList<double>> o)
        {
            if (o == null)
            {
                return null;
            }
            if (o is double[][] r1)
            {
                return r1;
            }
            var r = new double[o.Count][];
            for (int i = 0; i < o.Count; i++)
            {
                r[i] = ToDoubleArray(o[i]);
            }
            return r;
        }

        /// <summary>
        /// Transposes a jagged list: the result has one row per element of the first input row and
        /// one column per input row. Short or null input rows leave zeros, and entries beyond the
        /// first row's length are dropped, so [[1,2,3],[4,5]] gives [[1,4],[2,5],[3,0]]. An empty
        /// list or a null first row gives an empty array.
        /// </summary>
        public static double[][] ToDoubleJArrayT(IList<IList<double>> o)
        {
            if (o == null)
            {
                return null;
            }
            if (o.Count <= 0 || o[0] == null)
            {
                return new double[0][];
            }
            var r = new double[o[0].Count][];
            for (int i = 0; i < r.GetLength(0); i++)
            {
                r[i] = new double[o.Count];
                for (int j = 0; j < o.Count; j++)
                {
                    if (o[j] != null && o[j].Count > i)
                    {
                        r[i][j] = o[j][i];
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Copies a jagged list into a rectangular array as wide as the first row, so [[1,2],[3]]
        /// gives {{1,2},{3,0}} and longer rows are cut. A null first row throws
        /// NullReferenceException; later null rows give zeros.
        /// </summary>
        public static double[,] ToDoubleArray(IList<IList<double>> o)
        {
            if (o == null)
            {
                return null;
            }
            if (o.Count <= 0)
            {
                return new double[0, 0];
            }
            var r = new double[o.Count, o[0].Count];
            for (int i = 0; i < r.GetLength(0); i++)
            {
                var o2 = o[i];
                for (int j = 0; j < r.GetLength(1); j++)
                {
                    if (o2 != null && o2.Count > j)
                    {
                        r[i, j] = o2[j];
                    }
                }
            }
            return r;
        }

        public static double[,] ToDoubleArrayT(IList<IList<double>> o)
        {
            if (o == null)
            {
                return null;
            }
            if (o.Count <= 0)
            {
                return new double[0, 0];
            }
            var r = new double[o[0].Count, o.Count];
            for (int i = 0; i < r.GetLength(0); i++)
            {
                for (int j = 0; j < o.Count; j++)
                {
                    if (o[j] != null && o[j].Count > i)
                    {
                        r[i, j] = o[j][i];
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Copies element by element into aTo, in place, for as many positions as both lists have;
        /// extra positions in aTo keep their values. With check_if_nan set, NaN, both infinities,
        /// double.MaxValue and the value -99999990.0 are stored as 0. If the same list is passed
        /// twice it is returned at once, and no replacement takes place.
        /// </summary>
        public static IList<double> CopyArrayTo(IList<double> aFrom, IList<double> aTo, bool check_if_nan = false)
        {
            if (aFrom == null || aTo == null)
            {
                return null;
            }
            if (aFrom == aTo) return aFrom;
            double t = 0;


            for (int i = 0; i < aTo.Count; i++)
            {
                if (i >= aFrom.Count)
                {
                    break;
                }
                t = aFrom[i];

                if (check_if_nan)
                {
                    if (t == double.MaxValue || double.IsNaN(t) || double.IsInfinity(t) || t == -99999990.0)
                    {
                        t = 0.0;
                    }
                }

                aTo[i] = t;
            }
            return aTo;
        }

        /// <summary>
        /// Pairs re[j] with im[j] into Complex values, and a null im gives zero imaginary parts. A
        /// size of -1 means re.Count. A larger size, or an im shorter than size, throws from the
        /// list indexer.
        /// </summary>
        public static Complex[] ToComplexArray(IList<double> re, IList<double> im = null, int size = -1)
        {
            if (re == null)
            {
                return null;
            }
            if (size == -1) size = re.Count;

            var a = new Complex[size];

            double r = 0;
            double i = 0;
            for (int j = 0; j < size; j++)
            {
                r = re[j];
                if (im != null)
                {
                    i = im[j];
                }
                a[j] = new Complex(r, i);
            }

            return a;

        }

        /// <summary>
        /// Writes one component of each complex value into aTo: mode 1 the real part, 2 the
        /// imaginary part, 3 the magnitude and 4 the phase in radians, between -pi and pi. Any
        /// other mode leaves aTo as it was. aFrom must have at least aTo.Count elements.
        /// </summary>
        public static IList<double> CopyComplexTo(IList<Complex> aFrom, int mode, IList<double> aTo)
        {
            if (aFrom == null || aTo == null)
            {
                return null;
            }
            for (int j = 0; j < aTo.Count; j++)
            {
                if (mode == 1)
                {
                    aTo[j] = aFrom[j].Real;
                }
                else if (mode == 2)
                {
                    aTo[j] = aFrom[j].Imaginary;
                }
                else if (mode == 3)
                {
                    aTo[j] = aFrom[j].Magnitude;
                }
                else if (mode == 4)
                {
                    aTo[j] = aFrom[j].Phase;
                }
            }

            return aTo;
        }

        /// <summary>
        /// Boxed int and long count as integers. Any other value counts when it prints the same way
        /// as its ToInt64 conversion. So "42" and a double 3.0 are true, while "42.0", " 42" and
        /// "true" are false because their text differs from "42" and "1". A boxed byte or short
        /// prints like its long value and is also true.
        /// </summary>
        public static bool IsInt(object o)
        {

            if (o == null)
            {
                return false;
            }

            if (o is int) return true;
            if (o is int?) return true;

            if (o is long) return true;
            if (o is long?) return true;

            string s1 = GetString(ToInt64(o, 0));
            string s2 = GetString(o);
            if (s1 == s2) return true;
            return false;
        }

        /// <summary>
        /// Checks only the boxed type. All built-in integer and floating types except sbyte and
        /// decimal return true, while strings return false even when they hold digits.
        /// </summary>
        public static bool IsNumber(object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o is int) return true;
            if (o is int?) return true;

            if (o is long) return true;
            if (o is long?) return true;

            if (o is float) return true;
            if (o is float?) return true;

            if (o is double) return true;
            if (o is double?) return true;

            if (o is byte) return true;
            if (o is short) return true;
            if (o is int) return true;
            if (o is long) return true;
            if (o is ushort) return true;
            if (o is uint) return true;
            if (o is ulong) return true;


            if (o is double) return true;
            return false;
        }

        /// <summary>
        /// True when any character is above 255, outside what one Latin-1 byte can hold. A null
        /// input makes Any throw ArgumentNullException.
        /// </summary>
        public static bool IsUnicode(string input)
        {
            return input.Any(c => c > 255);
        }
        
        
        
        /// <summary>
        /// Converts values to text, in a culture-independent form for the types it knows. Bools
        /// become lowercase "true" or "false", and doubles use '.' with no group separators, so
        /// 1234.5 gives "1234.5". String arrays are joined with CRLF, numeric lists with commas,
        /// char arrays become a string, and byte arrays are decoded as UTF-8 up to the first NUL.
        /// Everything else uses its own ToString, and null gives null.
        /// </summary>
        public static string GetString(object o)
        {

            if (o == null)
            {
                return null;
            }

            if (o is bool || o is bool?)
            {
                if ((bool)o)
                {
                    return "true";
                }
                else
                {
                    return "false";
                }
            }

            if (o is double?)
            {
                if (numberFormatInfo == null)
                {
                    numberFormatInfo = new NumberFormatInfo();
                    numberFormatInfo.NumberDecimalSeparator = ".";
                }
                return Convert.ToString(((double?)o).Value, numberFormatInfo);
            }
            if (o is double)
            {
                if (numberFormatInfo == null)
                {
                    numberFormatInfo = new NumberFormatInfo();
                    numberFormatInfo.NumberDecimalSeparator = ".";
                }
                return Convert.ToString((double)o, numberFormatInfo);
            }
            if (o is string)
            {
                return (string)o;
            }
            if (o is string[] s)
            {
                DSStringBuilder sb = new DSStringBuilder();
                for (int i = 0; i < s.Length; i++)
                {
                    if (i > 0) sb += "\r\n";
                    sb += s[i];
                }
                return (string)sb;
            }
            // Empty numeric lists give null here rather than an empty string, because
            // GetCommaString returns null for them.
            if (o is IList<double>)
            {
                return (GetCommaString((IList<double>)o));
            }
            if (o is IList<float>)
            {
                return (GetCommaString((IList<float>)o));
            }
            if (o is IList<int>)
            {
                return (GetCommaString((IList<int>)o));
            }
            if (o is IList<long>)
            {
                return (GetCommaString((IList<long>)o));
            }
            if (o is char[] c)
            {
                return new string(c);
            }
            if (o is byte[] b)
            {
                return (GetUTF8String(b));
            }
            return o?.ToString() ?? "";
        }

        /// <summary>
        /// Joins values with ',' and no spaces, so {1, 2, 3} gives "1,2,3". A null or empty list
        /// gives null.
        /// </summary>
        public static string GetCommaString(IList<int> a)
        {
            if (a == null || a.Count <= 0) return null;
            DSStringBuilder sb = new DSStringBuilder();
            for (int i = 0; i < a.Count; i++)
            {
                if (i > 0) sb += ",";
                sb += a[i].ToString();
            }
            return (string)sb;
        }

        public static string GetCommaString(IList<long> a)
        {
            if (a == null || a.Count <= 0) return null;
            DSStringBuilder sb = new DSStringBuilder();
            for (int i = 0; i < a.Count; i++)
            {
                if (i > 0) sb += ",";
                sb += a[i].ToString();
            }
            return (string)sb;
        }

        public static string GetCommaString(IList<byte> a)
        {
            if (a == null || a.Count <= 0) return null;
            DSStringBuilder sb = new DSStringBuilder();
            for (int i = 0; i < a.Count; i++)
            {
                if (i > 0) sb += ",";
                sb += a[i].ToString();
            }
            return (string)sb;
        }


        /// <summary>
        /// Each double is written through GetString, so {1.5, 2} gives "1.5,2" whatever the current
        /// culture.
        /// </summary>
        public static string GetCommaString(IList<double> a, int from = 0, int lenght = -1)
        {
            if (a == null || a.Count <= 0) return null;

            if (lenght == -1) lenght = a.Count;

            DSStringBuilder sb = new DSStringBuilder();
            for (int i = 0; i < a.Count; i++)
            {
                if (i > 0) sb += ",";
                sb += GetString(a[i]);
            }
            return (string)sb;
        }
        /// <summary>
        /// Each float is boxed and passed to GetString, which has no float branch, so it is
        /// formatted by float.ToString with the current culture.
        /// </summary>
        public static string GetCommaString(IList<float> a)
        {
            if (a == null || a.Count <= 0) return null;
            DSStringBuilder sb = new DSStringBuilder();
            for (int i = 0; i < a.Count; i++)
            {
                if (i > 0) sb += ",";
                sb += GetString(a[i]);
            }
            return (string)sb;
        }

        /// <summary>
        /// Elements are passed to GetString one by one, so bools become "true" or "false" and
        /// doubles use '.'.
        /// </summary>
        public static string GetCommaString(DSArrayList a)
        {
            if (a == null || a.Count <= 0) return null;
            DSStringBuilder sb = new DSStringBuilder();
            for (int i = 0; i < a.Count; i++)
            {
                if (i > 0) sb += ",";
                sb += GetString(a[i]);
            }
            return (string)sb;
        }

        public static string GetCommaString(DSArrayListInt a)
        {
            if (a == null || a.Count <= 0) return null;
            DSStringBuilder sb = new DSStringBuilder();
            for (int i = 0; i < a.Count; i++)
            {
                if (i > 0) sb += ",";
                sb += a[i].ToString();
            }
            return (string)sb;
        }
        /// <summary>
        /// Wrapper over Regex.Replace. Replacements can refer to groups as $1, and an invalid
        /// pattern throws ArgumentException.
        /// </summary>
        public static string PregReplace(string input, string pattern, string replacements)
        {
            return Regex.Replace(input, pattern, replacements);
        }
        /// <summary>
        /// Applies each pattern and replacement pair in order to the output of the previous one, so
        /// a later pattern can match text that an earlier replacement produced. Arrays of unequal
        /// length throw before anything is replaced.
        /// </summary>
        public static string PregReplace(string input, string[] pattern, string[] replacements)
        {
            if (replacements.Length != pattern.Length)
            {
                throw new ArgumentException("Replacement and Pattern Arrays must be balanced");
            }

            for (int i = 0; i < pattern.Length; i++)
            {
                input = Regex.Replace(input, pattern[i], replacements[i]);
            }
            return input;
        }

        /// <summary>
        /// Formats a number of seconds as days, hours, minutes, seconds and milliseconds, leaving
        /// out parts that are zero. Seconds appear only when the total is under 1800 s, and
        /// milliseconds only under 5 s. So 90061 gives "1 day 1 h 1 min" and 3.25 gives "3 sec 250
        /// ms". A total of 0 gives "0", and a negative total gives an empty string.
        /// </summary>
        public static string DurationToString(double durationInSec)
        {
            string ts = "";

            double durInSec = durationInSec;

            // durationInSecX keeps the original total, because the precision limits below are
            // decided on it while durInSec shrinks part by part.
            double durationInSecX = durInSec;

            // Days come from dividing the remaining seconds by 86400, and the singular "day" is
            // used only for exactly one day.
            if ((int)(durInSec / (60 * 60 * 24)) > 0)
            {
                if (ts != "") ts += " ";
                int d = (int)(durInSec / (60 * 60 * 24));
                if (d == 1)
                {
                    ts += ((int)(d)).ToString() + " day";
                }
                else
                {
                    ts += ((int)(d)).ToString() + " days";
                }
                durInSec -= d * (60.0 * 60.0 * 24.0);
            }
            if ((int)(durInSec / (60 * 60)) > 0)
            {
                if (ts != "") ts += " ";
                int h = (int)(durInSec / (60 * 60));
                ts += ((int)(h)).ToString() + " h";
                durInSec -= h * (60.0 * 60.0);
            }
            if ((int)(durInSec / 60) > 0)
            {
                if (ts != "") ts += " ";
                int m = (int)(durInSec / 60);
                ts += ((int)(m)).ToString() + " min";
                durInSec -= m * 60.0;
            }
            if (durInSec > 0 && durationInSecX < 3600 / 2)
            {
                if (ts != "") ts += " ";
                // The seconds part is printed whenever a remainder is left, even below one second,
                // so 0.5 gives "0 sec 500 ms".
                int s = (int)(durInSec);
                ts += ((int)(s)).ToString() + " sec";
                durInSec -= (s);
            }
            if (durInSec > 0 && durationInSecX < 5.0)
            {
                if (ts != "") ts += " ";
                int ms = (int)(durInSec * 1000);
                ts += ((int)(ms)).ToString() + " ms";
                durInSec -= ms / 1000.0;
            }

            if (durationInSecX == 0) ts += "0";

            return ts;
        }

        /// <summary>
        /// Rounds d to fewer decimals as its magnitude grows: none above 10000, one above 1000, two
        /// above 100, three above 1, four above 0.1, five above 0.01, six above 0.0001, seven above
        /// 0.00001, otherwise eight. minDecimalDigits skips the coarser steps, so 12345.678 gives
        /// "12346" with 0 and "12345.68" with 2. The text comes from GetString, so '.' is the
        /// separator and trailing zeros vanish.
        /// </summary>
        public static string GetStringAutoRound(double d, int minDecimalDigits = 0)
        {
            double ad = Math.Abs(d);
            if (ad > 10000 && minDecimalDigits <= 0) return GetString(Math.Round(d, 0));
            if (ad > 1000 && minDecimalDigits <= 1) return GetString(Math.Round(d, 1));
            if (ad > 100 && minDecimalDigits <= 2) return GetString(Math.Round(d, 2));
            if (ad > 10 && minDecimalDigits <= 3) return GetString(Math.Round(d, 3));
            if (ad > 1 && minDecimalDigits <= 3) return GetString(Math.Round(d, 3));
            if (ad > 0.1 && minDecimalDigits <= 4) return GetString(Math.Round(d, 4));
            if (ad > 0.01 && minDecimalDigits <= 5) return GetString(Math.Round(d, 5));
            if (ad > 0.001 && minDecimalDigits <= 6) return GetString(Math.Round(d, 6));
            if (ad > 0.0001 && minDecimalDigits <= 6) return GetString(Math.Round(d, 6));
            if (ad > 0.00001 && minDecimalDigits <= 7) return GetString(Math.Round(d, 7));
            // Below 0.00001, or when minDecimalDigits is larger than every step that matched, at
            // least eight decimals are used. Math.Round accepts at most 15 and throws above that.
            if (minDecimalDigits < 8) minDecimalDigits = 8;
            return GetString(Math.Round(d, minDecimalDigits));
        }
        #endregion

        /// <summary>
        /// Gzips the UTF-8 bytes of input and returns them as Base64, leaving the ref parameter
        /// unchanged. A null input throws from the UTF-8 encoder, because that call is outside
        /// Compress's error handling.
        /// </summary>
        public static string CompressString(ref string input)
        {
            var compressed = Compress(StringToUTF8ByteArray(input));
            return compressed == null ? null : Convert.ToBase64String(compressed);
        }

        /// <summary>
        /// Reverses CompressString. Invalid Base64 returns null. Data that is not gzip makes
        /// DeCompress return null, which GetUTF8String also passes on as null. The decoded text
        /// stops at the first NUL character.
        /// </summary>
        public static string DeCompressString(ref string input)
        {
            try
            {
                return GetUTF8String(DeCompress(Convert.FromBase64String(input)));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gzipped UTF-8 bytes without Base64; the two overloads differ only in passing input by
        /// ref.
        /// </summary>
        public static byte[] CompressStringB(ref string input)
        {
            return Compress(StringToUTF8ByteArray(input));
        }
        public static byte[] CompressStringB(string input)
        {
            return Compress(StringToUTF8ByteArray(input));
        }
        /// <summary>
        /// Compresses any object: byte arrays as they are, strings as UTF-8, and anything else
        /// through its ToString, with null becoming an empty string. Char arrays are narrowed to
        /// one byte per char, keeping only the low 8 bits, so 'é' (U+00E9) becomes 0xE9 and '€'
        /// (U+20AC) becomes 0xAC.
        /// </summary>
        public static byte[] CompressObjecB(object input)
        {
            if (input is byte[] b1)
            {
                return (Compress(b1));
            }
            if (input is char[] b2)
            {
                var b = new byte[b2.Length];
                for (int i = 0; i < b2.Length; i++)
                {
                    b[i] = (byte)b2[i];
                }
                return (Compress(b));
            }
            if (input is string s)
            {
                return (Compress(StringToUTF8ByteArray(s)));
            }
            return (Compress(StringToUTF8ByteArray(input?.ToString() ?? "")));

        }



        /// <summary>
        /// Gunzips and decodes as UTF-8 up to the first NUL. It returns null when decompression
        /// fails, including for a null input.
        /// </summary>
        public static string DeCompressStringB(byte[] input)
        {
            return GetUTF8String(DeCompress(input));
        }




        #region Compress



        /// <summary>
        /// Gzips a byte array in memory. Any exception, including one from a null input, is caught
        /// and gives null.
        /// </summary>
        public static byte[] Compress(byte[] bytData)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var gzs = new GZipStream(ms,
                            CompressionMode.Compress))
                    {
                        gzs.Write(bytData, 0, bytData.Length);
                        // The gzip stream must be closed before ToArray, because closing is what
                        // flushes the last compressed block and the gzip trailer into ms. Closing
                        // it also closes ms, but MemoryStream.ToArray still returns the contents
                        // of a closed stream.
                        gzs.Close();
                        gzs.Dispose();
                        // Clearing the parameter affects only this method's copy of the reference;
                        // the caller's array is untouched.
                        bytData = null;
                        return ms.ToArray();
                    }
                }
            }
            catch
            {
                return null;
            }
        }




        #endregion
        #region DeCompress

        /// <summary>
        /// Inflates gzip data into a new array. Input that is not valid gzip, or a null input, is
        /// caught and gives null.
        /// </summary>
        public static byte[] DeCompress(byte[] bytInput)
        {
            try
            {
                byte[] writeData = new byte[4096];

                using (var gzs = new GZipStream(
                    new MemoryStream(bytInput),
                            CompressionMode.Decompress))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // CopyTo reads until the end of the gzip data, so the output size does not
                        // have to be known in advance.
                        gzs.CopyTo(ms);
                        gzs.Close();
                        gzs.Dispose();
                        return ms.ToArray();
                    }
                }
            }
            catch
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Parses a query-style string into a DSHashtable. Pairs are split on '&amp;', and each
        /// pair on its first '=' only, so "a=1&amp;b=x=y&amp;c" gives a = "1" and b = "x=y". "c"
        /// has no '=' and is skipped, as are empty pieces. Values are not URL-decoded, and a key
        /// that appears twice is assigned again through the indexer. Null or empty input gives null
        /// rather than an empty table.
        /// </summary>
        public static DSHashtable GetHashtable(string s)
        {
            if (s == null || s == "") return null;
            DSHashtable list = new DSHashtable();

            string[] a = s.Split('&');
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] == null || a[i] == "")
                {

                }
                else
                {
                    string[] b = a[i].Split(new char[] { '=' }, 2);
                    if (b.Length > 1)
                    {
                        list[b[0]] = b[1];
                    }
                }
            }

            return list;
        }



        /// <summary>
        /// Decodes count bytes from index as UTF-8 and cuts the result at the first NUL character,
        /// so bytes 41 42 00 43 give "AB". A null or empty array gives an empty string, not null. A
        /// count of -1 means characters.Length bytes, so with a non-zero index the range runs past
        /// the end and GetString throws.
        /// </summary>
        public static string UTF8ByteArrayToString(byte[] characters, long index=0, long count = -1)
        {
            if (characters == null || characters.Length == 0)
            {
                return "";
            }

            UTF8Encoding encoding = new UTF8Encoding();

            if (count == -1) count = characters.Length;

            string constructedString = encoding.GetString(characters, (int)index, (int)count);


            if (constructedString != null)
            {
                for (int i = 0; i < constructedString.Length; i++)
                {
                    if (constructedString[i] == 0 || constructedString[i] == '\0')
                    {
                        if (i == 0)
                        {
                            constructedString = "";
                        }
                        else
                        {
                            constructedString = constructedString.Substring(0, i);
                        }
                        break;
                    }
                }
            }


            return (constructedString);
        }

        /// <summary>
        /// A null string throws ArgumentNullException from GetBytes.
        /// </summary>
        public static byte[] StringToUTF8ByteArray(string xmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(xmlString);
        }

        /// <summary>
        /// Characters outside 7-bit ASCII are replaced by '?'.
        /// </summary>
        public static byte[] StringToASCIIByteArray(string xmlString)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(xmlString);
        }

        #region GetBytes

        /// <summary>
        /// With check_for_zero, the text ends at the first zero byte, so the bytes of "AB\0CD" give
        /// "AB". Without it, the overload below removes only trailing zeros, so the inner zero is
        /// kept as a NUL character.
        /// </summary>
        public static string GetASCIIString(byte[] bytes, bool check_for_zero = false)
        {
            if (bytes == null) return null;
            int len = bytes.Length;
            if(len>0 && check_for_zero)
            {
                for (int i = 0; i < len; i++)
                {
                    if (bytes[i] == 0)
                    {
                        len = i;
                        break;
                    }
                }
            }
            return GetASCIIString(bytes, 0, len);
        }

        /// <summary>
        /// Strips trailing zero bytes from the range, so a buffer of all zeros gives "". A count of
        /// 0 gives "", and a negative count gives null. Bytes above 0x7F decode as '?', and a range
        /// past the end of the array throws.
        /// </summary>
        public static string GetASCIIString(byte[] bytes, long index, long count, bool check_for_zero = true)
        {
            if (bytes == null) return null;
            if (count < 0) return null;
            if (count == 0) return "";

            while (bytes[index + count - 1] == 0)
            {
                count--;
                if (count == 0) return "";
            }

            return System.Text.Encoding.ASCII.GetString(bytes, (int)index, (int)count);
        }

        /// <summary>
        /// Null stays null here, whereas the index and count overload returns "" for an empty
        /// array.
        /// </summary>
        public static string GetUTF8String(byte[] bytes)
        {
            if (bytes == null) return null;
            return GetUTF8String(bytes, 0, bytes.Length);
        }

        public static string GetUTF8String(byte[] bytes, long index, long count)
        {
            return UTF8ByteArrayToString(bytes, index, count);
        }

        /// <summary>
        /// A byte[] is returned as the same instance; other lists are copied into a new array.
        /// </summary>
        public static byte[] GetByteArray(IList<byte> data)
        {
            if (data == null) return null;
            if (data is byte[] b) return b;
            var result = new byte[data.Count];
            data.CopyTo(result, 0);
            return result;
        }

        #endregion


        /// <summary>
        /// Writes each byte as two uppercase hex digits with no separators, so {0x3C, 0x0A} gives
        /// "3C0A". A null array throws NullReferenceException.
        /// </summary>
        public static string ByteToHexString(byte[] bytes)
        {
            char[] c = new char[bytes.Length * 2];
            {
                int b;
                for (int i = 0; i < bytes.Length; i++)
                {
                    b = bytes[i] >> 4;
                    // Chooses the digit without branching. For a nibble b of 10 or more, b - 10 is
                    // non-negative, the arithmetic shift gives 0 and the character is 55 + b, 'A'
                    // to 'F'. Below 10 the shift gives -1, the mask keeps -7 and the character is
                    // 48 + b, '0' to '9'. For 0x3C the high nibble 3 gives 55 + 3 - 7 = 51, '3',
                    // and the low nibble 12 gives 67, 'C'.
                    c[i * 2] = (char)(55 + b + (((b - 10) >> 31) & -7));
                    b = bytes[i] & 0xF;
                    c[i * 2 + 1] = (char)(55 + b + (((b - 10) >> 31) & -7));
                }
                return new String(c);
            }
        }

        /// <summary>
        /// Uppercase hex without a prefix. Negative values print their two's complement, so -1
        /// gives "FFFFFFFF".
        /// </summary>
        public static string ToHexStr(int v)
        {
            return v.ToString("X");
        }

        /// <summary>
        /// Parses hex with an optional 0x or 0X prefix, which int.Parse with HexNumber would
        /// reject. Eight digits can give negative values ("FFFFFFFF" is -1). More digits throw
        /// OverflowException, non-hex text throws FormatException, and null throws from StartsWith.
        /// </summary>
        public static int FromHex(string hex_str)
        {
            if (hex_str.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hex_str = hex_str.Substring(2);
            }

            return int.Parse(hex_str, System.Globalization.NumberStyles.HexNumber);
        }

        #region HTML Encode/Decode

        /// <summary>
        /// WebUtility encodes spaces as '+', and UrlDecode turns '+' back into a space.
        /// </summary>
        public static string UrlEncode(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public static string UrlDecode(string s)
        {
            return WebUtility.UrlDecode(s);
        }

        /// <summary>
        /// Escapes '&amp;' and '=' into doubled-character tokens: '=' becomes "##" and '&amp;'
        /// becomes "||", so "a=b&amp;c" gives "a##b||c". Existing tokens are first shifted one
        /// level deeper, deepest level first: "~~" to "~1~", "^^" to "^1^", "||" to "~~", "##" to
        /// "^^". Because of that order, tokens a step produces are not rewritten by the steps after
        /// it, and "a##b" is stored as "a^^b". Null gives null.
        /// </summary>
        public static string QStrEncode(string s)
        {

            return s?.Replace("~~", "~1~")?.Replace("^^", "^1^")?.Replace("||", "~~")?.Replace("##", "^^")?.Replace("&", "||")?.Replace("=", "##");
        }

        /// <summary>
        /// Undoes QStrEncode by applying the inverse replacements in reverse order, turning "##"
        /// and "||" back into '=' and '&amp;' first. So "a##b||c" returns "a=b&amp;c", and "a^^b"
        /// returns "a##b".
        /// </summary>
        public static string QStrDecode(string s)
        {
            return s?.Replace("##", "=")?.Replace("||", "&")?.Replace("^^", "##")?.Replace("~~", "||")?.Replace("^1^", "^^")?.Replace("~1~", "~~");
        }

        #endregion

        #region HELPERS  

        /// <summary>
        /// Only null and "" count as empty; whitespace does not.
        /// </summary>
        public static bool IsEmpty(string s)
        {
            if (s == null || s == "")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Negation of IsEmpty, so a string of spaces is not empty.
        /// </summary>
        public static bool IsNotEmpty(string s)
        {
            if (s == null || s == "")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null list counts as zero elements.
        /// </summary>
        public static int GetCount(ArrayList s)
        {
            if (s == null) return 0;
            return s.Count;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Replaces every occurrence of pattern, ignoring case. Matches are found in upper-cased
        /// copies (current culture), and their positions are used to copy from the original, which
        /// relies on ToUpper keeping the string length. The buffer is sized for at most
        /// original.Length / pattern.Length matches. ReplaceEx("Hello HELLO", "hello", "hi") finds
        /// matches at 0 and 6 and returns "hi hi". With no match the original instance is returned,
        /// and an empty pattern throws DivideByZeroException.
        /// </summary>
        public static string ReplaceEx(string original, string pattern, string replacement)
        {
            int count = 0, position0 = 0, position1;
            string upperString = original.ToUpper();
            string upperPattern = pattern.ToUpper();
            int inc = (original.Length / pattern.Length) * (replacement.Length - pattern.Length);
            char[] chars = new char[original.Length + Math.Max(0, inc)];
            while ((position1 = upperString.IndexOf(upperPattern, position0)) != -1)
            {
                for (int i = position0; i < position1; ++i) chars[count++] = original[i];
                for (int i = 0; i < replacement.Length; ++i) chars[count++] = replacement[i];
                position0 = position1 + pattern.Length;
            }
            // position0 stays 0 only when nothing matched, because every match moves it past a
            // non-empty pattern.
            if (position0 == 0) return original;
            for (int i = position0; i < original.Length; ++i) chars[count++] = original[i];
            return new string(chars, 0, count);
        }
        #endregion

        /// <summary>
        /// Returns at most count leading characters. Null gives an empty string, and a negative
        /// count throws ArgumentOutOfRangeException.
        /// </summary>
        public static string SubStringLeft(string s, int count)
        {
            if (s != null)
            {
                return s.Substring(0, Math.Min(s.Length, count));
            }
            return string.Empty;
        }

        /// <summary>
        /// Salt for the key derivation, taken as the ASCII bytes of a fixed string. Encryption and
        /// decryption must use the same salt, so changing it makes earlier ciphertexts
        /// undecryptable.
        /// </summary>
        static byte[] _crypto_salt_key = Encoding.ASCII.GetBytes("<CRYPTO_SALT>");
        /// <summary>
        /// Secret used whenever the caller passes a null or empty sharedSecret; changing it also
        /// breaks decryption of earlier output made with it.
        /// </summary>
        static string _crypto_default_key = "<CRYPTO_DEFAULT_KEY>";

        /// <summary>
        /// Encrypts text with AES and returns Base64 of a 4-byte IV length, the IV and the
        /// ciphertext; null or empty text is returned unchanged. The key is derived from
        /// sharedSecret, or the default key, and the fixed salt with Rfc2898DeriveBytes, which with
        /// this constructor uses PBKDF2 with HMAC-SHA1 and 1000 iterations. Aes.Create makes a new
        /// random IV on every call, so the same text encrypts differently each time. Exceptions are
        /// not caught here.
        /// </summary>
        public static string EncryptStringAES(string plainText, string sharedSecret=null)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            if (string.IsNullOrEmpty(sharedSecret))
            {
                sharedSecret = _crypto_default_key;
            }

            string outStr = null;

            Aes aesAlg = null;

            try
            {



                // generate the key from the shared secret and the salt

                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _crypto_salt_key);



                // Create an Aes object

                aesAlg = Aes.Create();

                // The key length follows the algorithm's default KeySize, 256 bits for Aes.Create,
                // so 32 bytes are derived. DecryptStringAES derives the same bytes from the same
                // secret and salt.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);



                // Create an encryptor to perform the stream transform.

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);



                // Create the streams used for encryption.

                using (MemoryStream msEncrypt = new MemoryStream())

                {

                    // prepend the IV

                    msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));

                    // The layout written here is what ReadByteArray expects: the IV length as a
                    // 4-byte int in machine byte order, then the IV bytes, then the encrypted
                    // text.
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);

                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))

                    {

                        // StreamWriter encodes the text as UTF-8 without a byte order mark.
                        // Leaving the using blocks flushes the writer and lets the CryptoStream
                        // write the final padded block.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))

                        {

                            //Write all data to the stream.

                            swEncrypt.Write(plainText);

                        }

                    }

                    // Read only after both using blocks have ended, so the final block is
                    // included. Disposing the CryptoStream has also closed msEncrypt, but ToArray
                    // still works on a closed MemoryStream.
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());

                }

            }
            finally
            {
                // Clear the Aes object.

                if (aesAlg != null) aesAlg.Dispose();

            }



            // Return the encrypted bytes from the memory stream.

            return outStr;



        }



        /// <summary>
        /// Reverses EncryptStringAES with the same secret rules: null or empty input is returned
        /// unchanged, and a null or empty secret means the default key. Invalid Base64, a malformed
        /// IV prefix or a padding error from a wrong key all make it return null.
        /// </summary>
        public static string DecryptStringAES(string cipherText, string sharedSecret=null)

        {

            // Check arguments.



            if (string.IsNullOrEmpty(cipherText))

            {

                return cipherText;

            }

            if (string.IsNullOrEmpty(sharedSecret))
            {
                sharedSecret = _crypto_default_key;
            }


            // Declare the Aes object

            // used to decrypt the data.

            Aes aesAlg = null;



            // Declare the string used to hold

            // the decrypted text.

            string plaintext = null;



            try

            {

                // generate the key from the shared secret and the salt

                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _crypto_salt_key);



                // Create the streams used for decryption.

                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))

                {

                    // Create an Aes object

                    aesAlg = Aes.Create();

                    // The key must be derived exactly as in EncryptStringAES, with the same
                    // secret, salt and length, otherwise decryption fails or yields different
                    // text.
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

                    // Reading the IV moves msDecrypt past the length prefix and the IV, so the
                    // CryptoStream below starts at the first ciphertext byte.
                    aesAlg.IV = ReadByteArray(msDecrypt);

                    // Create a decrytor

                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))

                    {

                        // StreamReader decodes the plaintext as UTF-8 by default, matching the
                        // writer in EncryptStringAES.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))

                        {

                            // Read the decrypted bytes from the decrypting stream

                            // and place them in a string.

                            plaintext = srDecrypt.ReadToEnd();

                        }

                    }

                }

            }catch(Exception)
            {
                // Every failure, including a CryptographicException from bad padding, gives null
                // instead of an exception.
                return null;
            }
            finally

            {

                // Clear the Aes object.

                if (aesAlg != null) aesAlg.Dispose();

            }



            return plaintext;

        }



        /// <summary>
        /// Reads a length-prefixed byte array: a 4-byte int in machine byte order, then that many
        /// bytes. The length must lie between 0 and the number of bytes left in the stream, which
        /// needs a seekable stream for Length and Position. Each read must return the full count in
        /// one call, otherwise an exception is thrown.
        /// </summary>
        static byte[] ReadByteArray(Stream s)

        {

            byte[] rawLength = new byte[sizeof(int)];

            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)

            {

                throw new Exception("Stream did not contain properly formatted byte array");

            }



            int length = BitConverter.ToInt32(rawLength, 0);

            // Checking against the remaining length keeps a corrupted prefix from allocating a
            // buffer larger than the data that follows.
            if (length < 0 || length > s.Length - s.Position)

            {

                throw new Exception("Stream did not contain properly formatted byte array");

            }

            byte[] buffer = new byte[length];

            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)

            {

                throw new Exception("Did not read byte array properly");

            }



            return buffer;

        }
    }

}
