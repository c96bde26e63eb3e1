/*
 * ContentView subclass whose UpdateLayout invalidates its measure and then lays out its children
 * again, on demand.
 */
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl
{
	public class DSContentView : Xamarin.Forms.ContentView
	{
		protected override void OnSizeAllocated(double width, double height)
		{

			base.OnSizeAllocated(width, height);
			View c = this.Content;
		}

		public DSContentView()
		{
		}

		public virtual void UpdateLayout()
		{
			this.InvalidateMeasure();
			this.UpdateChildrenLayout();
		}
	}
}
