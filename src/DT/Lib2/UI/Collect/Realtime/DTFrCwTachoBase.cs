/*
 * Draws a rolling heart-rate or tachogram trace for the active device's RR channel in a graph
 * control looked up by name in the view. Creation sets the pixel size and finds the gvRR control.
 * SetGVRR then configures scales and a single line model for the channel, and runs again whenever
 * the active device or the pulse mode changes. On each data change the newest 60 RR samples are
 * copied into the graph buffer, converted to beats per minute in heart-rate mode, and the graph is
 * repainted; a device change zeroes the buffer.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.UI.Collect;
using GALRALIX.Lib.Ctrl.Consoles;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    /// <summary>
    /// Summary description for DTFrCwTachoBase
    /// </summary>
    public class DTFrCwTachoBase : DTFrCwBase
    {
        public GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl gvRR;

        /// <summary>
        /// Holds the RR sample count seen at the last data update; it is reset to 0 on device
        /// changes.
        /// </summary>
        protected int DataSizeRRTachoBase;

        /// <summary>
        /// Defaults to true, so SetGVRR draws heart rate rather than a raw tachogram unless
        /// SetShowTachoPulse turns it off.
        /// </summary>
        private bool showTachoPulse = true;

        protected double PixelSize = 1;

        /// <summary>
        /// Sets the number of points drawn: the trace spans the newest 60 RR samples.
        /// </summary>
        protected static int gvRRDataSize = 60;
        /// <summary>
        /// An RR channel with this many samples or more is drawn as zeros.
        /// </summary>
        protected static int maxRR = 100000;


        public DTFrCwTachoBase(GALRALIX.Lib.Ctrl.IDSContext context) : base(context)
        {
        }

        public DTFrCwTachoBase()
        {
        }


        /// <summary>
        /// Graph setup runs only after base creation has completed.
        /// </summary>
        public override async ValueTask OnCreated(EventArgs e)
        {
            await base.OnCreated(e);
            await AfterInitializeComponent1();
        }

        protected override void Dispose(bool disposing)
        {
            if (gvRR != null)
            { gvRR.Dispose1(disposing); }
           
            base.Dispose(disposing);
        }


        #region Component Initialization

        public virtual async Task AfterInitializeComponent1()
        {
            PixelSize = GALRALIX.DT.Lib2.Ctrl.DTUIHelper.GetPixelSize(this, 1);
            await LoadUI();
        }

        public virtual async Task LoadUI()
        {
            // Resolves the graph by name; if it is absent, gvRR is null and SetGVRR and the data
            // handler return without drawing.
            gvRR = GetXamlItem(this, "gvRR") as GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl;
            if (gvRR?.GV != null)
            {
                gvRR.BackColor = DSColor.White;
                gvRR.BorderColor = DSColor.White;
                gvRR.GV.ShowTitleMode = 1;
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the graph for a channel: it clears existing models, adds one red line model
        /// sized to gvRRDataSize, and copies the channel's scale, labels and type into its data. It
        /// returns without changes if the control or the channel is missing.
        /// </summary>
        public async Task SetGVRR(DSGVCtrl gvRR, DTChannel chRR)
        {
            if (gvRR == null || gvRR.GV == null || chRR == null)
            { return; }
            gvRR.GV.YLabelNumber = 2;
            gvRR.GV.BackColor = DSColor.White;
            gvRR.GV.GridSize = new GALRALIX.Lib.Drawing.DSSize(12, 6);
            gvRR.GV.GridPen = DSPen.GatPen(DSColor.FromArgb(218, 225, 232),1);
            gvRR.GV.GVCursor = null;
            gvRR.ScrollBarH.Visible = false;
            gvRR.ScrollBarV.Visible = false;

            DTChannel chData = chRR;
            if (chData == null)
            { return; }

            gvRR.GV.ModelList.Clear();
            GALRALIX.Lib.Ctrl.Graphic.DSGVModel1D model1 = new DSGVModel1D();
            gvRR.GV.ModelList.Add(model1);
            model1.PaintCacheMode = GALRALIX.Lib.Ctrl.Graphic.DSGVModelPaintCacheMode.None;
            model1.GPen = GALRALIX.Lib.Drawing.DSPen.GatPen(GALRALIX.Lib.Drawing.DSColor.Red, PixelSize);
            GALRALIX.Lib.Ctrl.Graphic.Data.DSGVModelData1D data1D = model1.Data as DSGVModelData1D;

            model1.DrawingMode = GALRALIX.Lib.Ctrl.Graphic.DSGVModelDrawingMode1D.GraphLine1;
            data1D.ChCatType = (long)chData.ch_cattype;
            data1D.RDataType = chData.data_type;
            data1D.RDataType1 = chData.data_type1;
            data1D.RDataType2 = chData.data_type2;
            data1D.RScale.X = chData.XStart;
            data1D.RScale.XScale = chData.XStep;
            data1D.RScale.V = chData.VStart;
            data1D.RScale.VScale = chData.VStep;
            // Min and Max are converted to raw sample units: with VStart 0 and VStep 2, a channel
            // Min of 300 becomes 150.
            data1D.Min = (chData.Min - chData.VStart) / chData.VStep;
            data1D.Max = (chData.Max - chData.VStart) / chData.VStep;
            data1D.RScale.XLabel = chData.XLabel;
            data1D.RScale.VLabel = chData.VLabel;
            data1D.DataSize = gvRRDataSize;
            gvRR.GV.PaintCacheMode = DSGVPaintCacheMode.None;
            gvRR.GV.View.XMin = 0;
            gvRR.GV.View.XMax = gvRRDataSize;
            gvRR.GV.View.X = gvRR.GV.View.XMin;
            gvRR.GV.View.XSize = gvRR.GV.View.XMax;

            // Heart-rate mode applies whenever showTachoPulse is true, even for an RR channel.
            // ChCatType 9 on the data tells collect_DataChanged to convert RR milliseconds to
            // beats per minute.
            if (chData.ch_cattype == DTChCatType.HeartRate || showTachoPulse)
            {
                data1D.RScale.VLabel = GetText("HR");
                gvRR.Text = GetText("Heart Rate");
                data1D.ChCatType = 9;

                // The Y axis spans 30 to 230 beats per minute, with the visible window starting at
                // 40 and 100 tall; it widens to 140 or 160 for the listed test types.
                gvRR.GV.View.YMax = 230;
                gvRR.GV.View.YMin = 30;
                gvRR.GV.View.Y = 40;
                gvRR.GV.View.YSize = 100;
                if (this.CDevice != null)
                {
                    if (CDevice.Test == DTTestType.VitalSign || CDevice.Test == DTTestType.RemoteSessionTest)
                    {
                        gvRR.GV.View.YSize = 140;
                    }
                }

                if (this.CDevice != null && (CDevice.Test == DTTestType.PhysicalActivity ||
                     CDevice.Test == DTTestType.ExerciseReserve || CDevice.Test == DTTestType.ECG))
                {
                    gvRR.GV.View.YSize = 160;
                }
            }
            else
            {
                // Tachogram mode keeps raw RR values: axis limits come from the channel range, and
                // the window starts at 400 (300 for activity tests) with a height of 1600.
                gvRR.Text = GetText("Tachogram");
                gvRR.GV.View.YMax = data1D.Max;
                gvRR.GV.View.YMin = data1D.Min;
                gvRR.GV.View.Y = 400;
                if (this.CDevice != null)
                {
                    if (CDevice.Test == DTTestType.PhysicalActivity || CDevice.Test == DTTestType.ExerciseReserve)
                    {
                        gvRR.GV.View.Y = 300;
                    }

                }
                gvRR.GV.View.YSize = 1600;
            }

            gvRR.ScrollBarH.Visible = false;
            gvRR.ScrollBarH.Enabled = false;
            gvRR.ScrollBarH.Step = -1;
            gvRR.ScrollBarH.Step1 = -1;
            gvRR.ScrollBarH.Step2 = -1;
            gvRR.ScrollBarV.Visible = false;
            gvRR.ScrollBarV.Enabled = false;
            gvRR.ScrollBarV.Step = -1;
            gvRR.ScrollBarV.Step1 = -1;
            gvRR.ScrollBarV.Step2 = -1;

            gvRR.InvalidateLayout();
        }

        #region Collect Events

        public override async ValueTask collect_DataChanged(object sender, EventArgs e)
        {
            // Updates are ignored while closing, during background tasks, or when no collector,
            // device data or signal is present.
            if (ToCloseInProcess == 1)
            { return; }
            
            if (collect == null || CDevice?.D == null || CDevice.S == null || collect.CollectOptions == null || ToCloseInProcess == 1 || GetAppContext().BackgroundTaskStatus)
            { return; }

            if (Enabled)
            {
                double ds = CDevice.D.DataSize;
                if (CDevice.ChRR != null)
                {
                    int nbBits = 0;
                    // lastBits is captured before nbBits is read, so it is 0, and the redraw check
                    // passes whenever the RR channel holds at least one sample.
                    int lastBits = nbBits;
                    nbBits = (int)CDevice.ChRR.SizeC;

                    if (Visible && lastBits < nbBits && gvRR != null)
                    {
                        if(gvRR?.GV?.ModelList != null)
                        {
                            if (gvRR?.GV?.ModelList.Count > 0 && gvRR.GV.ModelList[0] != null && (gvRR.GV.ModelList[0] is DSGVModel1D))
                            {
                                DSGVModelData1D data1D = (gvRR.GV.ModelList[0] as DSGVModel1D)?.Data as DSGVModelData1D;

                                if (data1D != null)
                                {
                                    // A buffer with no size triggers SetGVRR for the current RR
                                    // channel.
                                    if (data1D.DataSize <= 0)
                                    { await SetGVRR(gvRR, CDevice.ChRR); }

                                    double v = 0;
                                    // Copies the newest samples right-aligned: with 100 samples
                                    // and 60 slots, slot i takes sample 40 + i; with only 10
                                    // samples, the first 50 slots stay 0.
                                    for (int i = 0; i < data1D.DataSize; i++)
                                    {
                                        v = 0;
                                        if ((nbBits - data1D.DataSize + i >= 0) && (nbBits < maxRR))
                                        {
                                            v = CDevice.ChRR[nbBits - data1D.DataSize + i, 0, 0, 0];
                                            if (CDevice.ChRR.ch_cattype == DT.Lib1.DO.DTChCatType.RR || CDevice.ChRR.ch_cattype == DT.Lib1.DO.DTChCatType.RR1)
                                            {
                                                // In heart-rate mode, an 800 ms interval becomes
                                                // 60000 / 800 = 75 beats per minute; a zero value
                                                // stays 0 and is never divided.
                                                if (data1D.ChCatType == 9 && v != 0)
                                                { v = 60000 / v; }
                                            }
                                        }
                                        data1D[i, 0, 0, 0] = v;
                                    }

                                    // Repaints once, after the whole buffer has been refilled.
                                    gvRR.GV.Invalidate(false);
                                }
                            }
                        }                        
                    }
                    DataSizeRRTachoBase = nbBits;
                }
                DataSize = ds;
            }
        }

        public override async Task collect_DeviceChanged(object sender, EventArgs e)
        {
            // Counters are reset before the base handler runs, and the buffer is zeroed
            // afterwards, so the previous device's trace is not shown for the new one.
            DataSize = 0;
            DataSizeRRTachoBase = 0;
            await base.collect_DeviceChanged(sender, e);
            if (ToCloseInProcess == 1)
            { return; }

            if (gvRR != null && gvRR.GV != null && gvRR.GV.ModelList != null && gvRR.GV.ModelList.Count > 0 && gvRR.GV.ModelList[0] != null && (gvRR.GV.ModelList[0] is DSGVModel1D))
            {
                DSGVModelData1D data1D = (gvRR.GV.ModelList[0] as DSGVModel1D).Data as DSGVModelData1D;
                if (data1D != null)
                {
                    for (int i = 0; i < data1D?.DataSize; i++)
                    {
                        data1D[i, 0, 0, 0] = 0;
                    }
                }
            }
        }

        public override async Task collect_StatusChanged(object sender, EventArgs e)
        {
            await base.collect_StatusChanged(sender, e);
        }



        #endregion

        #region Properties
        /// <summary>
        /// After the base switches device, the graph is rebuilt for the new device's RR channel;
        /// when that channel is null, SetGVRR returns and the graph keeps its old setup.
        /// </summary>
        public override async Task SetActiveCDevice(DTCDevice value)
        {
            await base.SetActiveCDevice(value);
            DataSizeRRTachoBase = 0;
            await SetGVRR(gvRR, CDevice?.ChRR);
        }

       /// <summary>
       /// Reads and writes the same gvRR field, so assigning it replaces the control that every
       /// method here draws into.
       /// </summary>
       public DSGVCtrl GVTacho
        {
            get { return gvRR; }
            set { gvRR = value; }
        }


        public bool ShowTachoPulse
        {
            get { return showTachoPulse; }
        }

        /// <summary>
        /// Changing the mode rebuilds the graph at once, so the scales and the bpm conversion match
        /// the new mode.
        /// </summary>
        public async Task SetShowTachoPulse(bool value)
        {
            showTachoPulse = value;
            await SetGVRR(gvRR, CDevice?.ChRR);
        }
        #endregion
    }
}
