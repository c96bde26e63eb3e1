/*
 * Draws a one-dimensional data series held in DSGVModelData1D into a client rectangle, in one of
 * many styles chosen by DrawingMode. Paint picks a painter by mode. Each painter maps the visible
 * view range to a window of sample indices and walks it, often drawing only one sample per pixel
 * of width. It scales raw values by OScale, converts them with GetPoint and mirrors y within the
 * client height before drawing. Secondary series (Data1, Data2, Data3) supply per-sample pen and
 * brush codes and band limits, and the GetValue helpers aggregate sample ranges for trend drawing.
 * Titles, copying and hashtable persistence complete the model, and cached video images are
 * released in Dispose.
 */
using System;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Ctrl.Graphic.Data;


namespace GALRALIX.Lib.Ctrl.Graphic
{
    public class DSGVModel1D : DSGVModel
    {
        /// <summary>
        /// Chooses where PaintECGLine places annotation marks. With 3, the filled marker is centred
        /// on the sample point and the 20-sample minimum spacing between marks is lifted. Any other
        /// value draws the marker along the top of the client area. ToHashtable writes it only when
        /// it is above 1.
        /// </summary>
        public int Data1AnnotationDrawingMode = 1;
        /// <summary>
        /// Half-width of the EEG amplitude band outside which un-annotated samples are drawn in
        /// orange by PaintGraphLine1 in EEGLine mode. It is multiplied by 1000 when RScale.VLabel
        /// is a microvolt label, then converted into raw units through RScale.
        /// </summary>
        public double EEG_BadSignalThreshold = 0.1;

        /// <summary>
        /// Images keyed by the data object that produced them, created lazily by GetVideoImage.
        /// Every DSImage held here is disposed in Dispose, and PaintVideoImage leaves an image
        /// undisposed only while this cache exists.
        /// </summary>
        protected DSHashtable<DSImage> video_image_cashe;

        public DSGVModel1D(IDSContext context) : base(context)
        {
        }

        public DSGVModel1D()
            : base()
        {
        }

        /// <summary>
        /// Releases references and cached images before delegating to the base. The cached values
        /// are disposed one by one before Clear, because Clear only drops the references. Nulling
        /// onDrawingModeChanged detaches all DrawingModeChanged subscribers at once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            TitleFont = null;
            TitleColor = null;
            Title2Font = null;
            Title2Color = null;
            Text = null;
            Text2 = null;
            onDrawingModeChanged = null;
            if (video_image_cashe != null)
            {
                System.Collections.IList lst = video_image_cashe?.GetValueList();
                for (int i = 0; i < lst.Count; i++)
                {
                    // The type test skips null slots and any value that is not a DSImage, so a
                    // partly filled or mixed cache does not throw while being disposed.
                    if (lst[i]!=null && lst[i] is DSImage)
                    {
                        ((DSImage)lst[i]).Dispose();
                    }
                }
                lst = null;
                video_image_cashe.Clear();
            }
            video_image_cashe = null;
            base.Dispose(disposing);
        }


        /// <summary>
        /// Backing field for DrawingMode. InitComponent writes it directly, which does not raise
        /// DrawingModeChanged.
        /// </summary>
        private DSGVModelDrawingMode1D drawingMode;
        /// <summary>
        /// Delegate behind the custom add and remove accessors of DrawingModeChanged; it is null
        /// while nobody is subscribed, which OnDrawingModeChanged checks before invoking.
        /// </summary>
        EventHandler onDrawingModeChanged;

        /// <summary>
        /// Raises DrawingModeChanged with this model as sender; virtual so a subclass can hook
        /// every mode change.
        /// </summary>
        protected virtual void OnDrawingModeChanged(EventArgs e)
        {
            if (onDrawingModeChanged != null) onDrawingModeChanged(this, e);
        }
        public event EventHandler DrawingModeChanged
        {
            add { onDrawingModeChanged += value; }
            remove { onDrawingModeChanged -= value; }
        }

        /// <summary>
        /// Style read by Paint on every call. The setter raises DrawingModeChanged on every
        /// assignment, even when the value does not change, and FromHashtable and CopyTo assign
        /// through it too.
        /// </summary>
        public DSGVModelDrawingMode1D DrawingMode
        {
            get
            {
                return this.drawingMode;
            }
            set
            {
                this.drawingMode = value;
                OnDrawingModeChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Dispatches to one painter per DrawingMode value, then draws the title over the series
        /// when ShowTitleMode is positive. Nothing at all is drawn unless Data is a
        /// DSGVModelData1D. Only PaintVideoImage is awaited; every other painter runs
        /// synchronously. kF reaches only PaintECGLine and PaintTitle, where it scales fonts.
        /// </summary>
        public override async System.Threading.Tasks.ValueTask Paint(DSRectangle reClient, DSCube view, DSGraphicsBase g, double kF, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;

                if (DrawingMode == DSGVModelDrawingMode1D.GraphLine)
                {
                    PaintGraphLine(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.Bars)
                {
                    PaintBars(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.Graph)
                {
                    PaintGraph(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.VerticalLines)
                {
                    PaintVerticalLines(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.VerticalLines1)
                {
                    PaintVerticalLines1(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.Rectangles)
                {
                    PaintRectangles(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.Circuits)
                {
                    PaintCircuits(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.GraphLine1 || DrawingMode == DSGVModelDrawingMode1D.EEGLine)
                {
                    // EEGLine shares the GraphLine1 painter, which tests DrawingMode itself to
                    // switch on its out-of-range colouring.
                    PaintGraphLine1(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.ECGLine)
                {
                    PaintECGLine(reClient, view, g, kF, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.BarLine)
                {
                    PaintBarLine(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.GraphLineTrend)
                {
                    PaintGraphLineTrend(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.GraphLine1Trend)
                {
                    PaintGraphLine1Trend(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.VideoImage)
                {
                    await PaintVideoImage(reClient, view, g, is_preview);
                }
                else if (DrawingMode == DSGVModelDrawingMode1D.Video)
                {

                }
                else if (DrawingMode == DSGVModelDrawingMode1D.GraphLine1OrTrend)
                {
                    // tr is the number of samples under one pixel of client width for the whole
                    // view. Example: view.XSize 10 with XScale 0.002 spans 5000 samples; over 500
                    // pixels tr is 10, at least 8, so the trend painter is used. Mode 4 always
                    // uses the trend painter, except in preview, which always uses the plain line.
                    int tr = (int)((view.XSize / gm.OScale.XScale) / reClient.Width / 1);
                    if (!is_preview && ((gm.Mode == 4) || tr >= 8))
                    {
                        PaintGraphLine1Trend(reClient, view, g, is_preview);
                    }
                    else
                    {
                        PaintGraphLine1(reClient, view, g, is_preview);
                    }

                }

                // Painted after the series so the title lies on top of it.
                if (this.ShowTitleMode > 0)
                {
                    PaintTitle(reClient, view, g, kF);
                }
            }
        }

        /// <summary>
        /// Joins every visible valid sample with straight segments, with no skipping, so its cost
        /// grows with the number of samples in view. An invalid sample breaks the line: the next
        /// valid sample starts a new run instead of joining across the gap.
        /// </summary>
        public virtual void PaintGraphLine(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;
                double y;
                double x;
                double xk;
                DSPen pen;
                DSPen pen1;
                DSPoint p, p1, p2;
                DSPoint lp = new DSPoint(0, 0);
                // k is the first visible sample index and kk the number of samples spanning the
                // view, both found by inverting OScale (x = index * XScale + X). Example: OScale.X
                // 0, XScale 0.01, view.X -0.5 and view.XSize 2 give k -50 and kk 200; clamping
                // gives k 0 and kk 150, and with DataSize 100, kk becomes 100.
                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                // Returns when the view lies wholly before or after the data.
                if (kk <= 0) return;


                // Starts true, so the first valid sample only sets lp and draws nothing; the
                // initial (0,0) of lp is never a line start.
                bool isDataNan = true;
                for (int i = (int)k; i < k + kk; i++)
                {
                    xk = i * gm.OScale.XScale + gm.OScale.X;
                    pen = GPen;
                    // Data1, when it covers this index, holds an integer code per sample. GetPen
                    // maps the code to a pen, and a null result keeps GPen.
                    if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                    {
                        x = (int)gm.GetRawValue1(i);
                        pen1 = GetPen((int)x);
                        if (pen1 != null) pen = pen1;
                    }
                    y = gm.GetRawValue(i);
                    if (gm.IsInvalidValue(y))
                    {
                        isDataNan = true;
                    }
                    else
                    {
                        // Raw values are scaled by OScale (value * VScale + V) into view units
                        // before GetPoint maps them into the client area.
                        y = y * gm.OScale.VScale + gm.OScale.V;
                        p = new DSPoint(xk, y);
                        p1 = GetPoint(p, reClient, view);

                        // Mirrors GetPoint's y within reClient's height before drawing; the other
                        // point-based painters apply the same flip.
                        p2 = new DSPoint(p1.X, reClient.Height - p1.Y);

                        if (!isDataNan)
                        {
                            g.DrawLine(pen, lp.X, lp.Y, p2.X, p2.Y);
                        }
                        lp = p2;
                        isDataNan = false;
                    }
                }
            }
        }

        /// <summary>
        /// Line painter with skipping: when many samples fall under one pixel, it draws only every
        /// tr-th sample and jumps ahead inside the loop. In EEGLine mode, samples without a Data1
        /// code whose raw value lies outside the EEG_BadSignalThreshold band are drawn in orange.
        /// Here y holds the Data1 code and x the sample value.
        /// </summary>
        public virtual void PaintGraphLine1(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;

                double y;
                double x;
                double xk;
                DSPen pen;
                DSPen pen1;
                DSPoint p, p1, p2;
                DSPoint lp = new DSPoint(0, 0);
                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;

                int tr = (int)((kk) / reClient.Width / 3);
                if (reClient.Width > 1600)
                {
                    tr = (int)((kk) / reClient.Width / 2);
                }
                // tr is samples per pixel, truncated; at 1 or below every sample of the window is
                // visited.
                tr = (int)((kk) / reClient.Width / 1);
                if (is_preview)
                {
                    // Dividing by 0.5 doubles tr, halving the drawn density in preview. Example:
                    // 3000 samples over 1000 pixels give tr 3, or 6 in preview.
                    tr = (int)((kk) / reClient.Width / 0.5);
                }
                int l = (int)gm.DataSize;


                DSArrayList pnts = null;
                bool isDataNan = true;

                double teeg0 = 0;
                double teeg1 = 0;
                DSPen pened2 = DSPen.Gray;
                // Only EEGLine sets a distinct pen. For other modes teeg0 and teeg1 stay 0, and
                // the pen swap below is never reached because it also tests the mode.
                if (DrawingMode == DSGVModelDrawingMode1D.EEGLine)
                {
                    pened2 = DSPen.GatPen(DSColor.Orange, 1);

                    // For microvolt labels the threshold is first multiplied by 1000. The band is
                    // then converted from real units to raw units by inverting RScale (raw =
                    // (value - V) / VScale), so raw samples can be compared unscaled. Example:
                    // threshold 0.1, label µV, RScale.V 0 and VScale 0.5 give teeg0 -200 and teeg1
                    // 200.
                    if (gm.RScale.VLabel == "µV" || gm.RScale.VLabel == "µv" || gm.RScale.VLabel == "uV" || gm.RScale.VLabel == "uv" )
                    {
                        teeg0 = (-EEG_BadSignalThreshold * 1000 - gm.RScale.V) / gm.RScale.VScale;
                        teeg1 = (EEG_BadSignalThreshold * 1000 - gm.RScale.V) / gm.RScale.VScale;
                    }
                    else
                    {
                        teeg0 = (-EEG_BadSignalThreshold - gm.RScale.V) / gm.RScale.VScale;
                        teeg1 = (EEG_BadSignalThreshold - gm.RScale.V) / gm.RScale.VScale;
                    }
                }
                for (int i = (int)k; i < k + kk; i++)
                {
                    // Because && binds tighter than ||, a sample is taken when tr is 1 or less,
                    // when its index is a multiple of tr, or when it is the first index of the
                    // window. Example: with tr 10 and k 3, index 3 is drawn, the jump below moves
                    // i to 8, the loop makes it 9, and 10 is the next sample drawn.
                    if ((tr <= 1) || (tr > 1 && (i % tr == 0) || i == (int)k))
                    {
                        // l is DataSize truncated to int; indices at or beyond it are passed over.
                        if (i < l)
                        {
                            xk = i * gm.OScale.XScale + gm.OScale.X;
                            pen = GPen;
                            y = 0;
                            if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                            {
                                y = (int)gm.GetRawValue1(i);
                                pen1 = GetPen((int)y);
                                if (pen1 != null) pen = pen1;
                            }

                            // A series of a single sample draws nothing here, because DataSize
                            // must exceed 1.
                            if (!gm.IsDataEmpty() && i >= 0 && gm.DataSize > i && gm.DataSize > 1)
                            {
                                x = gm.GetRawValue(i);
                                // An invalid sample breaks the line and jumps ahead like a drawn
                                // one, so long gaps do not slow the scan.
                                if (gm.IsInvalidValue(x))
                                {
                                    isDataNan = true;
                                    if (tr > 5)
                                    {
                                        i = i + tr - 5;
                                    }
                                    continue;
                                }
                                else
                                {
                                    // Orange marks only samples without a Data1 code (y == 0); an
                                    // annotated sample keeps the pen its code selected.
                                    if (DrawingMode == DSGVModelDrawingMode1D.EEGLine && y == 0)
                                    {
                                        if (x < teeg0 || x > teeg1)
                                        {
                                            pen = pened2;
                                        }
                                    }

                                    x = x * gm.OScale.VScale + gm.OScale.V;
                                    p = new DSPoint(xk, x);
                                    p1 = GetPoint(p, reClient, view);

                                    p2 = new DSPoint(p1.X, reClient.Height - p1.Y);

                                    if (!isDataNan)
                                    {
                                        if (pnts != null)
                                        {
                                            pnts.Add(p2);
                                        }
                                        else
                                        {
                                            g.DrawLine(pen, lp, p2);
                                        }
                                    }
                                    else
                                    {
                                        if (pnts != null)
                                        {
                                            pnts.Add(p2);
                                        }
                                    }
                                    // lp moves to every valid sample, so after a gap the next
                                    // segment starts from the first sample past it.
                                    lp = p2;
                                    isDataNan = false;
                                }
                            }
                            // Adds tr - 5 so that, with the loop's own increment, i lands a few
                            // samples before the next multiple of tr, where the modulo test picks
                            // it up. The jump is taken only when tr exceeds 5.
                            if (tr > 5)
                            {
                                i = i + tr - 5;
                            }
                        }
                    }
                }
                if (pnts != null && pnts.Count > 1)
                {
                    DSPoint[] pnts1 = new DSPoint[pnts.Count];
                    for (int i = 0; i < pnts1.Length; i++)
                    {
                        pnts1[i] = (DSPoint)pnts[i];
                    }
                    g.DrawPolygon(GPen, null, pnts1, false);
                    pnts1 = null;
                    pnts = null;
                }
            }
        }

        /// <summary>
        /// ECG line painter. It draws the line with the same skipping as PaintGraphLine1. When
        /// zoomed in far enough and not in preview, it also places beat annotation marks from Data1
        /// codes. With a font, it draws their letters and the interval between marks instead of the
        /// filled markers. kF scales the annotation font.
        /// </summary>
        public virtual void PaintECGLine(DSRectangle reClient, DSCube view, DSGraphicsBase g, double kF = 1, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;

                double y;
                double x;
                double xk;
                DSPen pen;
                DSPen pen1;
                DSBrush br2;
                DSPoint p, p1, p2;
                DSPoint lp = new DSPoint(0, 0);
                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;

                int tr = (int)((kk) / reClient.Width / 4);
                if (reClient.Width > 1600)
                {
                    tr = (int)((kk) / reClient.Width / 4);
                }
                // tr1 measures zoom for annotations and grows with samples per pixel and with
                // RScale.XScale. Marks need tr1 below 3, code 31 also needs tr1 above 1, and
                // interval numbers need tr1 below 1.
                int tr1 = (int)((kk) / reClient.Width * (gm.RScale.XScale / 0.01) / 2);
                tr = (int)((kk) / reClient.Width / 1);
                if (is_preview)
                {
                    tr = (int)((kk) / reClient.Width / 1);
                }
                int l = (int)gm.DataSize;

                DSArrayList pnts = null;
                bool isDataNan = true;
                // fr_v holds the index of the last sample that got a mark; -1 means none yet.
                int fr_v = -1;
                DSFont gfont = GFont;
                if (gfont != null)
                {
                    // A scaled copy of GFont is made only when kF is neither 0 nor 1. That copy is
                    // disposed after the loop; GFont itself is left alone.
                    if (kF != 0 && kF != 1)
                    {
                        gfont = new DSFont(gfont.FontFamily, gfont.FontSize * kF, gfont.GetOFontStyle());
                    }
                }
                for (int i = (int)k; i < k + kk; i++)
                {
                    if ((tr <= 1) || (tr > 1 && (i % tr == 0) || i == (int)k))
                    {
                        if (i < l)
                        {
                            xk = i * gm.OScale.XScale + gm.OScale.X;
                            pen = GPen;
                            br2 = GBrush;
                            y = 0;
                            if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                            {
                                y = (int)gm.GetRawValue1(i);
                                pen1 = GetPen((int)y);
                                if (pen1 != null) pen = pen1;
                            }

                            // As in PaintGraphLine1, a single-sample series is not drawn.
                            if (!gm.IsDataEmpty() && i >= 0 && gm.DataSize > i && gm.DataSize > 1)
                            {
                                x = gm.GetRawValue(i);
                                if (gm.IsInvalidValue(x))
                                {
                                    isDataNan = true;
                                    if (tr > 5)
                                    {
                                        i = i + tr - 5;
                                    }
                                    continue;
                                }
                                else
                                {
                                    x = x * gm.OScale.VScale + gm.OScale.V;
                                    p = new DSPoint(xk, x);
                                    p1 = GetPoint(p, reClient, view);

                                    p2 = new DSPoint(p1.X, reClient.Height - p1.Y);


                                    if (!isDataNan)
                                    {
                                        if (pnts != null)
                                        {
                                            pnts.Add(p2);
                                        }
                                        else
                                        {
                                            g.DrawLine(pen, lp, p2);
                                        }

                                        // A mark is drawn for codes 11 and 21, for code 31 only
                                        // when tr1 is 2, and for codes 101 to 189. It also needs
                                        // no earlier mark, more than 20 samples since the last
                                        // mark, or Data1AnnotationDrawingMode 3. Marks appear only
                                        // on samples that extend the line, not on the first sample
                                        // after a gap.
                                        if (!is_preview && tr1 < 3 && (y == 11 || y == 21 || (y == 31 && tr1 > 1) || (y > 100 && y < 190)) && (fr_v < 0 || (i - fr_v) > 20 || Data1AnnotationDrawingMode == 3))
                                        {
                                            // Codes above 100 are shifted down by 100, so 111
                                            // picks the same brush as 11.
                                            if (y > 100)
                                            {
                                                y = y - 100;
                                            }
                                            // Without a font, a filled GraphSize rectangle in the
                                            // code's brush is drawn. With a font, the GetQRSTitle
                                            // letter is drawn in code 11's brush along the top of
                                            // the area.
                                            if (gfont == null)
                                            {
                                                br2 = GetBrush((int)y);
                                                if (Data1AnnotationDrawingMode == 3)
                                                {
                                                    g.DrawRectangle(null, br2, p2.X - GraphSize.Width / 2, p2.Y - GraphSize.Height / 2, GraphSize.Width, GraphSize.Height);
                                                }
                                                else
                                                {
                                                    g.DrawRectangle(null, br2, p2.X - GraphSize.Width / 2, reClient.Y + GraphSize.Height, GraphSize.Width, GraphSize.Height);
                                                }
                                            }
                                            else
                                            {
                                                br2 = GetBrush((long)11);

                                                string s1 = GetQRSTitle((int)y);
                                                if (s1 != null) g.DrawString(s1, gfont, br2, p2.X - gfont.FontSize / 4, reClient.Y + GraphSize.Height);

                                                // The interval label needs a previous mark at an
                                                // index above 0. rr is the sample distance times
                                                // 1000 times RScale.XScale. It is shown only between
                                                // 300 and 2000, centred between the two marks using
                                                // integer halving of the distance. Example: marks
                                                // 200 samples apart with XScale 0.004 give 800.
                                                if (tr1 < 1 && fr_v > 0)
                                                {
                                                    int rr = (int)((i - fr_v) * 1000 * gm.RScale.XScale);
                                                    if (rr > 300 && rr < 2000)
                                                    {
                                                        DSPoint pm = new DSPoint((i - (i - fr_v) / 2) * gm.OScale.XScale + gm.OScale.X, x);
                                                        DSPoint pm1 = GetPoint(pm, reClient, view);
                                                        g.DrawString(rr.ToString(), gfont, br2, pm1.X - gfont.FontSize, reClient.Y + GraphSize.Height);
                                                    }
                                                }
                                            }
                                            // Updated only when a mark is drawn, so spacing and
                                            // intervals are measured between drawn marks.
                                            fr_v = i;
                                        }
                                    }
                                    else
                                    {
                                        if (pnts != null)
                                        {
                                            pnts.Add(p2);
                                        }
                                    }
                                    
                                    lp = p2;
                                    isDataNan = false;
                                }
                            }
                            if (tr > 5)
                            {
                                i = i + tr - 5;
                            }
                        }
                    }
                }
                if (gfont != null)
                {
                    // Disposes only the scaled copy created above, never the shared GFont.
                    if (gfont != GFont) gfont.Dispose();
                }
                if (pnts != null && pnts.Count > 1)
                {
                    DSPoint[] pnts1 = new DSPoint[pnts.Count];
                    for (int i = 0; i < pnts1.Length; i++)
                    {
                        pnts1[i] = (DSPoint)pnts[i];
                    }
                    g.DrawPolygon(GPen, null, pnts1, false);
                    pnts1 = null;
                    pnts = null;
                }
            }
        }


        /// <summary>
        /// Annotation codes matching the values tested on Data1 by PaintECGLine and GetQRSTitle.
        /// Those methods also accept codes 101 to 189 as these codes plus 100.
        /// </summary>
        public enum DSECGAnnotationType
        {
            Unknown = 0,//unknown
            Manual = 6,//manual marker
            ConnectionLost = 7,//connection lost
            LeadsOff = 8,
            Artifact = 9,
            R_peak = 11,
            Tachycardia = 14,//tachycardia
            Bradycardia = 15,//bradycardia
            OxygenDesaturation = 16, //oxygen desaturation
            ECG_LeadsOff = 38,
            ECG_Artifact = 49,
            ECG_V_peak = 21,
            ECG_Q_peak = 22,
            ECG_P_peak = 23,
            ECG_S_peak = 24,
            ECG_T_peak = 25,
            ECG_R_wave = 31,
            ECG_Q_wave = 32,
            ECG_P_wave = 33,
            ECG_S_wave = 34,
            ECG_T_wave = 35,
            ECG_LongQT = 41,
            ECG_LongQwave = 42,
            ECG_Pacemaker = 43,
            ECG_VentricularExtrasystoleType1 = 51,
            ECG_VentricularExtrasystoleType2 = 52,
            ECG_AtrialExtrasystoleType1 = 53,
            ECG_AtrialExtrasystoleType2 = 54,
            ECG_AVBlock1Degree = 55,
            ECG_AVBlock2Degree = 56,
            ECG_AVBlock3Degree = 57,
            ECG_SupraventricularTachycardia = 58,
            ECG_AtrialFibrillation = 59,
            ECG_VentricularEscape = 60,
            ECG_VentricularAIVR = 61,
            ECG_VentricularTachycardia = 62,
            ECG_VentricularFibrillation = 63,
            ECG_AVNRT = 64,
            ECG_LBBB = 65,
            ECG_RBBB = 66,
            ECG_VentricularTrigeminy = 68,
            ECG_VentricularBigeminy = 69,
            ECG_VentricularCouplet = 70,
            ECG_VentricularTriplet = 71,
            ECG_SupraventricularTrigeminy = 72,
            ECG_SupraventricularBigeminy = 73,
            ECG_SupraventricularCouplet = 74,
            ECG_SupraventricularTriplet = 75,
            ECG_AtrialHypertrophyRight = 76,
            ECG_AtrialHypertrophyLeft = 77,
            ECG_VentricularHypertrophyRight = 78,
            ECG_VentricularHypertrophyLeft = 79,
            ECG_SinusPause = 80,
            ECG_SinusArrhythmia = 81
        }

        /// <summary>
        /// Maps an annotation code to a short label, treating 101 to 189 as their base code. Codes
        /// not listed return null, and PaintECGLine then draws no text. Example: 151 becomes 51 and
        /// returns "V", while 7 returns null.
        /// </summary>
        public string GetQRSTitle(int t)
        {
            string s = null;
            if (t > 100 && t < 190)
            {
                t = t - 100;
            }
            if (t == 6) s = "M";
            if (t == 14) s = "T";
            if (t == 15) s = "B";
            if (t == 11 || t == 31) s = "N";
            if (t == 21) s = "W";
            if (t == 49 || t == 9) s = "I";
            if (t == 41) s = "N";
            if (t == 42) s = "N";
            if (t == 43) s = "P";
            if (t == 51) s = "V";
            if (t == 52) s = "V";
            if (t == 53) s = "A";
            if (t == 54) s = "A";
            if (t == 55) s = "AV1";
            if (t == 56) s = "AV2";
            if (t == 57) s = "AV3";
            if (t == 58) s = "SVT";
            if (t == 59) s = "AF";
            if (t == 60) s = "V";
            if (t == 61) s = "IVR";
            if (t == 62) s = "VT";
            if (t == 63) s = "VF";
            if (t == 64) s = "AV";
            if (t == 65) s = "LB";
            if (t == 66) s = "RB";
            if (t == 68) s = "V-TG";
            if (t == 69) s = "V-BG";
            if (t == 70) s = "V2";
            if (t == 71) s = "V3";
            if (t == 72) s = "SV-TG";
            if (t == 73) s = "SV-BG";
            if (t == 74) s = "SV2";
            if (t == 75) s = "SV3";
            if (t == 76) s = "RAH";
            if (t == 77) s = "LAH";
            if (t == 78) s = "RVH";
            if (t == 79) s = "LVH";
            if (t == 80) s = "SP";
            if (t == 81) s = "SA";
            return s;
        }

        /// <summary>
        /// Draws one bar per sample from the baseline (BaseLineOffset) to the scaled value, one
        /// XScale wide, skipping samples as PaintGraphLine1 does. Data1 codes choose both the
        /// outline pen and the fill brush.
        /// </summary>
        public virtual void PaintBars(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;
                double y;
                double x;
                DSPen pen;
                DSPen pen1;
                DSBrush br1, br2;
                double xk;

                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;

                int tr = (int)((kk) / reClient.Width / 2);
                if (reClient.Width > 1600)
                {
                    tr = (int)((kk) / reClient.Width / 1);
                }
                // tr is samples per pixel, truncated, and drives the skipping and the outline
                // choice below.
                tr = (int)((kk) / reClient.Width / 1);
                if (is_preview)
                {
                    tr = (int)((kk) / reClient.Width / 1);
                }
                int l = (int)gm.DataSize;


                for (int i = (int)k; i < k + kk; i++)
                {
                    if ((tr <= 1) || (tr > 1 && (i % tr == 0) || i == (int)k))
                    {
                        if (i < l)
                        {
                            xk = i * gm.OScale.XScale + gm.OScale.X;
                            pen = GPen;
                            br2 = GBrush;
                            if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                            {
                                y = (int)gm.GetRawValue1(i);
                                pen1 = GetPen((int)y);
                                if (pen1 != null) pen = pen1;

                                br1 = GetBrush((int)y);
                                if (br1 != null) br2 = br1;

                            }

                            // Unlike the line painters, a single-sample series still draws its
                            // bar.
                            if (!gm.IsDataEmpty() && i >= 0 && gm.DataSize > i && gm.DataSize > 0)
                            {
                                x = gm.GetRawValue(i);
                                if (gm.IsInvalidValue(x))
                                {
                                    // An invalid sample is passed over without the tr - 5 jump;
                                    // the modulo test still selects the next multiple of tr.
                                    continue;
                                }
                                else
                                {
                                    x = x * gm.OScale.VScale + gm.OScale.V;
                                    // The rectangle's height is value minus BaseLineOffset, so it
                                    // spans from the value to the baseline. GetRectangle maps it
                                    // into client coordinates.
                                    DSRectangle r = new DSRectangle(xk, x, gm.OScale.XScale, x - BaseLineOffset);

                                    DSRectangle r1 = GetRectangle(r, reClient, view);

                                    DSRectangle r2 = new DSRectangle(r1.X, reClient.Height - r1.Y, r1.Width, r1.Height);

                                    // Bars on the far side of the baseline come out with a
                                    // negative height after mirroring, so the rectangle is flipped
                                    // to a positive height. Both sides are then held to at least
                                    // one pixel, so flat or thin bars stay visible.
                                    if (r2.Height < 0) r2 = new DSRectangle(r2.X, r2.Y + r2.Height, r2.Width, -r2.Height);

                                    if (r2.Height < 1) r2.Height = 1;
                                    if (r2.Width < 1) r2.Width = 1;

                                    DSPen rp = pen;
                                    // With more than one sample per pixel, bars are filled only,
                                    // without an outline pen.
                                    if (tr > 1)
                                    {
                                        rp = null;
                                    }
                                    if (br2 != null || rp != null)
                                    {
                                        g.DrawRectangle(rp, br2, r2);
                                    }
                                }
                            }
                            if (tr > 5)
                            {
                                i = i + tr - 5;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Area chart: per sample it fills a quadrilateral between the values at i and i + 1 and
        /// the baseline. Both values must be valid, and the skip-ahead happens only after a polygon
        /// is drawn.
        /// </summary>
        public virtual void PaintGraph(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;

                double y;
                double x;
                double xk;
                double xk1;
                DSPen pen;
                DSPen pen1;
                DSBrush br1, br2;
                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;

                int tr = (int)((kk) / reClient.Width / 2);
                if (reClient.Width > 1600)
                {
                    tr = (int)((kk) / reClient.Width / 1);
                }
                tr = (int)((kk) / reClient.Width / 1);
                if (is_preview)
                {
                    tr = (int)((kk) / reClient.Width / 1);
                }
                int l = (int)gm.DataSize;


                for (int i = (int)k; i < k + kk; i++)
                {
                    if ((tr <= 1) || (tr > 1 && (i % tr == 0) || i == (int)k))
                    {
                        if (i < l)
                        {
                            xk = i * gm.OScale.XScale + gm.OScale.X;
                            // xk1 is the view-space x of the next sample, the right edge of this
                            // slice.
                            xk1 = (i + 1) * gm.OScale.XScale + gm.OScale.X;
                            pen = GPen;
                            br2 = GBrush;
                            if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                            {
                                x = (int)gm.GetRawValue1(i);
                                pen1 = GetPen((int)x);
                                if (pen1 != null) pen = pen1;

                                br1 = GetBrush((int)x);
                                if (br1 != null) br2 = br1;

                            }
                            y = gm.GetRawValue(i);
                            if (!gm.IsInvalidValue(y))
                            {
                                y = y * gm.OScale.VScale + gm.OScale.V;
                                x = gm.GetRawValue(i + 1);
                                if (!gm.IsInvalidValue(x))
                                {
                                    x = x * gm.OScale.VScale + gm.OScale.V;
                                    DSPoint p1 = new DSPoint(xk, y);
                                    DSPoint p2 = new DSPoint(xk1, x);
                                    DSPoint p3 = new DSPoint(xk, BaseLineOffset);
                                    DSPoint p4 = new DSPoint(xk1, BaseLineOffset);

                                    DSPoint p11 = GetPoint(p1, reClient, view);
                                    DSPoint p12 = GetPoint(p2, reClient, view);
                                    DSPoint p13 = GetPoint(p3, reClient, view);
                                    DSPoint p14 = GetPoint(p4, reClient, view);

                                    // Corners run value i, value i + 1, baseline i + 1, baseline
                                    // i, so the outline goes round the slice without crossing
                                    // itself.
                                    DSPoint[] dps = new DSPoint[4];
                                    dps[0] = new DSPoint(p11.X, reClient.Height - p11.Y);
                                    dps[1] = new DSPoint(p12.X, reClient.Height - p12.Y);
                                    dps[2] = new DSPoint(p14.X, reClient.Height - p14.Y);
                                    dps[3] = new DSPoint(p13.X, reClient.Height - p13.Y);

                                    if (pen != null || br2 != null)
                                    {
                                        g.DrawPolygon(pen, br2, dps);
                                    }
                                    if (tr > 5)
                                    {
                                        i = i + tr - 5;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Draws a vertical stem from each valid sample's value to the baseline at its x position,
        /// for every sample in the window, with no skipping.
        /// </summary>
        public virtual void PaintVerticalLines(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;

                double y;
                double x;
                double xk;
                DSPen pen;
                DSPen pen1;
                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;

                for (int i = (int)k; i < k + kk; i++)
                {
                    xk = i * gm.OScale.XScale + gm.OScale.X;
                    pen = GPen;
                    if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                    {
                        x = (int)gm.GetRawValue1(i);
                        pen1 = GetPen((int)x);
                        if (pen1 != null) pen = pen1;

                    }
                    y = gm.GetRawValue(i);
                    if (!gm.IsInvalidValue(y))
                    {
                        y = y * gm.OScale.VScale + gm.OScale.V;
                        DSPoint p1 = new DSPoint(xk, y);
                        DSPoint p2 = new DSPoint(xk, BaseLineOffset);
                        DSPoint p11 = GetPoint(p1, reClient, view);
                        DSPoint p12 = GetPoint(p2, reClient, view);
                        g.DrawLine(pen, new DSPoint(p11.X, reClient.Height - p11.Y), new DSPoint(p12.X, reClient.Height - p12.Y));
                    }

                }
            }
        }

        /// <summary>
        /// At each sample's x, draws a vertical segment from its value to the next sample's value,
        /// for every sample in the window. Pairs with an invalid end draw nothing.
        /// </summary>
        public virtual void PaintVerticalLines1(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;

                double y;
                double x;
                double xk;
                DSPen pen;
                DSPen pen1;
                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;

                for (int i = (int)k; i < k + kk; i++)
                {
                    xk = i * gm.OScale.XScale + gm.OScale.X;
                    pen = GPen;
                    if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                    {
                        x = (int)gm.GetRawValue1(i);
                        pen1 = GetPen((int)x);
                        if (pen1 != null) pen = pen1;

                    }
                    y = gm.GetRawValue(i);
                    if (!gm.IsInvalidValue(y))
                    {
                        y = y * gm.OScale.VScale + gm.OScale.V;
                        x = gm.GetRawValue(i+1);
                        if (!gm.IsInvalidValue(x))
                        {
                            x = x * gm.OScale.VScale + gm.OScale.V;
                            
                            DSPoint p1 = new DSPoint(xk, y);
                            DSPoint p2 = new DSPoint(xk, x);
                            DSPoint p11 = GetPoint(p1, reClient, view);
                            DSPoint p12 = GetPoint(p2, reClient, view);
                            g.DrawLine(pen, new DSPoint(p11.X, reClient.Height - p11.Y), new DSPoint(p12.X, reClient.Height - p12.Y));
                        }
                    }
                    
                }
            }
        }
        /// <summary>
        /// Draws a GraphSize marker rectangle centred on each valid sample point; Data1 codes
        /// choose pen and brush. Every sample is visited.
        /// </summary>
        public virtual void PaintRectangles(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;

                double y;
                double x;
                double xk;
                DSPen pen;
                DSPen pen1;
                DSBrush br1, br2;

                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;

                for (int i = (int)k; i < k + kk; i++)
                {
                    xk = i * gm.OScale.XScale + gm.OScale.X;
                    pen = GPen;
                    br2 = GBrush;
                    if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                    {
                        x = (int)gm.GetRawValue1(i);
                        pen1 = GetPen((int)x);
                        if (pen1 != null) pen = pen1;

                        br1 = GetBrush((int)x);
                        if (br1 != null) br2 = br1;

                    }
                    y = gm.GetRawValue(i);
                    if (!gm.IsInvalidValue(y))
                    {
                        y = y * gm.OScale.VScale + gm.OScale.V;
                        DSPoint p1 = new DSPoint(xk, y);
                        DSPoint p11 = GetPoint(p1, reClient, view);
                        // Offsetting by half of GraphSize on each axis centres the marker on the
                        // mirrored point.
                        DSRectangle r2 = new DSRectangle(p11.X - GraphSize.Width / 2, reClient.Height - p11.Y - GraphSize.Height / 2, GraphSize.Width, GraphSize.Height);

                        if (br2 != null || pen != null)
                        {
                            g.DrawRectangle(pen, br2, r2);
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Same as PaintRectangles, but draws an ellipse inside the marker rectangle.
        /// </summary>
        public virtual void PaintCircuits(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;

                double y;
                double x;
                double xk;
                DSPen pen;
                DSPen pen1;
                DSBrush br1, br2;

                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;

                for (int i = (int)k; i < k + kk; i++)
                {
                    xk = i * gm.OScale.XScale + gm.OScale.X;
                    pen = GPen;
                    br2 = GBrush;
                    if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                    {
                        x = (int)gm.GetRawValue1(i);
                        pen1 = GetPen((int)x);
                        if (pen1 != null) pen = pen1;

                        br1 = GetBrush((int)x);
                        if (br1 != null) br2 = br1;

                    }
                    y = gm.GetRawValue(i);
                    if (!gm.IsInvalidValue(y))
                    {
                        y = y * gm.OScale.VScale + gm.OScale.V;
                        DSPoint p1 = new DSPoint(xk, y);
                        DSPoint p11 = GetPoint(p1, reClient, view);

                        DSRectangle r2 = new DSRectangle(p11.X - GraphSize.Width / 2, reClient.Height - p11.Y - GraphSize.Height / 2, GraphSize.Width, GraphSize.Height);

                        if (pen != null || br2 != null)
                        {
                            g.DrawEllipse(pen, br2, r2);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Step line. For each valid sample after the first, it draws a vertical segment at the
        /// previous sample's x from the previous level to the new level. It then draws a horizontal
        /// segment at the new level to the new sample's x. Invalid samples break the steps.
        /// </summary>
        public virtual void PaintBarLine(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;
                
                double y;
                double x;
                double xk;
                DSPen pen;
                DSPen pen1;
                DSPoint p, p1, p2;
                DSPoint lp = new DSPoint(0,0);
                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;


                bool isDataNan = true;
                for (int i = (int)k; i < k + kk; i++)
                {
                    xk = i * gm.OScale.XScale + gm.OScale.X;
                    pen = GPen;
                    if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                    {
                        x = (int)gm.GetRawValue1(i);
                        pen1 = GetPen((int)x);
                        if (pen1 != null) pen = pen1;
                    }
                    y = gm.GetRawValue(i);
                    if (gm.IsInvalidValue(y))
                    {
                        isDataNan = true;
                    }
                    else
                    {
                        y = y * gm.OScale.VScale + gm.OScale.V;
                        p = new DSPoint(xk, y);
                        p1 = GetPoint(p, reClient, view);

                        p2 = new DSPoint(p1.X, reClient.Height - p1.Y);

                        // i > k excludes the window's first index; together with isDataNan it
                        // keeps lp's initial (0,0) from being drawn.
                        if (i > k && !isDataNan)
                        {
                            g.DrawLine(pen, lp.X, lp.Y, lp.X, p2.Y);
                            g.DrawLine(pen, lp.X, p2.Y, p2.X, p2.Y);
                        }
                        isDataNan = false;
                        lp = p2;
                    }
                }
            }
        }


        /// <summary>
        /// The trend line follows Data. Around each point a band is filled from Data2 (one end) to
        /// Data1 (the other). Data3 supplies the colour code.
        /// </summary>
        public virtual void PaintGraphLineTrend(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            // Samples are never skipped here. Without a Data3 code for an index, GPen and GBrush
            // are used.
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;
                double y;
                double x = 0;
                double d = 0;
                double xk;
                DSPen pen;
                DSPen pen1;
                DSBrush br1, br2;
                DSPoint p, p1, p2;
                DSPoint lp = new DSPoint(0, 0);
                double y1,y2;
                DSPoint p11, py1, py11, py2, py21;
                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;


                bool isDataNan = true;
                for (int i = (int)k; i < k + kk; i++)
                {
                    xk = i * gm.OScale.XScale + gm.OScale.X;
                    pen = GPen;
                    br2 = GBrush;
                    if (!gm.IsData3Empty() && i >= 0 && gm.Data3Size > i)
                    {
                        // The Data3 code is looked up by view-space x through GetData3. It is then
                        // converted back with the inverse OScale transform and rounded to an
                        // integer code.
                        x = Math.Round((gm.GetData3(xk) - gm.OScale.V) / gm.OScale.VScale);
                        pen1 = GetPen((int)x);
                        if (pen1 != null) pen = pen1;

                        br1 = GetBrush((int)x);
                        if (br1 != null) br2 = br1;
                    }
                    y = gm.GetRawValue(i);

                    if (gm.IsInvalidValue(y))
                    {
                        isDataNan = true;
                    }
                    else
                    {
                        y = y * gm.OScale.VScale + gm.OScale.V;
                        // x and d default to the line value, so a missing or invalid Data1 or
                        // Data2 value collapses that edge of the band onto the line.
                        x = y;
                        if (!gm.IsData1Empty() && i >= 0 && gm.Data1Size > i)
                        {
                            x = gm.GetRawValue1(i);
                            if (gm.IsInvalidValue(x))
                            {
                                x = y;
                            }
                            else
                            {
                                x = x * gm.OScale.VScale + gm.OScale.V;
                            }
                        }
                        d = y;
                        if (!gm.IsData2Empty() && i >= 0 && gm.Data2Size > i)
                        {
                            d = gm.GetRawValue2(i);
                            if (gm.IsInvalidValue(d))
                            {
                                d = y;
                            }
                            else
                            {
                                d = d * gm.OScale.VScale + gm.OScale.V;
                            }
                        }

                        p = new DSPoint(xk, y);

                        p1 = GetPoint(p, reClient, view);

                        p2 = new DSPoint(p1.X, reClient.Height - p1.Y);

                        if (!isDataNan)
                        {
                            g.DrawLine(pen, lp.X, lp.Y, p2.X, p2.Y);
                            // The band is drawn only when one limit differs from the line value.
                            // It runs from Data2's level at xk - 1, one view unit to the left, to
                            // Data1's level at xk. It is filled with the code's brush, and its
                            // width is held to at least 1 when it would be narrower.
                            if(x != y || d != y)
                            {
                                y1 = d;
                                y2 = x;
                                p11 = new DSPoint(xk-1, y1);
                                py1 = GetPoint(p11, reClient, view);

                                py11 = new DSPoint(py1.X, reClient.Height - py1.Y);

                                py2 = new DSPoint(xk, y2);
                                py21 = GetPoint(py2, reClient, view);

                                py2 = new DSPoint(py21.X, reClient.Height - py21.Y);

                                double width = py2.X - py11.X;
                                if(Math.Abs(width) < 1.0)
                                {
                                    width = 1;
                                }
                                 g.DrawRectangle(null, br2, new DSRectangle(py11.X, py11.Y, width, py2.Y - py11.Y));
      

                            }
                        }
                        lp = p2;
                        isDataNan = false;
                    }
                }
            }
        }

        /// <summary>
        /// Trend painter for dense data. For each drawn index it aggregates samples i to i + tr
        /// with GetValue and draws the result as a line. It adds a band from the range's maximum at
        /// xk - 1 to its minimum at xk. Colour codes come from GetValueExtra: Data3 in Mode 4,
        /// Data1 otherwise.
        /// </summary>
        public virtual void PaintGraphLine1Trend(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (Data is DSGVModelData1D)
            {
                DSGVModelData1D gm = (DSGVModelData1D)Data;

                double y;
                double x = 0;
                double d = 0;
                double xk;
                DSPen pen;
                DSPen pen1, pen3;
                DSBrush br1, br2;
                DSPoint p, p1, p2;
                DSPoint lp = new DSPoint(0, 0);
                double y1, y2;
                DSPoint p11, py1, py11, py2, py21;
                double k = (view.X - gm.OScale.X) / gm.OScale.XScale;
                double kk = view.XSize / gm.OScale.XScale;
                if (k < 0)
                {
                    kk = kk + k;
                    k = 0;
                }
                if (k + kk > gm.DataSize)
                {
                    kk = gm.DataSize - k;
                }

                if (kk <= 0) return;

                // tr is the number of samples per pixel; it sets both which indices are drawn and
                // how many samples each aggregates.
                int tr = 1;
                if (gm.Mode == 4)
                {
                    tr = (int)((kk) / reClient.Width / 3);
                    if (reClient.Width > 1600)
                    {
                        tr = (int)((kk) / reClient.Width / 1.5);
                    }
                    tr = (int)((kk) / reClient.Width / 1);
                    if (is_preview)
                    {
                        tr = (int)((kk) / reClient.Width / 1);
                    }
                }
                else
                {
                    tr = (int)((kk) / reClient.Width / 1);
                }
                int l = (int)gm.DataSize;

                bool isDataNan = true;
                pen = GPen;
                br2 = GBrush;
                pen3 = pen;
                // pen3 is a pen made from the base brush. It draws bands too narrow to fill as a
                // vertical line.
                if (br2 != null) {
                    pen3 = DSPen.GatPen(br2); 
                }
                // trY is the extra step GetValue takes between samples it reads, so wide ranges
                // are sampled sparsely. Example: tr 300 gives trY 5, so every sixth sample is
                // read, 50 of the 300.
                int trY = tr / 60;
                for (int i = (int)k; i < k + kk; i++)
                {
                    if ((tr <= 1) || (tr > 1 && (i % tr == 0) || i == (int)k))
                    {
                        if (i < l)
                        {
                            xk = i * gm.OScale.XScale + gm.OScale.X;
                            pen = GPen;
                            br2 = GBrush;
                            // && binds tighter than ||: codes are read in Mode 4 when Data3 covers
                            // i, or in Mode 1 when Data1 covers i. Other modes keep GPen and
                            // GBrush.
                            if (gm.Mode == 4 && !gm.IsData3Empty() && gm.Data3Size > i || gm.Mode == 1 && !gm.IsData1Empty() && gm.Data1Size > i)
                            {
                                if (i >= 0)
                                {
                                    x = (int)GetValueExtra(gm, i,i+tr);
                                    pen1 = GetPen((int)x);
                                    if (pen1 != null) pen = pen1;

                                    br1 = GetBrush((int)x);
                                    if (br1 != null) br2 = br1;
                                }
                            }
                            y = 0;
                            if (!gm.IsDataEmpty() && i >= 0 && gm.DataSize > i && gm.DataSize > 1)
                            {
                                double y2r = 0;
                                double y1r = 0;
                                double ymr = 0;
                                // The out values are the line level, the minimum and the maximum.
                                // y2r is drawn as the line, y1r becomes x (band end at xk), and
                                // ymr becomes d (band end at xk - 1). An invalid minimum or
                                // maximum collapses onto the line.
                                GetValue(gm, i, i+tr, trY, out y2r, out y1r, out ymr);
                                y = y2r;
                                if (gm.IsInvalidValue(y))
                                {
                                    isDataNan = true;
                                    if (tr > 5)
                                    {
                                        i = i + tr - 5;
                                    }
                                    continue;
                                }
                                else
                                {
                                    y = y * gm.OScale.VScale + gm.OScale.V;
                                    x = y1r;
                                    if (gm.IsInvalidValue(x))
                                    {
                                        x = y;
                                    }
                                    else
                                    {
                                        x = x * gm.OScale.VScale + gm.OScale.V;
                                    }
                                    d = ymr;
                                    if (gm.IsInvalidValue(d))
                                    {
                                        d = y;
                                    }
                                    else
                                    {
                                        d = d * gm.OScale.VScale + gm.OScale.V;
                                    }
                                }
                            }
                            else if(gm.IsInvalidValue(y))
                            {
                                isDataNan = true;
                                if (tr > 5)
                                {
                                    i = i + tr - 5;
                                }
                                continue;
                            }

                            if (!gm.IsDataEmpty() && i >= 0 && gm.DataSize > i && gm.DataSize > 1)
                            {
                                p = new DSPoint(xk, y);

                                p1 = GetPoint(p, reClient, view);
                                p2 = new DSPoint(p1.X, reClient.Height - p1.Y);
                                if (!isDataNan)
                                {
                                    g.DrawLine(pen, lp, p2);
                                    if (x != y || d != y)
                                    {
                                        y1 = d;
                                        y2 = x;
                                        p11 = new DSPoint(xk - 1, y1);
                                        py1 = GetPoint(p11, reClient, view);
                                        py11 = new DSPoint(py1.X, reClient.Height - py1.Y);

                                        py2 = new DSPoint(xk, y2);
                                        py21 = GetPoint(py2, reClient, view);
                                        py2 = new DSPoint(py21.X, reClient.Height - py21.Y);

                                        double width = py2.X - py11.X;
                                        // A band one pixel wide or narrower is drawn as a vertical
                                        // line with pen3; a wider one is filled with the code's
                                        // brush.
                                        if (Math.Abs(width) <= 1.0)
                                        {
                                            width = 1;
                                            g.DrawLine(pen3, py11.X, py11.Y, py11.X, py2.Y);
                                        }
                                        else
                                        {
                                            g.DrawRectangle(null, br2, new DSRectangle(py11.X, py11.Y, width, py2.Y - py11.Y));
                                        }
                                    }
                                }
                                // lp moves only when a point is computed, so the next segment
                                // starts from the last drawn trend point.
                                lp = p2;
                                isDataNan = false;
                            }
                            if (tr > 5)
                            {
                                i = i + tr - 5;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tiles video frames across the strip. For each chosen index it reads the sample's object
        /// and fetches an image through GetVideoImage. It repeats that image rightwards from the
        /// sample's x until one view unit of width is covered, each tile stretched to the full
        /// client height. Only data whose RDataType is DSData is drawn.
        /// </summary>
        public virtual async System.Threading.Tasks.Task PaintVideoImage(DSRectangle reClient, DSCube view, DSGraphicsBase g, bool is_preview = false)
        {
            if (!(Data is DSGVModelData1D) || Data.RDataType != DSDataType.DSData) return;
            DSGVModelData1D gm = (DSGVModelData1D)Data;
            Object y = null;
            DSImage img1 = null;
            double x = (view.X - gm.OScale.X) / gm.OScale.XScale;
            double xSize = view.XSize / gm.OScale.XScale;
            if (x < 0)
            {
                xSize = xSize + x;
                x = 0;
            }
            if (x + xSize > gm.DataSize)
            {
                xSize = gm.DataSize - x;
            }

            if (xSize <= 0) return;

            double y1;
            DSPoint p, p1;
            DSRectangle r;



            // kV is the client height times 640 / 480. tr is samples per pixel times kV times 2/3,
            // or without the 2/3 in preview, so taller areas space frames further apart. Example:
            // height 120 gives kV 160, and 1000 samples over 500 pixels give tr 213.
            double kV = (reClient.Height * 640 / 480);
            int tr = (int)((xSize) / reClient.Width * kV * 2 / 3);
            if (is_preview) tr = (int)((xSize) / reClient.Width * kV);
            int l = (int)gm.DataSize;
            bool isdata_nul = false;
            // xd is the pixel width of one view unit on the x axis, taken as the distance between
            // the mapped x of points 2 and 1.
            double xd = GetPoint(new DSPoint(2, 2), reClient, view).X - GetPoint(new DSPoint(1, 1), reClient, view).X;
            // The loop has no increment clause: i advances through the explicit i++ at the bottom
            // and on each miss.
            for (int i = (int)x; i < x + xSize;)
            {
                // isdata_nul bypasses the stride test, so after a missing object or image the
                // following indices are tried one by one until a frame is found.
                if (((tr <= 1) || (tr > 1 && (i % tr == 0) || i == (int)x)) || isdata_nul)
                {
                    if (i < l)
                    {
                        double xk = i * gm.OScale.XScale + gm.OScale.X;
                        // As with the line painters, a single-sample series draws no frame.
                        if (!gm.IsDataEmpty() && i >= 0 && gm.DataSize > i && gm.DataSize > 1)
                        {
                            y = gm.GetObjValue(i);
                            if (y == null)
                            {
                                isdata_nul = true;
                                i++;
                                continue;
                            }

                            img1 = await GetVideoImage(Data, i, y);
                            if (img1 == null)
                            {
                                isdata_nul = true;
                                i++;
                                continue;
                            }
                            p = new DSPoint(xk, 0);

                            p1 = GetPoint(p, reClient, view);
                            y1 = 0;
                            // Tiles are placed side by side until their total width reaches xd,
                            // each keeping the image's aspect ratio at the client height. Example:
                            // a 320×240 image in a 120-pixel area gives 160-pixel tiles, so an xd
                            // of 400 takes three.
                            while (y1 < xd)
                            {
                                
                                r = new DSRectangle(p1.X + y1, reClient.Y, img1.Width * reClient.Height / img1.Height, reClient.Height);
                                g.DrawImage(img1, r);
                                y1 = y1 + r.Width;
                            }

                            // Disposes the image only when no cache exists; cached images stay
                            // owned by video_image_cashe and are freed in Dispose.
                            if (img1 != null && video_image_cashe == null)
                            {
                                img1.Dispose();
                                img1 = null;
                            }
                            isdata_nul = false;
                        }
                        if (tr > 5)
                        {
                            i = i + tr - 5;
                        }
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Looks up an image for o, using o itself as the cache key. Objects that are not
        /// DSDataByteArray, or whose data is null, give null without touching the cache. The cache
        /// is created on the first accepted call, and a miss returns null.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<DSImage> GetVideoImage(DSGVModelData mData, int index, Object o)
        {
            if (o == null || !(o is DSDataByteArray)) return null;

            if (((DSDataByteArray)o)?.data == null) return null;

            if (video_image_cashe == null)
            {
                video_image_cashe = new DSHashtable<DSImage>();
            }

            if (video_image_cashe.Contains(o))
            {
                return video_image_cashe[o];

            }

            return null;
        }



        /// <summary>
        /// In Mode 4 the three outputs are read straight from Data, Data1 and Data2 at k, falling
        /// back to Data's value when a series does not cover k. In other modes it averages samples
        /// from k to k1 - 1, reading every (tr + 1)-th one, and tracks their minimum and maximum.
        /// </summary>
        public virtual void GetValue(DSGVModelData1D gm, int k, int k1, int tr, out double value, out double min, out double max)
        {
            if (gm.Mode == 4)
            {
                value = gm.GetRawValue(k);
                if (!gm.IsData1Empty() && gm.Data1Size > k)
                {
                    min = gm.GetRawValue1(k);
                }
                else
                {
                    min = value;
                }
                if (!gm.IsData2Empty() && gm.Data2Size > k)
                {
                    max = gm.GetRawValue2(k);
                }
                else
                {
                    max = value;
                }
            }
            else
            {
                // When k1 is 0 or less, or the range holds three samples or fewer, the single
                // sample at k is returned as value, minimum and maximum.
                if (k1 <= 0 || (k1 - k) <= 3)
                {
                    value = gm.GetRawValue(k);
                    min = value;
                    max = value;
                    return;
                }
                value = gm.GetRawValue(k);
                double q = 0;
                double qs = 0d;
                min = value;
                max = value;
                int cnt = 0;
                for (int i = k; i < k1; i++)
                {
                    q = gm.GetRawValue(i);
                    // int.MaxValue and invalid values are skipped, and such a skip advances by one
                    // only, since continue bypasses the tr step. The minimum and maximum start at
                    // sample k and are replaced if that start is invalid.
                    if (q == int.MaxValue || gm.IsInvalidValue(q)) continue;
                    if(q < min || gm.IsInvalidValue(min))
                    {
                        min = q;
                    }
                    if (q > max || gm.IsInvalidValue(max))
                    {
                        max = q;
                    }
                    qs = qs + q;
                    cnt++;
                    i = i + tr;
                }
                // When no sample is valid, value stays the raw value at k. Example: k 100, k1 110
                // and tr 1 read 100, 102, 104, 106 and 108 and return their mean.
                if (cnt > 0) value = qs / cnt;
            }
        }

        /// <summary>
        /// Mean of the valid samples from k to k1 - 1, reading every sample; in Mode 4, the raw
        /// value at k. A short or unset range, or one with no valid sample, returns the value at k.
        /// </summary>
        public virtual double GetValueAvarage(DSGVModelData1D gm, int k, int k1 = -1)
        {
            if (gm.Mode == 4)
            {
                return gm.GetRawValue(k);
            }
            else
            {
                if (k1 <= 0 || (k1 - k) <= 3)
                {
                    return gm.GetRawValue(k);
                }
                double q = 0;
                double qs = 0d;
                int cnt = 0;
                for (int i = k; i < k1; i++)
                {
                    q = gm.GetRawValue(i);
                    if (q == int.MaxValue || gm.IsInvalidValue(q)) continue;
                    qs = qs + q;
                    cnt++;
                }
                if (cnt > 0) return qs / cnt;
                else return gm.GetRawValue(k);
            }
        }

        /// <summary>
        /// Smallest valid sample from k to k1 - 1, starting from the value at k; in Mode 4, Data1
        /// at k. A short or unset range returns the value at k.
        /// </summary>
        public virtual double GetValueMin(DSGVModelData1D gm, int k, int k1 = -1)
        {
            if (gm.Mode == 4)
            {
                return gm.GetRawValue1(k);
            }
            else
            {
                if (k1 <= 0 || (k1 - k) <= 3)
                {
                    return gm.GetRawValue(k);
                }
                double q = 0;
                double min = gm.GetRawValue(k);
                for (int i = k; i < k1; i++)
                {
                    q = gm.GetRawValue(i);
                    if (q == int.MaxValue || gm.IsInvalidValue(q)) continue;
                    if (q < min || gm.IsInvalidValue(min))
                    {
                        min = q;
                    }
                }
                return min;
            }
        }

        /// <summary>
        /// Largest valid sample from k to k1 - 1, starting from the value at k; in Mode 4, Data2 at
        /// k. A short or unset range returns the value at k.
        /// </summary>
        public virtual double GetValueMax(DSGVModelData1D gm, int k, int k1 = -1)
        {
            if (gm.Mode == 4)
            {
                return gm.GetRawValue2(k);
            }
            else
            {
                if (k1 <= 0 || (k1 - k) <= 3)
                {
                    return gm.GetRawValue(k);
                }
                double q = 0;
                double max = gm.GetRawValue(k);
                for (int i = k; i < k1; i++)
                {
                    q = gm.GetRawValue(i);
                    if (q == int.MaxValue || gm.IsInvalidValue(q)) continue;
                    if (q > max || gm.IsInvalidValue(max))
                    {
                        max = q;
                    }
                }
                return max;
            }
        }

        /// <summary>
        /// Colour-code source for PaintGraphLine1Trend: Data3 at k in Mode 4, otherwise Data1 at k.
        /// </summary>
        public virtual double GetValueExtra(DSGVModelData1D gm, int k, int k1 = -1)
        {
            if (gm.Mode == 4)
            {
                return gm.GetRawValue3(k);
            }
            else
            {
                return gm.GetRawValue1(k);
            }
        }

        /// <summary>
        /// Draws Text and Text2 as up to two stacked lines, left-aligned for ShowTitleMode 1 or 2
        /// and right-aligned for 3. Each line is drawn only when its text, font and colour are all
        /// present. A missing colour falls back to GPen's colour, then to the colour of a solid
        /// GBrush.
        /// </summary>
        public virtual void PaintTitle(DSRectangle reClient, DSCube view, DSGraphicsBase g, double kF = 1)
        {
            DSFont fnt = this.TitleFont; 
            DSColor titleColor = this.TitleColor;
            if (titleColor == null && GPen!=null) {
                titleColor = GPen.GetColor();
            } else if (titleColor == null && GBrush != null && GBrush is DSSolidBrush)
            {
                titleColor = ((DSSolidBrush)GBrush).GetColor();
            }

            DSFont fnt2 = this.Title2Font;
            DSColor title2Color = this.Title2Color;
            if (title2Color == null && GPen != null)
            {
                title2Color = GPen.GetColor();
            }
            else if (title2Color == null && GBrush != null && GBrush is DSSolidBrush)
            {
                title2Color = ((DSSolidBrush)GBrush).GetColor();
            }
            double xx = reClient.X;
            double yy = 0;
            double width = reClient.Width;
            double height = reClient.Height;
            double kY = 0;
            // Unless TitleYPosition equals the value compared here, the title starts at the height
            // of that data value. The value is scaled by OScale, mapped through GetPoint and
            // mirrored into kY, with yy left at 0. Otherwise the title starts at reClient.Y.
            if (TitleYPosition != 999999999) {
                if (Data is DSGVModelData1D)
                {
                    DSGVModelData1D gm = (DSGVModelData1D)Data;
                    DSPoint p = GetPoint(new DSPoint(0, TitleYPosition * gm.OScale.VScale + gm.OScale.V), reClient, view);
                    kY = kY + height - p.Y;
                }
            }
            else
            {
                yy = reClient.Y;
            }
            // Adds a 5-pixel margin above the first line.
            kY = kY + 5;
            if ((Text??"") != "" && fnt!=null && titleColor!=null)
            {
                DSSolidBrush titleBrush = DSBrush.GatBrush(titleColor);
                if (fnt != null)
                {
                    if (kF != 0 && kF != 1)
                    {
                        // Scaled by kF into a new font, which is disposed at the end of this
                        // block; TitleFont itself is never disposed here.
                        fnt = new DSFont(fnt.FontFamily, fnt.FontSize * kF, fnt.GetOFontStyle());
                    }
                }
                DSSize s = g.MeasureString(Text, fnt);
                if (ShowTitleMode == 1 || ShowTitleMode == 2)
                {
                    g.DrawString(Text, fnt, titleBrush, xx + 5, yy + 5 + kY);
                }
                else if (ShowTitleMode == 3)
                {
                    // Right alignment subtracts the measured text width and a 4-pixel margin from
                    // the right edge.
                    g.DrawString(Text, fnt, titleBrush, xx + width - 4 - s.Width, yy + 5 + kY);
                }
                // kY grows by the measured height, so Text2 lands directly below Text; when Text
                // is not drawn, Text2 takes its place.
                kY = kY + s.Height;

                if (titleBrush != null)
                {
                    titleBrush.Dispose();
                }
                if (fnt != null)
                {
                    if (fnt != this.TitleFont) fnt.Dispose();
                }
            }
            if ((Text2 ?? "") != "" && fnt2 != null && title2Color != null)
            {
                DSSolidBrush titleBrush = DSBrush.GatBrush(title2Color);
                if (fnt2!=null)
                {
                    if(kF!=0 && kF != 1)
                    {
                        // Same kF scaling as the first line; only a newly created font is disposed
                        // below.
                        fnt2 = new DSFont(fnt2.FontFamily, fnt2.FontSize * kF, fnt2.GetOFontStyle());
                    }
                }
                DSSize s = g.MeasureString(Text2, fnt2);
                if (ShowTitleMode == 1 || ShowTitleMode == 2)
                {
                    g.DrawString(Text2, fnt2, titleBrush, xx + 5, yy+ 5 + kY);
                }
                else if (ShowTitleMode == 3)
                {
                    g.DrawString(Text2, fnt2, titleBrush, xx + width - 4 - s.Width, yy + 5 + kY);
                }
                kY = kY + s.Height;

                if (titleBrush != null)
                {
                    titleBrush.Dispose();
                }
                if (fnt2 != null)
                {
                    if (fnt2 != this.Title2Font) fnt2.Dispose();
                }
            }

        }

        /// <summary>
        /// Resets the model to an empty DSGVModelData1D series in GraphLine mode. The mode is
        /// written to the field, so DrawingModeChanged is not raised.
        /// </summary>
        public override void InitComponent()
        {

            base.InitComponent();
            this.Data = new DSGVModelData1D();
            drawingMode = DSGVModelDrawingMode1D.GraphLine;
        }

        /// <summary>
        /// Data cast to the one-dimensional type. It is null when Data is null and throws
        /// InvalidCastException when Data holds another type.
        /// </summary>
        public virtual DSGVModelData1D Data1D
        {
            get
            {
                return (DSGVModelData1D)this.Data;
            }
        }

        /// <summary>
        /// Copies into a new DSGVModel1D through CopyTo.
        /// </summary>
        public override DSGVModel Copy()
        {
            DSGVModel1D g2 = new DSGVModel1D();
            g2 = (DSGVModel1D)CopyTo(g2);

            return g2;
        }

        /// <summary>
        /// Copies base state, then DrawingMode and Data1AnnotationDrawingMode when the target is a
        /// DSGVModel1D; other targets get only the base copy. DrawingMode is assigned through the
        /// property, so the target raises its own DrawingModeChanged.
        /// </summary>
        public override DSGVModel CopyTo(DSGVModel g2)
        {
            DSGVModel1D g = this;
            g2 = base.CopyTo(g2);
            if (!(g2 is DSGVModel1D))
            {
                return g2;
            }
            DSGVModel1D g3 = (DSGVModel1D)g2;

            g3.DrawingMode = g.DrawingMode;
            g3.Data1AnnotationDrawingMode = g.Data1AnnotationDrawingMode;
            return g3;
        }

        /// <summary>
        /// Adds the runtime class name and DrawingMode as an integer. Data1AnnotationDrawingMode is
        /// written only when above 1, so a model with the default 1 leaves the key out.
        /// </summary>
        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            ht["ClassType"] = this.GetType().ToString();
            ht["DrawingMode"] = (int)this.DrawingMode;
            if (Data1AnnotationDrawingMode > 1)
            {
                ht["Data1AnnotationDrawingMode"] = Data1AnnotationDrawingMode;
            }
            return ht;
        }

        /// <summary>
        /// Restores base state first; even a null table is passed to the base before returning.
        /// Absent keys leave the current values. Present ones go through DSConvert.ToInt with 0 as
        /// the second argument, and setting DrawingMode raises DrawingModeChanged.
        /// </summary>
        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null) return;

            if (ht.ContainsKey("DrawingMode"))
            {
                this.DrawingMode = (DSGVModelDrawingMode1D)DSConvert.ToInt(ht["DrawingMode"], 0);
            }

            if (ht.ContainsKey("Data1AnnotationDrawingMode"))
            {
                this.Data1AnnotationDrawingMode = DSConvert.ToInt(ht["Data1AnnotationDrawingMode"], 0);
            }
        }
    }
}
