/*
 * Wraps a byte array as a signal value. Copy duplicates it with Array.CopyTo, so the copy can
 * change without affecting the original, and a null array copies as null.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPArrayByte Value</p>
	 */
	public class DTSPArrayByte : DTSPValue
	{
		public DTSPArrayByte() : base()
		{
			Val = new byte[1];
		}

		public DTSPArrayByte(byte[] i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPArrayByte copy = new DTSPArrayByte();
			byte[] tmpi = ByteArrayVal;
			byte[] tmpi1 = null;
			if (tmpi != null)
			{
				tmpi1 = new byte[tmpi.Length];
				tmpi.CopyTo(tmpi1, 0);
			}
			copy.ByteArrayVal = tmpi1;
			return copy;
		}
		

		[System.ComponentModel.Bindable(false)]
		public byte[] ByteArrayVal
		{
			get
			{
				return (byte[])Val;
			}
			set
			{
				Val = value;
			}
		}
	}
}
