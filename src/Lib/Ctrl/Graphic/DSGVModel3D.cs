/*
 * Renders a 3D data grid as a 2D slice of filled cells. It does this when Data is a
 * DSGVModelData3D and DrawingMode is Image. Paint first reorders the axes of the view cube
 * according to ViewOrientation, then calls PaintDSImage. PaintDSImage turns the view into index
 * ranges, draws one depth slice, and uses DataOrientation to decide which data axis maps to screen
 * horizontal, vertical and depth. DrawingMode, DataOrientation and ViewOrientation travel together
 * through CopyTo, ToHashtable and FromHashtable. Every DrawingMode assignment raises
 * DrawingModeChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    public class DSGVModel3D : DSGVModel
    {
        /// <summary>
        /// Selects which data axes are read as horizontal, vertical and depth. Values 1 to 5 are
        /// handled, and any other value reads data like 1 but skips the range clamps.
        /// </summary>
        public int DataOrientation = 1;
        /// <summary>
        /// Selects how Paint permutes the view cube's X, Y and Z before drawing; 1 or any value
        /// other than 2 to 5 leaves it as is.
        /// </summary>
        public int ViewOrientation = 1;

        public DSGVModel3D(IDSContext context) : base(context)
        {
            // Both constructors set the same cache mode, so a model built either way paints the
            // same.
            paintCacheMode = DSGVModelPaintCacheMode.Draw2D;
        }

        public DSGVModel3D()
        {
            paintCacheMode = DSGVModelPaintCacheMode.Draw2D;
        }

        public override async ValueTask Paint(DSRectangle reClient, DSCube view, DSGraphicsBase g, double kF, bool is_preview = false)
        {
            if (Data is DSGVModelData3D data)
            {
                // Each branch builds a new cube with the axis pairs swapped, and T is always kept
                // last. Orientations 4 and 5 both produce Z, Y, X order.
                if (ViewOrientation == 2)
                    view = new DSCube(view.Y, view.YSize, view.X, view.XSize, view.Z, view.ZSize, view.T, view.TSize);
                else if (ViewOrientation == 3)
                    view = new DSCube(view.X, view.XSize, view.Z, view.ZSize, view.Y, view.YSize, view.T, view.TSize);
                else if (ViewOrientation == 4)
                    view = new DSCube(view.Z, view.ZSize, view.Y, view.YSize, view.X, view.XSize, view.T, view.TSize);
                else if (ViewOrientation == 5)
                    view = new DSCube(view.Z, view.ZSize, view.Y, view.YSize, view.X, view.XSize, view.T, view.TSize);

                if (DrawingMode == DSGVModelDrawingMode3D.Image)
                {
                    PaintDSImage(reClient, view, g);
                }
            }
        }

        /// <summary>
        /// Draws cell rectangles for the data slice at depth index far. It fills them with
        /// per-value brushes or with colours taken from the values themselves. Large ranges are
        /// thinned so that at most about two cells per client pixel are visited.
        /// </summary>
        public virtual void PaintDSImage(DSRectangle reClient, DSCube view, DSGraphicsBase g)
        {
            if (Data is DSGVModelData3D data)
            {
                double val;
                double pX;
                double pY;
                DSPen gPen;
                DSBrush gBrush;

                // View coordinates become data indices through OScale's offset and scale. Example:
                // view.X=10, OScale.X=0 and XScale=2 give left=5, and XSize=20 gives w2=10.
                double left = (view.X - data.OScale.X) / data.OScale.XScale;
                double w2 = view.XSize / data.OScale.XScale;
                // A view that starts before index 0 is trimmed from the left. Example: left=-3 and
                // w2=10 become left=0 and w2=7.
                if (left < 0)
                {
                    w2 += left;
                    left = 0;
                }
                // The horizontal range is clamped to the size of whichever data axis
                // DataOrientation puts on screen X. The branches below do the same for the
                // vertical and depth ranges.
                if (DataOrientation == 1 || DataOrientation == 3)
                {
                    if ((left + w2) > data.DataXSize)
                        w2 = data.DataXSize - left;
                }
                else if (DataOrientation == 2)
                {
                    if ((left + w2) > data.DataYSize)
                        w2 = data.DataYSize - left;
                }
                else if (DataOrientation == 4)
                {
                    if ((left + w2) > data.DataZSize)
                        w2 = data.DataZSize - left;
                }
                else if (DataOrientation == 5)
                {
                    if ((left + w2) > data.DataYSize)
                        w2 = data.DataYSize - left;
                }
                // A view lying wholly outside the data on this axis draws nothing.
                if (w2 <= 0)
                    return;

                double bottom = (view.Y - data.OScale.Y) / data.OScale.YScale;
                double top2 = view.YSize / data.OScale.YScale;
                if (bottom < 0)
                {
                    top2 += bottom;
                    bottom = 0;
                }
                if (DataOrientation == 1 || DataOrientation == 4)
                {
                    if ((bottom + top2) > data.DataYSize)
                        top2 = data.DataYSize - bottom;
                }
                else if (DataOrientation == 2)
                {
                    if ((bottom + top2) > data.DataXSize)
                        top2 = data.DataXSize - bottom;
                }
                else if (DataOrientation == 3)
                {
                    if ((bottom + top2) > data.DataZSize)
                        top2 = data.DataZSize - bottom;
                }
                else if (DataOrientation == 5)
                {
                    if ((bottom + top2) > data.DataZSize)
                        top2 = data.DataZSize - bottom;
                }
                if (top2 <= 0)
                    return;

                // Only the depth start index far is used for reading; w3 serves just to reject
                // views that miss the data in depth.
                double far = (view.Z - data.OScale.Z) / data.OScale.ZScale;
                double w3 = view.ZSize / data.OScale.ZScale;
                if (far < 0)
                {
                    w3 += far;
                    far = 0;
                }
                if (DataOrientation == 1 || DataOrientation == 2)
                {
                    if ((far + w3) > data.DataZSize)
                        w3 = data.DataZSize - far;
                }
                else if (DataOrientation == 3)
                {
                    if ((far + w3) > data.DataYSize)
                        w3 = data.DataYSize - far;
                }
                else if (DataOrientation == 4)
                {
                    if ((far + w3) > data.DataXSize)
                        w3 = data.DataXSize - far;
                }
                else if (DataOrientation == 5)
                {
                    if ((far + w3) > data.DataXSize)
                        w3 = data.DataXSize - far;
                }

                if (w3 <= 0)
                    return;

                int imnx = 0;
                // smdx is the column stride when there are more cells than half the client width.
                // Example: w2=2000 and Width=500 give smdx=8. imnx then widens each rectangle by
                // one pixel so thinned cells still touch.
                int smdx = (int)(w2 / reClient.Width * 2);
                if (smdx > 0)
                    imnx = 1;

                if (reClient.Width > 1600)
                {
                    smdx = (int)(w2 / reClient.Width * 2);
                    if (smdx > 0)
                        imnx = 1;
                }

                int imny = 0;
                int smdy = (int)(top2 / reClient.Height * 2);
                if (smdy > 0)
                    imny = 1;

                if (reClient.Height > 800)
                {
                    smdy = (int)(top2 / reClient.Height * 2);
                    if (smdy > 0)
                        imny = 1;
                }

                // maxX is the size of the data axis shown horizontally. It guards GetRawValue
                // against a column past the end.
                int maxX = (int)data.DataXSize;
                if (DataOrientation == 1 || DataOrientation == 3)
                    maxX = (int)data.DataXSize;
                else if (DataOrientation == 2)
                    maxX = (int)data.DataYSize;
                else if (DataOrientation == 4)
                    maxX = (int)data.DataZSize;
                else if (DataOrientation == 5)
                    maxX = (int)data.DataYSize;

                double z = far;
                for (int x = (int)left; x < left + w2; x++)
                {
                    // With a stride, only columns on a multiple of smdx, or the first column, are
                    // drawn.
                    if (smdx > 1 && !(smdx > 1 && (x % smdx == 0 || x == left)))
                        continue;
                    if (x >= maxX)
                        continue;

                    // pX and pY are in scaled view units; both go to
                    // GetRectangle.
                    pX = (x * data.OScale.XScale + data.OScale.X);
                    // Rows follow the same thinning as columns, but without the exception for the
                    // first row.
                    for (int y = (int)bottom; y < bottom + top2; y++)
                    {
                        if (smdy > 1 && !(smdy > 1 && y % smdy == 0))
                            continue;

                        pY = (y * data.OScale.YScale + data.OScale.Y);
                        // The arguments are permuted so that x, y and z land on the data axes
                        // chosen by DataOrientation. The default branch reads (x, y, z) directly.
                        if (DataOrientation == 2)
                            val = data.GetRawValue(y, x, (int)z);
                        else if (DataOrientation == 3)
                            val = data.GetRawValue(x, (int)z, y);
                        else if (DataOrientation == 4)
                            val = data.GetRawValue((int)z, y, x);
                        else if (DataOrientation == 5)
                            val = data.GetRawValue((int)z, x, y);
                        else
                            val = data.GetRawValue(x, y, (int)z);

                        // Invalid values are skipped. The stride jump is still applied, so the
                        // walk stays on multiples of smdy.
                        if (data.IsInvalidValue(val))
                        {
                            if (smdy > 2)
                                y += smdy - 2;
                            continue;
                        }

                        if (!data.IsDataEmpty() && x >= 0)
                        {
                            // When per-value pen or brush tables exist, the value picks the entry
                            // and the shared GPen or GBrush fills any gap. Otherwise, with no
                            // shared brush, the value itself is used as an ARGB colour.
                            if (null != GPens || null != GBrushes)
                            {
                                gPen = GetPen((int)val);
                                if (gPen == null)
                                    gPen = (DSPen)GPen;
                                gBrush = GetBrush((int)val);
                                if (gBrush == null)
                                    gBrush = (DSBrush)GBrush;
                            }
                            else
                            {
                                gPen = (DSPen)GPen;
                                gBrush = (DSBrush)GBrush;
                                if (gBrush == null)
                                    gBrush = DSBrush.GatBrush(DSColor.FromArgb((int)val));
                            }

                            // The cell occupies one scale step in view units, starting at its own
                            // index.
                            DSRectangle rect = new DSRectangle(pX, pY, data.OScale.XScale,
                                                                       data.OScale.YScale);

                            DSRectangle rect2 = GetRectangle(rect, reClient, view);
                            // Translucent brushes, with alpha from 1 to 239, get positions
                            // truncated to whole pixels. Their sizes are truncated only when above
                            // 1.
                            if (gBrush != null && gBrush.GetColor()?.A > 0 && gBrush.GetColor()?.A < 240)
                            {
                                if (rect2.Width > 1)
                                    rect2.Width = (int)rect2.Width;
                                if (rect2.Height > 1)
                                    rect2.Height = (int)rect2.Height;
                                rect2.X = (int)rect2.X;
                                rect2.Y = (int)rect2.Y;
                            }
                            // Y is flipped against the client height so higher row indices appear
                            // higher on screen. Each cell is enlarged by GraphSize and by the
                            // one-pixel overlap chosen above.
                            DSRectangle rect3 = new DSRectangle(rect2.X, reClient.Height - rect2.Y - rect2.Height,
                                                                    rect2.Width + GraphSize.Width + imnx,
                                                                    rect2.Height + GraphSize.Height + imny);
                            // The size is kept between 1 pixel and the client size.
                            if (rect3.Height < 1)
                            {
                                rect3.Height = 1;
                            }
                            if (rect3.Width < 1)
                            {
                                rect3.Width = 1;
                            }

                            if (rect3.Height > reClient.Height)
                            {
                                rect3.Height = reClient.Height;
                            }
                            if (rect3.Width > reClient.Width)
                            {
                                rect3.Width = reClient.Width;
                            }
                            // Single-pixel cells use DrawPixel, preferring the brush over the pen.
                            if (rect3.Width == 1 && rect3.Height == 1)
                            {
                                if (gBrush != null)
                                    g.DrawPixel(gBrush, rect3.Location);
                                else if (gPen != null)
                                    g.DrawPixel(gPen, rect3.Location);
                            }
                            else if (gPen != null || gBrush != null)
                            {
                                g.DrawRectangle(gPen, gBrush, rect3);
                            }
                        }

                        // Together with the loop's own increment, this advances to the next
                        // multiple. Example: smdy=4 moves y from 0 to 2, the loop makes it 3, that
                        // row is skipped, and 4 is drawn.
                        if (smdy > 2)
                            y += smdy - 2;
                    }

                    // This jump lands just short of the next multiple of smdx. The skip test then
                    // passes over the remaining columns, so the effective stride stays smdx.
                    if (smdx > 5)
                        x += smdx - 5;
                }
            }
        }

        public override void InitComponent()
        {
            base.InitComponent();
            // The field is assigned directly, so DrawingModeChanged is not raised during
            // initialisation.
            Data = new DSGVModelData3D();
            drawingMode = DSGVModelDrawingMode3D.Image;
            Graph3DSize = new DSSize(0.3, 0);
        }

        public event EventHandler DrawingModeChanged
        {
            add
            {
                onDrawingModeChanged += value;
            }
            remove
            {
                onDrawingModeChanged -= value;
            }
        }

        protected virtual void OnDrawingModeChanged(EventArgs e)
        {
            if (onDrawingModeChanged != null)
                onDrawingModeChanged(this, e);
        }

        public DSGVModelDrawingMode3D DrawingMode
        {
            get
            {
                return drawingMode;
            }
            set
            {
                // The event fires on every assignment, even when the value does not change.
                drawingMode = value;
                OnDrawingModeChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// This is a direct cast, so it throws when Data holds another type.
        /// </summary>
        public virtual DSGVModelData3D FigureList => (DSGVModelData3D)Data;

        private DSGVModelDrawingMode3D drawingMode;
        private EventHandler onDrawingModeChanged;

        #region Clone
        public override DSGVModel Copy()
        {
            DSGVModel3D gm = new DSGVModel3D();
            // CopyTo returns the same object it was given, here freshly built, so the cast holds.
            gm = (DSGVModel3D)CopyTo(gm);
            return gm;
        }

        public override DSGVModel CopyTo(DSGVModel g2)
        {
            DSGVModel3D gm = this;
            // Base state is copied first. A target that is not a DSGVModel3D receives only that
            // base state.
            g2 = base.CopyTo(g2);
            if (!(g2 is DSGVModel3D))
            {
                return g2;
            }
            DSGVModel3D gm2 = (DSGVModel3D)g2;
            var gm3 = gm2;
            DSGVModelDrawingMode3D drawingMode = gm.DrawingMode;
            // This assignment goes through the property, so the target raises its own
            // DrawingModeChanged.
            gm3.DrawingMode = drawingMode;
            var gm4 = gm2;
            var dataOrientation = gm.DataOrientation;
            gm4.DataOrientation = dataOrientation;
            var gm5 = gm2;
            int viewOrientation = gm.ViewOrientation;
            gm5.ViewOrientation = viewOrientation;

            return gm2;
        }
        #endregion

        #region Get/set data
        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            // ClassType records the runtime type name, which a subclass also writes here unless it
            // overrides this.
            ht["ClassType"] = GetType().ToString();
            ht["DrawingMode"] = (int)DrawingMode;
            ht["DataOrientation"] = DataOrientation;
            ht["ViewOrientation"] = ViewOrientation;
            return ht;
        }

        public override void FromHashtable(IDSHashtable ht)
        {
            // Base state loads first. A null table leaves the 3D settings untouched, and so does
            // any missing key.
            base.FromHashtable(ht);
            if (ht == null)
                return;
            if (ht.ContainsKey("DrawingMode"))
            {
                DrawingMode = (DSGVModelDrawingMode3D)DSConvert.ToInt(ht["DrawingMode"], 0);
            }
            if (ht.ContainsKey("DataOrientation"))
            {
                DataOrientation = DSConvert.ToInt(ht["DataOrientation"], 0);
            }
            if (ht.ContainsKey("ViewOrientation"))
            {
                ViewOrientation = DSConvert.ToInt(ht["ViewOrientation"], 0);
            }
        }
        #endregion
    }
}
