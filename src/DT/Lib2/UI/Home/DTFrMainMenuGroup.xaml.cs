/*
 * Code-behind for a ContentView whose layout comes entirely from its XAML markup.
 */
using GALRALIX.Lib.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Home
{
	public partial class DTFrMainMenuGroup : ContentView
	{
		public DTFrMainMenuGroup()
		{
			InitializeComponent();
		}
	}
}
