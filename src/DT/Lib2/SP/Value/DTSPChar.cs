/*
 * Holds a single character, defaulting to the zero character; it is not a DTSPNumber, so the
 * numeric getters of DTSPData read it as 0 or false.
 */
namespace GALRALIX.DT.Lib2.SP.Value
{
	/**
	 * <p>DTSPChar Value</p>
	 */
	public class DTSPChar : DTSPValue
	{
		public DTSPChar() : base()
		{
			char tmpc = (char)0;
			Val = tmpc;
		}

		public DTSPChar(char i) : base()
		{
			Val = i;
		}

		public override DTSPValue Copy()
		{
			DTSPChar copy = new DTSPChar();
			copy.CharVal = CharVal;
			return copy;
		}
		

		public char CharVal
		{
			get
			{
				return ((char)Val);
			}
			set
			{
				Val = value;
			}
		}
	}
}
