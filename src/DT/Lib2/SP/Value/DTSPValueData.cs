/*
 * Wraps a whole DTSPData as one value so data blocks can nest; Copy deep-copies the nested block
 * through DTSPData.Copy, so the copy shares no slots with the original.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPValueData Value</p>
	 */
	public class DTSPValueData : DTSPValue
	{
		public DTSPValueData() : base()
		{
			Val = new DTSPData();
		}

		public DTSPValueData(DTSPData i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPValueData copy = new DTSPValueData();
			copy.DataVal = DataVal.Copy();
			return copy;
		}
		

		[System.ComponentModel.Bindable(false)]
		public DTSPData DataVal
		{
			get
			{
				return (DTSPData)Val;
			}
			set
			{
				Val = value;
			}
		}
	}
}
