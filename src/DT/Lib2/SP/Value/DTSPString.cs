/*
 * Holds a string, defaulting to the empty string; StringVal returns null only when Val is null. It
 * is not a DTSPNumber, so DTSPData reads it as 0 numerically.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPString Value</p>
	 */
	public class DTSPString : DTSPValue
	{
		public DTSPString() : base()
		{
			string tmpi = "";
			Val = tmpi;
		}

		public DTSPString(string i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPString copy = new DTSPString();
			copy.StringVal = StringVal;
			return copy;
		}
		

		public string StringVal
		{
			get
			{
				if (Val == null)
				{
					return null;
				}
				return Val.ToString();
			}
			set
			{
				Val = value;
			}
		}
	}
}
