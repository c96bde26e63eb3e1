/*
 * Dialog form that adds nothing to DTDialogPage beyond a parameterless constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTDialogForm : DTDialogPage
	{
		public DTDialogForm() : base()
		{

		}
	}
}
