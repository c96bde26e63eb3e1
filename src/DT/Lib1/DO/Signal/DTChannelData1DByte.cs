/*
 * Byte-element channel data that overrides the generic type-dispatch conversions with direct casts
 * and reads elements straight from the array. Both constructors set a one-byte item size and
 * DSDataType.Byte, which ToHashtable passes to the encoder, and the link methods store and read a
 * single byte per value.
 */
using System;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    /*
     * This implementation of base classes is only for optimization purposes
     * and can be changed to the base class' version.
     */
    public class DTChannelData1DByte : DTChannelData1D<byte>
    {
        // -------------------------------------------------------------
        #region Constructors
        public DTChannelData1DByte()
        {
            bytes_per_item = 1;
            data_type = DSDataType.Byte;
        }

        public DTChannelData1DByte(long l)
        {
            bytes_per_item = 1;
            data_type = DSDataType.Byte;
            // Item type fields are set before storage is allocated; initValues also resets offset.
            initValues(l);
        }

        #endregion
        // -------------------------------------------------------------
        #region Calibration
        //--------------------------------------------------------------
        #region DataTypes
        public override double GetDoubleValue(byte value)
        {
            return value;
        }

        public override byte GetTValue(double value)
        {
            // The cast drops the fractional part, e.g. 200.7 becomes 200.
            return (byte)value;
        }
        #endregion
        //--------------------------------------------------------------
        #endregion
        // -------------------------------------------------------------
        #region Link
        public override byte[] GetBytesFromValue(double d)
        {
            // Produces a single byte, not the 8-byte double layout of DTChannelData1D.
            byte[] ba = { (byte)d };
            return ba;
        }

        public override double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;

            // Only the first byte is read; any further bytes are ignored.
            return ba[0];
        }
		#endregion
		// -------------------------------------------------------------
		#region HashedData
		public override double GetValue(long i, long i1 = 0, long i2 = 0, long i3 = 0)
		{
			// Same index mapping as DTChannelData1D.GetValue, but the byte is returned directly
			// without going through GetDoubleValue; indices below offset still go to
			// GetOffsetValue.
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
