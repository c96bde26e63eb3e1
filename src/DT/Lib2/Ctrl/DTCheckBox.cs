/*
 * Declares a checkbox control that adds nothing to DSCheckBox beyond a public parameterless
 * constructor.
 */
using Android.Views.Accessibility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTCheckBox : DSCheckBox
	{
		public DTCheckBox()
		{
		}
	}
}
