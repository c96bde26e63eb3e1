using Xamarin.Forms;

namespace GALRALIX.Lib.Drawing
{
	public class DSGraphics : DSGraphicsBase
	{
		public DSGraphics() { }

		#if __ANDROID__
		public static DSGraphics From(Android.Graphics.Canvas o1, DSRectangle r)
		{
			return new DSGraphicsAndroid(o1, r);
		}

		public static DSGraphics FromImage(DSImage img)
		{
			return new DSGraphicsAndroid(new Android.Graphics.Canvas((Android.Graphics.Bitmap)img), DSRectangle.Empty);
		}
		#endif

		public static DSGraphics FromXamarinPanel(Layout<View> panel)
		{
			return DSGraphicsMAUI.FromUIElement(panel, DSRectangle.Empty);
		}
	}
}
