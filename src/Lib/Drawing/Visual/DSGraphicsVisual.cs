/*
 * Records drawing calls as a list of visual objects rather than painting them. Each Draw override
 * builds a DSVisual subclass holding the pen, brush and geometry, runs it through FixFigure,
 * stamps the current page and appends it to the shared visual list. FixFigure applies the optional
 * Transform, scaling rectangle and point geometry only when SizeType is SCALED_SIZE_IMAGE and a
 * Scale is set. Many convenience overloads forward to a fuller overload, so they share its storing
 * logic. The page set by SetPage is copied onto each figure as it is stored, so a change affects
 * only figures drawn afterwards.
 */
namespace GALRALIX.Lib.Drawing.Visual
{
    public class DSGraphicsVisual : DSGraphics
    {
        /// <summary>
        /// Optional scaling for new figures; when null, or when its SizeType is anything other than
        /// SCALED_SIZE_IMAGE, figures keep the coordinates they were drawn with.
        /// </summary>
        public DSVisualTransform Transform = null;
        /// <summary>
        /// Starts at 1 and is copied onto every figure at the moment it is added.
        /// </summary>
        int page = 1;

        /// <summary>
        /// Every recorded figure is appended here in drawing order; SetVisualList can swap it for
        /// another list.
        /// </summary>
        DSVisualList visualList = new DSVisualList();
        /// <summary>
        /// Sets the clip rectangle from r. The list starts empty and the page starts at 1.
        /// </summary>
        public DSGraphicsVisual(DSImage o1, DSRectangle r)
        {
            this.ClipRectangle = r;
        }


        /// <summary>
        /// Only figures added after this call get the new page number; figures already in the list
        /// keep theirs.
        /// </summary>
        public void SetPage(int p)
        {
            page = p;
        }
        public int GetPage()
        {
            return page;
        }
        /// <summary>
        /// Later figures go to f, while those recorded before stay in the previous list; passing
        /// null makes the next Add throw.
        /// </summary>
        public void SetVisualList(DSVisualList f)
        {
            visualList = f;
        }
        public DSVisualList GetVisualList()
        {
            return visualList;
        }
        /// <summary>
        /// Stamps the page but does not call FixFigure, so a figure added this way is stored
        /// without Transform scaling. A null figure is ignored.
        /// </summary>
        public void AddToVisualList(DSVisual vo)
        {
            if (vo == null)
                return;

            vo.Page = page;

            visualList.Add(vo);
        }
        /// <summary>
        /// Changes f in place and returns the same instance, or null for null input. Page is set
        /// whether or not scaling applies.
        /// </summary>
        public DSVisual FixFigure(DSVisual f)
        {
            if (f == null)
                return null;

            f.Page = GetPage();

            // Both checks must pass; with SizeType set to another value, a non-null Scale is
            // ignored.
            if (Transform != null && Transform.SizeType == DSSizeType.SCALED_SIZE_IMAGE)
            {
                if(Transform.Scale != null)
                {
                    // Scales both the origin and the size. For example, with Scale 2 x 0.5, a Rect
                    // of (10, 20, 30, 40) becomes (20, 10, 60, 20). Figures such as pie and arc
                    // have only this Rect scaled; their angles are left as they are.
                    f.Rect = new DSRectangle(f.Rect.X * Transform.Scale.Width, f.Rect.Y * Transform.Scale.Height,
                       f.Rect.Width * Transform.Scale.Width, f.Rect.Height * Transform.Scale.Height);

                    if (f is DSVisualImage)
                    {
                        DSRectangle rs = ((DSVisualImage)f).SrcRect;

                    }
                    // Each point is replaced by a scaled one inside the array. For example, with
                    // Scale 2 x 0.5, the point (4, 6) becomes (8, 3). When the figure comes from
                    // DrawPolygon, DrawCurve or DrawClosedCurve, that array is the copy made by
                    // GetPoints, so the caller's array keeps its values.
                    if (f is DSVisualPolygon || f is DSVisualCurve || f is DSVisualClosedCurve)
                    {
                        DSPoint[] pts = null;
                        if (f is DSVisualPolygon)
                            pts = ((DSVisualPolygon)f).Points;
                        if (f is DSVisualCurve)
                            pts = ((DSVisualCurve)f).Points;
                        if (f is DSVisualClosedCurve)
                            pts = ((DSVisualClosedCurve)f).Points;
                        // A polygon drawn with a null point array reaches here with pts null and
                        // is left unscaled.
                        if (pts != null)
                        {
                            for (int i = 0; i < pts.Length; i++)
                            {
                                pts[i] = new DSPoint(pts[i].X * Transform.Scale.Width, pts[i].Y * Transform.Scale.Height);
                            }
                        }
                        // Writes the array back to whichever of the three types f is.
                        if (f is DSVisualPolygon)
                            ((DSVisualPolygon)f).Points = pts;
                        if (f is DSVisualCurve)
                            ((DSVisualCurve)f).Points = pts;
                        if (f is DSVisualClosedCurve)
                            ((DSVisualClosedCurve)f).Points = pts;
                    }
                    // A Bezier gets new, scaled control points, so the caller's points are left as
                    // they are.
                    if (f is DSVisualBezier)
                    {
                        DSVisualBezier b = (DSVisualBezier)f;
                        b.PT1 = new DSPoint(b.PT1.X * Transform.Scale.Width, b.PT1.Y * Transform.Scale.Height);
                        b.PT2 = new DSPoint(b.PT2.X * Transform.Scale.Width, b.PT2.Y * Transform.Scale.Height);
                        b.PT3 = new DSPoint(b.PT3.X * Transform.Scale.Width, b.PT3.Y * Transform.Scale.Height);
                        b.PT4 = new DSPoint(b.PT4.X * Transform.Scale.Width, b.PT4.Y * Transform.Scale.Height);
                    }
                    // A line takes PT1 and PT2 from the scaled Rect, so its endpoints are scaled
                    // with it.
                }
            }
            return f;
        }

        /// <summary>
        /// Stores a Rect of zero width and height at p. Under scaling only its origin changes,
        /// because zero times any scale stays zero.
        /// </summary>
        public override void DrawImage(DSImage i, DSPoint p)
        {
            DSVisualImage f = new DSVisualImage();
                f.Brush = null;
                f.Pen = null;
                f.Rect = new DSRectangle(p.X, p.Y, 0, 0);
                f.Image = i;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }
        public override void DrawImage(DSImage i, DSRectangle r)
        {
            DSVisualImage f = new DSVisualImage();
            f.Brush = null;
            f.Pen = null;
            f.Rect = r;
            f.Image = i;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }
        public override void DrawImage(DSImage i, double x, double y)
        {
            DSVisualImage f = new DSVisualImage();
            f.Brush = null;
            f.Pen = null;
            f.Rect = new DSRectangle(x, y, 0, 0);
            f.Image = i;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }
        public override void DrawImage(DSImage i, double x, double y, double w, double h)
        {
            DrawImage(i, new DSRectangle(x, y, w, h));
        }
        /// <summary>
        /// The destination takes its size from the source rectangle. For example, p (5, 5) and r1
        /// (0, 0, 20, 10) give a destination of (5, 5, 20, 10).
        /// </summary>
        public override void DrawImage(DSImage i, DSPoint r, DSRectangle r1)
        {
            DrawImage(i, new DSRectangle(r.X, r.Y, r1.Width, r1.Height), r1);
        }
        /// <summary>
        /// FixFigure scales only Rect, so SrcRect keeps the coordinates it was given here even when
        /// a Transform applies.
        /// </summary>
        public override void DrawImage(DSImage i, DSRectangle r, DSRectangle r1)
        {
            DSVisualImage f = new DSVisualImage();
            f.Brush = null;
            f.Pen = null;
            f.Rect = r;
            f.SrcRect = r1;
            f.Image = i;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }

        /// <summary>
        /// The Unscaled overloads forward to the ordinary DrawImage overloads and add no handling
        /// of their own.
        /// </summary>
        public override void DrawImageUnscaled(DSImage i, DSPoint p)
        {
            DrawImage(i, p.X, p.Y);
        }
        /// <summary>
        /// Uses only the rectangle's X and Y, so the result is the same zero-size image figure as
        /// drawing at a point.
        /// </summary>
        public override void DrawImageUnscaled(DSImage i, DSRectangle r)
        {
            DrawImage(i, r.X, r.Y);
        }
        public override void DrawImageUnscaled(DSImage i, double x, double y)
        {
            DrawImage(i, x, y);
        }
        public override void DrawImageUnscaled(DSImage i, double x, double y, double w, double h)
        {
            // Unlike the rectangle overload above, this one keeps w and h as the destination size.
            DrawImage(i, x, y, w, h);
        }

        /// <summary>
        /// The point and x, y overloads end in the x, y overload with a zero-size Rect. The
        /// rectangle overloads end in the rectangle overload, which keeps the given size.
        /// </summary>
        public override object DrawString(string s, DSFont f, DSBrush b, DSPoint p)
        {
            return DrawString(s, f, b, p.X, p.Y, null);
        }
        public override object DrawString(string s, DSFont f, DSBrush b, DSRectangle r)
        {
            return DrawString(s, f, b, r, null, null);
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
        /// Records nothing and returns null when the font or brush is null. Otherwise it returns
        /// the same label instance that was added to the list.
        /// </summary>
        public override object DrawString(string s, DSFont font, DSBrush b, DSRectangle r, DSStringFormat sf, string tool_tip = null)
        {
            if (font == null || b == null)
                return null;

            DSVisualLabel f = new DSVisualLabel();
            f.Brush = b;
            f.Pen = null;
            f.Font = font;
            f.Text = s;
            f.Rect = r;
            f.StringFormat = sf;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);

            return f;
        }
        /// <summary>
        /// Same as the rectangle overload except that the label gets a zero-size Rect at (x, y).
        /// </summary>
        public override object DrawString(string s, DSFont font, DSBrush b, double x, double y, DSStringFormat sf)
        {
            if (font == null || b == null)
                return null;

            DSVisualLabel f = new DSVisualLabel();
            f.Brush = b;
            f.Pen = null;
            f.Font = font;
            f.Text = s;
            f.Rect = new DSRectangle(x, y, 0, 0);
            f.StringFormat = sf;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);

            return f;
        }
        public override void DrawLine(DSPen pen, DSPoint p, DSPoint p1)
        {
            DrawLine(pen, p.X, p.Y, p1.X, p1.Y);
        }
        /// <summary>
        /// The line is stored through PT1 and PT2 only, with no brush, so only the pen draws it.
        /// </summary>
        public override void DrawLine(DSPen pen, double x, double y, double x1, double y1)
        {
            DSVisualLine f = new DSVisualLine();
            f.Brush = null;
            f.Pen = pen;
            f.PT1 = new DSPoint(x, y);
            f.PT2 = new DSPoint(x1, y1);
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }
        public override object DrawEllipse(DSPen pen, DSBrush brush, DSRectangle r)
        {
            DSVisualEllipse f = new DSVisualEllipse();
            f.Brush = brush;
            f.Pen = pen;
            f.Rect = r;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);

            return f;
        }
        public override object DrawEllipse(DSPen pen, DSBrush brush, double x, double y, double w, double h)
        {
            return DrawEllipse(pen, brush, new DSRectangle(x, y, w, h));
        }
        /// <summary>
        /// Angle is stored as given; FixFigure scales only the Rect.
        /// </summary>
        public override object DrawEllipse(DSPen pen, DSBrush brush, double x, double y, double w, double h, double angle)
        {
            DSVisualEllipse f = new DSVisualEllipse();
            f.Brush = brush;
            f.Pen = pen;
            f.Rect = new DSRectangle(x, y, w, h);
            f.Angle = angle;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);

            return f;
        }
        /// <summary>
        /// Forwards the rectangle's four values, so both pie overloads store the same figure.
        /// </summary>
        public override void DrawPie(DSPen pen, DSBrush brush, DSRectangle r, double startAngle, double sweepAngle)
        {
            DrawPie(pen, brush, r.X, r.Y, r.Width, r.Height, startAngle, sweepAngle);
        }
        public override void DrawPie(DSPen pen, DSBrush brush, double x, double y, double w, double h, double startAngle, double sweepAngle)
        {
            DSVisualPie f = new DSVisualPie();
            f.Brush = brush;
            f.Pen = pen;
            f.Rect = new DSRectangle(x, y, w, h);
            f.StartAngle = startAngle;
            f.SweepAngle = sweepAngle;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }
        /// <summary>
        /// Unlike DrawPie, the arc stores the brush it is given as well as the pen.
        /// </summary>
        public override void DrawArc(DSPen pen, DSBrush brush, DSRectangle r, double startAngle, double sweepAngle)
        {
            DSVisualArc f = new DSVisualArc();
            f.Brush = brush;
            f.Pen = pen;
            f.Rect = r;
            f.StartAngle = startAngle;
            f.SweepAngle = sweepAngle;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }

        /// <summary>
        /// A null point array is allowed here and stored as null. Otherwise the points are copied
        /// first, so later scaling does not touch the caller's array.
        /// </summary>
        public override void DrawPolygon(DSPen pen, DSBrush brush, DSPoint[] p, bool closeCurve)
        {
            DSVisualPolygon f = new DSVisualPolygon();
            f.Brush = brush;
            f.Pen = pen;
            f.Points = p == null ? null : GetPoints(p);
            f.CloseCurve = closeCurve;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }
        /// <summary>
        /// Brush is fixed to null, so an open curve is stored for the pen only.
        /// </summary>
        public override void DrawCurve(DSPen pen, DSPoint[] p, double tension)
        {
            DSVisualCurve f = new DSVisualCurve();
            f.Brush = null;
            f.Pen = pen;
            f.Points = GetPoints(p);
            f.Tension = tension;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }

        public override void DrawClosedCurve(DSPen pen, DSBrush brush, DSPoint[] p)
        {
            DSVisualClosedCurve f = new DSVisualClosedCurve();
            f.Brush = brush;
            f.Pen = pen;
            f.Points = GetPoints(p);
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }

        public override void DrawRectangle(DSPen pen, DSBrush brush, DSRectangle r)
        {
            DSVisualRectangle f = new DSVisualRectangle();
            f.Brush = brush;
            f.Pen = pen;
            f.Rect = r;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }

        public override void DrawRectangle(DSPen pen, DSBrush brush, double x, double y, double w, double h)
        {
            DSVisualRectangle f = new DSVisualRectangle();
            f.Brush = brush;
            f.Pen = pen;
            f.Rect = new DSRectangle(x, y, w, h);
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }
        /// <summary>
        /// Adds a corner radius to an otherwise ordinary rectangle figure; the radius is not scaled
        /// by FixFigure.
        /// </summary>
        public override void DrawRectangle(DSPen pen, DSBrush brush, DSRectangle r, double cornerRadius)
        {
            DSVisualRectangle f = new DSVisualRectangle();
            f.Brush = brush;
            f.Pen = pen;
            f.Rect = r;
            f.CornerRadius = cornerRadius;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }
        /// <summary>
        /// A pixel is stored as a 1 by 1 filled rectangle with no pen; the pen overload passes on
        /// only the pen's colour. Under Scale 2 x 0.5, a pixel at (3, 4) becomes the rectangle (6,
        /// 2, 2, 0.5).
        /// </summary>
        public override void DrawPixel(DSPen pen, DSPoint p)
        {
            DrawPixel(pen.GetColor(), p);
        }
        public override void DrawPixel(DSBrush brush, DSPoint p)
        {
            DrawRectangle(null, brush, new DSRectangle(p.X,p.Y,1,1));
        }
        public override void DrawPixel(DSColor c, DSPoint p)
        {
            DrawRectangle(null, (DSBrush)DSBrush.GatBrush(c), new DSRectangle(p.X, p.Y, 1, 1));
        }

        /// <summary>
        /// Not an override: it stores four control points in order as PT1 to PT4 and lets FixFigure
        /// scale them.
        /// </summary>
        public void DrawBezier(DSPen pen, DSBrush brush, DSPoint p, DSPoint p1, DSPoint p2, DSPoint p3)
        {
            DSVisualBezier f = new DSVisualBezier();
            f.Brush = brush;
            f.Pen = pen;
            f.PT1 = p;
            f.PT2 = p1;
            f.PT3 = p2;
            f.PT4 = p3;
            FixFigure(f);
            f.Page = page;
            visualList.Add(f);
        }


        /// <summary>
        /// Copies the array into a new one of the same length, so scaling in FixFigure replaces
        /// elements of the copy and not of the caller's array. The points themselves are not
        /// copied. Null slots stay null, and a null array throws when its Length is read.
        /// </summary>
        public DSPoint[] GetPoints(DSPoint[] points)
        {
            DSPoint[] p = new DSPoint[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                if(points[i] != null)
                    p[i] = points[i];
            }
            return p;
        }
    }
}
