using System;
using System.Text;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// Base of the object samples that channels of type DSDataType.DSData hold.
    /// DSDataType1ID is the DSDataType of the stored kind, DSDataType2ID the number of array
    /// dimensions (0 for a single value).
    /// </summary>
    public abstract class DSData : IDSData
    {
        public abstract double GetValue(int p1 = 0, int p2 = 0);
        public abstract void SetValue(double v1, int p1 = 0, int p2 = 0);

        public abstract byte[] ToBytes();
        public abstract IDSData FromBytes(byte[] ba, uint data_info = 0);

        public abstract int DSDataType1ID { get; }
        public virtual int DSDataType2ID { get { return 0; } }

        public virtual DSHashtable ToHashtable()
        {
            DSHashtable ht = new DSHashtable();
            ht["ClassType"] = GetType().ToString();
            byte[] ba = ToBytes();
            ht["Values"] = (ba != null) ? Convert.ToBase64String(ba) : null;
            return ht;
        }

        public virtual void FromHashtable(IDSHashtable ht)
        {
            if (ht == null || !ht.ContainsKey("Values") || ht["Values"] == null) return;
            FromBytes(Convert.FromBase64String(DSConvert.GetString(ht["Values"]).Replace(" ", "+")));
        }
    }

    public class DSDataDouble : DSData
    {
        public double Value = 0;

        public override double GetValue(int p1 = 0, int p2 = 0) { return Value; }
        public override void SetValue(double v1, int p1 = 0, int p2 = 0) { Value = v1; }

        public override byte[] ToBytes() { return BitConverter.GetBytes(Value); }

        public override IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            if (ba != null && ba.Length >= 8) Value = BitConverter.ToDouble(ba, 0);
            return this;
        }

        public override int DSDataType1ID { get { return (int)DSDataType.Double64; } }
    }

    public class DSDataInt : DSData
    {
        public int Value = 0;

        public override double GetValue(int p1 = 0, int p2 = 0) { return Value; }
        public override void SetValue(double v1, int p1 = 0, int p2 = 0) { Value = (int)v1; }

        public override byte[] ToBytes() { return BitConverter.GetBytes(Value); }

        public override IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            if (ba != null && ba.Length >= 4) Value = BitConverter.ToInt32(ba, 0);
            return this;
        }

        public override int DSDataType1ID { get { return (int)DSDataType.Int32; } }
    }

    public class DSDataByte : DSData
    {
        public byte Value = 0;

        public override double GetValue(int p1 = 0, int p2 = 0) { return Value; }
        public override void SetValue(double v1, int p1 = 0, int p2 = 0) { Value = (byte)v1; }

        public override byte[] ToBytes() { return new byte[] { Value }; }

        public override IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            if (ba != null && ba.Length >= 1) Value = ba[0];
            return this;
        }

        public override int DSDataType1ID { get { return (int)DSDataType.Byte; } }
    }

    /// <summary>
    /// A row of doubles; SetValue past the end grows the row.
    /// </summary>
    public class DSDataDoubleArray : DSData
    {
        public double[] Values = new double[0];

        public override double GetValue(int p1 = 0, int p2 = 0)
        {
            if (p1 < 0 || p1 >= Values.Length) return 0;
            return Values[p1];
        }

        public override void SetValue(double v1, int p1 = 0, int p2 = 0)
        {
            if (p1 < 0) return;
            if (p1 >= Values.Length) Array.Resize(ref Values, p1 + 1);
            Values[p1] = v1;
        }

        public override byte[] ToBytes()
        {
            byte[] ba = new byte[Values.Length * 8];
            Buffer.BlockCopy(Values, 0, ba, 0, ba.Length);
            return ba;
        }

        public override IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            if (ba == null) return this;
            Values = new double[ba.Length / 8];
            Buffer.BlockCopy(ba, 0, Values, 0, Values.Length * 8);
            return this;
        }

        public override int DSDataType1ID { get { return (int)DSDataType.DoubleArray; } }
        public override int DSDataType2ID { get { return 1; } }
    }

    /// <summary>
    /// A matrix of doubles; bytes are the two sizes (Int32) followed by the values row by row.
    /// </summary>
    public class DSDataDoubleArray2 : DSData
    {
        public double[,] Values = new double[0, 0];

        public override double GetValue(int p1 = 0, int p2 = 0)
        {
            if (p1 < 0 || p2 < 0 || p1 >= Values.GetLength(0) || p2 >= Values.GetLength(1)) return 0;
            return Values[p1, p2];
        }

        public override void SetValue(double v1, int p1 = 0, int p2 = 0)
        {
            if (p1 < 0 || p2 < 0) return;
            if (p1 >= Values.GetLength(0) || p2 >= Values.GetLength(1))
            {
                double[,] n = new double[System.Math.Max(p1 + 1, Values.GetLength(0)), System.Math.Max(p2 + 1, Values.GetLength(1))];
                for (int i = 0; i < Values.GetLength(0); i++)
                    for (int j = 0; j < Values.GetLength(1); j++)
                        n[i, j] = Values[i, j];
                Values = n;
            }
            Values[p1, p2] = v1;
        }

        public override byte[] ToBytes()
        {
            byte[] ba = new byte[8 + Values.Length * 8];
            BitConverter.GetBytes(Values.GetLength(0)).CopyTo(ba, 0);
            BitConverter.GetBytes(Values.GetLength(1)).CopyTo(ba, 4);
            Buffer.BlockCopy(Values, 0, ba, 8, Values.Length * 8);
            return ba;
        }

        public override IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            if (ba == null || ba.Length < 8) return this;
            Values = new double[BitConverter.ToInt32(ba, 0), BitConverter.ToInt32(ba, 4)];
            Buffer.BlockCopy(ba, 8, Values, 0, Values.Length * 8);
            return this;
        }

        public override int DSDataType1ID { get { return (int)DSDataType.DoubleArray; } }
        public override int DSDataType2ID { get { return 2; } }
    }

    /// <summary>
    /// A matrix of bytes; bytes are the two sizes (Int32) followed by the values row by row.
    /// </summary>
    public class DSDataByteArray2 : DSData
    {
        public byte[,] Values = new byte[0, 0];

        public override double GetValue(int p1 = 0, int p2 = 0)
        {
            if (p1 < 0 || p2 < 0 || p1 >= Values.GetLength(0) || p2 >= Values.GetLength(1)) return 0;
            return Values[p1, p2];
        }

        public override void SetValue(double v1, int p1 = 0, int p2 = 0)
        {
            if (p1 < 0 || p2 < 0) return;
            if (p1 >= Values.GetLength(0) || p2 >= Values.GetLength(1))
            {
                byte[,] n = new byte[System.Math.Max(p1 + 1, Values.GetLength(0)), System.Math.Max(p2 + 1, Values.GetLength(1))];
                for (int i = 0; i < Values.GetLength(0); i++)
                    for (int j = 0; j < Values.GetLength(1); j++)
                        n[i, j] = Values[i, j];
                Values = n;
            }
            Values[p1, p2] = (byte)v1;
        }

        public override byte[] ToBytes()
        {
            byte[] ba = new byte[8 + Values.Length];
            BitConverter.GetBytes(Values.GetLength(0)).CopyTo(ba, 0);
            BitConverter.GetBytes(Values.GetLength(1)).CopyTo(ba, 4);
            Buffer.BlockCopy(Values, 0, ba, 8, Values.Length);
            return ba;
        }

        public override IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            if (ba == null || ba.Length < 8) return this;
            Values = new byte[BitConverter.ToInt32(ba, 0), BitConverter.ToInt32(ba, 4)];
            Buffer.BlockCopy(ba, 8, Values, 0, Values.Length);
            return this;
        }

        public override int DSDataType1ID { get { return (int)DSDataType.ByteArray; } }
        public override int DSDataType2ID { get { return 2; } }
    }

    /// <summary>
    /// A table of values; bytes are its JSON text in UTF-8. GetValue reads the entry at index p1.
    /// </summary>
    public class DSDataHashtable : DSData
    {
        public DSHashtable Values = new DSHashtable();

        public override double GetValue(int p1 = 0, int p2 = 0)
        {
            if (p1 < 0 || p1 >= Values.Count) return 0;
            return DSConvert.ToDouble(Values.GetByIndex(p1));
        }

        public override void SetValue(double v1, int p1 = 0, int p2 = 0)
        {
            Values[p1.ToString()] = v1;
        }

        public override byte[] ToBytes()
        {
            return Encoding.UTF8.GetBytes(Values.ToJson());
        }

        public override IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            if (ba == null) return this;
            Values = DSJson.FromJsonString(Encoding.UTF8.GetString(ba)) as DSHashtable ?? new DSHashtable();
            return this;
        }

        public override int DSDataType1ID { get { return (int)DSDataType.Hashtable; } }
    }

    /// <summary>
    /// One video frame as its encoded bytes; its value is the frame's byte count.
    /// </summary>
    public class DSDataVideo : DSData
    {
        public byte[] Frame = new byte[0];

        public override double GetValue(int p1 = 0, int p2 = 0) { return Frame.Length; }
        public override void SetValue(double v1, int p1 = 0, int p2 = 0) { }

        public override byte[] ToBytes() { return Frame; }

        public override IDSData FromBytes(byte[] ba, uint data_info = 0)
        {
            Frame = ba ?? new byte[0];
            return this;
        }

        public override int DSDataType1ID { get { return (int)DSDataType.Object; } }
    }
}
