/*
 * Wraps an object array as a signal value. Copy makes a new array of the same length holding the
 * same element references, so elements are shared between copies, and a null array copies as null.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPArray Value</p>
	 */
	public class DTSPArray : DTSPValue
	{
		public DTSPArray() : base()
		{
			Val = new object[1];
		}
		
		public DTSPArray(object[] i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPArray copy = new DTSPArray();
			object[] tmpi = ArrayVal;
			object[] tmpi1 = null;
			if (tmpi != null)
			{
				tmpi1 = new object[tmpi.Length];
				for (int i = 0; i < tmpi.Length; i++)
				{
					tmpi1[i] = tmpi[i];
				}
			}
			copy.ArrayVal = tmpi1;
			return copy;
		}
		

		[System.ComponentModel.Bindable(false)]
		public object[] ArrayVal
		{
			get
			{
				return (object[])Val;
			}
			set
			{
				Val = value;
			}
		}
	}
}
