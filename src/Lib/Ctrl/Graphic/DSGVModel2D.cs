/*
 * Paints a two-dimensional grid held in a DSGVModelData2D onto a DSGraphicsBase in one of several
 * modes: filled cells, circles, skewed 3D bars, a shaded 3D surface, 3D line segments, and 2D or
 * 3D polylines built from point rows. Paint is the entry point; it may swap the view's X and Y
 * ranges and then dispatches on DrawingMode to one painter. Every painter turns the view cube into
 * a start index and a count per axis, clipped to the data, and returns when either count is not
 * positive; the grid painters then walk those cells, while the two polyline painters walk every
 * data row. DataOrientation selects how cells are indexed, Reverse3DZValue flips the height
 * mapping, and GetPen and GetBrush choose pens and brushes per value. The settings declared here
 * travel through CopyTo and the hashtable round trip, and every DrawingMode assignment raises
 * DrawingModeChanged.
 */
using System;
using System.Collections.Generic;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    public class DSGVModel2D : DSGVModel
    {
        /// <summary>
        /// Backing field for DrawingMode. InitComponent writes it directly, so the default mode is
        /// set without raising DrawingModeChanged; every other write in this class goes through the
        /// property.
        /// </summary>
        private DSGVModelDrawingMode2D drawingMode;
        /// <summary>
        /// Handler list behind the DrawingModeChanged event. It stays null until a handler is
        /// added, which is why OnDrawingModeChanged checks it before invoking.
        /// </summary>
        private System.EventHandler onDrawingModeChanged;
        /// <summary>
        /// Selects how cell indices map onto the raw data. Values 2 and 3 treat the raw data as
        /// [Y,X]: the visible column range is clipped against DataYSize, the row range against
        /// DataXSize, and reads pass the row first. Value 3 also mirrors the row index. Value 4,
        /// handled only by PaintDSImage, passes the row first and mirrors the column index. Any
        /// other value, including the default 1, reads in [X,Y] order.
        /// </summary>
        public int DataOrientation = 1;
        /// <summary>
        /// Read only by Paint: 2 or 3 swap the view's X and Y ranges before any painter runs; every
        /// other value leaves the view as given.
        /// </summary>
        public int ViewOrientation = 1;

        /// <summary>
        /// _ZValue = ZMax - V Defult=1
        /// </summary>
        public int Reverse3DZValue = 1;
        /// <summary>
        /// When true, the 3D bar painters may fill bar sides from palette entries two steps away
        /// from the cell value (val + 2 in Paint3DBars, val + 2 or val - 2 in Paint3DBars1) instead
        /// of reusing the main brush. It only takes effect when GPens or GBrushes is set, because
        /// the check sits inside the palette branch.
        /// </summary>
        public bool Auto3DBrush = false;

        /// <summary>
        /// Passes the context to the base constructor and sets the paint cache mode to
        /// CacheOnMemory, as the parameterless constructor does too.
        /// </summary>
        public DSGVModel2D(IDSContext context) : base(context)
        {
            this.paintCacheMode = (int)DSGVModelPaintCacheMode.CacheOnMemory;
        }

        /// <summary>
        /// Used by Copy to create the target; sets the same CacheOnMemory paint cache mode as the
        /// context constructor.
        /// </summary>
        public DSGVModel2D()
        {
            this.paintCacheMode = (int)DSGVModelPaintCacheMode.CacheOnMemory;
        }

        /// <summary>
        /// Dispatches one paint pass to the painter for DrawingMode. The method contains no await,
        /// so all drawing finishes before the returned ValueTask completes. If Data is not a
        /// DSGVModelData2D, or DrawingMode matches none of the branches below, nothing is drawn.
        /// </summary>
        public async override System.Threading.Tasks.ValueTask Paint(GALRALIX.Lib.Drawing.DSRectangle reClient, DSCube view, DSGraphicsBase g, double kF, bool is_preview = false)
        {
            if (this.Data is DSGVModelData2D )
            {
                if (ViewOrientation == 2 || ViewOrientation == 3)
                { 
                    // Swaps axes by building a new cube: X takes the old Y origin and size, Y
                    // takes the old X pair, and Z and T are kept. For example X 0/100 and Y 10/50
                    // become X 10/50 and Y 0/100. Only the local parameter is reassigned, so the
                    // caller's argument is left as it was.
                    view = new DSCube(view.Y, view.YSize, view.X, view.XSize, view.Z, view.ZSize, view.T, view.TSize);
                }

                // Each branch hands the same client rectangle, possibly swapped view and graphics
                // object to one painter; the painters are virtual, so a subclass can replace a
                // single mode without touching this dispatch.
                if (this.DrawingMode == DSGVModelDrawingMode2D.Image)
                {
                    PaintDSImage(reClient, view, g);
                }
                else if (this.DrawingMode == DSGVModelDrawingMode2D.ImageCircuits)
                {
                    PaintDSImageCircuits(reClient, view, g);
                }
                else if (this.DrawingMode == DSGVModelDrawingMode2D.Bars3D)
                {
                    Paint3DBars(reClient, view, g);
                }
                else if (this.DrawingMode == DSGVModelDrawingMode2D.Bars3D1)
                {
                    Paint3DBars1(reClient, view, g);
                }
                else if (this.DrawingMode == DSGVModelDrawingMode2D.Line3D)
                {
                    Paint3DLines(reClient, view, g);
                }
                else if (this.DrawingMode == DSGVModelDrawingMode2D.ContinuesLine)
                {
                    PaintContinuesLine(reClient, view, g);
                }
                else if (this.DrawingMode == DSGVModelDrawingMode2D.ContinuesLine3D)
                {
                    Paint3DContinuesLine(reClient, view, g);
                }
            }
        }

       /// <summary>
       /// Fills one rectangle, or one pixel, per visible cell, coloured by the cell's raw value. It
       /// clips the view to the data, derives a drawing stride from how many cells fall on each
       /// pixel, walks columns and rows, maps each cell from world units into the client with
       /// GetRectangle, flips Y against the client height and draws. When cells outnumber pixels
       /// only columns and rows whose index is a multiple of the stride are drawn, and the loop
       /// indices jump ahead to avoid testing most of the rows and columns in between.
       /// </summary>
       public virtual void PaintDSImage(GALRALIX.Lib.Drawing.DSRectangle reClient, DSCube view, DSGraphicsBase g)
        {
            if (this.Data is DSGVModelData2D bm)
            {
                double val;
                double x, y;
             

                // d_xd is the first visible column as a fractional cell index and c_xd the number
                // of visible columns. Example: OScale.X 0, XScale 2, view.X -4 and XSize 20 give
                // d_xd -2 and c_xd 10; the next block moves the start to 0 and cuts the count to
                // 8.
                double d_xd = (view.X - bm.OScale.X) / bm.OScale.XScale;
                double c_xd = view.XSize / bm.OScale.XScale;
                // A view that starts before the data has the columns lying before column 0 removed
                // from its count, and its start is clamped to 0.
                if (d_xd < 0)
                {
                    c_xd += d_xd;
                    d_xd = 0;
                }

                // In [Y,X] orientations the column axis is bounded by DataYSize. Continuing the
                // example with a bound of 6, d_xd 0 plus c_xd 8 exceeds it, so c_xd becomes 6.
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_xd + c_xd) > bm.DataYSize)
                    {
                        c_xd = bm.DataYSize - d_xd;
                    }
                }
                else
                {//Default
                    if ((d_xd + c_xd) > bm.DataXSize)
                    {
                        c_xd = bm.DataXSize - d_xd;
                    }
                }
                // Stops when no column remains, which happens when the view lies wholly left of
                // the data (the clamp drives the count to zero or below) or wholly right of it
                // (the bound minus the start is zero or negative).
                if (c_xd <= 0.0)
                { return; }

                // Same clipping for rows: d_yd is the first visible row index and c_yd the visible
                // row count, clamped at row 0 and then at DataYSize, or at DataXSize for [Y,X]
                // data.
                double d_yd = (view.Y - bm.OScale.Y) / bm.OScale.YScale;
                double c_yd = view.YSize / bm.OScale.YScale;
                if (d_yd < 0)
                {
                    c_yd = c_yd + d_yd;
                    d_yd = 0;
                }
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_yd + c_yd) > bm.DataXSize)
                    {
                        c_yd = bm.DataXSize - d_yd;
                    }
                }
                else
                {//Default
                    if ((d_yd + c_yd) > bm.DataYSize)
                    {
                        c_yd = bm.DataYSize - d_yd;
                    }
                }

                if (c_yd <= 0.0)
                { return; }

                // pixelStep_x_Width is twice the number of columns per client pixel, truncated.
                // Example: 2000 columns on 500 pixels give 8. From 1 upward, meaning at least one
                // column per two pixels, pixelStep_x adds one pixel to every drawn width; from 2
                // upward it is also the stride used by the modulus test in the column loop.
                int pixelStep_x = 0;
                int pixelStep_y = 0;
                int pixelStep_x_Width = (int)((c_xd / reClient.Width) * 2);
                if (pixelStep_x_Width > 0)
                {
                    pixelStep_x = 1;
                }

                if (reClient.Width > 1600)
                {
                    pixelStep_x_Width = (int)((c_xd / reClient.Width) * 2);
                    if (pixelStep_x_Width > 0)
                    {
                        pixelStep_x = 1;
                    }
                }

                // Rows follow the same rule: pixelStep_y_Height is twice the rows per pixel,
                // pixelStep_y pads drawn heights by one pixel once it is positive, and values
                // above 1 make the row loop draw only rows whose index is a multiple of it.
                int pixelStep_y_Height = (int)((c_yd / reClient.Height) * 2);
                if (pixelStep_y_Height > 0)
                {
                    pixelStep_y = 1;
                }
                if (reClient.Height > 800)
                {
                    pixelStep_y_Height = (int)((c_yd / reClient.Height) * 2);
                    if (pixelStep_y_Height > 0)
                    {
                        pixelStep_y = 1;
                    }
                }

                // Extra bound on the column index, checked before a column is drawn: DataSize by
                // default, DataYSize when the raw data is [Y,X].
                int i_max = (int)bm.DataSize;
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    i_max = (int)bm.DataYSize;
                }

                // Loops from the integer part of d_xd while the index stays below d_xd + c_xd, so
                // d_xd 1.5 and c_xd 3 visit columns 1 to 4. Off-stride columns are passed over,
                // except a column equal to d_xd, which only happens when d_xd is a whole number
                // such as 0 after clamping.
                for (int i = (int)d_xd; i < d_xd + c_xd; i++)// x
                {
                    if ((pixelStep_x_Width > 1 && i % pixelStep_x_Width != 0) && ((double)i != d_xd))
                    { }
                    else
                    {
                        if (i < i_max)
                        {

                            // World X of the column, its index times XScale plus the origin;
                            // XScale 2, origin 10 and column 3 give 16.
                            x = i * bm.OScale.XScale + bm.OScale.X;
                            for (int j = (int)d_yd; j < d_yd + c_yd; j++)//y
                            {
                                if ((pixelStep_y_Height > 1 && j % pixelStep_y_Height != 0))
                                { }
                                else
                                {
                                    // Here y is converted to a world coordinate, like x.
                                    // GetRectangle therefore receives the cell's x and y in world
                                    // units.
                                    y = j * bm.OScale.YScale + bm.OScale.Y;

                                    // Orientation 2 reads [Y,X] with the indices as walked.
                                    // Orientations 4 and 3 mirror one index inside the visible
                                    // range with start + (start + count - 1) - index: with d_xd 0
                                    // and c_xd 10, column 0 reads column 9 and column 9 reads
                                    // column 0. Orientation 4 mirrors the column, orientation 3
                                    // the row.
                                    if (DataOrientation == 2)
                                    {//Rawdata is [Y,X] order
                                        val = bm.GetRawValue(j, i);
                                    }
                                    else if (DataOrientation == 4)
                                    {//Rawdata is [Y,X] order
                                        val = bm.GetRawValue(j, (int)((double)(d_xd + ((d_xd + c_xd) - 1) - (double)i)));
                                    }
                                    else if (DataOrientation == 3)
                                    {//Rawdata is [Y,X] order
                                        val = bm.GetRawValue((int)((double)(d_yd + ((d_yd + c_yd) - 1) - (double)j)), i);
                                    }
                                    else
                                    {//Default
                                        val = bm.GetRawValue(i, j);
                                    }

                                    // Invalid cells draw nothing; before continue the row index
                                    // takes the same jump a drawn row takes, so the stride scan
                                    // continues the same way.
                                    if (bm.IsInvalidValue(val))
                                    {
                                        if (pixelStep_y_Height > 2)
                                        {//skip
                                            j = j + pixelStep_y_Height - 2;
                                        }
                                        continue;
                                    }

                                    // Cells are drawn only when data exists and the indices lie
                                    // inside DataXSize by DataYSize; orientations 2 and 3 bypass
                                    // the size test because their ranges were clipped against the
                                    // swapped sizes above.
                                    if (!bm.IsDataEmpty() && i >= 0)
                                    {
                                        if ((bm.DataXSize > i && bm.DataYSize > j) || DataOrientation == 2 || DataOrientation == 3)
                                        {

                                            DSPen gp;
                                            DSBrush gb;
                                            // With a palette configured, the cell value truncated
                                            // to int (3.7 gives 3) picks a pen and a brush, each
                                            // falling back to GPen or GBrush when the lookup
                                            // returns null. Without a palette GPen and GBrush are
                                            // used, and a null GBrush is replaced by a brush made
                                            // with DSBrush.GatBrush from the value read as an ARGB
                                            // integer.
                                            if (GPens != null || GBrushes != null)
                                            {
                                                gp = GetPen((int)val);
                                                if (gp == null)
                                                { gp = GPen; }
                                                gb = GetBrush((int)val);
                                                if (gb == null)
                                                {
                                                    gb = GBrush;
                                                }
                                            }
                                            else
                                            {
                                                gp = GPen;
                                                gb = GBrush;
                                                if (gb == null)
                                                { gb = DSBrush.GatBrush(DSColor.FromArgb((int)val)); }
                                            }

                                            // The cell is built in world units, mapped into client
                                            // space by GetRectangle, then flipped: its top becomes
                                            // client height minus its Y and height, so with client
                                            // height 400, Y 100 and height 20 it is drawn from
                                            // 280. Width and height grow by GraphSize and by the
                                            // one-pixel padding chosen above.
                                            DSRectangle cellRect = new DSRectangle(x, y, bm.OScale.XScale, bm.OScale.YScale);
                                            DSRectangle re = GetRectangle(cellRect, reClient, view);
                                            DSRectangle fillRe = new DSRectangle(re.X, reClient.Height - re.Y - re.Height, re.Width + this.GraphSize.Width + (double)pixelStep_x, re.Height + this.GraphSize.Height + (double)pixelStep_y);

                                            // Sizes are held between one pixel and the client
                                            // size, so a cell smaller than a pixel still shows and
                                            // a strongly zoomed cell never grows past the client
                                            // area.
                                            if (fillRe.Height < 1)
                                            {
                                                fillRe.Height = 1;
                                            }
                                            if (fillRe.Width < 1)
                                            {
                                                fillRe.Width = 1;
                                            }

                                            if (fillRe.Height > reClient.Height)
                                            {
                                                fillRe.Height = reClient.Height;
                                            }
                                            if (fillRe.Width > reClient.Width)
                                            {
                                                fillRe.Width = reClient.Width;
                                            }

                                            // A 1x1 cell is drawn as a single pixel, preferring
                                            // the brush over the pen; larger cells are drawn as a
                                            // rectangle when either a pen or a brush is available,
                                            // with both passed to DrawRectangle.
                                            if (fillRe.Width == 1 && fillRe.Height == 1)
                                            {
                                                if (gb != null)
                                                    g.DrawPixel(gb, fillRe.Location);
                                                else if (gp != null)
                                                    g.DrawPixel(gp, fillRe.Location);
                                            }
                                            else if (gp != null || gb != null)
                                            {
                                                g.DrawRectangle(gp, gb, fillRe);
                                            }
                                        }
                                    }
                                    // After a drawn row the index jumps by pixelStep_y_Height - 2;
                                    // with the loop increment it lands one row short of the next
                                    // multiple of the stride, so a row at a multiple that follows
                                    // a multiple is still reached while the rows between are not
                                    // tested.
                                    if (pixelStep_y_Height > 2)
                                    {//skip
                                        j = j + pixelStep_y_Height - 2;
                                    }
                                }
                            }
                            // After a drawn column the index jumps by pixelStep_x_Width - 5.
                            // Example: stride 8 at column 0 jumps to 3 and the increment gives 4,
                            // so column 8 is still reached while columns 1 to 3 are never tested.
                            if (pixelStep_x_Width > 5)
                            {//skip
                                i = i + pixelStep_x_Width - 5;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws one ellipse per visible cell inside the cell's client rectangle. The clipping and
        /// stride walk follow PaintDSImage, but here the stride is the plain number of cells per
        /// pixel, values are looked up with GetData at world coordinates instead of raw indices,
        /// they are scaled by 10,000,000 before the palette lookup, and the ellipse size is only
        /// held to at least one pixel.
        /// </summary>
        public virtual void PaintDSImageCircuits(GALRALIX.Lib.Drawing.DSRectangle reClient, DSCube view, DSGraphicsBase g)
        {
            if (this.Data is DSGVModelData2D bm)
            {

                double val;
                double x, y;

                // First visible column index and visible column count, clamped at column 0 and
                // then at the data bound for the current orientation, exactly as in PaintDSImage.
                double d_xd = (view.X - bm.OScale.X) / bm.OScale.XScale;
                double c_xd = view.XSize / bm.OScale.XScale;
                if (d_xd < 0)
                {
                    c_xd = c_xd + d_xd;
                    d_xd = 0;
                }

                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_xd + c_xd) > bm.DataYSize)
                    {
                        c_xd = bm.DataYSize - d_xd;
                    }
                }
                else
                {//Default
                    if ((d_xd + c_xd) > bm.DataXSize)
                    {
                        c_xd = bm.DataXSize - d_xd;
                    }
                }
                 

                if (c_xd <= 0)
                { return; }

                // Row start and row count, clamped at row 0 and at DataYSize, or DataXSize for
                // [Y,X] data; nothing is drawn when no row remains.
                double d_yd = (view.Y - bm.OScale.Y) / bm.OScale.YScale;
                double c_yd = view.YSize / bm.OScale.YScale;
                if (d_yd < 0)
                {
                    c_yd = c_yd + d_yd;
                    d_yd = 0;
                }

                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_yd + c_yd) > bm.DataXSize)
                    {
                        c_yd = bm.DataXSize - d_yd;
                    }
                }
                else
                {//Default
                    if ((d_yd + c_yd) > bm.DataYSize)
                    {
                        c_yd = bm.DataYSize - d_yd;
                    }
                }

                if (c_yd <= 0)
                { return; }


                // Cells per client pixel, truncated, without the doubling used in PaintDSImage.
                // Example: 3000 columns on 600 pixels give 5, so only columns whose index is a
                // multiple of 5 are drawn, and because 5 is not above 5 the column jump below
                // stays off.
                int pixelStep_x_Width = (int)(c_xd / reClient.Width);
                int pixelStep_y_Height = (int)(c_yd / reClient.Height);

                int i_max = (int)bm.DataSize;
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    i_max = (int)bm.DataYSize;
                }

                // Same column walk as PaintDSImage: from the integer part of d_xd to below d_xd +
                // c_xd, passing over off-stride columns except one equal to d_xd.
                for (int i = (int)d_xd; i < d_xd + c_xd; i++)// x
                {
                    if ((pixelStep_x_Width > 1 && i % pixelStep_x_Width != 0) && ((double)i != d_xd))
                    { }
                    else
                    {
                        if (i < i_max)
                        {

                            x = i * bm.OScale.XScale + bm.OScale.X;
                            for (int j = (int)d_yd; j < d_yd + c_yd; j++)//y
                            {

                                if ((pixelStep_y_Height > 1 && j % pixelStep_y_Height != 0))
                                { }
                                else
                                {
                                    y = j * bm.OScale.YScale + bm.OScale.Y;
                                    if (!bm.IsDataEmpty())
                                    {
                                        if ((bm.DataXSize > i && bm.DataYSize > j) || DataOrientation == 2 || DataOrientation == 3)
                                        {
                                            // Values are looked up by world coordinates rather
                                            // than raw indices: orientation 2 passes (y, x),
                                            // orientation 3 passes a mirrored first argument with
                                            // x, and any other value passes (x, y).
                                            if (DataOrientation == 2)
                                            {//Rawdata is [Y,X] order
                                                val = bm.GetData(y, x);
                                            }
                                            else if (DataOrientation == 3)
                                            {
                                                //[Y,X] order Line variation , reverse display 
                                                val = bm.GetData(d_yd + ((d_yd + c_yd) - 1) - y, x);
                                            }
                                            else
                                            {//Default
                                                val = bm.GetData(x, y);
                                            }

                                            if (bm.IsInvalidValue(val))
                                            {
                                                if (pixelStep_y_Height > 2)
                                                {//skip
                                                    j = j + pixelStep_y_Height - 2;
                                                }
                                                continue;
                                            }

                                            // Values are scaled by 10,000,000 before the int
                                            // conversion used for the palette and ARGB lookups, so
                                            // a value of 0.5 selects entry 5000000.
                                            val = val * 10000000;

                                            DSPen gp;
                                            DSBrush gb;
                                            if (GPens != null || GBrushes != null)
                                            {
                                                gp = GetPen((int)val);
                                                if (gp == null)
                                                { gp = GPen; }
                                                gb = GetBrush((int)val);
                                                if (gb == null)
                                                {
                                                    gb = GBrush;
                                                }
                                            }
                                            else
                                            {
                                                gp = GPen;
                                                gb = GBrush;
                                                if (gb == null)
                                                { gb = DSBrush.GatBrush(DSColor.FromArgb((int)val)); }
                                            }

                                            DSRectangle cellRect = new DSRectangle(x, y, bm.OScale.XScale, bm.OScale.YScale);
                                            DSRectangle re = GetRectangle(cellRect, reClient, view);
                                            // Same flip as PaintDSImage: the top edge becomes
                                            // client height minus Y and height. Width and height
                                            // grow by GraphSize only; there is no one-pixel stride
                                            // padding in this mode.
                                            DSRectangle fillRe = new DSRectangle(re.X, reClient.Height - re.Y - re.Height, re.Width + this.GraphSize.Width, re.Height + this.GraphSize.Height);

                                            // Only a one-pixel minimum is applied to the ellipse
                                            // bounds; they are not limited to the client size
                                            // here.
                                            if (fillRe.Height < 1)
                                            {
                                                fillRe.Height = 1;
                                            }
                                            if (fillRe.Width < 1)
                                            {
                                                fillRe.Width = 1;
                                            }

                                            // The ellipse is drawn when either a pen or a brush
                                            // exists, and DrawEllipse receives both, so one of
                                            // them can be null.
                                            if (gp != null || gb != null)
                                                g.DrawEllipse(gp, gb, fillRe);
                                        }

                                    }
                                    // After a drawn row the index jumps by the stride minus 2,
                                    // which with the loop increment stops one row short of the
                                    // next multiple.
                                    if (pixelStep_y_Height > 2)
                                    {//skip
                                        j = j + pixelStep_y_Height - 2;
                                    }
                                }
                            }
                            // Column jump of stride minus 5, taken only for strides above 5.
                            if (pixelStep_x_Width > 5)
                            {//skip
                                i = i + pixelStep_x_Width - 5;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws a skewed 3D bar for each visible cell, with the bar height taken from the cell
        /// value through GetZ. The client area is shrunk to leave room for the skew, each row
        /// shifts bars sideways by cP.Width and each column shifts them up by cP.Height, and rows
        /// are visited from the last visible row down. Side pens and brushes come from GPen1,
        /// GPen2, GBrush1 and GBrush2, while the bar's main pen and brush come from the palette or
        /// GPen and GBrush.
        /// </summary>
        public virtual void Paint3DBars(GALRALIX.Lib.Drawing.DSRectangle reClient, DSCube view, DSGraphicsBase g)
        {
            if (this.Data is DSGVModelData2D bm)
            {
                double val, z, x, y;
                DSDrawingUtils gg = new DSDrawingUtils(g);

                // G3 holds the 3D offset; when Graph3D is off it is replaced by a zero size before
                // P is derived.
                DSSize G3 = this.Graph3DSize;
                if (this.Graph3D == false)
                {
                    G3 = new DSSize(0, 0);
                }

                // P converts the 3D offset through GetX and GetY against the client size and the
                // view extents. cP rescales P by the view's aspect, XSize over YSize for its width
                // and YSize over XSize for its height, and serves as the shift per row (width) and
                // per column (height).
                DSSize P = new DSSize(GetX(G3.Width, 0, reClient.Width, 0, view.XSize), (float)(GetY(G3.Height, 0, reClient.Height, 0, view.YSize)));
                DSSize cP = new DSSize((P.Width * view.XSize) / view.YSize, (P.Height * view.YSize) / view.XSize);
                // re is the client area left for the bars: its top moves down by P.Height times
                // view.YSize plus Graph3DDepth times the client height, its height shrinks by the
                // same amount, and its width shrinks by P.Width times view.XSize. Example: client
                // height 400, Graph3DDepth 0.1 and a zero P reserve 40 pixels.
                DSRectangle re = new DSRectangle(reClient.X, reClient.Y + P.Height * view.YSize + this.Graph3DDepth * reClient.Height, reClient.Width - (P.Width * view.XSize), reClient.Height - P.Height * view.YSize - this.Graph3DDepth * reClient.Height);

                // Starting pen and brush values; each drawn cell reloads them below, because the
                // thin-face checks may clear pens for a single cell.
                DSPen gp = this.GPen1;
                DSPen gp1 = this.GPen2;
                DSBrush gb = this.GBrush1;
                DSBrush gb1 = this.GBrush2;
                // Column and row ranges are clipped exactly as in PaintDSImage, with [Y,X] data
                // bounded by the swapped sizes.
                double d_xd = (view.X - bm.OScale.X) / bm.OScale.XScale;
                double c_xd = view.XSize / bm.OScale.XScale;
                if (d_xd < 0)
                {
                    c_xd = c_xd + d_xd;
                    d_xd = 0;
                }
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_xd + c_xd) > bm.DataYSize)
                    {
                        c_xd = bm.DataYSize - d_xd;
                    }
                }
                else
                {//Default
                    if ((d_xd + c_xd) > bm.DataXSize)
                    {
                        c_xd = bm.DataXSize - d_xd;
                    }
                }
               

                if (c_xd <= 0)
                { return; }
                double d_yd = (view.Y - bm.OScale.Y) / bm.OScale.YScale;
                double c_yd = view.YSize / bm.OScale.YScale;
                if (d_yd < 0)
                {
                    c_yd = c_yd + d_yd;
                    d_yd = 0;
                }

                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_yd + c_yd) > bm.DataXSize)
                    {
                        c_yd = bm.DataXSize - d_yd;
                    }
                }
                else
                {//Default
                    if ((d_yd + c_yd) > bm.DataYSize)
                    {
                        c_yd = bm.DataYSize - d_yd;
                    }
                }

                if (c_yd <= 0)
                { return; }

                // Stride is the plain number of cells per pixel, as in PaintDSImageCircuits, and
                // drives the same modulus tests and index jumps.
                int pixelStep_x_Width = (int)(c_xd / reClient.Width);
                int pixelStep_y_Height = (int)(c_yd / reClient.Height);

                int i_max = (int)bm.DataSize;
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    i_max = (int)bm.DataYSize;
                }


                for (int i = (int)d_xd; i < d_xd + c_xd; i++)// x
                {
                    if ((pixelStep_x_Width > 1 && i % pixelStep_x_Width != 0) && ((double)i != d_xd))
                    { }
                    else
                    {
                        if (i < i_max)
                        {
                            x = i * bm.OScale.XScale + bm.OScale.X;
                            // Rows run from the last visible row down to d_yd, so for each column
                            // the bars of lower row indices are drawn last and overlap the bars
                            // drawn before them.
                            for (int j = (int)(d_yd + c_yd - 1); j >= d_yd; j--)//y
                            {

                                if ((pixelStep_y_Height > 1 && j % pixelStep_y_Height != 0))
                                { }
                                else
                                {
                                    y = j * bm.OScale.YScale + bm.OScale.Y;
                                    // Values are looked up by world coordinates, as in
                                    // PaintDSImageCircuits: orientation 2 passes (y, x),
                                    // orientation 3 a mirrored first argument with x, any other
                                    // value (x, y).
                                    if (DataOrientation == 2)
                                    {//Rawdata is [Y,X] order
                                        val = bm.GetData(y, x);
                                    }
                                    else if (DataOrientation == 3)
                                    {
                                        //[Y,X] order Line variation , reverse display 
                                        val = bm.GetData(d_yd + ( (int)(d_yd + c_yd - 1)) - y, x);
                                    }
                                    else
                                    {//Default
                                        val = bm.GetData(x, y);
                                    }

                                    if (bm.IsInvalidValue(val))
                                    {
                                        if (pixelStep_y_Height > 2)
                                        {//skip
                                            j = j + pixelStep_y_Height - 2;
                                        }
                                        continue;
                                    }
                                    if (!bm.IsDataEmpty())
                                    {
                                        if ((bm.DataXSize > i && bm.DataYSize > j) || DataOrientation == 2 || DataOrientation == 3)
                                        {
                                            // Pens and brushes are reset for every cell, because
                                            // the thin-face checks below set pens to null and
                                            // those changes must not carry over to the next cell.
                                            gp = this.GPen1;
                                            gp1 = this.GPen2;
                                            gb1 = this.GBrush1;
                                            gb = this.GBrush2;
                                            DSPen gp2;
                                            DSBrush gb2;
                                            // With a palette, the value picks the main pen and
                                            // brush, falling back to GPen and GBrush. A side brush
                                            // left null by GBrush1 or GBrush2 is taken from
                                            // palette entry val + 2 when Auto3DBrush is on; if it
                                            // is still null, as in the no-palette case, it reuses
                                            // the main brush.
                                            if (GPens != null || GBrushes != null)
                                            {
                                                gp2 = GetPen((int)val);
                                                if (gp2 == null)
                                                { gp2 = GPen; }
                                                gb2 = GetBrush((int)val);

                                                if (gb2 == null)
                                                { gb2 = GBrush; }

                                                if (gb1 == null && Auto3DBrush)
                                                { gb1 = GetBrush((int)(val + 2)); }
                                                if (gb1 == null)
                                                { gb1 = gb2; }

                                                if (gb == null && Auto3DBrush)
                                                { gb = GetBrush((int)(val + 2)); }
                                                if (gb == null)
                                                { gb = gb2; }

                                            }
                                            else
                                            {
                                                gp2 = GPen;
                                                gb2 = GBrush;
                                                if (gb2 == null)
                                                { gb2 = DSBrush.GatBrush(DSColor.FromArgb((int)val)); }
                                                if (gb1 == null)
                                                { gb1 = gb2; }
                                                if (gb == null)
                                                { gb = gb2; }
                                            }



                                            // Reverse3DZValue 2 maps the value with GetZ from the
                                            // bottom of the client and a negative height; a value
                                            // of exactly 255 is excluded and uses the top-based
                                            // mapping like any other setting.
                                            if (this.Reverse3DZValue == 2 && val != 255)
                                            {//reverse Z
                                                z = GetZ(val, reClient.Y + reClient.Height, -reClient.Height, view.Z, view.ZSize);
                                            }
                                            else
                                            {
                                                z = GetZ(val, reClient.Y, reClient.Height, view.Z, view.ZSize);
                                            }

                                            DSRectangle cellRect = new DSRectangle(x, y, bm.OScale.XScale, bm.OScale.YScale);
                                            DSRectangle re1 = GetRectangle(cellRect, re, view);
                                            // The bar rectangle: X is the mapped cell X shifted by
                                            // cP.Width for each row past d_yd, the top is the
                                            // flipped cell position raised by z and by cP.Height
                                            // for each column past d_xd, and the height is z.
                                            // Example: a row offset of 3 with cP.Width 4 shifts
                                            // the bar by 12 pixels.
                                            DSRectangle fillRe = new DSRectangle(re1.X + ((j - d_yd) * cP.Width), re.Height - re1.Y - z - ((i - d_xd) * cP.Height), re1.Width + this.GraphSize.Width, z);
                                            // For negative values the rectangle starts at the
                                            // skewed baseline and its height is -z, so the bar
                                            // extends from the baseline instead of ending at it.
                                            if (val < 0)
                                            {//negative
                                                fillRe = new DSRectangle(re1.X + ((j - d_yd) * cP.Width), re.Height - re1.Y - ((i - d_xd) * cP.Height), re1.Width + this.GraphSize.Width, -z);
                                            }

                                            // w and h are the side offsets passed to DrawBar3D: w
                                            // is the row shift plus GraphSize.Width, and h is the
                                            // negated cell height plus GraphSize.Height.
                                            double w = cP.Width + this.GraphSize.Width ;
                                            double h = -(re1.Height + this.GraphSize.Height);
                                            // Pens are cleared for sizes within 2 pixels of zero:
                                            // a flat bar clears gp2 and gp, a narrow bar clears
                                            // gp2 and gp1, a small w clears gp and a small h
                                            // clears gp1; those pens then reach DrawBar3D as null.
                                            if(fillRe.Height <= 2 && fillRe.Height >= -2)
                                            {
                                                gp2 = null;
                                                gp = null;
                                            }
                                            if (fillRe.Width <= 2 && fillRe.Width >= -2)
                                            {
                                                gp2 = null;
                                                gp1 = null;
                                            }
                                            if (w <= 2 && w >= -2)
                                            {
                                                gp = null;
                                            }
                                            if (h <= 2 && h >= -2)
                                            {
                                                gp1 = null;
                                            }
                                            // DrawBar3D receives the rectangle, the side offsets,
                                            // the main pen and brush, then the pairs gp with gb1
                                            // and gp1 with gb.
                                            gg.DrawBar3D(fillRe, w, h, gp2, gb2, gp, gb1, gp1, gb);
                                        }
                                    }
                                    if (pixelStep_y_Height > 2)
                                    {//skip
                                        j = j + pixelStep_y_Height - 2;
                                    }
                                }
                            }
                            if (pixelStep_x_Width > 5)
                            {//skip
                                i = i + pixelStep_x_Width - 5;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a shaded 3D surface: each visible cell becomes four triangles meeting at an apex
        /// above the cell centre, raised by the cell's own value, while the outer corners are
        /// raised by averages of the cell and its neighbours. Unlike the other grid painters it
        /// uses no stride, so every visible cell is drawn, and invalid cells are skipped entirely.
        /// Layout, skew, row order and the orientation-dependent reads follow Paint3DBars.
        /// </summary>
        public virtual void Paint3DBars1(GALRALIX.Lib.Drawing.DSRectangle reClient, DSCube view, DSGraphicsBase g)
        {
            if (this.Data is DSGVModelData2D bm)
            {
                DSDrawingUtils gg = new DSDrawingUtils(g);

                double val, val1, val2, val3, val4, val2x, val3x, val3x2, val4x;
                double x, y, z;
                DSSize G3 = this.Graph3DSize;
                if (this.Graph3D == false)
                {
                    G3 = new DSSize(0, 0);
                }

                DSSize P = new DSSize(GetX(G3.Width, 0, reClient.Width, 0, view.XSize), GetY(G3.Height, 0, reClient.Height, 0, view.YSize));
                DSSize cP = new DSSize((P.Width * view.XSize) / view.YSize, (P.Height * view.YSize) / view.XSize);
                DSRectangle re = new DSRectangle(reClient.X, reClient.Y + P.Height * view.YSize + this.Graph3DDepth * reClient.Height, reClient.Width - (P.Width * view.XSize), reClient.Height - P.Height * view.YSize - this.Graph3DDepth * reClient.Height);

                // Starting values; every drawn cell resets the three side brushes to null below
                // and fills them afresh.
                DSPen gp = this.GPen1;
                DSBrush gb1 = this.GBrush;
                DSBrush gb = this.GBrush;
                DSBrush gb1_2 = this.GBrush;
                // Three reusable points: ps[2] holds the apex and ps[0], ps[1] the two corners of
                // the triangle being filled.
                DSPoint[] ps = new DSPoint[3];
                double d_xd = (view.X - bm.OScale.X) / bm.OScale.XScale;
                double c_xd = view.XSize / bm.OScale.XScale;
                if (d_xd < 0)
                {
                    c_xd = c_xd + d_xd;
                    d_xd = 0;
                }
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_xd + c_xd) > bm.DataYSize)
                    {
                        c_xd = bm.DataYSize - d_xd;
                    }
                }
                else
                {//Default
                    if ((d_xd + c_xd) > bm.DataXSize)
                    {
                        c_xd = bm.DataXSize - d_xd;
                    }
                }
                if (c_xd <= 0)
                { return; }
                double d_yd = (view.Y - bm.OScale.Y) / bm.OScale.YScale;
                double c_yd = view.YSize / bm.OScale.YScale;
                if (d_yd < 0)
                {
                    c_yd = c_yd + d_yd;
                    d_yd = 0;
                }

                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_yd + c_yd) > bm.DataXSize)
                    {
                        c_yd = bm.DataXSize - d_yd;
                    }
                }
                else
                {//Default
                    if ((d_yd + c_yd) > bm.DataYSize)
                    {
                        c_yd = bm.DataYSize - d_yd;
                    }
                }


                if (c_yd <= 0)
                { return; }


                // Every column and row of the visible range is visited, rows from last to first,
                // with no stride skipping.
                for (int i = (int)d_xd; i < d_xd + c_xd; i++)// x
                {
                    x = i * bm.OScale.XScale + bm.OScale.X;
                    for (int j = (int)(d_yd + c_yd - 1); j >= d_yd; j--)//y
                    {
                        y = j * bm.OScale.YScale + bm.OScale.Y;
                        if (DataOrientation == 2)
                        {//Rawdata is [Y,X] order
                            val = bm.GetData(y, x);
                        }
                        else if (DataOrientation == 3)
                        {
                            //[Y,X] order Line variation , reverse display 
                            val = bm.GetData(d_yd + ((int)(d_yd + c_yd - 1)) - y, x);
                        }
                        else
                        {//Default
                            val = bm.GetData(x, y);
                        }
                        if (!bm.IsInvalidValue(val))
                        {
                            // Each corner value averages the cell with three neighbours one scale
                            // step away in world units, skipping neighbours that return NaN. The
                            // count starts at 1 for the cell itself, so the division never divides
                            // by zero. Example: cell 10 with neighbours 12, NaN and 14 gives (10 +
                            // 12 + 14) / 3 = 12.
                            int cnt = 0;
                            double val_x;
                            if (DataOrientation == 2 || DataOrientation == 3)
                            {//Line variation [Y,X] order
                                // In [Y,X] data the row argument comes first; for orientation 3 it
                                // is mirrored like the main read, and the neighbour steps are
                                // applied to the mirrored value.
                                double yy = y;
                                if (DataOrientation == 3)
                                {
                                    yy = d_yd + ((int)(d_yd + c_yd - 1)) - y;
                                }

                                cnt = 0;
                                // Corner averages: val1 steps back in x, back in both and back in
                                // y; val2 steps back in x and forward in y; val4 steps forward in
                                // both; val3 steps forward in x and back in y.
                                val1 = val;//Center
                                cnt++;
                                val_x = bm.GetData(yy, (x - bm.OScale.XScale));
                                if (!double.IsNaN(val_x))
                                {
                                    val1 += val_x;
                                    cnt++;
                                }

                                val_x = bm.GetData(yy - bm.OScale.YScale, (x - bm.OScale.XScale));
                                if (!double.IsNaN(val_x))
                                {
                                    val1 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData(yy - bm.OScale.YScale, (x));
                                if (!double.IsNaN(val_x))
                                {
                                    val1 += val_x;
                                    cnt++;
                                }
                                val1 /= cnt;

                                cnt = 0;
                                val2 = val;//Center
                                cnt++;
                                val_x = bm.GetData(yy, (x - bm.OScale.XScale));
                                if (!double.IsNaN(val_x))
                                {
                                    val2 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData(yy + bm.OScale.YScale, (x - bm.OScale.XScale));
                                if (!double.IsNaN(val_x))
                                {
                                    val2 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData(yy + bm.OScale.YScale, (x));
                                if (!double.IsNaN(val_x))
                                {
                                    val2 += val_x;
                                    cnt++;
                                }
                                val2 /= cnt;

                                cnt = 0;
                                val4 = val;//Center
                                cnt++;
                                val_x = bm.GetData(yy, (x + bm.OScale.XScale));
                                if (!double.IsNaN(val_x))
                                {
                                    val4 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData(yy + bm.OScale.YScale, (x + bm.OScale.XScale));
                                if (!double.IsNaN(val_x))
                                {
                                    val4 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData(yy + bm.OScale.YScale, (x));
                                if (!double.IsNaN(val_x))
                                {
                                    val4 += val_x;
                                    cnt++;
                                }
                                val4 /= cnt;

                                cnt = 0;
                                val3 = val;//Center
                                cnt++;
                                val_x = bm.GetData(yy, (x + bm.OScale.XScale));
                                if (!double.IsNaN(val_x))
                                {
                                    val3 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData(yy - bm.OScale.YScale, (x + bm.OScale.XScale));
                                if (!double.IsNaN(val_x))
                                {
                                    val3 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData(yy - bm.OScale.YScale, (x));
                                if (!double.IsNaN(val_x))
                                {
                                    val3 += val_x;
                                    cnt++;
                                }
                                val3 /= cnt;
                            }
                            else
                            {
                                // Same four corner averages with the arguments in (x, y) order.
                                cnt = 0;
                                val1 = val;//Center
                                cnt++;
                                val_x = bm.GetData((x - bm.OScale.XScale), y);
                                if (!double.IsNaN(val_x))
                                {
                                    val1 += val_x;
                                    cnt++;
                                }

                                val_x = bm.GetData((x - bm.OScale.XScale), y - bm.OScale.YScale);
                                if (!double.IsNaN(val_x))
                                {
                                    val1 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData((x), y - bm.OScale.YScale);
                                if (!double.IsNaN(val_x))
                                {
                                    val1 += val_x;
                                    cnt++;
                                }
                                val1 /= cnt;

                                cnt = 0;
                                val2 = val;//Center
                                cnt++;
                                val_x = bm.GetData((x - bm.OScale.XScale), y);
                                if (!double.IsNaN(val_x))
                                {
                                    val2 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData((x - bm.OScale.XScale), y + bm.OScale.YScale);
                                if (!double.IsNaN(val_x))
                                {
                                    val2 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData((x), y + bm.OScale.YScale);
                                if (!double.IsNaN(val_x))
                                {
                                    val2 += val_x;
                                    cnt++;
                                }
                                val2 /= cnt;

                                cnt = 0;
                                val4 = val;//Center
                                cnt++;
                                val_x = bm.GetData((x + bm.OScale.XScale), y);
                                if (!double.IsNaN(val_x))
                                {
                                    val4 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData((x + bm.OScale.XScale), y + bm.OScale.YScale);
                                if (!double.IsNaN(val_x))
                                {
                                    val4 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData((x), y + bm.OScale.YScale);
                                if (!double.IsNaN(val_x))
                                {
                                    val4 += val_x;
                                    cnt++;
                                }
                                val4 /= cnt;

                                cnt = 0;
                                val3 = val;//Center
                                cnt++;
                                val_x = bm.GetData((x + bm.OScale.XScale), y);
                                if (!double.IsNaN(val_x))
                                {
                                    val3 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData((x + bm.OScale.XScale), y - bm.OScale.YScale);
                                if (!double.IsNaN(val_x))
                                {
                                    val3 += val_x;
                                    cnt++;
                                }
                                val_x = bm.GetData((x), y - bm.OScale.YScale);
                                if (!double.IsNaN(val_x))
                                {
                                    val3 += val_x;
                                    cnt++;
                                }
                                val3 /= cnt;
                            }



                            if (!bm.IsDataEmpty())
                            {
                                if ((bm.DataXSize > i && bm.DataYSize > j) || DataOrientation == 2 || DataOrientation == 3)
                                {

                                    // Side brushes start null for every cell so that the
                                    // Auto3DBrush choice or the fallback below decides them again.
                                    gb1 = null;
                                    gb = null;
                                    gb1_2 = null;
                                    DSBrush gb2;
                                    if (GPens != null || GBrushes != null)
                                    {
                                        gp = GetPen((int)val);
                                        if (gp == null)
                                        { gp = GPen; }
                                        gb2 = GetBrush((int)val);
                                        // With Auto3DBrush, each side brush compares two corner
                                        // averages with the cell: when their sum exceeds twice the
                                        // value, palette entry val + 2 is used, otherwise val - 2.
                                        // gb1 uses val1 and val2, gb uses val3 and val4, gb1_2
                                        // uses val1 and val3. Example: value 10 with val1 12 and
                                        // val2 9 sums to 21, above 20, so gb1 comes from entry 12.
                                        if (Auto3DBrush)
                                        {
                                            if ((val1 + val2) > (val) * 2)
                                            {
                                                gb1 = GetBrush((int)(val + 2));
                                            }
                                            else
                                            {
                                                gb1 = GetBrush((int)(val - 2));
                                            }
                                            if ((val3 + val4) > (val) * 2)
                                            {
                                                gb = GetBrush((int)(val + 2));
                                            }
                                            else
                                            {
                                                gb = GetBrush((int)(val - 2));
                                            }

                                            if ((val1 + val3) > (val) * 2)
                                            {
                                                gb1_2 = GetBrush((int)(val + 2));
                                            }
                                            else
                                            {
                                                gb1_2 = GetBrush((int)(val - 2));
                                            }
                                        }

                                    }
                                    else
                                    {
                                        gp = GPen;
                                        gb2 = GBrush;
                                        if (gb2 == null)
                                        { gb2 = DSBrush.GatBrush(DSColor.FromArgb((int)val)); }
                                    }
                                    // Any side brush still null, including when the palette has no
                                    // such entry, falls back to the main brush gb2.
                                    if (gb1 == null)
                                    { gb1 = gb2; }
                                    if (gb == null)
                                    { gb = gb2; }
                                    if (gb1_2 == null)
                                    { gb1_2 = gb2; }


                                    // The cell value and the four corner averages are mapped to
                                    // heights the same way; unlike Paint3DBars, value 255 is not
                                    // exempt from reversal. z is the apex height, val2x comes from
                                    // val1, val3x from val2, val4x from val3 and val3x2 from val4.
                                    if (this.Reverse3DZValue == 2 )
                                    {//reverse Z
                                        z = GetZ(val, reClient.Y + reClient.Height, -reClient.Height, view.Z, view.ZSize);
                                        val2x = GetZ(val1, reClient.Y + reClient.Height, -reClient.Height, view.Z, view.ZSize);
                                        val3x = GetZ(val2, reClient.Y + reClient.Height, -reClient.Height, view.Z, view.ZSize);
                                        val4x = GetZ(val3, reClient.Y + reClient.Height, -reClient.Height, view.Z, view.ZSize);
                                        val3x2 = GetZ(val4, reClient.Y + reClient.Height, -reClient.Height, view.Z, view.ZSize);
                                    }
                                    else
                                    {
                                        z = GetZ(val, reClient.Y, reClient.Height, view.Z, view.ZSize);
                                        val2x = GetZ(val1, reClient.Y, reClient.Height, view.Z, view.ZSize);
                                        val3x = GetZ(val2, reClient.Y, reClient.Height, view.Z, view.ZSize);
                                        val4x = GetZ(val3, reClient.Y, reClient.Height, view.Z, view.ZSize);
                                        val3x2 = GetZ(val4, reClient.Y, reClient.Height, view.Z, view.ZSize);
                                    }

                                    DSRectangle cellRect = new DSRectangle(x, y, bm.OScale.XScale, bm.OScale.YScale);
                                    DSRectangle re1 = GetRectangle(cellRect, re, view);

                                    // Outlines are dropped when the mapped cell is within 3 pixels
                                    // of zero in height or width.
                                    if (re1.Height <= 3 && re1.Height >= -3 || re1.Width <= 3 && re1.Width >= -3)
                                    {
                                        gp = null;
                                    }

                                    // First triangle, filled with gb2: ps[0] sits one row and one
                                    // column shift beyond the cell's own at val4's height, ps[1]
                                    // one row shift beyond at val2's height, and the apex half a
                                    // shift into both at the cell's height.
                                    ps[0] = new DSPoint(re1.X + ((j - d_yd + 1) * cP.Width) + re1.Width + this.GraphSize.Width + 1, re.Height - (re1.Y + val3x2 + re1.Height + ((i - d_xd + 1) * cP.Height)) - this.GraphSize.Height);
                                    ps[1] = new DSPoint(re1.X + ((j - d_yd + 1) * cP.Width) - this.GraphSize.Width, re.Height - (re1.Y + val3x + ((i - d_xd) * cP.Height) + re1.Height) - this.GraphSize.Height);
                                    ps[2] = new DSPoint(re1.X + ((j - d_yd + 0.5) * cP.Width) + re1.Width / 2, re.Height - (re1.Y + z + ((i - d_xd + 0.5) * cP.Height) + re1.Height / 2));

                                    if (gb2 != null)
                                    {
                                        g.DrawPolygon((DSPen)null, gb2, ps);
                                    }

                                    // Second triangle reuses ps[1] and the apex and replaces ps[0]
                                    // with the corner at the cell's own shifts and val1's height;
                                    // filled with gb1.
                                    ps[0] = new DSPoint(re1.X + ((j - d_yd) * cP.Width) - this.GraphSize.Width, re.Height - (re1.Y + val2x + ((i - d_xd) * cP.Height)) + this.GraphSize.Height);
                                    ps[1] = new DSPoint(re1.X + ((j - d_yd + 1) * cP.Width) - this.GraphSize.Width, re.Height - (re1.Y + val3x + ((i - d_xd) * cP.Height) + re1.Height) - this.GraphSize.Height);

                                    if (gb1 != null)
                                    {
                                        g.DrawPolygon((DSPen)null, gb1, ps);
                                    }

                                    // Third triangle pairs the val4 corner with a corner one
                                    // column shift beyond at val3's height; filled with gb.
                                    ps[0] = new DSPoint(re1.X + ((j - d_yd + 1) * cP.Width) + re1.Width + this.GraphSize.Width, re.Height - (re1.Y + val3x2 + re1.Height + ((i - d_xd + 1) * cP.Height)) - this.GraphSize.Height);
                                    ps[1] = new DSPoint(re1.X + ((j - d_yd) * cP.Width) + re1.Width + this.GraphSize.Width, re.Height - (re1.Y + val4x + ((i - d_xd + 1) * cP.Height)) + this.GraphSize.Height);

                                    if (gb != null)
                                    {
                                        g.DrawPolygon((DSPen)null, gb, ps);
                                    }

                                    // Fourth triangle joins the val1 corner and the val3 corner to
                                    // the apex; filled with gb1_2. Every polygon is filled with a
                                    // null pen, so visible edges come only from the lines below.
                                    ps[0] = new DSPoint(re1.X + ((j - d_yd) * cP.Width) - this.GraphSize.Width, re.Height - (re1.Y + val2x + ((i - d_xd) * cP.Height)) + this.GraphSize.Height);
                                    ps[1] = new DSPoint(re1.X + ((j - d_yd) * cP.Width) + re1.Width + this.GraphSize.Width, re.Height - (re1.Y + val4x + ((i - d_xd + 1) * cP.Height)) + this.GraphSize.Height);

                                    if (gb1_2 != null)
                                    {
                                        g.DrawPolygon((DSPen)null, gb1_2, ps);
                                    }

                                    // When an outline pen remains, four lines run from the apex to
                                    // the corners; the corner points are rebuilt because ps[0] and
                                    // ps[1] were overwritten by the last triangle.
                                    if (gp != null)
                                    {
                                        ps[1] = new DSPoint(re1.X + ((j - d_yd + 1) * cP.Width) - this.GraphSize.Width, re.Height - (re1.Y + val3x + ((i - d_xd) * cP.Height) + re1.Height) - this.GraphSize.Height);
                                        g.DrawLine(gp, ps[2], ps[1]);
                                        ps[0] = new DSPoint(re1.X + ((j - d_yd) * cP.Width) - this.GraphSize.Width, re.Height - (re1.Y + val2x + ((i - d_xd) * cP.Height)) + this.GraphSize.Height);
                                        g.DrawLine(gp, ps[2], ps[0]);
                                        ps[0] = new DSPoint(re1.X + ((j - d_yd + 1) * cP.Width) + re1.Width + this.GraphSize.Width, re.Height - (re1.Y + val3x2 + re1.Height + ((i - d_xd + 1) * cP.Height)) - this.GraphSize.Height);
                                        g.DrawLine(gp, ps[2], ps[0]);
                                        ps[1] = new DSPoint(re1.X + ((j - d_yd) * cP.Width) + re1.Width + this.GraphSize.Width, re.Height - (re1.Y + val4x + ((i - d_xd + 1) * cP.Height)) + this.GraphSize.Height);
                                        g.DrawLine(gp, ps[2], ps[1]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws, for every visible row, line segments linking each column's value to the next
        /// column's, forming height profiles in the same skewed 3D layout as Paint3DBars. A segment
        /// is drawn only when both end values are valid, and its pen is chosen from the value at
        /// its first end.
        /// </summary>
        public virtual void Paint3DLines(GALRALIX.Lib.Drawing.DSRectangle reClient, DSCube view, DSGraphicsBase g)
        {
            if (this.Data is DSGVModelData2D bm)
            {
                DSDrawingUtils gg = new DSDrawingUtils(g);

                double val, val_old, z, z_old, x, x_old, y;
                DSPen gp = null;
                DSSize G3 = this.Graph3DSize;
                if (this.Graph3D == false)
                {
                    G3 = new DSSize(0, 0);
                }

                // Same skew offsets and reduced drawing area re as Paint3DBars; the column and row
                // clipping below also matches it.
                DSSize P = new DSSize(GetX(G3.Width, 0, reClient.Width, 0, view.XSize), (GetY(G3.Height, 0, reClient.Height, 0, view.YSize)));
                DSSize cP = new DSSize((P.Width * view.XSize) / view.YSize, (P.Height * view.YSize) / view.XSize);
                DSRectangle re = new DSRectangle(reClient.X, reClient.Y + P.Height * view.YSize + this.Graph3DDepth * reClient.Height, reClient.Width - (P.Width * view.XSize), reClient.Height - P.Height * view.YSize - this.Graph3DDepth * reClient.Height);


                double d_xd = (view.X - bm.OScale.X) / bm.OScale.XScale;
                double c_xd = view.XSize / bm.OScale.XScale;
                if (d_xd < 0)
                {
                    c_xd = c_xd + d_xd;
                    d_xd = 0;
                }
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_xd + c_xd) > bm.DataYSize)
                    {
                        c_xd = bm.DataYSize - d_xd;
                    }
                }
                else
                {//Default
                    if ((d_xd + c_xd) > bm.DataXSize)
                    {
                        c_xd = bm.DataXSize - d_xd;
                    }
                }
                if (c_xd <= 0)
                { return; }
                double d_yd = (view.Y - bm.OScale.Y) / bm.OScale.YScale;
                double c_yd = view.YSize / bm.OScale.YScale;
                if (d_yd < 0)
                {
                    c_yd = c_yd + d_yd;
                    d_yd = 0;
                }
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_yd + c_yd) > bm.DataXSize)
                    {
                        c_yd = bm.DataXSize - d_yd;
                    }
                }
                else
                {//Default
                    if ((d_yd + c_yd) > bm.DataYSize)
                    {
                        c_yd = bm.DataYSize - d_yd;
                    }
                }

                if (c_yd <= 0)
                { return; }

                int pixelStep_x_Width = (int)(c_xd / reClient.Width);
                int pixelStep_y_Height = (int)(c_yd / reClient.Height);

                int i_max = (int)bm.DataSize;
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    i_max = (int)bm.DataYSize;
                }
                // The last visible column has no right-hand neighbour, so the loop stops one
                // column early: d_xd 0 and c_xd 10 visit columns 0 to 8.
                for (int i = (int)d_xd; i < d_xd + (c_xd - 1); i++)// x
                {
                    if ((pixelStep_x_Width > 1 && i % pixelStep_x_Width != 0) && ((double)i != d_xd))
                    { }
                    else
                    {
                        if (i < i_max)
                        {
                            // x_old is the world X of this column and x that of the next; val is
                            // read at x_old and val_old at x, so val belongs to the first end of
                            // the segment.
                            x_old = (i) * bm.OScale.XScale + bm.OScale.X;
                            x = (i + 1) * bm.OScale.XScale + bm.OScale.X;
                            for (int j = (int)(d_yd + c_yd - 1); j >= d_yd; j--)//y
                            {
                                if ((pixelStep_y_Height > 1 && j % pixelStep_y_Height != 0))
                                { }
                                else
                                {
                                    y = j * bm.OScale.YScale + bm.OScale.Y;

                                    if (DataOrientation == 2)
                                    {//Rawdata is [Y,X] order
                                        val = bm.GetData(y, x_old);
                                    }
                                    else if (DataOrientation == 3)
                                    {
                                        //[Y,X] order Line variation , reverse display 
                                        val = bm.GetData(d_yd + ((int)(d_yd + c_yd - 1)) - y, x_old);
                                    }
                                    else
                                    {//Default
                                        val = bm.GetData(x_old, y);
                                    }

                                    if (bm.IsInvalidValue(val))
                                    {
                                        if (pixelStep_y_Height > 2)
                                        {//skip
                                            j = j + pixelStep_y_Height - 2;
                                        }
                                        continue;
                                    }

                                    if (DataOrientation == 2)
                                    {//Rawdata is [Y,X] order
                                        val_old = bm.GetData(y, x);
                                    }
                                    else if (DataOrientation == 3)
                                    {
                                        //[Y,X] order Line variation , display reverse 
                                        val_old = bm.GetData(d_yd + ((d_yd + c_yd) - 1) - y, x);
                                    }
                                    else
                                    {//Default
                                        val_old = bm.GetData(x, y);
                                    }

                                    if (bm.IsInvalidValue(val_old))
                                    {
                                        if (pixelStep_y_Height > 2)
                                        {//skip
                                            j = j + pixelStep_y_Height - 2;
                                        }
                                        continue;
                                    }



                                    if (!bm.IsDataEmpty())
                                    {
                                        if ((bm.DataXSize > i && bm.DataYSize > j) || DataOrientation == 2 || DataOrientation == 3)
                                        {

                                            // With a palette, the pen comes from the first end's
                                            // value with GPen as fallback; otherwise GPen is used,
                                            // or a one-pixel pen built with DSPen.GatPen from the
                                            // value read as an ARGB integer.
                                            if (GPens != null || GBrushes != null)
                                            {
                                                gp = GetPen((int)val);
                                                if (gp == null)
                                                { gp = GPen; }
                                            }
                                            else
                                            {
                                                gp = GPen;
                                                if (gp == null)
                                                { gp = DSPen.GatPen(DSColor.FromArgb((int)val), 1); }
                                            }


                                            // Both ends are mapped to heights with the same GetZ
                                            // call pattern, reversed from the client bottom when
                                            // Reverse3DZValue is 2; value 255 is not exempt here.
                                            if (this.Reverse3DZValue == 2)
                                            {
                                                z = GetZ(val, reClient.Y + reClient.Height, -reClient.Height, view.Z, view.ZSize);
                                                z_old = GetZ(val_old, reClient.Y + reClient.Height, -reClient.Height, view.Z, view.ZSize);
                                            }
                                            else
                                            {
                                                z = GetZ(val, reClient.Y, reClient.Height, view.Z, view.ZSize);
                                                z_old = GetZ(val_old, reClient.Y, reClient.Height, view.Z, view.ZSize);
                                            }

                                            // Both cells are mapped into re; each end is shifted
                                            // sideways by cP.Width per row, and the end at the
                                            // next column is raised by one extra cP.Height, so the
                                            // segment follows the column skew.
                                            DSRectangle re1 = GetRectangle(new DSRectangle(x_old, y, bm.OScale.XScale, bm.OScale.YScale), re, view);
                                            DSRectangle re2 = GetRectangle(new DSRectangle(x, y, bm.OScale.XScale, bm.OScale.YScale), re, view);
                                            g.DrawLine(gp, re1.X + (j - d_yd) * cP.Width, re.Height - re1.Y - z - (i - d_xd) * cP.Height, re2.X + (j - d_yd) * cP.Width, re.Height - re2.Y - z_old - (i + 1 - d_xd) * cP.Height);
                                        }
                                    }
                                    if (pixelStep_y_Height > 2)
                                    {//skip
                                        j = j + pixelStep_y_Height - 2;
                                    }
                                }
                            }
                            if (pixelStep_x_Width > 5)
                            {//skip
                                i = i + pixelStep_x_Width - 5;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws one polyline in which every data row is a point: its first two raw values are X
        /// and Y in cell units, converted to world coordinates and then to client coordinates with
        /// GetPoint, with Y flipped against the client height. Each segment's pen is chosen from a
        /// colour value read from the Data1 grid, from a third value of the point, or 0.
        /// </summary>
        public virtual void PaintContinuesLine(GALRALIX.Lib.Drawing.DSRectangle reClient, DSCube view, DSGraphicsBase g)
        {
            if (this.Data is DSGVModelData2D bm)
            {
                double val, x, y;

                // The clipped X and Y ranges only decide whether anything is visible; the loop
                // below does not use them.
                double d_xd = (view.X - bm.OScale.X) / bm.OScale.XScale;
                double c_xd = view.XSize / bm.OScale.XScale;
                if ((DataOrientation == 2 || DataOrientation == 3))
                {//Rawdata is [Y,X] order
                    if ((d_xd + c_xd) > bm.DataYSize)
                    {
                        c_xd = bm.DataYSize - d_xd;
                    }
                }
                else
                {//Default
                    if ((d_xd + c_xd) > bm.DataXSize)
                    {
                        c_xd = bm.DataXSize - d_xd;
                    }
                }
                if (c_xd <= 0)
                { return; }
                double d_yd = (view.Y - bm.OScale.Y) / bm.OScale.YScale;
                double c_yd = view.YSize / bm.OScale.YScale;
                if (d_yd < 0)
                {
                    c_yd = c_yd + d_yd;
                    d_yd = 0;
                }

                if ((DataOrientation == 2 || DataOrientation == 3))

                {//Rawdata is [Y,X] order
                    if ((d_yd + c_yd) > bm.DataXSize)
                    {
                        c_yd = bm.DataXSize - d_yd;
                    }
                }
                else
                {//Default
                    if ((d_yd + c_yd) > bm.DataYSize)
                    {
                        c_yd = bm.DataYSize - d_yd;
                    }
                }

                if (c_yd <= 0)
                { return; }


                DSPoint ps0 = new DSPoint(0, 0);
                DSPoint ps1;
                DSPoint ps2;
                DSPen gp;


                // Every row from 0 to DataXSize - 1 is a point in both orientations; rows are not
                // limited to the visible range.
                for (int i = 0; i < bm.DataXSize; i++)// x
                {
                    if (!bm.IsDataEmpty() && i >= 0)
                    {
                        if ((bm.DataXSize > i || DataOrientation == 2 || DataOrientation == 3))
                        {
                            // A point needs at least two values, so grids with a single value per
                            // row draw nothing.
                            if (bm.DataYSize > 1)
                            {
                                double xx = 0, yy = 0;
                                if ((DataOrientation == 2 || this.DataOrientation == 3))

                                {//Rawdata is [Y,X] order
                                    xx = bm.GetRawValue(0, i);
                                    yy = bm.GetRawValue(1, i);

                                }
                                else
                                {
                                    xx = bm.GetRawValue(i, 0);
                                    yy = bm.GetRawValue(i, 1);
                                }

                                // Cell units to world units: value times scale plus origin, so a
                                // raw 4 with XScale 0.5 and origin 1 gives 3.
                                x = xx * bm.OScale.XScale + bm.OScale.X;
                                y = yy * bm.OScale.YScale + bm.OScale.Y;
                                if ((DataOrientation == 2 || DataOrientation == 3))

                                {//Rawdata is [Y,X] order
                                    // The colour value comes from Data1 when it holds an entry for
                                    // this row, otherwise from the third value of the point when
                                    // present, otherwise 0. It is normalised as round((value - V)
                                    // / VScale): with V 0 and VScale 0.5, 3.2 gives 6. An invalid
                                    // value skips the point, so no segment is drawn to it and ps0
                                    // is not moved.
                                    if (!bm.IsData1Empty() && i >= 0 && bm.Data1YSize > i)
                                    {
                                        val = bm.GetData1(0, i);
                                        if (bm.IsInvalidValue(val))
                                        {
                                            continue;
                                        }
                                        val = Math.Round((val - bm.OScale.V) / bm.OScale.VScale);
                                    }
                                    else if (!bm.IsDataEmpty() && bm.DataXSize > 2)
                                    {
                                        val = bm.GetData(2, i);
                                        if (bm.IsInvalidValue(val))
                                        {
                                            continue;
                                        }
                                        val = Math.Round((val - bm.OScale.V) / bm.OScale.VScale);
                                    }
                                    else
                                    {
                                        val = 0;
                                    }
                                }
                                else
                                {
                                    if (!bm.IsData1Empty() && i >= 0 && bm.Data1XSize > i)
                                    {
                                        val = bm.GetData1(i, 0);
                                        if (bm.IsInvalidValue(val))
                                        {
                                            continue;
                                        }
                                        val = Math.Round((val - bm.OScale.V) / bm.OScale.VScale);
                                    }
                                    else if (!bm.IsDataEmpty() && bm.DataYSize > 2)
                                    {
                                        val = bm.GetData(i, 2);
                                        if (bm.IsInvalidValue(val))
                                        {
                                            continue;
                                        }
                                        val = Math.Round((val - bm.OScale.V) / bm.OScale.VScale);
                                    }
                                    else
                                    {
                                        val = 0;
                                    }
                                }

                                // With a palette, the pen comes from the normalised value with
                                // GPen as fallback; otherwise GPen is used, or a one-pixel pen
                                // built from the value read as an ARGB integer.
                                if (GPens != null || GBrushes != null)
                                {
                                    gp = GetPen((int)val);
                                    if (gp == null)
                                    { gp = GPen; }

                                    DSBrush gb = GetBrush((int)val);
                                    if (gb == null)
                                    {
                                        gb = GBrush;
                                    }
                                }
                                else
                                {
                                    gp = GPen;
                                    DSBrush gb = GBrush;

                                    if (gp == null)
                                    { gp = DSPen.GatPen(DSColor.FromArgb((int)val), 1); }
                                }


                                ps1 = new DSPoint(x, y);
                                ps2 = GetPoint(ps1, reClient, view);

                                // The point is flipped against the client height. Row 0 only seeds
                                // ps0; every later row draws a segment from ps0 to its point,
                                // which then becomes ps0 for the next segment.
                                DSPoint pend = new DSPoint(ps2.X, reClient.Height - ps2.Y);
                                if (i > 0)
                                {
                                    g.DrawLine(gp, ps0.X, ps0.Y, pend.X, pend.Y);
                                }
                                ps0 = pend;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like PaintContinuesLine, but each row holds X, Y and Z, placed in the skewed 3D layout:
        /// X spreads across the area re, Y adds both a sideways and an upward shift, and Z is
        /// mapped to height with GetZ. The colour value comes from Data1, from a fourth value of
        /// the row, or is 0, and the method also returns early when the view's Z range covers no
        /// positive number of value units.
        /// </summary>
        public virtual void Paint3DContinuesLine(GALRALIX.Lib.Drawing.DSRectangle reClient, DSCube view, DSGraphicsBase g)
        {
            if (this.Data is DSGVModelData2D bm)
            {
                double val, x, y, z, px, py, pyDepth, pz;
                double px0 = 0, py0 = 0, pyDepth0 = 0, pz0 = 0;
                DSDrawingUtils gg = new DSDrawingUtils(g);
                DSPen gp;
                DSSize G3 = this.Graph3DSize;
                if (this.Graph3D == false)
                {
                    G3 = new DSSize(0, 0);
                }

                DSSize P = new DSSize(GetX(G3.Width, 0, reClient.Width, 0, view.XSize), (GetY(G3.Height, 0, reClient.Height, 0, view.YSize)));
                // The reduced drawing area re is built as in Paint3DBars; P also sets the widths
                // of the sideways and upward Y shifts below.
                DSRectangle re = new DSRectangle(reClient.X, reClient.Y + P.Height * view.YSize + this.Graph3DDepth * reClient.Height, reClient.Width - (P.Width * view.XSize), reClient.Height - P.Height * view.YSize - this.Graph3DDepth * reClient.Height);

                double d_xd = (view.X - bm.OScale.X) / bm.OScale.XScale;
                double c_xd = view.XSize / bm.OScale.XScale;
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_xd + c_xd) > bm.DataYSize)
                    {
                        c_xd = bm.DataYSize - d_xd;
                    }
                }
                else
                {//Default
                    if ((d_xd + c_xd) > bm.DataXSize)
                    {
                        c_xd = bm.DataXSize - d_xd;
                    }
                }
                if (c_xd <= 0)
                { return; }
                double d_yd = (view.Y - bm.OScale.Y) / bm.OScale.YScale;
                double c_yd = view.YSize / bm.OScale.YScale;
                if (d_yd < 0)
                {
                    c_yd = c_yd + d_yd;
                    d_yd = 0;
                }
                if (DataOrientation == 2 || DataOrientation == 3)
                {//Rawdata is [Y,X] order
                    if ((d_yd + c_yd) > bm.DataXSize)
                    {
                        c_yd = bm.DataXSize - d_yd;
                    }
                }
                else
                {//Default
                    if ((d_yd + c_yd) > bm.DataYSize)
                    {
                        c_yd = bm.DataYSize - d_yd;
                    }
                }

                if (c_yd <= 0)
                { return; }


                // Number of value units covered by the view's Z range, view.ZSize over VScale; a
                // zero or negative count leaves nothing to draw.
                double c_zd = view.ZSize / bm.OScale.VScale;
                if (c_zd <= 0)
                { return; }
                for (int i = 0; i < bm.DataXSize; i++)// x
                {
                    if (!bm.IsDataEmpty() && i >= 0)
                    {
                        if ((bm.DataXSize > i || DataOrientation == 2 || DataOrientation == 3))
                        {
                            // Rows need at least three values, for X, Y and Z.
                            if (bm.DataYSize > 2)
                            {
                                double xx = 0, yy = 0, zz = 0;
                                if ((DataOrientation == 2 || DataOrientation == 3))

                                {//Rawdata is [Y,X] order
                                    xx = bm.GetRawValue(0, i);
                                    yy = bm.GetRawValue(1, i);
                                    zz = bm.GetRawValue(2, i);
                                }
                                else
                                {
                                    xx = bm.GetRawValue(i, 0);
                                    yy = bm.GetRawValue(i, 1);
                                    zz = bm.GetRawValue(i, 2);

                                }

                                x = xx * bm.OScale.XScale + bm.OScale.X;
                                y = yy * bm.OScale.YScale + bm.OScale.Y;
                                // Z in world units uses the value scale V and VScale, the same
                                // pair used to normalise the colour value.
                                z = zz * bm.OScale.VScale + bm.OScale.V;
                                if ((DataOrientation == 2 || DataOrientation == 3))

                                {//Rawdata is [Y,X] order
                                    if (!bm.IsData1Empty() && i >= 0 && bm.Data1YSize > i)
                                    {
                                        val = bm.GetData1(0, i);
                                        if (bm.IsInvalidValue(val))
                                        {
                                            continue;
                                        }
                                        val = Math.Round((val - bm.OScale.V) / bm.OScale.VScale);
                                    }
                                    else if (!bm.IsDataEmpty() && bm.DataXSize > 3)
                                    {
                                        val = bm.GetData(3, i);
                                        if (bm.IsInvalidValue(val))
                                        {
                                            continue;
                                        }
                                        val = Math.Round((val - bm.OScale.V) / bm.OScale.VScale);
                                    }
                                    else
                                    {
                                        val = 0;
                                    }
                                }
                                else
                                {
                                    if (!bm.IsData1Empty() && i >= 0 && bm.Data1XSize > i)
                                    {
                                        val = bm.GetData1(i, 0);
                                        if (bm.IsInvalidValue(val))
                                        {
                                            continue;
                                        }
                                        val = Math.Round((val - bm.OScale.V) / bm.OScale.VScale);
                                    }
                                    else if (!bm.IsDataEmpty() && bm.DataYSize > 3)
                                    {
                                        val = bm.GetData(i, 3);
                                        if (bm.IsInvalidValue(val))
                                        {
                                            continue;
                                        }
                                        val = Math.Round((val - bm.OScale.V) / bm.OScale.VScale);
                                    }
                                    else
                                    {
                                        val = 0;
                                    }
                                }

                                if (GPens != null || GBrushes != null)
                                {
                                    gp = GetPen((int)val);
                                    if (gp == null)
                                    { gp = GPen; }

                                    DSBrush gb = GetBrush((int)val);
                                    if (gb == null)
                                    { gb = GBrush; }
                                }
                                else
                                {
                                    gp = GPen;
                                    DSBrush gb = GBrush;
                                    if (gp == null)
                                    { gp = DSPen.GatPen(DSColor.FromArgb((int)val), 1); }
                                }

                                // px places X across re. py maps Y onto the sideways skew width
                                // P.Width times view.XSize starting from re.X, and pyDepth maps Y
                                // onto the upward depth band of P.Height times view.YSize plus
                                // Graph3DDepth of the client height. The screen point is (px + py,
                                // pz - pyDepth).
                                px = GetX(x, re.X, re.Width, view.X, view.XSize);
                                py = GetY(y, re.X, P.Width * view.XSize, view.Y, view.YSize);
                                pyDepth = GetY(y, re.Y, P.Height * view.YSize + this.Graph3DDepth * reClient.Height, view.Y, view.YSize);

                                // pz is measured from the bottom: client height minus the GetZ
                                // result, using the reversed mapping when Reverse3DZValue is 2.
                                if (this.Reverse3DZValue == 2)
                                {//reverse Z
                                    pz = reClient.Height - GetZ(z, reClient.Y + reClient.Height, -reClient.Height, view.Z, view.ZSize);
                                }
                                else
                                {
                                    pz = reClient.Height - GetZ(z, reClient.Y, reClient.Height, view.Z, view.ZSize);
                                }

                                // Each row after the first is joined to the previous stored point;
                                // px0, py0, pyDepth0 and pz0 start at 0 and are replaced by every
                                // row that reaches this point, including row 0.
                                if (i > 0)
                                {
                                    g.DrawLine(gp, (px + py), (pz) - (pyDepth), (px0 + py0), (pz0) - (pyDepth0));
                                }
                                px0 = px;
                                py0 = py;
                                pyDepth0 = pyDepth;
                                pz0 = pz;

                            }
                        }
                    }
                }
            } }

        /// <summary>
        /// Calls the base first, then replaces Data with an empty DSGVModelData2D, selects Image
        /// mode through the field so no DrawingModeChanged is raised, and sets a default 3D offset
        /// 0.3 wide and 0 high.
        /// </summary>
        public override void InitComponent()
        {
            base.InitComponent();
            this.Data = new DSGVModelData2D();
            this.drawingMode = DSGVModelDrawingMode2D.Image;
            this.Graph3DSize = new DSSize(0.3, 0);
        }

        /// <summary>
        /// Explicit accessors store subscriptions in onDrawingModeChanged.
        /// </summary>
        public event System.EventHandler DrawingModeChanged
        {
            add
            {
                this.onDrawingModeChanged += value;
            }
            remove
            {
                this.onDrawingModeChanged -= value;
            }
        }

        /// <summary>
        /// Raises DrawingModeChanged with this model as sender; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnDrawingModeChanged(System.EventArgs e)
        {
            if (this.onDrawingModeChanged != null)
                this.onDrawingModeChanged(this, e);
        }

        /// <summary>
        /// The setter raises DrawingModeChanged on every assignment, even when the value is
        /// unchanged, so CopyTo and FromHashtable raise it as well.
        /// </summary>
        public DSGVModelDrawingMode2D DrawingMode
        {
            set
            {
                this.drawingMode = value;
                OnDrawingModeChanged(System.EventArgs.Empty);
            }
            get
            {
                return this.drawingMode;
            }
        }

        /// <summary>
        /// Returns Data cast to DSGVModelData2D; a null Data gives null, and Data of another type
        /// throws InvalidCastException.
        /// </summary>
        public virtual DSGVModelData2D FigureList
        {
            get
            {
                return (DSGVModelData2D)this.Data;
            }
        }

        /// <summary>
        /// Creates a fresh model with the parameterless constructor, fills it through CopyTo and
        /// casts the result back to DSGVModel2D.
        /// </summary>
        public override DSGVModel Copy()
        {
            DSGVModel2D dg2 = new DSGVModel2D();
            dg2 = (DSGVModel2D)CopyTo(dg2);
            return dg2;
        }

        /// <summary>
        /// Copies base settings first and returns the base result unchanged when it is not a
        /// DSGVModel2D; otherwise it also copies drawing mode, both orientations, Z reversal and
        /// Auto3DBrush, and the DrawingMode assignment raises the target's change event.
        /// </summary>
        public override DSGVModel CopyTo(DSGVModel g2)
        {
            DSGVModel2D g1 = this;
            g2 = base.CopyTo(g2);
            if (!(g2 is DSGVModel2D))
            {
                return g2;
            }

            DSGVModel2D g = (DSGVModel2D)g2;

            g.DrawingMode = g1.DrawingMode;
            g.DataOrientation = g1.DataOrientation;
            g.ViewOrientation = g1.ViewOrientation;
            g.Reverse3DZValue = g1.Reverse3DZValue;
            g.Auto3DBrush = g1.Auto3DBrush;
          
            return g;
        }

        /// <summary>
        /// Extends the base hashtable with the concrete type name under ClassType and the five
        /// settings of this class, with the mode and numbers stored as int and Auto3DBrush as bool.
        /// </summary>
        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            ht["ClassType"] = this.GetType().ToString();
            ht["DrawingMode"] = (int)this.DrawingMode;
            ht["DataOrientation"] = (int)this.DataOrientation;
            ht["ViewOrientation"] = (int)this.ViewOrientation;
            ht["Reverse3DZValue"] = (int)this.Reverse3DZValue;
            ht["Auto3DBrush"] = this.Auto3DBrush;


            return ht;
        }

        /// <summary>
        /// Applies the base values first, then reads each setting only when its key exists, so
        /// absent keys keep current values. DSConvert.ToInt is given 0 as its fallback argument for
        /// the numeric settings, and DrawingMode is assigned through the property, raising
        /// DrawingModeChanged.
        /// </summary>
        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null)
            { return; }

            if (ht.ContainsKey("DrawingMode"))
            {
                this.DrawingMode = (DSGVModelDrawingMode2D)DSConvert.ToInt(ht["DrawingMode"], 0);
            }

            if (ht.ContainsKey("DataOrientation"))
            {
                this.DataOrientation = DSConvert.ToInt(ht["DataOrientation"], 0);
            }
            if (ht.ContainsKey("ViewOrientation"))
            {
                this.ViewOrientation = DSConvert.ToInt(ht["ViewOrientation"], 0);
            }
            if (ht.ContainsKey("Reverse3DZValue"))
            {
                this.Reverse3DZValue = DSConvert.ToInt(ht["Reverse3DZValue"], 0);
            }
            if (ht.ContainsKey("Auto3DBrush"))
            {
                this.Auto3DBrush = DSConvert.ToBool(ht["Auto3DBrush"]);
            }

        }
    }
}
