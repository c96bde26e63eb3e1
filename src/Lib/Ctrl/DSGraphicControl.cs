/*
 * Hosts a drawing surface inside a control and picks the renderer by a numeric graphic type.
 * OnContentBuild creates the renderer, installs it as Content and keeps it in
 * GraphicControlRenderer, where Invalidate later sends repaint requests. Changing GraphicType
 * rebuilds it.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;

using GALRALIX.Lib.Ctrl;

using System.Threading.Tasks;

namespace GALRALIX.Lib.Ctrl
{
	public class DSGraphicControl : DSControl
	{
		protected object GraphicControlRenderer = null;
		/// <summary>
		/// Starts at 4, so a build before any assignment takes the Android native renderer branch.
		/// </summary>
		private int graphicType = 4;


		public DSGraphicControl(IDSContext contx) : base(contx)
		{
			
		}

		public DSGraphicControl(DSCtrlManager cm): base(cm)
		{
			
		}

		

		

		public DSGraphicControl() : base()
		{
			
		}

		protected override void Dispose(bool disposing)
		{

			GraphicControlRenderer = null;

			base.Dispose(disposing);
		}



		public override async ValueTask OnContentBuild()
		{
			this.OnContentBuild(this.GraphicType);
		}

		public virtual void OnContentBuild(int type)
		{
			SnapsToDevicePixels = false;
			Xamarin.Forms.View cont = null;

			
			this.graphicType = type;
			// Types 1 and 2 both build the Xamarin renderer. Any other value builds the Android
			// native view and wraps it so it can serve as Content.
			if (type == 1)
			{
				DSGraphicControlXamarinRenderer v = new DSGraphicControlXamarinRenderer() { ParentControl = this };
				cont = v;
				GraphicControlRenderer =  v;
				
			}
			else if (type == 2)
			{
				DSGraphicControlXamarinRenderer v = new DSGraphicControlXamarinRenderer() { ParentControl = this };
				cont = v;
				GraphicControlRenderer = v;

			}
			else
			{

				DSGraphicControlRenderer v = new DSGraphicControlRenderer(Android.App.Application.Context); ;
				v.ParentControl = this;
				cont = new Xamarin.Forms.Platform.Android.NativeViewWrapper(v,null, null, null);
				GraphicControlRenderer = v;
			}


			


			// The brush is read before Content is replaced and assigned back afterwards, so its
			// setter runs again against the new content.
			DSBrush bkb = this.BackgroundBrush;

			this.Content = cont;


			
			this.BackgroundBrush = bkb;
		}

		public bool SnapsToDevicePixels { get; set; }

		public virtual int GraphicType
		{
			get { return this.graphicType; }
			set
			{
				if (graphicType != value)
				{
					graphicType = value;
					OnContentBuild(this.graphicType);

				}
			}
		}

		public override void Invalidate(DSRectangle clipRectangle)
		{
			// The Xamarin renderer receives the clip rectangle, while the Android renderer
			// repaints as a whole. With no renderer built, this does nothing.
			if (GraphicControlRenderer != null)
			{
				if (GraphicControlRenderer is DSGraphicControlXamarinRenderer)
				{
					((DSGraphicControlXamarinRenderer)GraphicControlRenderer).Invalidate(clipRectangle);

				}

				else if (GraphicControlRenderer is DSGraphicControlRenderer)
				{
					((DSGraphicControlRenderer)GraphicControlRenderer).Invalidate();
				}
			}
		}

		
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
		}


	}
}
