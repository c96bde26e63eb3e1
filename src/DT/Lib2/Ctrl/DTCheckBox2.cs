/*
 * Declares a checkbox control that adds nothing to DSCheckBox2 beyond a public parameterless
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
	public class DTCheckBox2 : DSCheckBox2
	{
		public DTCheckBox2()
		{
		}
	}
}
