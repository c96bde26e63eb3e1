using GALRALIX.Lib.Drawing;

namespace GALRALIX.Lib.Ctrl
{
    /// <summary>
    /// Native Android view for DSGraphicControl: Invalidate paints the ParentControl through
    /// DSGraphicsAndroid on a canvas of the control's size.
    /// </summary>
    public class DSGraphicControlRenderer : Android.Views.View
    {
        public DSGraphicControl ParentControl { get; set; }

        /// <summary>
        /// Set while a paint pass runs, so a second one cannot start over it.
        /// </summary>
        protected bool InvalidatePaintInProcess = false;

        public DSGraphicControlRenderer(Android.Content.Context context) : base(context)
        {
        }

        public void Invalidate()
        {
            DSGraphicControl c = ParentControl;
            if (c == null || !c.IsVisible || InvalidatePaintInProcess) return;
            int w = (int)c.Width, h = (int)c.Height;
            // A control not yet measured has nothing to paint.
            if (w <= 0 || h <= 0) return;
            GALRALIX.Lib.Utils.DSAsyncHelper.RunOnUIThread(async () =>
            {
                InvalidatePaintInProcess = true;
                try
                {
                    var canvas = new Android.Graphics.Canvas(Android.Graphics.Bitmap.CreateBitmap(w, h, Android.Graphics.Bitmap.Config.Argb8888));
                    DSPaintEventArgs pe = new DSPaintEventArgs();
                    pe.ClipRectangle = new DSRectangle(0, 0, w, h);
                    pe.G = new DSGraphicsAndroid(canvas, pe.ClipRectangle);
                    await c.OnPaint(pe);
                    c.OnPaintEvent(pe);
                }
                finally
                {
                    InvalidatePaintInProcess = false;
                }
            });
        }
    }
}
