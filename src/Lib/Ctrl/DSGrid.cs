/*
 * Grid subclass exposing UpdateLayout, which invalidates its measure and then lays out its
 * children again.
 */
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl
{
	public class DSGrid : Xamarin.Forms.Grid
	{
		protected override void OnSizeAllocated(double width, double height)
		{

			base.OnSizeAllocated(width, height);
		}

		public DSGrid()
		{
		}

		public virtual void UpdateLayout()
		{
			this.InvalidateMeasure();
			this.UpdateChildrenLayout();
		}
	}
}
