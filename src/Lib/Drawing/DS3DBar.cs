/*
 * Draws a rectangle with an optional background and two nested bevel frames, each drawn through
 * DSDrawingUtils.DrawBar. Paint fills the background from ImageBG as a texture, or from ColorBG
 * when no image is set. It then draws the outer bevel with Size3D2 and the 2A/2B colors, shrinks
 * the rectangle by Size3D2 on every side, and draws the inner bevel with Size3D1 and the 1A/1B
 * colors. A type of 1 reverses the order of the inner pen colors.
 */
namespace GALRALIX.Lib.Drawing
{
    public class DS3DBar : DSDrawObject
    {
        /// <summary>
        /// Thicknesses of the inner bevel (size3D1) and the outer bevel (size3D2), each 1 by 1 by
        /// default.
        /// </summary>
        private DSSize size3D1 = new DSSize(1, 1);
        private DSSize size3D2 = new DSSize(1, 1);
        /// <summary>
        /// With these defaults the inner pair runs light then dark and the outer pair dark then
        /// light.
        /// </summary>
        private DSColor color3D1A = DSColor.LightGray;
        private DSColor color3D1B = DSColor.DarkGray;
        private DSColor color3D2A = DSColor.DarkGray;
        private DSColor color3D2B = DSColor.LightGray;
        /// <summary>
        /// Used as the background fill only when imageBG is null, but it is passed as the brush to
        /// every DrawBar call either way.
        /// </summary>
        private DSColor colorBG = DSColor.SkyBlue;
        private DSImage imageBG = null;

        public long type = 0;

        public DS3DBar()
        {
        }
        public override void OnPaint(DSGraphicsBase g)
        {
        }
        public override void Paint(DSRectangle rec, DSGraphicsBase g)
        {
            // Passes type 0 and turns the background on, so this path always uses the 1A, 1B inner
            // pen order.
            Paint(rec, g, 0, true);
        }
        public virtual void Paint(DSRectangle rec, DSGraphicsBase g, long type, bool drowBG)
        {
            // The background is drawn before the bevels, so the bevels paint over it.
            if (drowBG)
            {
                DSImage img = ImageBG;
                if (img != null)
                {
                    // A texture brush is built on each call and disposed as soon as the fill is
                    // done.
                    DSTextureBrush tb = new DSTextureBrush(img);
                    if (tb != null)
                    {
                        g.DrawRectangle(null, tb, rec);
                        tb.Dispose();
                    }
                }
                else
                    g.DrawRectangle(null, DSBrush.GatBrush(ColorBG), rec);
            }
            DSDrawingUtils u = new DSDrawingUtils(g);
            double x = rec.X;
            double y = rec.Y;
            double w = rec.Width;
            double h = rec.Height;
            // Only Size3D1 gates the bevels: if it is 0 by 0, neither bevel is drawn even when
            // Size3D2 is not; otherwise the outer bevel is drawn whatever Size3D2 is.
            if (Size3D1.Width > 0 || Size3D1.Height > 0)
            {
                // This is the type parameter, which hides the public field of the same name.
                if (type == 1)
                {
                    u.DrawBar(x, y, x + w, y + h, Size3D2.Width, Size3D2.Height, Size3D2.Width / 2, Size3D2.Height / 2, DSPen.GatPen(Color3D2A, 1), DSPen.GatPen(Color3D2B, 1), DSPen.GatPen(Color3D2A, 1), DSPen.GatPen(Color3D2B, 1), DSBrush.GatBrush(ColorBG), 247);
                    // Moves inward by the outer bevel on each side: a 100 by 40 rectangle at 0,0
                    // with Size3D2 of 1 by 1 leaves 98 by 38 at 1,1 for the inner bevel.
                    x += Size3D2.Width;
                    y += Size3D2.Height;
                    w -= Size3D2.Width * 2;
                    h -= Size3D2.Height * 2;
                    u.DrawBar(x, y, x + w, y + h, Size3D1.Width, Size3D1.Height, Size3D1.Width / 2, Size3D1.Height / 2, DSPen.GatPen(Color3D1B, 1), DSPen.GatPen(Color3D1A, 1), DSPen.GatPen(Color3D1B, 1), DSPen.GatPen(Color3D1A, 1), DSBrush.GatBrush(ColorBG), 247);
                    x += Size3D1.Width;
                    y += Size3D1.Height;
                    w -= Size3D1.Width * 2;
                    h -= Size3D1.Height * 2;
                }
                else
                {
                    u.DrawBar(x, y, x + w, y + h, Size3D2.Width, Size3D2.Height, Size3D2.Width / 2, Size3D2.Height / 2, DSPen.GatPen(Color3D2A, 1), DSPen.GatPen(Color3D2B, 1), DSPen.GatPen(Color3D2A, 1), DSPen.GatPen(Color3D2B, 1), DSBrush.GatBrush(ColorBG), 247);
                    x += Size3D2.Width;
                    y += Size3D2.Height;
                    w -= Size3D2.Width * 2;
                    h -= Size3D2.Height * 2;
                    // Inner pens go in 1A, 1B order, the reverse of the type 1 branch.
                    u.DrawBar(x, y, x + w, y + h, Size3D1.Width, Size3D1.Height, Size3D1.Width / 2, Size3D1.Height / 2, DSPen.GatPen(Color3D1A, 1), DSPen.GatPen(Color3D1B, 1), DSPen.GatPen(Color3D1A, 1), DSPen.GatPen(Color3D1B, 1), DSBrush.GatBrush(ColorBG), 247);
                    x += Size3D1.Width;
                    y += Size3D1.Height;
                    w -= Size3D1.Width * 2;
                    h -= Size3D1.Height * 2;
                }
            }
        }
        public DSSize Size3D1
        {
            get
            {
                return size3D1;
            }
            set
            {
                size3D1 = value;
            }
        }
        public DSSize Size3D2
        {
            get
            {
                return size3D2;
            }
            set
            {
                size3D2 = value;
            }
        }
        public DSColor Color3D1A
        {
            get
            {
                return color3D1A;
            }
            set
            {
                color3D1A = value;
            }
        }
        public DSColor Color3D1B
        {
            get
            {
                return color3D1B;
            }
            set
            {
                color3D1B = value;
            }
        }
        public DSColor Color3D2A
        {
            get
            {
                return color3D2A;
            }
            set
            {
                color3D2A = value;
            }
        }
        public DSColor Color3D2B
        {
            get
            {
                return color3D2B;
            }
            set
            {
                color3D2B = value;
            }
        }
        public DSColor ColorBG
        {
            get
            {
                return colorBG;
            }
            set
            {
                colorBG = value;
            }
        }
        public DSImage ImageBG
        {
            get
            {
                return imageBG;
            }
            set
            {
                imageBG = value;
            }
        }
    }
}
