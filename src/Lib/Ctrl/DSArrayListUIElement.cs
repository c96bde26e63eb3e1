/*
 * DSArrayList specialized to Xamarin.Forms views, with no added members.
 */
using GALRALIX.Lib.Utils;
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl
{
	public class DSArrayListUIElement : DSArrayList<View>
	{
		public DSArrayListUIElement() { }
	}
}
