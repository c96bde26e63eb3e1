/*
 * Edit box that holds decimal digits, increment and value as plain auto-properties.
 */
#pragma warning disable 108
#pragma warning disable 114
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTNumericBox : DTEditBox
	{
		public int NumberDecimalDigits
		{
			get;
			set;
		}

		public double Increment
		{
			get;
			set;
		}

		public double IncrementLarge
		{
			get => Increment;
			// Only ever lowers Increment: with Increment at 5, setting 2 makes both read 2, while
			// setting 10 changes nothing.
			set
			{
				if (Increment > value) Increment = value;
			}
		}

		public double Value
		{
			get;
			set;
		}

		public DTNumericBox()
		{
		}
	}
}
