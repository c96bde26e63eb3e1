using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing
{
    /// <summary>
    /// Provides an interface for painting on Xamarin.Forms UI elements using DSGraphics methods.
    /// </summary>
    public class DSGraphicsMAUI : DSGraphics
    {
        /// <summary>
        /// UI collection to draw to
        /// </summary>
        public IList<View> uiCollection = null;

        /// <summary>
        /// The last rendered ui element.
        /// </summary>
        public View LastRenderedUIElement = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public DSGraphicsMAUI()
        {
        }

        /// <summary>
        /// Creates a DSGraphics object from a VisualElement.
        /// </summary>
        /// <param name="uiElement">Visual Element...</param>
        /// <returns>Returns the created DSGraphics object</returns>
        public static DSGraphics FromUIElement(VisualElement uiElement, DSRectangle RenderSize)
        {
            DSGraphics gr = null;
            // Only a Layout<View> can host drawn children; for any other element null is returned
            // and no drawing surface exists.
            if (uiElement is Layout<View>)
            {
                ((Layout<View>)uiElement).Children.Clear();
                // Existing children are removed before the graphics object is built, so every call
                // starts from an empty surface and earlier drawings are discarded.
                gr = new DSGraphicsMAUI(uiElement, RenderSize);
                ((Layout)uiElement).IsClippedToBounds = true;
            }
            return gr;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DSGraphicsMAUI(VisualElement uie, DSRectangle rr)
        {
            // The element is first passed through DSUIHelper.GetUIPanel, so drawing goes into the
            // panel it returns; if that panel is not a Layout<View>, uiCollection stays null and
            // Render will throw on the first drawn element.
            uie = DSUIHelper.GetUIPanel(uie);
            if (uie is Layout<View>)
            {
                uiCollection = ((Layout<View>)uie).Children;
            }
            ClipRectangle = rr;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DSGraphicsMAUI(IList<View> c, DSRectangle rr)
        {
            uiCollection = c;
            ClipRectangle = rr;
        }

        /// <summary>
        /// Activates autoflush.
        /// Note : This method is not present in the .Net GDI implementation.
        /// </summary>
        public override bool AutoFlush
        {
            get { return autoFlush; }
            set
            {
                autoFlush = value;
            }
        }

        /// <summary>
        /// Flushes this instance.
        /// Note : This method default implementation in the .Net GDI implementation is to do nothing.
        /// </summary>
        public override void Flush()
        {
            if (AutoFlush)
            {
            }

        }

        /// <summary>
        /// Flushes this instance.
        /// Note : This method default implementation in the .Net GDI implementation is to do nothing.
        /// </summary>
        public override async Task FlushAsync()
        {
            if (AutoFlush)
            {
            }
        }

        /// <summary>
        /// Closes this instance.
        /// Note : This method is not present in the .Net GDI implementation.
        /// </summary>
        public override void Close()
        {
            // Close runs Flush and only forgets the last element; the drawn children remain in the
            // container.
            Flush();
            LastRenderedUIElement = null;
        }

        /// <summary>
        /// Dispose this instance.
        /// Note : This method is not present in the .Net GDI implementation.
        /// </summary>
        public override async Task CloseAsync()
        {
            await FlushAsync();
            LastRenderedUIElement = null;
        }

        /// <summary>
        /// Dispose this instance.
        /// Note : This method is not present in the .Net GDI implementation.
        /// </summary>
        public override void Dispose()
        {
            // After Dispose the collection reference is gone, so any further drawing call throws.
            uiCollection = null;
            LastRenderedUIElement = null;
        }

        /// <summary>
        /// Gets the horizontal resolution of this DSGraphics object. The resolution is given in dots per inch.
        /// </summary>
        public override double DpiX
        {
            get
            {
                // A CustomDpi of zero means it was not set, and 96 dpi is used.
                return CustomDpi == 0 ? 96 : CustomDpi;
            }
        }

        /// <summary>
        /// Gets the vertical resolution of this DSGraphics object. The resolution is given in dots per inch.
        /// </summary>
        public override double DpiY
        {
            get
            {
                return CustomDpi == 0 ? 96 : CustomDpi;
            }
        }

        /// <summary>
        /// Computes the size of the string in pixel
        /// </summary>
        /// <param name="s">The string to be measured</param>
        /// <param name="f">The Font used to rendered the string</param>
        /// <returns>Returns the size in Pixel of the Sting rendered with the font f</returns>
        public override DSSize MeasureString(string s, DSFont f, double width = 0)
        {
            // Null or empty text, or no font, measures as an empty size rather than throwing.
            if (f == null || s == null || s == "") { return new DSSize(); }
            return f.MeasureString(s, width);
        }

        public override double GetFontHeight(DSFont f)
        {
            if (f == null) { return 0; }
            // The measured sample mixes tall and descending characters so the height covers a
            // whole line.
            return (double)MeasureString("HYyq|", f)?.Height;
        }

        /// <summary>
        /// Renders an UIElement.
        /// </summary>
        public void Render(View el)
        {
            // Every drawing call ends here: each shape becomes one more child of the container, in
            // call order, so later calls sit on top of earlier ones.
            uiCollection.Add(el);
            LastRenderedUIElement = el;
        }

        /// <summary>
        /// This methods is being called in all other draw method to determine if there is no drawing to do.
        /// </summary>
        protected static bool IsBrushPenEmpty(DSPen pen, DSBrush brush)
        {
            // True when neither the pen nor the brush would leave anything visible: both null, or
            // each one null or fully transparent. Callers return without drawing in that case.
            if ((pen == null && brush == null) || 
                ((pen == null || pen.IsEmptyOrTransparent()) && 
                 (brush == null || brush.IsEmptyOrTransparent())))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a rectangle with negative width or height into the same area with positive sizes,
        /// e.g. X=10, Width=-4 becomes X=6, Width=4. A rectangle with both sizes negative is
        /// flipped in both directions by the two steps.
        /// </summary>
        public static DSRectangle FixRect(DSRectangle r)
        {
            if (r.Width < 0) { r = new DSRectangle(r.X + r.Width, r.Y, -r.Width, r.Height); }
            if (r.Height < 0) { r = new DSRectangle(r.X, r.Y + r.Height, r.Width, -r.Height); }
            return r;
        }
        /// <summary>
        /// Draws the image represented by the specified System.Drawing.Image object
        /// at the specified location, and with a default size.
        /// </summary>
        public override void DrawImage(DSImage i, DSPoint p)
        {
            DrawImage(i, p.X, p.Y);
        }

        /// <summary>
        /// Draws the image represented by the specified System.Drawing.Image object
        /// at the specified location, and with a default size.
        /// </summary>
        public override void DrawImage(DSImage i, double x, double y)
        {
            if (i == null) { return; }
            Xamarin.Forms.ImageSource img = i.o1;
            Image im = new Image();
            im.Source = img;
            // Placement works through the left and top margin of an element aligned Start/Start in
            // the container, so x and y are offsets from the container's top-left corner.
            im.Margin = new DSThickness(x, y, 0, 0);
            // Width and height are requested only when they are positive and not NaN; otherwise
            // the image keeps the size the layout gives it.
            if (i.Width > 0 && !double.IsNaN(i.Width)) { im.WidthRequest = i.Width; }
            if (i.Height > 0 && !double.IsNaN(i.Height)) { im.HeightRequest = i.Height; }
            im.HorizontalOptions = LayoutOptions.Start;
            im.VerticalOptions = LayoutOptions.Start;
            Render(im);
        }

        /// <summary>
        /// Draws the image represented by the specified System.Drawing.Image object
        /// at the specified location, scaled to the specified size
        /// </summary>
        public override void DrawImage(DSImage i, DSRectangle r)
        {
            DrawImage(i, r.X, r.Y, r.Width, r.Height);
        }

        /// <summary>
        /// Draws the image represented by the specified System.Drawing.Image object
        /// at the specified location, scaled to the specified size
        /// </summary>
        public override void DrawImage(DSImage i, double x, double y, double w, double h)
        {
            if (i == null) { return; }
            Xamarin.Forms.ImageSource img = i.o1;
            Image im = new Image();
            // Aspect.Fill stretches the image to exactly w by h, ignoring its own aspect ratio.
            im.Aspect = Aspect.Fill;
            im.WidthRequest = w;
            im.HeightRequest = h;
            im.Source = img;
            im.Margin = new DSThickness(x, y, 0, 0);
            im.HorizontalOptions = LayoutOptions.Start;
            im.VerticalOptions = LayoutOptions.Start;
            Render(im);
        }

        /// <summary>
        /// Draws the image represented by the specified System.Drawing.Image object
        /// at the specified destination, and  cropped to the "source" rectangle
        /// </summary>
        public override void DrawImage(DSImage i, DSPoint r, DSRectangle r1)
        {
            DrawImage(i, new DSRectangle(r.X, r.Y, r1.Width, r1.Height),r1);
        }

        /// <summary>
        /// Draws the image represented by the specified System.Drawing.Image object
        /// at the destination rectangle, and  cropped to the "source" rectangle
        /// </summary>
        public override void DrawImage(DSImage i, DSRectangle r, DSRectangle r1)
        {
            // The source rectangle r1 is normalized but not used further, so the whole image is
            // drawn stretched into r rather than cropped.
            r = FixRect(r);
            r1 = FixRect(r1);
            {
                DSImage i1 = i;
                DrawImage(i1, r);
            }
        }

        public override async Task DrawImageAsync(DSImage i, DSPoint p)
        {
            DrawImage(i, p);
        }

        public override async Task DrawImageAsync(DSImage i, DSRectangle r)
        {
            DrawImage(i, r);
        }

        public override async Task DrawImageAsync(DSImage i, DSRectangle r, DSRectangle r1)
        {
            r = FixRect(r);
            r1 = FixRect(r1);
            {
                DSImage i1 = i;
                DrawImage(i1, r);
            }
        }

        /// <summary>
        /// Draws the specified Image using its original physical size at the ALocated point (using Android Specific)
        /// </summary>
        public override void DrawImageUnscaled(DSImage i, DSPoint p)
        {
            DrawImage(i, p.X, p.Y);
        }

        /// <summary>
        /// Draws the specified Image using its original physical size at the ALocated point (using Android Specific)
        /// </summary>
        public override void DrawImageUnscaled(DSImage i, DSRectangle r)
        {
            DrawImage(i, r.X, r.Y);
        }

        /// <summary>
        /// Draws the specified Image using its original physical size at the ALocated point (using Android Specific)
        /// </summary>
        public override void DrawImageUnscaled(DSImage i, double x, double y)
        {
            DrawImage(i, x, y);
        }

        /// <summary>
        /// Draws the specified Image using its original physical size at the ALocated point (using Android Specific)
        /// </summary>
        public override void DrawImageUnscaled(DSImage i, double x, double y, double w, double h)
        {
            // The width and height arguments are ignored; the image is placed at x, y with its own
            // size.
            DrawImage(i, x, y);
        }

        /// <summary>
        /// Draws the specified text string at the specified location with the specified
        /// DSBrush and System.Drawing.Font objects.
        /// </summary>
        public override object DrawString(string s, DSFont f, DSBrush b, DSPoint p)
        {
            return DrawString(s, f, b, p.X, p.Y, null);
        }

        /// <summary>
        /// Draws the specified text string in the specified rectangle with the specified
        /// DSBrush and System.Drawing.Font objects.
        /// </summary>
        public override object DrawString(string s, DSFont f, DSBrush b, DSRectangle r)
        {
            return DrawString(s, f, b, r, null);
        }

        /// <summary>
        /// Draws the specified text string at the specified location with the specified
        /// DSBrush and System.Drawing.Font objects.
        /// </summary>
        public override object DrawString(string s, DSFont f, DSBrush b, double x, double y)
        {
            return DrawString(s, f, b, x, y, null);
        }

        /// <summary>
        /// Draws the specified text string at the specified location with the specified
        /// DSBrush and System.Drawing.Font objects.
        /// </summary>
        public override object DrawString(string s, DSFont f, DSBrush b, DSPoint p, DSStringFormat sf, string tool_tip = null)
        {
            return DrawString(s, f, b, p.X, p.Y, sf);
        }

        public static View GetStringUIElement(string s, DSFont f, DSBrush b, DSRectangle r, DSStringFormat sf)
        {
            if (s == null || s == "" || f == null || IsBrushPenEmpty(null, b)) { return null; }
            r = FixRect(r);
            // Rectangles of one pixel or less in either direction produce no label.
            if (r.Width <= 1 || r.Height <= 1) { return null; }
            s = DSGraphicsBase.TestTransformation(s, f);
            Label l = new Label();
            l.Text = s;
            l.FontFamily = f.FontFamily;
            l.FontSize = f.FontSize;
            l.FontAttributes = f.FontAttributes;
            l.WidthRequest = r.Width;
            l.HeightRequest = r.Height;
            l.LineBreakMode = LineBreakMode.WordWrap;
            l.TextColor = b?.GetColor();
            if (sf != null)
            {
                if (sf.Alignment == StringAlignment.Near)
                {
                    l.HorizontalTextAlignment = TextAlignment.Start;
                }
                if (sf.Alignment == StringAlignment.Far)
                {
                    l.HorizontalTextAlignment = TextAlignment.End;
                }
                if (sf.Alignment == StringAlignment.Center)
                {
                    l.HorizontalTextAlignment = TextAlignment.Center;
                }
                // Justify has no label equivalent and is drawn left-aligned.
                if (sf.Alignment == StringAlignment.Justify)
                {
                    l.HorizontalTextAlignment = TextAlignment.Start;
                }
                // For bottom alignment the rectangle is shrunk to one text line at its bottom
                // edge, e.g. Y=0, Height=100, text height 20 gives Y=80, Height=20. The label's
                // own HeightRequest was already set from the full rectangle above and is not
                // changed here.
                if (sf.LineAlignment == StringAlignment.Far)
                {
                    DSSize ss = f.MeasureString(s);
                    double w = ss.Width;
                    double h = ss.Height;
                    r.Y = r.Y + r.Height - h;
                    r.Height = h;
                }
                if (sf.LineAlignment == StringAlignment.Center)
                {
                    DSSize ss = f.MeasureString(s);
                    double w = ss.Width;
                    double h = ss.Height;
                    // Centering uses the measured single-line height: Y=0, Height=100, text height
                    // 20 gives Y=40.
                    r.Y = r.Y + r.Height / 2 - h / 2;
                    r.Height = h;
                }
                // Vertical text is rotated 90 degrees around a pivot at its left edge; width and
                // height requests are swapped so the rotated label covers the original rectangle,
                // and Y is moved up by the text height to offset the pivot. This test compares the
                // whole FormatFlags value, so it applies only when DirectionVertical is the only
                // flag set.
                if (sf.FormatFlags == StringFormatFlags.DirectionVertical)
                {
                    DSSize ss = f.MeasureString(s);
                    double w = ss.Width;
                    double h = ss.Height;
                    r.Width = h;
                    l.WidthRequest = r.Height;
                    l.HeightRequest = r.Width;
                    l.Rotation = 90;
                    l.AnchorX = 0;
                    l.AnchorY = 1;
                    r.Y = r.Y - r.Width;
                }
            }
            l.HorizontalOptions = LayoutOptions.Start;
            l.VerticalOptions = LayoutOptions.Start;
            l.Margin = new DSThickness(r.X, r.Y, 0, 0);
            return l;
        }

        /// <summary>
        /// Draws the specified text string in the specified rectangle with the specified
        /// DSBrush and System.Drawing.Font objects.
        /// </summary>
        public override object DrawString(string s, DSFont f, DSBrush b, DSRectangle r, DSStringFormat sf, string tool_tip = null)
        {
            if (s == null || s == "" || f == null) { return null; }
            View el = GetStringUIElement(s, f, b, r, sf);
            if (el != null)
            {
                Render(el);
            }
            return el;
        }

        public static View GetStringUIElement(string s, DSFont f, DSBrush b, double x, double y, DSStringFormat sf)
        {
            if (s == null || s == "" || f == null || IsBrushPenEmpty(null, b)) { return null; }
            Label l = new Label();
            s = DSGraphicsBase.TestTransformation(s, f);
            l.Text = s;
            l.FontFamily = f.FontFamily;
            l.FontSize = f.FontSize;
            l.FontAttributes = f.FontAttributes;
            l.TextColor = b?.GetColor();
            if (sf != null)
            {
                // With point placement, Far and Center shift x left by the full or half measured
                // text width, so the given x becomes the text's right edge or its center: x=100,
                // width 40 gives 60 or 80.
                if (sf.Alignment == StringAlignment.Far)
                {
                    DSSize ss = f.MeasureString(s);
                    double w = ss.Width;
                    x -= w;
                }
                else if (sf.Alignment == StringAlignment.Center)
                {
                    DSSize ss = f.MeasureString(s);
                    double w = ss.Width;
                    x -= w / 2;
                }
                if (sf.Alignment == StringAlignment.Near)
                {
                    l.HorizontalTextAlignment = TextAlignment.Start;
                }
                if (sf.Alignment == StringAlignment.Far)
                {
                    l.HorizontalTextAlignment = TextAlignment.End;
                }
                if (sf.Alignment == StringAlignment.Center)
                {
                    l.HorizontalTextAlignment = TextAlignment.Center;
                }
                if (sf.Alignment == StringAlignment.Justify)
                {
                    l.HorizontalTextAlignment = TextAlignment.Start;
                }
                if (sf.FormatFlags == StringFormatFlags.DirectionVertical)
                {
                    DSSize ss = f.MeasureString(s);
                    l.Rotation = 90;
                    l.AnchorX = 0;
                    l.AnchorY = 1;
                    y -= ss.Height;
                }
            }
            l.HorizontalOptions = LayoutOptions.Start;
            l.VerticalOptions = LayoutOptions.Start;
            l.Margin = new DSThickness(x, y, 0, 0);
            return l;
        }

        /// <summary>
        /// Draws the specified text at the specified location with the specified ntextAlign formtting (Android Specific)
        /// </summary>
        public override object DrawString(string s, DSFont f, DSBrush b, double x, double y, DSStringFormat sf)
        {
            if (s == null || s == "" || f == null) { return null; }
            View el = GetStringUIElement(s, f, b, x, y, sf);
            if (el != null)
            {
                Render(el);
            }
            return el;
        }

        /// <summary>
        /// Draws a system.Drawing.Line using the pen p between the two given points
        /// </summary>
        public override void DrawLine(DSPen pen, DSPoint p, DSPoint p1)
        {
            DrawLine(pen, p.X, p.Y, p1.X, p1.Y);
        }

        /// <summary>
        /// Draws a system.Drawing.Line using the pen "pen" between the two given points
        /// </summary>
        public override void DrawLine(DSPen pen, double x, double y, double x1, double y1)
        {
            if (IsBrushPenEmpty(pen, null)) { return; }
            // Only vertical and horizontal lines are drawn, as filled rectangles as thick as the
            // pen; the thickness extends to the right of a vertical line and below a horizontal
            // one. Diagonal lines are drawn as a rotated bar. A reversed line gives a negative size, which
            // DrawRectangle normalizes.
            if (x == x1)
            {
                DrawRectangle(null, DSBrush.GatBrush(pen.GetColor()), new DSRectangle(x, y, pen.Thickness, y1 - y));
                return;
            }
            if (y == y1)
            {
                DrawRectangle(null, DSBrush.GatBrush(pen.GetColor()), new DSRectangle(x, y, x1 - x, pen.Thickness));
                return;
            }
            BoxView line = new BoxView();
            line.Color = pen.GetColor();
            line.WidthRequest = Math.Sqrt((x1 - x) * (x1 - x) + (y1 - y) * (y1 - y));
            line.HeightRequest = pen.Thickness;
            line.AnchorX = 0;
            line.AnchorY = 0;
            line.Rotation = Math.Atan2(y1 - y, x1 - x) * 180 / Math.PI;
            line.Margin = new DSThickness(x, y, 0, 0);
            line.HorizontalOptions = LayoutOptions.Start;
            line.VerticalOptions = LayoutOptions.Start;
            Render(line);
        }

        /// <summary>
        /// Draws the System.Drawing.Ellipse using the pen p and filled with drawing DSBrush
        /// </summary>
        public override object DrawEllipse(DSPen pen, DSBrush brush, DSRectangle r)
        {
            return DrawEllipse(pen, brush, r.X, r.Y, r.Width, r.Height);
        }

        /// <summary>
        /// Draws the System.Drawing.Ellipse using the pen p and filled with drawing DSBrush
        /// </summary>
        public override object DrawEllipse(DSPen pen, DSBrush brush, double x, double y, double w, double h)
        {
            return DrawEllipse(pen, brush, x, y, w, h, 0);
        }


        /// <summary>
        /// Draws the System.Drawing.Ellipse using the pen p and filled with drawing DSBrush
        /// </summary>
        public override object DrawEllipse(DSPen pen, DSBrush brush, double x, double y, double w, double h, double angle)
        {
            return null;
        }

        /// <summary>
        /// Draws a pie shape defined by an ellipse specified by a coordinate pair,
        /// a width, a height, and two radial lines
        /// </summary>
        public override void DrawPie(DSPen pen, DSBrush brush, DSRectangle r, double startAngle, double sweepAngle)
        {
            DrawPie(pen, brush, r.X, r.Y, r.Width, r.Height, startAngle, sweepAngle);
        }

        /// <summary>
        /// Draws a pie shape defined by an ellipse specified by a coordinate pair,
        /// a width, a height, and two radial lines
        /// </summary>
        public override void DrawPie(DSPen pen, DSBrush brush, double x, double y, double w, double h, double startAngle, double sweepAngle)
        {
        }

        /// <summary>
        /// Draws the System.Drawing.Arc representing an ellipse segment defined by a display.shape and two rad
        /// </summary>
        public override void DrawArc(DSPen pen, DSBrush brush, DSRectangle r, double startAngle, double sweepAngle)
        {
        }

        /// <summary>
        /// Draws a polygon defined by an array of points
        /// </summary>
        public override void DrawPolygon(DSPen pen, DSBrush brush, DSPoint[] p, bool closeCurve)
        {
        }

        /// <summary>
        /// Draws a Curve defined by an array of points
        /// </summary>
        public override void DrawCurve(DSPen pen, DSPoint[] p, double tension)
        {
        }

        /// <summary>
        /// Draws a Curve defined by an array of points
        /// </summary>
        public override void DrawClosedCurve(DSPen pen, DSBrush brush, DSPoint[] p)
        {
        }

        /// <summary>
        /// Draws a rectangle specified by a coordinate pair, a width, and a height and with rounded corners
        /// </summary>
        public override void DrawRectangle(DSPen pen, DSBrush brush, DSRectangle r, double cornerRadius)
        {
            if (IsBrushPenEmpty(pen, brush)) { return; }
            r = FixRect(r);
            View box = new BoxView();
            box.WidthRequest = r.Width;
            box.HeightRequest = r.Height;

            // A visible pen with positive thickness switches the element from a BoxView to a
            // Frame, because only the Frame offers a border color and corner radius; the pen
            // thickness becomes the Frame padding.
            if (pen != null && pen.Thickness > 0 && !pen.IsEmptyOrTransparent())
            {
                box = new Frame();
                box.WidthRequest = r.Width;
                box.HeightRequest = r.Height;
                ((Frame)box).BorderColor = pen.GetColor();
                ((Frame)box).Padding = new DSThickness(pen.Thickness, pen.Thickness, pen.Thickness, pen.Thickness);
            }
            if (brush != null)
            {
                box.BackgroundColor = brush.GetColor();
                // On a BoxView the fill is also set through Color, not only through
                // BackgroundColor.
                if (box is BoxView) { ((BoxView)box).Color = brush.GetColor(); }
            }
            else
            {
                box.BackgroundColor = Color.Transparent;
            }
            // The corner radius only applies to the Frame; on a plain BoxView it is dropped.
            if (box is Frame) { ((Frame)box).CornerRadius = (float)cornerRadius; }
            box.Margin = new DSThickness(r.X, r.Y, 0, 0);
            box.HorizontalOptions = LayoutOptions.Start;
            box.VerticalOptions = LayoutOptions.Start;
            Render(box);
        }

        /// <summary>
        /// Draws a rectangle specified by a coordinate pair, a width, and a height.
        /// </summary>
        public override void DrawRectangle(DSPen pen, DSBrush brush, DSRectangle r)
        {
            DrawRectangle(pen, brush, r, 0);
        }

        /// <summary>
        /// Draws a rectangle specified by a coordinate pair, a width, and a height.
        /// </summary>
        public override void DrawRectangle(DSPen pen, DSBrush brush, double x, double y, double w, double h)
        {
            DrawRectangle(pen, brush, new DSRectangle(x, y, w, h), 0);
        }

        /// <summary>
        /// Draws the a pixel represented by the pen
        /// </summary>
        public override void DrawPixel(DSPen pen, DSPoint p)
        {
            if (pen == null || pen.IsEmptyOrTransparent()) { return; }
            // pen.o is passed on to the DSBrush overload, so the pixel is drawn as a filled 1x1
            // rectangle.
            DrawPixel(pen.o, p);
        }

        /// <summary>
        /// Draws the a pixel represented by the color (Android Specific)
        /// </summary>
        public override void DrawPixel(DSBrush brush, DSPoint p)
        {
            if (brush == null || brush.IsEmptyOrTransparent()) { return; }
            DrawRectangle(null, brush, new DSRectangle(p.X, p.Y, 1, 1));
        }

        /// <summary>
        /// Draws a Point with the specified Color
        /// </summary>
        public override void DrawPixel(DSColor c, DSPoint p)
        {
            if (c == null) { return; }
            DrawRectangle(null, DSBrush.GatBrush(c), new DSRectangle(p.X, p.Y, 1, 1));
        }
    }

}    
