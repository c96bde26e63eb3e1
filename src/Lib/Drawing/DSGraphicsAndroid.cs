/*
 * Implements the DSGraphics drawing surface on an Android Canvas held in field o, turning DS
 * fonts, brushes, pens, images and rectangles into Android Typeface, Paint, Bitmap and Rect values
 * by casts. Most overloads forward to a few core methods: images end at DrawBitmap with a source
 * and destination rectangle, text at a StaticLayout for rectangles or Canvas.DrawText for points,
 * and shapes at canvas primitives. Measuring and drawing text both scale font size by DpiX/96, so
 * a CustomDpi set on the base class changes measured and drawn sizes alike. Paints and layouts
 * made per call are disposed before returning, and the canvas is disposed together with this
 * object.
 */
using Android.Graphics;
using Android.Text;
using Android.Widget;

namespace GALRALIX.Lib.Drawing
{
    public class DSGraphicsAndroid : DSGraphics
    {
        /// <summary>
        /// Every draw call targets this canvas; DrawString translates it temporarily and
        /// DrawPolygon clips it temporarily, and both put it back before returning.
        /// </summary>
        public Canvas o;
        /// <summary>
        /// The canvas passed in is disposed by Dispose, so the caller gives up its use afterwards;
        /// ClipRectangle is only stored here and no canvas clip is set from it.
        /// </summary>
        public DSGraphicsAndroid(Canvas o1, DSRectangle r)
        {
            o = o1;
            ClipRectangle = r;
        }

        /// <summary>
        /// Null or empty text, or a null font, gives an empty size. With a positive width, the text
        /// wraps inside a TextView measured with an AtMost spec, so the width never exceeds width
        /// and the height covers all wrapped lines; otherwise the width is the single-line advance
        /// and the height is one line's spacing.
        /// </summary>
        public override DSSize MeasureString(string s, DSFont f, double width = 0)
        {
            if (f == null || s == null || s == "")
                return new DSSize();

            Typeface font = (Typeface)f;
            if (font == null)
                return new DSSize();

            // The same transformation is applied in DrawString, so measured and drawn text agree.
            s = TestTransformation(s, f);

            if (width > 0)
            {
                var textView = new TextView(Android.App.Application.Context);
                textView.Typeface = font;
                textView.SetText(s, TextView.BufferType.Normal);
                // Example: FontSize 12 at the default DpiX of 96 gives 12 px; with CustomDpi 144
                // it gives 18 px.
                textView.SetTextSize(Android.Util.ComplexUnitType.Px, (float)(f.FontSize * DpiX / 96));
                var widthSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec((int)(width), Android.Views.MeasureSpecMode.AtMost);
                var heightSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec(0 /*ignored*/, Android.Views.MeasureSpecMode.Unspecified);
                textView.Measure(widthSpec, heightSpec);
                DSSize r1 = new DSSize(textView.MeasuredWidth, textView.MeasuredHeight);
                textView.Dispose();
                return r1;
            }

            TextPaint paint = new TextPaint();
            paint.SetTypeface(font);
            paint.TextSize = (float)(f.FontSize * DpiX / 96);
            // FontSpacing is the recommended distance between lines, so this height is one line
            // however many newlines s holds.
            DSSize r = new DSSize(paint.MeasureText(s), paint.FontSpacing);
            paint.Dispose();

            return r;
        }

        /// <summary>
        /// The canvas is disposed before the base class runs its own cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (o != null)
                o.Dispose();
            base.Dispose();
        }

        public override void Close()
        {
        }

        /// <summary>
        /// Any nonzero CustomDpi overrides the value; otherwise 96 makes the font scale factor 1,
        /// so font sizes pass through as pixels.
        /// </summary>
        public override double DpiX
        {
            get
            {
                if (CustomDpi != 0)
                    return CustomDpi;

                return 96;
            }
        }
        public override double DpiY
        {
            get
            {
                if (CustomDpi != 0)
                    return CustomDpi;

                return 96;
            }
        }
        /// <summary>
        /// Gives the same height as an unwrapped MeasureString, and zero for a null font.
        /// </summary>
        public override double GetFontHeight(DSFont f)
        {
            if (f == null)
                return 0;

            TextPaint paint = new TextPaint();
            paint.SetTypeface((Typeface)f);
            paint.TextSize = (float)(f.FontSize * DpiX / 96);
            double r = paint.FontSpacing;
            paint.Dispose();

            return r;
        }

        public override void DrawImage(DSImage i, DSPoint p)
        {
            o.DrawBitmap((Bitmap)i, (float)p.X, (float)p.Y, null);
        }
        /// <summary>
        /// The source spans the whole image, so the image is stretched to fill r.
        /// </summary>
        public override void DrawImage(DSImage i, DSRectangle r)
        {
            DrawImage(i, r, new DSRectangle(0, 0, i.Width, i.Height));
        }
        public override void DrawImage(DSImage i, double x, double y)
        {
            o.DrawBitmap((Bitmap)i, (float)x, (float)y, null);
        }
        public override void DrawImage(DSImage i, double x, double y, double w, double h)
        {
            DrawImage(i, new DSRectangle(x, y, w, h));
        }
        /// <summary>
        /// The destination keeps the source rectangle's size, so the cropped part is drawn unscaled
        /// with its top-left at r.
        /// </summary>
        public override void DrawImage(DSImage i, DSPoint r, DSRectangle r1)
        {
            DrawImage(i, new DSRectangle(r.X, r.Y, r1.Width, r1.Height), r1);
        }
        /// <summary>
        /// r1 selects bitmap pixels, converted to an integer Rect, and r is the destination; the
        /// canvas scales the one onto the other.
        /// </summary>
        public override void DrawImage(DSImage i, DSRectangle r, DSRectangle r1)
        {
            o.DrawBitmap((Bitmap)i, (Rect)r1, r.ToRectF(), null);
        }

        public override void DrawImageUnscaled(DSImage i, DSPoint p)
        {
            DrawImage(i, p.X, p.Y);
        }
        /// <summary>
        /// Only the rectangle's position is used; its size plays no part.
        /// </summary>
        public override void DrawImageUnscaled(DSImage i, DSRectangle r)
        {
            DrawImage(i, r.X, r.Y);
        }
        public override void DrawImageUnscaled(DSImage i, double x, double y)
        {
            DrawImage(i, x, y);
        }
        /// <summary>
        /// Unlike the other unscaled overloads, this one passes w and h on, so the image is
        /// stretched to that size.
        /// </summary>
        public override void DrawImageUnscaled(DSImage i, double x, double y, double w, double h)
        {
            DrawImage(i, x, y, w, h);
        }

        public override object DrawString(string s, DSFont f, DSBrush b, DSPoint p)
        {
            return DrawString(s, f, b, p.X, p.Y, null);
        }
        public override object DrawString(string s, DSFont f, DSBrush b, DSRectangle r)
        {
            return DrawString(s, f, b, r, null);
        }
        public override object DrawString(string s, DSFont f, DSBrush b, double x, double y)
        {
            return DrawString(s, f, b, x, y, null);
        }
        public override object DrawString(string s, DSFont f, DSBrush b, DSPoint p, DSStringFormat sf, string tool_tip = null)
        {
            return DrawString(s, f, b, p.X, p.Y, sf);
        }
        /// <summary>
        /// Always returns null. A rectangle with zero or negative width draws nothing; r.Height is
        /// not used, so wrapped lines below the rectangle are still drawn.
        /// </summary>
        public override object DrawString(string s, DSFont f, DSBrush b, DSRectangle r, DSStringFormat sf, string tool_tip = null)
        {
            if (s == null || s == "" || f == null || b == null || b.IsEmptyOrTransparent() || r == null || r.Width <= 0)
                return null;

            Paint pen = (Paint)b;
            if (pen == null)
                return null;

            Typeface font = (Typeface)f;
            if (font == null)
                return null;

            // The text paint starts from the brush's paint, which gives the colour; typeface and
            // size are then set on this new paint only.
            TextPaint paint = new TextPaint(pen);
            paint.SetTypeface(font);
            paint.TextSize = (float)(f.FontSize * DpiX / 96);

            s = TestTransformation(s, f);
            // The text is lowered by half the font spacing; the caller's rectangle is left as it
            // is.
            double top = r.Y + paint.FontSpacing / 2;

            Android.Text.Layout.Alignment align = Android.Text.Layout.Alignment.AlignNormal;
            if (sf != null)
            {
                // Near alignment, and any other value, keeps the layout's normal left
                // alignment.
                if (sf.Alignment == StringAlignment.Far)
                    align = Android.Text.Layout.Alignment.AlignOpposite;
                if (sf.Alignment == StringAlignment.Center)
                    align = Android.Text.Layout.Alignment.AlignCenter;
            }

            // The wrapping width is truncated to whole pixels, and line spacing is 1.3 times the
            // font's. Centre and right alignment come from the layout alignment, and the paint
            // keeps its default left alignment.
            StaticLayout layout = new StaticLayout(s, paint, (int)r.Width, align, (float)1.3, 0, false);
            // The layout draws from the canvas origin, so the canvas is moved to the text's
            // top-left first.
            o.Translate((float)r.X, (float)top);
            layout.Draw(o);
            layout.Dispose();
            paint.Dispose();
            // The exact negative translation brings the canvas back to where it was, so later
            // calls draw at their own coordinates.
            o.Translate(-(float)r.X, -(float)top);
            return null;
        }
        /// <summary>
        /// Draws one unwrapped line. DrawText takes y as the baseline; lowering it by half the
        /// spacing makes y act near the top, for example FontSpacing 16 puts the baseline at y+8.
        /// </summary>
        public override object DrawString(string s, DSFont f, DSBrush b, double x, double y, DSStringFormat sf)
        {
            if (s == null || s == "" || f == null || b == null || b.IsEmptyOrTransparent())
                return null;

            Paint pen = (Paint)b;
            if (pen == null)
                return null;

            Typeface font = (Typeface)f;
            if (font == null)
                return null;

            TextPaint paint = new TextPaint(pen);
            paint.SetTypeface(font);
            paint.TextSize = (float)(f.FontSize * DpiX / 96);

            s = TestTransformation(s, f);

            y += paint.FontSpacing / 2;

            // With Far the text ends at x, and with Center it is centred on x; anything else
            // starts it at x.
            if (sf != null)
            {
                if (sf.Alignment == StringAlignment.Far)
                    paint.TextAlign = Paint.Align.Right;
                if (sf.Alignment == StringAlignment.Center)
                    paint.TextAlign = Paint.Align.Center;
            }
            o.DrawText(s, (float)x, (float)y, paint);
            paint.Dispose();
            return null;
        }

        public override void DrawLine(DSPen pen, DSPoint p, DSPoint p1)
        {
            DrawLine(pen, p.X, p.Y, p1.X, p1.Y);
        }
        /// <summary>
        /// Null or transparent pens draw nothing.
        /// </summary>
        public override void DrawLine(DSPen pen, double x, double y, double x1, double y1)
        {
            if (pen == null || pen.IsEmptyOrTransparent())
                return;

            Paint paint = (Paint)pen;
            if (paint == null)
                return;

            o.DrawLine((float)x, (float)y, (float)x1, (float)y1, paint);
        }
        /// <summary>
        /// The fill is drawn before the outline, so the outline stays on top. Always returns null.
        /// </summary>
        public override object DrawEllipse(DSPen pen, DSBrush brush, DSRectangle r)
        {
            if (brush != null)
                o.DrawOval((RectF)r, (Paint)brush);
            if (pen != null)
                o.DrawOval((RectF)r, (Paint)pen);
            return null;
        }
        public override object DrawEllipse(DSPen pen, DSBrush brush, double x, double y, double w, double h)
        {
            return DrawEllipse(pen, brush, new DSRectangle(x, y, w, h));
        }
        public override object DrawEllipse(DSPen pen, DSBrush brush, double x, double y, double w, double h, double angle)
        {
            return DrawEllipse(pen, brush, x, y, w, h);
        }

        /// <summary>
        /// Angles are in degrees, clockwise from the positive x-axis; useCenter true closes the pie
        /// with two edges to the centre.
        /// </summary>
        public override void DrawPie(DSPen pen, DSBrush brush, DSRectangle r, double startAngle, double sweepAngle)
        {
            if (brush != null)
                o.DrawArc((RectF)r, (float)startAngle, (float)sweepAngle, true, (Paint)brush);
            if (pen != null)
                o.DrawArc((RectF)r, (float)startAngle, (float)sweepAngle, true, (Paint)pen);
        }
        public override void DrawPie(DSPen pen, DSBrush brush, double x, double y, double w, double h, double startAngle, double sweepAngle)
        {
            DrawPie(pen, brush, new DSRectangle(x, y, w, h), startAngle, sweepAngle);
        }
        public override void DrawArc(DSPen pen, DSBrush brush, DSRectangle r, double startAngle, double sweepAngle)
        {
            // useCenter is false, so an arc gets no wedge edges to the centre.
            if (brush != null)
                o.DrawArc((RectF)r, (float)startAngle, (float)sweepAngle, false, (Paint)brush);
            if (pen != null)
                o.DrawArc((RectF)r, (float)startAngle, (float)sweepAngle, false, (Paint)pen);
        }

        /// <summary>
        /// The fill path joins the points in order and is closed back to the first, so p needs at
        /// least one element. The outline is drawn as separate segments, adding the last-to-first
        /// segment only when closeCurve is set.
        /// </summary>
        public override void DrawPolygon(DSPen pen, DSBrush brush, DSPoint[] p, bool closeCurve)
        {
            if (brush != null)
            {
                Path path = new Path();

                path.MoveTo((float)p[0].X, (float)p[0].Y);
                for (int i = 1; i < p.Length; i++)
                    path.LineTo((float)p[i].X, (float)p[i].Y);
                path.Close();
                // The clip is restored after the fill, so later drawing on this canvas is not
                // limited to the polygon's area.
                o.Save();
                o.ClipPath(path);

                o.DrawPath(path, (Paint)brush);
                o.Restore();
            }
            if (pen != null)
            {
                Paint paint = (Paint)pen;
                if (paint == null)
                    return;

                if (closeCurve)
                    o.DrawLine((float)p[p.Length - 1].X, (float)p[p.Length - 1].Y, (float)p[0].X, (float)p[0].Y, paint);

                for (int i = 0; i < p.Length - 1; i++)
                    o.DrawLine((float)p[i].X, (float)p[i].Y, (float)p[i + 1].X, (float)p[i + 1].Y, paint);
            }
        }
        /// <summary>
        /// The points are joined by straight open segments, with no fill.
        /// </summary>
        public override void DrawCurve(DSPen pen, DSPoint[] p, double tension)
        {
            DrawPolygon(pen, null, p, false);
        }
        /// <summary>
        /// The points are joined by straight segments, closed back to the first, and filled when
        /// brush is given.
        /// </summary>
        public override void DrawClosedCurve(DSPen pen, DSBrush brush, DSPoint[] p)
        {
            DrawPolygon(pen, brush, p, true);
        }

        /// <summary>
        /// The fill uses the integer rectangle, the outline the float one; empty or transparent
        /// brushes and pens are skipped.
        /// </summary>
        public override void DrawRectangle(DSPen pen, DSBrush brush, DSRectangle r)
        {
            if (brush != null  && !brush.IsEmptyOrTransparent())
            {
                Paint paint = (Paint)brush;
                if (brush != null)
                    o.DrawRect(r.ToRect(), paint);
            }
            if (pen != null  && !pen.IsEmptyOrTransparent())
            {
                Paint paint = (Paint)pen;
                if (paint == null)
                    return;
                // An outline touching the left or top edge is moved in by one pixel and shrunk by
                // one where the size allows, so r is changed in place. Example: (0,0,10,5) becomes
                // (1,1,9,4), and (0,0,1,1) becomes (1,1,1,1).
                if (r.X == 0)
                {
                    r.X++;
                    if (r.Width > 1)
                        r.Width--;
                }
                if (r.Y == 0)
                {
                    r.Y++;
                    if (r.Height > 1)
                        r.Height--;
                }

                o.DrawRect(r.ToRectF(), paint);
            }
        }
        public override void DrawRectangle(DSPen pen, DSBrush brush, double x, double y, double w, double h)
        {
            DrawRectangle(pen, brush, new DSRectangle(x, y, w, h));
        }
        /// <summary>
        /// A pixel is an outlined 1x1 rectangle, so it is subject to the edge shift at coordinate
        /// zero.
        /// </summary>
        public override void DrawPixel(DSPen pen, DSPoint p)
        {
            if (pen == null || pen.IsEmptyOrTransparent())
                return;

            DrawRectangle(pen, null, new DSRectangle(p.X, p.Y, 1, 1));
        }
        /// <summary>
        /// A pixel is a filled 1x1 rectangle.
        /// </summary>
        public override void DrawPixel(DSBrush brush, DSPoint p)
        {
            if (brush == null || brush.IsEmptyOrTransparent())
                return;

            DrawRectangle(null, brush, new DSRectangle(p.X, p.Y, 1, 1));
        }
        public override void DrawPixel(DSColor c, DSPoint p)
        {
            if (c == null)
                return;

            // The colour becomes a brush through GatBrush and is drawn as a filled 1x1 rectangle.
            DrawRectangle(null, DSBrush.GatBrush(c), new DSRectangle(p.X, p.Y, 1, 1));
        }
    }
}
