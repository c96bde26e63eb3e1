/*
 * Builds or refills a graph-view model for one channel and, when a graph control is passed,
 * attaches the model and sets the control's view ranges. It first picks a storage mode: either
 * copy the visible window of samples into a buffer held by the model, or wrap the channel so the
 * model reads values in place. It then follows one of three branches by channel mode: line and
 * trend plots for modes 0, 1 and 4, a 2D image for mode 2, and a 3D image for mode 3. Each branch
 * copies scale, label and invalid-value settings from the channel, scans values to find their
 * range, widens that range by a margin and clamps it to the channel limits. The control's model
 * list, cursor, title and X/Y/Z/T view ranges are the state it writes; model_index 0 owns the view
 * ranges, while later models in a multi-model view only add themselves to the list.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Proc.Neuro;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.UI
{
    public partial class DTChannelTools : DTObjectBase
    {
        /// <summary>
        /// sStart and sView are in X units, data_st_mode 0 lets the method choose storage itself,
        /// and model_index 0 marks the model that sets the control's view ranges and title. gvModel
        /// and gvi are optional: without gvi the model is still built and returned, and without a
        /// matching gvModel a new one is made.
        /// </summary>
        public async Task<DSGVModel> SetGVChannelData(
                    DTChannel ch, DSGVModel gvModel = null, DSGVCtrl gvi = null, int color_mode=-1, double sStart = 0, double sView = 0, bool MemorySaveEnable=false,
                    bool MultiModels = false, bool CheckIfEmpty=true, int SkinIndex = 1, int model_index = 0, int data_st_mode = 0)
        {
            // Unless several models share the control, its model list is cleared and bound to this
            // channel before any other check, so a call that then returns null still leaves the
            // control with no models. The cursor's Y zoom mode is 2 for channels that
            // IsChMeanCollect accepts and 1 otherwise.
            if (gvi?.GV != null && MultiModels == false)
            {
                gvi.GV.ModelList.Clear();
                gvi.GV.ch = ch;
                if (gvi?.GV?.GVCursor != null)
                {
                    if (ch!=null && IsChMeanCollect(ch.ch_cattype,ch.ch_type1))
                    {
                        gvi.GV.GVCursor.ZoomYMode = 2;
                    }
                    else
                    {
                        gvi.GV.GVCursor.ZoomYMode = 1;
                    }
                }
            }
            // Nothing is built for a null channel or for view types 3, 4 and 6. Unless
            // CheckIfEmpty is false, nothing is built either for a channel that has no samples or
            // reports itself empty.
            if (ch == null || ch.view_type == 3 || ch.view_type == 4 || ch.view_type == 6 ||  (CheckIfEmpty==true && (ch.GetSize(0) <= 0 || ch.IsEmpty() == true)))
            {
                return null;
            }   
            // Storage mode 0 means choose automatically. Mode 1 copies the visible window into a
            // buffer owned by the model, and mode 2 wraps the channel so the model reads it in
            // place. Any test below forces 2: for example, a mode 2 channel with 100000 samples
            // passes the 72000 limit, and any channel with more than 720000 samples or with
            // MemorySaveEnable set qualifies. DSData channels always get 2.
            if (data_st_mode == 0)
            {
                data_st_mode = 1;
                if (ch.GetSize(0)>720000 | MemorySaveEnable==true)
                {
                    data_st_mode = 2;
                }
                if (ch.mode == 2 && ch.GetSize(0)>72000)
                {
                    data_st_mode = 2;
                }
                if (ch.mode == 3 && ch.GetSize(0) > 7200)
                {
                    data_st_mode = 2;
                }
                if (ch.data_type == DSDataType.DSData)
                {
                    data_st_mode = 2;
                }
            }
            // sStart and sView are in X units and are converted to sample indices. For example,
            // 12.5 s at XStep 0.005 gives index 2500. 0 and -1 mean "from the beginning" or "the
            // rest of the channel from the start", and -2 means SizeC.
            int iStart = (int)(sStart / ch.XStep);
            if (sStart == 0 || sStart == -1)
            {
                iStart = 0;
            }
            int iView = (int)(sView / ch.XStep);
            // Worked case: 10000 samples with iStart 2500 give iView 7500.
            if (sView == 0 || sView == -1)
            {
                iView = (int)ch.GetSize(0) - iStart;
            }
            if (sView == -2)
            {
                // -2 takes SizeC without subtracting iStart.
                iView = (int)ch.SizeC;
            }
            // start1 is the first sample index the view shows. It is 0 for a copied window, whose
            // buffer begins at the window's first sample, and iStart for a channel-backed model,
            // which is indexed like the channel. Each branch sets it again and the X view uses it
            // at the end. For a channel mode outside 0 to 4 no branch runs.
            long start1 = 0;
            if (data_st_mode == 2)
            {
                start1 = iStart;
            }
           
            // Modes 0, 1 and 4 are one-dimensional; mode 4 also carries a minimum and a maximum
            // per sample.
            if (ch.mode == 0 || ch.mode == 1 || ch.mode == 4)
            {
                DSGVModel1D gvModel1 = null;
                // An existing 1D model is refilled in place; any other model type is replaced by a
                // new 1D model.
                if (gvModel != null && gvModel is DSGVModel1D)
                {
                    gvModel1 = (DSGVModel1D)gvModel;
                }
                else
                {
                    gvModel1 = new DSGVModel1D();
                }
                // The model is added even when MultiModels is true, so repeated calls on a shared
                // control stack models instead of replacing them.
                if (gvi?.GV != null)
                {
                    gvi.GV.ModelList.Add(gvModel1);
                }
                
                // Skin 2 takes pen and brush colours from slots 5 and 6 of GetChannelColor, other
                // skins from slots 1 and 2.
                if (SkinIndex == 2)
                {
                    gvModel1.GPen = DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 5),PenThickness);
                    gvModel1.GBrush = DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 6));
                }
                else
                {
                    gvModel1.GPen = DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 1), PenThickness);
                    gvModel1.GBrush = DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 2));
                }
                DSGVModelData1D Data1 = (DSGVModelData1D)gvModel1.Data;
                // Channel-backed wrappers are chosen first. Otherwise the buffer is typed after
                // the channel's sample storage, with Double64 as the fallback. Trend buffers use
                // the sample type for all three arrays, because the side arrays receive the
                // per-sample minimum and maximum. Plain buffers keep Byte for the two side arrays.
                if (data_st_mode == 2 && ch.mode != 4)
                {
                    Data1 = new DSGVModelData1DChannel(ch);
                }
                else if (data_st_mode == 2 && ch.mode == 4)
                {
                    Data1 = new DSGVModelData1DChannelTrend(ch);
                }
                else if (ch.data != null && ch.data is DTChannelData1DByte)
                {
                    if (ch.mode == 4)
                    {
                        Data1 = new DSGVModelData1DTrend(DSDataType.Byte, DSDataType.Byte, DSDataType.Byte);
                    } 
                    else
                    {
                        Data1 = new DSGVModelData1D(DSDataType.Byte, DSDataType.Byte, DSDataType.Byte);
                    }
                    
                }
                else if (ch.data != null && ch.data is DTChannelData1DUInt16)
                {
                    if (ch.mode == 4)
                    {
                        Data1 = new DSGVModelData1DTrend(DSDataType.UInt16, DSDataType.UInt16, DSDataType.UInt16);
                    }
                    else
                    {
                        Data1 = new DSGVModelData1D(DSDataType.UInt16, DSDataType.Byte, DSDataType.Byte);
                    }
                }
                else if (ch.data != null && ch.data is DTChannelData1DInt32)
                {
                    if (ch.mode == 4)
                    {
                        Data1 = new DSGVModelData1DTrend(DSDataType.Int32, DSDataType.Int32, DSDataType.Int32);
                    }
                    else
                    {
                        Data1 = new DSGVModelData1D(DSDataType.Int32, DSDataType.Byte, DSDataType.Byte);
                    }
                }
                else if (ch.data != null && ch.data is DTChannelData1DFloat32)
                {
                    if (ch.mode == 4)
                    {
                        Data1 = new DSGVModelData1DTrend(DSDataType.Float32, DSDataType.Float32, DSDataType.Float32);
                    }
                    else
                    {
                        Data1 = new DSGVModelData1D(DSDataType.Float32, DSDataType.Byte, DSDataType.Byte);
                    }
                }
                else 
                {
                    if (ch.mode == 4)
                    {
                        Data1 = new DSGVModelData1DTrend(DSDataType.Double64, DSDataType.Double64, DSDataType.Double64);
                    }
                    else 
                    {
                        Data1 = new DSGVModelData1D(DSDataType.Double64, DSDataType.Byte, DSDataType.Byte);
                    }
                    
                }
                gvModel1.Data = Data1;

                // The drawing mode is chosen in this order: EEG line with the bad-signal
                // threshold, then video image or video for DSData video channels of type 2 or 1,
                // then a plain line or a line-or-trend depending on IsChTrendEnabled. Mode 4
                // channels are switched to the trend style just below, whatever this chain picked.
                if (ch.ch_cattype == DTChCatType.EEG)
                {
                    gvModel1.DrawingMode = DSGVModelDrawingMode1D.EEGLine;
                    gvModel1.EEG_BadSignalThreshold = DTnDefinitions.GetEEGBadSignalThreshold2();
                } 
                else if (ch.ch_cattype == DTChCatType.Video && ch.ch_type1 == 2 && ch.data_type == DSDataType.DSData)
                {
                    gvModel1.DrawingMode = DSGVModelDrawingMode1D.VideoImage;
                }
                else if (ch.ch_cattype == DTChCatType.Video && ch.ch_type1 == 1 && ch.data_type == DSDataType.DSData)
                {
                    gvModel1.DrawingMode = DSGVModelDrawingMode1D.Video;
                }
                else if (IsChTrendEnabled(ch.ch_cattype,ch.ch_type1)==false)
                {
                    gvModel1.DrawingMode = DSGVModelDrawingMode1D.GraphLine1;
                }
                else 
                {
                    gvModel1.DrawingMode = DSGVModelDrawingMode1D.GraphLine1OrTrend;
                }
                gvModel1.PaintCacheMode = 2;
                if (ch.mode == 4)
                {
                    gvModel1.DrawingMode = DSGVModelDrawingMode1D.GraphLine1Trend;
                }
                if (gvi?.GV != null)
                {
                    gvi.GV.XLabelType = 1;
                }
                // RScale.X is the X value of the buffer's first sample. For a seconds axis longer
                // than 600 s, the label type becomes 2. If the start date is also later than 2008,
                // X is rebased to seconds since midnight of that date; for example, a start of
                // 14:30:05 with XStart 0 gives 52205.
                Data1.RScale.X = ch.XStart;
                if (ch.XLabel == "s" && (ch.Size * ch.XStep) > 600)
                {
                    if (gvi != null)
                    {
                        gvi.GV.XLabelType = 2;
                    }
                    if (ch.StartDate!=null && ch.StartDate.Year > 2008)
                    {
                        var sDateTime = GetDTUtils().GetDate(ch.StartDate, ch.datetime_mode);
                        Data1.RScale.X = sDateTime.Hour * 60 * 60 + sDateTime.Minute * 60 + sDateTime.Second + ch.XStart;
                    }
                }
                // A copied buffer begins at the window, so its X origin moves forward by the
                // window offset: iStart 2500 at XStep 0.005 adds 12.5. Channel-backed data is
                // indexed from sample 0 and keeps the channel origin.
                if (data_st_mode != 2)
                {
                    Data1.RScale.X += iStart * ch.XStep;
                }

                // A view filter set on the channel wins. Otherwise the default filter type and
                // settings stored for the channel's category and type are used, and with neither
                // the values are shown unfiltered. In the scan below the filter only changes the
                // main value, not the trend minimum and maximum.
                var myFilter = (IDTQFilter)null;
                var blDefFilterType = DSConvert.ToInt(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "view_filter_type", 1), 0);

                if (ch?.view_filter_type > 0)
                {
                    myFilter = DTQFilterCreator.GetFilter(ch.view_filter_type, ch?.view_filter_settings, ch);
                }
                else if (blDefFilterType > 0)
                {
                    var blDefFilterSettings = DSConvert.GetString(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "view_filter_settings", 1));
                    myFilter = DTQFilterCreator.GetFilter(blDefFilterType, blDefFilterSettings, ch);
                }



                // Scale and invalid-value settings are copied so the model can convert and mask
                // raw values itself.
                Data1.ChCatType = (int)ch.ch_cattype;
                Data1.ChType1 = ch.ch_type1;
                Data1.RDataType = ch.data_type;
                Data1.RDataType1 = ch.data_type1;
                Data1.RDataType2 = ch.data_type2;

                Data1.RScale.XScale = ch.XStep;
                Data1.RScale.V = ch.VStart;
                Data1.RScale.VScale = ch.VStep;
                Data1.InvalidValue = ch.invalid_value;
                Data1.InvalidMin = ch.invalid_min;
                Data1.InvalidMax = ch.invalid_max;
                // The channel limits are converted into raw units: Min -500 with VStart 0 and
                // VStep 0.5 gives -1000. Equal limits mean the channel has no fixed range, which
                // the range logic below handles separately.
                Data1.Min = (ch.Min - ch.VStart) / ch.VStep;
                Data1.Max = (ch.Max - ch.VStart) / ch.VStep;
                Data1.RScale.XLabel = ch.XLabel;

                Data1.RScale.VLabel = ch.VLabel;

                // Only a copied buffer gets an explicit size: iView for the value array and for
                // both trend arrays. Channel-backed data keeps its own size, and start1 stays at
                // iStart.
                if (data_st_mode != 2)
                {
                    Data1.DataSize = iView;
                    if (ch.mode == 4)
                    {
                        Data1.Data1Size = iView;
                        Data1.Data2Size = iView;
                    }
                    start1 = 0;
                }
                else
                {
                    start1 = iStart;
                }

                // The names are crossed: mMax ends as the lowest valid value seen and mMin as the
                // highest, because mMax is lowered by each smaller value and mMin raised by each
                // larger one. They start from the channel limits. When the limits are equal, they
                // start from the extreme doubles so the first valid value sets both.
                var mMax = Data1.Max;
                var mMin = Data1.Min;
                // DSData channels skip the scan. Other channels are scanned over iView samples
                // even when the model reads the channel in place, so the range is known either
                // way; values are stored only into a copied buffer.
                if (ch.data_type != DSDataType.DSData)
                {
                    if (Data1.Min == Data1.Max)
                    {
                        mMax = double.MaxValue;
                        mMin = double.MinValue;
                    }
                    for (int i = 0; i < iView; i++)
                    {
                        // The channel is read at the absolute index iStart + i, and the copy is
                        // written at start1 + i, which is 0-based in copy mode.
                        var dValue = (double)ch[iStart + i];
                        if (myFilter != null)
                        {
                            // The filter receives the sample's absolute index along with its
                            // value.
                            dValue = myFilter.Calculate1(dValue, iStart + i);
                        }
                        var dValue2 = dValue;
                        // Values equal to int.MaxValue, values the channel marks invalid, and
                        // zeros on channels where IsChInvalidZero holds are drawn as 0 and left
                        // out of the range. The != 0 tests also keep plain zeros out of the range,
                        // so a signal of only zeros and invalid values leaves the range unset.
                        if (dValue == int.MaxValue || ch.IsInvalidValue(dValue) == true || (dValue == 0 && IsChInvalidZero(ch.ch_cattype, ch.ch_type1) == true))
                        {
                            dValue2 = 0;
                        }
                        else
                        {
                            if (mMax > dValue2 && dValue2 != 0)
                            {
                                mMax = dValue2;
                            }
                            if (mMin < dValue2 && dValue2 != 0)
                            {
                                mMin = dValue2;
                            }
                        }
                        if (data_st_mode != 2)
                        {
                            Data1[start1 + i] = dValue2;
                        }
                        // Trend channels carry a minimum and a maximum per point. Both are read
                        // from the trend storage at the same absolute index, stored in the two
                        // side arrays, and fed into the same range as the main value.
                        if (ch.mode == 4)
                        {
                            dValue = ((DTChannelData1DTrend)ch.data).GetValueMin(iStart + i);
                            dValue2 = dValue;
                            if (dValue == int.MaxValue || ch.IsInvalidValue(dValue) == true || (dValue == 0 && IsChInvalidZero(ch.ch_cattype, ch.ch_type1) == true))
                            {
                                dValue2 = 0;
                            }
                            else
                            {
                                if (mMax > dValue2 && dValue2 != 0)
                                {
                                    mMax = dValue2;
                                }
                                if (mMin < dValue2 && dValue2 != 0)
                                {
                                    mMin = dValue2;
                                }
                            }
                            if (data_st_mode != 2)
                            {
                                Data1.SetRawValue1(start1 + i, dValue2);
                            }

                            // The maximum is tested against int.MaxValue and the channel's invalid
                            // values only; a zero maximum is still drawn as 0 and kept out of the
                            // range by the != 0 tests.
                            dValue = ((DTChannelData1DTrend)ch.data).GetValueMax(iStart + i);
                            dValue2 = dValue;
                            if (dValue == int.MaxValue || ch.IsInvalidValue(dValue) == true)
                            {
                                dValue2 = 0;
                            }
                            else
                            {
                                if (mMax > dValue2 && dValue2 != 0)
                                {
                                    mMax = dValue2;
                                }
                                if (mMin < dValue2 && dValue2 != 0)
                                {
                                    mMin = dValue2;
                                }
                            }
                            if (data_st_mode != 2)
                            {
                                Data1.SetRawValue2(start1 + i, dValue2);
                            }
                        }
                        
                    }
                }

                // A highest value below the lowest means nothing valid was found. Without fixed
                // limits both still hold the extreme doubles; with fixed limits and no scan they
                // still hold Max and Min crossed. Both are then reset to 0.
                if (mMin < mMax)
                {
                    mMin = 0;
                    mMax = 0;
                }
                // With fixed limits, the found extremes are pulled inside them. If the extremes
                // coincide, the full channel range is restored by crossing the limits back, and
                // DataTheSameValue receives the lower limit.
                if (Data1.Min != Data1.Max)
                {
                    if (mMin > Data1.Max)
                    {
                        mMin = Data1.Max;
                    }
                    if (mMax < Data1.Min)
                    {
                        mMax = Data1.Min;
                    }
                    if (mMin == mMax)
                    {
                        mMax = Data1.Min;
                        mMin = Data1.Max;
                        Data1.DataTheSameValue = mMax;
                    }
                }
                else
                {
                    // Without fixed limits, a flat signal is given a width of one unit: all values
                    // 7 give lowest 7, highest 8 and DataTheSameValue 7.
                    if (mMin == mMax)
                    {
                        mMin = mMax + 1;
                        Data1.DataTheSameValue = mMax;
                    }
                }

                // Auto-ranging runs when the channel has no fixed range or when IsChNoAutoMinMax
                // is false for its type. The margin dd1 is one twentieth of the spread: lowest 100
                // and highest 300 give 10.
                if (Data1.Min == Data1.Max || IsChNoAutoMinMax(ch.ch_cattype, ch.ch_type1) == false)
                {
                    var dd1 = (mMin - mMax) / 20;
                    // With fixed limits, a limit is kept if it already lies within one margin
                    // outside the data; otherwise it is moved to exactly one margin outside. With
                    // limits -1000 and 1000 and the data above, Min becomes 90 and Max becomes
                    // 310. A zero spread falls back to one twentieth of the limits.
                    if (Data1.Min < Data1.Max)
                    {
                        if (dd1 <= 0)
                        {
                            dd1 = (Data1.Max - Data1.Min) / 20;
                        }
                        if (Data1.Min <= mMax && Data1.Min > mMax - dd1)
                        {

                        }
                        else
                        {
                            Data1.Min = mMax - dd1;
                        }

                        if (Data1.Max >= mMin && Data1.Max < mMin + dd1)
                        {

                        }
                        else
                        {
                            Data1.Max = mMin + dd1;
                        }


                    }
                    else
                    {
                        // Without fixed limits, an edge snaps to 0 when the data begin or end
                        // within one margin of it: lowest 5 and highest 205 give dd1 10, Min 0 and
                        // Max 215.
                        if (0 <= mMax && 0 > mMax - dd1)
                        {
                            Data1.Min = 0;
                        }
                        else
                        {
                            Data1.Min = mMax - dd1;
                        }

                        if (0 >= mMin && 0 < mMin + dd1)
                        {
                            Data1.Max = 0;
                        }
                        else
                        {
                            Data1.Max = mMin + dd1;
                        }

                    }
                    // Whatever the fitting produced, it is held inside the channel limits in raw
                    // units.
                    if (Data1.Min < (ch.Min - ch.VStart) / ch.VStep)
                    {
                        Data1.Min = (ch.Min - ch.VStart) / ch.VStep;
                    }
                    if (Data1.Max > (ch.Max - ch.VStart) / ch.VStep)
                    {
                        Data1.Max = (ch.Max - ch.VStart) / ch.VStep;
                    }
                }


                // RR channels snap to fixed steps. Min below 400 becomes 300, below 500 becomes
                // 400, and above 500 becomes 500. Max above 1400 becomes 1600, above 1200 becomes
                // 1400, and below 1200 becomes 1200. Exactly 500 or 1200 is kept, so Min 450 and
                // Max 1300 become 400 and 1400.
                if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
                {
                    if (Data1.Min < 400)
                    {
                        Data1.Min = 300;
                    }
                    else if (Data1.Min < 500)
                    {
                        Data1.Min = 400;
                    }
                    else if (Data1.Min > 500)
                    {
                        Data1.Min = 500;
                    }

                    if (Data1.Max > 1400)
                    {
                        Data1.Max = 1600;
                    }
                    else if (Data1.Max > 1200)
                    {
                        Data1.Max = 1400;
                    }
                    else if (Data1.Max < 1200)
                    {
                        Data1.Max = 1200;
                    }
                }
                
                gvModel = gvModel1;

                // Trend channels are never coloured. Colour modes 1 and 2 colour only a copied
                // buffer, while 11 and 12 also colour channel-backed models, using the same styles
                // 1 and 2. stat_sel is the window start for a copied buffer and 0 for
                // channel-backed data.
                if (ch.mode != 4)
                {
                    if (data_st_mode != 2 || color_mode > 10)
                    {
                        if (color_mode > 0)
                        {
                            int stat_sel = iStart;
                            if (data_st_mode == 2)
                            {
                                stat_sel = 0;
                            }
                            if (color_mode == 1 || color_mode == 11)
                            {
                                await SetGVChannelColors(gvi, gvModel1,1,null,ch,stat_sel);
                            }
                            else if (color_mode == 2 || color_mode == 12)
                            {
                                await SetGVChannelColors(gvi, gvModel1,2,null, ch, stat_sel);
                            }
                        }
                    }
                }
               

                // Only the first model of a view sets the Y range, taken from the fitted value
                // range, and scrolls to its bottom.
                if (gvi?.GV != null &&  model_index == 0)
                {
                    gvi.GV.View.YMin = Data1.Min;
                    gvi.GV.View.YMax = Data1.Max;
                    gvi.GV.View.Y = gvi.GV.View.YMin;
                    gvi.GV.View.YSize = gvi.GV.View.YMax - gvi.GV.View.YMin;
                   
                }
            }
            else if (ch.mode == 2)
            {
                // Mode 2 channels become an image drawn in 3D: no pen or fill brushes, 1x1 cells,
                // a 256-entry palette from GetGV2DBrushsColors and a depth of one third.
                DSGVModel2D gvModel2 = null;
                if (gvModel != null && gvModel is DSGVModel2D)
                {
                    gvModel2 = (DSGVModel2D)gvModel;
                }
                else
                {
                    gvModel2 = new DSGVModel2D();
                }
                if (gvi?.GV != null)
                {
                    gvi.GV.ModelList.Add(gvModel2);
                }
                gvModel2.GPen = null;
                gvModel2.GraphSize = new DSSize(1, 1);
                gvModel2.GBrush1 = null;
                gvModel2.GBrush2 = null;
                gvModel2.Graph3D = true;
                gvModel2.GBrushes = GetGV2DBrushsColors(2, 256, 255);
                gvModel2.DrawingMode = DSGVModelDrawingMode2D.Image;
                gvModel2.Graph3DDepth = 1 / 3.0;
                DSGVModelData2D Data2 = (DSGVModelData2D)gvModel2.Data;
                // Channel-backed data wraps the channel. A copy is made only for byte storage; any
                // other storage keeps the data object already on the model.
                if (data_st_mode == 2)
                {
                    Data2 = new DSGVModelData2DChannel(ch);
                }
                else if (ch.data != null && ch.data is DTChannelData2DByte)
                {
                    Data2 = new DSGVModelData2D(DSDataType.Byte,
                                                           DSDataType.Byte,
                                                           DSDataType.Byte
                                                           );
                }
                gvModel2.Data = Data2;

                if (gvi?.GV != null)
                {
                    gvi.GV.XLabelType = 1;
                }
                // The X origin is set as in the 1D branch, including the rebase to time of day for
                // long seconds axes and the window offset for a copy.
                Data2.RScale.X = ch.XStart;
                if (ch.XLabel == "s" && (ch.Size * ch.XStep) > 600)
                {
                    if (gvi?.GV != null)
                    {
                        gvi.GV.XLabelType = 2;
                    }
                    if (ch.StartDate!=null && ch.StartDate.Year > 2008)
                    {
                        var sDateTime = GetDTUtils().GetDate(ch.StartDate, ch.datetime_mode);
                        Data2.RScale.X = sDateTime.Hour * 60 * 60 + sDateTime.Minute * 60 + sDateTime.Second + ch.XStart;
                    }
                }

                if (data_st_mode != 2)
                {
                    Data2.RScale.X += iStart * ch.XStep;
                }
                Data2.ChCatType = (int)ch.ch_cattype;
                Data2.ChType1 = ch.ch_type1;
                Data2.RDataType = ch.data_type;
                Data2.RDataType1 = ch.data_type1;
                Data2.RDataType2 = ch.data_type2;
                Data2.RScale.XScale = ch.XStep;
                Data2.RScale.Y = ch.YStart;
                Data2.RScale.YScale = ch.YStep;
                Data2.RScale.V = ch.VStart;
                Data2.RScale.VScale = ch.VStep;
                Data2.InvalidValue = ch.invalid_value;
                Data2.InvalidMin = ch.invalid_min;
                Data2.InvalidMax = ch.invalid_max;

                // The limits are converted to raw units the same way as in the 1D branch.
                Data2.Min = (ch.Min - ch.VStart) / ch.VStep;
                Data2.Max = (ch.Max - ch.VStart) / ch.VStep;
                Data2.RScale.XLabel = ch.XLabel;
                Data2.RScale.YLabel = ch.YLabel;
                Data2.RScale.VLabel = ch.VLabel;
                // The 3D depth offset is a quarter of one X step wide.
                gvModel2.Graph3DSize = new DSSize(Data2.RScale.XScale / 4, 0);
                // A copied buffer holds the full Y height for each of its iView columns.
                if (data_st_mode != 2)
                {
                    Data2.DataYSize = (long)ch.GetSizeY();
                    Data2.DataXSize = iView;

                    start1 = 0;
                }
                else
                {
                    start1 = iStart;
                }

                var mMax = Data2.Max;
                var mMin = Data2.Min;
                if (ch.data_type != DSDataType.DSData)
                {
                    // This scan applies no filter and no zero rule. It runs for a copied buffer,
                    // and for channel-backed data only on the first model when the channel has no
                    // fixed range. The loop bounds come from the data object's own sizes.
                    if (data_st_mode != 2 || (model_index == 0 && mMax == mMin))
                    {
                        if (Data2.Min == Data2.Max)
                        {
                            mMax = double.MaxValue;
                            mMin = double.MinValue;
                        }
                        // Columns form the outer loop and rows the inner one; each column is read
                        // from the channel at iStart + i.
                        for (int i = 0; i < Data2.DataXSize; i++)
                        {
                            for (int i0 = 0; i0 < Data2.DataYSize; i0++)
                            {
                                var dValue = (double)ch[iStart + i, i0];
                                var dValue2 = dValue;
                                if (dValue == int.MaxValue || ch.IsInvalidValue(dValue))
                                {
                                    dValue2 = 0;
                                }
                                else
                                {
                                    if (mMax > dValue2)
                                    {
                                        mMax = dValue2;
                                    }
                                    if (mMin < dValue2)
                                    {
                                        mMin = dValue2;
                                    }
                                }
                                if (data_st_mode != 2)
                                {
                                    Data2[start1 + i, i0] = dValue2;
                                }

                            }
                        }
                    }

                }

                // Range fitting follows the 1D branch, except that an empty scan is not reset to 0
                // and the margin step always runs, whatever IsChNoAutoMinMax says.
                if (Data2.Min != Data2.Max)
                {
                    if (mMax < Data2.Min)
                    {
                        mMax = Data2.Min;
                    }
                    if (mMin > Data2.Max)
                    {
                        mMin = Data2.Max;
                    }
                    if (mMin == mMax)
                    {
                        mMin = Data2.Max;
                        mMax = Data2.Min;
                        Data2.DataTheSameValue = mMax;
                    }
                }
                else
                {
                    if (mMin == mMax)
                    {
                        mMin = mMax + 1;
                        Data2.DataTheSameValue = mMax;
                    }
                }
                var dd1 = (mMin - mMax) / 20;
                if (Data2.Min < Data2.Max)
                {
                    if (dd1 <= 0)
                    {
                        dd1 = (Data2.Max - Data2.Min) / 20;
                    }

                    if (Data2.Min <= mMax && Data2.Min > mMax - dd1)
                    {

                    }
                    else
                    {
                        Data2.Min = mMax - dd1;
                    }

                    if (Data2.Max >= mMin && Data2.Max < mMin + dd1)
                    {

                    }
                    else
                    {
                        Data2.Max = mMin + dd1;
                    }


                }
                else
                {
                    if (0 <= mMax && 0 > mMax - dd1)
                    {
                        Data2.Min = 0;
                    }
                    else
                    {
                        Data2.Min = mMax - dd1;
                    }

                    if (0 >= mMin && 0 < mMin + dd1)
                    {
                        Data2.Max = 0;
                    }
                    else
                    {
                        Data2.Max = mMin + dd1;
                    }

                }
                if (Data2.Min < (ch.Min - ch.VStart) / ch.VStep)
                {
                    Data2.Min = (ch.Min - ch.VStart) / ch.VStep;
                }
                if (Data2.Max > (ch.Max - ch.VStart) / ch.VStep)
                {
                    Data2.Max = (ch.Max - ch.VStart) / ch.VStep;
                }


                gvModel = gvModel2;

                // For the first model, Y spans the image rows from 0 to GetSizeY, and the fitted
                // value range goes to the Z axis.
                if (gvi?.GV != null && model_index == 0)
                {
                    gvi.GV.View.YMin = 0;
                    gvi.GV.View.YMax = ch.GetSizeY();
                    gvi.GV.View.Y = gvi.GV.View.YMin;
                    gvi.GV.View.YSize = gvi.GV.View.YMax - gvi.GV.View.YMin;

                    gvi.GV.View.ZMin = Data2.Min;
                    gvi.GV.View.ZMax = Data2.Max;
                    gvi.GV.View.Z = gvi.GV.View.ZMin;
                    gvi.GV.View.ZSize = gvi.GV.View.ZMax - gvi.GV.View.ZMin;

                }
            }
            else if (ch.mode == 3)
            {
                // Mode 3 builds an image model set up like the 2D one, but with palette style 4
                // and an extra Z grid axis.
                DSGVModel3D gvModel3 = null;
                if (gvModel != null && gvModel is DSGVModel3D)
                {
                    gvModel3 = (DSGVModel3D)gvModel;
                }
                else
                {
                    gvModel3 = new DSGVModel3D();
                }
                if (gvi?.GV != null)
                {
                    gvi.GV.ModelList.Add(gvModel3);
                }
                gvModel3.GPen = null;
                gvModel3.GraphSize = new DSSize(1, 1);
                gvModel3.GBrush1 = null;
                gvModel3.GBrush2 = null;
                gvModel3.Graph3D = true;
                gvModel3.GBrushes = GetGV2DBrushsColors(4, 256, 255);
                gvModel3.DrawingMode = DSGVModelDrawingMode3D.Image;
                gvModel3.Graph3DDepth = 1 / 3.0;
                DSGVModelData3D Data3 = (DSGVModelData3D)gvModel3.Data;
                if (data_st_mode == 2)
                {
                    Data3 = new DSGVModelData3DChannel(ch);
                }
                else if (ch.data != null && ch.data is DTChannelData3DByte)
                {
                    Data3 = new DSGVModelData3D(DSDataType.Byte,
                                                           DSDataType.Byte,
                                                           DSDataType.Byte
                                                           );
                }
                gvModel3.Data = Data3;

                if (gvi?.GV != null)
                {
                    gvi.GV.XLabelType = 1;
                }
                // The X origin and scales are handled as in the other branches, with Z start, step
                // and label added.
                Data3.RScale.X = ch.XStart;
                if (ch.XLabel == "s" && (ch.Size * ch.XStep) > 600)
                {
                    if (gvi?.GV != null)
                    {
                        gvi.GV.XLabelType = 2;
                    }
                    if (ch.StartDate!=null && ch.StartDate.Year > 2008)
                    {
                        var sDateTime = GetDTUtils().GetDate(ch.StartDate, ch.datetime_mode);
                        Data3.RScale.X = sDateTime.Hour * 60 * 60 + sDateTime.Minute * 60 + sDateTime.Second + ch.XStart;
                    }
                }

                if (data_st_mode != 2)
                {
                    Data3.RScale.X += iStart * ch.XStep;
                }

                Data3.ChCatType = (int)ch.ch_cattype;
                Data3.ChType1 = ch.ch_type1;
                Data3.RDataType = ch.data_type;
                Data3.RDataType1 = ch.data_type1;
                Data3.RDataType2 = ch.data_type2;
                Data3.RScale.XScale = ch.XStep;
                Data3.RScale.Y = ch.YStart;
                Data3.RScale.YScale = ch.YStep;
                Data3.RScale.Z = ch.ZStart;
                Data3.RScale.ZScale = ch.ZStep;
                Data3.RScale.V = ch.VStart;
                Data3.RScale.VScale = ch.VStep;
                Data3.InvalidValue = ch.invalid_value;
                Data3.InvalidMin = ch.invalid_min;
                Data3.InvalidMax = ch.invalid_max;
                Data3.Min = (ch.Min - ch.VStart) / ch.VStep;
                Data3.Max = (ch.Max - ch.VStart) / ch.VStep;
                Data3.RScale.XLabel = ch.XLabel;
                Data3.RScale.YLabel = ch.YLabel;
                Data3.RScale.ZLabel = ch.ZLabel;
                Data3.RScale.VLabel = ch.VLabel;
                gvModel3.Graph3DSize = new DSSize(Data3.RScale.XScale / 4, 0);
                if (data_st_mode != 2)
                {
                    // A copied buffer holds the full Y by Z grid for each of its iView columns.
                    Data3.DataYSize = (long)ch.GetSizeY();
                    Data3.DataZSize = (long)ch.GetSizeZ();
                    Data3.DataXSize = iView;

                    start1 = 0;
                }
                else
                {
                    start1 = iStart;
                }

                var mMax = Data3.Max;
                var mMin = Data3.Min;
                // Only a copied buffer is scanned, so channel-backed 3D data starts range fitting
                // from the channel limits.
                if (ch.data_type != DSDataType.DSData && data_st_mode != 2)
                {
                    if (Data3.Min == Data3.Max)
                    {
                        mMax = double.MaxValue;
                        mMin = double.MinValue;
                    }
                    for (int i = 0; i < Data3.DataXSize; i++)
                    {
                        for (int i0 = 0; i0 < Data3.DataYSize; i0++)
                        {
                            for (int i02 = 0; i02 < Data3.DataZSize; i02++)
                            {
                                // The channel is read at column iStart + i, and the copy is
                                // written at column start1 + i, which is 0 in copy mode for the
                                // first column.
                                var dValue = (double)ch[iStart + i, i0,i02];
                                var dValue2 = dValue;
                                if (dValue == int.MaxValue || ch.IsInvalidValue(dValue))
                                {
                                    dValue2 = 0;
                                }
                                else
                                {
                                    if (mMax > dValue2)
                                    {
                                        mMax = dValue2;
                                    }
                                    if (mMin < dValue2)
                                    {
                                        mMin = dValue2;
                                    }
                                }
                                if (data_st_mode != 2)
                                {
                                    Data3[start1 + i, i0, i02] = dValue2;
                                }

                            }
                        }
                    }
                }

                // Range fitting is the same as in the 2D branch.
                if (Data3.Min != Data3.Max)
                {
                    if (mMax < Data3.Min)
                    {
                        mMax = Data3.Min;
                    }
                    if (mMin > Data3.Max)
                    {
                        mMin = Data3.Max;
                    }
                    if (mMin == mMax)
                    {
                        mMin = Data3.Max;
                        mMax = Data3.Min;
                        Data3.DataTheSameValue = mMax;
                    }
                }
                else
                {
                    if (mMin == mMax)
                    {
                        mMin = mMax + 1;
                        Data3.DataTheSameValue = mMax;
                    }
                }
                var dd1 = (mMin - mMax) / 20;
                if (Data3.Min < Data3.Max)
                {
                    if (dd1 <= 0)
                    {
                        dd1 = (Data3.Max - Data3.Min) / 20;
                    }

                    if (Data3.Min <= mMax && Data3.Min > mMax - dd1)
                    {

                    }
                    else
                    {
                        Data3.Min = mMax - dd1;
                    }

                    if (Data3.Max >= mMin && Data3.Max < mMin + dd1)
                    {

                    }
                    else
                    {
                        Data3.Max = mMin + dd1;
                    }


                }
                else
                {
                    if (0 <= mMax && 0 > mMax - dd1)
                    {
                        Data3.Min = 0;
                    }
                    else
                    {
                        Data3.Min = mMax - dd1;
                    }

                    if (0 >= mMin && 0 < mMin + dd1)
                    {
                        Data3.Max = 0;
                    }
                    else
                    {
                        Data3.Max = mMin + dd1;
                    }

                }
                if (Data3.Min < (ch.Min - ch.VStart) / ch.VStep)
                {
                    Data3.Min = (ch.Min - ch.VStart) / ch.VStep;
                }
                if (Data3.Max > (ch.Max - ch.VStart) / ch.VStep)
                {
                    Data3.Max = (ch.Max - ch.VStart) / ch.VStep;
                }


                gvModel = gvModel3;

                // For the first model, Y and Z span the grid sizes, and the fitted value range
                // goes to the fourth axis T.
                if (gvi?.GV != null && model_index == 0)
                {
                    gvi.GV.View.YMin = 0;
                    gvi.GV.View.YMax = ch.GetSizeY();
                    gvi.GV.View.Y = gvi.GV.View.YMin;
                    gvi.GV.View.YSize = gvi.GV.View.YMax - gvi.GV.View.YMin;

                    gvi.GV.View.ZMin = 0;
                    gvi.GV.View.ZMax = ch.GetSizeZ();
                    gvi.GV.View.Z = gvi.GV.View.ZMin;
                    gvi.GV.View.ZSize = gvi.GV.View.ZMax - gvi.GV.View.ZMin;

                    gvi.GV.View.TMin = Data3.Min;
                    gvi.GV.View.TMax = Data3.Max;
                    gvi.GV.View.T = gvi.GV.View.TMin;
                    gvi.GV.View.TSize = gvi.GV.View.TMax - gvi.GV.View.TMin;

                }
            }
            // The title and X view are set for the first model in every mode. A null or empty name
            // falls back to the generic name for the channel's category and type.
            if (gvi?.GV != null && model_index == 0)
            {
                if ((ch.name ?? "") != "")
                {
                    gvi.Text = ch.name;
                }
                else
                {
                    gvi.Text = GetDTUtils().GetChannelName(ch.ch_cattype, ch.ch_type1);
                }
                gvi.ShowTitleMode = 1;

                // X spans from start1 over iView samples. Views whose XMax exceeds 3000 open on a
                // 1000-sample window unless sView was -1; for example, a copied window of 7500
                // samples first shows samples 0 to 1000. Otherwise XSize is set to XMax.
                gvi.GV.View.XMin = start1;
                gvi.GV.View.XMax = start1 + iView;
                gvi.GV.View.X = gvi.GV.View.XMin;
                if (gvi.GV.View.XMax > 3000 && sView != -1)
                {
                    gvi.GV.View.XSize = 1000;
                }
                else
                {
                    gvi.GV.View.XSize = gvi.GV.View.XMax;
                }
            }
            
            // Returns the model built or refilled by the branch, or gvModel unchanged when the
            // channel mode matched no branch.
            return gvModel;
        }
    }
}
