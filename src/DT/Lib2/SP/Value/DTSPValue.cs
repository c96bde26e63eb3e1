namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPValue Value</p>
	 */
	public class DTSPValue
	{
		/// <summary>
		/// The boxed value; each subclass keeps its own type in it.
		/// </summary>
		public object Val;

		public DTSPValue()
		{
		}

		public DTSPValue(object v)
		{
			Val = v;
		}

		public virtual DTSPValue Copy()
		{
			return new DTSPValue(Val);
		}

		public override string ToString()
		{
			return Val == null ? "" : Val.ToString();
		}
	}
}
