/*
 * Subclasses DSRadioButton, adding no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTRadioButton : GALRALIX.Lib.Ctrl.DSRadioButton
	{
		public DTRadioButton()
		{			
		}
	}
}
