/*
 * Binds the channels of a DTChannelList to a list of graph views and lays the used views out.
 * Channels are taken in order and fill views without gaps. A channel is skipped when it is an
 * event target, when its category differs from settings.PrimaryChType (unless that is Unknown), or
 * when its category is in HiddenChannelTypes. For each bound view the method sets the scale, the
 * snapped clear-error range, the centre bar and the pen, then attaches either a plain
 * DTChannelDataProvider or, when 2D colour mode is on, a DTChannelDataProvider2 with a colour
 * operation. The method also changes the channels themselves: low-cut, 2D sample counts and
 * factors, and memory saving. It reads mMachine and the app settings throughout.
 */
using GALRALIX.DT.Lib1.DO.Conf;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Sensors;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Proc.Maths;
using GALRALIX.Lib.Base;
using GALRALIX.Lib.Ctrl.Draw;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.UI;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.UI
{
    public partial class DTChannelTools : DTObjectBase
    {
        /// <summary>
        /// ObjectType takes the runtime type's name, so a subclass reports its own name.
        /// </summary>
        public DTChannelTools() : base()
        {
            this.ObjectType = GetType().Name;
        }

        /// <summary>
        /// Returns (views cleared, views in use); it returns (0, 0) at once when there are no views
        /// or no channels.
        /// </summary>
        public async virtual Task<(int, int)> SetGVChannelsAsync(DTChannelList Channels, IList<DSGVCtrl> gv, SetGVChannelsSettings settings, int OneGVViewMode)
        {
            if (gv == null || Channels == null)
                return (0, 0);

            // The setting plus one. A setting of 0 gives 1, which draws plain lines; any setting
            // of 1 or more gives a value above 1 and switches every bound channel to 2D colour
            // providers, e.g. setting 2 gives color_mode 3.
            int color_mode = (int)GetAppSettingInt("HW9N_EEG_PenColorDataXMode") + 1;

            // Centre of the vertical scale. It stays at its value across channels, and the X1 case
            // below overwrites it for every later channel.
            double sStart = settings.ScaleCentre;


            // These values are rewritten per channel further down and carry over to the next
            // channel, so each channel's clear-error span comes from the previous channel's final
            // scale.
            double ScaleMin = settings.VScaleMin;
            double ScaleMax = settings.VScaleMax;


            int gvClear = 0;
            int gvInUse = 0;



            // Memory saving depends only on the primary category and ViewTime, e.g. ECG at
            // ViewTime 20 turns it on. An EEG or Unknown primary never turns it on. The result is
            // later applied to every bound channel.
            bool MemorySaveEnable = false;

            if (settings.PrimaryChType == DTChCatType.ECG &&
                (
             mMachine.ViewTime >= 18.0
                 ))
            {
                MemorySaveEnable = true;
            }
            if (settings.PrimaryChType == DTChCatType.EMG
                &&
                (mMachine.ViewTime >= 17.95
                )
              )
            {
                MemorySaveEnable = true;
            }
            if (settings.PrimaryChType == DTChCatType.EOG && mMachine.ViewTime >= 30.0)
            {
                MemorySaveEnable = true;
            }
            if (settings.PrimaryChType == DTChCatType.ART && mMachine.ViewTime >= 15.1)
            {
                MemorySaveEnable = true;
            }
            if (settings.PrimaryChType == DTChCatType.TCO2 && mMachine.ViewTime >= 30.0)
            {
                MemorySaveEnable = true;
            }
            if (settings.PrimaryChType == DTChCatType.Breathing && mMachine.ViewTime >= 10.0)
            {
                MemorySaveEnable = true;
            }

            // Index of the last view filled. The loop stops as soon as no view is left for the
            // next channel.
            int cgv = -1;
            for (int ii = 0; ii < Channels.Count; ii++)
            {
                if (cgv + 1 >= gv.Count) break;



                DTChannel ch = Channels[ii];

                if (ch != null && ch.ch_event_target == 1)
                    continue;

                // Together with the next check, this keeps only channels whose category equals
                // PrimaryChType unless that is Unknown. For example, with ECG primary an ECG
                // channel is kept while EEG and SPO2 channels are skipped. Null channels pass
                // every filter.
                if (ch != null && ch.ch_cattype == DTChCatType.EEG && settings.PrimaryChType != DTChCatType.Unknown && settings.PrimaryChType != DTChCatType.EEG)
                {
                    continue;
                }
                if (ch != null && ch.ch_cattype != DTChCatType.EEG && settings.PrimaryChType != DTChCatType.Unknown && settings.PrimaryChType != ch.ch_cattype)
                {
                    continue;
                }
                // HiddenChannelTypes holds the category numbers as ints.
                if (ch != null && settings.HiddenChannelTypes != null && settings.HiddenChannelTypes.IndexOf((int)ch.ch_cattype) >= 0)
                {
                    continue;
                }
                int i = cgv + 1;

                cgv++;
                gv[i].Channel = ch;
                // Scale, grid and pen are set only for views with ViewCentralize at or below 0.
                // Other views keep theirs but still get the channel and data providers below.
                if (gv[i].ViewCentralize <= 0)
                {
                    if (sStart > -150000)
                    {
                        if (ch != null)
                        {


                            // Low-cut starts off for every channel. Only the 2D paths, when the
                            // HW9N_EEG_PenLowValueCutMode setting is above 0, and the X1 case turn
                            // it back on.
                            ch.LowCutEnabled = false;
                            //prepara 2D 
                            if (color_mode > 1 && ch.ch_cattype == DTChCatType.EEG)
                            {
                                ch.LowCutEnabled = false;
                                ch.data_2d_MaxSampleCount = 0;
                                // In memory 2D history, the channel keeps 30 minutes' worth of
                                // samples at its rate, and data2D_Factor is rate/8 - 1 clamped to
                                // 1..5. For example, 256 Hz gives 460800 samples and factor 5, and
                                // 16 Hz gives factor 1. Rates below 1 Hz are treated as 1 Hz, so
                                // the count is at least 1800.
                                if (mMachine.Is2DHistMemory(this.mMachine.ViewTime * 60.0))
                                {
                                    double fq = ch.Frequency;
                                    if (fq < 1.0)
                                        fq = 1;
                                    ch.data_2d_MaxSampleCount = (long)((fq * 60 * 30));
                                    int factor2 = (int)(fq / 8) - 1;

                                    if (factor2 <= 1) factor2 = 1;
                                    if (factor2 >= 5) factor2 = 5;
                                    if (GetAppSettingInt("HW9N_EEG_PenLowValueCutMode") > 0)
                                    {
                                        ch.LowCutEnabled = true;
                                    }
                                    ch.data2D_Factor = factor2;
                                    // F3A2 keeps low-cut off whatever the setting says.
                                    if (ch.name == "F3A2")
                                    {
                                        ch.LowCutEnabled = false;
                                    }
                                }
                                else if (mMachine.Is2DHistFile(this.mMachine.ViewTime * 60.0))
                                {
                                    // File 2D history keeps 45 minutes' worth of samples with a
                                    // fixed factor of 1, e.g. 256 Hz gives 691200 samples.
                                    double fq = ch.Frequency;
                                    if (fq < 1.0)
                                        fq = 1;
                                    ch.data_2d_MaxSampleCount = (long)((fq * 60 * 45));



                                    int factor2 = 1;

                                    if (factor2 <= 1) factor2 = 1;
                                    if (GetAppSettingInt("HW9N_EEG_PenLowValueCutMode") > 0)
                                    {
                                        ch.LowCutEnabled = true;
                                    }
                                    ch.data2D_Factor = factor2;
                                    if (ch.name == "F3A2")
                                    {
                                        ch.LowCutEnabled = false;
                                    }

                                }
                                else
                                {
                                    // Without 2D history the max sample count stays 0 from above,
                                    // and the factor becomes one tenth.
                                    ch.data2D_Factor = 1.0 / 10;
                                }

                                // An X1 channel whose ViewTime times 60 exceeds 3000 gets low-cut,
                                // 30 minutes of samples and colour mode 200. The shared scale is
                                // set to -0.5..0.5 centred on -0.5, which every later channel
                                // inherits.
                                if (ch.name == "X1" && this.mMachine.ViewTime * 60.0 > 15.0 * 200.0)
                                {
                                    ch.LowCutEnabled = true;
                                    ch.data_2d_MaxSampleCount = (long)(30 * ch.Frequency * 60.0);
                                    sStart = -0.5;
                                    ScaleMin = -0.5;
                                    ScaleMax = 0.5;
                                    ch.DefaultColorMode = 200;
                                }


                            }

                            ch.MemorySaveEnableSet(MemorySaveEnable);
                            gv[i].Channel = (ch);
                            gv[i].ChIndex = (ch.pos);
                            gv[i].ShowXSecList.AutoSet = ch.AutoMinWidth;
                        }
                        gv[i].VScaleVisible = (ch.AutoVScale2Enabled);
                        gv[i].VScaleAutoHideEnabled = (ch.AutoVScale2Enabled);



                        gv[i].VCorridor = new DSCorridorDouble(ch.VCorridorMin, ch.VCorridorMax);
                        gv[i].InvalidValue = ch.invalid_value;

                        // One two-hundredth of the scale span, e.g. -100..100 gives 1. Null or
                        // Unknown channels widen the margins by Ajust, 0.3 of the span, and add
                        // 0.15 of the span to clearError: for -100..100 that is 60 and 31.
                        double clearError = (ScaleMax - ScaleMin) / 200.0;

                        double Ajust = 0;
                        if (ch == null || ch.ch_cattype == DTChCatType.Unknown)
                        {
                            Ajust = (ScaleMax - ScaleMin) * 0.3;
                            clearError += (ScaleMax - ScaleMin) * 0.15;
                        }


                        if (ch != null && ch.ch_cattype == DTChCatType.EEG)
                        {



                            // The range, widened by clearError, is measured in clearError units
                            // from the centre, rounded to a tenth of a unit and converted back.
                            // With a 0 centre and -100..100 this gives -101..101.
                            double qStart = sStart;
                            double ScaleMin2 = ScaleMin - clearError;
                            double ScaleMax2 = ScaleMax + clearError;
                            ScaleMin2 = (ScaleMin2 - qStart) / clearError;
                            ScaleMax2 = (ScaleMax2 - qStart) / clearError;
                            ScaleMin2 = Math.Round(ScaleMin2, 1);
                            ScaleMax2 = Math.Round(ScaleMax2, 1);
                            ScaleMin2 = ScaleMin2 * clearError + qStart;
                            ScaleMax2 = ScaleMax2 * clearError + qStart;

                            gv[i].SetVClearError(qStart, ScaleMin2, ScaleMax2, clearError);
                        }
                        else
                        {


                            double qStart = sStart;
                            // Unknown example with a 0 centre and -100..100: -100 - 31 - 60 =
                            // -191, and -191/31 is about -6.16. That rounds to -6.2, giving -192.2
                            // (and 192.2 at the top).
                            double ScaleMin2 = ScaleMin - clearError - Ajust;
                            double ScaleMax2 = ScaleMax + clearError + Ajust;
                            ScaleMin2 = (ScaleMin2 - qStart) / clearError;
                            ScaleMax2 = (ScaleMax2 - qStart) / clearError;
                            ScaleMin2 = Math.Round(ScaleMin2, 1);
                            ScaleMax2 = Math.Round(ScaleMax2, 1);
                            ScaleMin2 = ScaleMin2 * clearError + qStart;
                            ScaleMax2 = ScaleMax2 * clearError + qStart;

                            gv[i].SetVClearError(qStart, ScaleMin2, ScaleMax2, clearError);
                        }

                        // Oxygen saturation, pulse and heart rate channels get a centre bar at 95,
                        // or at 97 when the view's scale spans more than 50, with a band of 3 in
                        // the channel's colour.
                        if (ch != null && (ch.ch_cattype == DTChCatType.SPO2 || ch.ch_cattype == DTChCatType.PL || ch.ch_cattype == DTChCatType.HeartRate))
                        {
                            gv[i].ViewCenterBarType = 1;
                            gv[i].ViewCenterBarValue = 95;
                            double theight = gv[i].VScaleMax - gv[i].VScaleMin;
                            if (theight > 50)
                                gv[i].ViewCenterBarValue = 97;
                            gv[i].ViewCenterBarDelta = 3;
                            gv[i].ViewCenterBarColor = ch.graph_color;
                        }

                        // The new scale is the centre plus or minus the channel's scale span times
                        // this percent. For example, with centre 0, a channel span of 100 and 0.5
                        // it gives -50..50; the channel's limits may then clamp it.
                        double percent = mMachine.EEG_boundDivisionPercent;

                        if (gv[i].VScaleFixSame)
                        {
                            if (ch != null)
                                ScaleMin = sStart - (ch.VScaleMax - ch.VScaleMin) * percent;
                            ScaleMax = sStart + (ch.VScaleMax - ch.VScaleMin) * percent;
                        }
                        else
                        {
                            if (ch != null)
                                ScaleMin = sStart - (ch.VScaleMax - ch.VScaleMin) * percent;
                            ScaleMax = sStart + (ch.VScaleMax - ch.VScaleMin) * percent;
                        }
                        if (ch != null)
                        {
                            ScaleMax = ch.LimitVMax ? Math.Min(ch.LimitVMaxValue, ScaleMax) : ScaleMax;
                            ScaleMin = ch.LimitVMin ? Math.Max(ch.LimitVMinValue, ScaleMin) : ScaleMin;
                        }

                        gv[i].VScaleTextFirst = (false);
                        gv[i].VScaleTextLast = (false);
                        if (ch != null)
                        {
                            // Oxygen saturation and heart rate use fixed ranges (40..110 and
                            // 60..110). They, and pulse, label the first and last scale ticks.
                            if (ch.ch_cattype == DTChCatType.SPO2)
                            {
                                ScaleMax = 110.0;
                                ScaleMin = 40.0;
                                gv[i].VScaleTextFirst = true;
                                gv[i].VScaleTextLast = true;
                            }
                            else if (ch.ch_cattype == DTChCatType.PL)
                            {
                                gv[i].VScaleTextFirst = true;
                                gv[i].VScaleTextLast = true;
                            }
                            else if (ch.ch_cattype == DTChCatType.HeartRate)
                            {
                                ScaleMax = 110.0;
                                ScaleMin = 60.0;
                                gv[i].VScaleTextFirst = true;
                                gv[i].VScaleTextLast = true;


                                // The heart-rate channel takes its VBitmap from the channel named
                                // "SpO2"; with several such channels, the last one wins.
                                DTChannel ch0 = null;
                                foreach (var ch2 in Channels)
                                {
                                    if (ch2 == null)
                                        continue;
                                    if (ch2.ch_name == "SpO2")
                                    {
                                        ch0 = ch2 as DTChannel;
                                    }
                                }
                                ch.VBitmap = (ch0.VBitmap);

                            }
                        }
                    }

                    // A view without a channel draws in white.
                    if (ch != null)
                        gv[i].Pen.Color(ch.graph_color);
                    else
                        gv[i].Pen.Color(new DSColorPen(DSColor.White));

                }




                // LineJoin and LineJoin2 carry the channel's invalid_value, bounded to at least 10
                // and at most -1000 respectively; e.g. an invalid_value of 0 gives 10 and -1000.
                DSColorPen pen = new DSColorPen(ch.graph_color, PenThickness) { LineJoin = Math.Max(ch.invalid_value, 10), LineJoin2 = Math.Min(ch.invalid_value, -1000) };
                // F3N2 and F4A1 are drawn in blue in place of their channel colour.
                if (ch != null && ch.name == "F3N2")
                {
                    pen.LineColor = DSColor.Blue;
                }
                if (ch != null && ch.name == "F4A1")
                {
                    pen.LineColor = DSColor.Blue;
                }






                // Cached providers already on the view's first data set are pointed at the new
                // channel. Old plain providers are removed, so the plain branch below adds the
                // view's only one.
                ParallelData3DProvider pd3p = gv[i].GetData2Ds(0);
                for (int j = 0; j < pd3p.DataProviders.Count; j++)
                {
                    var pd3p_sub = pd3p.DataProviders[j];
                    if (pd3p_sub is CachedChannelDataProvider2)
                    {
                        var cachedProvider = pd3p_sub as CachedChannelDataProvider2;
                        if (ch is DTChannel)
                        {
                            cachedProvider.DataChannelProvider = ch as DTChannel;
                        }
                    }
                    else if (pd3p_sub is DTChannelDataProvider)
                    {
                        DTChannelDataProvider chp = pd3p_sub as DTChannelDataProvider;
                        if (chp != null)
                        {
                            gv[i].RemIData(chp);
                        }
                    }
                }

                // A channel's GV2DCOLOR entry picks the 2D loading mode; -1 means none.
                long custom_value = -1;
                if (ch != null)
                {
                    custom_value = ch["GV2DCOLOR"];
                }


                // An oxygen saturation channel in 2D mode gets, when none is found, a provider
                // holding 30 seconds of samples at the channel's frequency. The colour operation
                // uses the scale computed above.
                if (color_mode > 1 && ch != null && ch.ch_cattype == DTChCatType.SPO2)
                {
                    DTChannelDataProvider2 DefaultDataProvider2a = (DTChannelDataProvider2)pd3p.DataProviders.FindFirst(chd => (chd is DTChannelDataProvider2) && ((chd as DTChannelDataProvider2).Type == 2));
                    if (DefaultDataProvider2a == null)
                    {
                        DefaultDataProvider2a = new DTChannelDataProvider2();
                        DefaultDataProvider2a.IDContainer = pd3p.DataProviders;

                        DefaultDataProvider2a.LoadingProgressive = (0);
                        DefaultDataProvider2a.DataChannelProvider = ch;
                        DefaultDataProvider2a.MaxSampleCount = (long)(ch.frequency * 30);
                        DefaultDataProvider2a.LoadingFactor = 1;
                        DefaultDataProvider2a.Phase = 0;
                        DefaultDataProvider2a.Type = 1;

                        DefaultDataProvider2a.Midleware = new ChannelMidleware()
                        {
                            IDParent = DefaultDataProvider2a,
                            FloatMode = false
                        };

                        gv[i].AddIData(DefaultDataProvider2a);
                    }
                    DefaultDataProvider2a.Midleware.AddOpGV2DColor_V1(pen.LineColor, ScaleMin, ScaleMax, color_mode);
                }
                else
                if (color_mode > 1)
                {
                    //cor2d
                    DTChannelDataProvider2 DefaultDataProvider2a = (DTChannelDataProvider2)pd3p.DataProviders.FindFirst(chd => (chd is DTChannelDataProvider2) && ((chd as DTChannelDataProvider2).Type == 1));
                    if (DefaultDataProvider2a == null)
                    {
                        DefaultDataProvider2a = new DTChannelDataProvider2();
                        DefaultDataProvider2a.IDContainer = pd3p.DataProviders;

                        // A GV2DCOLOR value of 0..999 sets LoadingProgressive to that value and
                        // Type to one more, e.g. 2 gives Type 3. Any other value gives
                        // LoadingProgressive 0 and Type 1. Both subscribe
                        // mMachine.data2D_OnLoadProgressive to the provider's parent.
                        if (custom_value >= 0 && custom_value < 1000)
                        {

                            DefaultDataProvider2a.LoadingProgressive = (int)custom_value;
                            DefaultDataProvider2a.DataChannelProvider = ch;
                            DefaultDataProvider2a.MaxSampleCount = (long)ch.data_2d_MaxSampleCount;
                            DefaultDataProvider2a.LoadingFactor = ch.data2D_Factor;
                            DefaultDataProvider2a.Phase = mMachine.EEG_count_time_offset;
                            DefaultDataProvider2a.Type = (int)custom_value + 1;
                            DefaultDataProvider2a.IDParent.OnLoadProgressive += mMachine.data2D_OnLoadProgressive;
                            DefaultDataProvider2a.Midleware = new ChannelMidleware()
                            {
                                IDParent = DefaultDataProvider2a,
                                FloatMode = false
                            };
                            gv[i].AddIData(DefaultDataProvider2a);
                        }
                        else
                        {

                            DefaultDataProvider2a.LoadingProgressive = (0);
                            DefaultDataProvider2a.DataChannelProvider = ch;
                            DefaultDataProvider2a.MaxSampleCount = (long)ch.data_2d_MaxSampleCount;
                            DefaultDataProvider2a.LoadingFactor = ch.data2D_Factor;
                            DefaultDataProvider2a.Phase = mMachine.EEG_count_time_offset;
                            DefaultDataProvider2a.Type = 1;
                            DefaultDataProvider2a.IDParent.OnLoadProgressive += mMachine.data2D_OnLoadProgressive;
                            DefaultDataProvider2a.Midleware = new ChannelMidleware()
                            {
                                IDParent = DefaultDataProvider2a,
                                FloatMode = false
                            };
                            gv[i].AddIData(DefaultDataProvider2a);
                        }
                    }
                    DefaultDataProvider2a.Midleware.AddOpGV2DColor_V1(pen.LineColor, ScaleMin, ScaleMax, color_mode);


                }
                else
                {
                    // Without 2D colour, a new plain provider draws the channel with the pen,
                    // between ChColorSecMin and ChColorSecMax on the x axis and the current scale
                    // on the y axis.
                    DTChannelDataProvider dataProvider = new DTChannelDataProvider();
                    dataProvider.DataChannel = ch;
                    dataProvider.ShowXSecMin = (mMachine.ChColorSecMin);
                    dataProvider.ShowXSecMax = (mMachine.ChColorSecMax);
                    dataProvider.ShowYValueMin = (ScaleMin);
                    dataProvider.ShowYValueMax = (ScaleMax);
                    dataProvider.Pen = (pen);
                    gv[i].AddIData(dataProvider);

                }

                gvInUse++;
                if (ii % 10 == 0)
                {

                    // On every tenth source channel (ii 0, 10, ...) the method yields with a 1 ms
                    // delay and clears the figures of all views after i. Setting cgv to gv.Count
                    // then stops the channel loop at its next bound check.
                    await Task.Delay(1);

                    cgv = gv.Count;
                    for (int j0 = i + 1; j0 < gv.Count; j0++)
                    {
                        gv[j0].FigClear();
                        gvClear++;
                    }

                }
            }

            gvInUse = cgv + 1;

            // Mode 0 stacks the views in a 2000-unit height split into ten rows of 200, using
            // integer division. With 10 or more views, each row is 2000/(count+2) high, trimmed by
            // 3 when the scale is fixed visible, e.g. 12 views give 142 - 3 = 139. Fewer views are
            // pushed to the bottom: 4 views start at row 6, so view 0's top is 22 + 1200 - 3 =
            // 1219.
            if (OneGVViewMode == 0)
            {
                if (gvInUse >= 10)
                {

                    for (int i = gvInUse - 1; i >= 0; i--)
                    {
                        gv[i].Location = new DSCoord(0, i * 2000 / (10) - 4, gv[i].Location.Width, 2000 / (gvInUse + 2) - 3);
                        if (gv[i].VScaleVisible && !gv[i].VScaleAutoHideEnabled)
                        {
                            gv[i].Location = new DSCoord(0, i * 2000 / (10) - 4, gv[i].Location.Width, 2000 / (gvInUse + 2) - 3);
                        }
                        else
                        {
                            gv[i].Location = new DSCoord(0, i * 2000 / (10) - 1, gv[i].Location.Width, 2000 / (gvInUse + 2));
                        }
                    }
                }
                else
                {
                    for (int i = gvInUse - 1; i >= 0; i--)
                    {
                        int c00 = 10 - gvInUse;
                        gv[i].Location = new DSCoord(0, 22 + (i + c00) * 2000 / 10 - 3, gv[i].Location.Width, 2000 / 10);
                    }
                }
                // Views in use are reset to no category filter and a one-tenth default height.
                for (int i = 0; i < gvInUse; i++)
                {
                    gv[i].ViewCatFilter = 0;
                    gv[i].ChLocDefaultvSice = (1.0 / 10);
                }
            }



            // Modes 2 and 3, and skin 10 under the stated conditions, give each view ten divided
            // by the view count rows of height, e.g. 3 views get 3 rows each and skin 10 gets 1.
            // The one-row slot is kept in mViewLocation, and figures and data are cleared.
            if (OneGVViewMode == 2 || OneGVViewMode == 3 || (settings.SkinIndex == 10 && (OneGVViewMode == 0 || settings.CheckIfEmpty == false)))
            {
                int factor = 10 / gvInUse;
                if (settings.SkinIndex == 10)
                    factor = 1;


                for (int i = gvInUse - 1; i >= 0; i--)
                {
                    gv[i].mViewLocation = new DSCoord(0, i * 2000 / 10, 2000, 2000 / 10);
                    gv[i].Location = new DSCoord(0, i * 2000 / 10, 2000, 2000 * factor / 10 - 2);
                    gv[i].ChLocDefaultvSice = ((double)factor / 10);
                    if (settings.CheckIfEmpty == false)
                    {
                        gv[i].FigClear();
                        gv[i].DataClear(false);
                    }
                    else
                    {
                        // Since the loop runs from the last view down, each earlier view's
                        // ChannelColor is replaced with its successor's colour at alpha 70 before
                        // its own turn.
                        if (i >= 1)
                            gv[i - 1].ChannelColor = new DSColorPen(gv[i].ChannelColor.LineColor.Alpha(70));

                        gv[i].ViewCatFilter = 1;

                        gv[i].FigClear();
                        gv[i].DataClear(false);
                    }
                }

                if (settings.CheckIfEmpty == false)
                {
                    // Clears the views from gvInUse up to the tenth, e.g. 4 in use clears gv[4]
                    // through gv[9].
                    for (int i = 1; i <= (10 - gvInUse); i++)
                    {
                        gv[gvInUse + i - 1].FigClear();
                        gv[gvInUse + i - 1].DataClear(false);
                    }
                }
            }

            return (gvClear, gvInUse);
        }

    }
}
