/*
 * Wraps a double array as a signal value, defaulting to one zero element. Copy duplicates the
 * array with Array.CopyTo so copies are independent, and a null array copies as null.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPArrayDouble Value</p>
	 */
	public class DTSPArrayDouble : DTSPValue
	{
		public DTSPArrayDouble() : base()
		{
			Val = new double[1];
		}

		public DTSPArrayDouble(double[] i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPArrayDouble copy = new DTSPArrayDouble();
			double[] tmpi = DoubleArrayVal;
			double[] tmpi1 = null;
			if (tmpi != null)
			{
				tmpi1 = new double[tmpi.Length];
				tmpi.CopyTo(tmpi1, 0);
			}
			copy.DoubleArrayVal = tmpi1;
			return copy;
		}
		

		[System.ComponentModel.Bindable(false)]
		public double[] DoubleArrayVal
		{
			get
			{
				return (double[])Val;
			}
			set
			{
				Val = value;
			}
		}
	}
}
