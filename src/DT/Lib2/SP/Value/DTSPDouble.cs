/*
 * Stores a double as a numeric signal value; every setter, including the integer, byte and boolean
 * ones, keeps the stored value a double.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPDouble Value</p>
	 */
	public class DTSPDouble : DTSPNumber
	{
		public DTSPDouble() : base()
		{
			double tmpi = 0;
			Val = tmpi;
		}

		public DTSPDouble(double i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPDouble copy = new DTSPDouble();
			copy.DoubleVal = DoubleVal;
			return copy;
		}
		

		public override double DoubleVal
		{
			get
			{
				return ((double)Val);
			}
			set
			{
				Val = (double)value;
			}
		}

		public override int IntVal
		{
			get
			{
				// The cast truncates toward zero, so 2.9 reads as 2 and -2.9 as -2.
				return ((int)((double)Val));
			}
			set
			{
				Val = (double)value;
			}
		}

		public override byte ByteVal
		{
			get
			{
				return ((byte)((double)Val));
			}
			set
			{
				Val = (double)value;
			}
		}

		public override bool BoolVal
		{
			get
			{
				// Any non-zero value reads as true; writing true stores 1.0 and false stores 0.0.
				if ((double)Val != 0)
				{
					return true;
				}
				return false;
			}
			set
			{
				double tmpi = 0;
				if (value)
				{
					tmpi = (double)1;
				}
				else
				{
					tmpi = (double)0;
				}
				Val = (double)tmpi;
			}
		}
	}
}
