/*
 * Draws a pie chart control with an optional legend and border, and converts its settings to and
 * from a hashtable. OnPaint works out the target rectangle and calls DoPaint. DoPaint fills the
 * background, lets OnPaintBorder draw the border and shrink the content area, removes
 * ContentPadding, and splits off a legend area according to LabelsPosition. It then passes the pie
 * area to DoPaintPieChart and the legend area to DoPaintLabels. Slices follow the order of Items,
 * each starting where the previous one ended, with a sweep of PercentageValue percent of 360
 * degrees. ToHashtable writes the same keys that FromHashtable reads back.
 */
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using System;
using System.Threading.Tasks;

namespace GALRALIX.Lib.Ctrl.PieChart
{
    public class DSPieChart : DSGraphicControl, GALRALIX.Lib.Utils.IDSHashtableSerializable
    {
        public DSPieChart(IDSContext context)
            : base(context)
        {
        }

        public DSPieChart()
        {
        }

        public DSPieChart(DSCtrlManager cm)
            : base(cm)
        {
        }

        /// <summary>
        /// Percentage of the pie diameter used for the center circle: a value of 40 on a 200-wide
        /// pie gives an 80-wide circle. It also moves slice titles outward, and 0 turns the circle
        /// off.
        /// </summary>
        public double CenterCircleRadius = 0;

        public DSColor CenterCircleColor = DSColor.White;

        public DSPen CenterCircleBorder;

        public DSPen PieBorderOuter;

        public DSPen PieBorderInner;

        public DSColor PieColor;

        public DSFont PieFont;

        /// <summary>
        /// Degrees added to the starting angle. DoPaintPieChart subtracts 90 from it before the
        /// first slice.
        /// </summary>
        public double PieAngleOffsert = 0;

        /// <summary>
        /// Gap between the legend and the pie. Its Width is used as the gap for every label
        /// position, including the vertical gap for TopCenter and BottomCenter. DoPaint replaces a
        /// null value with a new DSSize and stores it back in the field.
        /// </summary>
        public DSSize ContentItemsSpace = new DSSize(0, 0);

        /// <summary>
        /// Inset of the pie and legend area: X and Y are the left and top amounts, X1 and Y1 the
        /// right and bottom amounts. Null means no inset.
        /// </summary>
        public DSThickness ContentPadding = null;

        /// <summary>
        /// Border widths with the same X/Y/X1/Y1 layout as ContentPadding. Null or all zero means
        /// no border and no shrinking of the content area.
        /// </summary>
        public DSThickness BorderSize = null;

        public DSColor BorderColor = DSColor.LightGray;

        public DSColor PieTextColor;

        public ContentAlignment LabelsPosition = ContentAlignment.MiddleRight;

        public bool LabelsVisible = true;

        /// <summary>
        /// Size of the legend area. A zero Height becomes one text line per item. A zero Width
        /// becomes the full content width, but only for TopCenter and BottomCenter, because the
        /// left and right placements use LabelsSpace.Width as given. A null value hides the legend
        /// completely.
        /// </summary>
        public DSSize LabelsSpace = new DSSize(0, 0);
        /// <summary>
        /// Slices in drawing order. Null entries are skipped by both painters and are kept as null
        /// by serialization.
        /// </summary>
        public DSArrayListPieChartItem Items;


        /// <summary>
        /// Only drops the references to the styling objects and items before the base disposal
        /// runs. It does not dispose them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.CenterCircleBorder = null;
            this.CenterCircleColor = null;
            this.PieBorderOuter = null;
            this.PieBorderInner = null;
            this.PieColor = null;
            this.PieFont = null;
            this.PieTextColor = null;
            this.ContentItemsSpace = null;
            this.ContentPadding = null;
            this.BorderSize = null;
            this.BorderColor = null;
            this.LabelsSpace = null;
            this.Items = null;
            base.Dispose(disposing);
        }


        /// <summary>
        /// The base paint runs first. The clip rectangle is used when there is one, otherwise the
        /// client rectangle, and its size is reduced by 1 on each axis, so a 100 by 50 area is
        /// painted as 99 by 49. kF is passed as 1.
        /// </summary>
        public override async ValueTask OnPaint(DSPaintEventArgs e)
        {
            await base.OnPaint(e);
            GALRALIX.Lib.Drawing.DSGraphicsBase graph = e.G;
            GALRALIX.Lib.Drawing.DSRectangle cRect = e.ClipRectangle;
            if (cRect == null)
            {
                cRect = new GALRALIX.Lib.Drawing.DSRectangle(this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Width, this.ClientRectangle.Height);
            }
            cRect = new GALRALIX.Lib.Drawing.DSRectangle(cRect.X, cRect.Y, cRect.Width - 1, cRect.Height - 1);
            DoPaint(graph, cRect, 1);
        }

        /// <summary>
        /// Paints the background, then the border, then divides the remaining area between the pie
        /// and the legend. Only the pie is drawn, using the whole content area, when labels are
        /// hidden, there are no items, LabelsSpace is null or Font is null.
        /// </summary>
        public virtual void DoPaint(DSGraphicsBase graph, DSRectangle cRect, double kF)
        {

            GALRALIX.Lib.Drawing.DSGraphicsBase g = graph;
            double X = cRect.X;
            double Y = cRect.Y;
            double width = cRect.Width;
            double height = cRect.Height;
            // A solid background fill is drawn only when no background image is set.
            if (this.BackgroundImage == null)
            {
                GALRALIX.Lib.Drawing.DSSolidBrush hBrush = GALRALIX.Lib.Drawing.DSBrush.GatBrush(this.BackColor);
                if (hBrush != null)
                {
                    g.DrawRectangle(null, hBrush, X, Y, width, height);
                    hBrush.Dispose();
                }
            }

            DSRectangle conRect = cRect;
            // The border is drawn within conRect, and conRect comes back reduced by the border
            // widths, so padding and layout start inside the border.
            OnPaintBorder(g, ClientRectangle, ref conRect, BorderColor, BorderSize, true);
            // For example, a 200 by 100 area with padding X=10, Y=5, X1=10, Y1=5 becomes X+10,
            // Y+5, 180 by 90.
            if (ContentPadding != null)
                conRect = new DSRectangle(conRect.X + ContentPadding.X, conRect.Y + ContentPadding.Y, conRect.Width - ContentPadding.X1 - ContentPadding.X, conRect.Height - ContentPadding.Y1 - ContentPadding.Y);
            if (LabelsVisible == true)
            {
                if (Items != null && Items.Count > 0 && LabelsSpace != null && Font != null)
                {
                    if (this.ContentItemsSpace == null)
                        this.ContentItemsSpace = new GALRALIX.Lib.Drawing.DSSize();

                    // The height of a "Z" in Font is used as the legend line height here and in
                    // DoPaintLabels, so both agree on the row spacing.
                    GALRALIX.Lib.Drawing.DSSize tSz = graph.MeasureString("Z", Font, 0);

                    GALRALIX.Lib.Drawing.DSRectangle rectangleWith1 = conRect;
                    GALRALIX.Lib.Drawing.DSRectangle rLabels = conRect;
                    double labelWidth = LabelsSpace.Width;
                    if (labelWidth == 0)
                        labelWidth = conRect.Width; ;
                    double labelHeight = LabelsSpace.Height;
                    // For example, a 16-high line with 5 items gives an 80-high legend.
                    if (labelHeight == 0)
                        labelHeight = tSz.Height * Items.Count;


                    // Left placements cut a strip LabelsSpace.Width wide off the left side and
                    // move the pie right by that width plus the gap. For example, X=0 and width
                    // 300 with LabelsSpace.Width 100 and gap 10 give labels at 0..100 and a pie
                    // area at X=110, width 190. TopLeft keeps the full-height strip, which starts
                    // at the top.
                    if (this.LabelsPosition == GALRALIX.Lib.Drawing.ContentAlignment.MiddleLeft || this.LabelsPosition == GALRALIX.Lib.Drawing.ContentAlignment.BottomLeft || this.LabelsPosition == GALRALIX.Lib.Drawing.ContentAlignment.TopLeft)
                    {
                        rLabels = new DSRectangle(conRect.X, conRect.Y, LabelsSpace.Width, conRect.Height);
                        conRect = new DSRectangle(conRect.X + LabelsSpace.Width + ContentItemsSpace.Width, conRect.Y, conRect.Width - LabelsSpace.Width - ContentItemsSpace.Width, conRect.Height);
                        if (LabelsPosition == ContentAlignment.MiddleLeft)
                        {
                            // Centers the legend vertically: a 200-high strip and an 80-high
                            // legend give a top offset of 60.
                            rLabels = new DSRectangle(rLabels.X, rLabels.Y + (rLabels.Height - labelHeight) / 2, rLabels.Width, labelHeight);
                        }
                        else if (LabelsPosition == ContentAlignment.BottomLeft)
                        {
                            // Aligns the bottom of the legend with the bottom of the strip.
                            rLabels = new DSRectangle(rLabels.X, rLabels.Y + rLabels.Height - labelHeight, rLabels.Width, labelHeight);
                        }
                    }
                    else if (this.LabelsPosition == GALRALIX.Lib.Drawing.ContentAlignment.TopRight || this.LabelsPosition == GALRALIX.Lib.Drawing.ContentAlignment.MiddleRight || this.LabelsPosition == GALRALIX.Lib.Drawing.ContentAlignment.BottomRight)
                    {
                        // Right placements work like the left ones, mirrored: the strip is cut off
                        // the right side and the pie area keeps its X but loses the strip width
                        // and the gap.
                        rLabels = new DSRectangle(conRect.X + conRect.Width - LabelsSpace.Width, conRect.Y, LabelsSpace.Width, conRect.Height);
                        conRect = new DSRectangle(conRect.X, conRect.Y, conRect.Width - LabelsSpace.Width - ContentItemsSpace.Width, conRect.Height);
                        if (LabelsPosition == ContentAlignment.MiddleRight)
                        {
                            rLabels = new DSRectangle(rLabels.X, rLabels.Y + (rLabels.Height - labelHeight) / 2, rLabels.Width, labelHeight);
                        }
                        else if (LabelsPosition == ContentAlignment.BottomRight)
                        {
                            rLabels = new DSRectangle(rLabels.X, rLabels.Y + rLabels.Height - labelHeight, rLabels.Width, labelHeight);
                        }
                    }
                    else if (this.LabelsPosition == ContentAlignment.TopCenter)
                    {
                        // The legend is centered horizontally above the pie, and the pie area
                        // starts below it, after labelHeight plus ContentItemsSpace.Width.
                        rLabels = new DSRectangle(conRect.X + (conRect.Width - labelWidth) / 2, conRect.Y, labelWidth, labelHeight);
                        conRect = new DSRectangle(conRect.X, conRect.Y + labelHeight + ContentItemsSpace.Width, conRect.Width, conRect.Height - labelHeight - ContentItemsSpace.Width);
                    }
                    else if (this.LabelsPosition == ContentAlignment.MiddleCenter)
                    {
                        // The legend covers the whole content area and the pie area is left
                        // unchanged, so the legend is painted over the pie.
                        rLabels = conRect;
                    }
                    else if (this.LabelsPosition == ContentAlignment.BottomCenter)
                    {
                        // The legend is centered horizontally at the bottom, and the pie area
                        // loses labelHeight plus the gap from its height.
                        rLabels = new DSRectangle(conRect.X + (conRect.Width - labelWidth) / 2, conRect.Y + conRect.Height - labelHeight, labelWidth, labelHeight);
                        conRect = new DSRectangle(conRect.X, conRect.Y, conRect.Width, conRect.Height - labelHeight - ContentItemsSpace.Width);
                    }
                    // Any other LabelsPosition value leaves rLabels equal to the whole content
                    // area. The pie is painted first so that the legend draws on top of it where
                    // they overlap.
                    DoPaintPieChart(g, conRect, kF);
                    DoPaintLabels(g, rLabels, kF);
                }
                else
                    DoPaintPieChart(g, conRect, kF);
            }
            else
                DoPaintPieChart(g, conRect, kF);
        }

        /// <summary>
        /// Draws the border inside r and, when ajustPadding is true, shrinks r by the border
        /// widths. Nothing is drawn and r is left unchanged when borderSize is null, all of its
        /// sides are zero or less, or borderColor is null or Empty.
        /// </summary>
        public virtual void OnPaintBorder(DSGraphicsBase g, GALRALIX.Lib.Drawing.DSRectangle ClientRectangle, ref DSRectangle r, DSColor borderColor, DSThickness borderSize, bool ajustPadding)
        {
            if (borderSize != null)
            {
                if ((borderSize.X1 > 0 || borderSize.Y1 > 0 || borderSize.X > 0 || borderSize.Y > 0))
                {
                    if (borderColor != null && borderColor != DSColor.Empty)
                    {
                        // Pen widths are multiplied by the DPI factor, but r is shrunk by the
                        // unscaled widths below.
                        double dpiFactor = g.GetDpiFactor();
                        // True only when all four sides are equal. In that case a single rectangle
                        // is stroked with a pen width of Y1 times the DPI factor.
                        if (borderSize.X1 == borderSize.Y1 && borderSize.X == borderSize.Y && borderSize.X == borderSize.Y1)
                        {
                            GALRALIX.Lib.Drawing.DSPen hPen = GALRALIX.Lib.Drawing.DSPen.GatPen(borderColor, borderSize.Y1 * dpiFactor);
                            if (hPen != null)
                            {
                                g.DrawRectangle(hPen, null, r.X, r.Y, r.Width, r.Height);
                                hPen.Dispose();
                            }
                        }
                        else if (borderSize.X > 0 || borderSize.Y > 0 || borderSize.X1 > 0 || borderSize.Y1 > 0)
                        {
                            // Unequal sides: one pen, whose width comes from X, draws each side
                            // that is non-zero. Each line is moved inward by half of that side's
                            // width, for example X=4 puts the left line at r.X+2.
                            GALRALIX.Lib.Drawing.DSPen hPen = GALRALIX.Lib.Drawing.DSPen.GatPen(borderColor, borderSize.X * dpiFactor);
                            if (hPen != null)
                            {
                                if (borderSize.X > 0)
                                    g.DrawLine(hPen, r.X + borderSize.X / 2, r.Y, r.X + borderSize.X / 2, r.Y + r.Height);
                                if (borderSize.Y > 0)
                                    g.DrawLine(hPen, r.X, r.Y + borderSize.Y / 2, r.X + r.Width, r.Y + borderSize.Y / 2);
                                if (borderSize.X1 > 0)
                                    g.DrawLine(hPen, r.X + r.Width - borderSize.X1 / 2, r.Y, r.X + r.Width - borderSize.X1 / 2, r.Y + r.Height);
                                if (borderSize.Y1 > 0)
                                    g.DrawLine(hPen, r.X, r.Y + r.Height - borderSize.Y1 / 2, r.X + r.Width, r.Y + r.Height - borderSize.Y1 / 2);

                                hPen.Dispose();
                            }
                        }
                        // For example, r at 0,0 sized 200 by 100 with 2 on every side becomes 2,2
                        // sized 196 by 96.
                        if (ajustPadding)
                        {
                            r.X += borderSize.X;
                            r.Y += borderSize.Y;
                            r.Width -= borderSize.X1 + borderSize.X;
                            r.Height -= borderSize.Y1 + borderSize.Y;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Draws the slices inside the largest centered square that fits in r, then the outer
        /// border, then the center circle. Returns at once when there are no items.
        /// </summary>
        public virtual void DoPaintPieChart(DSGraphicsBase graph, DSRectangle r, double kF)
        {
            if (Items == null || Items.Count <= 0)
                return;

            double ang = PieAngleOffsert - 90;

            // Squares the area by centering the shorter side: a 300 by 200 area becomes X+50, 200
            // by 200.
            if (r.Width > r.Height)
            {
                r.X += ((r.Width - r.Height) / ((double)2));
                r.Width = r.Height;
            }
            else if (r.Width < r.Height)
            {
                r.Y += (r.Height - r.Width) / ((double)2);
                r.Height = r.Width;
            }


            // The full disc in PieColor is drawn under the slices. It stays visible where the
            // percentages add up to less than 100 and where a slice has no color.
            if (PieColor != null)
            {
                graph.DrawPie(null, DSBrush.GatBrush(PieColor), r, 0, 360);
            }
            // Divisor for the distance of slice titles from the center. It is 4 with no center
            // circle (a quarter of the width), 3 when CenterCircleRadius is 50, and 2 at 100 (the
            // outer edge).
            double kRet = (4 - (2 * CenterCircleRadius / 100));
            for (int i = 0; i < Items.Count; i++)
            {
                DSPieChartItem item = Items[i];
                // Slices with zero or negative percentage are skipped and do not move the angle
                // forward. A value of 25 sweeps 90 degrees.
                if (item != null && item.PercentageValue > 0)
                {
                    // With neither an inner pen nor a color nothing is drawn, but the angle still
                    // moves forward, leaving a gap.
                    if (PieBorderInner != null || item.Color != null)
                    {
                        DSBrush hBrush = null;
                        if (item.Color != null)
                            hBrush = DSBrush.GatBrush(item.Color);
                        // When the item has no color, hBrush stays null and only the inner pen
                        // outline is drawn.
                        graph.DrawPie(PieBorderInner, hBrush, r, ang, 360 * item.PercentageValue / 100);
                    }
                    if (PieTextColor != null && PieFont != null)
                    {
                        if ((item.PieTitle ?? "") != "")
                        {
                            // Uses the middle angle of the slice plus 90, with sine for x and
                            // minus cosine for y, so that 0 points straight up. For example, a
                            // first slice of 50 with no offset gives -90+90+90 = 90, sine 1 and
                            // cosine 0, which places the title to the right of the center.
                            double dSin = Math.Sin((ang + 90 + (((360 * (item.PercentageValue / (double)100))) / (double)2)) * Math.PI / (double)180);
                            double dCos = Math.Cos((ang + 90 + (((360 * (item.PercentageValue / (double)100))) / (double)2)) * Math.PI / (double)180);
                            graph.DrawString(item.PieTitle, PieFont, DSBrush.GatBrush(PieTextColor), r.X + r.Width / 2 + (r.Width / kRet) * dSin, r.Y + r.Height / 2 - (r.Height / kRet) * dCos);
                        }
                    }
                    ang += 360 * item.PercentageValue / 100;
                }
            }
            // The outer border is drawn after the slices so that it sits on top of their edges.
            if (PieBorderOuter != null)
            {
                graph.DrawPie(PieBorderOuter, null, r, 0, 360);
            }
            if (this.CenterCircleRadius > 0)
            {
                // A centered square CenterCircleRadius percent of the pie: a width of 200 and a
                // radius of 40 give an inset of 200*60/200 = 60 and a size of 80.
                DSRectangle rCenter = new DSRectangle(r.X + ((r.Width * (100 - this.CenterCircleRadius)) / 200), r.Y + ((r.Height * (100 - this.CenterCircleRadius)) / 200), (r.Width * this.CenterCircleRadius / 100), (r.Height * this.CenterCircleRadius / 100));
                if (this.CenterCircleColor != null || this.CenterCircleBorder != null)
                {
                    // Drawn last, so it covers the inner part of every slice and any slice titles
                    // that fall inside it.
                    graph.DrawPie(this.CenterCircleBorder, DSBrush.GatBrush(this.CenterCircleColor), rCenter, 0, 360);
                }
            }
        }


        /// <summary>
        /// Draws one legend row per item: a color swatch, then the text to its right. It measures
        /// with Font, which DoPaint checks for null before calling it.
        /// </summary>
        public virtual void DoPaintLabels(DSGraphicsBase graph, DSRectangle r, double kF)
        {
            if (Items == null || Items.Count <= 0)
                return;

            DSSize tSz = graph.MeasureString("Z", Font, 0);
            int i = 0;
            // Moves the text 5 units lower than its swatch on each row.
            int extra = 0;
            extra += 5;

            DSSolidBrush hBrush = DSBrush.GatBrush(ForeColor);
            for (int index = 0; index < Items.Count; index++)
            {
                DSPieChartItem item = Items[index];
                // Items with a percentage of 0 still get a row here even though DoPaintPieChart
                // draws no slice for them. Only null items and negative values are left out.
                if (item != null && item.PercentageValue >= 0)
                {
                    if (item.Color != null)
                    {
                        // The swatch is two "Z" widths wide and 80 percent of the line height.
                        // Rows without a color get no swatch but keep their space.
                        graph.DrawRectangle(null, DSBrush.GatBrush(item.Color), new DSRectangle(r.X, r.Y + i * tSz.Height, tSz.Width * 2, tSz.Height * (80 / 100.0)));
                    }

                    // The text is Title and LabelValue joined by ": " only when both are
                    // non-empty: "Sales" and "40%" give "Sales: 40%", and an empty Title gives
                    // just "40%".
                    if (hBrush != null && Font != null && (item.Title + item.LabelValue) != "")
                    {
                        string text = item.Title;
                        if ((item.Title ?? "") != "")
                        {
                            if ((item.LabelValue ?? "") != "")
                                text += ": ";
                        }
                        text += item.LabelValue;
                        graph.DrawString(text, Font, hBrush, r.X + tSz.Width * 3, r.Y + i * tSz.Height + extra);
                    }
                    // Counts only the rows that were drawn, so skipped items leave no empty line.
                    i++;
                }
            }
            hBrush?.Dispose();
        }

        #region IDSHashtableSerializable Members

        public override void InitComponent()
        {
            base.InitComponent();
        }

        public override void InitComponentEnx(DSControl dsC)
        {
            base.InitComponentEnx(dsC);
        }

        /// <summary>
        /// Looks up the template stored under the name "DSPieChart". Returns null when no
        /// CtrlManager is set.
        /// </summary>
        public override object GetControlTemplate()
        {
            if (CtrlManager == null)
                return null;
            return CtrlManager.GetControlTemplate("DSPieChart");
        }

        /// <summary>
        /// Writes every setting, with null for unset objects so that FromHashtable clears them
        /// again. Colors, fonts, pens and sizes are stored through ToSerialObject, LabelsPosition
        /// as an int, and Items as a DSArrayList of item hashtables.
        /// </summary>
        public virtual DSHashtable ToHashtable()
        {
            DSHashtable hTable = new DSHashtable();

            hTable["Text"] = this.Text;
            hTable["Enabled"] = Enabled;
            hTable["Visible"] = Visible;
            if (this.BackgroundImage != null)
                hTable["BackgroundImage"] = this.BackgroundImage;

            if (this.BackColor != null)
                hTable["BackColor"] = this.BackColor.ToSerialObject();
            else
                hTable["BackColor"] = null;

            if (this.ForeColor != null)
                hTable["ForeColor"] = this.ForeColor.ToSerialObject();
            else
                hTable["ForeColor"] = null;

            if (this.Font != null)
                hTable["Font"] = this.Font.ToSerialObject();
            else
                hTable["Font"] = null;

            if (this.Size != null)
                hTable["Size"] = this.Size.ToSerialObject();
            else
                hTable["Size"] = null;

            if (this.Location != null)
                hTable["Location"] = this.Location.ToSerialObject();
            else
                hTable["Location"] = null;

            hTable["CenterCircleRadius"] = CenterCircleRadius;

            if (this.CenterCircleBorder != null)
                hTable["CenterCircleBorder"] = this.CenterCircleBorder.ToSerialObject();
            else
                hTable["CenterCircleBorder"] = null;

            if (this.CenterCircleColor != null)
                hTable["CenterCircleColor"] = this.CenterCircleColor.ToSerialObject();
            else
                hTable["CenterCircleColor"] = null;

            if (this.PieBorderOuter != null)
                hTable["PieBorderOuter"] = this.PieBorderOuter.ToSerialObject();
            else
                hTable["PieBorderOuter"] = null;

            if (this.PieBorderInner != null)
                hTable["PieBorderInner"] = this.PieBorderInner.ToSerialObject();
            else
                hTable["PieBorderInner"] = null;

            if (this.PieColor != null)
                hTable["PieColor"] = this.PieColor.ToSerialObject();
            else
                hTable["PieColor"] = null;

            if (this.PieFont != null)
                hTable["PieFont"] = this.PieFont.ToSerialObject();
            else
                hTable["PieFont"] = null;

            hTable["PieAngleOffsert"] = PieAngleOffsert;

            if (this.ContentItemsSpace != null)
                hTable["ContentItemsSpace"] = this.ContentItemsSpace.ToSerialObject();
            else
                hTable["ContentItemsSpace"] = null;

            if (this.ContentPadding != null)
                hTable["ContentPadding"] = this.ContentPadding.ToSerialObject();
            else
                hTable["ContentPadding"] = null;

            if (this.BorderSize != null)
                hTable["BorderSize"] = this.BorderSize.ToSerialObject();
            else
                hTable["BorderSize"] = null;

            if (this.BorderColor != null)
                hTable["BorderColor"] = this.BorderColor.ToSerialObject();
            else
                hTable["BorderColor"] = null;

            if (this.PieTextColor != null)
                hTable["PieTextColor"] = this.PieTextColor.ToSerialObject();
            else
                hTable["PieTextColor"] = null;


            hTable["LabelsPosition"] = (int)LabelsPosition;

            hTable["LabelsVisible"] = LabelsVisible;

            if (this.LabelsSpace != null)
                hTable["LabelsSpace"] = this.LabelsSpace.ToSerialObject();
            else
                hTable["LabelsSpace"] = null;

            if (Items != null)
            {
                DSArrayList arr = new DSArrayList();
                for (int i = 0; i < Items.Count; i++)
                {
                    DSHashtable scope = null;
                    if (this.Items[i] != null && this.Items[i] != null)
                    {
                        DSPieChartItem scp = (DSPieChartItem)this.Items[i];
                        scope = new DSHashtable();
                        scope["Title"] = scp.Title;
                        scope["PercentageValue"] = scp.PercentageValue;
                        scope["PieTitle"] = scp.PieTitle;
                        scope["LabelValue"] = scp.LabelValue;
                        if (scp.Color != null)
                            scope["Color"] = scp.Color.ToSerialObject();
                        else
                            scope["Color"] = null;
                    }
                    // A null item is added as a null entry, so the positions of the items are
                    // kept.
                    arr.Add(scope);
                }
                hTable["Items"] = arr;
            }
            else
                hTable["Items"] = null;

            return hTable;
        }

        /// <summary>
        /// Applies only the keys that are present, so missing keys keep their current values. A
        /// null Size or Location gives a new default object, while other null objects clear the
        /// field. A null table is ignored.
        /// </summary>
        public virtual void FromHashtable(IDSHashtable ht)
        {
            if (ht == null)
                return;
            // Writes the runtime type name into the caller's table.
            ht["ClassType"] = this.GetType().ToString();
            if (ht.ContainsKey("Text"))
                this.Text = DSConvert.GetString(ht["Text"]);
            if (ht.ContainsKey("Enabled"))
                Enabled = DSConvert.ToBool(ht["Enabled"]);
            if (ht.ContainsKey("Visible"))
                Visible = DSConvert.ToBool(ht["Visible"]);
            if (ht.ContainsKey("BackgroundImage"))
            {
                if (ht["BackgroundImage"] != null)
                    this.BackgroundImage = DSConvert.GetString(ht["BackgroundImage"]);
                else
                    this.BackgroundImage = null;
            }

            if (ht.ContainsKey("BackColor"))
            {
                if (ht["BackColor"] != null)
                    this.BackColor = DSColor.FromObject(ht["BackColor"]);
                else
                    this.BackColor = null;
            }
            if (ht.ContainsKey("ForeColor"))
            {
                if (ht["ForeColor"] != null)
                    this.ForeColor = DSColor.FromObject(ht["ForeColor"]);
                else
                    this.ForeColor = null;
            }
            if (ht.ContainsKey("Font"))
            {
                if (ht["Font"] != null)
                    this.Font = DSFont.FromObject(ht["Font"]);
                else
                    this.Font = null;
            }
            if (ht.ContainsKey("Size"))
            {
                if (ht["Size"] != null)
                    this.Size = DSSize.FromObject(ht["Size"]);
                else
                    this.Size = new DSSize();
            }
            if (ht.ContainsKey("Location"))
            {
                if (ht["Location"] != null)
                    this.Location = DSPoint.FromObject(ht["Location"]);
                else
                    this.Location = new DSPoint();
            }
            if (ht.ContainsKey("CenterCircleRadius"))
                CenterCircleRadius = DSConvert.ToDouble(ht["CenterCircleRadius"], 0);
            if (ht.ContainsKey("CenterCircleBorder"))
            {
                if (ht["CenterCircleBorder"] != null)
                    this.CenterCircleBorder = DSPen.FromObject(ht["CenterCircleBorder"]);
                else
                    this.CenterCircleBorder = null;
            }
            if (ht.ContainsKey("CenterCircleColor"))
            {
                if (ht["CenterCircleColor"] != null)
                    this.CenterCircleColor = DSColor.FromObject(ht["CenterCircleColor"]);
                else
                    this.CenterCircleColor = null;
            }
            if (ht.ContainsKey("PieBorderOuter"))
            {
                if (ht["PieBorderOuter"] != null)
                    this.PieBorderOuter = DSPen.FromObject(ht["PieBorderOuter"]);
                else
                    this.PieBorderOuter = null;
            }
            if (ht.ContainsKey("PieBorderInner"))
            {
                if (ht["PieBorderInner"] != null)
                    this.PieBorderInner = DSPen.FromObject(ht["PieBorderInner"]);
                else
                    this.PieBorderInner = null;
            }
            if (ht.ContainsKey("PieColor"))
            {
                if (ht["PieColor"] != null)
                    this.PieColor = DSColor.FromObject(ht["PieColor"]);
                else
                    this.PieColor = null;
            }
            if (ht.ContainsKey("PieFont"))
            {
                if (ht["PieFont"] != null)
                    this.PieFont = DSFont.FromObject(ht["PieFont"]);
                else
                    this.PieFont = null;
            }
            if (ht.ContainsKey("PieAngleOffsert"))
                PieAngleOffsert = DSConvert.ToDouble(ht["PieAngleOffsert"], 0);
            if (ht.ContainsKey("ContentItemsSpace"))
            {
                if (ht["ContentItemsSpace"] != null)
                    this.ContentItemsSpace = DSSize.FromObject(ht["ContentItemsSpace"]);
                else
                    this.ContentItemsSpace = null;
            }
            if (ht.ContainsKey("ContentPadding"))
            {
                if (ht["ContentPadding"] != null)
                    this.ContentPadding = DSThickness.FromObject(ht["ContentPadding"]);
                else
                    this.ContentPadding = null;
            }
            if (ht.ContainsKey("BorderSize"))
            {
                if (ht["BorderSize"] != null)
                    this.BorderSize = DSThickness.FromObject(ht["BorderSize"]);
                else
                    this.BorderSize = null;
            }
            if (ht.ContainsKey("BorderColor"))
            {
                if (ht["BorderColor"] != null)
                    this.BorderColor = DSColor.FromObject(ht["BorderColor"]);
                else
                    this.BorderColor = null;
            }
            if (ht.ContainsKey("PieTextColor"))
            {
                if (ht["PieTextColor"] != null)
                    this.PieTextColor = DSColor.FromObject(ht["PieTextColor"]);
                else
                    this.PieTextColor = null;
            }
            if (ht.ContainsKey("LabelsPosition"))
                LabelsPosition = (GALRALIX.Lib.Drawing.ContentAlignment)DSConvert.ToInt(ht["LabelsPosition"], 0);

            if (ht.ContainsKey("LabelsVisible"))
                LabelsVisible = DSConvert.ToBool(ht["LabelsVisible"]);

            if (ht.ContainsKey("LabelsSpace"))
            {
                if (ht["LabelsSpace"] != null)
                    this.LabelsSpace = DSSize.FromObject(ht["LabelsSpace"]);
                else
                    this.LabelsSpace = null;
            }
            if (ht.ContainsKey("Items"))
            {
                // Anything other than a DSArrayList under "Items", including null, sets Items to
                // null.
                if (ht["Items"] != null && ht["Items"] is DSArrayList)
                {
                    DSArrayList arr = (DSArrayList)ht["Items"];
                    DSArrayListPieChartItem items = new DSArrayListPieChartItem();
                    for (int i = 0; i < arr.Count; i++)
                    {
                        DSPieChartItem itm = null;
                        // An element may already be a DSPieChartItem, which is added as the same
                        // object, or an item hashtable, which is converted field by field. Any
                        // other element becomes a null entry.
                        if (arr[i] != null && arr[i] is DSPieChartItem)
                        {
                            itm = (DSPieChartItem)arr[i];
                        }
                        else if (arr[i] != null && arr[i] is GALRALIX.Lib.Utils.IDSHashtable)
                        {
                            GALRALIX.Lib.Utils.IDSHashtable scope = (GALRALIX.Lib.Utils.IDSHashtable)arr[i];
                            itm = new DSPieChartItem();
                            if (scope.ContainsKey("PercentageValue"))
                                itm.PercentageValue = DSConvert.ToDouble(scope["PercentageValue"], 0);
                            if (scope.ContainsKey("Title"))
                                itm.Title = DSConvert.GetString(scope["Title"]);
                            if (scope.ContainsKey("PieTitle"))
                                itm.PieTitle = DSConvert.GetString(scope["PieTitle"]);
                            if (scope.ContainsKey("LabelValue"))
                                itm.LabelValue = DSConvert.GetString(scope["LabelValue"]);
                            if (scope.ContainsKey("Color"))
                            {
                                if (scope["Color"] != null)
                                    itm.Color = DSColor.FromObject(scope["Color"]);
                                else
                                    itm.Color = null;
                            }
                        }
                        // Null entries are added as well, so the count and order match the stored
                        // list.
                        items.Add(itm);

                    }
                    this.Items = items;
                }
                else
                    Items = null;
            }
        }
        #endregion
    }
}
