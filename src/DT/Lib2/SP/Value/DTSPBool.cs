/*
 * Stores a boolean as a numeric signal value that reads as 1 or 0 through every numeric accessor.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPBool Value</p>
	 */
	public class DTSPBool : DTSPNumber
	{
		public DTSPBool() : base()
		{
			bool tmpb = false;
			Val = tmpb;
		}

		public DTSPBool(bool i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPBool copy = new DTSPBool();
			copy.BoolVal = BoolVal;
			return copy;
		}
		

		public override bool BoolVal
		{
			get
			{
				return ((bool)Val);
			}
			set
			{
				Val = value;
			}
		}

		public override double DoubleVal
		{
			get
			{
				if ((bool)Val)
				{
					return 1;
				}
				return 0;
			}
			set
			{
				bool tmpi = false;
				// Any non-zero value sets true, so writing 0.5 stores true and then reads back as
				// 1; the integer and byte setters follow the same rule.
				if (value != 0)
				{
					tmpi = true;
				}
				else
				{
					tmpi = false;
				}
				Val = tmpi;
			}
		}

		public override int IntVal
		{
			get
			{
				if ((bool)Val)
				{
					return 1;
				}
				return 0;
			}
			set
			{
				bool tmpi = false;
				if (value != 0)
				{
					tmpi = true;
				}
				else
				{
					tmpi = false;
				}
				Val = tmpi;
			}
		}

		public override byte ByteVal
		{
			get
			{
				if ((bool)Val)
				{
					return 1;
				}
				return 0;
			}
			set
			{
				bool tmpi = false;
				if (value != 0)
				{
					tmpi = true;
				}
				else
				{
					tmpi = false;
				}
				Val = tmpi;
			}
		}
	}
}
