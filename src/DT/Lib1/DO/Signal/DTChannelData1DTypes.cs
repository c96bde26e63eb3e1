/*
 * Adds one-dimensional channels of Int32, UInt16 and Float32 samples, a channel of objects and a
 * trend channel with three values per index. Each numeric class sets its item size and data type
 * in its parameterless constructor, and its length constructor chains to that before initValues
 * runs. Values are converted to and from double by casts, and to and from bytes through
 * BitConverter in the machine's byte order. The object channel has no fixed item size and reads
 * each value through the item's own encoding.
 */
using System;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    // One-dimensional channels of the other sample types, built as DTChannelData1DByte and
    // DTChannelData3DInt32/UInt16/Float32 are.

    public class DTChannelData1DInt32 : DTChannelData1D<Int32>
    {
        public DTChannelData1DInt32()
        {
            // Four bytes per item is the size BitConverter writes and reads for an Int32.
            bytes_per_item = 4;
            data_type = DSDataType.Int32;
        }

        /// <summary>
        /// Chaining to this() sets bytes_per_item and data_type before initValues(l) runs for l
        /// items.
        /// </summary>
        public DTChannelData1DInt32(long l)
            : this()
        {
            initValues(l);
        }

        public override double GetDoubleValue(Int32 value)
        {
            return value;
        }

        /// <summary>
        /// The cast drops any fraction toward zero: 3.9 gives 3 and -3.9 gives -3.
        /// </summary>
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
            // A null or empty array gives InvalidValue rather than a converted zero.
            if (ba == null || ba.Length == 0) return InvalidValue;

            // Only the first four bytes are read; any further bytes are ignored.
            return BitConverter.ToInt32(ba, 0);
        }
    }

    public class DTChannelData1DUInt16 : DTChannelData1D<ushort>
    {
        public DTChannelData1DUInt16()
        {
            bytes_per_item = 2;
            data_type = DSDataType.UInt16;
        }

        public DTChannelData1DUInt16(long l)
            : this()
        {
            initValues(l);
        }

        public override double GetDoubleValue(ushort value)
        {
            return value;
        }

        public override ushort GetTValue(double value)
        {
            // Fractions are dropped here too, so 65535.7 gives 65535.
            return (ushort)value;
        }

        public override byte[] GetBytesFromValue(double d)
        {
            return BitConverter.GetBytes((ushort)d);
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;

            // Only the first two bytes are read.
            return BitConverter.ToUInt16(ba, 0);
        }
    }

    public class DTChannelData1DFloat32 : DTChannelData1D<float>
    {
        public DTChannelData1DFloat32()
        {
            bytes_per_item = 4;
            data_type = DSDataType.Float32;
        }

        public DTChannelData1DFloat32(long l)
            : this()
        {
            initValues(l);
        }

        public override double GetDoubleValue(float value)
        {
            return value;
        }

        public override float GetTValue(double value)
        {
            // The narrowing rounds to the nearest single, so 0.1 is stored as about
            // 0.100000001490116.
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
    /// One-dimensional channel of objects (IDSData): each item is stored through its own encoding.
    /// </summary>
    public class DTChannelData1DObj : DTChannelData1D<IDSData>
    {
        public DTChannelData1DObj()
        {
            // Items have no common size, so bytes_per_item is not set, and the type codes and
            // offset flag are zeroed.
            this.IsFixItemDataSize = false;
            data_type = DSDataType.DSData;
            data_type1 = 0;
            data_type2 = 0;
            offset_enable = 0;
        }

        public DTChannelData1DObj(long l)
            : this()
        {
            initValues(l);
        }

        public override double GetDoubleValue(IDSData value)
        {
            if (value == null) return InvalidValue;

            // A null item gives InvalidValue instead of a number.
            return value.GetValue();
        }

        public override byte[] GetBytesFromValue(double d)
        {
            // Object items are not made from a plain number.
            return null;
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;

            // GetObjFromBytes rebuilds the item from its bytes, and a null result also gives
            // InvalidValue.
            IDSData m = GetObjFromBytes(ba);
            return (m != null) ? m.GetValue() : InvalidValue;
        }
    }

    /// <summary>
    /// Trend channel: for each index the value, its minimum and its maximum (second index 0, 1, 2),
    /// as the QHW collector writes them (ch[i, 1] = min, ch[i, 2] = max).
    /// </summary>
    public class DTChannelData1DTrend : DTChannelData2DDouble
    {
        public DTChannelData1DTrend()
            : base()
        {
            // Three values per index: 0 is the value, 1 the minimum and 2 the maximum.
            SetSizeY(3);
        }

        /// <summary>
        /// Creates l indices with the same three values each.
        /// </summary>
        public DTChannelData1DTrend(long l)
            : base(l, 3)
        {
        }

        public double GetValueMin(long i)
        {
            return GetValue(i, 1);
        }

        public double GetValueMax(long i)
        {
            return GetValue(i, 2);
        }

        public void SetValueMin(long i, double v)
        {
            // SetValue takes the value first and the indices after it.
            SetValue(v, i, 1);
        }

        public void SetValueMax(long i, double v)
        {
            SetValue(v, i, 2);
        }
    }
}
