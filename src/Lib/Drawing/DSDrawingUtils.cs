using System;

namespace GALRALIX.Lib.Drawing
{
    /// <summary>
    /// Drawing helpers over a DSGraphicsBase: bevelled bars and oblique 3D bars, plus rectangle and
    /// alignment arithmetic.
    /// </summary>
    public class DSDrawingUtils
    {
        protected DSGraphicsBase g;

        public DSDrawingUtils(DSGraphicsBase g)
        {
            this.g = g;
        }

        /// <summary>
        /// The same rectangle with a non-negative width and height: a negative size moves the
        /// origin to the other edge. Example: (10, 10, -4, 6) gives (6, 10, 4, 6).
        /// </summary>
        public static DSRectangle normaliseRectangle(DSRectangle r)
        {
            if (r == null) return null;
            double x = r.X, y = r.Y, w = r.Width, h = r.Height;
            if (w < 0) { x += w; w = -w; }
            if (h < 0) { y += h; h = -h; }
            return new DSRectangle(x, y, w, h);
        }

        /// <summary>
        /// Top-left point at which an object of objSize sits in rect, inside the padding, for a
        /// ContentAlignment (row = value / 3, column = value % 3). None gives the padded top-left.
        /// </summary>
        public static DSPoint GetAlignmentPoint(DSRectangle rect, DSSize objSize, ContentAlignment alignment, DSThickness padding)
        {
            if (padding == null) padding = new DSThickness();
            if (objSize == null) objSize = new DSSize();
            double x0 = rect.X + padding.X, y0 = rect.Y + padding.Y;
            double w = rect.Width - padding.X - padding.X1, h = rect.Height - padding.Y - padding.Y1;
            if (alignment == ContentAlignment.None) return new DSPoint(x0, y0);
            int row = (int)alignment / 3, col = (int)alignment % 3;
            return new DSPoint(x0 + (w - objSize.Width) * col / 2, y0 + (h - objSize.Height) * row / 2);
        }

        /// <summary>
        /// A bar from (x1, y1) to (x2, y2) with a bevel of bw × bh: the inside filled with brush
        /// (corners rounded by rw, rh), then bw lines along the left and right edges and bh lines
        /// along the top and bottom, stepping inward. Bits of mode choose the parts: 1 fill,
        /// 2 top, 4 left, 16 bottom, 32 right. A null pen or brush skips its part.
        /// </summary>
        public void DrawBar(double x1, double y1, double x2, double y2, double bw, double bh, double rw, double rh,
            DSPen penTop, DSPen penBottom, DSPen penLeft, DSPen penRight, DSBrush brush, int mode)
        {
            if (g == null) return;
            DSRectangle r = normaliseRectangle(new DSRectangle(x1, y1, x2 - x1, y2 - y1));
            if ((mode & 1) != 0 && brush != null)
                g.DrawRectangle(null, brush, r, Math.Min(rw, rh));
            for (int i = 0; i < bh; i++)
            {
                if ((mode & 2) != 0 && penTop != null)
                    g.DrawLine(penTop, r.X + i, r.Y + i, r.X + r.Width - i, r.Y + i);
                if ((mode & 16) != 0 && penBottom != null)
                    g.DrawLine(penBottom, r.X + i, r.Y + r.Height - i, r.X + r.Width - i, r.Y + r.Height - i);
            }
            for (int i = 0; i < bw; i++)
            {
                if ((mode & 4) != 0 && penLeft != null)
                    g.DrawLine(penLeft, r.X + i, r.Y + i, r.X + i, r.Y + r.Height - i);
                if ((mode & 32) != 0 && penRight != null)
                    g.DrawLine(penRight, r.X + r.Width - i, r.Y + i, r.X + r.Width - i, r.Y + r.Height - i);
            }
        }

        /// <summary>
        /// A bar in oblique 3D: the front face front, the side face to its right and the top face
        /// above it, both shifted by (w, h) (h negative goes up).
        /// </summary>
        public void DrawBar3D(DSRectangle front, double w, double h, DSPen frontPen, DSBrush frontBrush,
            DSPen sidePen, DSBrush sideBrush, DSPen topPen, DSBrush topBrush)
        {
            if (g == null || front == null) return;
            double x = front.X, y = front.Y, W = front.Width, H = front.Height;
            if (frontPen != null || frontBrush != null)
                g.DrawRectangle(frontPen, frontBrush, front);
            if (sidePen != null || sideBrush != null)
                g.DrawPolygon(sidePen, sideBrush, new DSPoint[] { new DSPoint(x + W, y), new DSPoint(x + W + w, y + h), new DSPoint(x + W + w, y + H + h), new DSPoint(x + W, y + H) });
            if (topPen != null || topBrush != null)
                g.DrawPolygon(topPen, topBrush, new DSPoint[] { new DSPoint(x, y), new DSPoint(x + w, y + h), new DSPoint(x + W + w, y + h), new DSPoint(x + W, y) });
        }
    }
}
