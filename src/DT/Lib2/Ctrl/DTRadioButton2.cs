/*
 * Subclasses DSRadioButton2, adding no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTRadioButton2 : GALRALIX.Lib.Ctrl.DSRadioButton2
	{
		public DTRadioButton2()
		{			
		}
	}
}
