/*
 * Draws a text string as a visual, either at a point or inside a rectangle, with an optional tool
 * tip and string format. Paint runs first. When the width or height mode is Dynamic, it measures
 * the text with a font sized for the current scale and stores the measured size back into Rect. It
 * then moves the parent panel's LastRelativePoint by the change in size. After that, PaintFixed
 * builds the font again through GetFont and draws the text. ToHashtable and FromHashtable save and
 * restore the text, tool tip, format and font settings.
 */
using System.Drawing;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Drawing.Visual
{
    public class DSVisualLabel : DSVisual
    {
        /// <summary>
        /// Style used when GetFont builds a new font from FontFamily and FontSize; the Font setter
        /// overwrites it with the assigned font's style.
        /// </summary>
        public DSFontStyle FontStyle;
        #region members
        string text = "";
        string tool_tip = "";
        DSFont font = DSFont.GetPrintFont(14, DSFontStyle.Regular);
        DSStringFormat stringFormat = new DSStringFormat();
        /// <summary>
        /// When greater than zero, GetFont and Paint build a new font of this size times the scale
        /// instead of using the font field; assigning a non-null Font copies that font's size here.
        /// </summary>
        public double FontSize = 8;
        /// <summary>
        /// Per-label scale; any value other than 1 takes precedence over the transform's FontScale.
        /// </summary>
        public double FontScale = 1;
        public string FontFamily = DSFont.DefaultPrintFontFamily;  
        #endregion
        #region constructors etc.
        /// <summary>
        /// Constructor
        /// </summary>
        public DSVisualLabel(IDSContext context) : base(context)
        {
        }
        public DSVisualLabel() { }
        /// <summary>
        /// The pen is set to null so only the brush is used for the text.
        /// </summary>
        public DSVisualLabel(string s, DSFont font, DSBrush b, DSRectangle r, DSStringFormat sf = null)
        {
            Brush = b;
            Pen = null;
            Font = font;
            Text = s;
            Rect = r;
            StringFormat = sf;
        }
        /// <summary>
        /// The rectangle has zero width and height, so PaintFixed draws the string at the point (x,
        /// y) rather than inside a box.
        /// </summary>
        public DSVisualLabel(string s, DSFont font, DSBrush b, double x, double y, DSStringFormat sf = null)
        {
            Brush = b;
            Pen = null;
            Font = font;
            Text = s;
            Rect = new DSRectangle(x, y, 0, 0);
            StringFormat = sf;
        }
        #endregion
        /// <summary>
        /// Dynamic sizing here repeats GetFont's font choice inline, because the measured size must
        /// match the font that PaintFixed later draws with.
        /// </summary>
        public override void Paint(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            IDSVisualPanel parentVisual = GetParent();
            DSRectangle rect1 = TransformRectangle(this.Rect, clientRect, view, transform);
            if (WidthMode == DSSizeMode.Dynamic || HeightMode == DSSizeMode.Dynamic)
            {
                // Scale choice: a FontScale other than 1 wins, otherwise the transform's FontScale
                // is used unless it is 1 or 0, otherwise 1. For example, with FontScale 1,
                // transform.FontScale 2 and FontSize 8, the text is measured at size 16.
                double fontScale1 = 1;
                if (FontScale != 1)
                {
                    fontScale1 = FontScale;
                }
                else if (transform != null)
                {
                    if (transform != null && transform.FontScale != 1)
                    {
                        if (transform != null && transform.FontScale != 0)
                        {
                            fontScale1 = transform.FontScale;
                        }
                    }
                }                
                DSFont fontZ1 = font;
                if (FontSize > 0)
                {
                    fontZ1 = new DSFont(FontFamily, FontSize * fontScale1, FontStyle);
                }
                else if (fontScale1 != 1 && font != null)
                {
                    fontZ1 = new DSFont(font.FontFamily, font.FontSize * fontScale1, font.GetOFontStyle());
                    fontZ1.FontUpperCase = font.FontUpperCase;
                }
                DSSize size = null;
                // Only when height is dynamic and width is fixed is the text measured against the
                // current pixel width, so it wraps and only the height grows; every other case
                // measures the text unconstrained.
                if (HeightMode == DSSizeMode.Dynamic && WidthMode != DSSizeMode.Dynamic)
                {
                    size = g.MeasureString(text, fontZ1, rect1.Width);
                }
                else
                {
                    size = g.MeasureString(text, fontZ1);
                }
                if (size != null)
                {
                    if (WidthMode == DSSizeMode.Dynamic)
                    {
                        rect1.Width = size.Width;
                        // The old width is kept so the parent's LastRelativePoint can move by
                        // exactly the growth. For example, a Rect.Width going from 50 to 80 moves
                        // the point 30 to the right.
                        double w = this.Rect.Width;
                        if (view != null)
                        {
                            // With a view, the measured pixel width goes through GetWidth together
                            // with the view's X extent and the client's X extent, and that result
                            // is stored; without a view, the pixel width is stored directly.
                            Rect.Width = GetWidth(rect1.Width, view.X, view.XSize, clientRect.X, clientRect.Width);
                        }
                        else
                        {
                            Rect.Width = rect1.Width;
                        }
                        if (parentVisual != null && parentVisual.LastRelativePoint != null)
                        {
                            // A new DSPoint is assigned rather than the existing one being
                            // changed, and only the X coordinate moves.
                            parentVisual.LastRelativePoint= new DSPoint(parentVisual.LastRelativePoint.X + (Rect.Width - w), parentVisual.LastRelativePoint.Y);
                        }
                    }
                    if (HeightMode == DSSizeMode.Dynamic)
                    {
                        rect1.Height = size.Height;
                        // The same approach as the width: the old height is kept so that only the
                        // difference is added to the parent point's Y.
                        double h = this.Rect.Height;

                        if (view != null)
                        {
                            Rect.Height = GetHeight(rect1.Height, view.Y, view.YSize, clientRect.Y, clientRect.Height);
                        }
                        else
                        {
                            Rect.Height = rect1.Height;
                        }
                        if (parentVisual != null && parentVisual.LastRelativePoint != null)
                        {
                            
                            parentVisual.LastRelativePoint = new DSPoint(parentVisual.LastRelativePoint.X, parentVisual.LastRelativePoint.Y + (Rect.Height - h));
                        }
                        
                    }
                }
                // Only a font created for this measurement is disposed; the label's own font field
                // is never disposed here.
                if (fontZ1 != null && fontZ1 != font)
                {
                    fontZ1.Dispose();
                }
            }
            PaintFixed(g, clientRect, rect1, transform);
        }
        /// <summary>
        /// Null or empty text draws nothing, and then no font is built.
        /// </summary>
        public override void PaintFixed(DSGraphicsBase g, DSRectangle clientRect, DSRectangle rect, DSVisualTransform transform)
        {
            DSRectangle rect1 = rect;
            if (text != null && text != "")
            {
                DSPen p = GetPen();
                DSBrush b = GetBrush();
                DSFont fontZ1 = GetFont(transform);
                // A rectangle with zero width and height means a point position, as set up by the
                // (x, y) constructor; otherwise the text is laid out inside the rectangle.
                if (rect1.Width == 0 && rect1.Height == 0)
                {
                    g.DrawString(text, fontZ1, b, new DSPoint(rect1.X, rect1.Y), StringFormat, tool_tip);
                }
                else
                {
                    g.DrawString(text, fontZ1, b, rect1, StringFormat, tool_tip);
                }
                if (fontZ1 != null && fontZ1 != font)
                {
                    fontZ1.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns either a newly built font or the font field itself, so callers must dispose the
        /// result only when it differs from the field, as Paint and PaintFixed do. When FontSize is
        /// not positive, the scale is 1 and the field is null, the result is null.
        /// </summary>
        public DSFont GetFont(DSVisualTransform transform)
        {
            double fontScale1 = 1;
            if (FontScale != 1)
            {
                fontScale1 = FontScale;
            }
            else if (transform != null)
            {
                if (transform != null && transform.FontScale != 1)
                {
                    if (transform != null && transform.FontScale != 0)
                    {
                        fontScale1 = transform.FontScale;
                    }
                }
            }
            DSFont f = font;
            if (FontSize > 0)
            {
                f = new DSFont(FontFamily, FontSize * fontScale1, FontStyle);
            }
            else if (fontScale1 != 1 && font != null)
            {
                f = new DSFont(font.FontFamily, font.FontSize * fontScale1, font.GetOFontStyle());
                f.FontUpperCase = font.FontUpperCase;
            }
            return f;
        }
        #region properties
        /// <summary>
        /// text label
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        /// <summary>
        /// text for tool messager
        /// </summary>
        public string ToolTip
        {
            get { return tool_tip; }
            set { tool_tip = value; }
        }
        /// <summary>
        /// text font
        /// </summary>
        public DSFont Font
        {
            get
            {
                return font;
            }
            // Assigning a non-null font also copies its size, style and family into the public
            // fields, so GetFont then builds from those copies. Assigning null leaves the fields
            // unchanged.
            set
            {
                font = value;
                if (font != null)
                {
                    FontSize = font.FontSize;
                    FontStyle = font.GetOFontStyle();
                    FontFamily = font.FontFamily;
                }
            }
        }

        public DSStringFormat StringFormat
        {
            get { return stringFormat; }
            set { stringFormat = value; }
        }
        #endregion
        #region common
        /// <summary>
        /// Only FontSize, FontStyle and FontFamily are stored, not the font object. ClassType holds
        /// the full type name that DSVisualPanel.FromHashtable uses to choose which class to
        /// create.
        /// </summary>
        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            ht["ClassType"] = GetType().ToString();
            if (StringFormat != null)
            {
                ht["StringFormat"] = StringFormat.ToHashtable();
            }
            else
            {
                ht["StringFormat"] = null;
            }
            ht["Text"] = Text;
            ht["ToolTip"] = ToolTip;
            ht["FontSize"] = FontSize;
            ht["FontScale"] = FontScale;
            ht["FontStyle"] = (int)FontStyle;
            ht["FontFamily"] = FontFamily;
            return ht;
        }
        /// <summary>
        /// Each key that is missing leaves the current value in place. Values that fail to convert
        /// become 0 through DSConvert.
        /// </summary>
        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null)
            {
                return;
            }
            // A StringFormat key whose value is not a hashtable clears the format to null.
            if (ht.ContainsKey("StringFormat"))
            {
                if (ht["StringFormat"] != null && ht["StringFormat"] is IDSHashtable)
                {
                    StringFormat = new DSStringFormat();
                    StringFormat.FromHashtable((IDSHashtable)ht["StringFormat"]);
                }
                else
                {
                    StringFormat = null;
                }
            }
            if (ht.ContainsKey("FontStyle"))
            {
                FontStyle = (DSFontStyle)DSConvert.ToInt(ht["FontStyle"], 0);
            }
            if (ht.ContainsKey("FontScale"))
            {
                FontScale = DSConvert.ToDouble(ht["FontScale"], 0);
            }
            if (ht.ContainsKey("FontSize"))
            {
                FontSize = DSConvert.ToDouble(ht["FontSize"], 0);
            }

            if (ht.ContainsKey("FontFamily"))
            {
                FontFamily = DSConvert.GetString(ht["FontFamily"]);
            }
            if (ht.ContainsKey("Text"))
            {
                Text = DSConvert.GetString(ht["Text"]);
            }
            if (ht.ContainsKey("ToolTip"))
            {
                ToolTip = DSConvert.GetString(ht["ToolTip"]);
            }
        }
        #endregion
    }
}
