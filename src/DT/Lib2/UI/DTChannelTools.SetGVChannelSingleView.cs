/*
 * Sets up a graph control to show one channel. It resets the control's styling and models, turns
 * the requested window from axis units into sample indexes, and builds a 1D line model for channel
 * modes 0, 1 and 4 or a 2D image model for mode 2. Channel size, mode and data type decide whether
 * the model gets a copied window of samples or wraps the channel directly. That choice also
 * decides whether view coordinates start at 0 or at the source index. The value range comes from
 * the channel's declared limits and the samples seen, then the view window is set. Last, grid
 * spacing is worked out per channel category, where -1 arguments are derived here and -3 grid
 * arguments are computed from the window size.
 */
using System;
using System.Resources;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Ctrl.Graphic.Objects;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Program;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Proc.Neuro;
using GALRALIX.DT.Proc.Rlb;

namespace GALRALIX.DT.Lib2.UI
{
    public partial class DTChannelTools : GALRALIX.DT.Lib2.Base.DTObjectBase
    {
        /// <summary>
        /// Changes gv in place. xStart, xSize, yStart and ySize are in the channel's axis units,
        /// and -1 means derive the value here. When derived, xSize and ySize are written back in
        /// axis units and feed the grid section at the end. color_mode only acts in the 1D branch.
        /// MemorySaveEnable forces the wrapping data model. A positive vSizeMax caps a derived
        /// vertical span, in value units.
        /// </summary>
        public async System.Threading.Tasks.Task SetGVChannel(DTChannel ch, DSGVCtrl gv, int mode, int color_mode, double xStart, double xSize, double yStart, double ySize, double xG, double yG, double xG1, double yG1, bool MemorySaveEnable = false, double vSizeMax = -1)
        {
            // Nothing is changed when either the control or its inner view is null.
            if (gv?.GV == null)
                return;
            // Mode stays 1, so the pen and brush below use channel color indices 1 and 2.
            int Mode = 1;
            // By default the view gets min/max labels and no numbered ticks. Automatic vertical
            // sizing (ySize -1) or mode 22 switches to three ticks per axis.
            gv.GV.PaintLabelsMode = (int)DSGVModelPaintLabelsMode.MinMax_Minus1xCross;
            gv.GV.YLabelNumber = 0;
            gv.GV.XLabelNumber = 0;

            if (ySize == -1 | mode == 22)
            {
                gv.GV.YLabelNumber = 3;
                gv.GV.XLabelNumber = 3;
                gv.GV.PaintLabelsMode = (int)DSGVModelPaintLabelsMode.YZero_X0_Y0;
            }
            gv.GV.GridPen = DSPen.GatPen(DSColor.FromArgb(234, 234, 234), 1);
            gv.GV.Grid1Pen = DSPen.GatPen(DSColor.FromArgb(200, 200, 200), 1);
            gv.GV.BackColor = DSColor.White;
            gv.GV.BorderColor = DSColor.FromArgb(234, 234, 234);
            gv.ScrollBarH.Visible = false;
            gv.ScrollBarV.Visible = false;
            gv.GV.GVCursor = null;
            // The model list is cleared before the channel null check, so a null ch leaves a
            // styled but empty view.
            gv.GV.ModelList.Clear();
            if (ch == null)
                return;
            // xSize comes in axis units and is converted to a sample count. For example, xSize 10
            // with XStep 0.002 gives 5000 samples. A value of -1, a negative count or one longer
            // than the channel means the rest of the channel from the start position.
            double xSize1 = xSize / ch.XStep;
            if (xSize == -1)
                xSize1 = ch.GetSize(0);
            // xStart1 is where the window starts in the model's own index space. It is 0 when
            // samples are copied into a fresh buffer, and startSrc when the model reads the
            // channel by its own indexes.
            double xStart1 = 0;
            // Converts the axis start into a sample index, for example xStart 4, XStart 0 and
            // XStep 0.002 give index 2000.
            double startSrc = (xStart - ch.XStart) / ch.XStep;
            if (xStart == -1)
                startSrc = 0;
            if ((xSize1 < 0) || (xSize1 > ch.GetSize(0)))
                xSize1 = ch.GetSize(0);
            // Trims the window so it ends at the channel end. For example, 10000 samples with
            // start 8000 and size 5000 give size 2000. A start past the end gives 0.
            if (startSrc + xSize1 > ch.GetSize(0))
                xSize1 = Math.Max(0, ch.GetSize(0) - startSrc);
            // SaveMemory 1 copies the window into a model-owned buffer. SaveMemory 2 makes the
            // model wrap the channel, so no samples are copied.
            int SaveMemory = 0;
            if (SaveMemory == 0)
            {
                SaveMemory = 1;
                // The wrapping model is used above 720000 samples or on request, and at lower
                // limits for modes 2 and 3.
                if (ch.GetSize(0) > 720000 | MemorySaveEnable)
                    SaveMemory = 2;
                if (ch.mode == 2 && ch.GetSize(0) > 72000)
                    SaveMemory = 2;
                if (ch.mode == 3 && ch.GetSize(0) > 7200)
                    SaveMemory = 2;
                // DSData channels always use the wrapping model, and the sample loop further down
                // skips them.
                if (ch.data_type == DSDataType.DSData)
                    SaveMemory = 2;
            }
            // Modes 0, 1 and 4 get a 1D model and mode 2 a 2D model. Any other mode gets no model,
            // but the grid settings at the end still apply.
            if (ch.mode == 0 | ch.mode == 1 | ch.mode == 4)
            {
                var m = new DSGVModel1D();
                gv.GV.ModelList.Add(m);
                if (Mode == 2)
                {
                    m.GPen = DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 5), PenThickness);
                    m.GBrush = DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 6));
                }
                else
                {
                    m.GPen = DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 1), PenThickness);
                    m.GBrush = DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 2));
                }
                // The model's default data is replaced below. A wrapping model is used when
                // SaveMemory is 2. Otherwise a buffer is typed to the channel's storage (Byte,
                // UInt16, Int32, Float32, else Double64). Trend channels (mode 4) use the same
                // type for all three arrays because they also hold per-point min and max. Other
                // channels use Byte for the secondary arrays.
                var mData1D = (DSGVModelData1D)m.Data;
                if (SaveMemory == 2 & ch.mode != 4)
                    mData1D = new DSGVModelData1DChannel(ch);
                else if (SaveMemory == 2 & ch.mode == 4)
                    mData1D = new DSGVModelData1DChannelTrend(ch);
                
                else if (ch.data != null && ch.data is DTChannelData1DByte)
                    if (ch.mode == 4)
                        mData1D = new DSGVModelData1DTrend(DSDataType.Byte, DSDataType.Byte, DSDataType.Byte);
                    else
                        mData1D = new DSGVModelData1D(DSDataType.Byte, DSDataType.Byte, DSDataType.Byte);
                else if (ch.data != null && ch.data is DTChannelData1DUInt16)
                    if (ch.mode == 4)
                        mData1D = new DSGVModelData1DTrend(DSDataType.UInt16, DSDataType.UInt16, DSDataType.UInt16);
                    else
                        mData1D = new DSGVModelData1D(DSDataType.UInt16, DSDataType.Byte, DSDataType.Byte);
                else if (ch.data != null && ch.data is DTChannelData1DInt32)
                    if (ch.mode == 4)
                        mData1D = new DSGVModelData1DTrend(DSDataType.Int32, DSDataType.Int32, DSDataType.Int32);
                    else
                        mData1D = new DSGVModelData1D(DSDataType.Int32, DSDataType.Byte, DSDataType.Byte);
                else if (ch.data != null && ch.data is DTChannelData1DFloat32)
                    if (ch.mode == 4)
                        mData1D = new DSGVModelData1DTrend(DSDataType.Float32, DSDataType.Float32, DSDataType.Float32);
                    else
                        mData1D = new DSGVModelData1D(DSDataType.Float32, DSDataType.Byte, DSDataType.Byte);

                else if (ch.mode == 4)
                    mData1D = new DSGVModelData1DTrend(DSDataType.Double64, DSDataType.Double64, DSDataType.Double64);
                else
                    mData1D = new DSGVModelData1D(DSDataType.Double64, DSDataType.Byte, DSDataType.Byte);

                // The chosen data object must be assigned back, or the model would keep drawing
                // its default data.
                m.Data = mData1D;

                // The drawing mode follows the category. EEG gets its line mode and bad-signal
                // threshold. The two video modes are used only for DSData channels with ch_type1 2
                // or 1. Trend-capable categories get GraphLine1OrTrend, and everything else gets a
                // plain line.
                if (ch.ch_cattype == DTChCatType.EEG)
                {
                    m.DrawingMode = DSGVModelDrawingMode1D.EEGLine;
                    m.EEG_BadSignalThreshold = DTnDefinitions.GetEEGBadSignalThreshold2();
                }
                else if ((ch.ch_cattype == DTChCatType.Video) && (ch.ch_type1 == 2) && (ch.data_type == DSDataType.DSData))
                    m.DrawingMode = DSGVModelDrawingMode1D.VideoImage;
                else if ((ch.ch_cattype == DTChCatType.Video) && (ch.ch_type1 == 1) && (ch.data_type == DSDataType.DSData))
                    m.DrawingMode = DSGVModelDrawingMode1D.Video;
                else if (IsChTrendEnabled(ch.ch_cattype, ch.ch_type1))
                    m.DrawingMode = DSGVModelDrawingMode1D.GraphLine1OrTrend;
                else
                    m.DrawingMode = DSGVModelDrawingMode1D.GraphLine1;
                m.PaintCacheMode = 0;
                // Mode 4 overrides whatever was chosen above, though the RR check further down
                // still wins because it runs later.
                if (ch.mode == 4)
                    m.DrawingMode = DSGVModelDrawingMode1D.GraphLine1Trend;
                // The X axis is labelled as hours:minutes:seconds when the unit is "s", the
                // channel lasts more than 600 s and has a start date after 2008. Otherwise it is
                // labelled by the raw scale.
                gv.GV.XLabelType = (int)DSGVModelLabel1Mode.RScale_Minus1xCross;
                mData1D.RScale.X = ch.XStart;
                if (ch.XLabel == "s" && ch.Size * ch.XStep > 10 * 60 && ch.StartDate != null && ch.StartDate.Year > 2008)
                {
                    gv.GV.XLabelType = (int)DSGVModelLabel1Mode.X_HMS;
                    DSDateTime d = GetDTUtils().GetDate(ch.StartDate, ch.datetime_mode);
                    // The offset becomes the start's time of day in seconds, for example 13:05:20
                    // gives 47120 plus XStart.
                    mData1D.RScale.X = d.Hour * 60 * 60 + d.Minute * 60 + d.Second + ch.XStart;
                }

                // A copied buffer starts at index 0 for source index startSrc, so its X origin is
                // shifted forward. For example, startSrc 2000 at XStep 0.002 adds 4. A wrapping
                // model keeps channel indexes and needs no shift.
                if (SaveMemory != 2)
                    mData1D.RScale.X += startSrc * ch.XStep;
                IDTQFilter filter = null;
                // A filter set on the channel itself takes priority. Otherwise the stored
                // per-category setting is used, and an unreadable setting counts as 0 (no filter).
                int filter_type = DSConvert.ToInt(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "view_filter_type", 1), 0);
                if ((ch?.view_filter_type ?? 0) > 0)
                    filter = DTQFilterCreator.GetFilter(ch.view_filter_type, ch?.view_filter_settings, ch);
                else if (filter_type > 0)
                {
                    string filter_settings = DSConvert.GetString(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "view_filter_settings", 1));
                    filter = DTQFilterCreator.GetFilter(filter_type, filter_settings, ch);
                }
                mData1D.ChCatType = (int)ch.ch_cattype;
                mData1D.ChType1 = ch.ch_type1;
                mData1D.RDataType = ch.data_type;
                mData1D.RDataType1 = ch.data_type1;
                mData1D.RDataType2 = ch.data_type2;
                mData1D.RScale.XScale = ch.XStep;
                mData1D.RScale.V = ch.VStart;
                mData1D.RScale.VScale = ch.VStep;
                mData1D.InvalidValue = ch.invalid_value;
                mData1D.InvalidMin = ch.invalid_min;
                mData1D.InvalidMax = ch.invalid_max;
                // The channel's declared limits are stored in raw units, for example Min -5,
                // VStart 0 and VStep 0.01 give -500. Min equal to Max means no declared range, and
                // later steps treat that case separately.
                mData1D.Min = (ch.Min - ch.VStart) / ch.VStep;
                mData1D.Max = (ch.Max - ch.VStart) / ch.VStep;
                mData1D.RScale.XLabel = ch.XLabel;
                mData1D.RScale.VLabel = ch.VLabel;
                // The title uses the channel name if one is set, else the default name for its
                // category and type.
                if ((ch.name ?? "") != "")
                    gv.Text = ch.name;
                else
                    gv.Text = GetDTUtils().GetChannelName(ch.ch_cattype, ch.ch_type1);
                gv.ShowTitleMode = (int)ShowTitleModes.Sleva_vespod;
                // RR channels are always drawn as vertical lines, overriding every drawing mode
                // chosen above.
                if (ch.ch_cattype == DTChCatType.RR | ch.ch_cattype == DTChCatType.RR1)
                    m.DrawingMode = DSGVModelDrawingMode1D.VerticalLines;
                // Only a copied buffer needs sizing. Trend channels need their min and max arrays
                // as long as the value array.
                if (SaveMemory != 2)
                {
                    mData1D.DataSize = (int)xSize1;
                    if (ch.mode == 4)
                    {
                        mData1D.Data1Size = (int)xSize1;
                        mData1D.Data2Size = (int)xSize1;

                    }
                    xStart1 = 0;
                }
                else
                    xStart1 = startSrc;
                // The names are reversed: vMax is lowered to the smallest value seen, and vMin is
                // raised to the largest. Both start from the declared raw limits.
                double vMax = mData1D.Max;
                double vMin = mData1D.Min;
                double average = 0;
                int average_count = 0;

                if (ch.data_type != DSDataType.DSData)
                {
                    // With no declared range, the trackers start at the opposite extremes so the
                    // first counted sample sets both.
                    if (mData1D.Min == mData1D.Max)
                    {
                        vMin = double.MinValue;
                        vMax = double.MaxValue;
                    }
                    for (int x = 0; x < xSize1; x++)
                    {
                        double V = ch[(int)startSrc + x];
                        if (filter != null)
                        {
                            // The filter is applied to the main value only, and also when
                            // SaveMemory is 2. In that case the filtered values only feed the
                            // range and the average.
                            V = filter.Calculate1(V, (int)startSrc + x);
                        }
                        double RV = V;
                        // Invalid samples and int.MaxValue are drawn as 0 and left out of the
                        // average and the extremes.
                        if (V == int.MaxValue || ch.IsInvalidValue(V))
                        {
                            RV = 0;
                        }
                        else
                        {
                            average += RV;
                            average_count++;
                            // Zero values are not counted toward the extremes, so long runs of
                            // zero do not pull the range toward 0.
                            if (vMax > RV && RV != 0)
                                vMax = RV;
                            if (vMin < RV && RV != 0)
                                vMin = RV;
                        }
                        // With a wrapping model nothing is stored, and the loop only measures the
                        // range.
                        if (SaveMemory != 2)
                            mData1D[(int)xStart1 + x, 0, 0, 0] = RV;
                        // For trend channels, the per-point min and max also widen the range but
                        // do not enter the average.
                        if (ch.mode == 4)
                        {
                            V = ((DTChannelData1DTrend)ch.data).GetValueMin((int)startSrc + x);
                            RV = V;
                            if (V == int.MaxValue || ch.IsInvalidValue(V))
                            {
                                RV = 0;
                            }
                            else
                            {                                
                                if (vMax > RV && RV != 0)
                                    vMax = RV;
                                if (vMin < RV && RV != 0)
                                    vMin = RV;
                            }
                            if (SaveMemory != 2)
                                mData1D.SetRawValue1((int)xStart1 + x, RV);
                            V = ((DTChannelData1DTrend)ch.data).GetValueMax((int)startSrc + x);
                            RV = V;
                            if (V == int.MaxValue || ch.IsInvalidValue(V))
                            {
                                RV = 0;
                            }
                            else
                            {
                                if (vMax > RV && RV != 0)
                                    vMax = RV;
                                if (vMin < RV && RV != 0)
                                    vMin = RV;
                            }
                            if (SaveMemory != 2)
                                mData1D.SetRawValue2((int)xStart1 + x, RV);
                        }
                    }
                }
                // If no counted sample moved the trackers past each other, the smallest is still
                // above the largest. For example, declared 0 and 100 stay 0 and 100. Both are then
                // reset to 0.
                if (vMin < vMax)
                {
                    vMin = 0;
                    vMax = 0;
                }
                // With a declared range, the observed extremes are first held inside it. A flat
                // result switches to the declared span and records the declared minimum as
                // DataTheSameValue.
                if (mData1D.Min != mData1D.Max)
                {
                    if (vMin > mData1D.Max)
                        vMin = mData1D.Max;
                    if (vMax < mData1D.Min)
                        vMax = mData1D.Min;
                    if (vMin == vMax)
                    {
                        vMin = mData1D.Max;
                        vMax = mData1D.Min;
                        mData1D.DataTheSameValue = vMax;
                    }

                }
                else if (vMin == vMax)
                {
                    vMin = vMax + 1;
                    mData1D.DataTheSameValue = vMax;
                }


                // The range is rescaled when there is no declared range, or when the category
                // allows automatic min/max.
                if (mData1D.Min == mData1D.Max | !IsChNoAutoMinMax(ch.ch_cattype, ch.ch_type1))
                {
                    // The margin is 5% of the observed span, for example smallest 100 and largest
                    // 300 give 10.
                    double lx = (vMin - vMax) / 20;
                    if (mData1D.Min < mData1D.Max)
                    {
                        if (lx <= 0)
                            lx = (mData1D.Max - mData1D.Min) / 20;
                        // A declared Min is kept only if it already lies within one margin below
                        // the smallest value. For example, Min 0 becomes 90, and Max 1000 becomes
                        // 310 in the same way.
                        if (!((mData1D.Min <= vMax) & (mData1D.Min > vMax - lx)))
                            mData1D.Min = vMax - lx;
                        if (!((mData1D.Max >= vMin) & (mData1D.Max < vMin + lx)))
                            mData1D.Max = vMin + lx;
                    }
                    else
                    {
                        // Without a declared range, a limit snaps to 0 when 0 lies within the
                        // margin. For example, smallest 5 and margin 14.75 give Min 0.
                        if ((0 <= vMax) & (0 > vMax - lx))
                            mData1D.Min = 0;
                        else
                            mData1D.Min = vMax - lx;
                        if ((0 >= vMin) & (0 < vMin + lx))
                            mData1D.Max = 0;
                        else
                            mData1D.Max = vMin + lx;

                    }
                    // The result is then held inside the channel's declared raw limits.
                    if (mData1D.Min < (ch.Min - ch.VStart) / ch.VStep)
                        mData1D.Min = (ch.Min - ch.VStart) / ch.VStep;
                    if (mData1D.Max > (ch.Max - ch.VStart) / ch.VStep)
                        mData1D.Max = (ch.Max - ch.VStart) / ch.VStep;
                }
                // RR ranges snap to fixed steps. For example, Min 450 becomes 400 and Max 1300
                // becomes 1400. Min of exactly 500 and Max of exactly 1200 are left unchanged.
                if (ch.ch_cattype == DTChCatType.RR | ch.ch_cattype == DTChCatType.RR1)
                {
                    if (mData1D.Min < 400)
                        mData1D.Min = 300;
                    else if (mData1D.Min < 500)
                        mData1D.Min = 400;
                    else if (mData1D.Min > 500)
                        mData1D.Min = 500;
                    if (mData1D.Max > 1400)
                        mData1D.Max = 1600;
                    else if (mData1D.Max > 1200)
                        mData1D.Max = 1400;
                    else if (mData1D.Max < 1200)
                        mData1D.Max = 1200;
                }
                // Coloring runs only with automatic vertical sizing on non-trend channels. It also
                // needs copied data, unless color_mode is above 10. Modes 1/11 and 2/12 choose the
                // two schemes.
                if (ySize == -1 && ch.mode != 4)
                {
                    if (SaveMemory != 2 || color_mode > 10)
                    {
                        if (color_mode > 0)
                        {
                            int startSrc1 = (int)startSrc;
                            // A wrapping model is colored from index 0.
                            if (SaveMemory == 2)
                                startSrc1 = 0;
                            if (color_mode == 1 | color_mode == 11)
                                await SetGVChannelColors(gv, m, 1, null, ch, startSrc1);
                            else if (color_mode == 2 | color_mode == 12)
                                await SetGVChannelColors(gv, m, 2, null, ch, startSrc1);
                        }
                    }
                }

                // The X view range is in model indexes: 0 to xSize1 for a copied buffer, startSrc
                // to startSrc plus xSize1 for a wrapping one. The view always opens at its start.
                gv.GV.View.XMax = xStart1 + xSize1;
                gv.GV.View.XMin = xStart1;
                if (xStart == -1)
                {
                    gv.GV.View.X = gv.GV.View.XMin;
                    xStart = gv.GV.View.X * ch.XStep + ch.XStart;
                }
                else
                {
                    gv.GV.View.X = gv.GV.View.XMin;
                }
                // A derived width covers the whole range and is written back in axis units for the
                // grid section.
                if (xSize == -1)
                {
                    gv.GV.View.XSize = gv.GV.View.XMax - gv.GV.View.XMin;
                    xSize = gv.GV.View.XSize * ch.XStep;
                }
                else
                {
                    gv.GV.View.XSize = xSize / ch.XStep;
                }

                gv.GV.View.YMax = mData1D.Max;
                gv.GV.View.YMin = mData1D.Min;

                // When both vertical arguments are derived, the view gets 5% padding on each side.
                // For example, raw 90 to 310 becomes 79 to 321.
                if (ySize == -1 && yStart == -1)
                {
                    gv.GV.View.YMax = mData1D.Max + (mData1D.Max - mData1D.Min) / 20;
                    gv.GV.View.YMin = mData1D.Min - (mData1D.Max - mData1D.Min) / 20;
                    if (mData1D.Min < (ch.Min - ch.VStart) / ch.VStep)
                        mData1D.Min = (ch.Min - ch.VStart) / ch.VStep;
                    if (mData1D.Max > (ch.Max - ch.VStart) / ch.VStep)
                        mData1D.Max = (ch.Max - ch.VStart) / ch.VStep;
                }
                // A derived height is capped by vSizeMax converted to raw units, then written back
                // in value units for the grid section.
                if (ySize == -1)
                {
                    gv.GV.View.YSize = gv.GV.View.YMax - gv.GV.View.YMin;
                    if (vSizeMax > 0 && gv.GV.View.YSize > vSizeMax / ch.VStep)
                        gv.GV.View.YSize = vSizeMax / ch.VStep;
                    ySize = gv.GV.View.YSize * ch.VStep;
                }
                else
                {
                    gv.GV.View.YSize = ySize / ch.VStep;
                }

                if (yStart == -1 && ySize != 2)
                {
                    // Categories centred on their mean put the window's middle on the sample
                    // average. Without counted samples they use half the raw span instead. Other
                    // categories start at the bottom of the view.
                    if (IsChMeanZero(ch.ch_cattype, 0) && ySize != -1)
                    {
                        if (average_count > 0)
                            gv.GV.View.Y = (average / average_count - (gv.GV.View.YSize / 2));
                        else
                            gv.GV.View.Y = ((mData1D.Max - mData1D.Min) / 2 - (gv.GV.View.YSize / 2));
                    }
                    else
                        gv.GV.View.Y = gv.GV.View.YMin;
                    yStart = gv.GV.View.Y * ch.VStep + ch.VStart;
                }
                else
                {
                    // An explicit vertical start is converted from value units to raw units.
                    gv.GV.View.Y = (yStart - ch.VStart) / ch.VStep;
                }
            }
            else if (ch.mode == 2)
            {
                // Mode 2 channels are drawn as an image: one cell per sample and row, shaded
                // through a 256-brush palette, with 3D depth 1/3.
                var m = new DSGVModel2D();
                gv.GV.ModelList.Add(m);
                m.GPen = null;
                m.GraphSize = new DSSize(1, 1);
                m.GBrush1 = null;
                m.GBrush2 = null;
                m.Graph3D = true;
                m.GBrushes = GetGV2DBrushsColors(2, 256, 255);
                m.DrawingMode = DSGVModelDrawingMode2D.Image;
                m.Graph3DDepth = 1 / 3d;
                var mData2D = (DSGVModelData2D)m.Data;
                // A wrapping model is used when SaveMemory is 2, and a Byte buffer for Byte 2D
                // channels. Otherwise the model keeps its default data object.
                if (SaveMemory == 2)
                    mData2D = new DSGVModelData2DChannel(ch);
                else if (ch.data != null && ch.data is DTChannelData2DByte)
                    mData2D = new DSGVModelData2D(DSDataType.Byte, DSDataType.Byte, DSDataType.Byte);
                m.Data = mData2D;

                gv.GV.XLabelType = (int)DSGVModelLabel1Mode.RScale_Minus1xCross;
                mData2D.RScale.X = ch.XStart;
                if (ch.XLabel == "s" && ch.Size * ch.XStep > 10 * 60 && ch.StartDate != null && ch.StartDate.Year > 2008)
                {
                    gv.GV.XLabelType = (int)DSGVModelLabel1Mode.X_HMS;
                    DSDateTime d = GetDTUtils().GetDate(ch.StartDate, ch.datetime_mode);
                    mData2D.RScale.X = d.Hour * 60 * 60 + d.Minute * 60 + d.Second + ch.XStart;
                }

                if (SaveMemory != 2)
                    mData2D.RScale.X += startSrc * ch.XStep;
                mData2D.ChCatType = (int)ch.ch_cattype;
                mData2D.ChType1 = ch.ch_type1;
                mData2D.RDataType = ch.data_type;
                mData2D.RDataType1 = ch.data_type1;
                mData2D.RDataType2 = ch.data_type2;
                mData2D.RScale.XScale = ch.XStep;
                mData2D.RScale.Y = ch.YStart;
                mData2D.RScale.YScale = ch.YStep;
                mData2D.RScale.V = ch.VStart;
                mData2D.RScale.VScale = ch.VStep;
                mData2D.InvalidValue = ch.invalid_value;
                mData2D.InvalidMin = ch.invalid_min;
                mData2D.InvalidMax = ch.invalid_max;
                mData2D.Min = (ch.Min - ch.VStart) / ch.VStep;
                mData2D.Max = (ch.Max - ch.VStart) / ch.VStep;
                mData2D.RScale.XLabel = ch.XLabel;
                mData2D.RScale.YLabel = ch.YLabel;
                mData2D.RScale.VLabel = ch.VLabel;
                m.Graph3DSize = new DSSize(mData2D.RScale.XScale / 4, 0);
                if ((ch.name ?? "") != "")
                    gv.Text = ch.name;
                else
                    gv.Text = GetDTUtils().GetChannelName(ch.ch_cattype, ch.ch_type1);
                gv.ShowTitleMode = 1;
                // A copied buffer gets every row of the channel and xSize1 columns.
                if (SaveMemory != 2)
                {
                    mData2D.DataYSize = (long)ch.GetSizeY();
                    mData2D.DataXSize = (int)xSize1;
                    xStart1 = 0;

                }
                else
                    xStart1 = startSrc;
                double vMax = mData2D.Max;
                double vMin = mData2D.Min;

                // Unlike the 1D branch, zero values count toward the extremes here, and no filter
                // is applied.
                if (ch.data_type != DSDataType.DSData)
                {
                    if (mData2D.Min == mData2D.Max)
                    {
                        vMin = double.MinValue;
                        vMax = double.MaxValue;
                    }
                    for (int x = 0; x < mData2D.DataXSize; x++)
                    {
                        for (int y = 0; y < mData2D.DataYSize; y++)
                        {
                            double V = ch[(int)startSrc + x, y, 0, 0];
                            double RV = V;
                            if (V == int.MaxValue || ch.IsInvalidValue(V))
                            {
                                RV = 0;
                            }
                            else
                            {
                                if (vMax > RV)
                                    vMax = RV;
                                if (vMin < RV)
                                    vMin = RV;
                            }
                            if (SaveMemory != 2)
                                mData2D[(int)xStart1 + x, y, 0, 0] = RV;
                        }
                    }
                }
                if (mData2D.Min != mData2D.Max)
                {
                    if (vMin > mData2D.Max)
                        vMin = mData2D.Max;
                    if (vMax < mData2D.Min)
                        vMax = mData2D.Min;
                    if (vMin == vMax)
                    {
                        vMin = mData2D.Max;
                        vMax = mData2D.Min;
                        mData2D.DataTheSameValue = vMax;
                    }

                }
                else if (vMin == vMax)
                {
                    vMin = vMax + 1;
                    mData2D.DataTheSameValue = vMax;
                }

                // The 2D branch always rescales with the same 5% margin rules as the 1D branch,
                // with no automatic min/max check.
                double lx = (vMin - vMax) / 20;
                if (mData2D.Min < mData2D.Max)
                {
                    if (lx <= 0)
                        lx = (mData2D.Max - mData2D.Min) / 20;
                    if (!((mData2D.Min <= vMax) & (mData2D.Min > vMax - lx)))
                        mData2D.Min = vMax - lx;
                    if (!((mData2D.Max >= vMin) & (mData2D.Max < vMin + lx)))
                        mData2D.Max = vMin + lx;
                }
                else
                {
                    if ((0 <= vMax) & (0 > vMax - lx))
                        mData2D.Min = 0;
                    else
                        mData2D.Min = vMax - lx;
                    if ((0 >= vMin) & (0 < vMin + lx))
                        mData2D.Max = 0;
                    else
                        mData2D.Max = vMin + lx;

                }
                if (mData2D.Min < (ch.Min - ch.VStart) / ch.VStep)
                    mData2D.Min = (ch.Min - ch.VStart) / ch.VStep;
                if (mData2D.Max > (ch.Max - ch.VStart) / ch.VStep)
                    mData2D.Max = (ch.Max - ch.VStart) / ch.VStep;
                // X works as in the 1D branch. Y runs over row indexes from 0 to the row count,
                // and yStart and ySize use YStart and YStep. The value range goes on the Z axis.
                gv.GV.View.XMax = xStart1 + xSize1;
                gv.GV.View.XMin = xStart1;
                if (xStart == -1)
                {
                    gv.GV.View.X = gv.GV.View.XMin;
                    xStart = gv.GV.View.X * ch.XStep + ch.XStart;
                }
                else
                {
                    gv.GV.View.X = gv.GV.View.XMin;
                }
                if (xSize == -1)
                {
                    gv.GV.View.XSize = gv.GV.View.XMax - gv.GV.View.XMin;
                    xSize = gv.GV.View.XSize * ch.XStep;
                }
                else
                {
                    gv.GV.View.XSize = xSize / ch.XStep;
                }
                gv.GV.View.YMax = ch.GetSizeY();
                gv.GV.View.YMin = 0;
                if (yStart == -1)
                {
                    gv.GV.View.Y = gv.GV.View.YMin;
                    yStart = gv.GV.View.Y * ch.YStep + ch.YStart;
                }
                else
                {
                    gv.GV.View.Y = (yStart - ch.YStart) / ch.YStep;
                }
                if (ySize == -1)
                {
                    gv.GV.View.YSize = gv.GV.View.YMax - gv.GV.View.YMin;
                    ySize = gv.GV.View.YSize * ch.YStep;
                }
                else
                {
                    gv.GV.View.YSize = ySize / ch.YStep;
                }
                gv.GV.View.ZMax = mData2D.Max;
                gv.GV.View.ZMin = mData2D.Min;
                gv.GV.View.Z = gv.GV.View.ZMin;
                gv.GV.View.ZSize = gv.GV.View.ZMax - gv.GV.View.ZMin;
            }
            if (ch != null)
                if (ch.ch_cattype == DTChCatType.ECG | ch.ch_cattype == DTChCatType.EMG)
                {
                    // For ECG and EMG, a computed grid on either axis tints the grid pens. Both
                    // pens are tinted when a minor grid is also computed, else only the main pen.
                    // The first 1D model is then drawn in black.
                    if (xG == -3 | yG == -3)
                    {
                        if (xG1 == -3 | yG1 == -3)
                        {
                            gv.GV.GridPen = DSPen.GatPen(DSColor.FromArgb(255, 234, 234), 1);
                            gv.GV.Grid1Pen = DSPen.GatPen(DSColor.FromArgb(255, 200, 200), 1);
                        }
                        else
                        {
                            gv.GV.GridPen = DSPen.GatPen(DSColor.FromArgb(255, 200, 200), 1);
                        }
                        if (gv.GV.ModelList != null && gv.GV.ModelList.Count > 0 &&
                            gv.GV.ModelList[0] != null && gv.GV.ModelList[0] is DSGVModel1D)
                        {
                            ((DSGVModel1D)gv.GV.ModelList[0]).GPen = DSPen.GatPen(DSColor.Black, PenThickness);
                        }
                    }

                    // A computed X grid starts at 25 times and 5 times the window width, then is
                    // reduced until the finer value is at most 120. For example, xSize 100 gives
                    // 2500 and 500, halved three times to 312.5 and 62.5. A finer value above 1200
                    // is divided by 20 instead. At most 20 passes run.
                    if (xG == -3 && xSize > 0)
                    {
                        if (xG1 == -3)
                        {
                            xG = xSize * 5 * 5;
                            xG1 = xSize * 5;
                        }
                        else
                            xG = xSize * 5;
                        for (int i = 0; i < 20; i++)
                        {
                            if (xG1 > 20 * 60)
                            {
                                xG = xG / 20;
                                xG1 = xG1 / 20;
                            }
                            else if (xG1 > 2 * 60)
                            {
                                xG = xG / 2;
                                xG1 = xG1 / 2;
                            }
                            else
                                break;
                        }
                    }
                    // The ECG/EMG vertical grid is 10 and 2 times the window height.
                    if (yG == -3 && ySize > 0)
                    {
                        if (yG1 == -3)
                        {
                            yG = ySize * 2 * 5;
                            yG1 = ySize * 2;
                        }
                        else
                            yG = ySize * 2;
                    }
                }
            if (ch != null)
                if (ch.ch_cattype == DTChCatType.EEG | ch.ch_cattype == DTChCatType.EEGraw)
                {
                    // EEG uses the same X grid rule as ECG.
                    if (xG == -3 && xSize > 0)
                    {
                        if (xG1 == -3)
                        {
                            xG = xSize * 5 * 5;
                            xG1 = xSize * 5;
                        }
                        else
                            xG = xSize * 5;
                        for (int i = 0; i < 20; i++)
                        {
                            if (xG1 > 20 * 60)
                            {
                                xG = xG / 20;
                                xG1 = xG1 / 20;
                            }
                            else if (xG1 > 2 * 60)
                            {
                                xG = xG / 2;
                                xG1 = xG1 / 2;
                            }
                            else
                                break;
                        }
                    }
                    if (yG == -3 && ySize > 0)
                    {
                        // For EEG in mV the vertical grid scales by 10 and 50. For other units it
                        // scales by 0.01 and 0.05, for example ySize 200 gives 2 and 10.
                        if (ch.VLabel == "mV" || ch.VLabel == "mv")
                        {
                            if (yG1 == -3)
                            {
                                yG = ySize * 10 * 5;
                                yG1 = ySize * 10;
                            }
                            else
                                yG = ySize * 10;
                        }
                        else
                        {

                            if (yG1 == -3)
                            {
                                yG = ySize * 0.01 * 5;
                                yG1 = ySize * 0.01;
                            }
                            else
                                yG = ySize * 0.01;
                        }
                    }
                }
            if (ch != null)
                if (ch.ch_cattype == DTChCatType.PL | ch.ch_cattype == DTChCatType.RespirationFlow)
                {
                    // PL and respiration flow channels compute only the X grid, by the same rule.
                    if (xG == -3 && xSize > 0)
                    {
                        if (xG1 == -3)
                        {
                            xG = xSize * 5 * 5;
                            xG1 = xSize * 5;
                        }
                        else
                            xG = xSize * 5;
                        for (int i = 0; i < 20; i++)
                        {
                            if (xG1 > 20 * 60)
                            {
                                xG = xG / 20;
                                xG1 = xG1 / 20;
                            }
                            else if (xG1 > 2 * 60)
                            {
                                xG = xG / 2;
                                xG1 = xG1 / 2;
                            }
                            else
                                break;
                        }
                    }
                }
            // Grid values still negative get fixed defaults. This covers -3 left uncomputed
            // because the window size was not positive or the category has no rule. xG1 and yG1
            // get no default and pass through as they are.
            if (xG < 0)
                xG = 24;
            if (yG < 0)
                yG = 8;
            gv.GV.GridSize = new DSSize(xG, yG);
            gv.GV.Grid1Size = new DSSize(xG1, yG1);
        }
    }
}
