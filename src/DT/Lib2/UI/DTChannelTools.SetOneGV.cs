/*
 * Spreads a list of channels over a set of graph controls, builds one plotted model per channel
 * through SetGVChannelData, and then fixes each graph's vertical and horizontal view. The first
 * loop picks a graph for each channel according to OneGVViewMode and records value ranges as it
 * goes: a global range for the primary channel category, a per-graph range in scaled units (the 21
 * arrays) and a per-graph range in raw data units (the 22 arrays). Each range is widened or
 * narrowed towards the VScaleMin/VScaleMax limits from the settings. The second phase uses those
 * ranges in one of two ways. In modes above zero it stacks or overlays the models on each graph by
 * writing offset scales and view extents. Otherwise, when VScaleFixSame is set, it gives the
 * global range to the first 1D model of every graph. The method also reads shared instance state
 * (color_mode, sStart, sView, MemorySaveEnable, VScaleFixSame) and writes PrimaryChType back into
 * the settings object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using GALRALIX.Base;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Event;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.UI
{
    public partial class DTChannelTools : GALRALIX.DT.Lib2.Base.DTObjectBase
    {
        /// <summary>
        /// The per-graph arrays below have 60 slots indexed by gvIndex. The first tuple element is
        /// the number of channels that reached the end of the loop body, and the second is the
        /// number of graphs used. A null settings argument is replaced by a default
        /// SetGVChannelsSettings instance.
        /// </summary>
        public async Task<(int camIndex, int gvIndex)> SetGVChannelsX(IList<DSGVCtrl> gv, List<DTChannel> Channels, DTChannelMarkers chMarkers, SetGVChannelsSettings settings = null)
        {
            // Null channels, null graphs or an empty graph list return (0, 0) before any graph is
            // touched.
            if (Channels == null || gv == null || gv.Count <= 0) return (0, 0);
            if (settings == null) settings = new SetGVChannelsSettings();
            // Grouping below starts a new graph whenever ch_cattype changes from one channel to
            // the next, so the order returned by SortChannels decides which channels share a
            // graph.
            if (OneGVViewMode == 21 || OneGVViewMode == 22) Channels = SortChannels(Channels); // Sort Channels
            int count = Channels.Count;
            double vScaleMin = settings.VScaleMin;
            double vScaleMax = settings.VScaleMax;
            // In mode 21 the maximum span is divided by three, for example VScaleMax 300 becomes
            // 100.
            if (vScaleMax > 0 && OneGVViewMode == 21) vScaleMax = vScaleMax / 3;
            int chCount = 0, gvIndex = 0, k = 0;
            // Min starts at MaxValue and Max at MinValue so the first contributing channel
            // replaces both; if Min is still greater than Max later, nothing contributed and the
            // range is reset to 0..0.
            double Max = double.MinValue, Min = double.MaxValue, VRange = 0;
            // Max21/Min21/VRange21 hold each graph's range after the channel's step and start are
            // applied, while Max22/Min22/VRange22 hold the same graph's range in raw data units.
            double[] Max21 = new double[60];
            for (int i = 0; i < Max21.Length; i++) Max21[i] = double.MinValue;
            double[] Min21 = new double[60];
            for (int i = 0; i < Min21.Length; i++) Min21[i] = double.MaxValue;
            double[] VRange21 = new double[60];
            double[] Max22 = new double[60];
            for (int i = 0; i < Max22.Length; i++) Max22[i] = double.MinValue;
            double[] Min22 = new double[60];
            for (int i = 0; i < Min22.Length; i++) Min22[i] = double.MaxValue;
            double[] VRange22 = new double[60];
            // Counts the models on each graph that came back with data; it is also passed to
            // SetGVChannelData for the graph being filled.
            int[] numModels21 = new int[60];
            // M1 works as "no category seen yet", so the first category change does not advance
            // gvIndex; categories A, A, B put the two A channels on graph 0 and B on graph 1.
            DTChCatType lastCatType = DTChCatType.M1;
            for (int i = 0; i < count; i++)
            {
                // Stops once every graph has been used; any remaining channels are not counted.
                if (gvIndex >= gv.Count) break;
                DTChannel ch = Channels[i];
                // Null channels are skipped, and so are empty ones when CheckIfEmpty is set.
                if (ch == null || (ch.Size <= 0 && settings.CheckIfEmpty)) continue;
                if (ch.view_type == 3 || ch.view_type == 4 || ch.view_type == 6) continue;
                if (settings != null && settings.HiddenChannelTypes != null)
                {   // Hidden Channel Test
                    // Any channel whose ChannelType appears in HiddenChannelTypes is left out
                    // completely and is not counted.
                    if (settings.HiddenChannelTypes.IndexOf(ch.ChannelType) >= 0) continue;
                }
                DSGVCtrl gv1 = null;
                if (OneGVViewMode == 21 || OneGVViewMode == 22)
                {
                    // A new category moves to the next graph and resets k, so the next channel
                    // clears that graph's model list.
                    if (ch.ch_cattype != lastCatType)
                    {
                        if (lastCatType != DTChCatType.M1) gvIndex++;
                        if (gvIndex >= gv.Count) break;
                        k = 0;
                        lastCatType = ch.ch_cattype;
                    }
                    gv1 = gv?[gvIndex];
                    if (gv1?.GV == null) continue;
                    // k counts channels already placed on the current graph; on the first one the
                    // old models are cleared and the channel is stored in GV.ch, which the
                    // single-model branch after the loop reads back.
                    if (k == 0)
                    {
                        if (gv1.GV.ModelList != null) gv1.GV.ModelList.Clear();
                        gv1.GV.ch = ch;
                    }
                }
                else if (OneGVViewMode == 1 || OneGVViewMode == 2)
                {
                    // Modes 1 and 2 put every channel on the first graph; k is never reset here,
                    // so that graph's model list is cleared only once.
                    gv1 = gv?[0];
                    if (gv1?.GV == null) continue;
                    if (k == 0)
                    {
                        if (gv1.GV.ModelList != null) gv1.GV.ModelList.Clear();
                        gv1.GV.ch = ch;
                    }
                }
                else
                {
                    // Each channel gets its own graph, and gvIndex is advanced right after the
                    // pick, so at the end of the loop it equals the number of graphs filled.
                    k = 0;
                    gv1 = gv[gvIndex];
                    if (gv1?.GV == null) continue;
                    gvIndex++;
                    gv1.GV.nbChModels = 0;
                }
                // A null model, or a model with null Data, means the channel adds no model count
                // and no range below.
                DSGVModel model = await SetGVChannelData(ch, null, gv1, color_mode, sStart, sView, MemorySaveEnable, OneGVViewMode > 0, settings.CheckIfEmpty, settings.SkinIndex, numModels21[gvIndex], 0);
                DSGVModelData data = model?.Data;
                if (data != null)
                {
                    if (OneGVViewMode > 0) numModels21[gvIndex]++;
                    else gv1.GV.nbChModels = 1;
                }
                if (OneGVViewMode > 0 && model != null) model.ch = ch;
                // When the caller gave no primary category, the first processed channel's category
                // becomes primary; the value is written into the settings object, so the caller
                // sees it afterwards.
                if (settings.PrimaryChType <= 0) settings.PrimaryChType = ch.ch_cattype;
                // The global range uses only primary-category channels, but in modes 21 and 22
                // every channel with data also feeds its graph's per-graph ranges.
                if (data != null && (settings.PrimaryChType == ch.ch_cattype || OneGVViewMode == 21 || OneGVViewMode == 22))
                {
                    // DataTheSameValue stays at MinValue unless the data is constant; constant
                    // channels add nothing to the ranges here.
                    if (data.DataTheSameValue == double.MinValue)
                    {
                        // For 2D data the vertical extent is the row axis from 0 to DataYSize; for
                        // example DataYSize 64, YStep 0.5 and YStart 10 give Min 10, Max 42 and
                        // VRange 32.
                        if (data is DSGVModelData2D)
                        {
                            DSGVModelData2D moddata = (DSGVModelData2D)data;
                            if (settings.PrimaryChType == ch.ch_cattype)
                            {
                                if (Min > 0 * ch.YStep + ch.YStart) Min = 0 * ch.YStep + ch.YStart;
                                if (Max < moddata.DataYSize * ch.YStep + ch.YStart) Max = moddata.DataYSize * ch.YStep + ch.YStart;
                                if (VRange < moddata.DataYSize * ch.YStep) VRange = moddata.DataYSize * ch.YStep;
                            }
                            if (OneGVViewMode > 0)
                            {
                                if (Min21[gvIndex] > 0 * ch.YStep + ch.YStart) Min21[gvIndex] = 0 * ch.YStep + ch.YStart;
                                if (Max21[gvIndex] < moddata.DataYSize * ch.YStep + ch.YStart) Max21[gvIndex] = moddata.DataYSize * ch.YStep + ch.YStart;
                                if (VRange21[gvIndex] < moddata.DataYSize * ch.YStep) VRange21[gvIndex] = moddata.DataYSize * ch.YStep;
                                // The raw per-graph range for 2D data is simply rows 0..DataYSize.
                                if (Min22[gvIndex] > 0) Min22[gvIndex] = 0;
                                if (Max22[gvIndex] < moddata.DataYSize) Max22[gvIndex] = moddata.DataYSize;
                                if (VRange22[gvIndex] < moddata.DataYSize) VRange22[gvIndex] = moddata.DataYSize;
                            }
                        }
                        else if (data is DSGVModelData3D)
                        {
                            // 3D data uses the same row-based extent as 2D.
                            DSGVModelData3D moddata = (DSGVModelData3D)data;
                            if (settings.PrimaryChType == ch.ch_cattype)
                            {
                                if (Min > 0 * ch.YStep + ch.YStart) Min = 0 * ch.YStep + ch.YStart;
                                if (Max < moddata.DataYSize * ch.YStep + ch.YStart) Max = moddata.DataYSize * ch.YStep + ch.YStart;
                                if (VRange < moddata.DataYSize * ch.YStep) VRange = moddata.DataYSize * ch.YStep;
                            }
                            if (OneGVViewMode > 0)
                            {
                                if (Min21[gvIndex] > 0 * ch.YStep + ch.YStart) Min21[gvIndex] = 0 * ch.YStep + ch.YStart;
                                if (Max21[gvIndex] < moddata.DataYSize * ch.YStep + ch.YStart) Max21[gvIndex] = moddata.DataYSize * ch.YStep + ch.YStart;
                                if (VRange21[gvIndex] < moddata.DataYSize * ch.YStep) VRange21[gvIndex] = moddata.DataYSize * ch.YStep;
                                if (Min22[gvIndex] > 0) Min22[gvIndex] = 0;
                                if (Max22[gvIndex] < moddata.DataYSize) Max22[gvIndex] = moddata.DataYSize;
                                if (VRange22[gvIndex] < moddata.DataYSize) VRange22[gvIndex] = moddata.DataYSize;
                            }
                        }
                        else
                        {
                            // For 1D data the value range is scaled by VStep and VStart; for
                            // example Min -2, Max 6, VStep 0.1 and VStart 1 give 0.8..1.6 with
                            // VRange 0.8.
                            if (settings.PrimaryChType == ch.ch_cattype)
                            {
                                if (Min > data.Min * ch.VStep + ch.VStart) Min = data.Min * ch.VStep + ch.VStart;
                                if (Max < data.Max * ch.VStep + ch.VStart) Max = data.Max * ch.VStep + ch.VStart;
                                if (VRange < data.Max * ch.VStep - data.Min * ch.VStep) VRange = data.Max * ch.VStep - data.Min * ch.VStep;
                            }
                            if (OneGVViewMode > 0)
                            {
                                if (Min21[gvIndex] > data.Min * ch.VStep + ch.VStart) Min21[gvIndex] = data.Min * ch.VStep + ch.VStart;
                                if (Max21[gvIndex] < data.Max * ch.VStep + ch.VStart) Max21[gvIndex] = data.Max * ch.VStep + ch.VStart;
                                if (VRange21[gvIndex] < data.Max * ch.VStep - data.Min * ch.VStep) VRange21[gvIndex] = data.Max * ch.VStep - data.Min * ch.VStep;
                                if (Min22[gvIndex] > data.Min) Min22[gvIndex] = data.Min;
                                if (Max22[gvIndex] < data.Max) Max22[gvIndex] = data.Max;
                                if (VRange22[gvIndex] < data.Max - data.Min) VRange22[gvIndex] = data.Max - data.Min;
                            }
                        }
                    }
                    // The clamp runs after every primary channel, so later channels extend a range
                    // that may already have been widened or narrowed.
                    if (settings.PrimaryChType == ch.ch_cattype && Min <= Max)
                    {
                        if (vScaleMin > 0 || vScaleMax > 0)
                        {
                            double vrange = Max - Min;
                            // A span narrower than VScaleMin is widened evenly on both sides; Min
                            // 0, Max 2 and VScaleMin 10 give a margin of 4 and a range of -4..6.
                            if (vScaleMin > 0 && vrange < vScaleMin)
                            {
                                double mrg = (vScaleMin - vrange) / 2;
                                Min -= mrg; Max += mrg;
                            }
                            else if (vScaleMax > 0 && vrange > vScaleMax)
                            {
                                // A span wider than VScaleMax is cut to exactly VScaleMax; Min 0,
                                // Max 500 and VScaleMax 100 give 200..300, or 0..100 when
                                // ScaleCentre is 50.
                                double mrg = (vrange - vScaleMax) / 2;
                                if (settings.ScaleCentre != double.MinValue)
                                {
                                    Min = settings.ScaleCentre - vScaleMax / 2;
                                    Max = settings.ScaleCentre + vScaleMax / 2;
                                }
                                else
                                {
                                    Min += mrg; Max -= mrg;
                                }
                            }
                        }
                    }
                    // Per-graph ranges are clamped only when the current data belongs to the
                    // primary category.
                    if (OneGVViewMode > 0 && (int)settings.PrimaryChType == (int)data.ChCatType)
                    {
                        if (Min21[gvIndex] <= Max21[gvIndex] && (int)settings.PrimaryChType == (int)data.ChCatType)
                        {
                            if (vScaleMin > 0 || vScaleMax > 0)
                            {
                                // Uses the same widen or narrow arithmetic as the global range,
                                // applied to the scaled per-graph range.
                                double vrange21 = Max21[gvIndex] - Min21[gvIndex];
                                if (vScaleMin > 0 && vrange21 < vScaleMin)
                                {
                                    double mrg = (vScaleMin - vrange21) / 2;
                                    Min21[gvIndex] -= mrg; Max21[gvIndex] += mrg;
                                }
                                else if (vScaleMax > 0 && vrange21 > vScaleMax)
                                {
                                    double mrg = (vrange21 - vScaleMax) / 2;
                                    if (settings.ScaleCentre != double.MinValue)
                                    {
                                        Min21[gvIndex] = settings.ScaleCentre - vScaleMax / 2;
                                        Max21[gvIndex] = settings.ScaleCentre + vScaleMax / 2;
                                    }
                                    else
                                    {
                                        Min21[gvIndex] += mrg; Max21[gvIndex] -= mrg;
                                    }
                                }
                            }
                        }
                        if (Min22[gvIndex] <= Max22[gvIndex] && (int)settings.PrimaryChType == (int)data.ChCatType)
                        {
                            if (vScaleMin > 0 || vScaleMax > 0)
                            {
                                // The raw span is turned into scaled units with RScale.VScale for
                                // the comparison, and the margin is divided by VScale so
                                // Min22/Max22 stay raw; raw 0..100 with VScale 0.5 and VScaleMax
                                // 20 gives a margin of 30 and a range of 30..70.
                                double vrange22 = (Max22[gvIndex] - Min22[gvIndex]) * data.RScale.VScale;
                                if (vScaleMin > 0 && vrange22 < vScaleMin)
                                {
                                    double mrg = (vScaleMin - vrange22) / (2 * data.RScale.VScale);
                                    Min22[gvIndex] -= mrg; Max22[gvIndex] += mrg;
                                }
                                else if (vScaleMax > 0 && vrange22 > vScaleMax)
                                {
                                    double mrg = (vrange22 - vScaleMax) / (2 * data.RScale.VScale);
                                    if (settings.ScaleCentre != double.MinValue)
                                    {
                                        // Inverts scaled = raw * VScale + V so the raw window is
                                        // centred on ScaleCentre.
                                        Min22[gvIndex] = (settings.ScaleCentre - vScaleMax / 2 - data.RScale.V) / data.RScale.VScale;
                                        Max22[gvIndex] = (settings.ScaleCentre + vScaleMax / 2 - data.RScale.V) / data.RScale.VScale;
                                    }
                                    else
                                    {
                                        Min22[gvIndex] += mrg; Max22[gvIndex] -= mrg;
                                    }
                                    // On a graph's first channel, the data's own Min/Max are also
                                    // clipped into the narrowed raw window.
                                    if (k == 0)
                                    {
                                        if (data.Min < Min22[gvIndex]) data.Min = Min22[gvIndex];
                                        if (data.Max > Max22[gvIndex]) data.Max = Max22[gvIndex];
                                    }
                                }
                            }
                        }
                    }
                }
                if (OneGVViewMode > 0 && model != null)
                {
                    // An empty channel name falls back to the name GetChannelName builds from the
                    // category and ch_type1.
                    if (ch.name != null && ch.name != "") model.Text = ch.name;
                    else model.Text = GetDTUtils().GetChannelName(ch.ch_cattype, (long)ch.ch_type1);
                }
                gv1.ScrollBarH.Step = -1; gv1.ScrollBarH.Step1 = -1; gv1.ScrollBarH.Step2 = -1;
                gv1.ScrollBarV.Step = -1; gv1.ScrollBarV.Step1 = -1; gv1.ScrollBarV.Step2 = -1;
                // Checks gv1 for null only here, after gv1 has already been dereferenced on the
                // lines above.
                if (gv1 != null && gv1.GV != null && gv1.GV.GVCursor != null) gv1.GV.GVCursor.Value.XSize = 0;
                gv1.Enabled = true;
                gv1.Visible = true;
                // Markers are set per channel only when OneGVViewMode is 0 or below and the
                // category is not Breathing, RR or RR1; in the other modes markers are set per
                // model after the loop.
                if (chMarkers != null && ch.ch_cattype != DTChCatType.Breathing && ch.ch_cattype != DTChCatType.RR && ch.ch_cattype != DTChCatType.RR1 && OneGVViewMode <= 0)
                {
                    await SetGVMarkers(gv1, null, chMarkers, 1, gv1.GV.View.XMin * ch.XStep, ch.XStep, ch.XStep, ch.ch_cattype, ch.ch_type1, settings.markers_view_mode, model, true, true, true, settings.SkinIndex);
                }
                // Both counters move for every channel that reaches this point, even when
                // SetGVChannelData returned no model.
                k++;
                chCount++;
            }
            // In modes above zero gvIndex still points at the last graph used, so it is raised by
            // one to make it a count: three categories fill graphs 0 to 2 and give 3, and modes 1
            // and 2 give 1.
            if (OneGVViewMode > 0 && chCount > 0 && gvIndex < gv.Count) gvIndex++;
            // The final layout runs when more than one graph was filled, or in any mode above
            // zero.
            if (gvIndex > 1 || OneGVViewMode > 0)
            {
                if (Min > Max) { Min = 0; Max = 0; }
                if (OneGVViewMode > 0)
                {
                    for (int i = 0; i < gvIndex; i++)
                    {
                        if (Min21[i] > Max21[i]) { Min21[i] = 0; Max21[i] = 0; }
                        if (Min22[i] > Max22[i]) { Min22[i] = 0; Max22[i] = 0; }
                        // Snapshot of this graph's scaled range (vr1 max, vr2 min, vr3 span) and
                        // raw range (vr4 max, vr5 min, vr6 span) used by the layout below.
                        double vr1 = Max21[i], vr2 = Min21[i], vr3 = VRange21[i], vr4 = Max22[i], vr5 = Min22[i], vr6 = VRange22[i];
                        int n = numModels21[i];
                        DSGVCtrl gv1 = gv?[i];
                        if (gv1?.GV == null) continue;
                        gv1.GV.nbChModels = n;
                        // A graph with one model or none gets no stacking; only a first model of
                        // the 1D kind has its markers refreshed.
                        if (n <= 1)
                        {
                            if (gv1.GV.ch == null) continue;
                            DTChannel ch = (DTChannel)gv1.GV.ch;
                            if (gv1.GV.ModelList == null) continue;
                            if (gv1.GV.ModelList.Count <= 0 || gv1.GV.ModelList[0] == null || !(gv1.GV.ModelList[0] is DSGVModel1D)) continue;
                            DSGVModel mod = gv1.GV.ModelList[0];
                            DSGVModelData1D data = (DSGVModelData1D)((DSGVModel1D)mod).Data;
                            await SetGVMarkers(gv1, null, chMarkers, 1, gv1.GV.View.XMin * ch.XStep, ch.XStep, ch.XStep, ch.ch_cattype, ch.ch_type1, settings.markers_view_mode, mod, true, true, true, settings.SkinIndex);
                        }
                        else
                        {   // 여러 채널을 같은 그래프에 표시하는 곳
                            // The graph title is cleared so each model can draw its own title, and
                            // the Y label count is set to zero except in modes 2 and 22.
                            if (OneGVViewMode != 2 && OneGVViewMode != 22) gv1.GV.YLabelNumber = 0;
                            gv1.Text = ""; gv1.ShowTitleMode = 0;
                            // height adds up the raw heights of the stacked models and becomes the
                            // view height, height2 adds up their scaled heights, voff keeps the
                            // first model's centre, and heighto keeps the previous model's height.
                            double voff = 0, height = 0, heighto = 0;
                            double off2 = 0, height2 = 0;
                            int j1 = 0;
                            for (int m = 0; m < gv1.GV.ModelList.Count; m++)
                            {
                                if (gv1?.GV?.ModelList?[m] == null || gv1.GV.ModelList[m] == null) continue;
                                DSGVModel model = gv1.GV.ModelList[m];
                                DSGVModelData data = model?.Data;
                                if (data == null) continue;
                                if ((model.Text ?? "") == "") model.Text = GetDTUtils().GetChannelName((DTChCatType) data.ChCatType, (int) data.ChType1);
                                model.ShowTitleMode = 1;
                                model.TitleFont = gv1.GV.Font;
                                model.TitleColor = DSColor.Black;
                                if (settings.SkinIndex == 2) model.TitleColor = DSColor.White;
                                // v1..v2 is the model's raw value range; constant data collapses
                                // to its single value, or, with ScaleCentre set, to a window of
                                // vr6/4 either side of the centre, converted back to raw units.
                                double v1 = data.Min, v2 = data.Max;
                                if (data.DataTheSameValue != double.MinValue)
                                {
                                    v1 = data.DataTheSameValue; v2 = data.DataTheSameValue;
                                    if (settings.ScaleCentre != double.MinValue)
                                    {
                                        v1 = (settings.ScaleCentre - vr6 / 4 - data.RScale.V) / data.RScale.VScale;
                                        v2 = (settings.ScaleCentre + vr6 / 4 - data.RScale.V) / data.RScale.VScale;
                                    }
                                }
                                // Applies the same raw-unit clamp as the per-graph code in the
                                // first loop, but to this model's own range.
                                if (v1 <= v2 && (int)settings.PrimaryChType == (int)data.ChCatType)
                                {
                                    if (vScaleMin > 0 || vScaleMax > 0)
                                    {
                                        double vrange = (v2 - v1) * data.RScale.VScale;
                                        if (vScaleMin > 0 && vrange < vScaleMin)
                                        {
                                            double mrg = (vScaleMin - vrange) / (2 * data.RScale.VScale);
                                            v1 -= mrg; v2 += mrg;
                                        }
                                        else if (vScaleMax > 0 && vrange > vScaleMax)
                                        {
                                            double mrg = (vrange - vScaleMax)/ (2 * data.RScale.VScale) ;
                                            if (settings.ScaleCentre != double.MinValue)
                                            {
                                                v1 = (settings.ScaleCentre - vScaleMax / 2 - data.RScale.V) / data.RScale.VScale;
                                                v2 = (settings.ScaleCentre + vScaleMax / 2 - data.RScale.V) / data.RScale.VScale;
                                            }
                                            else
                                            {
                                                v1 += mrg; v2 -= mrg;
                                            }
                                        }
                                    }
                                }
                                // x1/x2 are the scaled ends of the range, oo1/oo2 keep the model's
                                // own raw range before any substitution below, and oov2 is its
                                // vertical scale factor, which stays 1 unless the model is a
                                // dependent channel.
                                double x1 = v1 * data.RScale.VScale + data.RScale.V, x2 = v2 * data.RScale.VScale + data.RScale.V, x1o = x1, x2o = x2;
                                double oo1 = v1, oo2 = v2, oov2 = 1;
                                // 2D and 3D models use rows 0..DataYSize on the Y scale instead of
                                // the value range.
                                if (data is DSGVModelData2D)
                                {
                                    DSGVModelData2D data2 = (DSGVModelData2D)data;
                                    x1 = 0 * data.RScale.YScale + data.RScale.Y; x2 = data2.DataYSize * data.RScale.YScale + data.RScale.Y;
                                    v1 = 0; v2 = data2.DataYSize;
                                    x1o = x1; x2o = x2; oo1 = v1; oo2 = v2;
                                }
                                if (data is DSGVModelData3D)
                                {
                                    DSGVModelData3D data2 = (DSGVModelData3D)data;
                                    x1 = 0 * data.RScale.YScale + data.RScale.Y; x2 = data2.DataYSize * data.RScale.YScale + data.RScale.Y;
                                    v1 = 0; v2 = data2.DataYSize;
                                    x1o = x1; x2o = x2; oo1 = v1; oo2 = v2;
                                }
                                // A non-primary model outside modes 21 and 22 takes the graph's
                                // shared range, and oov2 stretches it to that height; its own
                                // range 0..10 against a shared 0..50 gives oov2 = 5.
                                if ((int)settings.PrimaryChType != (int)data.ChCatType && OneGVViewMode != 21 && OneGVViewMode != 22)
                                {   // Dependent Channel Vertical Scale Unified
                                    if ((v2 - v1) != 0 && (vr4 - vr5) != 0) oov2 = (vr4 - vr5) / (v2 - v1);
                                    x1 = vr2; x2 = vr1;
                                    v1 = vr5; v2 = vr4;
                                }
                                // The first model's XScale becomes the reference; a later
                                // dependent model with XScale 250 against a reference of 500 gets
                                // an offset XScale of 0.5.
                                if (j1 == 0) off2 = data.RScale.XScale;
                                else if ((int)settings.PrimaryChType != (int)data.ChCatType && OneGVViewMode != 21 && OneGVViewMode != 22)
                                {
                                    data.OScale.XScale = data.RScale.XScale / off2;
                                }
                                double height_d = x2 - x1, height2_d = v2 - v1, height2o = oo2 - oo1;
                                // A zero height falls back to a third of the graph's span, so each
                                // model still takes up some vertical space.
                                if (height_d == 0) height_d = vr3 / 3;
                                if (height2_d == 0) height2_d = vr6 / 3;
                                double height2_c = height2_d;
                                double voff0 = 0;
                                // Modes other than 2 and 22 stack the models one under another;
                                // modes 2 and 22 overlay them and keep only the tallest height.
                                if (OneGVViewMode != 2 && OneGVViewMode != 22)
                                {
                                    model.TitleYPosition = oo1 + height2o / 2;
                                    if (VScaleFixSame && (int)settings.PrimaryChType == (int)data.ChCatType || OneGVViewMode == 21)
                                    {
                                        height_d = vr1 - vr2;
                                        height2_d = vr4 - vr5;
                                        model.TitleYPosition = vr5 + height2_d / 2;
                                    }
                                    // Each model is shifted down by the height already stacked;
                                    // later models are also aligned against the first model's
                                    // centre, scaled by oov2, and corrected by half the change in
                                    // height from the previous model.
                                    voff0 = -height;
                                    if (j1 == 0) voff = oo1 + height2o / 2;
                                    else
                                    {
                                        voff0 = voff0 + voff - (oo1 + height2o / 2) * oov2;
                                        voff0 -= (height2_d - heighto) / 2;
                                    }
                                    // When VScaleFixSame is set for a primary-category model, or
                                    // the mode is 21, models are packed at their exact height;
                                    // otherwise each takes 1.2 times its height, so two models 10
                                    // high take 24 instead of 20.
                                    if (VScaleFixSame && (int)settings.PrimaryChType == (int)data.ChCatType || OneGVViewMode == 21)
                                    {
                                        voff0 = voff0 - (vr4 - vr5 - height2_c) / 2;
                                        height2 += height_d * 1;
                                        height += height2_d * 1;
                                    }
                                    else
                                    {
                                        height2 += height_d * 1.2;
                                        height += height2_d * 1.2;
                                    }
                                }
                                else
                                {
                                    // In overlay mode the height becomes the tallest model, with a
                                    // 1.2 margin unless VScaleFixSame applies.
                                    if (VScaleFixSame && ((int)settings.PrimaryChType == (int)data.ChCatType || OneGVViewMode == 22))
                                    {
                                        if (height < height2_d * 1) height = height2_d * 1;
                                    }
                                    else
                                    {
                                        if (height < height2_d * 1.2) height = height2_d * 1.2;
                                    }
                                }
                                // 2D and 3D models receive the offset on the Y axis and 1D models
                                // on the V axis; OScale2 is copied only after these values are
                                // written.
                                if (data is DSGVModelData2D || data is DSGVModelData3D)
                                {
                                    data.OScale.Y = voff0;
                                    data.OScale.YScale = oov2;
                                    data.OScale.YMin = oo1;
                                    data.OScale.YMax = data.OScale.YMin + height2o;
                                }
                                else
                                {
                                    data.OScale.V = voff0;
                                    data.OScale.VScale = oov2;
                                    data.OScale.VMin = oo1;
                                    data.OScale.VMax = data.OScale.VMin + height2o;
                                }
                                data.OScale2 = (GALRALIX.Lib.Drawing.DSScaleCube)data.OScale.Copy();
                                // Only the first model gets true for the two flags that depend on
                                // j1; every later model passes false for them.
                                await SetGVMarkers(gv1, null, chMarkers, 1, gv1.GV.View.XMin * data.RScale.XScale, data.RScale.XScale, data.RScale.XScale, (DTChCatType) data.ChCatType, (int) data.ChType1, 3, model, j1 == 0, true, j1 == 0, settings.SkinIndex);
                                heighto = height2_d;
                                j1++;
                            }
                            if (gv1?.GV?.GVCursor != null)
                            {
                                // More than one stacked model switches the cursor to
                                // YTemplateView; otherwise a cursor left in YTemplateView goes
                                // back to YView.
                                if (OneGVViewMode != 2 && OneGVViewMode != 22 && j1 > 1) gv1.GV.GVCursor.ZoomYMode = DSGView.DSGVCursorZoomYMode.YTemplateView;
                                else if (gv1.GV.GVCursor.ZoomYMode == DSGView.DSGVCursorZoomYMode.YTemplateView) gv1.GV.GVCursor.ZoomYMode = DSGView.DSGVCursorZoomYMode.YView;
                            }
                            if (gv1?.GV?.ModelList?[0] != null && gv1.GV.ModelList[0] != null)
                            {
                                DSGVModel mod = gv1.GV.ModelList[0];
                                DSGVModelData data = mod.Data;
                                if (data != null)
                                {
                                    // The Y window runs from the first model's data.Max down by
                                    // the total stacked height; mode 21 anchors the window at the
                                    // first model's OScale.VMax instead.
                                    gv1.GV.View.YMin = data.Max - height; gv1.GV.View.YMax = data.Max;
                                    gv1.GV.vdif = vr4 - vr5;
                                    if (OneGVViewMode == 21)
                                    {
                                        gv1.GV.View.YMin = data.OScale.VMax - height + (data.OScale.VMax - data.OScale.VMin);
                                        gv1.GV.View.YMax = data.OScale.VMax;
                                    }
                                }
                                // 2D and 3D models replace that window with their row range.
                                if (mod is DSGVModel2D) { gv1.GV.View.YMin = 0; gv1.GV.View.YMax = ((DSGVModelData2D) data).DataYSize; }
                                if (mod is DSGVModel3D) { gv1.GV.View.YMin = 0; gv1.GV.View.YMax = ((DSGVModelData3D) data).DataYSize; }
                                gv1.GV.View.Y = gv1.GV.View.YMin; gv1.GV.View.YSize = gv1.GV.View.YMax - gv1.GV.View.YMin;
                                // For 2D the Z axis holds the value range; for 3D the Z axis holds
                                // the depth 0..DataZSize and the T axis holds the value range.
                                if (mod is DSGVModel2D) { gv1.GV.View.ZMin = data.Min; gv1.GV.View.ZMax = data.Max; gv1.GV.View.Z = gv1.GV.View.ZMin; gv1.GV.View.ZSize = gv1.GV.View.ZMax - gv1.GV.View.ZMin; }
                                if (mod is DSGVModel3D) { gv1.GV.View.ZMin = 0; gv1.GV.View.ZMax = ((DSGVModelData3D)data).DataZSize; gv1.GV.View.Z = gv1.GV.View.ZMin; gv1.GV.View.ZSize = gv1.GV.View.ZMax - gv1.GV.View.ZMin; gv1.GV.View.TMin = data.Min; gv1.GV.View.TMax = data.Max; gv1.GV.View.T = gv1.GV.View.TMin; gv1.GV.View.TSize = gv1.GV.View.TMax - gv1.GV.View.TMin; }
                                int t = 1;
                                int xstart = 0, xsize = 0;
                                if (data != null)
                                {
                                    // t = 2 makes the view start at xstart instead of 0; it is
                                    // chosen for large sample counts, when MemorySaveEnable is
                                    // set, or for the channel-backed data classes listed here.
                                    if (data.DataXSize > 720 * 1000 | MemorySaveEnable) t = 2;
                                    if (mod is DSGVModel2D && data.DataXSize > 72 * 1000) t = 2;
                                    if (mod is DSGVModel3D && data.DataXSize > 7200) t = 2;
                                    if (data is DSGVModelData1DChannel || data is DSGVModelData1DChannelTrend
                                        || data is DSGVModelData2DChannel || data is DSGVModelData3DChannel) t = 2;
                                    // sStart and sView are divided by XScale to get sample
                                    // positions; 0 or -1 mean from the first sample and the whole
                                    // data, so sStart 10 with XScale 0.004 gives 2500.
                                    xstart = (int)(sStart / data.RScale.XScale);
                                    if (sStart == 0 || sStart == -1) xstart = 0;
                                    xsize = (int)(sView / data.RScale.XScale);
                                    if (sView == 0 || sView == -1) xsize = (int)data.DataXSize;
                                }
                                int xmin = 0; if (t == 2) xmin = xstart;
                                gv1.GV.View.XMin = xmin; gv1.GV.View.XMax = xmin + xsize;
                                gv1.GV.View.X = gv1.GV.View.XMin;
                                // When XMax is above 3000 and sView is not -1, the visible width
                                // is set to 1000; otherwise XSize is set to XMax.
                                if (gv1.GV.View.XMax > 3000 && sView != -1) gv1.GV.View.XSize = 1000;
                                else gv1.GV.View.XSize = gv1.GV.View.XMax;
                            }
                        }
                    }
                }
                else if (VScaleFixSame)
                {   // 여러 채널을 여러 그래프에 표시하는 곳
                    // Every graph whose first model is 1D data of the primary category gets the
                    // global range converted back to raw units by inverting scaled = raw * VScale
                    // + V; Min 0.8 with V 1 and VScale 0.1 gives -2.
                    for (int i = 0; i < gv.Count; i++)
                    {
                        DSGVCtrl gv1 = gv[i];
                        if (gv1?.GV?.ModelList == null) continue;
                        if (gv1.GV.ModelList.Count <= 0 || gv1.GV.ModelList[0] == null || !(gv1.GV.ModelList[0] is DSGVModel1D)) continue;
                        DSGVModelData1D data = (DSGVModelData1D)((DSGVModel1D)gv1.GV.ModelList[0]).Data;
                        if (data == null || (int)settings.PrimaryChType != (int)data.ChCatType) continue;
                        data.Min = (Min - data.RScale.V) / data.RScale.VScale;
                        data.Max = (Max - data.RScale.V) / data.RScale.VScale;
                        gv1.GV.View.YMin = data.Min; gv1.GV.View.YMax = data.Max;
                        gv1.GV.View.Y = gv1.GV.View.YMin; gv1.GV.View.YSize = gv1.GV.View.YMax - gv1.GV.View.YMin;
                    }
                }
            }
            return (chCount, gvIndex);
        }
    }
}
