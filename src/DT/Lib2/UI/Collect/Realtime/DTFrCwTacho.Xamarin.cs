/*
 * Drives a live heart-rate-variability page in Xamarin.Forms that turns the active device's RR
 * channel into a spectrum graph, a histogram graph, an optional scatterogram and twelve numeric
 * tiles. LoadUI must run first: it loads the layout, binds the controls by name and calls
 * InitializeGV, which styles the graphs and builds the scatterogram and histogram models sized
 * from the tachogram graph GVTacho. Each collect_DataChanged pass, at most once a second, bins
 * newly arrived RR pairs into the scatterogram grid. Once enough new intervals exist, it runs
 * collect_DataProcess on the latest window. Results flow through SetHistogramData,
 * SetSpectrumPower and SetHRVData, and each of these redraws its view and raises its own event.
 * Integer running flags stop overlapping runs, and device, status and active-device changes reset
 * the processing watermark dataSizeRRLast.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Proc.Ca;
using GALRALIX.Lib.Collect;
using GALRALIX.Lib.Collect.Device.Bluetooth;
using GALRALIX.Lib.Collect.Managing;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Events;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public class DTFrCwTacho : DTFrCwTachoBase
    {
        /// <summary>
        /// Value tiles bound from the layout by name in LoadUI; any of them may be null, so every
        /// later use is null-checked.
        /// </summary>
        private DTWidgetView lVLF;
        private DTWidgetView lLF;
        private DTWidgetView lHF;
        private DTWidgetView lTP;
        private DTWidgetView lLFHF;
        private DTWidgetView lLFp;
        private DTWidgetView lSTV;
        private DTWidgetView lLTV;
        private DTWidgetView lMo;
        private DTWidgetView lAMo;
        private DTWidgetView lRMSSD;
        private DTWidgetView lpNN50;
        /// <summary>
        /// Status text shown during the start delay and cleared otherwise.
        /// </summary>
        private Label lText;

        /// <summary>
        /// Graph controls bound in LoadUI; gvScatterogram is deliberately dropped there, so the
        /// scatterogram steps that test it for null do nothing.
        /// </summary>
        protected DSGVCtrl gvScatterogram, gvHistogram, gvSpectrum;
        /// <summary>
        /// Current spectrum values drawn by SetSpectrumGV; replaced through SetSpectrumPower.
        /// </summary>
        protected DTChannelData spe_power;
        /// <summary>
        /// When true and SpectrumPower is set, collect_DataProcess computes frequency-domain
        /// results against that supplied spectrum instead of its own, and builds the histogram into
        /// hist_data.
        /// </summary>
        public bool ExternalSpectrumData;
        protected DTChannelData hist_data;
        /// <summary>
        /// Count grid of consecutive RR pairs, indexed [previous interval cell, current interval
        /// cell]; allocated by SetupScatterogramGV, so it stays null while that method is skipped.
        /// </summary>
        protected double[,] scat;
        /// <summary>
        /// Latest HRV result, rebuilt on every processing run and shown by SetHRVData.
        /// </summary>
        protected DTDOHRVResultBase1 resHRV;
        /// <summary>
        /// Backing delegates for the four public events; Dispose clears them so the page no longer
        /// holds subscribers.
        /// </summary>
        private EventHandler onSpectrumChanged, onHistogramChanged, onHRVChanged, onScatterogramChanged;

        /// <summary>
        /// 1 from the start of collect_DataProcess until its UI-thread work finishes; while it is
        /// 1, collect_DataChanged starts no new run.
        /// </summary>
        protected int collect_DataChanged_Process_Status;
        /// <summary>
        /// Tick time of the last throttled pass of collect_DataChanged, used to allow at most one
        /// pass per second.
        /// </summary>
        protected long collect_DataChanged_Last2;
        /// <summary>
        /// dataSizeRRLast is the RR count at the last processing run, starting at 1 after every
        /// reset; the runing* values are re-entry flags, each 1 only while its Setup or Set method
        /// runs.
        /// </summary>
        private int dataSizeRRLast = 1, runingSetupScatterogramGV, runingSetSpectrumGV, runingSetupHistogramGV, runingSetHistogramGV;
        /// <summary>
        /// rstep is the minimum number of new RR samples between processing runs; rsize is the
        /// length of the analysed window.
        /// </summary>
        private int rstep = 5, rsize = 32;
        public DTFrCwTacho()
        {
        }

        public DTFrCwTacho(IDSContext context) : base(context)
        {
        }

        /// <summary>
        /// The base page must load first, then the layout, because every control lookup below reads
        /// the loaded XAML.
        /// </summary>
        public override async Task LoadUI()
        {
            await base.LoadUI();
            this.Title = GetAppContext().GetText("HRV");
            // The loaded layout supplies every named control looked up below; a control missing
            // from it leaves its field null.
            await DTView.LoadXamlUIFromFile(this, "DTLib1", "Layout/DTFrCwTacho", this, true);

            gvRR = GetXamlItem(this, "gvRR") as DSGVCtrl;

            gvScatterogram = GetXamlItem(this, "gvScatterogram") as DSGVCtrl;
            if (gvScatterogram != null)
            {
                gvScatterogram.Visible = false;
            }
            // After hiding, the reference is cleared, so InitializeGV, SetupScatterogramGV and the
            // cursor update skip the scatterogram, and scat is never allocated unless
            // SetScatterogramData supplies it.
            gvScatterogram = null;

            gvHistogram = GetXamlItem(this, "gvHistogram") as DSGVCtrl;
            gvSpectrum = GetXamlItem(this, "gvSpectrum") as DSGVCtrl;

            lVLF = GetXamlItem(this, "lVLF") as DTWidgetView;
            lLF = GetXamlItem(this, "lLF") as DTWidgetView;
            lHF = GetXamlItem(this, "lHF") as DTWidgetView;
            lTP = GetXamlItem(this, "lTP") as DTWidgetView;
            lLFHF = GetXamlItem(this, "lLFHF") as DTWidgetView;
            lLFp = GetXamlItem(this, "lLFp") as DTWidgetView;
            lSTV = GetXamlItem(this, "lSTV") as DTWidgetView;
            lLTV = GetXamlItem(this, "lLTV") as DTWidgetView;
            lMo = GetXamlItem(this, "lMo") as DTWidgetView;
            lAMo = GetXamlItem(this, "lAMo") as DTWidgetView;
            lRMSSD = GetXamlItem(this, "lRMSSD") as DTWidgetView;
            lpNN50 = GetXamlItem(this, "lpNN50") as DTWidgetView;
            lText = GetXamlItem(this, "lText") as Label;

            // Captions are set once here; the values come later from SetHRVData.
            if (lAMo != null)
            {
                lAMo.SubText = "AMo";
            }
            if (lMo != null)
            {
                lMo.SubText = "Mo";
            }
            if (lSTV != null)
            {
                lSTV.SubText = "SDNN";
            }
            if (lLTV != null)
            {
                lLTV.SubText = "SDNN5";
            }
            if (lVLF != null)
            {
                lVLF.SubText = "VLF Power";
            }
            if (lLF != null)
            {
                lLF.SubText = "LF Power";
            }
            if (lHF != null)
            {
                lHF.SubText = "HF Power";
            }
            if (lTP != null)
            {
                lTP.SubText = "TP";
            }
            if (lLFp != null)
            {
                // The LF-percentage tile carries the localized "Coherence" caption, or an empty
                // one when no text is found.
                lLFp.SubText = GetText("Coherence") ?? "";
            }
            if (lRMSSD != null)
            {
                lRMSSD.SubText = "RMS-SD";
            }
            if (lpNN50 != null)
            {
                lpNN50.SubText = "pNN50";
            }
            if (lLFHF != null)
            {
                lLFHF.SubText = "LF/HF";
            }

            // Styling and model setup need the graph fields bound above, so this call must come
            // last.
            await InitializeGV();
        }

        /// <summary>
        /// Dropping the event delegates before base disposal releases every subscriber held through
        /// this page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            onSpectrumChanged = null;
            onHistogramChanged = null;
            onHRVChanged = null;
            onScatterogramChanged = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// The RR graph from the base page is hidden once the page is open, so only the derived
        /// graphs show.
        /// </summary>
        public override async Task OnOpened(EventArgs e)
        {
            await base.OnOpened(e);
            if (gvRR != null)
            {
                gvRR.Visible = false;
            }
        }

        /// <summary>
        /// Runs on every data change from the collector; the base handler runs first, then this
        /// one, which exits unless a collect with options, an open page and a non-empty RR channel
        /// are present.
        /// </summary>
        public override async ValueTask collect_DataChanged(object sender, EventArgs e)
        {
            await base.collect_DataChanged(sender, e);
            if (this.collect == null || this.collect.CollectOptions == null || this.ToCloseInProcess == 1 || CDevice == null || CDevice.ChRR == null || CDevice.ChRR.Size <= 0)
            {
                return;
            }

            // Snapshot of the RR count before the throttle check; the binning loop below covers
            // only samples added after this read.
            int dataSizeRRStart = CDevice.DataSizeRR;
            // Throttle: the page must be visible, enabled and in the foreground, and at least 1.0
            // second (1000.0 / 1000.0) must have passed since the last pass.
            if (Visible && Enabled && !GetAppContext().BackgroundTaskStatus && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last2) >= (1000.0 / 1000.0))
            {
                collect_DataChanged_Last2 = DSDateTime.NowTicks();

                int dataSizeRR = CDevice.DataSizeRR;

                // Scatterogram
                DTChannel rRCh = CDevice.ChRR;
                if (rRCh != null)
                {
                    // Scatterogram geometry is taken from the tachogram's first model, its value
                    // range and scale.
                    DSGVModelData1D gvRRData = (DSGVModelData1D)((DSGVModel1D)GVTacho.ModelList[0]).Data;
                    double vMin = gvRRData.Min;
                    double vMid = gvRRData.Max / 2;
                    // Each grid cell spans 5 scaled units, i.e. 5 / VScale raw units; with VScale
                    // 1 a cell is 5 raw units wide.
                    double vScale = 5 / gvRRData.RScale.VScale;
                    // scatSize is computed exactly as in SetupScatterogramGV and must stay equal
                    // to it, because the bound check below uses this value against an array sized
                    // there. Example: Min 0, Max 2000, VScale 1 gives (1000 - 0) / 5 = 200 cells
                    // per side.
                    int scatSize = (int)((vMid - vMin) / vScale);
                    if (this.scat != null)
                    {
                        double x = 0, y = 0;
                        // index > 0 keeps rRCh[index - 1] in range; each step bins the pair
                        // (previous, current). Example with vMin 0 and vScale 5: intervals 800
                        // then 850 land in cell [160, 170].
                        for (int index = dataSizeRRStart; index < CDevice.DataSizeRR && index > 0; index++)
                        {
                            x = (rRCh[index - 1] - vMin) / vScale;
                            y = (rRCh[index] - vMin) / vScale;
                            // Pairs outside 0..scatSize-1 on either axis are dropped rather than
                            // clamped.
                            if (x < scatSize && x >= 0 && y < scatSize && y >= 0)
                            {
                                this.scat[(int)x, (int)y] = this.scat[(int)x, (int)y] + 1;
                            }
                        }
                        // Redraw happens only when the start count leaves remainder 1 modulo 3,
                        // thinning scatterogram updates.
                        if (Visible && gvScatterogram != null && dataSizeRRStart % 3 == 1)
                        {
                            // The cursor marks the last binned pair relative to the view origin,
                            // or (0, 0) minus the origin when no pair was binned.
                            gvScatterogram.GVCursor.Value.X = x - gvScatterogram.View.X;
                            gvScatterogram.GVCursor.Value.Y = y - gvScatterogram.View.Y;
                            gvScatterogram.GVCursor.Value.XSize = 0;
                            gvScatterogram.GVCursor.Value.YSize = 0;
                            gvScatterogram.Invalidate();

                            await SetScatterogramData(this.scat);
                        }

                    }

                    // A run needs more than 16 samples, at least RStep new ones since the last
                    // run, and no run in progress. Example with RStep 5 after a reset to 1: a run
                    // starts once the count is 17 or more, the next at 5 samples beyond that.
                    if (dataSizeRR > 16 && dataSizeRR >= dataSizeRRLast + RStep && collect_DataChanged_Process_Status == 0)
                    {
                        await collect_DataProcess(rRCh, dataSizeRRLast, dataSizeRR);
                        // The watermark advances at once to the count seen here, even though the
                        // analysis itself finishes later on the UI thread.
                        dataSizeRRLast = dataSizeRR;
                    }
                }
                // Text
                if (collect.Status == CDUtilitiesCollectStatus.StartDelay)
                {
                    // Countdown shown during the start delay: GetTime plus 1.2, truncated, so 2.9
                    // displays 4.
                    int newValue = (int)(GetTime(CDevice, DataSize) + 1.2);
                    UpdateCollectTextMessage(2, 1, 1, newValue, CDevice, collect, lText, null);
                }
                else if (lText != null)
                {
                    // Outside the start delay the status line is emptied on every throttled pass.
                    lText.Text = "";
                }
            }
        }

        /// <summary>
        /// The actual work is posted to the UI thread and its result is not awaited, so this
        /// returns early; collect_DataChanged_Process_Status is what prevents a second run from
        /// starting meanwhile.
        /// </summary>
        public virtual async Task collect_DataProcess(DTChannel rRCh, int indexLast, int indexNew)
        {
            collect_DataChanged_Process_Status = 1;
            // All steps run inside one try; any exception is swallowed and the flag is still
            // cleared afterwards, so a failed run does not block later ones.
            DSAsyncHelper.RunOnUIThread(async () =>
            {
                try
                {
                    resHRV = new DTDOHRVResultBase1();
                    resHRV.type = DTDOResultType.DTDOPhysicalActivityResult;

                    int rrDataSize = indexNew;
                    DTChannel rrDataClean = new DTChannel();
                    DTCaHRV c = new DTCaHRV(DSC, resHRV);
                    // Analysis uses a cleaned copy of the whole RR channel, and rrDataSize is
                    // replaced by its length, so indexLast and indexNew do not bound the window.
                    rrDataClean = DTCaHRV.GetCleanRR(rRCh, rrDataClean, 5, 0, (long)rRCh.SizeC);
                    rrDataSize = (int)rrDataClean.GetSize(0);

                    // Window is the last RSize cleaned intervals, or all of them if fewer.
                    // Example: 100 cleaned with RSize 32 gives start 68, size 32; 20 cleaned gives
                    // start 0, size 20.
                    int size = rsize;
                    if (size > rrDataSize)
                    {
                        size = rrDataSize;
                    }

                    // With 16 or fewer cleaned intervals no analysis is done and every tile shows
                    // "--".
                    if (size > 16)
                    {
                        int start = rrDataSize - size;
                        // External-spectrum path: the time-domain part is computed, then the
                        // frequency part is taken against the supplied SpectrumPower, whose bin
                        // count sets spectarSize and, together with resHRV.X, the step 1000.0 / (X
                        // * spectarSize).
                        if (ExternalSpectrumData && SpectrumPower != null)
                        {
                            c.ProcessTDomain(rrDataClean, start, size);

                            resHRV.spectarSize = (int)SpectrumPower.GetSize(0);
                            resHRV.spectarStep = 1000.0 / (resHRV.X * resHRV.spectarSize);
                            c.ProcessFDomain(rrDataClean, start, size, SpectrumPower);

                            // Histogram
                            DTMainMath.MakeHistogram(rrDataClean, start, size, 20, 0, 100, 0, 0, hist_data);
                            // The histogram is built into the current hist_data buffer and redrawn
                            // through SetHistogramData, which also raises HistogramChanged.
                            await SetHistogramData(hist_data);
                        }
                        else
                        {
                            // Self-contained path: ProcessRR fills resHRV, and its histo and
                            // spectar arrays are copied into new channel data, each only when it
                            // holds more than one value.
                            c.ProcessRR(rrDataClean, start, size);

                            if (resHRV.histo != null && resHRV.histo.Length > 1)
                            {
                                DTChannelData d = new DTChannelData(resHRV.histo.Length);
                                for (int i = 0; i < resHRV.histo.Length; i++)
                                {
                                    d[i] = resHRV.histo[i];
                                }
                                await SetHistogramData(d);
                            }

                            if (resHRV.spectar != null && resHRV.spectar.Length > 1)
                            {
                                DTChannelData s = new DTChannelData(resHRV.spectar.Length);
                                for (int i = 0; i < resHRV.spectar.Length; i++)
                                {
                                    s[i] = resHRV.spectar[i];
                                }
                                await SetSpectrumPower(s);
                            }
                        }

                        // Tiles are refreshed only after the graphs, and HRVChanged is raised
                        // last.
                        await SetHRVData(resHRV);
                    }
                    else
                    {
                        await SetHRVData(null);
                    }
                }
                catch
                {
                }
                // Cleared only after the UI-thread work has finished or failed, which lets the
                // next run start.
                collect_DataChanged_Process_Status = 0;
            });
        }

        /// <summary>
        /// A new device restarts processing from the beginning and rebuilds the scatterogram and
        /// histogram models; setup errors are swallowed.
        /// </summary>
        public override async Task collect_DeviceChanged(object sender, EventArgs e)
        {
            await base.collect_DeviceChanged(sender, e);
            if (this.ToCloseInProcess == 1)
            {
                return;
            }

            // Resetting to 1 means the next pass that sees more than 16 samples processes again at
            // once.
            dataSizeRRLast = 1;

            if (Enabled)
            {
                try
                {
                    await SetupScatterogramGV();
                    await SetupHistogramGV();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Any collect status change also resets the processing watermark so analysis restarts on
        /// the next eligible pass.
        /// </summary>
        public override async Task collect_StatusChanged(object sender, EventArgs e)
        {
            await base.collect_StatusChanged(sender, e);

            this.dataSizeRRLast = 1;
        }

        /// <summary>
        /// Applies fixed styling to whichever graphs are bound, then builds their data models; each
        /// graph is skipped when its control is null.
        /// </summary>
        public async Task InitializeGV()
        {
            if (gvScatterogram != null)
            {
                gvScatterogram.Text = GetText("Scatterogram");
                gvScatterogram.YLabelNumber = 2;
                gvScatterogram.XLabelNumber = 2;
                gvScatterogram.PaintLabelsMode = DSGVPaintLabelsMode.InMiddleX1Y1;
                gvScatterogram.BackColor = DSColor.White;
                gvScatterogram.GridSize = new DSSize(4, 4);
                gvScatterogram.GridPen = new DSPen(DSColor.FromArgb(218, 225, 232), 1);
                // A 2-D cursor that users cannot select or edit; collect_DataChanged moves it to
                // the latest RR pair.
                gvScatterogram.GVCursor.Mode = DSGVCursorMode.Cursor2D;
                gvScatterogram.GVCursor.Editable = false;
                gvScatterogram.GVCursor.Selectable = false;
                gvScatterogram.GVCursor.CursorSize = new DSSize(1, 1);
            }

            if (gvSpectrum != null)
            {
                gvSpectrum.Text = GetText("Spectrum");
                gvSpectrum.GVCursor.Enable = false;
                gvSpectrum.PaintLabelsMode = DSGVPaintLabelsMode.InMiddleX1Y1;
                gvSpectrum.YLabelNumber = 2;
                gvSpectrum.XLabelNumber = 2;
                gvSpectrum.BorderSize = new DSThickness(0, 0, 0, 0);
                gvSpectrum.BackColor = DSColor.White;
                gvSpectrum.GridSize = new DSSize(16, 10);
                gvSpectrum.GridPen = new DSPen(DSColor.FromArgb(218, 225, 232), 1);
                gvSpectrum.GVCursor.Selectable = false;

                // Model 1
                DSGVModel1D model1 = (DSGVModel1D)gvSpectrum.ModelList[0];
                // Four pens and four brushes, matching the band codes 0 to 3 that SetSpectrumGV
                // writes with SetRawValue1.
                model1.GPens = new DSPenList(4);
                model1.GPens[0] = new DSPen(DSColor.Black, 1);
                model1.GPens[1] = new DSPen(DSColor.Black, 1);
                model1.GPens[2] = new DSPen(DSColor.Black, 1);
                model1.GPens[3] = new DSPen(DSColor.Black, 1);

                model1.GBrushes = new DSBrushList(4);
                model1.GBrushes[0] = new DSSolidBrush(DSColor.Blue);
                model1.GBrushes[1] = new DSSolidBrush(DSColor.Red);
                model1.GBrushes[2] = new DSSolidBrush(DSColor.Yellow);
                model1.GBrushes[3] = new DSSolidBrush(DSColor.Green);
            }

            if (gvHistogram != null)
            {
                gvHistogram.Text = GetText("Histogram");
                gvHistogram.GVCursor.Enable = false;
                gvHistogram.XLabelNumber = 2;
                gvHistogram.YLabelNumber = 2;
                gvHistogram.PaintLabelsMode = DSGVPaintLabelsMode.InMiddleX1Y1;
                gvHistogram.BorderSize = new DSThickness(0, 0, 0, 0);
                gvHistogram.BackColor = DSColor.White;
                gvHistogram.GridSize = new DSSize(16, 10);
                gvHistogram.GridPen = new DSPen(DSColor.FromArgb(218, 225, 232), 1);
                gvHistogram.GVCursor.Selectable = false;
            }

            // Model setup comes after styling; the watermark reset then makes the first eligible
            // data pass process at once.
            await SetupScatterogramGV();
            await SetupHistogramGV();

            dataSizeRRLast = 1;
        }

        /// <summary>
        /// Allocates a fresh scatterogram grid and a 2-D image model whose axes map cells back to
        /// RR units. It returns at once when GVTacho or gvScatterogram is null or a setup is
        /// already running; errors are swallowed and the flag is cleared afterwards.
        /// </summary>
        public async Task SetupScatterogramGV()
        {
            if (GVTacho == null || gvScatterogram == null || runingSetupScatterogramGV == 1)
            {
                return;
            }
            runingSetupScatterogramGV = 1;
            try
            {
                DSGV gv = gvScatterogram;

                DSGVModelData1D gvRRData = (DSGVModelData1D)((DSGVModel1D)GVTacho.ModelList[0]).Data;
                double vMin = gvRRData.Min;
                double vMid = gvRRData.Max / 2;
                // Same cell size and grid size rule as collect_DataChanged; a non-positive size is
                // raised to 1 so the array is never empty.
                double vScale = 5 / gvRRData.RScale.VScale;
                int scatSize = (int)((vMid - vMin) / vScale);
                if(scatSize <= 0)
                {
                    scatSize = 1;
                }

                // Replacing the grid discards every pair counted so far.
                this.scat = new double[scatSize, scatSize];

                gv.ModelList[0] = new DSGVModel2D();
                DSGVModelData2D model = (DSGVModelData2D)((DSGVModel2D)gv.ModelList[0]).Data;
                ((DSGVModel2D)gv.ModelList[0]).GBrush1 = null;
                ((DSGVModel2D)gv.ModelList[0]).GBrush2 = null;
                ((DSGVModel2D)gv.ModelList[0]).Graph3D = true;
                ((DSGVModel2D)gv.ModelList[0]).DrawingMode = DSGVModelDrawingMode2D.Image;
                // Palette of 100 brushes: index 0 white, then RGB(100-i, 100-i, 255-2i), so i=1
                // gives (99,99,253) and i=99 gives (1,1,57), darker blue as i rises.
                DSBrushList brs = new DSBrushList(100);
                brs[0] = new DSSolidBrush(DSColor.White);
                for (int i = 1; i < brs.Count; i++)
                {
                    DSColor backColor = DSColor.FromArgb(100 - i, 100 - i, 255 - (i * 2));
                    brs[i] = new DSSolidBrush(backColor);
                }
                ((DSGVModel2D)gv.ModelList[0]).GBrushes = brs;
                ((DSGVModel2D)gv.ModelList[0]).GPen = null;

                model.ChCatType = 0;
                model.RDataType = DSDataType.UInt16;
                model.RScale.YLabel = gvRRData.RScale.VLabel;
                model.RScale.XLabel = gvRRData.RScale.VLabel;
                // Both axes share one mapping: origin at the tachogram's offset plus vMin in raw
                // units, step VScale * vScale per cell. Example: V 0, VScale 1, vMin 0, vScale 5
                // makes cell 160 read as 800.
                model.RScale.Y = gvRRData.RScale.V + (vMin * gvRRData.RScale.VScale);
                model.RScale.X = gvRRData.RScale.V + (vMin * gvRRData.RScale.VScale);
                model.RScale.YScale = gvRRData.RScale.VScale * vScale;
                model.RScale.XScale = gvRRData.RScale.VScale * vScale;
                model.RScale.V = 0;
                model.RScale.VScale = 1;

                // Count range for the Z axis and colour scale: 0 to 200.
                double minValue = 0, maxValue = 200;

                model.SetData(this.scat);
                ((DSGVModel2D)gv.ModelList[0]).Graph3DDepth = 1 / 3.0;
                model.Min = (minValue * model.RScale.VScale) + (model.RScale.V);
                model.Max = (maxValue * model.RScale.VScale) + (model.RScale.V);

                // The axis covers the whole grid; the visible window starts at cell 80 and spans
                // 200 cells.
                gv.View.XMin = 0;
                gv.View.XMax = this.scat.GetLength(0);
                gv.View.X = 80;
                gv.View.XSize = 200;

                gv.View.YMin = 0;
                gv.View.YMax = this.scat.GetLength(1);
                gv.View.Y = 80;
                gv.View.YSize = 200;

                gv.View.ZMin = minValue;
                gv.View.ZMax = maxValue;
                gv.View.Z = gv.View.ZMin;
                gv.View.ZSize = gv.View.ZMax - gv.View.ZMin;

                gv.GVCursor.Value.XSize = 0;
                gv.GVCursor.DefaultView = 1;
            }
            catch
            {
            }
            runingSetupScatterogramGV = 0;
        }

        /// <summary>
        /// Only repaints; the grid contents were already changed by the binning loop or
        /// SetScatterogramData.
        /// </summary>
        public async Task SetScatterogramGV()
        {
            if (Enabled && Visible && gvScatterogram != null)
            {
                gvScatterogram.Invalidate();
            }
        }

        /// <summary>
        /// Loads spe_power into the spectrum bar model, tags each bin with a frequency band and
        /// fits the view. It does nothing when hidden, disabled, already running or without data.
        /// </summary>
        public async Task SetSpectrumGV()
        {
            if (gvSpectrum == null || runingSetSpectrumGV == 1)
            {
                return;
            }
            runingSetSpectrumGV = 1;
            try
            {
                if (Enabled && Visible)
                {
                    DSGV gv = gvSpectrum;

                    gv.PaintCacheMode = DSGVPaintCacheMode.NoPaintAll;
                    DSGVModel1D model1 = (DSGVModel1D)gv.ModelList[0];
                    model1.GPen = new DSPen(DSColor.Blue, 1);
                    model1.DrawingMode = DSGVModelDrawingMode1D.Bars;

                    DSGVModelData1D model = (DSGVModelData1D)model1.Data;
                    DTChannelData data = spe_power;
                    // This return happens inside try, so the flag reset below the catch still
                    // runs.
                    if (data == null)
                    {
                        return;
                    }

                    model.ChCatType = 0;
                    model.RDataType = DSDataType.Double64;

                    // Bin frequency is i * XScale: 1 / dataSize by default, or 1 / (dataSize *
                    // XStep) when a device RR channel exists, which overrides the default.
                    int dataSize = ((IDSArray)data.values).Length;

                    model.RScale.X = 0;
                    if (dataSize > 0)
                    {
                        model.RScale.XScale = 1.0 / dataSize;
                    }
                    if (CDevice != null && CDevice.ChRR != null)
                    {
                        model.RScale.XScale = 1.0 / (dataSize * CDevice.ChRR.XStep);
                    }
                    model.RScale.V = 0;
                    model.RScale.VScale = 1;

                    model.RScale.XLabel = "Hz";

                    // Extreme starting bounds; the scan below narrows them.
                    model.Min = -999999999.99;
                    model.Max = 999999999.99;
                    model.DataSize = (int)dataSize;
                    model.Data1Size = model.DataSize;
                    double iMax = model.Max;
                    double iMin = model.Min;
                    // Each bin stores its power and a band code in raw value 1, used to pick its
                    // colour.
                    for (int i = 0; i < dataSize; i++)
                    {
                        double xv = data[i];
                        model[i, 0, 0, 0] = xv;
                        // Only interior bins 2 .. dataSize-2 enter the range; iMax ends holding
                        // the smallest of them and iMin the largest. With three or fewer bins none
                        // qualify and the starting bounds remain.
                        if (i > 1 && i < dataSize - 1)
                        {
                            if (iMax > xv)
                            {
                                iMax = xv;
                            }
                            if (iMin < xv)
                            {
                                iMin = xv;
                            }
                        }
                        model.SetRawValue1(i, 0);

                        // Band codes by frequency i * XScale: 1 for 0.0033–0.04, 2 for 0.04–0.15,
                        // 3 for 0.15–0.40, otherwise 0. Example with 256 bins and XStep 1: code 2
                        // covers bins 11 through 38.
                        if (i > 0.0033 / model.RScale.XScale && i < 0.04 / model.RScale.XScale)
                        {
                            model.SetRawValue1(i, 1);
                        }
                        if (i > 0.04 / model.RScale.XScale && i < 0.15 / model.RScale.XScale)
                        {
                            model.SetRawValue1(i, 2);
                        }
                        if (i > 0.15 / model.RScale.XScale && i < 0.40 / model.RScale.XScale)
                        {
                            model.SetRawValue1(i, 3);
                        }
                    }

                    // Assigned crosswise because of how iMax and iMin were accumulated, giving Min
                    // the smallest and Max the largest interior value.
                    model.Min = iMax;
                    model.Max = iMin;

                    gv.View.XMax = dataSize;
                    gv.View.XMin = 0;
                    gv.View.X = gv.View.XMin;
                    // Shows the lower half of the bins; the Y view runs from 0 to 110% of the
                    // largest interior power.
                    gv.View.XSize = (gv.View.XMax - gv.View.XMin) / 2;
                    gv.View.YMin = 0;
                    gv.View.YMax = model.Max;
                    gv.View.Y = 0;
                    gv.View.YSize = gv.View.YMax * 1.1;

                    gv.Invalidate();
                }
            }
            catch
            {
            }
            runingSetSpectrumGV = 0;
        }

        /// <summary>
        /// Allocates a fresh histogram buffer and sets the axis model; returns at once when
        /// gvHistogram is missing or a setup is running, and swallows errors.
        /// </summary>
        public async Task SetupHistogramGV()
        {
            if (gvHistogram == null || runingSetupHistogramGV == 1)
            {
                return;
            }
            runingSetupHistogramGV = 1;
            try
            {
                // Bin width of 20 x-units: 2000 / 20 gives 100 bins, and the x scale maps bin i
                // back to i * 20 ms.
                int fct = 20;

                // This new buffer replaces hist_data, which the external-spectrum path in
                // collect_DataProcess fills.
                hist_data = new DTChannelData((2000) / fct);

                DSGV gv = gvHistogram;

                DSGVModel1D model1 = (DSGVModel1D)gv.ModelList[0];
                model1.GPen = new DSPen(DSColor.DarkGreen, 1);
                model1.GBrush = new DSSolidBrush(DSColor.Green);
                model1.DrawingMode = DSGVModelDrawingMode1D.Bars;

                DSGVModelData1D model = (DSGVModelData1D)model1.Data;
                model.ChCatType = 0;
                model.RDataType = DSDataType.UInt16;
                model.RScale.X = 0;
                model.RScale.XScale = fct;
                model.RScale.XLabel = "ms";
                model.RScale.V = 0;
                model.RScale.VScale = 1;
                model.RScale.VLabel = "nb";

                gv.View.XMin = 0;
                gv.View.XMax = (2000) / fct;
                // Initial window starts at bin 20 (400 ms) and spans 50 bins (1000 ms), so
                // 400–1400 ms are visible.
                gv.View.X = (400) / fct;
                gv.View.XSize = (1000) / fct;

                gv.View.YMin = 0;
                // Y range comes from whatever Max the model holds at setup; SetHistogramGV
                // recomputes it from data.
                gv.View.YMax = model.Max;
                gv.View.Y = 0;
                gv.View.YSize = gv.View.YMax * 1.1;
            }
            catch
            {
            }
            runingSetupHistogramGV = 0;
        }

        /// <summary>
        /// Copies hist_data into the histogram model and refits only the Y view; the X window set
        /// in SetupHistogramGV is kept.
        /// </summary>
        public async Task SetHistogramGV()
        {
            if (gvHistogram == null || runingSetHistogramGV == 1)
            {
                return;
            }
            runingSetHistogramGV = 1;
            try
            {
                if (Enabled && Visible)
                {
                    DSGV gv = gvHistogram;

                    gv.PaintCacheMode = DSGVPaintCacheMode.NoPaintAll;

                    DSGVModel1D model1 = (DSGVModel1D)gv.ModelList[0];
                    DSGVModelData1D model = (DSGVModelData1D)model1.Data;
                    // Returning here from inside try still reaches the flag reset below the catch.
                    DTChannelData data = hist_data;
                    if (data == null)
                    {
                        return;
                    }

                    int dataSize = ((IDSArray)data.values).Length;

                    model.Min = -999999999.99;
                    model.Max = 999999999.99;
                    model.DataSize = dataSize;
                    model.Data1Size = model.DataSize;
                    double iMax = model.Max;
                    double iMin = model.Min;
                    for (int i = 0; i < dataSize; i++)
                    {
                        double xv = data[i];
                        model[i, 0, 0, 0] = xv;
                        // Same interior-only scan as the spectrum: the first two and the last bin
                        // are left out, and iMax and iMin end holding the minimum and maximum
                        // respectively.
                        if (i > 1 && i < dataSize - 1)
                        {
                            if (iMax > xv)
                            {
                                iMax = xv;
                            }
                            if (iMin < xv)
                            {
                                iMin = xv;
                            }
                        }
                        model.SetRawValue1(i, 0);
                    }

                    // Crosswise assignment gives Min the smallest and Max the largest interior
                    // count; the Y view then spans 0 to 110% of that maximum.
                    model.Min = iMax;
                    model.Max = iMin;

                    gv.View.YMin = 0;
                    gv.View.YMax = model.Max;
                    gv.View.Y = 0;
                    gv.View.YSize = gv.View.YMax * 1.1;

                    gv.Invalidate();
                }
            }
            catch
            {
            }
            runingSetHistogramGV = 0;
        }

        #region Events

        /// <summary>
        /// Custom accessors store subscribers in onSpectrumChanged, which Dispose clears.
        /// </summary>
        public event EventHandler SpectrumChanged
        {
            add
            {
                this.onSpectrumChanged += value;
            }
            remove
            {
                this.onSpectrumChanged -= value;
            }
        }

        /// <summary>
        /// Raised by SetSpectrumPower after the graph update; a no-op with no subscribers.
        /// </summary>
        public virtual void OnSpectrumChanged(EventArgs e)
        {
            if (this.onSpectrumChanged != null)
            {
                this.onSpectrumChanged(this, e);
            }
        }

        public event EventHandler HistogramChanged
        {
            add
            {
                this.onHistogramChanged += value;
            }
            remove
            {
                this.onHistogramChanged -= value;
            }
        }

        public virtual void OnHistogramChanged(EventArgs e)
        {
            if (this.onHistogramChanged != null)
            {
                this.onHistogramChanged(this, e);
            }
        }

        public event EventHandler HRVChanged
        {
            add
            {
                this.onHRVChanged += value;
            }
            remove
            {
                this.onHRVChanged -= value;
            }
        }

        public virtual void OnHRVChanged(EventArgs e)
        {
            if (this.onHRVChanged != null)
            {
                this.onHRVChanged(this, e);
            }
        }

        public event EventHandler ScatterogramChanged
        {
            add
            {
                this.onScatterogramChanged += value;
            }
            remove
            {
                this.onScatterogramChanged -= value;
            }
        }

        public virtual void OnScatterogramChanged(EventArgs e)
        {
            if (this.onScatterogramChanged != null)
            {
                this.onScatterogramChanged(this, e);
            }
        }

        #endregion

        #region Properties & events

        /// <summary>
        /// Switching device rebuilds both models and resets the watermark, as a device change does.
        /// </summary>
        public override async Task SetActiveCDevice(DTCDevice value)
        {
            await base.SetActiveCDevice(value);
            await SetupScatterogramGV();
            await SetupHistogramGV();
            this.dataSizeRRLast = 1;
        }

        /// <summary>
        /// Read-only view of spe_power; set it through SetSpectrumPower so the graph and event
        /// follow.
        /// </summary>
        public DTChannelData SpectrumPower
        {
            get { return spe_power; }
        }
        /// <summary>
        /// Stores the spectrum, redraws it, then raises SpectrumChanged, in that order.
        /// </summary>
        public async Task SetSpectrumPower(DTChannelData value)
        {
            this.spe_power = value;
            await SetSpectrumGV();
            OnSpectrumChanged(EventArgs.Empty);
        }

        public DTChannelData HistogramData
        {
            get { return hist_data; }
        }
        /// <summary>
        /// Stores the histogram, redraws it, then raises HistogramChanged.
        /// </summary>
        public async Task SetHistogramData(DTChannelData value)
        {
            this.hist_data = value;
            await SetHistogramGV();
            OnHistogramChanged(EventArgs.Empty);
        }

        public double[,] ScatterogramData
        {
            get { return scat; }
        }
        /// <summary>
        /// Replaces the grid, repaints, then raises ScatterogramChanged; the grid is not resized,
        /// so it should match the size used by collect_DataChanged.
        /// </summary>
        public async Task SetScatterogramData(double[,] value)
        {
            this.scat = value;
            await SetScatterogramGV();
            OnScatterogramChanged(EventArgs.Empty);
        }

        public DTDOHRVResultBase1 HRVData
        {
            get { return resHRV; }
        }
        /// <summary>
        /// Fills every bound tile from the result, or shows "--" in each when the result is null;
        /// HRVChanged is raised in both cases.
        /// </summary>
        public async Task SetHRVData(DTDOHRVResultBase1 value)
        {
            this.resHRV = value;
            if (this.resHRV != null)
            {
                if (lAMo != null)
                {
                    lAMo.Text = this.resHRV.amo.ToString() ?? "";
                }
                if (lMo != null)
                {
                    lMo.Text = this.resHRV.mo.ToString() ?? "";
                }
                if (lSTV != null)
                {
                    lSTV.Text = Math.Round(this.resHRV.SDNN, 2).ToString() ?? "";
                }
                if (lLTV != null)
                {
                    lLTV.Text = Math.Round(this.resHRV.SDNN5, 2).ToString() ?? "";
                }
                if (lVLF != null)
                {
                    lVLF.Text = Math.Round(this.resHRV.VLF, 2).ToString() ?? "";
                }
                if (lLF != null)
                {
                    lLF.Text = Math.Round(this.resHRV.LF, 2).ToString() ?? "";
                }
                if (lHF != null)
                {
                    lHF.Text = Math.Round(this.resHRV.HF, 2).ToString() ?? "";
                }
                if (lTP != null)
                {
                    lTP.Text = Math.Round(this.resHRV.TP, 2).ToString() ?? "";
                }
                // LF share in percent of VLF + LF + HF, to one decimal, shown only when TP is
                // non-zero; otherwise the tile keeps its previous text. Example: VLF 200, LF 300,
                // HF 500 gives 30.
                if (lLFp != null && resHRV.TP != 0)
                {
                    lLFp.Text = Math.Round((this.resHRV.LF * 100) / (this.resHRV.VLF + this.resHRV.LF + this.resHRV.HF), 1).ToString() ?? "";
                }
                if (lRMSSD != null)
                {
                    // RMS-SD is rounded to a whole number.
                    lRMSSD.Text = Math.Round(this.resHRV.rmsSD).ToString() ?? "";
                }
                if (lpNN50 != null)
                {
                    lpNN50.Text = this.resHRV.pNN50.ToString() ?? "";
                }
                // LF/HF ratio to one decimal, only when HF is non-zero; 300 / 500 shows 0.6.
                if (lLFHF != null && resHRV.HF != 0)
                {
                    lLFHF.Text = Math.Round(this.resHRV.LF / this.resHRV.HF, 1).ToString() ?? "";
                }
            }
            else
            {
                // Null result: every bound tile is reset to "--".
                if (lAMo != null)
                {
                    lAMo.Text = "--";
                }
                if (lMo != null)
                {
                    lMo.Text = "--";
                }
                if (lSTV != null)
                {
                    lSTV.Text = "--";
                }
                if (lLTV != null)
                {
                    lLTV.Text = "--";
                }
                if (lVLF != null)
                {
                    lVLF.Text = "--";
                }
                if (lLF != null)
                {
                    lLF.Text = "--";
                }
                if (lHF != null)
                {
                    lHF.Text = "--";
                }
                if (lTP != null)
                {
                    lTP.Text = "--";
                }
                if (lLFp != null)
                {
                    lLFp.Text = "--";
                }
                if (lRMSSD != null)
                {
                    lRMSSD.Text = "--";
                }
                if (lpNN50 != null)
                {
                    lpNN50.Text = "--";
                }
                if (lLFHF != null)
                {
                    lLFHF.Text = "--";
                }
            }
            // Raised after the tiles are updated, whether a result was present or not.
            OnHRVChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Watermark compared against RStep in collect_DataChanged; setting it to 1 makes
        /// processing restart on the next eligible pass.
        /// </summary>
        public int DataSizeRRLast
        {
            get { return dataSizeRRLast; }
            set { dataSizeRRLast = value; }
        }

        /// <summary>
        /// Minimum number of new RR samples required between two processing runs; default 5.
        /// </summary>
        public int RStep
        {
            get { return rstep; }
            set { rstep = value; }
        }

        /// <summary>
        /// Maximum window length, in cleaned intervals, passed to the HRV analysis; default 32.
        /// </summary>
        public int RSize
        {
            get { return rsize; }
            set { rsize = value; }
        }

        #endregion
    }
}
