/*
 * Converts typed values (a double, an int, a byte, 1D and 2D arrays of doubles or bytes, video
 * frames and JSON tables) to and from bytes, and makes empty instances from a pair of type IDs. A
 * reader passes the two IDs to CreateObj and then calls FromBytes on the new object. FromBytes
 * returns the same object, so the calls chain. A writer reads DSDataType1ID and DSDataType2ID,
 * then ToBytes. Every class builds its table form through DSDataBytes, which wraps ToBytes in
 * Base64 and feeds it back through FromBytes, so each class's byte layout is also its table
 * layout.
 */
using System;
using System.Text;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// Creates IDSData objects by their type IDs, as stored before each item in a byte stream.
    /// </summary>
    public static class DSDataTools
    {
        /// <summary>
        /// The empty object for the IDs (DSDataType in data_type1_id, the variant in data_type2_id);
        /// unknown IDs give null.
        /// </summary>
        public static IDSData CreateObj(int data_type1_id, int data_type2_id)
        {
            // The int is cast without a check, so an ID that matches no case falls through to the
            // null at the end.
            switch ((DSDataType)data_type1_id)
            {
                case DSDataType.Double64: return new DSDataDouble();
                case DSDataType.Int32: return new DSDataInt();
                case DSDataType.Byte: return new DSDataByte();
                case DSDataType.Hashtable: return new DSDataHashtable();
                case DSDataType.DoubleArray:
                    // Only a type2 of 2 picks the 2D form; 1, 0 or any other value gives the 1D
                    // array.
                    if (data_type2_id == 2) return new DSDataDoubleArray2();
                    return new DSDataDoubleArray();
                case DSDataType.ByteArray:
                    if (data_type2_id == 2) return new DSDataByteArray2();
                    // Video frames share ByteArray's type1 ID and differ only by Type2ID (3); any
                    // type2 other than 2 or 3 gives a plain byte array.
                    if (data_type2_id == DSDataVideo.Type2ID) return new DSDataVideo();
                    return new DSDataByteArray();
            }
            return null;
        }

        public static int GetDSDataType1ID(IDSData d)
        {
            // A null object gives 0 here and in GetDSDataType2ID.
            return d == null ? 0 : d.DSDataType1ID;
        }

        public static int GetDSDataType2ID(IDSData d)
        {
            return d == null ? 0 : d.DSDataType2ID;
        }
    }

    /// <summary>
    /// A single value (double, int or byte), readable as a double.
    /// </summary>
    public abstract class DSStruct
    {
        /// <summary>
        /// The single-value classes ignore both positions and always return their one value.
        /// </summary>
        public abstract double GetValue(int p1 = 0, int p2 = 0);

        public double ToDouble()
        {
            return GetValue();
        }
    }

    /// <summary>
    /// One double; 8 bytes.
    /// </summary>
    public class DSDataDouble : DSStruct, IDSData
    {
        public double data;

        public int DSDataType1ID { get { return (int)DSDataType.Double64; } }
        public int DSDataType2ID { get { return 0; } }

        public override double GetValue(int p1 = 0, int p2 = 0) { return data; }
        public void SetValue(double v1, int p1 = 0, int p2 = 0) { data = v1; }

        public byte[] ToBytes() { return BitConverter.GetBytes(data); }

        public IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            // Input shorter than 8 bytes leaves the old value in place instead of clearing it.
            if (ba != null && ba.Length >= 8) data = BitConverter.ToDouble(ba, 0);
            return this;
        }

        public DSHashtable ToHashtable() { return DSDataBytes.ToHashtable(this); }
        public void FromHashtable(IDSHashtable ht) { DSDataBytes.FromHashtable(this, ht); }
    }

    /// <summary>
    /// One int; 4 bytes.
    /// </summary>
    public class DSDataInt : DSStruct, IDSData
    {
        public int data;

        public int DSDataType1ID { get { return (int)DSDataType.Int32; } }
        public int DSDataType2ID { get { return 0; } }

        public override double GetValue(int p1 = 0, int p2 = 0) { return data; }
        /// <summary>
        /// The cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2.
        /// </summary>
        public void SetValue(double v1, int p1 = 0, int p2 = 0) { data = (int)v1; }

        public byte[] ToBytes() { return BitConverter.GetBytes(data); }

        public IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            if (ba != null && ba.Length >= 4) data = BitConverter.ToInt32(ba, 0);
            return this;
        }

        public DSHashtable ToHashtable() { return DSDataBytes.ToHashtable(this); }
        public void FromHashtable(IDSHashtable ht) { DSDataBytes.FromHashtable(this, ht); }
    }

    /// <summary>
    /// One byte.
    /// </summary>
    public class DSDataByte : DSStruct, IDSData
    {
        public byte data;

        public int DSDataType1ID { get { return (int)DSDataType.Byte; } }
        public int DSDataType2ID { get { return 0; } }

        public override double GetValue(int p1 = 0, int p2 = 0) { return data; }
        /// <summary>
        /// The cast drops the fraction: 3.7 is stored as 3.
        /// </summary>
        public void SetValue(double v1, int p1 = 0, int p2 = 0) { data = (byte)v1; }

        public byte[] ToBytes() { return new byte[] { data }; }

        public IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            if (ba != null && ba.Length >= 1) data = ba[0];
            return this;
        }

        public DSHashtable ToHashtable() { return DSDataBytes.ToHashtable(this); }
        public void FromHashtable(IDSHashtable ht) { DSDataBytes.FromHashtable(this, ht); }
    }

    /// <summary>
    /// An array of doubles, 8 bytes each; SetValue past the end grows it.
    /// </summary>
    public class DSDataDoubleArray : IDSData
    {
        public double[] data;

        public int DSDataType1ID { get { return (int)DSDataType.DoubleArray; } }
        public int DSDataType2ID { get { return 1; } }

        public double GetValue(int p1 = 0, int p2 = 0)
        {
            // A null array or an out-of-range index gives 0, so the result cannot tell a stored 0
            // from a missing index.
            if (data == null || p1 < 0 || p1 >= data.Length) return 0;
            return data[p1];
        }

        public void SetValue(double v1, int p1 = 0, int p2 = 0)
        {
            // A negative index is ignored. A null array is created and a short one is resized to
            // exactly p1 + 1, with new slots set to 0. For example, SetValue(5, 3) on null gives
            // {0, 0, 0, 5}.
            if (p1 < 0) return;
            if (data == null) data = new double[p1 + 1];
            if (p1 >= data.Length) Array.Resize(ref data, p1 + 1);
            data[p1] = v1;
        }

        public byte[] ToBytes()
        {
            if (data == null) return new byte[0];
            byte[] ba = new byte[data.Length * 8];
            // BlockCopy copies the raw doubles in machine byte order, so 3 values give 24 bytes.
            Buffer.BlockCopy(data, 0, ba, 0, ba.Length);
            return ba;
        }

        public IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            if (ba == null) { data = null; return this; }
            // Integer division drops a partial value: 20 bytes give 2 doubles and the last 4 bytes
            // are ignored. An empty array gives an empty array, not null.
            data = new double[ba.Length / 8];
            Buffer.BlockCopy(ba, 0, data, 0, data.Length * 8);
            return this;
        }

        public DSHashtable ToHashtable() { return DSDataBytes.ToHashtable(this); }
        public void FromHashtable(IDSHashtable ht) { DSDataBytes.FromHashtable(this, ht); }
    }

    /// <summary>
    /// A block of bytes, kept as it is.
    /// </summary>
    public class DSDataByteArray : IDSData
    {
        public byte[] data;

        /// <summary>
        /// These are virtual so DSDataVideo can replace the type2 ID and keep the rest of the byte
        /// handling.
        /// </summary>
        public virtual int DSDataType1ID { get { return (int)DSDataType.ByteArray; } }
        public virtual int DSDataType2ID { get { return 1; } }

        public double GetValue(int p1 = 0, int p2 = 0)
        {
            if (data == null || p1 < 0 || p1 >= data.Length) return 0;
            return data[p1];
        }

        public void SetValue(double v1, int p1 = 0, int p2 = 0)
        {
            if (p1 < 0) return;
            if (data == null) data = new byte[p1 + 1];
            if (p1 >= data.Length) Array.Resize(ref data, p1 + 1);
            data[p1] = (byte)v1;
        }

        /// <summary>
        /// The held array itself is returned, not a copy, so writing into the result changes this
        /// object.
        /// </summary>
        public byte[] ToBytes() { return data ?? new byte[0]; }

        public IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            // The caller's array is kept as it is, and a null stays null.
            data = ba;
            return this;
        }

        public DSHashtable ToHashtable() { return DSDataBytes.ToHashtable(this); }
        public void FromHashtable(IDSHashtable ht) { DSDataBytes.FromHashtable(this, ht); }
    }

    /// <summary>
    /// One video frame: the bytes of a picture.
    /// </summary>
    public class DSDataVideo : DSDataByteArray
    {
        public const int Type2ID = 3;

        public override int DSDataType2ID { get { return Type2ID; } }
    }

    /// <summary>
    /// A 2D array of doubles: rows and columns as two ints, then the values row by row.
    /// </summary>
    public class DSDataDoubleArray2 : IDSData
    {
        public double[,] data;

        public int DSDataType1ID { get { return (int)DSDataType.DoubleArray; } }
        public int DSDataType2ID { get { return 2; } }

        /// <summary>
        /// p1 is the row and p2 the column; either one out of range gives 0.
        /// </summary>
        public double GetValue(int p1 = 0, int p2 = 0)
        {
            if (data == null || p1 < 0 || p2 < 0 || p1 >= data.GetLength(0) || p2 >= data.GetLength(1)) return 0;
            return data[p1, p2];
        }

        public void SetValue(double v1, int p1 = 0, int p2 = 0)
        {
            // Unlike the 1D form, this never creates or grows the array. A null array or an
            // out-of-range cell is ignored, so the array must come from data or FromBytes first.
            if (data == null || p1 < 0 || p2 < 0 || p1 >= data.GetLength(0) || p2 >= data.GetLength(1)) return;
            data[p1, p2] = v1;
        }

        public byte[] ToBytes()
        {
            // A null array writes a header of 0 rows and 0 columns, 8 bytes in all.
            int n0 = data?.GetLength(0) ?? 0, n1 = data?.GetLength(1) ?? 0;
            // For example, 2 rows by 3 columns give 8 + 2*3*8 = 56 bytes. BlockCopy walks a 2D
            // array in row-major order, which gives the row-by-row layout.
            byte[] ba = new byte[8 + n0 * n1 * 8];
            BitConverter.GetBytes(n0).CopyTo(ba, 0);
            BitConverter.GetBytes(n1).CopyTo(ba, 4);
            if (data != null) Buffer.BlockCopy(data, 0, ba, 8, n0 * n1 * 8);
            return ba;
        }

        public IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            // data is cleared first, so every rejected input leaves null rather than old values.
            data = null;
            if (ba == null || ba.Length < 8) return this;
            int n0 = BitConverter.ToInt32(ba, 0), n1 = BitConverter.ToInt32(ba, 4);
            // The product is taken in long so a huge header cannot overflow past the check. A
            // header asking for more values than the bytes hold is rejected, and extra trailing
            // bytes are ignored. A 2 by 3 header needs at least 48 bytes after the first 8.
            if (n0 < 0 || n1 < 0 || (long)n0 * n1 * 8 > ba.Length - 8) return this;
            data = new double[n0, n1];
            Buffer.BlockCopy(ba, 8, data, 0, n0 * n1 * 8);
            return this;
        }

        public DSHashtable ToHashtable() { return DSDataBytes.ToHashtable(this); }
        public void FromHashtable(IDSHashtable ht) { DSDataBytes.FromHashtable(this, ht); }
    }

    /// <summary>
    /// A 2D array of bytes: rows and columns as two ints, then the bytes row by row.
    /// </summary>
    public class DSDataByteArray2 : IDSData
    {
        public byte[,] data;

        public int DSDataType1ID { get { return (int)DSDataType.ByteArray; } }
        public int DSDataType2ID { get { return 2; } }

        public double GetValue(int p1 = 0, int p2 = 0)
        {
            if (data == null || p1 < 0 || p2 < 0 || p1 >= data.GetLength(0) || p2 >= data.GetLength(1)) return 0;
            return data[p1, p2];
        }

        public void SetValue(double v1, int p1 = 0, int p2 = 0)
        {
            if (data == null || p1 < 0 || p2 < 0 || p1 >= data.GetLength(0) || p2 >= data.GetLength(1)) return;
            data[p1, p2] = (byte)v1;
        }

        public byte[] ToBytes()
        {
            int n0 = data?.GetLength(0) ?? 0, n1 = data?.GetLength(1) ?? 0;
            byte[] ba = new byte[8 + n0 * n1];
            BitConverter.GetBytes(n0).CopyTo(ba, 0);
            BitConverter.GetBytes(n1).CopyTo(ba, 4);
            if (data != null) Buffer.BlockCopy(data, 0, ba, 8, n0 * n1);
            return ba;
        }

        public IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            data = null;
            if (ba == null || ba.Length < 8) return this;
            int n0 = BitConverter.ToInt32(ba, 0), n1 = BitConverter.ToInt32(ba, 4);
            // This is the same check with one byte per value: a 4 by 5 header needs at least 20
            // bytes after the first 8.
            if (n0 < 0 || n1 < 0 || (long)n0 * n1 > ba.Length - 8) return this;
            data = new byte[n0, n1];
            Buffer.BlockCopy(ba, 8, data, 0, n0 * n1);
            return this;
        }

        public DSHashtable ToHashtable() { return DSDataBytes.ToHashtable(this); }
        public void FromHashtable(IDSHashtable ht) { DSDataBytes.FromHashtable(this, ht); }
    }

    /// <summary>
    /// A table of values, stored as UTF-8 JSON. GetValue/SetValue reach the values by position.
    /// </summary>
    public class DSDataHashtable : IDSData
    {
        public DSHashtable data = new DSHashtable();

        public int DSDataType1ID { get { return (int)DSDataType.Hashtable; } }
        public int DSDataType2ID { get { return 0; } }

        public double GetValue(int p1 = 0, int p2 = 0)
        {
            // Positions follow DSHashtable's own index order. A null table or an out-of-range
            // position gives 0.
            if (data == null || p1 < 0 || p1 >= data.Count) return 0;
            return DSConvert.ToDouble(data.GetByIndex(p1), 0);
        }

        public void SetValue(double v1, int p1 = 0, int p2 = 0)
        {
            // Only an existing entry can be replaced; a position at or past Count is ignored, so
            // new keys cannot be added this way.
            if (data == null || p1 < 0 || p1 >= data.Count) return;
            data.SetByIndex(p1, v1);
        }

        /// <summary>
        /// A null table is written as an empty JSON object.
        /// </summary>
        public byte[] ToBytes() { return Encoding.UTF8.GetBytes(data?.ToJson() ?? "{}"); }

        public IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            // The table is reset first. Empty input, or JSON that does not come back as a
            // DSHashtable, leaves an empty table rather than the previous one.
            data = new DSHashtable();
            if (ba == null || ba.Length == 0) return this;
            object o = DSJson.FromJsonString(Encoding.UTF8.GetString(ba));
            if (o is DSHashtable) data = (DSHashtable)o;
            return this;
        }

        public DSHashtable ToHashtable() { return DSDataBytes.ToHashtable(this); }
        public void FromHashtable(IDSHashtable ht) { DSDataBytes.FromHashtable(this, ht); }
    }

    /// <summary>
    /// The table form of every IDSData: its class and its bytes in Base64.
    /// </summary>
    static class DSDataBytes
    {
        public static DSHashtable ToHashtable(IDSData d)
        {
            DSHashtable ht = new DSHashtable();
            // ClassType records the full type name, but FromHashtable never reads it. The caller
            // must already hold an object of the right class before loading the table.
            ht["ClassType"] = d.GetType().ToString();
            ht["Data"] = Convert.ToBase64String(d.ToBytes());
            return ht;
        }

        public static void FromHashtable(IDSData d, IDSHashtable ht)
        {
            if (ht == null || !ht.ContainsKey("Data")) return;
            // A table without "Data" leaves the object unchanged. A null value becomes an empty
            // byte array, which FromBytes then handles in its own way. Text that is not valid
            // Base64 makes Convert.FromBase64String throw, and that is not caught here.
            d.FromBytes(Convert.FromBase64String(DSConvert.GetString(ht["Data"]) ?? ""));
        }
    }
}
