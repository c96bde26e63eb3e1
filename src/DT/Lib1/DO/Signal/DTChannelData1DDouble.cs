/*
 * Double-element channel data that replaces the generic type checks with identity conversions and
 * reads elements straight from the array. Both constructors set an 8-byte Double64 item type,
 * which ToHashtable passes to the encoder, and the link methods use the same 8-byte BitConverter
 * layout as DTChannelData1D.
 */
using System;
using System.Text;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    /*
     * This implementation of DTChannelData1D<double>
     * is only for optimization purposes and can be changed to the base class' version.
     */
    public class DTChannelData1DDouble : DTChannelData1D<double>
    {
        // ------------------------------------------------------------------------------------------------
        #region Constructors

        public DTChannelData1DDouble()
        {
            bytes_per_item = 8;
            data_type = DSDataType.Double64;
        }

        public DTChannelData1DDouble(long l)
        {
            bytes_per_item = 8;
            data_type = DSDataType.Double64;
            // Item type fields are set before storage is allocated; initValues also resets offset.
            initValues(l);
        }
        #endregion

        // ################################################################################
        #region Calibration
        // ------------------------------------------------------------------------------------------------
        #region DataTypes
        public override double GetDoubleValue(double value)
        {
            // Identity conversion: stored doubles, NaN and infinities included, come back
            // unchanged.
            return value;
        }

        public override double GetTValue(double value)
        {
            return value;
        }

        #endregion
        #endregion
        // ################################################################################
        #region Link
        #region byte

        public override byte[] GetBytesFromValue(double d)
        {
            return BitConverter.GetBytes(d);
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;

            // Null or empty input gives InvalidValue, and fewer than 8 bytes makes BitConverter
            // throw.
            return BitConverter.ToDouble(ba, 0);
        }
        #endregion
        #endregion
        // ------------------------------------------------------------------------------------------------
        #region HashedData
        public override double GetValue(long i, long i1 = 0, long i2 = 0, long i3 = 0)
        {
            // Uses values.Length where DTChannelData1D uses GetLength(0) and returns the stored
            // double without conversion; indices below offset still go to GetOffsetValue.
            if (values == null || values.Length <= i - offset || i < 0) return InvalidValue;

            if (i >= offset)
            {
                return values[i - offset];
            }
            return GetOffsetValue(i, i1, i2, i3);
        }
        #endregion
    }
}
