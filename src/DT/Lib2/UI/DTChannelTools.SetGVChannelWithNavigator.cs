/*
 * Sets up a main graph control and a navigator graph control so that both show one channel, over
 * the window of samples that begins at start and is view samples long. Either control may be null
 * or may lack a GV, and every step checks each control on its own. The method first picks how the
 * samples are held and then takes one of two branches: the 1D branch for modes 0, 1 and 4, or the
 * 2D branch for mode 2. Each branch builds one data object that both models share, scans the
 * window to find the value range, widens that range, and sets the view windows. Titles, markers,
 * scrollbar steps and the navigator cursor are set last, because the markers and the cursor read
 * the view windows set just before them.
 */
using System;
using System.Data;
using System.Text;
using System.Drawing;
using System.Threading.Tasks;

using GALRALIX.Lib.Base;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Drawing.Charts;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Proc.Sleep;

namespace GALRALIX.DT.Lib2.UI
{
    public partial class DTChannelTools : DTObjectBase
    {
        /// <summary>
        /// start is the index of the first sample to show and view is the number of samples.
        /// MemorySaveEnable forces the channel-backed data model. SkinIndex 2 uses channel color
        /// indices 5 and 6 for pen and brush, and any other value uses 1 and 2. color_mode 0 or
        /// below turns off per-sample coloring.
        /// </summary>
        public async Task SetGVChannel(
            GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl gv0,
            GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl gvNav,
            DTChannel ch, DTChannelMarkers chMarkers = null, int color_mode = -1,
            DTChannelGVViewParams gvViewParams = null,
            int start = 0, int view = 0, bool MemorySaveEnable = false,
            int SkinIndex = 1)
        {
            // The method stops only when neither control has a GV. With one usable control the
            // method still runs, and every later step tests each control again.
            if (gv0?.GV == null)
                if (gvNav?.GV == null)
                    return;
            if (ch == null)
                return;
            // A view of 0 or -1 means the rest of the channel from start. For example, a channel
            // of 3000 samples with start 1000 gives view = 2000, counted from start.
            if (view == 0 || view == -1)
                view = (int)ch.GetSize() - start;

            // Removing the old models lets a second call replace what the controls show, rather
            // than adding another layer on top.
            if (gv0?.GV != null)
                gv0.GV.ModelList.Clear();
            if (gvNav?.GV != null)
                gvNav.GV.ModelList.Clear();

            if (gv0?.GV != null)
                gv0.GV.ch = ch;
            if (gvNav?.GV != null)
                gvNav.GV.ch = ch;

            // Type 1 copies the window's samples into the model's own buffer. Type 2 builds a
            // model from the channel itself, and every later copy step is skipped for it. Type 2
            // is chosen when view is over 720000 samples, when MemorySaveEnable is set, for a mode
            // 2 channel with view over 72000, or for DSData channels. For example, view = 800000
            // gives type 2, and view = 100000 in mode 0 gives type 1.
            int data_save_type = 1;
            if (view > 720000 | MemorySaveEnable)
                data_save_type = 2;
            if (ch.mode == 2 && view > 72000)
                data_save_type = 2;
            if (ch.data_type == DSDataType.DSData)
                data_save_type = 2;

            // Mode 4 is the 1D trend mode: besides the main series, each sample also has a min and
            // a max read through DTChannelData1DTrend. A mode not matched here or by the mode 2
            // branch adds no model, so the controls are left empty apart from the title and
            // markers.
            if (ch.mode == 0 || ch.mode == 1 || ch.mode == 4)
            {
                // Both models are created even when their control is missing, so later steps can
                // assign to them without checking the model for null.
                DSGVModel1D GMain = new GALRALIX.Lib.Ctrl.Graphic.DSGVModel1D();
                if (gv0?.GV != null)
                    gv0.GV.ModelList.Add(GMain);
                DSGVModel1D gvNavModel1D = new GALRALIX.Lib.Ctrl.Graphic.DSGVModel1D();
                if (gvNav?.GV != null)
                    gvNav.GV.ModelList.Add(gvNavModel1D);
                if (SkinIndex == 2)
                {
                    if (gv0?.GV != null)
                        GMain.GPen = GALRALIX.Lib.Drawing.DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 5), PenThickness);
                    if (gvNav?.GV != null)
                        gvNavModel1D.GPen = GALRALIX.Lib.Drawing.DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 5), PenThickness);
                    if (gv0?.GV != null)
                        GMain.GBrush = GALRALIX.Lib.Drawing.DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 6));
                    if (gvNav?.GV != null)
                        gvNavModel1D.GBrush = GALRALIX.Lib.Drawing.DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 6));
                }
                else
                {
                    if (gv0?.GV != null)
                        GMain.GPen = GALRALIX.Lib.Drawing.DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 1), PenThickness);
                    if (gvNav?.GV != null)
                        gvNavModel1D.GPen = GALRALIX.Lib.Drawing.DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 1), PenThickness);
                    if (gv0?.GV != null)
                        GMain.GBrush = GALRALIX.Lib.Drawing.DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 2));
                    if (gvNav?.GV != null)
                        gvNavModel1D.GBrush = GALRALIX.Lib.Drawing.DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 2));
                }
                DSGVModelData1D mData1D;
                if (gv0?.GV != null)
                    mData1D = (DSGVModelData1D)GMain.Data;
                else if (gvNav?.GV != null)
                    mData1D = (DSGVModelData1D)gvNavModel1D.Data;
                // Picks the data object. Type 2 gets a channel-backed model, in its trend form for
                // mode 4. Otherwise the buffer element type matches the class of ch.data, and
                // Double64 covers every other class, including null data. A plain buffer uses Byte
                // for its two extra dimensions. A trend buffer uses the sample type for all three,
                // because it also stores the min and max series.
                if (data_save_type == 2 && ch.mode != 4)
                    mData1D = new DSGVModelData1DChannel(ch);
                else if (data_save_type == 2 && ch.mode == 4)
                    mData1D = new DSGVModelData1DChannelTrend(ch);
                else if (ch.data != null && ch.data is DTChannelData1DByte)
                {
                    if (ch.mode == 4)
                        mData1D = new DSGVModelData1DTrend(DSDataType.Byte, DSDataType.Byte, DSDataType.Byte);
                    else
                        mData1D = new DSGVModelData1D(DSDataType.Byte, DSDataType.Byte, DSDataType.Byte);
                }
                else if (ch.data != null && ch.data is DTChannelData1DUInt16)
                {
                    if (ch.mode == 4)
                        mData1D = new DSGVModelData1DTrend(DSDataType.UInt16, DSDataType.UInt16, DSDataType.UInt16);
                    else
                        mData1D = new DSGVModelData1D(DSDataType.UInt16, DSDataType.Byte, DSDataType.Byte);
                }
                else if (ch.data != null && ch.data is DTChannelData1DInt32)
                {
                    if (ch.mode == 4)
                        mData1D = new DSGVModelData1DTrend(DSDataType.Int32, DSDataType.Int32, DSDataType.Int32);
                    else
                        mData1D = new DSGVModelData1D(DSDataType.Int32, DSDataType.Byte, DSDataType.Byte);
                }
                else if (ch.data != null && ch.data is DTChannelData1DFloat32)
                {
                    if (ch.mode == 4)
                        mData1D = new DSGVModelData1DTrend(DSDataType.Float32, DSDataType.Float32, DSDataType.Float32);
                    else
                        mData1D = new DSGVModelData1D(DSDataType.Float32, DSDataType.Byte, DSDataType.Byte);
                }
                else
                {
                    if (ch.mode == 4)
                        mData1D = new DSGVModelData1DTrend(DSDataType.Double64, DSDataType.Double64, DSDataType.Double64);
                    else
                        mData1D = new DSGVModelData1D(DSDataType.Double64, DSDataType.Byte, DSDataType.Byte);
                }
                // Both models get the same data object, so the values written below appear in both
                // views and the navigator keeps no second copy.
                if (gv0 != null)
                    GMain.Data = mData1D;

                if (gvNav != null)
                    gvNavModel1D.Data = mData1D;

                // Picks the drawing mode from the channel category. EEG draws as EEG lines with a
                // bad-signal threshold. Video channels stored as DSData draw as images when
                // ch_type1 is 2 and as video when it is 1. For trend-capable types, the navigator
                // may draw as a trend while the main view stays a line. Mode 4 and the RR
                // categories override this choice further down.
                if (ch.ch_cattype == DTChCatType.EEG)
                {
                    if (gv0 != null)
                    {
                        GMain.DrawingMode = DSGVModelDrawingMode1D.EEGLine;
                        GMain.EEG_BadSignalThreshold = GALRALIX.DT.Proc.Neuro.DTnDefinitions.GetEEGBadSignalThreshold2();
                    }
                    if (gvNav != null)
                    {
                        gvNavModel1D.DrawingMode = DSGVModelDrawingMode1D.EEGLine;
                        gvNavModel1D.EEG_BadSignalThreshold = GALRALIX.DT.Proc.Neuro.DTnDefinitions.GetEEGBadSignalThreshold2();
                    }
                }
                else if (ch.ch_cattype == DTChCatType.Video && ch.ch_type1 == 2 && ch.data_type == DSDataType.DSData)
                {
                    if (gv0 != null)
                    {
                        GMain.DrawingMode = DSGVModelDrawingMode1D.VideoImage;
                    }
                    if (gvNav != null)
                    {
                        gvNavModel1D.DrawingMode = DSGVModelDrawingMode1D.VideoImage;
                    }
                }
                else if (ch.ch_cattype == DTChCatType.Video && ch.ch_type1 == 1 && ch.data_type == DSDataType.DSData)
                {
                    if (gv0 != null)
                    {
                        GMain.DrawingMode = DSGVModelDrawingMode1D.Video;
                    }
                    if (gvNav != null)
                    {
                        gvNavModel1D.DrawingMode = DSGVModelDrawingMode1D.Video;
                    }
                }
                else if (IsChTrendEnabled(ch.ch_cattype, ch.ch_type1) == false)
                {
                    if (gv0 != null)
                        GMain.DrawingMode = DSGVModelDrawingMode1D.GraphLine1;
                    if (gvNav != null)
                        gvNavModel1D.DrawingMode = DSGVModelDrawingMode1D.GraphLine1;
                }
                else
                {
                    if (gv0 != null)
                        GMain.DrawingMode = DSGVModelDrawingMode1D.GraphLine1;
                    if (gvNav != null)
                        gvNavModel1D.DrawingMode = DSGVModelDrawingMode1D.GraphLine1OrTrend;
                }

                if (gv0?.GV != null)
                    GMain.PaintCacheMode = 2;
                if (gvNav?.GV != null)
                    gvNavModel1D.PaintCacheMode = 2;

                // This replaces whatever the category chain chose above. For RR and RR1 channels
                // it is itself replaced later by VerticalLines.
                if (ch.mode == 4)
                {
                    if (gv0?.GV != null)
                        GMain.DrawingMode = DSGVModelDrawingMode1D.GraphLine1Trend;
                    if (gvNav?.GV != null)
                        gvNavModel1D.DrawingMode = DSGVModelDrawingMode1D.GraphLine1Trend;
                }

                // Label type 2 is used when the X axis is in seconds and the channel lasts more
                // than 600 s. For example, 200000 samples at an XStep of 0.004 give 800 s, so type
                // 2. If the start date has a year after 2008, the X origin becomes that time of
                // day in seconds plus XStart: 13:05:30 gives 46800 + 300 + 30 = 47130.
                if (gv0?.GV != null)
                    gv0.GV.XLabelType = 1;
                if (gvNav?.GV != null)
                    gvNav.GV.XLabelType = 1;
                mData1D.RScale.X = ch.XStart;
                if (ch.XLabel == "s" && ch.Size * ch.XStep > 600)
                {
                    if (gv0?.GV != null)
                        gv0.GV.XLabelType = 2;
                    if (gvNav?.GV != null)
                        gvNav.GV.XLabelType = 2;
                    if (ch.StartDate != null && ch.StartDate.Year > 2008)
                    {
                        DSDateTime d = GetDTUtils().GetDate(ch.StartDate, ch.datetime_mode);
                        mData1D.RScale.X = d.Hour * 60 * 60 + d.Minute * 60 + d.Second + ch.XStart;
                    }
                }

                // A copied buffer holds sample start at index 0, so the X origin moves forward by
                // start * XStep. For example, start 1000 with XStep 0.004 adds 4.0. A
                // channel-backed model keeps absolute indices, so its origin stays where it is.
                if (data_save_type != 2)
                {
                    mData1D.RScale.X += start * ch.XStep;
                }

                //Filter
                IDTQFilter qFilter = null;
                // A filter type set on the channel wins. Otherwise the category's default
                // view_filter_type from the settings is used, and if that is 0 no filter is built.
                // The scan loop below applies the filter to each sample, passing the sample's
                // absolute index.
                int ch_type_default_view_filter_type = DSConvert.ToInt(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "view_filter_type", 1), 0);
                if (ch?.view_filter_type > 0)
                {
                    qFilter = DTQFilterCreator.GetFilter((int)ch?.view_filter_type, ch?.view_filter_settings, ch);
                }
                else if (ch_type_default_view_filter_type > 0)
                {
                    string ch_type_default_view_filter_settings = DSConvert.GetString(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "view_filter_settings", 1));
                    qFilter = DTQFilterCreator.GetFilter(ch_type_default_view_filter_type, ch_type_default_view_filter_settings, ch);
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

                // Converts the channel's declared limits from physical units to raw values with
                // raw = (physical - VStart) / VStep. For example, Min -500 with VStart 0 and VStep
                // 0.5 gives -1000. When Min equals Max the channel declares no range, and several
                // branches below depend on that case.
                mData1D.Min = (ch.Min - ch.VStart) / ch.VStep;
                mData1D.Max = (ch.Max - ch.VStart) / ch.VStep;

                mData1D.RScale.XLabel = ch.XLabel;
                mData1D.RScale.VLabel = ch.VLabel;

                if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
                {
                    if (gv0?.GV != null)
                        GMain.DrawingMode = DSGVModelDrawingMode1D.VerticalLines;
                    if (gvNav?.GV != null)
                        gvNavModel1D.DrawingMode = DSGVModelDrawingMode1D.VerticalLines;
                }

                // data_start is the model index of the window's first sample. It is 0 for a copied
                // buffer sized to view, with min and max series of the same size in trend mode. It
                // is start for a channel-backed model.
                int data_start = 0;
                if (data_save_type != 2)
                {
                    mData1D.DataSize = view;
                    if (ch.mode == 4)
                    {
                        mData1D.Data1Size = view;
                        mData1D.Data2Size = view;
                    }
                    data_start = 0;
                }
                else
                {
                    data_start = start;
                }

                // min and max begin swapped at the declared bounds. A sample lowers min only if it
                // lies below the declared Max, and raises max only if it lies above the declared
                // Min. When no range is declared, both are reset to the extreme doubles so that
                // the first valid sample sets them.
                double min = mData1D.Max;
                double max = mData1D.Min;
                // DSData channels are not scanned, so min and max keep the swapped declared bounds
                // from above.
                if (ch.data_type != DSDataType.DSData)
                {
                    if (mData1D.Min == mData1D.Max)
                    {
                        max = double.MinValue;
                        min = double.MaxValue;
                    }
                    // Each sample is read, filtered, and stored as 0 when it equals int.MaxValue
                    // or the channel marks it invalid. Zeros never enter the range, so a signal
                    // with valid zeros gets a range taken from its nonzero values only. Values are
                    // written to the buffer only for a copied buffer.
                    for (int i = 0; i < view; i++)
                    {
                        double v = ch[start + i];
                        if (qFilter != null)
                            v = qFilter.Calculate1(v, start + i);
                        double v1 = v;
                        if (v == 2147483647 || ch.IsInvalidValue(v))
                        {
                            v1 = 0;
                        }
                        else
                        {
                            if (min > v1 && v1 != 0)
                                min = v1;
                            if (max < v1 && v1 != 0)
                                max = v1;
                        }
                        if (data_save_type != 2)
                            mData1D[data_start + i, 0, 0, 0] = v1;                       
                        // In trend mode, the min and max series at the same index follow the same
                        // invalid and zero rules and widen the same range. They are stored through
                        // SetRawValue1 and SetRawValue2.
                        if (ch.mode == 4)
                        {
                            v = ((DTChannelData1DTrend)ch.data).GetValueMin(start + i);
                            v1 = v;
                            if (v == 2147483647 || ch.IsInvalidValue(v))
                            {
                                v1 = 0;
                            }
                            else
                            {
                                if (min > v1 && v1 != 0)
                                    min = v1;
                                if (max < v1 && v1 != 0)
                                    max = v1;
                            }
                            if (data_save_type != 2)
                                mData1D.SetRawValue1(data_start + i, v1);
                            v = ((DTChannelData1DTrend)ch.data).GetValueMax(start + i);
                            v1 = v;
                            if (v == 2147483647 || ch.IsInvalidValue(v))
                            {
                                v1 = 0;
                            }
                            else
                            {
                                if (min > v1 && v1 != 0)
                                    min = v1;
                                if (max < v1 && v1 != 0)
                                    max = v1;
                            }
                            if (data_save_type != 2)
                                mData1D.SetRawValue2(data_start + i, v1);
                        }
                    }
                }
                // If no sample counted, for example when all samples are invalid or zero, max
                // stays below min and the range collapses to 0..0.
                if (max < min)
                {
                    max = 0;
                    min = 0;
                }

                // With a declared range, the found range is clamped into it. A flat signal then
                // falls back to the whole declared range, and its value is kept in
                // DataTheSameValue. Without a declared range, a flat signal gets a width of 1, so
                // values all equal to 7 give 7..8.
                if (mData1D.Min != mData1D.Max)
                {
                    if (max > mData1D.Max)
                        max = mData1D.Max;
                    if (min < mData1D.Min)
                        min = mData1D.Min;
                    if (max == min)
                    {
                        max = mData1D.Max;
                        min = mData1D.Min;
                        mData1D.DataTheSameValue = min;
                    }
                }
                else
                {
                    if (max == min)
                    {
                        max = min + 1;
                        mData1D.DataTheSameValue = min;
                    }
                }
                // Pads the range by one twentieth of its span. This always happens without a
                // declared range, and with one unless the category turns auto min/max off. With a
                // declared range of 0..1000 and found values 100..300, sc is 10. The declared Min
                // 0 is not within (90, 100], so Min becomes 90, and Max becomes 310 in the same
                // way. Without a declared range, a bound that lies within one pad of zero snaps to
                // 0. Both bounds are then clamped to the channel's declared raw limits.
                if (mData1D.Min == mData1D.Max || !IsChNoAutoMinMax(ch.ch_cattype, ch.ch_type1))
                {
                    double sc = (max - min) / 20;
                    if (mData1D.Min < mData1D.Max)
                    {
                        if (sc <= 0)
                            sc = (mData1D.Max - mData1D.Min) / 20;
                        if (mData1D.Min <= min && mData1D.Min > min - sc)
                        { }
                        else
                            mData1D.Min = min - sc;
                        if (mData1D.Max >= max && mData1D.Max < max + sc)
                        { }
                        else
                            mData1D.Max = max + sc;
                    }
                    else
                    {
                        if (0 <= min && 0 > min - sc)
                            mData1D.Min = 0;
                        else
                            mData1D.Min = min - sc;
                        if (0 >= max && 0 < max + sc)
                            mData1D.Max = 0;
                        else
                            mData1D.Max = max + sc;
                    }
                    if (mData1D.Min < (ch.Min - ch.VStart) / ch.VStep)
                        mData1D.Min = (ch.Min - ch.VStart) / ch.VStep;
                    if (mData1D.Max > (ch.Max - ch.VStart) / ch.VStep)
                        mData1D.Max = (ch.Max - ch.VStart) / ch.VStep;
                }
                // RR intervals are snapped to fixed steps. Min below 400 becomes 300, below 500
                // becomes 400, and above 500 becomes 500. Max above 1400 becomes 1600, above 1200
                // becomes 1400, and below 1200 becomes 1200. For example, 450..1300 becomes
                // 400..1400. Exactly 500 or 1200 stays unchanged.
                if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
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
                //Filter
                if (data_save_type != 2)
                    AutoFilterChannel(ch, 2, mData1D.GetData());


                // Per-sample coloring is skipped in trend mode. It runs for copied data, or for
                // any data when color_mode is above 10. Modes 2 and 12 use color type 2 on both
                // controls, and other positive modes use type 1 on the main view and type 2 on the
                // navigator. The x offset is start for a copied buffer and 0 for a channel-backed
                // one, because only the copy starts at the window's first sample. The main view is
                // colored before the navigator, and each call is awaited.
                if (ch.mode != 4)
                {
                    //Colors
                    if (data_save_type != 2 || color_mode > 10)
                    {
                        if (color_mode > 0)
                        {
                            int ch_x_offset = start;
                            if (data_save_type == 2)
                                ch_x_offset = 0;
                            if (color_mode == 12 || color_mode == 2)
                            {
                                if (gv0?.GV != null)
                                    await SetGVChannelColors(gv0, GMain, 2, gvViewParams, ch, ch_x_offset);
                                if (gvNav?.GV != null)
                                    await SetGVChannelColors(gvNav, gvNavModel1D, 2, gvViewParams, ch, ch_x_offset);
                            }
                            else
                            {
                                if (gv0?.GV != null)
                                    await SetGVChannelColors(gv0, GMain, 1, gvViewParams, ch, ch_x_offset);
                                if (gvNav?.GV != null)
                                    await SetGVChannelColors(gvNav, gvNavModel1D, 2, gvViewParams, ch, ch_x_offset);
                            }
                        }
                    }
                }

                // The navigator cursor's default width is view / 600 above 40000 samples and view
                // / 20 otherwise. It is then clamped to the range 80..1000 and finally to view.
                // For example, 720000 gives 1200, then 1000. 10000 gives 500. A 50-sample window
                // gives 2, then 80, then 50.
                if (gvNav?.GV?.GVCursor != null)
                {
                    if (view > 500 * 80)
                        gvNav.GV.GVCursor.DefaultView = view / 600;
                    else if (view > 500 * 80)
                        gvNav.GV.GVCursor.DefaultView = view / 100;
                    else
                        gvNav.GV.GVCursor.DefaultView = view / 20;
                    if (gvNav.GV.GVCursor.DefaultView > 1000)
                        gvNav.GV.GVCursor.DefaultView = 1000;
                    if (gvNav.GV.GVCursor.DefaultView < 80)
                        gvNav.GV.GVCursor.DefaultView = 80;
                    if (gvNav.GV.GVCursor.DefaultView > view)
                        gvNav.GV.GVCursor.DefaultView = view;                         
                }

                // The main view spans all the data in X but shows one tenth of it at a time, with
                // the padded value range in Y. In auto min/max categories, Y instead centers on
                // the found values with a quarter-span margin on each side, clipped to the limits.
                // For example, values 100..300 in limits 90..310 give Y 50, raised to 90, and a
                // size of 300, cut to 220.
                if (gv0?.GV != null)
                {
                    gv0.GV.View.XMax = data_start + view;
                    gv0.GV.View.XMin = data_start;
                    gv0.GV.View.X = gv0.GV.View.XMin;
                    gv0.GV.View.XSize = (gv0.GV.View.XMax - gv0.GV.View.XMin) / 10;
                    gv0.GV.View.YMax = mData1D.Max;
                    gv0.GV.View.YMin = mData1D.Min;
                    gv0.GV.View.Y = gv0.GV.View.YMin;
                    gv0.GV.View.YSize = gv0.GV.View.YMax - gv0.GV.View.YMin;
                    if (IsChAutoMinMaxView(ch.ch_cattype, ch.ch_type1))
                    {
                        gv0.GV.View.Y = min - (max - min) / 4;
                        gv0.GV.View.YSize = (max - min) * 1.5;
                        if (gv0.GV.View.Y < gv0.GV.View.YMin)
                            gv0.GV.View.Y = gv0.GV.View.YMin;
                        if (gv0.GV.View.Y + gv0.GV.View.YSize > gv0.GV.View.YMax)
                            gv0.GV.View.YSize = gv0.GV.View.YMax - gv0.GV.View.Y;
                    }
                }
                // The navigator shows the whole window in both X and Y, so its cursor can mark
                // where the main view sits.
                if (gvNav?.GV != null)
                {
                    gvNav.GV.View.XMax = data_start + view;
                    gvNav.GV.View.XMin = data_start;
                    gvNav.GV.View.X = gvNav.GV.View.XMin;
                    gvNav.GV.View.XSize = gvNav.GV.View.XMax - gvNav.GV.View.XMin;
                    gvNav.GV.View.YMax = mData1D.Max;
                    gvNav.GV.View.YMin = mData1D.Min;
                    gvNav.GV.View.Y = gvNav.GV.View.YMin;
                    gvNav.GV.View.YSize = gvNav.GV.View.YMax - gvNav.GV.View.YMin;
                }
            }
            else if (ch.mode == 2)
            {
                // A 2D channel is drawn as a 3D image colored from a 256-step brush palette. The
                // navigator reuses the main model's palette when the main model has one, and
                // builds its own otherwise.
                DSGVModel2D GMain = new GALRALIX.Lib.Ctrl.Graphic.DSGVModel2D();
                if (gv0?.GV != null)
                {
                    gv0.GV.ModelList.Add(GMain);
                    GMain.GPen = null;
                    GMain.GraphSize = new DSSize(1, 1);
                    GMain.GBrush1 = null;
                    GMain.GBrush2 = null;

                    GMain.Graph3D = true;
                    GMain.GBrushes = GetGV2DBrushsColors(2, 256);

                    GMain.DrawingMode = DSGVModelDrawingMode2D.Image;
                    GMain.Graph3DDepth = 1.0 / 3;
                }
                DSGVModel2D gvNavModel1D = new GALRALIX.Lib.Ctrl.Graphic.DSGVModel2D();
                if (gvNav?.GV != null)
                {
                    gvNav.GV.ModelList.Add(gvNavModel1D);
                    gvNavModel1D.GPen = null;
                    gvNavModel1D.GraphSize = new DSSize(1, 1);
                    gvNavModel1D.GBrush1 = null;
                    gvNavModel1D.GBrush2 = null;

                    gvNavModel1D.Graph3D = true;
                    gvNavModel1D.GBrushes = GMain.GBrushes ?? GetGV2DBrushsColors(2, 256);

                    gvNavModel1D.DrawingMode = DSGVModelDrawingMode2D.Image;
                    gvNavModel1D.Graph3DDepth = 1.0 / 3;
                }

                // Type 2 gets a channel-backed model and Byte 2D data gets a Byte buffer. Any
                // other channel keeps the model's own data object, which the later steps then use.
                DSGVModelData2D mData1D = null;
                if (gv0?.GV != null)
                    mData1D = (DSGVModelData2D)GMain.Data;
                else if (gvNav?.GV != null)
                    mData1D = (DSGVModelData2D)gvNavModel1D.Data;
                if (data_save_type == 2)
                    mData1D = new DSGVModelData2DChannel(ch);
                else if (ch.data != null && ch.data is DTChannelData2DByte)
                    mData1D = new DSGVModelData2D(DSDataType.Byte, DSDataType.Byte, DSDataType.Byte);
                if (gvNav?.GV != null)
                    gvNavModel1D.Data = mData1D;
                if (gv0?.GV != null)
                    GMain.Data = mData1D;

                if (gv0?.GV != null)
                    gv0.GV.XLabelType = 1;

                if (gvNav?.GV != null)
                    gvNav.GV.XLabelType = 1;

                mData1D.RScale.X = ch.XStart;
                if (ch.XLabel == "s" && ch.Size * ch.XStep > 600)
                {
                    if (gv0?.GV != null)
                        gv0.GV.XLabelType = 2;
                    if (gvNav?.GV != null)
                        gvNav.GV.XLabelType = 2;
                    if (ch.StartDate != null && ch.StartDate.Year > 2008)
                    {
                        DSDateTime d = GetDTUtils().GetDate(ch.StartDate, ch.datetime_mode);
                        mData1D.RScale.X = d.Hour * 60 * 60 + d.Minute * 60 + d.Second + ch.XStart;
                    }
                }
                if (data_save_type != 2)
                {
                    mData1D.RScale.X += start * ch.XStep;
                }

                mData1D.ChCatType = (int)ch.ch_cattype;
                mData1D.ChType1 = ch.ch_type1;
                mData1D.RDataType = ch.data_type;
                mData1D.RDataType1 = ch.data_type1;
                mData1D.RDataType2 = ch.data_type2;
                mData1D.RScale.XScale = ch.XStep;
                mData1D.RScale.Y = ch.YStart;
                mData1D.RScale.YScale = ch.YStep;
                mData1D.RScale.V = ch.VStart;
                mData1D.RScale.VScale = ch.VStep;

                mData1D.InvalidValue = ch.invalid_value;
                mData1D.InvalidMin = ch.invalid_min;
                mData1D.InvalidMax = ch.invalid_max;

                mData1D.Min = (ch.Min - ch.VStart) / ch.VStep;
                mData1D.Max = (ch.Max - ch.VStart) / ch.VStep;

                mData1D.RScale.XLabel = ch.XLabel;
                mData1D.RScale.YLabel = ch.YLabel;
                mData1D.RScale.VLabel = ch.VLabel;

                // The 3D depth offset along X is a quarter of the channel's X step.
                if (gv0?.GV != null)
                    GMain.Graph3DSize = new DSSize(mData1D.RScale.XScale / 4, 0);
                if (gvNav?.GV != null)
                    gvNavModel1D.Graph3DSize = new DSSize(mData1D.RScale.XScale / 4, 0);
                // A copied buffer holds view columns with one row for each Y element of the
                // channel. A channel-backed model addresses columns by absolute sample index.
                int data_start = 0;
                if (data_save_type != 2)
                {
                    mData1D.DataYSize = (long)ch.GetSizeY();
                    mData1D.DataXSize = view;
                    data_start = 0;
                }
                else
                {
                    data_start = start;
                }

                double min = mData1D.Max;
                double max = mData1D.Min;
                // The 2D scan counts zeros in the range, unlike the 1D scan. An invalid-only
                // window collapses the range to 0..0, as on the 1D path.
                if (ch.data_type != DSDataType.DSData)
                {
                    if (mData1D.Min == mData1D.Max)
                    {
                        max = double.MinValue;
                        min = double.MaxValue;
                    }
                    for (int i = 0; i < mData1D.DataXSize; i++)
                        for (int j = 0; j < mData1D.DataYSize; j++)
                        {
                            double v = (double)ch[start + i, j, 0, 0];
                            double v1 = v;
                            if (v == 2147483647 || ch.IsInvalidValue(v))
                            {
                                v1 = 0;
                            }
                            else
                            {
                                if (min > v1)
                                    min = v1;
                                if (max < v1)
                                    max = v1;
                            }
                            if (data_save_type != 2)
                                mData1D[data_start + i, j, 0, 0] = v1;
                        }
                }
                if (max < min)
                {
                    max = 0;
                    min = 0;
                }
                if (mData1D.Min != mData1D.Max)
                {
                    if (max > mData1D.Max)
                        max = mData1D.Max;
                    if (min < mData1D.Min)
                        min = mData1D.Min;
                    if (max == min)
                    {
                        max = mData1D.Max;
                        min = mData1D.Min;
                        mData1D.DataTheSameValue = min;
                    }
                }
                else
                {
                    if (max == min)
                    {
                        max = min + 1;
                        mData1D.DataTheSameValue = min;
                    }
                }
                {
                    // Unlike the 1D branch, this padding runs no matter what the category is, and
                    // no RR snapping follows it.
                    double sc = (max - min) / 20;

                    if (mData1D.Min < mData1D.Max)
                    {
                        if (sc <= 0)
                            sc = (mData1D.Max - mData1D.Min) / 20;
                        if (mData1D.Min <= min && mData1D.Min > min - sc)
                        { }
                        else
                            mData1D.Min = min - sc;
                        if (mData1D.Max >= max && mData1D.Max < max + sc)
                        { }
                        else
                            mData1D.Max = max + sc;
                    }
                    else
                    {
                        if (0 <= min && 0 > min - sc)
                            mData1D.Min = 0;
                        else
                            mData1D.Min = min - sc;
                        if (0 >= max && 0 < max + sc)
                            mData1D.Max = 0;
                        else
                            mData1D.Max = max + sc;
                    }

                    if (mData1D.Min < (ch.Min - ch.VStart) / ch.VStep)
                        mData1D.Min = (ch.Min - ch.VStart) / ch.VStep;
                    if (mData1D.Max > (ch.Max - ch.VStart) / ch.VStep)
                        mData1D.Max = (ch.Max - ch.VStart) / ch.VStep;
                }

                // The navigator cursor's default width uses the same rule as the 1D branch: 1/600
                // or 1/20 of view, clamped to 80..1000 and then to view.
                if (gvNav?.GV?.GVCursor != null)
                {
                    if (view > 500 * 80)
                        gvNav.GV.GVCursor.DefaultView = view / 600;
                    else if (view > 500 * 80)
                        gvNav.GV.GVCursor.DefaultView = view / 100;
                    else
                        gvNav.GV.GVCursor.DefaultView = view / 20;
                    if (gvNav.GV.GVCursor.DefaultView > 1000)
                        gvNav.GV.GVCursor.DefaultView = 1000;
                    if (gvNav.GV.GVCursor.DefaultView < 80)
                        gvNav.GV.GVCursor.DefaultView = 80;
                    if (gvNav.GV.GVCursor.DefaultView > view)
                        gvNav.GV.GVCursor.DefaultView = view;                    
                }

                // In 2D, X is samples with one twentieth visible at a time, Y is rows from 0 to
                // the channel's Y size, and Z holds the padded value range.
                if (gv0?.GV != null)
                {
                    gv0.GV.View.XMax = data_start + view;
                    gv0.GV.View.XMin = data_start;
                    gv0.GV.View.X = gv0.GV.View.XMin;
                    gv0.GV.View.XSize = (gv0.GV.View.XMax - gv0.GV.View.XMin) / 20;
                    gv0.GV.View.YMax = ch.GetSizeY();
                    gv0.GV.View.YMin = 0;
                    gv0.GV.View.Y = gv0.GV.View.YMin;
                    gv0.GV.View.YSize = gv0.GV.View.YMax - gv0.GV.View.YMin;
                    gv0.GV.View.ZMax = mData1D.Max;
                    gv0.GV.View.ZMin = mData1D.Min;
                    gv0.GV.View.Z = gv0.GV.View.ZMin;
                    gv0.GV.View.ZSize = gv0.GV.View.ZMax - gv0.GV.View.ZMin;
                }
                if (gvNav?.GV != null)
                {
                    gvNav.GV.View.XMax = data_start + view;
                    gvNav.GV.View.XMin = data_start;
                    gvNav.GV.View.X = gvNav.GV.View.XMin;
                    gvNav.GV.View.XSize = gvNav.GV.View.XMax - gvNav.GV.View.XMin;
                    gvNav.GV.View.YMax = ch.GetSizeY();
                    gvNav.GV.View.YMin = 0;
                    gvNav.GV.View.Y = gvNav.GV.View.YMin;
                    gvNav.GV.View.YSize = gvNav.GV.View.YMax - gvNav.GV.View.YMin;
                    gvNav.GV.View.ZMax = mData1D.Max;
                    gvNav.GV.View.ZMin = mData1D.Min;
                    gvNav.GV.View.Z = gvNav.GV.View.ZMin;
                    gvNav.GV.View.ZSize = gvNav.GV.View.ZMax - gvNav.GV.View.ZMin;
                }
            }
            // The title is the channel's name, or the category's channel name when the name is
            // null or empty.
            if (gv0?.GV != null)
            {
                if ((ch.name ?? "") != "")
                    gv0.Text = ch.name;
                else
                    gv0.Text = GetDTUtils().GetChannelName(ch.ch_cattype, ch.ch_type1);
            }
            if (gvNav?.GV != null)
            {
                if ((ch.name ?? "") != "")
                    gvNav.Text = ch.name;
                else
                    gvNav.Text = GetDTUtils().GetChannelName(ch.ch_cattype, ch.ch_type1);
            }
            // Markers are drawn for every category except Breathing, RR and RR1. The window start
            // is passed in channel X units as XMin * XStep, which is why this step must come after
            // the view windows are set. The main cursor width is then reset to 0.
            if (gv0?.GV != null)
            {
                if (chMarkers != null && !(ch.ch_cattype == DTChCatType.Breathing) &
                    !(ch.ch_cattype == DTChCatType.RR) && !(ch.ch_cattype == DTChCatType.RR1))
                {
                    await SetGVMarkers(gv0, null, chMarkers, 1,
                        gv0.GV.View.XMin * ch.XStep, ch.XStep, ch.XStep,
                        ch.ch_cattype, ch.ch_type1, 1, null, true, true,
                        true, SkinIndex);
                }
                gv0.ScrollBarH.Step = -1;
                gv0.ScrollBarH.Step1 = -1;
                gv0.ScrollBarH.Step2 = -1;
                gv0.ScrollBarV.Step = -1;
                gv0.ScrollBarV.Step1 = -1;
                gv0.ScrollBarV.Step2 = -1;
                if (gv0.GV.GVCursor != null)
                    gv0.GV.GVCursor.Value.XSize = 0;
            }

            // Navigator markers and the cursor sync run only when the main view exists too. The
            // navigator cursor is set to the main view's X position and visible width, so it marks
            // the part of the window the main view shows.
            if (gvNav?.GV != null)
            {
                if (gv0?.GV != null)
                {
                    if (chMarkers != null && !(ch.ch_cattype == DTChCatType.Breathing) &
                        !(ch.ch_cattype == DTChCatType.RR) && !(ch.ch_cattype == DTChCatType.RR1))
                    {
                        await SetGVMarkers(null, gvNav, chMarkers, 1,
                            gvNav.GV.View.XMin * ch.XStep, ch.XStep, ch.XStep,
                            ch.ch_cattype, ch.ch_type1, 1, null, true, true,
                            true, SkinIndex);
                    }
                    if (gvNav.GV.GVCursor != null)
                    {
                        gvNav.GV.GVCursor.Value.X = gv0.GV.View.X;
                        gvNav.GV.GVCursor.Value.XSize = gv0.GV.View.XSize;
                    }
                }
            }
        }
    }
}
