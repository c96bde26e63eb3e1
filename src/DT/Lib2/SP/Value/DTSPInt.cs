/*
 * Stores an int as a numeric signal value; every setter keeps the stored value an int, and the
 * boolean accessor maps to and from 1 and 0.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPInt Value</p>
	 */
	public class DTSPInt : DTSPNumber
	{
		public DTSPInt() : base()
		{
			int tmpi = 0;
			Val = tmpi;
		}

		public DTSPInt(int i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPInt copy = new DTSPInt();
			copy.IntVal = IntVal;
			return copy;
		}
		

		public override double DoubleVal
		{
			get
			{
				return ((double)((int)Val));
			}
			set
			{
				// The cast drops the fraction, so writing 2.5 stores 2; DTSPData.SetDoubleVal1
				// therefore loses fractions on integer slots.
				Val = (int)value;
			}
		}

		public override int IntVal
		{
			get
			{
				return ((int)Val);
			}
			set
			{
				Val = value;
			}
		}

		public override byte ByteVal
		{
			get
			{
				return ((byte)((int)Val));
			}
			set
			{
				Val = (int)value;
			}
		}

		public override bool BoolVal
		{
			get
			{
				if ((int)Val != 0)
				{
					return true;
				}
				return false;
			}
			set
			{
				int tmpi = 0;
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
