/*
 * Declares a date picker control that adds nothing to the Xamarin.Forms DatePicker.
 */
#pragma warning disable 108
#pragma warning disable 114
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTDateBox : DatePicker
	{

		public DTDateBox()
		{
		}
	}
}
