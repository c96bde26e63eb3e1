/*
 * Runs a physical-activity analysis again and again on the RR channel of the device that is
 * collecting, and shows the latest result as widget values and three graphs. collect_DataChanged
 * runs its work at most once per second. Once at least RStep new RR samples have arrived, it calls
 * collect_DataProcess, which analyzes the last RSize samples on the UI thread and hands the new
 * result to SetResult. SetResult disposes the previous result and fills every widget (or "--"). It
 * keeps a running EPOC peak per device in a static table, redraws the graphs and raises
 * ResultChanged. Device or status changes clear the result, the processed sample count and the
 * EPOC peak table.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GALRALIX.Lib.Data;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Proc.Ca;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Sys;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
  /// <summary>
  /// gvRR, CDevice, collect, GetTime and UpdateCollectTextMessage are used here but not declared in
  /// this class, so they come from the base class chain.
  /// </summary>
  public class DTFrCwTraining : DTFrCwTachoBase
  {
    #region Members
    /// <summary>
    /// Graph controls looked up by name from the layout. Each stays null when the layout lacks it,
    /// and every method that uses one checks for null first.
    /// </summary>
    protected DSGVCtrl gvEnergy;
    protected DSGVCtrl gvTraining;
    protected DSGVCtrl gvRecovery;
    /// <summary>
    /// Value widgets looked up with "as", so any one may be null. Every write to them is
    /// null-checked.
    /// </summary>
    private DTWidgetView lVO2_Average;
    private DTWidgetView lEPOC_Level;
    private DTWidgetView lEPOC;
    private DTWidgetView lEPOC_Max;
    private DTWidgetView lEnergy_Carbohydrates;
    private DTWidgetView lEnergy_Fats;
    private DTWidgetView lEnergy_Average;
    private DTWidgetView lEnergy_Total;
    private DTWidgetView lTraining_Recovery;
    private DTWidgetView lTraining_Slow;
    private DTWidgetView lTraining_Fast;
    private DTWidgetView lTraining_VO2Max;
    private DTWidgetView lVO2Max_30_50;
    private DTWidgetView lVO2Max_0_30;
    private DTWidgetView lVO2Max_50_75;
    private DTWidgetView lVO2Max_75_100;
    private DTWidgetView lVO2Max_Average;
    private DTWidgetView lActivity_Recovery;
    private DTWidgetView lActivity_Stress;
    private Xamarin.Forms.Label lText;
    private Xamarin.Forms.Label lError;
    /// <summary>
    /// Result now on display. This screen owns it: SetResult disposes it before storing a
    /// replacement.
    /// </summary>
    protected DTDOPhysicalActivityResult result;
    /// <summary>
    /// RR sample count at the last analysis. Reset to 0 on device or status change, or when the
    /// device count drops below it.
    /// </summary>
    private int dataSizeRRLast = 0;
    /// <summary>
    /// Static, so it is shared by every instance of this screen. It maps the active device code to
    /// the highest EPOC peak shown so far and is replaced by an empty table on device or status
    /// change.
    /// </summary>
    static DSHashtable EPOC_Max = new DSHashtable();
    /// <summary>
    /// Minimum number of new RR samples needed before another analysis runs.
    /// </summary>
    private int rstep = 20;
    /// <summary>
    /// Largest number of most recent RR samples fed to one analysis.
    /// </summary>
    private int rsize = 2000;
    #endregion

    #region Constructor
    public DTFrCwTraining() : base()
    {
    }
    public DTFrCwTraining(IDSContext context) : base(context)
    {
    }
    #endregion

    #region Properties

    #endregion

    #region Form Handling
    /// <summary>
    /// Order matters: the base UI loads first, then the layout, then the named controls are looked
    /// up. InitializeGV runs last because it configures the graph fields assigned here.
    /// </summary>
    public async override Task LoadUI()
    {
      await base.LoadUI();

      Title = GetAppContext().GetText("Training");

      await DTView.LoadXamlUIFromFile(this, "DTLib1", "Layout/DTFrCwTraining", this, true);

      // Hides the inherited RR graph. OnOpened hides it again after the base open runs.
      gvRR = GetXamlItem(this, "gvRR") as DSGVCtrl;
      if (gvRR != null)
        gvRR.Visible = false;

      gvEnergy = GetXamlItem(this, "gvEnergy") as DSGVCtrl;
      gvTraining = GetXamlItem(this, "gvTraining") as DSGVCtrl;
      gvRecovery = GetXamlItem(this, "gvRecovery") as DSGVCtrl;
      lVO2_Average = GetXamlItem(this, "lVO2_Average") as DTWidgetView;
      lEPOC_Level = GetXamlItem(this, "lEPOC_Level") as DTWidgetView;
      lEPOC = GetXamlItem(this, "lEPOC") as DTWidgetView;
      lEPOC_Max = GetXamlItem(this, "lEPOC_Max") as DTWidgetView;
      lEnergy_Carbohydrates = GetXamlItem(this, "lEnergy_Carbohydrates") as DTWidgetView;
      lEnergy_Fats = GetXamlItem(this, "lEnergy_Fats") as DTWidgetView;
      lEnergy_Average = GetXamlItem(this, "lEnergy_Average") as DTWidgetView;
      lEnergy_Total = GetXamlItem(this, "lEnergy_Total") as DTWidgetView;
      lTraining_Recovery = GetXamlItem(this, "lTraining_Recovery") as DTWidgetView;
      lTraining_Slow = GetXamlItem(this, "lTraining_Slow") as DTWidgetView;
      lTraining_Fast = GetXamlItem(this, "lTraining_Fast") as DTWidgetView;
      lTraining_VO2Max = GetXamlItem(this, "lTraining_VO2Max") as DTWidgetView;
      lVO2Max_30_50 = GetXamlItem(this, "lVO2Max_30_50") as DTWidgetView;
      lVO2Max_0_30 = GetXamlItem(this, "lVO2Max_0_30") as DTWidgetView;
      lVO2Max_50_75 = GetXamlItem(this, "lVO2Max_50_75") as DTWidgetView;
      lVO2Max_75_100 = GetXamlItem(this, "lVO2Max_75_100") as DTWidgetView;
      lVO2Max_Average = GetXamlItem(this, "lVO2Max_Average") as DTWidgetView;
      lActivity_Recovery = GetXamlItem(this, "lActivity_Recovery") as DTWidgetView;
      lActivity_Stress = GetXamlItem(this, "lActivity_Stress") as DTWidgetView;
      lError = GetXamlItem(this, "lError") as Xamarin.Forms.Label;
      lText = GetXamlItem(this, "lText") as Xamarin.Forms.Label;

      if (lTraining_Fast != null)
        lTraining_Fast.ForeColor = DSColor.FromArgb(232, 99, 46);
      if (lEPOC_Level != null)
        lEPOC_Level.ForeColor = DSColor.DarkRed;
      if (lEnergy_Average != null)
        lEnergy_Average.ForeColor = DSColor.FromArgb(105, 105, 105);
      if (lEnergy_Total != null)
        lEnergy_Total.ForeColor = DSColor.FromArgb(105, 105, 105);
      if (lVO2_Average != null)
        lVO2_Average.ForeColor = DSColor.FromArgb(105, 105, 105);
      if (lEPOC != null)
        lEPOC.ForeColor = DSColor.DarkRed;
      if (lEnergy_Carbohydrates != null)
        lEnergy_Carbohydrates.ForeColor = DSColor.FromArgb(32, 82, 163);
      if (lEPOC_Max != null)
        lEPOC_Max.ForeColor = DSColor.DarkRed;
      if (lEnergy_Fats != null)
        lEnergy_Fats.ForeColor = DSColor.FromArgb(232, 99, 46);
      if (lVO2Max_Average != null)
        lVO2Max_Average.ForeColor = DSColor.FromArgb(105, 105, 105);
      if (lTraining_Recovery != null)
        lTraining_Recovery.ForeColor = DSColor.FromArgb(102, 205, 170);
      if (lTraining_Slow != null)
        lTraining_Slow.ForeColor = DSColor.FromArgb(83, 137, 200);
      if (lVO2Max_30_50 != null)
        lVO2Max_30_50.ForeColor = DSColor.FromArgb(83, 137, 200);
      if (lVO2Max_0_30 != null)
        lVO2Max_0_30.ForeColor = DSColor.Gray;
      if (lVO2Max_50_75 != null)
        lVO2Max_50_75.ForeColor = DSColor.FromArgb(32, 82, 163);
      if (lVO2Max_75_100 != null)
        lVO2Max_75_100.ForeColor = DSColor.DarkRed;
      if (lTraining_VO2Max != null)
        lTraining_VO2Max.ForeColor = DSColor.Red;
      if (lActivity_Recovery != null)
        lActivity_Recovery.ForeColor = DSColor.Green;
      if (lActivity_Stress != null)
        lActivity_Stress.ForeColor = DSColor.Red;
      if (lText != null)
        lText.TextColor = (Xamarin.Forms.Color)DSColor.Black;
      if (lError != null)
        lError.TextColor = (Xamarin.Forms.Color)DSColor.DarkRed;

      // The four VO2max band captions are fixed strings. The other captions go through GetText and
      // fall back to "" when it returns null.
      if (lVO2Max_0_30 != null)
        lVO2Max_0_30.SubText = "0-35% VO2max";
      if (lVO2Max_30_50 != null)
        lVO2Max_30_50.SubText = "35-50% VO2max";
      if (lVO2Max_50_75 != null)
        lVO2Max_50_75.SubText = "51-75% VO2max";
      if (lVO2Max_75_100 != null)
        lVO2Max_75_100.SubText = "76-100% VO2max";
      if (lTraining_Recovery != null)
        lTraining_Recovery.SubText = GetText("Active recovery") ?? "";
      if (lTraining_Slow != null)
        lTraining_Slow.SubText = GetText("Slow distance") ?? "";
      if (lTraining_Fast != null)
        lTraining_Fast.SubText = GetText("Fast distance") ?? "";
      if (lTraining_VO2Max != null)
        lTraining_VO2Max.SubText = GetText("VO2max") ?? "";
      if (lVO2Max_Average != null)
        lVO2Max_Average.SubText = GetText("%VO2max") ?? "";
      if (lVO2_Average != null)
        lVO2_Average.SubText = GetText("VO2") ?? "";
      if (lEPOC_Max != null)
        lEPOC_Max.SubText = GetText("EPOC peak") ?? "";
      if (lEPOC != null)
        lEPOC.SubText = GetText("EPOC") ?? "";
      if (lEPOC_Level != null)
        lEPOC_Level.SubText = GetText("Training Effect Level") ?? "";
      if (lEnergy_Fats != null)
        lEnergy_Fats.SubText = GetText("Fat") ?? "";
      if (lEnergy_Carbohydrates != null)
        lEnergy_Carbohydrates.SubText = GetText("Carbohydrate") ?? "";
      if (lEnergy_Average != null)
        lEnergy_Average.SubText = GetText("Average Calories") ?? "";
      if (lEnergy_Total != null)
        lEnergy_Total.SubText = GetText("Total Calories") ?? "";
      if (lActivity_Stress != null)
        lActivity_Stress.SubText = GetText("Mental Stress") ?? "";
      if (lActivity_Recovery != null)
        lActivity_Recovery.SubText = GetText("Relaxing") ?? "";
      await InitializeGV();
    }
    /// <summary>
    /// Drops every ResultChanged subscriber before the base disposal runs.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      onResultChanged = null;
      base.Dispose(disposing);
    }

    /// <summary>
    /// Runs after the base handler, so the RR graph ends up hidden whatever the base open did.
    /// </summary>
    public async override Task OnOpened(EventArgs e)
    {
      await base.OnOpened(e);
      if (gvRR != null)
        gvRR.Visible = false;
    }
    #endregion

    #region Collect
    /// <summary>
    /// Elapsed collection time, taken as GetTime plus 1.2 and truncated to an int; e.g. 59.9 gives
    /// 61. The graph setters divide it by 60 to place the minute axis.
    /// </summary>
    int curentTime;
    /// <summary>
    /// Tick count of the last update that passed the one-second gate.
    /// </summary>
    protected long collect_DataChanged_Last2 = 0;
    /// <summary>
    /// Set to 1 while an analysis is queued or running, so no second one starts.
    /// </summary>
    protected int collect_DataChanged_Process_Status = 0;
    /// <summary>
    /// Returns early when there is no collect, no options, no device, no RR channel or an empty
    /// channel, or when closing is in progress. It does work only while visible, enabled, not in a
    /// background task, and at least one second after the last accepted update.
    /// </summary>
    public async override ValueTask collect_DataChanged(object sender, EventArgs e)
    {
      await base.collect_DataChanged(sender, e);
      if (this.collect == null || this.collect.CollectOptions == null ||
        this.ToCloseInProcess == 1 || this.CDevice == null || this.CDevice.ChRR == null || this.CDevice.ChRR.Size <= 0)
        return;
      int bb = this.CDevice.DataSizeRR;
      if (this.Visible && this.Enabled &&
        !this.GetAppContext().BackgroundTaskStatus &&
        DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last2) >= 1.0)
      {
        collect_DataChanged_Last2 = DSDateTime.NowTicks();
        bb = CDevice.DataSizeRR;
        // A count lower than the last processed one means a new recording, so processing restarts
        // from zero.
        if (dataSizeRRLast > bb) dataSizeRRLast = 0;
        DTChannel ch = this.CDevice.ChRR;
        if (ch != null)
        {
          // Example: with dataSizeRRLast 100 and RStep 20, 119 samples do nothing and 120 start an
          // analysis, if no other is pending. collect_DataProcess only queues an async lambda it
          // cannot await, so dataSizeRRLast advances without waiting for the analysis to finish.
          // The status flag keeps a second run out.
          if (bb > 32 && bb >= dataSizeRRLast + this.RStep && collect_DataChanged_Process_Status == 0)
          {
            await collect_DataProcess(ch, dataSizeRRLast, bb);
            dataSizeRRLast = bb;
          }
          // At 90 samples or fewer, the display is reset to "--" with a data-too-short error, even
          // in a tick that just queued an analysis.
          if (bb <= 90)
          {
            await SetResult(null);
            if (lError != null)
              lError.Text = this.GetText("Error") + ": " + this.GetText("Data size is too short");
          }
        }
        if (this.CDevice.ChRR == null || this.CDevice.ChRR.Size <= 0)
        {
          await SetResult(null);
          if (this.lError != null)
            lError.Text = this.GetText("Error") + ": " + this.GetText("Data size is too short");
        }
        // Status 1 is collecting: elapsed time text is shown. Any other status clears the text.
        if (this.collect.Status == 1)//Collecting
        {
          curentTime = (int)(GetTime(this.CDevice, this.DataSize) + 1.2);
          this.UpdateCollectTextMessage(2, 1, 1, curentTime, this.CDevice, collect, lText, null);
        }
        else
        {
          if (this.lText != null)
            this.lText.Text = "";
        }
      }
    }

    /// <summary>
    /// Sets the busy flag before queueing, and the queued lambda clears it on every exit. That
    /// includes the early return and any exception, since the catch swallows it and the reset
    /// follows.
    /// </summary>
    public virtual async Task collect_DataProcess(DTChannel ch, int indexLast, int indexNew)
    {
      collect_DataChanged_Process_Status = 1;
      DSAsyncHelper.RunOnUIThread(new Action(async () =>
      {
        try
        {
          int a = indexNew;
          // Strips the arrays from the result still on display, so that during the new computation
          // it holds only the summary values its widgets already show.
          var result0 = result;
          if (result0 != null)
          {
            result0.data_hr = null;
            result0.data_energy = null;
            result0.data_weight = null;
            result0.data_training = null;
            result0.data_activity = null;
            result0.data_vo2max = null;
            result0.data_sdnn = null;
            result0.data_vlf = null;
            result0.data_lf = null;
            result0.data_hf = null;
            result0.data_tp = null;
            result0.data_rmsSD = null;
            result0.tacho = null;
            result0.spectar = null;
            result0.histo = null;
          }
          var newResult = new DTDOPhysicalActivityResult();
          DTCaPhysicalActivity caPA = new DTCaPhysicalActivity(this.DSC, newResult);

          // Window is n = min(RSize, indexNew), starting at i0 = indexNew - n. For example, 2500
          // samples with RSize 2000 give i0 500, n 2000; 150 samples give i0 0, n 150.
          int n = rsize;
          if (n > a) n = a;
          curentTime = (int)(GetTime(this.CDevice, this.DataSize) + 1.2);
          if (n > 32)
          {
            int i0 = a - n;
            if (result0 != null)
              result0.data_epoc = null;

            caPA.process_mode = 3;
            if (this.CDevice != null &&
              this.CDevice.S != null && this.CDevice.ChRR != null)
            {
              // Builds a fresh signal holding the device's RR channel plus its measurement,
              // patient and signal info, then analyzes n samples starting at i0.
              DTSignal s1 = new DTSignal();
              s1.AddChannel(this.CDevice.ChRR, false);
              s1.measurementinfo = this.CDevice.S.measurementinfo;
              s1.patientinfo = this.CDevice.S.patientinfo;
              s1.signalinfo = this.CDevice.S.signalinfo;
              await caPA.ProcessAsync(s1, 0, i0, n);
            }

            // If the screen was hidden, disabled or sent to background while analyzing, the new
            // result is dropped and the flag cleared so a later tick can retry.
            if (this == null || this.GetAppContext().BackgroundTaskStatus || !Visible || !Enabled)
            {
              collect_DataChanged_Process_Status = 0;
              return;
            }

            if (lError != null)
              lError.Text = "";
            if ((newResult == null) && lError != null)
              lError.Text = GetText("Error") + ": " + caPA.SError;

            // SetResult takes ownership of the new result and disposes the one it replaces.
            await SetResult(newResult);

            // After display, drops the HRV arrays, tachogram, spectrum and histogram. None of the
            // graph setters read them, so only vo2max, epoc, training, energy, weight, activity
            // and hr data remain.
            if (newResult != null)
            {
              newResult.data_sdnn = null;
              newResult.data_vlf = null;
              newResult.data_lf = null;
              newResult.data_hf = null;
              newResult.data_tp = null;
              newResult.data_rmsSD = null;
              newResult.tacho = null;
              newResult.spectar = null;
              newResult.histo = null;
            }
          }
          else
          {
            // 32 samples or fewer are too few to analyze, so the display is cleared with an error
            // instead.
            await SetResult(null);
            if (lError != null)
              lError.Text = this.GetText("Error") + ": " + this.GetText("Data size is too short");
          }
        }
        catch { }
        collect_DataChanged_Process_Status = 0;
      }));
    }
    /// <summary>
    /// Clears the result and processed count, and empties the EPOC peak table for all devices,
    /// because it is static.
    /// </summary>
    public async override Task collect_DeviceChanged(object sender, EventArgs e)
    {
      await base.collect_DeviceChanged(sender, e);
      await SetResult(null);
      dataSizeRRLast = 0;
      EPOC_Max = new DSHashtable(); 
    }
    /// <summary>
    /// Same reset as a device change, so a new recording starts with no carried-over peak.
    /// </summary>
    public async override Task collect_StatusChanged(object sender, EventArgs e)
    {
      await base.collect_StatusChanged(sender, e);
      await SetResult(null);
      dataSizeRRLast = 0;
      EPOC_Max = new DSHashtable(); 
    }
    #endregion

    #region Physical Activity
    /// <summary>
    /// Applies one shared style to all three graphs and configures model 0, which comes from the
    /// layout. It appends a second model to gvEnergy and gvTraining, so it must run only once; each
    /// extra call adds another model.
    /// </summary>
    public async Task InitializeGV()
    {
      if (gvEnergy != null)
      {
        gvEnergy.Text = GetText("Energy Expenditure");
        gvEnergy.PaintLabelsMode = DSGVCtrlPointModeLabel.Value;
        gvEnergy.YLabelNumber = 2;
        gvEnergy.XLabelNumber = 2;
        gvEnergy.XLabelRound = 1;
        gvEnergy.BackColor = DSColor.White;
        gvEnergy.GridSize = new DSSize(18, 6);
        gvEnergy.GridPen = new DSPen(DSColor.FromArgb(218, 225, 232), 1);
        ((DSGVModel1D)(object)(gvEnergy.ModelList[0])).PaintCacheMode = DSGVModelPaintCacheMode.None;
        ((DSGVModel1D)(object)(gvEnergy.ModelList[0])).GPen = null;
        ((DSGVModel1D)(object)(gvEnergy.ModelList[0])).GBrush = new DSSolidBrush(DSColor.FromArgb(32, 82, 163)); //DarkBlue
        ((DSGVModel1D)(object)(gvEnergy.ModelList[0])).DrawingMode = DSGVModelDrawingMode1D.Bars;
        // Model 1 is filled by SetGVEnergy with energy scaled by weight, drawn as orange bars over
        // model 0.
        gvEnergy.ModelList.Add(new DSGVModel1D());
        ((DSGVModel1D)(object)(gvEnergy.ModelList[1])).DrawingMode = DSGVModelDrawingMode1D.Bars;
        ((DSGVModel1D)(object)(gvEnergy.ModelList[1])).PaintCacheMode = DSGVModelPaintCacheMode.None;
        ((DSGVModel1D)(object)(gvEnergy.ModelList[1])).GPen = null;
        ((DSGVModel1D)(object)(gvEnergy.ModelList[1])).GBrush = new DSSolidBrush(DSColor.FromArgb(232, 99, 46)); //Orange
        // Translucent blue cursor with zero size.
        gvEnergy.GVCursor.CursorBrush = new DSSolidBrush(DSColor.FromArgb(60, 0, 0, 255));
        gvEnergy.GVCursor.DefaultView = 0;
        gvEnergy.GVCursor.CursorSize = new DSSize(0, 0);
      }
      if (gvTraining != null)
      {
        gvTraining.Text = GetText("Physical Workload");
        gvTraining.PaintLabelsMode = DSGVCtrlPointModeLabel.Value;
        gvTraining.YLabelNumber = 2;
        gvTraining.XLabelNumber = 2;
        gvTraining.XLabelRound = 1;
        gvTraining.BackColor = DSColor.White;
        gvTraining.GridSize = new DSSize(18, 6);
        gvTraining.GridPen = new DSPen(DSColor.FromArgb(218, 225, 232), 1);
        ((DSGVModel1D)(object)(gvTraining.ModelList[0])).PaintCacheMode = DSGVModelPaintCacheMode.None;
        ((DSGVModel1D)(object)(gvTraining.ModelList[0])).GPen = null;
        ((DSGVModel1D)(object)(gvTraining.ModelList[0])).GBrush = new DSSolidBrush(DSColor.LightGray);
        ((DSGVModel1D)(object)(gvTraining.ModelList[0])).DrawingMode = DSGVModelDrawingMode1D.Bars;

        // Indexed by the raw value SetGVTraining stores per bar: 0 red, 1 dark blue, 2 light blue,
        // 3 light green, 4 gray for no training.
        DSBrushList bl = new DSBrushList(5);
        bl[0] = new DSSolidBrush(DSColor.Red);
        bl[1] = new DSSolidBrush(DSColor.FromArgb(32, 82, 163)); //DarkBlue
        bl[2] = new DSSolidBrush(DSColor.FromArgb(83, 137, 200));//Light Blue
        bl[3] = new DSSolidBrush(DSColor.FromArgb(127, 255, 212));//Light Green
        bl[4] = new DSSolidBrush(DSColor.LightGray);
        ((DSGVModel1D)(object)(gvTraining.ModelList[0])).GBrushes = bl;

        // Model 1 draws the EPOC curve as a dark red line over the bars.
        gvTraining.ModelList.Add(new DSGVModel1D());
        ((DSGVModel1D)(object)(gvTraining.ModelList[1])).DrawingMode = DSGVModelDrawingMode1D.GraphLine1;
        ((DSGVModel1D)(object)(gvTraining.ModelList[1])).PaintCacheMode = DSGVModelPaintCacheMode.None;
        ((DSGVModel1D)(object)(gvTraining.ModelList[1])).GPen = new DSPen(DSColor.DarkRed, 2);
        ((DSGVModel1D)(object)(gvTraining.ModelList[1])).GBrush = new DSSolidBrush(DSColor.DarkRed);
        gvTraining.GraphModelIndex = 0;
        gvTraining.GVCursor.CursorBrush = new DSSolidBrush(DSColor.FromArgb(60, 0, 0, 255));
        gvTraining.GVCursor.DefaultView = 0;
        gvTraining.GVCursor.CursorSize = new DSSize(0, 0);
      }
      if (gvRecovery != null)
      {
        gvRecovery.Text = GetText("Mental Stress Reaction");
        gvRecovery.PaintLabelsMode = DSGVCtrlPointModeLabel.Value;
        gvRecovery.YLabelNumber = 2;
        gvRecovery.XLabelNumber = 2;
        gvRecovery.XLabelRound = 1;
        gvRecovery.BackColor = DSColor.White;
        gvRecovery.GridSize = new DSSize(18, 6);
        gvRecovery.GridPen = new DSPen(DSColor.FromArgb(218, 225, 232), 1);
        ((DSGVModel1D)(object)(gvRecovery.ModelList[0])).PaintCacheMode = DSGVModelPaintCacheMode.None;
        ((DSGVModel1D)(object)(gvRecovery.ModelList[0])).GPen = null;
        ((DSGVModel1D)(object)(gvRecovery.ModelList[0])).GBrush = new DSSolidBrush(DSColor.Orange);
        ((DSGVModel1D)(object)(gvRecovery.ModelList[0])).DrawingMode = DSGVModelDrawingMode1D.Bars;
        gvRecovery.GVCursor.CursorBrush = new DSSolidBrush(DSColor.FromArgb(60, 0, 0, 255));
        gvRecovery.GVCursor.DefaultView = 0;
        gvRecovery.GVCursor.CursorSize = new DSSize(0, 0);
      }
    }
    /// <summary>
    /// Needs time of at least 32000 (used as milliseconds, the same as SetResult's time/1000), 32
    /// or more vo2max points, and at least 3 epoc and 3 training entries. Otherwise only model 0 is
    /// emptied.
    /// </summary>
    public async Task SetGVTraining()
    {
      if (gvTraining == null)
        return;
      DSGVModelData1D gvo1 = (DSGVModelData1D)((DSGVModel1D)(gvTraining.ModelList[0])).Data;
      DSGVModelData1D gvo2 = (DSGVModelData1D)((DSGVModel1D)(gvTraining.ModelList[1])).Data;
      if (result == null || result.time < 32000 ||
        result.data_vo2max == null || result.data_vo2max.Length < 32 ||
        result.data_epoc == null || result.data_epoc.Length < 3 ||
        result.data_training == null || result.data_training.Length < 3)
      {
        gvo1.DataSize = 0;
        return;
      }

      gvo1.ChCatType = 0;
      gvo1.RDataType = DSDataType.Double64;
      gvo1.RScale.X = 0;
      gvo1.RScale.XScale = 1 / 60.0;
      gvo1.RScale.V = 0;
      gvo1.RScale.VScale = 1;
      gvo1.Min = 0;
      gvo1.Max = 100;
      gvo1.RScale.XLabel = "min";
      gvo1.RScale.VLabel = "%";
      gvo1.DataSize = 0;
      // Despite the names, vo2maxMax tracks the smallest value, starting at 99999, and vo2maxMin
      // tracks the largest, starting at 0.
      var vo2maxMax = 99999.0;
      var vo2maxMin = 0.0;
      gvo1.DataSize = result.data_vo2max.Length;
      for (int i = 0; i < result.data_vo2max.Length; i++)
      {
        var v = result.data_vo2max[i];
        gvo1[i, 0, 0, 0] = v;
        if (vo2maxMax > v) vo2maxMax = v;
        if (vo2maxMin < v) vo2maxMin = v;
      }
      // The upper bound is at least 80. For example, values from 40 to 70 give Min 40 and Max 80.
      if (vo2maxMin < 80) vo2maxMin = 80;
      gvo1.Min = vo2maxMax * gvo1.RScale.VScale + gvo1.RScale.V;
      gvo1.Max = vo2maxMin * gvo1.RScale.VScale + gvo1.RScale.V;
      // With XScale 1/60, each sample counts as 1/60 minute, so the axis starts where the last
      // sample lands at curentTime. For example, 600 s and 300 samples give a start of 10 - 5 = 5
      // min. Negative starts clamp to 0.
      gvo1.RScale.X = curentTime / 60.0 - gvo1.DataSize * gvo1.RScale.XScale;
      if (gvo1.RScale.X <= 0)
        gvo1.RScale.X = 0;

      // Second value per bar: one training entry covers 10 vo2max samples, so bar 25 reads entry
      // 2. Codes 4, 3, 2 and 1 map to brushes 0 to 3; any other code, or a missing entry, maps to
      // gray 4.
      gvo1.Data1Size = gvo1.DataSize;
      for (int i = 0; i < gvo1.DataSize; i++)
      {
        var v = 4.0;
        int ii = 0;
        if (result.data_training.Length > ((int)i / 10))
          ii = result.data_training[(int)i / 10];
        if (ii == 1)
          v = 3;
        else if (ii == 2)
          v = 2;
        else if (ii == 3)
          v = 1;
        else if (ii == 4)
          v = 0;
        else
          v = 4; //Gray no training
        gvo1.SetRawValue1(i, v);
      }

      gvo2.ChCatType = 0;
      gvo2.RDataType = DSDataType.Double64;
      gvo2.RScale.X = 0;
      gvo2.RScale.XScale = 1 / 60.0;
      gvo2.RScale.V = 0;
      gvo2.RScale.VScale = 1;
      gvo2.Min = 0;
      gvo2.Max = 10000;
      gvo2.RScale.XLabel = "min";
      gvo2.RScale.VLabel = "ml/kg";
      vo2maxMax = 99999.0;
      vo2maxMin = 0.0;
      gvo2.DataSize = gvo1.DataSize;
      // The EPOC curve is stepped the same way, entry i/10, and is 0 past the end of data_epoc.
      for (int i = 0; i < gvo1.DataSize; i++)
      {
        var v = 0.0;
        if (result.data_epoc.Length > ((int)i / 10))
          v = result.data_epoc[(int)i / 10];
        gvo2[i, 0, 0, 0] = v;
        if (vo2maxMax > v) vo2maxMax = v;
        if (vo2maxMin < v) vo2maxMin = v;
      }
      // The EPOC upper bound is at least 5.
      if (vo2maxMin < 5) vo2maxMin = 5;
      gvo2.Min = vo2maxMax * gvo2.RScale.VScale + gvo2.RScale.V;
      gvo2.Max = vo2maxMin * gvo2.RScale.VScale + gvo2.RScale.V;
      gvo2.RScale.X = curentTime / 60.0 - gvo2.DataSize * gvo2.RScale.XScale;
      if (gvo2.RScale.X <= 0)
        gvo2.RScale.X = 0;

      // Maps model 0's range onto model 1's range, so both share the Y axis set from model 1. For
      // example, 40..80 onto 0..5 gives VScale 0.125 and V -5, so 40 maps to 0 and 80 maps to 5.
      gvo1.OScale.VScale = (gvo2.Max - gvo2.Min) / (gvo1.Max - gvo1.Min);
      gvo1.OScale.V = (gvo2.Min * gvo1.Max - gvo2.Max * gvo1.Min) / (gvo1.Max - gvo1.Min);
      // The view spans every sample horizontally and the EPOC range vertically.
      gvTraining.View.XMax = gvo1.DataSize;
      gvTraining.View.XMin = 0;
      gvTraining.View.X = gvTraining.View.XMin;
      gvTraining.View.XSize = gvTraining.View.XMax - gvTraining.View.XMin;
      gvTraining.View.YMax = gvo2.Max;
      gvTraining.View.YMin = gvo2.Min;
      gvTraining.View.Y = gvo2.Min;
      gvTraining.View.YSize = gvTraining.View.YMax - gvTraining.View.YMin;
      gvTraining.Invalidate();
    }
    /// <summary>
    /// Needs time of at least 32000 and at least 32 energy and 32 weight entries. Otherwise model 0
    /// is emptied.
    /// </summary>
    public async Task SetGVEnergy()
    {
      if (gvEnergy == null)
        return;
      DSGVModelData1D gvo1 = (DSGVModelData1D)((DSGVModel1D)(gvEnergy.ModelList[0])).Data;
      DSGVModelData1D gvo2 = (DSGVModelData1D)((DSGVModel1D)(gvEnergy.ModelList[1])).Data;
      if (result == null || result.time < 32000 ||
        result.data_energy == null || result.data_energy.Length < 32 ||
        result.data_weight == null || result.data_weight.Length < 32)
      {
        gvo1.DataSize = 0;
        return;
      }

      gvo1.ChCatType = 0;
      gvo1.RDataType = DSDataType.Double64;
      gvo1.RScale.X = 0;
      gvo1.RScale.XScale = 1 / 60.0;
      gvo1.RScale.V = 0;
      gvo1.RScale.VScale = 1;
      gvo1.Min = 0;
      gvo1.Max = 800;
      gvo1.RScale.XLabel = "min";
      gvo1.RScale.VLabel = "kcal/h";

      gvo2.ChCatType = 0;
      gvo2.RDataType = DSDataType.Double64;
      gvo2.RScale.X = 0;
      gvo2.RScale.XScale = 1 / 60.0;
      gvo2.RScale.V = 0;
      gvo2.RScale.VScale = 1;
      gvo2.Min = 0;
      gvo2.Max = 800;
      gvo2.RScale.XLabel = "min";
      gvo2.RScale.VLabel = "kcal/h";

      // v1 is the lower bound and starts at 400, so it never exceeds 400. v2 is the upper bound
      // and is raised to at least 300. Values from 200 to 350 give 200..350; all values at 450
      // give 400..450.
      var v1 = 400.0;
      var v2 = 400.0;
      gvo1.DataSize = result.data_energy.Length;
      gvo2.DataSize = result.data_energy.Length;
      for (int i = 0; i < result.data_energy.Length; i++)
      {
        var v = result.data_energy[i];
        gvo1[i, 0, 0, 0] = v;
        if (v1 > v) v1 = v;
        if (v2 < v) v2 = v;
        // Model 1 holds energy times weight / 100 at the same index; e.g. 500 and 40 give 200.
        // Where weight is missing, the raw energy is kept.
        if (result.data_weight.Length > i)
          v = v * result.data_weight[i] / 100;
        gvo2[i, 0, 0, 0] = v;
      }
      if (v2 < 300) v2 = 300;

      gvo1.Min = v1 * gvo1.RScale.VScale + gvo1.RScale.V;
      gvo1.Max = v2 * gvo1.RScale.VScale + gvo1.RScale.V;
      gvo1.RScale.X = curentTime / 60.0 - gvo1.DataSize * gvo1.RScale.XScale;
      if (gvo1.RScale.X <= 0)
        gvo1.RScale.X = 0;

      gvo2.RScale.X = curentTime / 60.0 - gvo2.DataSize * gvo2.RScale.XScale;
      if (gvo2.RScale.X <= 0)
        gvo2.RScale.X = 0;

      // The view uses model 0's range; model 1 keeps its fixed 0..800.
      gvEnergy.View.XMax = gvo1.DataSize;
      gvEnergy.View.XMin = 0;
      gvEnergy.View.X = gvEnergy.View.XMin;
      gvEnergy.View.XSize = gvEnergy.View.XMax - gvEnergy.View.XMin;
      gvEnergy.View.YMax = gvo1.Max;
      gvEnergy.View.YMin = gvo1.Min;
      gvEnergy.View.Y = gvo1.Min;
      gvEnergy.View.YSize = gvEnergy.View.YMax - gvEnergy.View.YMin;

      gvEnergy.Invalidate();
    }
    /// <summary>
    /// Needs time of at least 64000, 64 or more vo2max points and at least 2 activity entries.
    /// Otherwise model 0 is emptied.
    /// </summary>
    public async Task SetGVRecovery()
    {
      if (gvRecovery == null)
        return;
      DSGVModelData1D gvo1 = (DSGVModelData1D)((DSGVModel1D)(gvRecovery.ModelList[0])).Data;
      if (result == null || result.time < 64000 ||
        result.data_vo2max == null || result.data_vo2max.Length < 64 ||
        result.data_activity == null || result.data_activity.Length < 2)
      {
        gvo1.DataSize = 0;
        return;
      }

      gvo1.ChCatType = 0;
      gvo1.RDataType = DSDataType.Double64;
      gvo1.RScale.X = 0;
      gvo1.RScale.XScale = 1 / 60.0;
      gvo1.RScale.V = 0;
      gvo1.RScale.VScale = 1;
      gvo1.Min = 0;
      gvo1.Max = 800;
      gvo1.RScale.XLabel = "min";
      gvo1.RScale.VLabel = "%";

      var vo2maxMax = 999999.0;
      var vo2maxMin = 0.0;
      gvo1.DataSize = result.data_vo2max.Length;
      for (int i = 0; i < result.data_vo2max.Length; i++)
      {
        var v = result.data_vo2max[i];
        gvo1[i, 0, 0, 0] = v;
        if (vo2maxMax > v)
          vo2maxMax = v;
        if (vo2maxMin < v)
          vo2maxMin = v;
      }
      // As in SetGVTraining, the swapped names hold the smallest and the largest value, and the
      // upper bound is at least 80.
      if (vo2maxMin < 80) vo2maxMin = 80;
      gvo1.Min = vo2maxMax * gvo1.RScale.VScale + gvo1.RScale.V;
      gvo1.Max = vo2maxMin * gvo1.RScale.VScale + gvo1.RScale.V;
      gvo1.RScale.X = curentTime / 60.0 - gvo1.DataSize * gvo1.RScale.XScale;
      if (gvo1.RScale.X <= 0)
        gvo1.RScale.X = 0;

      // One activity entry covers 15 samples; bar 44 reads entry 2. Bars past the end of
      // data_activity get 0, drawn light gray.
      gvo1.Data1Size = gvo1.DataSize;
      for (int i = 0; i < gvo1.DataSize; i++)
      {
        var v = 0;
        if (result.data_activity.Length > ((int)i / 15))
          v = result.data_activity[(int)i / 15];
        gvo1.SetRawValue1(i, v);
      }

      var gv = gvRecovery;
      // Eight brushes, indexed by the activity value each bar stores.
      var bl = new DSBrushList(8);
      bl[0] = new DSSolidBrush(DSColor.LightGray);
      bl[1] = new DSSolidBrush(DSColor.Green);
      bl[2] = new DSSolidBrush(DSColor.FromArgb(32, 82, 163)); //DarkBlue
      bl[3] = new DSSolidBrush(DSColor.FromArgb(83, 137, 200));//Light Blue
      bl[4] = new DSSolidBrush(DSColor.DarkBlue);
      bl[5] = new DSSolidBrush(DSColor.Red);
      bl[6] = new DSSolidBrush(DSColor.FromArgb(193, 217, 209));
      bl[7] = new DSSolidBrush(DSColor.FromArgb(241, 231, 220));

      ((DSGVModel1D)(gv.ModelList[0])).GBrushes = bl;

      gv.View.XMax = gvo1.DataSize;
      gv.View.XMin = 0;
      gv.View.X = gv.View.XMin;
      gv.View.XSize = gv.View.XMax - gv.View.XMin;
      gv.View.YMax = gvo1.Max;
      gv.View.YMin = gvo1.Min;
      gv.View.Y = gvo1.Min;
      gv.View.YSize = gv.View.YMax - gv.View.YMin;
      // The cursor sits at the view start with zero width.
      gv.GVCursor.Value.X = gvRecovery.View.X;
      gv.GVCursor.Value.XSize = 0.0;
      gv.Invalidate();
    }
    /// <summary>
    /// Exposes the processed sample count, e.g. so it can be reset from outside.
    /// </summary>
    public int DataSizeRRLast
    {
      get { return dataSizeRRLast; }
      set { dataSizeRRLast = value; }
    }

    /// <summary>
    /// Lowering RStep makes analyses run more often, since each one reprocesses the whole window.
    /// </summary>
    public int RStep
    {
      get { return rstep; }
      set { rstep = value; }
    }
    /// <summary>
    /// Caps the window passed to the analysis in collect_DataProcess.
    /// </summary>
    public int RSize
    {
      get { return rsize; }
      set { rsize = value; }
    }
    #endregion

    #region Result
    /// <summary>
    /// Backing delegate for ResultChanged. Dispose sets it to null.
    /// </summary>
    event EventHandler onResultChanged;
    public event EventHandler ResultChanged
    {
      add { onResultChanged += value; }
      remove { onResultChanged -= value; }
    }
    /// <summary>
    /// Raised at the end of every SetResult call, including when the result is cleared.
    /// </summary>
    public virtual void OnResultChanged(EventArgs e)
    {
      onResultChanged?.Invoke(this, e);
    }
    public DTDOPhysicalActivityResult Result
    {
      get { return result; }
    }
    /// <summary>
    /// Disposes the previous result first, so callers must not keep using the old object.
    /// Time-share widgets show value * 100 / (time / 1000); e.g. Training_Slow 120 with time 600000
    /// gives 120 * 100 / 600 = 20%.
    /// </summary>
    public async Task SetResult(DTDOPhysicalActivityResult value)
    {
      if (result != null)
        result.Dispose();
      result = value;
      if (result != null)
      {
        if (lVO2Max_0_30 != null)
          lVO2Max_0_30.Text = Math.Round(result.VO2Max_0_30 * 100 / (result.time / 1000)).ToString() + " %";
        if (lVO2Max_30_50 != null)
          lVO2Max_30_50.Text = Math.Round(result.VO2Max_30_50 * 100 / (result.time / 1000)).ToString() + " %";
        if (lVO2Max_50_75 != null)
          lVO2Max_50_75.Text = Math.Round(result.VO2Max_50_75 * 100 / (result.time / 1000)).ToString() + " %";
        if (lVO2Max_75_100 != null)
          lVO2Max_75_100.Text = Math.Round(result.VO2Max_75_100 * 100 / (result.time / 1000)).ToString() + " %";
        if (lTraining_Recovery != null)
          lTraining_Recovery.Text = Math.Round(result.Training_Recovery * 100 / (result.time / 1000)).ToString() + "%";
        if (lTraining_Slow != null)
          lTraining_Slow.Text = Math.Round(result.Training_Slow * 100 / (result.time / 1000)).ToString() + "%";
        if (lTraining_Fast != null)
          lTraining_Fast.Text = Math.Round(result.Training_Fast * 100 / (result.time / 1000)).ToString() + "%";
        if (lTraining_VO2Max != null)
          lTraining_VO2Max.Text = Math.Round(result.Training_VO2Max * 100 / (result.time / 1000)).ToString() + "%";
        if (lVO2Max_Average != null)
          lVO2Max_Average.Text = Math.Round(result.VO2Max_Average).ToString() + "% (" + Math.Round(result.VO2Max_Min).ToString() + " - " + Math.Round(result.VO2Max_Max).ToString() + ")";
        // Absolute VO2 is the average percentage of VO2Max; e.g. 60% of 50 gives 30 ml/kg/min.
        if (lVO2_Average != null)
          lVO2_Average.Text = Math.Round(result.VO2Max_Average*result.VO2Max/100).ToString() + " ml/kg/min";
        // The peak is forced to 0 if negative or above 400, raised to the stored peak for this
        // device, checked the same way again, then stored. For example, stored 35 with new 28
        // shows 35; a new 450 becomes 0, so 35 is kept.
        var epoc = result.EPOC_Max;
        if (epoc < 0)
          epoc = 0;
        if (epoc > 400)
          epoc = 0;
        // With no Collect, the device key is "", so all such results share one entry.
        var deviceCode = "";
        if (Collect != null)
          deviceCode = this.Collect.GetActiveDeviceCode();
        if (DSConvert.ToDouble(EPOC_Max[deviceCode ?? ""]?.ToString() ?? "", 0) > epoc)
          epoc = DSConvert.ToDouble(EPOC_Max[deviceCode ?? ""]?.ToString() ?? "", 0);
        if (epoc < 0)
          epoc = 0;
        if (epoc > 400)
          epoc = 0;
        EPOC_Max[deviceCode ?? ""] = epoc;
        if (lEPOC_Max != null)
          lEPOC_Max.Text = Math.Round(epoc, 1).ToString() + "ml/kg ";
        if (lEPOC != null)
          lEPOC.Text = Math.Round(result.EPOC_Last, 1).ToString() + "ml/kg ";
        if (lEPOC_Level != null)
          lEPOC_Level.Text = result.EPOC_Level.ToString() ?? "";
        // Fat and carbohydrate are shown as shares of total energy.
        if (lEnergy_Fats != null)
          lEnergy_Fats.Text = Math.Round(result.Energy_Fats * 100 / result.Energy_Total).ToString() + "%";
        if (lEnergy_Carbohydrates != null)
          lEnergy_Carbohydrates.Text = Math.Round(result.Energy_Carbohydrates * 100 / result.Energy_Total).ToString() + "%";
        if (lEnergy_Average != null)
          lEnergy_Average.Text = Math.Round(result.Energy_Average).ToString() + " kcal/h ";
        if (lEnergy_Total != null)
          lEnergy_Total.Text = Math.Round(result.Energy_Total).ToString() + " kcal";
        if (lActivity_Stress != null)
          lActivity_Stress.Text = Math.Round(result.Activity_Stress * 100 / (result.time / 1000)).ToString() + "%";
        if (lActivity_Recovery != null)
          lActivity_Recovery.Text = Math.Round(result.Activity_Recovery * 100 / (result.time / 1000)).ToString() + "%";

        // Graphs are redrawn only while the screen is enabled and visible.
        if (Enabled && Visible)
        {
          await SetGVEnergy();
          await SetGVTraining();
          await SetGVRecovery();
        }
      }
      else
      {
        // With no result, every widget shows "--".
        if (lVO2Max_0_30 != null)
          lVO2Max_0_30.Text = "--";
        if (lVO2Max_30_50 != null)
          lVO2Max_30_50.Text = "--";
        if (lVO2Max_50_75 != null)
          lVO2Max_50_75.Text = "--";
        if (lVO2Max_75_100 != null)
          lVO2Max_75_100.Text = "--";
        if (lTraining_Recovery != null)
          lTraining_Recovery.Text = "--";
        if (lTraining_Slow != null)
          lTraining_Slow.Text = "--";
        if (lTraining_Fast != null)
          lTraining_Fast.Text = "--";
        if (lTraining_VO2Max != null)
          lTraining_VO2Max.Text = "--";
        if (lVO2Max_Average != null)
          lVO2Max_Average.Text = "--";
        if (lVO2_Average != null)
          lVO2_Average.Text = "--";
        if (lEPOC_Max != null)
          lEPOC_Max.Text = "--";
        if (lEPOC != null)
          lEPOC.Text = "--";
        if (lEPOC_Level != null)
          lEPOC_Level.Text = "--";
        if (lEnergy_Fats != null)
          lEnergy_Fats.Text = "--";
        if (lEnergy_Carbohydrates != null)
          lEnergy_Carbohydrates.Text = "--";
        if (lEnergy_Average != null)
          lEnergy_Average.Text = "--";
        if (lEnergy_Total != null)
          lEnergy_Total.Text = "--";
        if (lActivity_Stress != null)
          lActivity_Stress.Text = "--";
        if (lActivity_Recovery != null)
          lActivity_Recovery.Text = "--";

        // With result null, each graph setter fails its checks and empties model 0, clearing the
        // bars.
        if (Enabled && Visible)
        {
          await SetGVEnergy();
          await SetGVTraining();
          await SetGVRecovery();
        }
      }
      this.OnResultChanged(EventArgs.Empty);
    }
    #endregion
  }
}
