/*
 * Base for numeric values: the getters unbox Val as the requested type directly and the setters do
 * nothing, so subclasses override them to convert between types.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPNumber Value</p>
	 */
	public class DTSPNumber : DTSPValue
	{
		public DTSPNumber() : base()
		{
		}

		public virtual double DoubleVal
		{
			get
			{
				return ((double)Val);
			}
			set
			{
			}
		}

		public virtual int IntVal
		{
			get
			{
				return ((int)Val);
			}
			set
			{
			}
		}

		public virtual byte ByteVal
		{
			get
			{
				return ((byte)Val);
			}
			set
			{
			}
		}

		public virtual bool BoolVal
		{
			get
			{
				// Reads false unless a subclass overrides it.
				return false;
			}
			set
			{
			}
		}
	}
}
