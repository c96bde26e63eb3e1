/*
 * Control whose content is a Xamarin.Forms layout chosen by PanelType and built lazily in
 * OnContentBuild. Children exposes that layout's child list, and Dispose tears down the children
 * on the UI thread.
 */
using Java.Util;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl
{
	  public class DSPanel : DSControl
	{
		public DSPanel(IDSContext context)
			: base(context)
		{
		}

		/// <summary>
		/// Only this constructor creates a Grid up front, which makes a later OnContentBuild return
		/// early.
		/// </summary>
		public DSPanel()
		{
			if (this.Content == null)
				this.Content = new Xamarin.Forms.Grid();
		}

		public DSPanel(DSCtrlManager cm)
			: base(cm)
		{
		}

		public virtual IList<Xamarin.Forms.View> Children
		{
			get
			{
				if (this.Content is Xamarin.Forms.Layout<Xamarin.Forms.View>)
					return ((Xamarin.Forms.Layout<Xamarin.Forms.View>)this.Content).Children;
				return null;
			}
		}

		public virtual int PanelType { get; set; }

		public override async ValueTask OnContentBuild() {
			if (this.Content != null) {
				return;
			}
			// PanelType 2 gives a StackLayout, 3 a RelativeLayout, 4 an AbsoluteLayout, and any
			// other value a Grid.
			if (this.PanelType == 2) {
				this.Content = new Xamarin.Forms.StackLayout();
			}
			else if (this.PanelType == 3) {
				this.Content = new Xamarin.Forms.RelativeLayout();
			}
			else if (this.PanelType == 4) {
				this.Content = new Xamarin.Forms.AbsoluteLayout();
			}
			else {
				this.Content = new Xamarin.Forms.Grid();
			}

			var c = this.BackgroundColor;
			if(this.Content != null && this.Content!= null) {
				this.Content.BackgroundColor = this.BackgroundColor;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Children are disposed only when this runs on the UI thread; the base dispose runs
			// either way.
			if(GALRALIX.Lib.Utils.DSAsyncHelper.IsUIThread(this)) {
				DSUIHelper.DisposeChildrens(this, disposing);
			}

			base.Dispose(disposing);
		}
	}
}
