/*
 * Provides the default behaviour shared by drawing back ends: every draw method is either a
 * virtual no-op or forwards to another overload, so a subclass overrides only what its platform
 * supports. Text measurement is implemented here. MeasureString applies the font's case
 * transformation and then asks the font to measure at the horizontal DPI, and GetFontHeight builds
 * on it. DPI is 96 unless CustomDpi is set to a nonzero value, which then serves both axes. The
 * async variants just run their synchronous counterparts.
 */
using System;
using System.Threading.Tasks;

namespace GALRALIX.Lib.Drawing
{
    /// <summary>
    /// Base class handling common drawing actions.
    /// </summary> 
    public class DSGraphicsBase
    {
        /// <summary>
        /// Clip rectangle: painting will be restricted to region defined by ClipRectangle.
        /// </summary>
        public DSRectangle ClipRectangle = DSRectangle.Empty;

        /// <summary>
        /// Defines if after each graphic object painting, graphics content is displayed on screen.
        /// </summary>
		protected bool autoFlush = true;

        public DSGraphicsBase() { }
        /// <summary>
        /// Flushes all ongoing paintings.
        /// </summary>
        public virtual void Flush() { }
        /// <summary>
        /// Awaits all ongoing paintings.
        /// </summary>
        public virtual async Task FlushAsync()
		{
			// With no await inside, this runs Flush synchronously and returns an already completed
			// task, so subclasses that flush asynchronously must override this method as well.
			Flush();
		}
        /// <summary>
        /// Close drawing object.
        /// </summary>
        public virtual void Close() { }
        /// <summary>
        /// Close drawing object.
        /// </summary>
        public virtual async Task CloseAsync()
		{
			// Like FlushAsync, this completes synchronously after Close returns.
			Close();
		}
        /// <summary>
        /// Dispose drawing object: disconnect all related hardware and software resources.
        /// </summary>
        public virtual void Dispose() { }

        /// <summary>
        /// Get or set value automatically flushing drawings to the screen after each paint activity.
        /// </summary>
        public virtual bool AutoFlush
        {
            get { return autoFlush; }
            // The base setter stores nothing, so the getter keeps returning the field's current
            // value until a subclass changes the field or overrides the property.
            set { }
        }

        /// <summary>
        /// Zero means no custom value, and DpiX and DpiY then fall back to 96.
        /// </summary>
        private double customDpi = 0;

        public virtual double CustomDpi
        {
            get { return customDpi; }
            set { customDpi = value; }
        }

        public virtual double DpiX
        {
            // A nonzero CustomDpi overrides both axes; negative values are returned as they are.
            get { if (CustomDpi != 0) return CustomDpi; return 96; }
        }

        public virtual double DpiY
        {
            get { if (CustomDpi != 0) return CustomDpi; return 96; }
        }

        public virtual double GetDpiFactor()
        {
            // Converts this surface's DPI to the 96 reference: with CustomDpi 192 the factor is 96
            // / 192 = 0.5, and with the default it is 1.0.
            return 96.0 / (double)DpiX;
        }

        public virtual DSSize MeasureString(string s, DSFont f, double width = 0)
        {
            // Null or empty text, or a null font, measures as an empty size without calling the
            // font.
            if (f == null || s == null || s == "")
                return new DSSize();

            // The case rule is applied before measuring so that the size matches uppercased or
            // lowercased text rather than the raw string.
            s = TestTransformation(s, f);

            return f.MeasureString(s, width, DpiX);
        }

        public virtual double GetFontHeight(DSFont f)
        {
            if (f == null)
                return 0;
            // Measures a sample holding capitals, descenders and a tall bar, with width 0, so the
            // height covers the font's full vertical extent and not just lowercase letters.
            return (double)MeasureString("HYyq|", f, 0)?.Height;
        }

        public virtual void DrawImage(DSImage i, DSPoint p) { }
        /// <summary>
        /// Each async image overload calls the matching synchronous overload and completes when it
        /// returns.
        /// </summary>
        public virtual async Task DrawImageAsync(DSImage i, DSPoint p) { DrawImage(i, p); }
        public virtual void DrawImage(DSImage i, DSRectangle r) { }
        public virtual async Task DrawImageAsync(DSImage i, DSRectangle r) { DrawImage(i, r); }
        public virtual void DrawImage(DSImage i, double x, double y) { }
        public virtual void DrawImage(DSImage i, double x, double y, double w, double h) { }
        public virtual void DrawImage(DSImage i, DSPoint r, DSRectangle r1) { }
        public virtual void DrawImage(DSImage i, DSRectangle r, DSRectangle r1) { }
        public virtual async Task DrawImageAsync(DSImage i, DSRectangle r, DSRectangle r1) { DrawImage(i, r, r1); }
        public virtual void DrawImageUnscaled(DSImage i, DSPoint p) { }
        public virtual void DrawImageUnscaled(DSImage i, DSRectangle r) { }
        public virtual void DrawImageUnscaled(DSImage i, double x, double y) { }
        public virtual void DrawImageUnscaled(DSImage i, double x, double y, double w, double h) { }
        /// <summary>
        /// The base DrawString overloads draw nothing and return null; any object a back end
        /// returns is its own.
        /// </summary>
        public virtual object DrawString(string s, DSFont f, DSBrush b, DSPoint p) { return null; }
        public virtual object DrawString(string s, DSFont f, DSBrush b, DSRectangle r) { return null; }
        public virtual object DrawString(string s, DSFont f, DSBrush b, DSPoint p, DSStringFormat sf, string tool_tip = null) { return null; }
        public virtual object DrawString(string s, DSFont f, DSBrush b, DSRectangle r, DSStringFormat sf, string tool_tip = null) { return null; }
        public virtual object DrawString(string s, DSFont f, DSBrush b, double x, double y) { return null; }
        public virtual object DrawString(string s, DSFont f, DSBrush b, double x, double y, DSStringFormat sf) { return null; }
        public virtual void DrawLine(DSPen pen, DSPoint p, DSPoint p1) { }
        public virtual void DrawLine(DSPen pen, double x, double y, double x1, double y1) { }
        public virtual object DrawEllipse(DSPen pen, DSBrush brush, DSRectangle r) { return null; }
        public virtual object DrawEllipse(DSPen pen, DSBrush brush, double x, double y, double w, double h) { return null; }
        public virtual object DrawEllipse(DSPen pen, DSBrush brush, double x, double y, double w, double h, double angle) { return null; }
        public virtual void DrawArc(DSPen pen, DSBrush brush, DSRectangle r, double startAngle, double sweepAngle) { }
        public virtual void DrawPie(DSPen pen, DSBrush brush, DSRectangle r, double startAngle, double sweepAngle) { }
        public virtual void DrawPie(DSPen pen, DSBrush brush, double x, double y, double w, double h, double startAngle, double sweepAngle) { }
        /// <summary>
        /// Without the flag, a polygon is drawn closed.
        /// </summary>
        public virtual void DrawPolygon(DSPen pen, DSBrush brush, DSPoint[] p) { DrawPolygon(pen, brush, p, true); }
        public virtual void DrawPolygon(DSPen pen, DSBrush brush, DSPoint[] p, bool closeCurve) { }
        public virtual void DrawClosedCurve(DSPen pen, DSBrush brush, DSPoint[] p) { }
        public virtual void DrawCurve(DSPen pen, DSPoint[] p, double tension) { }
        public virtual void DrawRectangle(DSPen pen, DSBrush brush, DSRectangle r) { }
        public virtual void DrawRectangle(DSPen pen, DSBrush brush, double x, double y, double w, double h) { }

        /// <summary>
        /// The base ignores cornerRadius and draws a square-cornered rectangle through the
        /// three-argument overload.
        /// </summary>
        public virtual void DrawRectangle(DSPen pen, DSBrush brush, DSRectangle r, double cornerRadius)
        {
            DrawRectangle(pen, brush, r);
        }


		/// <summary>
		/// Pen and brush pixels are reduced to their color and routed to the DSColor overload, the
		/// only one a back end needs to override; a null pen or brush is not checked here.
		/// </summary>
		public virtual void DrawPixel(DSPen pen, DSPoint p)
		{
			DrawPixel(pen.GetColor(), p);
		}

		public virtual void DrawPixel(DSBrush brush, DSPoint p)
		{
			DrawPixel(brush.GetColor(), p);
		}

        public virtual void DrawPixel(DSColor c, DSPoint p) { }

		/// <summary>
		/// FontUpperCase 1 uppercases and 2 lowercases, so "Ab" becomes "AB" or "ab"; any other
		/// value, a null or empty string, or a null font leaves the text unchanged.
		/// </summary>
		public static string TestTransformation(string s, DSFont f)
		{
			if (null == s || "" == s || null == f)
				return s;

			if (f.FontUpperCase == 1)
				s = s.ToUpper();
			if (f.FontUpperCase == 2)
				s = s.ToLower();

			return s;
		}
    }
}
