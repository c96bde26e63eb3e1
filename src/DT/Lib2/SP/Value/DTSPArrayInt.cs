/*
 * Wraps an int array as a signal value. Copy duplicates it with Array.CopyTo, giving an
 * independent array, while a null array copies as null.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPArrayInt Value</p>
	 */
	public class DTSPArrayInt : DTSPValue
	{
		public DTSPArrayInt() : base()
		{
			Val = new int[1];
		}

		public DTSPArrayInt(int[] i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPArrayInt copy = new DTSPArrayInt();
			int[] tmpi = IntArrayVal;
			int[] tmpi1 = null;
			if (tmpi != null)
			{
				tmpi1 = new int[tmpi.Length];
				tmpi.CopyTo(tmpi1, 0);
			}
			copy.IntArrayVal = tmpi1;
			return copy;
		}
		

		[System.ComponentModel.Bindable(false)]
		public int[] IntArrayVal
		{
			get
			{
				return (int[])Val;
			}
			set
			{
				Val = value;
			}
		}
	}
}
