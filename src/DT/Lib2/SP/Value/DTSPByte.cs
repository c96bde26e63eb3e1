/*
 * Stores one byte as a numeric signal value; the numeric setters narrow their input to byte, and
 * the boolean accessor maps to and from 1 and 0.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPByte Value</p>
	 */
	public class DTSPByte : DTSPNumber
	{
		public DTSPByte() : base()
		{
			byte tmpi = 0;
			Val = tmpi;
		}

		public DTSPByte(byte i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPByte copy = new DTSPByte();
			copy.ByteVal = ByteVal;
			return copy;
		}
		

		public override double DoubleVal
		{
			get
			{
				return ((byte)Val);
			}
			set
			{
				// The cast drops the fraction, so 2.7 stores 2.
				Val = (byte)value;
			}
		}

		public override int IntVal
		{
			get
			{
				return ((byte)Val);
			}
			set
			{
				Val = (byte)value;
			}
		}

		public override byte ByteVal
		{
			get
			{
				return ((byte)Val);
			}
			set
			{
				Val = value;
			}
		}

		public override bool BoolVal
		{
			get
			{
				// Any non-zero byte reads as true.
				if ((byte)Val != 0)
				{
					return true;
				}
				return false;
			}
			set
			{
				byte tmpi = 0;
				if (value)
				{
					tmpi = 1;
				}
				else
				{
					tmpi = 0;
				}
				Val = tmpi;
			}
		}
	}
}
