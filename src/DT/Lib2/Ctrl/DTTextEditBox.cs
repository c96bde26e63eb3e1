/*
 * Declares a text edit control that adds nothing to DSTextEditBox beyond a parameterless
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTTextEditBox : DSTextEditBox
	{
		public DTTextEditBox()
		{
		}
	}
}
