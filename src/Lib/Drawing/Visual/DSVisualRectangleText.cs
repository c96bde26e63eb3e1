/*
 * Draws a filled and/or bordered rectangle with the label's text inside it, and skips all drawing
 * when the rectangle lies entirely outside the client area. Paint does no dynamic sizing: it
 * converts Rect and goes straight to PaintFixed, which draws the box and then hands the text to
 * the label's PaintFixed. The text is shown only when the rectangle is wide enough. It can also be
 * clipped to the visible top edge.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Drawing.Visual
{
    public class DSVisualRectangleText : DSVisualLabel
    {
        #region members
        /// <summary>
        /// A value of 0 always shows the text; otherwise the text is drawn only when the
        /// rectangle's width is at least this value.
        /// </summary>
        public double MinWidthToShowText = 0;
        public bool AdjustTextY = false;
        #endregion
        #region constructors etc.
        /// <summary>
        /// Constructor
        /// </summary>
        public DSVisualRectangleText(IDSContext context) : base(context)
        {
        }
        public DSVisualRectangleText() { }
       
        #endregion
        public override void Paint(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            DSRectangle rect1 = TransformRectangle(this.Rect, clientRect, view, transform);
            PaintFixed(g, clientRect, rect1, transform);
        }
        public override void PaintFixed(DSGraphicsBase g, DSRectangle clientRect, DSRectangle rect, DSVisualTransform transform)
        {            
            DSRectangle rect1 =DSDrawingUtils.normaliseRectangle(rect);
            // Rectangles that only touch the client edge are still drawn.
            if (rect1.X > clientRect.X + clientRect.Width ||
                rect1.Y > clientRect.Y + clientRect.Height ||
                rect1.X + rect1.Width < clientRect.X ||
                rect1.Y + rect1.Height < clientRect.Y)
            {
                return;
            }
            DSPen pen1 = GetPen1();
            DSBrush b = GetBrush1();            
            // Fill and border are drawn together in one call when both are enabled and available;
            // otherwise only the one that is available is drawn.
            if (FillFigure && b != null && BorderFigure && pen1 != null)
            {
                g.DrawRectangle(pen1, b, rect1);
            }
            else if (FillFigure && b != null)
            {
                g.DrawRectangle(null, b, rect1);
            }
            else if (BorderFigure && pen1 != null)
            {
                g.DrawRectangle(pen1, null, rect1);
            }
            // The width test uses the rectangle as passed in, not the normalised copy.
            if (MinWidthToShowText == 0 || MinWidthToShowText <= rect.Width)
            {
                if (AdjustTextY)
                {
                    // When the box starts above the client top but reaches into it, the text box
                    // is cut to the visible part. For example, client Y 100 with rect Y 80 and
                    // height 50 becomes Y 100 and height 30.
                    if (rect1.Y < clientRect.Y)
                    {
                        if (clientRect.Y - rect1.Y < rect1.Height)
                        {
                            rect1.Height = rect1.Height - (clientRect.Y - rect1.Y);
                            rect1.Y = clientRect.Y;
                        }
                    }
                }
                base.PaintFixed(g, clientRect, rect1, transform);
            }
        }
        #region common
        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            ht["ClassType"] = GetType().ToString();
            ht["MinWidthToShowText"] = MinWidthToShowText;
            ht["AdjustTextY"] = AdjustTextY;
            return ht;
        }
        /// <summary>
        /// Missing keys leave the current values unchanged, and the label's own fields are restored
        /// first.
        /// </summary>
        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null)
            {
                return;
            }
            if (ht.ContainsKey("MinWidthToShowText"))
            {
                MinWidthToShowText = DSConvert.ToDouble(ht["MinWidthToShowText"], 0);
            }
            if (ht.ContainsKey("AdjustTextY"))
            {
                AdjustTextY = DSConvert.ToBool(ht["AdjustTextY"]);
            }
        }
        #endregion
    }
}
