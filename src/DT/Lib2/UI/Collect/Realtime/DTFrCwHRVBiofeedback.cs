/*
 * Shows a live relaxation view built from heart-beat intervals. Each second, collect_DataChanged
 * cleans the newest RR values of CDevice, passes a window of them to
 * DTCaHRVBiofeedback.ProcessRelax and hands the result to SetRelaxResults. SetRelaxResults also
 * receives results computed with a spectrum through SetSpectrumPower. It keeps running tallies of
 * low, middle and high RelaxIndex values, a cumulative score and a bar chart in gv2, while the
 * same tick refreshes the pulse and status text. Device and status changes clear the tallies, and
 * LoadUI must run first so the widgets and gv2 exist.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Ctrl.Media;
using GALRALIX.DT.Lib2.Ctrl.Common;
using GALRALIX.DT.Lib1.DO.Device;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Proc.Ca;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    /// <summary>
    /// Extends DTFrCwTachoBase, which supplies the collect, CDevice and gvRR members used here;
    /// every override awaits the base handler before doing its own work.
    /// </summary>
    public class DTFrCwHRVBiofeedback : DTFrCwTachoBase
    {
        public DTFrCwHRVBiofeedback() { }
        public DTFrCwHRVBiofeedback(IDSContext context) : base(context) { }
        /// <summary>
        /// Loads the XAML layout and then binds each widget by name; a name missing from the layout
        /// leaves its field null, which is why later uses check for null. SetGV2 runs last because
        /// it needs gv2 from the lookup.
        /// </summary>
        public override async Task LoadUI()
        {
            await base.LoadUI();

            Title = GetAppContext().GetText("Stress Reliever");
            await GALRALIX.DT.Lib2.Ctrl.DTView.LoadXamlUIFromFile(this, "DTLib1", "Layout/DTFrCwHRVBiofeedback", this, true);

            gvRR = GetXamlItem(this, "gvRR") as DSGVCtrl;
            gv2 = GetXamlItem(this, "gv2") as DSGVCtrl;
            lTitle = GetXamlItem(this, "lTitle") as Label;
            lText = GetXamlItem(this, "lText") as Label;
            lREMiddle = GetXamlItem(this, "lREMiddle") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lREHigh = GetXamlItem(this, "lREHigh") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lRELow = GetXamlItem(this, "lRELow") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lPulse = GetXamlItem(this, "lPulse") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lRelaxationScore = GetXamlItem(this, "lRelaxationScore") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;

            if (lTitle != null)
                lTitle.Text = GetText("Coherence Ratio");
            if (lREHigh != null)
                lREHigh.SubText = GetText("High");
            if (lREMiddle != null)
                lREMiddle.SubText = GetText("Middle");
            if (lRELow != null)
                lRELow.SubText = GetText("Low");
            if (lPulse != null)
                lPulse.SubText = GetText("Heart Rate");
            if (lRelaxationScore != null)
                lRelaxationScore.SubText = GetText("Relaxation Score");

            await SetGV2();
        }
        public override async Task OnOpened(EventArgs e)
        {
            await base.OnOpened(e);
            await SetShowTachoPulse(true);
        }
        protected DSGVCtrl gv2 = null;
        protected Label lTitle = null;
        protected Label lText = null;
        protected GALRALIX.DT.Lib2.Ctrl.DTWidgetView lPulse = null;
        protected GALRALIX.DT.Lib2.Ctrl.DTWidgetView lRelaxationScore = null;
        protected GALRALIX.DT.Lib2.Ctrl.DTWidgetView lREMiddle = null;
        protected GALRALIX.DT.Lib2.Ctrl.DTWidgetView lREHigh = null;
        protected GALRALIX.DT.Lib2.Ctrl.DTWidgetView lRELow = null;
        protected DTDOHRVBiofeedbackResultBase relaxResults = null;
        /// <summary>
        /// Spectrum stored by SetSpectrumPower; collect_SpectrumChanged computes nothing while this
        /// is null.
        /// </summary>
        protected DTChannelData spe_power = null;

        /// <summary>
        /// Tick of the last throttled pass in collect_DataChanged; the starting value of 0 lets the
        /// first call pass the one-second check.
        /// </summary>
        protected long collect_DataChanged_Last2 = 0;
        /// <summary>
        /// RR count at the last computation. Starting at 1 with RStep 5, the first computation
        /// needs 6 values, and the check for more than 16 raises that to 17.
        /// </summary>
        protected int dataSizeRRLast = 1;
        protected int rstep = 5;
        protected int rsize = 32;

        /// <summary>
        /// Index of the next gv2 point to write; writes stop once it reaches the chart's DataSize
        /// of 1000.
        /// </summary>
        int nbRe = 0;
        /// <summary>
        /// Running sum of the truncated RelaxIndex values, floored at 0 after each step and shown
        /// as the relaxation score.
        /// </summary>
        double preRelax = 0d;
        /// <summary>
        /// Counts of results in the low, middle and high RelaxIndex bands and of all results; each
        /// label shows its band count over RelaxNb.
        /// </summary>
        double RelaxCoherence1 = 0d, RelaxCoherence2 = 0d, RelaxCoherence3 = 0d, RelaxNb = 0d;

        /// <summary>
        /// Computes a result from the raw ChRR values together with spe_power. Unlike
        /// collect_DataChanged, it does not clean the values and needs a full window of 32: with
        /// DataSizeRR 40, firstP is 8 and values 8..39 are used, while 20 values produce nothing.
        /// </summary>
        public virtual async Task collect_SpectrumChanged(object sender, EventArgs e)
        {
            if (collect == null || collect.CollectOptions == null) {
                return;
            }

            if (CDevice == null) {
                return;
            }

            DTDOHRVBiofeedbackResultBase oR = new DTDOHRVBiofeedbackResultBase();
            DTDOHRVBiofeedbackResult pR = new DTDOHRVBiofeedbackResult();
            // Maps Test1 onto difficulty 1 to 3: values up to 1 give 1, 2 gives 2, and 3 or more
            // give 3; the input and output objects carry the same level.
            if (CDevice.Test1 <= 1)
            {
                pR.difficulty = 1;
            }
            else if (CDevice.Test1 == 2)
            {
                pR.difficulty = 2;
            }
            else if (CDevice.Test1 >= 3)
            {
                pR.difficulty = 3;
            }
            oR.difficulty = pR.difficulty;

            int usedSizeBio = 32;
            if (usedSizeBio > CDevice.DataSizeRR)
                usedSizeBio = CDevice.DataSizeRR;
            long firstP = ((long)(CDevice.DataSizeRR - usedSizeBio));

            DTCaHRVBiofeedback caI = new DTCaHRVBiofeedback(DSC, pR);
            if( usedSizeBio >= 32 && CDevice.ChRR != null && spe_power != null)
            {
                caI.ProcessRelax(CDevice.ChRR, firstP, usedSizeBio, spe_power, oR);
                await SetRelaxResults(oR);
            }
        }
        /// <summary>
        /// Runs at most once per second by comparing the current tick with
        /// collect_DataChanged_Last2. It recomputes relaxation when enough new RR values have
        /// arrived, then refreshes pulse and status text while the page is visible and the app is
        /// not in the background.
        /// </summary>
        public override async ValueTask collect_DataChanged(object sender, EventArgs e)
        {
            await base.collect_DataChanged(sender, e);
            if (collect == null || collect.CollectOptions == null)
                return;
            if (CDevice == null || CDevice.D == null || CDevice.S == null || CDevice.ChRR == null || CDevice.ChPrimary == null || ToCloseInProcess == 1)
                return;
            if (Enabled && (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last2) >= 1.0))
            {
                collect_DataChanged_Last2 = DSDateTime.NowTicks();
                if (Enabled)
                {
                    int dse = (int)CDevice.DataSizeRR;
                    DTChannel cr = CDevice.ChRR;
                    // Recomputes only after RStep new values since the last run: with
                    // dataSizeRRLast 40 and RStep 5, DataSizeRR must reach 45.
                    if (cr != null && dse > 16 && dse >= dataSizeRRLast + RStep)
                    {
                        DTDOHRVBiofeedbackResultBase oR = new DTDOHRVBiofeedbackResultBase();
                        DTDOHRVBiofeedbackResult pR = new DTDOHRVBiofeedbackResult();
                        if (CDevice.Test1 <= 1)
                        {
                            pR.difficulty = 1;
                        }
                        else if (CDevice.Test1 == 2)
                        {
                            pR.difficulty = 2;
                        }
                        else if (CDevice.Test1 >= 3)
                        {
                            pR.difficulty = 3;
                        }
                        oR.difficulty = pR.difficulty;

                        DTCaHRVBiofeedback caI = new DTCaHRVBiofeedback(DSC, pR);
                        DTChannel cr1 = new DTChannel();
                        // Works on a cleaned copy of the whole RR channel, so the window below can
                        // be shorter than DataSizeRR.
                        cr1 = DTCaHRV.GetCleanRR(cr, cr1, 7, 0, (int)cr.SizeC, 0);
                        // Takes the newest RSize cleaned values. For example, 50 cleaned values
                        // with RSize 32 give firstP 18 and use values 18..49; 20 cleaned values
                        // are all used from 0; 16 or fewer skip the computation.
                        int usedSizeBio = RSize;
                        if (usedSizeBio > cr1.GetSize(0))
                            usedSizeBio = (int)cr1.GetSize(0);
                        if (usedSizeBio > 16)
                        {
                            long firstP = (int)(cr1.GetSize(0) - usedSizeBio);
                            caI.ProcessRelax(cr1, firstP, usedSizeBio, oR);
                            await SetRelaxResults(oR);
                        }

                        // Updated even when the cleaned window was too short, so the next attempt
                        // waits for another RStep values.
                        dataSizeRRLast = dse;
                    }

                }
                if(Enabled && Visible && !GetAppContext().BackgroundTaskStatus)
                {
                    if (lPulse != null)
                    {
                        // Converts the samples since CDevice.LastBit into milliseconds using
                        // ChPrimary.frequency; at 250 Hz, 1500 samples give 6000 and the pulse
                        // shows --.
                        if((int)(((CDevice.D.DataSize - CDevice.LastBit) * 1000.0) / CDevice.ChPrimary.frequency) < 6000)
                        {
                            int RR = 0;
                            if (CDevice.ChRR != null)
                            {
                                // Reads the newest RR only when DataSizeRR lies within the
                                // channel's size, so the index DataSizeRR - 1 exists.
                                if (CDevice.DataSizeRR > 0 && CDevice.DataSizeRR <= CDevice.ChRR.GetSize(0))
                                    RR = (int)CDevice.ChRR[CDevice.DataSizeRR - 1];
                            }
                            // An RR from 401 to 1999 gives 60000 / RR by integer division, so 800
                            // shows 75 and 850 shows 70.
                            if (RR > 400 && RR < 2000)
                            {
                                if (lPulse != null)
                                    lPulse.Text = (60000 / RR) + "";
                            }
                            else
                            {
                                if (lPulse != null)
                                    lPulse.Text = "--";
                            }
                        }
                        else
                        {
                            lPulse.Text = "--";
                        }
                    }

                    if (collect.Status == DSCollectStatus.COLLECTING)
                    {
                        // Seconds of collected data from the base GetTime, with 1.2 added before
                        // truncating, passed to the status message.
                        int timeS = (int)(GetTime(CDevice, DataSize) + 1.2);
                        UpdateCollectTextMessage(2, 1, 1, timeS, CDevice, collect, lText, null);
                    }
                    else
                    {
                        if (lText != null)
                            lText.Text = "";
                    }
                }
            }
        }
        /// <summary>
        /// Clears the band tallies and the RR step marker before the ToCloseInProcess check, so
        /// they reset even while closing; the labels, score and chart reset only when not closing.
        /// </summary>
        public override async Task collect_DeviceChanged(object sender, EventArgs e)
        {
            await base.collect_DeviceChanged(sender, e);
            dataSizeRRLast = 1;
            RelaxCoherence1 = 0;
            RelaxCoherence2 = 0;
            RelaxCoherence3 = 0;
            RelaxNb = 0;

            if (ToCloseInProcess == 1)
                return;
            if (lRELow != null)
                lRELow.Text = "--";
            if (lREMiddle != null)
                lREMiddle.Text = "--";
            if (lREHigh != null)
                lREHigh.Text = "--";
            if (lREHigh != null)
                lREHigh.Text = "--";
            if (lPulse != null)
                lPulse.Text = "--";
            if (lRelaxationScore != null)
                lRelaxationScore.Text = "--";
            preRelax = 0;

            // Rebuilds the chart, which clears its 1000 points. The point index nbRe is reset
            // with it, so later bars start from the first point.
            nbRe = 0;
            await SetGV2();
        }
        /// <summary>
        /// Same reset as collect_DeviceChanged, except that gv2 and nbRe are kept, so the chart
        /// continues from its current point after a status change.
        /// </summary>
        public override async Task collect_StatusChanged(object sender, EventArgs e)
        {
            await base.collect_StatusChanged(sender, e);
            dataSizeRRLast = 1;
            RelaxCoherence1 = 0;
            RelaxCoherence2 = 0;
            RelaxCoherence3 = 0;
            RelaxNb = 0;

            if (ToCloseInProcess == 1)
                return;
            if (lRELow != null)
                lRELow.Text = "--";
            if (lREMiddle != null)
                lREMiddle.Text = "--";
            if (lREHigh != null)
                lREHigh.Text = "--";
            if (lREHigh != null)
                lREHigh.Text = "--";
            if (lPulse != null)
                lPulse.Text = "--";
            if (lRelaxationScore != null)
                lRelaxationScore.Text = "--";
            preRelax = 0;
        }
        /// <summary>
        /// Configures gv2 as a blue bar-line chart of 1000 zeroed points with a 0..200 value range
        /// and a 20-point window. Returns -1 when gv2 is absent and 1 otherwise.
        /// </summary>
        public async Task<int> SetGV2()
        {
            if (gv2 == null)
                return -1;

            gv2.YLabelNumber = 3;
            gv2.PaintLabelsMode = DSGVCtrlPaintLabelsMode.FIRST_COLUMN;
            gv2.BackColor = DSColor.White;
            gv2.GridSize = new DSSize(12, 6);
            gv2.GridPen = new DSPen(DSColor.FromArgb(218, 225, 232), 1d);
            gv2.GVCursor = null;

            ((DSGVModel1D)gv2.ModelList[0]).PaintCacheMode = DSGVPaintCacheMode.NONE;
            ((DSGVModel1D)gv2.ModelList[0]).GPen = new DSPen(DSColor.Blue, 2);
            ((DSGVModel1D)gv2.ModelList[0]).DrawingMode = DSGVModelDrawingMode1D.BarLine;

            DSGVModelData1D data = (DSGVModelData1D)((DSGVModel1D)gv2.ModelList[0]).Data;
            data.ChCatType = 0;
            data.RDataType = DSDataType.Double64;
            data.RScale.X = 0;
            data.RScale.XScale = 1d;
            data.RScale.V = 0;
            data.RScale.VScale = 1d;
            data.Min = 0d;
            data.Max = 200;
            data.RScale.XLabel = "";
            data.RScale.VLabel = "";
            // Zeroing every point leaves no old bars after a rebuild.
            data.DataSize = 1000;
            for (int i = 0; i < data.DataSize; i++)
                data[i, 0, 0, 0] = 0d;

            gv2.PaintCacheMode = DSGVPaintCacheMode.NONE;
            gv2.View.XMax = 1000;
            gv2.View.XMin = 0;
            gv2.View.X = 0;
            gv2.View.XSize = 20;
            gv2.View.YMax = 200;
            gv2.View.YMin = 0;
            gv2.View.Y = 0;
            gv2.View.YSize = 20;
            return 1;
        }
        public DTChannelData SpectrumPower
        {
            get
            {
                return spe_power;
            }
        }
        /// <summary>
        /// Stores the spectrum and recomputes at once, so a result appears without waiting for the
        /// next data tick.
        /// </summary>
        public async Task SetSpectrumPower(DTChannelData value)
        {
            spe_power = value;
            await collect_SpectrumChanged(this, EventArgs.Empty);
        }
        public DTDOHRVBiofeedbackResultBase RelaxResults
        {
            get
            {
                return relaxResults;
            }
        }
        /// <summary>
        /// Puts RelaxIndex in the high band at 2 or more, the middle band from 0 to below 2, and
        /// the low band below 0, then shows each band's truncated share; after high, middle, middle
        /// the labels read 33%, 66% and 0%.
        /// </summary>
        public async Task SetRelaxResults(DTDOHRVBiofeedbackResultBase value)
        {
            relaxResults = value;
            if (relaxResults != null)
            {
                if (relaxResults.RelaxIndex >= 2)
                {
                    RelaxCoherence3 = RelaxCoherence3 + 1d;
                }
                else if (relaxResults.RelaxIndex >= 0)
                {
                    RelaxCoherence2 = RelaxCoherence2 + 1d;
                }
                else
                {
                    RelaxCoherence1 = RelaxCoherence1 + 1d;
                }
                RelaxNb = RelaxNb + 1;

                // The chart and score use RelaxIndex truncated toward zero, so 1.7 counts as
                // middle above but adds 1 here.
                int index = (int)relaxResults.RelaxIndex;
                if (Enabled && Visible)
                {
                    if (lRELow != null)
                        lRELow.Text = ((int)(RelaxCoherence1 / RelaxNb * 100d)) + "%";
                    if (lREMiddle != null)
                        lREMiddle.Text = ((int)(RelaxCoherence2 / RelaxNb * 100d)) + "%";
                    if (lREHigh != null)
                        lREHigh.Text = ((int)(RelaxCoherence3 / RelaxNb * 100d)) + "%";
                }
                if (gv2 != null)
                {
                    // Each bar is the previous bar plus index, floored at 0, and the first bar
                    // starts from 0; indices 2, -1, -3 give bars 2, 1, 0.
                    double v = 0;
                    if (nbRe > 0 && nbRe < ((DSGVModelData1D)((DSGVModel1D)gv2.ModelList[0]).Data).DataSize)
                        v = ((DSGVModelData1D)((DSGVModel1D)gv2.ModelList[0]).Data)[nbRe - 1, 0, 0, 0];
                    v = v + (double)index;
                    if (v < 0) v = 0.0;
                    if (nbRe < ((DSGVModelData1D)((DSGVModel1D)gv2.ModelList[0]).Data).DataSize)
                        ((DSGVModelData1D)((DSGVModel1D)gv2.ModelList[0]).Data)[nbRe, 0, 0, 0] = v;
                    // Keeps the last 20 points in view, and YSize grows whenever a bar exceeds it,
                    // so the tallest bar stays visible.
                    if (nbRe > 20)
                    {
                        gv2.View.X = nbRe - 20;
                        gv2.View.XSize = 20d;
                    }
                    else
                    {
                        gv2.View.X = 0;
                        gv2.View.XSize = 20;
                    }
                    if (v > gv2.View.YSize)
                        gv2.View.YSize = v;

                    if (Enabled && Visible)
                        gv2.Invalidate();
                }
                // The score follows the same floored running sum as the bars, kept in its own
                // field: 2, -1, -3 shows 2, 1, 0.
                preRelax = preRelax + (double)index;
                if (preRelax <= 0)
                    preRelax = 0;
                lRelaxationScore.Text = preRelax + "";

                // Advanced after the write, so the next result reads this bar as its previous one.
                nbRe = nbRe + 1;
            }
        }
        public int DataSizeRRLast
        {
            get
            {
                return dataSizeRRLast;
            }
            set
            {
                dataSizeRRLast = value;
            }
        }
        /// <summary>
        /// Minimum number of new RR values between computations in collect_DataChanged; default 5.
        /// </summary>
        public int RStep
        {
            get
            {
                return rstep;
            }
            set
            {
                rstep = value;
            }
        }
        /// <summary>
        /// Number of newest cleaned RR values passed to ProcessRelax; default 32.
        /// </summary>
        public int RSize
        {
            get
            {
                return rsize;
            }
            set
            {
                rsize = value;
            }
        }
    }
}
