/*
 * Drives a realtime signal-collection view built from an array of graph controls (36 when built
 * here), each bound to one channel, and keeps them filled, laid out and in step while data streams
 * in. Startup runs OnCreated, then LoadUI and Load; BuildGVs creates the controls, and
 * collect_DeviceChanged picks display window sizes before SetChannels filters and orders the
 * channels, calls SetChannel on each control, then runs SetSkin and the DoResize hook. Each data
 * event or timer tick goes through collect_DataChanged into collect_DataChanged_Channel, which
 * copies only the samples past each control's count in chDataSize into that control's buffer and
 * paces the sweep with the shared delay averages. Pausing rebinds the controls in history mode,
 * after which gv_XYZChanged, GVUpdate and gv_CursorChanged copy scroll, zoom and cursor positions
 * between controls. The flags CursorChangedProcess, XYZChangedProcess and DataChangedProcess keep
 * these handlers from re-entering one another.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Proc.Neuro;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime {
public class DTFrCwChannelsBase : DTFrCwBase {
    /// <summary>
    /// Graph controls, null until BuildGVs runs and again after Dispose. Position i in this array
    /// pairs with chDataSize[i], so the two must stay the same length; collect_DeviceChanged,
    /// bPause_Click and the zoom handlers reallocate chDataSize to gv.Length for that reason.
    /// </summary>
    protected DSGVCtrl[] gv = null;
    /// <summary>
    /// Set to 1 after every completed data refresh; timerLoop_Elapsed only resets it to 0.
    /// </summary>
    protected int kInvalidateGraphics;
    /// <summary>
    /// When set to 1, the next timer tick calls SetChannels(1) and clears the flag, which lets a
    /// rebind be deferred to the timer.
    /// </summary>
    protected int kSetChannels;
    /// <summary>
    /// Channel types left out of layout, view syncing and cursor syncing; matched with IndexOf
    /// against DTChannel.ChannelType, and a null list hides nothing.
    /// </summary>
    public DSArrayListInt HiddenChannelTypes;
    /// <summary>
    /// Number of controls bound by the last SetChannels. Channels are always bound from index 0
    /// upward with no holes, so controls 0 to nbChannels - 1 hold channels.
    /// </summary>
    protected int nbChannels;
    /// <summary>
    /// Read from the ECGViewAspectRatio property in Load; OnResizeGraphics1 uses it only while
    /// automatic Y scaling is off.
    /// </summary>
    protected bool enable_ecg_aspect_ratio;
    /// <summary>
    /// While true, live refresh stops (collect_DataChanged returns early), the controls show whole
    /// channel histories through SetChannels(2), and the cursor and view sync handlers run.
    /// </summary>
    protected bool isPaused;
    /// <summary>
    /// Blocks collect_DataChanged in the same way as isPaused.
    /// </summary>
    protected bool isPausedChRefresh;
    /// <summary>
    /// Re-entrancy guard shared by SetChannels, gv_XYZChanged and gv_CursorChanged, so cursor
    /// events raised while rebinding or while syncing cursors are ignored.
    /// </summary>
    protected bool CursorChangedProcess;
    /// <summary>
    /// Re-entrancy guard for gv_XYZChanged, because changing one control's view from inside the
    /// handler can raise the same event again.
    /// </summary>
    protected bool XYZChangedProcess;
    /// <summary>
    /// Single-flight guard for collect_DataChanged; the event override clears it before each
    /// dispatch.
    /// </summary>
    protected bool DataChangedProcess;
    protected int arrange_mode2;
    /// <summary>
    /// Target display delay in milliseconds. Zero turns off delay smoothing in
    /// collect_DataChanged_Channel and the timer-driven refresh; SetChannels sets 2000 or 20000
    /// when the CollectUIRefreshDelay property is on.
    /// </summary>
    public int UIRefreshDelay;
    /// <summary>
    /// Running average in milliseconds of the time between timer-driven refreshes, blended 9:1 in
    /// timerLoop_Elapsed; collect_DataChanged_Channel uses it as the step size when it advances the
    /// displayed data.
    /// </summary>
    public int UIRefreshDelayRateAverage;
    /// <summary>
    /// Running average in milliseconds of how far the device data runs ahead of the last displayed
    /// size, blended 9:1 in collect_DataChanged and reset to 0 on each device change.
    /// </summary>
    public int UIRefreshDelayAverage;
    /// <summary>
    /// Tick count at the end of the last completed refresh; the timer measures the elapsed time
    /// from it.
    /// </summary>
    public long collect_DataChanged_Last1;
    /// <summary>
    /// Tick count of the last data event handled as a full refresh; events within 0.4 s of it are
    /// handled as fast refreshes.
    /// </summary>
    public long collect_DataChanged_Last3;
    /// <summary>
    /// Multiplier for low-rate channels: SetChannel uses gvDataSizeSlow × frequency as the buffer
    /// length when frequency is 4 or less, for example 300 × 2 = 600 points.
    /// </summary>
    protected double gvDataSizeSlow = 300;
    /// <summary>
    /// Multiplier for other channels: buffer length = gvDataSizeFast × frequency, for example 12 ×
    /// 250 = 3000 points. Zoom divides or multiplies it by 1.2, and collect_DeviceChanged replaces
    /// it only while it is still 12 or not positive.
    /// </summary>
    protected double gvDataSizeFast = 12;
    /// <summary>
    /// When true, the live refresh moves each view's Y range to the computed data range;
    /// VScaleFixSame is its inverse.
    /// </summary>
    protected bool enable_auto_scale_y = true;
    /// <summary>
    /// Per-control count of channel samples already copied into the display buffer; zero means
    /// start over. Reallocating the array resets every control at once.
    /// </summary>
    protected double[] chDataSize = new double[36];
    /// <summary>
    /// Selects how live samples are placed: modes 1 and 2 sweep through the buffer at sample index
    /// modulo buffer length, mode 2 also keeps a marker layer with marker value 1 a short stretch
    /// ahead of the write point, mode 3 scrolls with the newest sample at the right end, and mode 4
    /// writes the newest at index 0 with XScale negated.
    /// </summary>
    protected int refresh_mode = 2;
    /// <summary>
    /// Pen width for channel traces and the refresh-mode pens, taken from DTUIHelper.GetPixelSize
    /// in Load.
    /// </summary>
    protected double PixelSize = 1;
    protected DTChannelsArrangeMode arrange_mode = DTChannelsArrangeMode.Auto;
    /// <summary>
    /// Label layout passed to OnResizeGraphics1: mode 2 keeps a 30-wide side label in dense
    /// layouts, modes 3 and 4 force compact labels, and mode 4 also drops X labels below the top
    /// row.
    /// </summary>
    protected int channels_label_mode = 1;
    /// <summary>
    /// 1 binds the channels of the single device CDevice; 2 binds channels from every device in
    /// collect.Devices and prefixes titles with the patient name.
    /// </summary>
    protected int multi_patient_mode = 1;
    /// <summary>
    /// Lower bound in milliseconds for the elapsed time that lets the timer trigger a refresh, and
    /// the starting value of UIRefreshDelayRateAverage after a device change.
    /// </summary>
    public    int UIRefreshDelayRate = 190;
    /// <summary>
    /// In multi-patient mode, the number of channel slots taken from each device (NbChIndex in
    /// SetChannels); bArrangeMode_Click cycles it through 1 to 4.
    /// </summary>
    public int ChannelMode = 1;
    /// <summary>
    /// 1 selects the white palette and 2 the dark palette in SetSkin; SetChannel also picks channel
    /// pen and brush colour indexes from it.
    /// </summary>
    public int SkinIndex = 1;
    public    DTFrCwChannelsBase() {
    }
    public DTFrCwChannelsBase(IDSContext context)
      : base(context) {
    }
    /// <summary>
    /// The base creation step runs first, so the context is ready before LoadUI and Load run.
    /// </summary>
    public override async ValueTask OnCreated(EventArgs e) {
        await base.OnCreated(e);
        await AfterInitializeComponent();
    }
    /// <summary>
    /// Releases each graph control: the inner GV is disposed and its channel and signal references
    /// cleared before Dispose1 on the wrapper, then the array is dropped so later handlers see gv
    /// == null and return early.
    /// </summary>
    protected override void Dispose(bool disposing) {
        chDataSize = null;
        if (gv != null) {
            for (int i = 0; i < gv.Length; i++) {
                if (gv[i] != null) {
                    if (gv[i].GV != null) {
                        gv[i].GV.Dispose();
                        gv[i].GV.ch = null;
                        gv[i].GV.signal = null;
                    }
                    gv[i].Dispose1(disposing);
                    gv[i] = null;
                }
            }
        }
        gv = null;
        base.Dispose(disposing);
    }
    /// <summary>
    /// Temporarily sets the global DSControl.IsDestroyOnUnloadDefault to 0 when this instance has
    /// isDestroyOnUnload 0, so anything created during LoadUI and Load sees that default, and
    /// restores the saved value afterwards.
    /// </summary>
    public async Task AfterInitializeComponent() {
        System.Nullable<int> IsDestroyOnUnloadDefault1 = DSControl.IsDestroyOnUnloadDefault;
        if (isDestroyOnUnload == 0) {
            DSControl.IsDestroyOnUnloadDefault = 0;
        }
        await LoadUI();
        await Load();
        DSControl.IsDestroyOnUnloadDefault = IsDestroyOnUnloadDefault1;
    }
    /// <summary>
    /// Styles every existing graph control with fonts, white background and grid, hooks the
    /// view-change handler, then reads the collect display properties that set refresh mode, Y
    /// auto-scaling, ECG aspect ratio and skin.
    /// </summary>
    public virtual async Task Load() {
        for (int i = 0; i < gv?.Length; i++) {
            DSGVCtrl gvi = gv?[i];
            if (gvi != null && gvi.GV != null) {
                gvi.BackColor = DSColor.White;
                gvi.GV.Font = DSFont.UIFont8;
                gvi.GV.TitleFont = DSFont.UIFont10Bold;
                gvi.GV.Title2Font = DSFont.UIFont30Bold;
                gvi.GV.BackColor = DSColor.White;
                gvi.GV.GridSize = new DSSize(12, 6);
                gvi.GV.GridPen = DSPen.GatPen(DSColor.FromArgb(218, 225, 232), 1);
                // Removing before adding keeps a single subscription when Load runs again on the
                // same control.
                gvi.GV.XYZChanged -= new EventHandler(gv_XYZChanged1);
                gvi.GV.XYZChanged += new EventHandler(gv_XYZChanged1);
                gvi.GV.YLabelNumber = 2;
                gvi.LabelSize = new DSSize(30, 14);
            }
        }
        // Each property only switches a setting away from its field default; a property that is
        // off leaves the default in place.
        if (GetPropBool("REGKEY", "", "CollectRefreshMode", "Y")) {
            refresh_mode = 2;
        }
        if (!GetPropBool("REGKEY", "", "CollectAutoScaleY", "Y")) {
            enable_auto_scale_y = false;
        }
        if (GetPropBool("REGKEY", "", "ECGViewAspectRatio", "N")) {
            enable_ecg_aspect_ratio = true;
        }
        if (GetPropBool("REGKEY", "", "CollectSkinMode", "N")) {
            SkinIndex = 2;
        }
        PixelSize = DTUIHelper.GetPixelSize(this, 1);
    }
    /// <summary>
    /// Empty hook that subclasses fill in; AfterInitializeComponent awaits it before Load, so
    /// controls built here are styled by Load.
    /// </summary>
    public virtual async Task LoadUI() {
    }
    protected virtual void BuildGVs1() {
        BuildGVs();
    }
    /// <summary>
    /// Builds the control array once; later calls return at once. Each slot passes through
    /// CreateGV, InitGV and AddGVtoUI, all virtual, and whatever the last step returns (possibly
    /// null) is stored.
    /// </summary>
    public virtual void BuildGVs() {
        if (gv != null) {
            return;
        }
        gv = new DSGVCtrl[36];
        for (int i = 0; i < gv.Length; i++) {
            DSGVCtrl gvi;
            gvi = CreateGV(i);
            gvi = InitGV(i, gvi);
            gvi = AddGVtoUI(i, gvi);
            gv[i] = gvi;
        }
    }
    protected virtual DSGVCtrl CreateGV(int index) {
        return new DSGVCtrl();
    }
    /// <summary>
    /// New controls start disabled and hidden; only the layout code shows controls that got a
    /// channel.
    /// </summary>
    protected virtual DSGVCtrl InitGV(int index, DSGVCtrl gvi) {
        if (gvi == null) {
            return gvi;
        }
        ((VisualElement) gvi).IsEnabled = false;
        gvi.Visible = false;
        return gvi;
    }
    protected virtual DSGVCtrl AddGVtoUI(int index, DSGVCtrl gvi) {
        return gvi;
    }
    /// <summary>
    /// Empty hook awaited at the end of both SetChannels overloads, after all controls are bound,
    /// so a subclass can lay them out here.
    /// </summary>
    public virtual async ValueTask DoResize() {
    }
    /// <summary>
    /// Lays out the controls and returns a pair of counts. OneGV, MultiLines and single-channel
    /// layouts use only the first control, sized to the container width; every other mode goes to
    /// OnResizeGraphics1. The gv parameter is used for the loops, but the first control always
    /// comes from the field through GV0.
    /// </summary>
    public virtual async ValueTask<(int, int)> OnResizeGraphics(IList<DSGVCtrl> gv, int nbChannels, DSRectangle container_rect, DSSize gv_size, bool update_location, bool update_size, DTChannelsArrangeMode arrange_mode, int selected_gv_index = -1, int show_scrollbar = 1) {
        if (gv == null || gv.Count <= 0 || gv[0]?.GV == null) {
            return (0, 0);
        }
        DSGVCtrl gv0 = GV0;
        // MultiLines draws four lines inside the first control with compact labels; other modes
        // draw one. Invalidate runs only when the line count actually changes.
        if (arrange_mode == DTChannelsArrangeMode.MultiLines) {
            if (gv0.GV.MultiLines != 4) {
                gv0.GV.MultiLines = 4;
                gv0.GV.Invalidate();
            }
            gv0.GV.PaintLabelsMode = 2;
            gv0.LabelSize = new DSSize(0, 0);
        } else {
            if (gv0.GV.MultiLines != 1) {
                gv0.GV.MultiLines = 1;
                gv0.GV.Invalidate();
            }
        }
        int ret1 = 0;
        int ret2 = 0;
        // Single-control layouts hide every control from index 1 on and give the first control the
        // container's position and width.
        if (arrange_mode == DTChannelsArrangeMode.OneGV || arrange_mode == DTChannelsArrangeMode.MultiLines || nbChannels <= 1) {
            for (int i = 1; i < gv.Count; i++) {
                if (gv[i] != null && gv[i].GV != null) {
                    gv[i].Enabled = false;
                    gv[i].Visible = false;
                }
            }
            gv0.Enabled = true;
            gv0.Visible = true;
            if (update_location) {
                gv0.Location = new DSPoint(container_rect.X, container_rect.Y);
            }
            if (update_size) {
                // A given gv_size sets only the height; the width always comes from the container.
                if (gv_size != null) {
                    gv0.Size = new DSSize(container_rect.Width, gv_size.Height);
                } else {
                    gv0.Size = new DSSize(container_rect.Width, container_rect.Height);
                }
            }
            // In OneGV all channels live as models inside the first control, so each model is
            // marked Invisible or Normal here, and ret1 counts the Normal ones. Other
            // single-control modes report one.
            if (arrange_mode == DTChannelsArrangeMode.OneGV) {
                int ngv = gv.Count;
                if (arrange_mode == DTChannelsArrangeMode.OneGV) {
                    ngv = 1;
                }
                int ret = 0;
                for (int i = 0; i < ngv; i++) {
                    if ((gv?[i]?.GV != null) && (gv[i].GV.ModelList?.Count > 0)) {
                        DSGVCtrl gv1 = gv?[i];
                        int count = gv1?.GV.ModelList.Count ?? 0;
                        for (int j = 0; j < count; j++) {
                            DSGVModel gvm = gv1?.GV.ModelList[j];
                            if (gvm != null && gvm.ch != null && gvm.ch is DTChannel) {
                                DTChannel chi = (DTChannel) gvm.ch;
                                // View type 6 and listed hidden types are treated as hidden
                                // everywhere in this class.
                                if (chi.view_type_collect == 6 || HiddenChannelTypes?.IndexOf(chi.ChannelType) >= 0) {
                                    gvm.Status = DSGVModelStatus.Invisible;
                                } else {
                                    gvm.Status = DSGVModelStatus.Normal;
                                    ret += 1;
                                }
                            }
                        }
                    }
                }
                ret1 = ret;
            } else {
                ret1 = 1;
            }
            ret2 = 1;
        } else {
            // multichannels
            int lmode = channels_label_mode;
            // With more than eight channels, a hidden scrollbar and the view paused, label mode 4
            // is used so that only the top row shows X labels.
            if (nbChannels > 8 && show_scrollbar != 1 && isPaused) {
                lmode = 4;
            }
            (ret1, ret2) = await OnResizeGraphics1(gv, nbChannels, container_rect, gv_size, update_location, update_size, arrange_mode, false, selected_gv_index, show_scrollbar, HiddenChannelTypes, lmode);
        }
        // Applies the line mode again at the end, since the multi-channel path may have changed
        // label settings on the first control.
        if (arrange_mode == DTChannelsArrangeMode.MultiLines) {
            gv0.GV.MultiLines = 4;
            gv0.GV.PaintLabelsMode = 2;
            gv0.LabelSize = new DSSize(0, 0);
        } else {
            gv0.GV.MultiLines = 1;
        }
        return (ret1, ret2);
    }
    /// <summary>
    /// Places each shown control in a single column or a grid inside container_rect and returns the
    /// number of controls shown, twice. A first pass counts the shown channels; a second pass
    /// places them and hides controls without data, hidden types, and all but selected_gv_index
    /// when one is given.
    /// </summary>
    public virtual async ValueTask<(int, int)> OnResizeGraphics1(IList<DSGVCtrl> gv, int nbChannels, DSRectangle container_rect, DSSize gv_size, bool update_location, bool update_size, DTChannelsArrangeMode arrange_mode, bool revert_order = false, int selected_gv_index = -1, int show_scrollbar = 1, DSArrayListInt hiddenChannelTypes = null, int channels_label_mode = 1) {
        // Layout needs the collect source and a device with a signal, and returns (0, 0) without
        // changing any control when they are missing.
        if (collect == null || CDevice == null || CDevice.S == null) {
            return (0, 0);
        }
        if (gv == null) {
            return (0, 0);
        }
        // The channel count is clamped to the number of controls, so the loops below never index
        // past the list.
        int nbChannels1 = nbChannels;
        if (nbChannels1 > gv?.Count) {
            nbChannels1 = gv.Count;
        }
        double ContainerX = container_rect.X;
        double ContainerY = container_rect.Y;
        double ContainerWidth = container_rect.Width;
        double ContainerHeight = container_rect.Height;
        double GVWidthUnit = 0;
        double GVHeightUnit = 0;
        // A positive gv_size fixes the cell width or height; zero means the cell size is worked
        // out from the container below.
        if (gv_size?.Width > 0) {
            GVWidthUnit = gv_size.Width;
        }
        if (gv_size?.Height > 0) {
            GVHeightUnit = gv_size.Height;
        }
        // A zero, negative or NaN container size happens before the first real layout; returning
        // (0, 0) leaves controls as they are.
        if (ContainerWidth <= 0 || Double.IsNaN(ContainerWidth) || ContainerHeight <= 0 || Double.IsNaN(ContainerHeight)) {
            return (0, 0);
        }
        int i2 = 0;
        int j2 = 0;
        // First pass: j2 counts the controls that will be shown (bound, with a model, not hidden).
        // i2 advances on every iteration here, so it stays equal to i.
        for (int i = 0; i < nbChannels1; i++) {
            // GV - channels without GV - skip channel
            if (i >= gv?.Count) {
                i2 += 1;
                continue;
            }
            DSGVCtrl gv1 = gv[i2];
            // GV - channels without data - skip channel
            if (gv1 == null || gv1.GV == null || gv1.GV.ch == null || gv1.GV.ModelList.Count <= 0) {
                i2 += 1;
                continue;
            }
            if (gv1.GV.ch != null && gv1.GV.ch is DTChannel) {
                if (((DTChannel) gv1.GV.ch).view_type_collect == 6 || hiddenChannelTypes?.IndexOf(((DTChannel) gv1.GV.ch).ChannelType) >= 0) {
                    i2 += 1;
                    continue;
                }
            }
            i2 += 1;
            j2 += 1;
        }
        int nbChannels2 = j2;
        // With a selected control only that one is shown, so it gets the whole container height.
        if (selected_gv_index >= 0) {
            nbChannels2 = 1;
        }
        if (nbChannels1 > 0) {
            // A single column is used when one control is selected, when fewer than six channels
            // show in any mode but Columns2, or in Columns1, Columns1FixHeight, OneGVGrouped and
            // OneGV. For example four channels in Auto stack, while eight channels in Auto go to
            // the grid branch.
            if (selected_gv_index >= 0 || ((arrange_mode != DTChannelsArrangeMode.Columns2) && nbChannels2 < 6 || ((arrange_mode == DTChannelsArrangeMode.Columns1) || (arrange_mode == DTChannelsArrangeMode.Columns1FixHeight) || (arrange_mode == DTChannelsArrangeMode.OneGVGrouped) || (arrange_mode == DTChannelsArrangeMode.OneGV)))) {
                if (GVWidthUnit == 0) {
                    GVWidthUnit = ContainerWidth;
                }
                if (GVHeightUnit == 0) {
                    // Cells split the container height evenly, for example 600 / 4 = 150 per
                    // channel.
                    GVHeightUnit = ContainerHeight / nbChannels2;
                }
                i2 = 0;
                j2 = 0;
                for (int i = 0; i < nbChannels1; i++) {
                    // GV - channels without GV - skip channel
                    if (i >= gv?.Count)
                    {
                        i2 += 1;
                        continue;
                    }
                    DSGVCtrl gv1 = gv[i2];
                    // GV - channels without data - skip channel
                    if (gv1 == null || gv1.GV == null || gv1.GV.ch == null || gv1.GV.ModelList.Count <= 0) {
                        if (gv1 != null) {
                            gv1.Visible = false;
                            gv1.Enabled = false;
                        }
                        i2 += 1;
                        continue;
                    }
                    if (gv1.GV.ch != null && gv1.GV.ch is DTChannel) {
                        if (((DTChannel) gv1.GV.ch).view_type_collect == 6 || hiddenChannelTypes?.IndexOf(((DTChannel) gv1.GV.ch).ChannelType) >= 0) {
                            gv1.Visible = false;
                            gv1.Enabled = false;
                            i2 += 1;
                            continue;
                        }
                    }
                    // hidden
                    if (selected_gv_index >= 0 && i2 != selected_gv_index) {
                        gv1.Visible = false;
                        gv1.Enabled = false;
                        i2 += 1;
                        continue;
                    }
                    // More than three shown channels, or label modes 3 and 4, switch to compact
                    // labels with no label area; mode 2 instead uses PaintLabelsMode 3 with a
                    // 30-wide label. Mode 4 also drops X labels on every control after the first
                    // shown.
                    if (nbChannels2 > 3 || channels_label_mode == 3 || channels_label_mode == 4) {
                        if (channels_label_mode == 2) {
                            gv1.GV.PaintLabelsMode = 3;
                            gv1.LabelSize = new DSSize(30, 0);
                        } else {
                            gv1.GV.PaintLabelsMode = 2;
                            gv1.LabelSize = new DSSize(0, 0);
                        }
                        if (j2 > 0 && channels_label_mode == 4) {
                            gv1.GV.XLabelNumber = 0;
                        }
                    } else {
                        gv1.GV.PaintLabelsMode = 1;
                        gv1.LabelSize = new DSSize(30, 14);
                    }
                    if (selected_gv_index >= 0) {
                        if (update_size) {
                            gv1.Size = new DSSize(GVWidthUnit, GVHeightUnit);
                        }
                        if (update_location) {
                            gv1.Location = new DSPoint(ContainerX, ContainerY);
                        }
                    } else {
                        if (update_size) {
                            gv1.Size = new DSSize(GVWidthUnit, GVHeightUnit);
                        }
                        if (update_location) {
                            // Vertical position uses j2, the count of shown controls so far, not
                            // the array index, so hidden controls leave no gaps.
                            gv1.Location = new DSPoint(ContainerX, ContainerY + GVHeightUnit * j2);
                        }
                    }
                    gv1.Enabled = true;
                    gv1.Visible = true;
                    i2 += 1;
                    j2 += 1;
                }
            } else {
                // Grid layout: two columns by default, three only in Columns3 with at least 6
                // channels, four only in Columns4 with at least 12. The thresholds test
                // nbChannels1, the clamped channel count, not the shown count.
                int ColumnsNB = 2;
                if ((arrange_mode == DTChannelsArrangeMode.Columns2) && nbChannels1 >= 4) {
                    ColumnsNB = 2;
                }
                if ((arrange_mode == DTChannelsArrangeMode.Columns3) && nbChannels1 >= 6) {
                    ColumnsNB = 3;
                }
                if ((arrange_mode == DTChannelsArrangeMode.Columns4) && nbChannels1 >= 12) {
                    ColumnsNB = 4;
                }
                // Rows round up: 7 shown channels in 2 columns give 7 / 2 = 3 with a remainder, so
                // 4 rows.
                int RowsNB = nbChannels2 / ColumnsNB;
                if ((((double) nbChannels2 / ColumnsNB) != RowsNB)) {
                    RowsNB = RowsNB + 1;
                }
                if ((GVWidthUnit == 0)) {
                    GVWidthUnit = ContainerWidth / ColumnsNB;
                }
                if ((GVHeightUnit == 0)) {
                    GVHeightUnit = ContainerHeight / RowsNB;
                }
                i2 = 0;
                j2 = 0;
                // revert_order swaps the row and column counts after the cell size is fixed, so
                // controls fill a column top to bottom before the next column.
                if ((revert_order)) {
                    int ii = RowsNB;
                    RowsNB = ColumnsNB;
                    ColumnsNB = ii;
                }
                // A skipped control runs j -= 1, so the same grid slot is tried again with the
                // next control and hidden controls leave no holes; i2 moves to the next control
                // every time.
                for (int i = 0; i < RowsNB; i++) {
                    for (int j = 0; j < ColumnsNB; j++) {
                        // GV - channels without GV - skip channel
                        if (i2 >= gv?.Count || i2 >= nbChannels1) {
                            i2 += 1;
                            continue;
                        }
                        DSGVCtrl gv1 = gv[i2];
                        // GV - channels without data - skip channel
                        if (gv1 == null || gv1.GV == null || gv1.GV.ch == null || gv1.GV.ModelList.Count <= 0) {
                            if (gv1 != null) {
                                gv1.Visible = false;
                                gv1.Enabled = false;
                            }
                            j -= 1;
                            i2 += 1;
                            continue;
                        }
                        if (gv1.GV.ch != null && gv1.GV.ch is DTChannel) {
                            if (((DTChannel) gv1.GV.ch).view_type_collect == 6 || hiddenChannelTypes?.IndexOf(((DTChannel) gv1.GV.ch).ChannelType) >= 0) {
                                gv1.Visible = false;
                                gv1.Enabled = false;
                                j -= 1;
                                i2 += 1;
                                continue;
                            }
                        }
                        // The names are swapped in meaning: without revert_order, curRow sets the
                        // x position and curColumn the y position, filling rows left to right.
                        // With 2 columns, j2 = 3 gives curColumn 1 and curRow 1, so the control
                        // lands at one cell right and one cell down.
                        int curColumn = j2 / ColumnsNB;
                        int curRow = j2 - curColumn * ColumnsNB;
                        // Compact labels start above eight shown channels in the grid, against
                        // three in the single column.
                        if (nbChannels2 > 8 || channels_label_mode == 3 || channels_label_mode == 4) {
                            if (channels_label_mode == 2) {
                                gv1.GV.PaintLabelsMode = 3;
                                gv1.LabelSize = new DSSize(30, 0);
                            } else {
                                gv1.GV.PaintLabelsMode = 2;
                                gv1.LabelSize = new DSSize(0, 0);
                            }
                            // In both orders the test picks controls below the top row, so label
                            // mode 4 keeps X labels only on the top row.
                            if (revert_order && curRow > 0 && channels_label_mode == 4) {
                                gv1.GV.XLabelNumber = 0;
                            } else if (!revert_order && curColumn > 0 && channels_label_mode == 4) {
                                gv1.GV.XLabelNumber = 0;
                            }
                        } else {
                            gv1.GV.PaintLabelsMode = 1;
                            gv1.LabelSize = new DSSize(30, 14);
                        }
                        if (update_size) {
                            gv1.Size = new DSSize(GVWidthUnit, GVHeightUnit);
                        }
                        if (update_location) {
                            if (revert_order) {
                                gv1.Location = new DSPoint(ContainerX + GVWidthUnit * curColumn, ContainerY + GVHeightUnit * curRow);
                            } else {
                                gv1.Location = new DSPoint(ContainerX + GVWidthUnit * curRow, ContainerY + GVHeightUnit * curColumn);
                            }
                        }
                        gv1.Enabled = true;
                        gv1.Visible = true;
                        i2 += 1;
                        j2 += 1;
                    }
                }
            }
        }
        // Hides every control from the last index visited to the end of the list, so controls left
        // from an earlier, larger layout don't stay on screen.
        for (int i = Math.Min(i2, nbChannels1); i < gv?.Count; i++) {
            if (gv[i] != null) {
                gv[i].Enabled = false;
                gv[i].Visible = false;
            }
        }
        // With the ECG aspect ratio on and auto-scale off, each ECG view's visible X span follows
        // the control's width/height ratio: span / gvDataSizeFast × 4 × ratio × 0.9, capped at the
        // full span. For a span of 3000, gvDataSizeFast 12 and ratio 2: 3000 / 12 × 4 × 2 × 0.9 =
        // 1800.
        if (enable_ecg_aspect_ratio && !enable_auto_scale_y) {
            for (int i = 0; i < gv?.Count; i++) {
                DSGVCtrl gv1 = gv?[i];
                if (gv1?.GV != null && gv1.GV.ch != null && gv1.Enabled) {
                    gv1.GV.View.XSize = gv1.GV.View.XMax - gv1.GV.View.XMin;
                    DTChannel ch = (DTChannel) gv1.GV.ch;
                    if (ch != null && ch.ch_cattype == DTChCatType.ECG && ((VisualElement) gv1.GV).Width > 0 && ((VisualElement) gv1.GV).Height > 0) {
                        double xySizeRatio = ((VisualElement) gv1.GV).Width / ((VisualElement) gv1.GV).Height;
                        gv1.GV.View.XSize = gv1.GV.View.XSize / gvDataSizeFast * 4 * xySizeRatio * 0.9;
                        if (gv1.GV.View.XSize > gv1.GV.View.XMax - gv1.GV.View.XMin) {
                            gv1.GV.View.XSize = gv1.GV.View.XMax - gv1.GV.View.XMin;
                        }
                    }
                }
            }
        }
        // Both values are the number of controls placed, including the selected one.
        return (j2, j2);
    }
    /// <summary>
    /// Looks a setting up first in the device's own Settings, then in the app data store under
    /// "Device_" plus the device code. Returns null when there is no device, or when the code is
    /// null or empty and Settings gave nothing.
    /// </summary>
    public object GetDeviceSetting(DTHWCollectDevice device, string key) {
        if (device == null) {
            return null;
        }
        if (device.Settings != null && device.Settings[key] != null) {
            return device.Settings[key];
        }
        string code = device.Code;
        if ((code ?? "") == "") {
            return null;
        }
        return GetAppContext().GetData("dt_data", "CollectDevices", "Device_" + code, key);
    }
    /// <summary>
    /// Maps channel slots 0, 1 and 2 to a channel index through the device settings ChannelPrimary,
    /// ChannelSecondary and ChannelThird, each parsed as an int and turned into a category and
    /// type. Slot 0 falls back to the first RR, then RR1, then HeartRate channel; every other case
    /// returns -1.
    /// </summary>
    public virtual int GetChannelsIndex(DTHWCollectDevice device, DTSignal sig, int ch_mode, int ch_index) {
        int index = -1;
        if (ch_index == 0 || ch_index == 1 || ch_index == 2) {
            string s = "";
            if (ch_index == 0) {
                s = GetDeviceSetting(device, "ChannelPrimary")?.ToString() ?? "";
            } else if (ch_index == 1) {
                s = GetDeviceSetting(device, "ChannelSecondary")?.ToString() ?? "";
            } else if (ch_index == 2) {
                s = GetDeviceSetting(device, "ChannelThird")?.ToString() ?? "";
            }
            if ((s ?? "") != "") {
                DTChCatType ch_cattype; int ch_type1 ;
                // A setting that does not parse becomes 0 before the category lookup.
                DTDefinitions.GetChannelType1Static(ToInt(s, 0), out ch_cattype, out ch_type1);
                index = sig.GetChannelIndexByType(ch_cattype, ch_type1);
            }
            if (index < 0) {
                if (ch_index == 0) {
                    // RR
                    if (index < 0) {
                        index = sig.GetChannelIndexByType(DTChCatType.RR);
                    }
                    if (index < 0) {
                        index = sig.GetChannelIndexByType(DTChCatType.RR1);
                    }
                    if (index < 0) {
                        index = sig.GetChannelIndexByType(DTChCatType.HeartRate);
                    }
                }
            }
        }
        return index;
    }
    /// <summary>
    /// Rebinds every control for the current device or devices; mode 1 is the live view and mode 2
    /// the paused history view. CursorChangedProcess stays set for the whole rebind so that cursor
    /// and view events raised by new cursors and models are ignored.
    /// </summary>
    public virtual async Task SetChannels(int mode) {
        CursorChangedProcess = true;
        if (multi_patient_mode == 2) {
            if (collect != null) {
                await SetChannels(collect.Devices, gv, mode, ChannelMode);
            }
        } else {
            if (CDevice != null) {
                await SetChannels(CDevice, CDevice.S, gv, mode);
            }
        }
        CursorChangedProcess = false;
    }
    /// <summary>
    /// Binds one device's signal: all controls are first hidden, disabled and unbound, then the
    /// signal's displayable channels are collected, reordered for a 12-channel ECG layout when it
    /// applies, and bound one per control in order.
    /// </summary>
    public virtual async Task SetChannels(DTCDevice cDevice, DTSignal sig, DSGVCtrl[] gv, int mode) {
        if (sig == null || gv == null) {
            return;
        }
        for (int i = 0; i < gv.Length; i++) {
            if (gv[i] != null && gv[i].GV != null) {
                gv[i].Enabled = false;
                gv[i].Visible = false;
                gv[i].GV.ch = null;
            }
        }
        if (sig == null) {
            return;
        }
        // With CollectUIRefreshDelay on, ServerDB sources use a 20000 ms delay and a 1000 ms rate;
        // other sources end with 2000 ms and 190 ms, and since 190 is under 200 the timer loop is
        // set to 250. Both averages restart at these targets.
        if (GetPropBool("REGKEY", "", "CollectUIRefreshDelay", "0") && (multi_patient_mode == 1)) {
            if (collect != null && collect.CollectOptions != null && collect.CollectOptions.DeviceType == DTHWType.ServerDB) {
                UIRefreshDelay = 20000;
                UIRefreshDelayRate = 1000;
            } else {
                UIRefreshDelay = 2000;
                UIRefreshDelayRate = 95;
                UIRefreshDelayRate = 190;
                if (UIRefreshDelayRate < 200) {
                    SetTimeLoop(250);
                }
            }
            UIRefreshDelayRateAverage = UIRefreshDelayRate;
            UIRefreshDelayAverage = UIRefreshDelay;
        }
        int nb = (int) sig.Size;
        nbChannels = 0;
        bool has_ecg12 = false;
        DTChannelList chd = new DTChannelList();
        // A channel is kept unless its collect view type (or its plain view type when the collect
        // one is 0) is 3, 4 or 6, or its mode is neither 1 nor 4.
        for (int ii = 0; ii < nb; ii++) {
            DTChannel chi = sig.GetChannel(ii);
            if (chi == null) {
                continue;
            }
            int view_type = chi.view_type_collect;
            if (view_type == 0) {
                view_type = chi.view_type;
            }
            if (view_type == 3 || view_type == 4 || view_type == 6 || (chi.mode != 1 && chi.mode != 4)) {
                continue;
            }
            chd.Add(chi);
            if(chi.ch_cattype == DTChCatType.ECG && chi.ch_type1 == 13)
                has_ecg12 = true;
        }
        nb = chd.Count;
        // Runs only when an ECG channel of type 13 is present, at least 12 channels are kept, and
        // the layout is Auto or Columns2. Each step swaps the first channel of a given category
        // and type into a fixed slot, so the order of steps matters: later steps can move channels
        // that earlier steps placed.
        if(has_ecg12 && nb >= 12)
        {
            if(arrange_mode == DTChannelsArrangeMode.Auto || arrange_mode == DTChannelsArrangeMode.Columns2)
            {
                // Net result when all are present: ECG types 2, 3, 4, 7, 6, 5 end at slots 0, 2,
                // 4, 6, 8, 10, and types 8, 9, 10, 11, 12, 13 at slots 1, 3, 5, 7, 9, 11. In two
                // row-major columns the first group fills the left column and the second the
                // right.
                DTChCatType cat = DTChCatType.ECG;
                int ty1 = 1;
                int pos1 = 0;
                int pos2 = -1;
                
                cat = DTChCatType.ECG;
                ty1 = 2;
                pos1 = 0;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.ECG;
                ty1 = 3;
                pos1 = 2;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.ECG;
                ty1 = 4;
                pos1 = 4;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }

                cat = DTChCatType.ECG;
                ty1 = 8;
                pos1 = 1;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.ECG;
                ty1 = 9;
                pos1 = 3;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.ECG;
                ty1 = 10;
                pos1 = 5;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.ECG;
                ty1 = 11;
                pos1 = 7;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.ECG;
                ty1 = 12;
                pos1 = 9;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.ECG;
                ty1 = 13;
                pos1 = 11;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                // PL, SPO2 and HeartRate are first put in slots 6, 8 and 10; the ECG types 7, 6
                // and 5 placed next take those slots, so each of these channels moves to wherever
                // the ECG channel swapped with it had been.
                cat = DTChCatType.PL;
                ty1 = 0;
                pos1 = 6;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.SPO2;
                ty1 = 0;
                pos1 = 8;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.HeartRate;
                ty1 = 0;
                pos1 = 10;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                // 7 -> 6
                cat = DTChCatType.ECG;
                ty1 = 7;
                pos1 = 6;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.ECG;
                ty1 = 6;
                pos1 = 8;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
                cat = DTChCatType.ECG;
                ty1 = 5;
                pos1 = 10;
                pos2 = chd.GetChannelIndexByType(cat,ty1);
                if(pos2 >= 0 && pos2 != pos1)
                {
                    DTChannel val = chd[pos2];
                    chd[pos2] = chd[pos1];
                    chd[pos1] = val;
                }
            }
        }
        // Binds the kept channels to controls 0, 1, 2 and so on; nbChannels grows only when a
        // channel is bound, so controls fill in order without gaps and binding stops once every
        // control is used.
        for (int i = 0; i < nb; i++) {
            if ((gv != null) && (nbChannels < gv.Length) && (gv[nbChannels] != null) && (gv[nbChannels].GV != null)) {
                DTChannel chi = chd[i];
                if (chi == null) {
                    continue;
                }
                int view_type = chi.view_type_collect;
                if (view_type == 0) {
                    view_type = chi.view_type;
                }
                if (view_type == 3 || view_type == 4 || view_type == 6 || (chi.mode != 1 && chi.mode != 4)) {
                    continue;
                }
                // Hidden
                if (cDevice != null && cDevice.D != null && (cDevice.D.Settings != null)) {
                    if ((cDevice.D.Settings["Channel_" + ((int) chi.ChannelType) + "_Hidden"]?.ToString() ?? "") == "1") {
                        continue;
                    }
                }
                DSGVCtrl gvi = gv[nbChannels];
                if ((gvi.GV != null)) {
                    await SetChannel(gvi, chi, sig, sig.measurementinfo, mode, multi_patient_mode);
                    nbChannels += 1;
                }
            }
        }
        // The skin is applied after binding, and DoResize runs last so the layout sees the final
        // nbChannels.
        SetSkin(SkinIndex);
        await DoResize();
    }
    /// <summary>
    /// Multi-patient binding: for each device not in ConnectedAndPaused state, NbChIndex channel
    /// slots are resolved with GetChannelsIndex and bound to the next free control, so each device
    /// contributes up to NbChIndex controls.
    /// </summary>
    public virtual async Task SetChannels(DTHWCollectDeviceArrayList devices, DSGVCtrl[] gv, int mode, int NbChIndex) {
        if (devices == null || gv == null) {
            return;
        }
        for (int i = 0; i < gv.Length; i++) {
            if (gv[i] != null && gv[i].GV != null) {
                gv[i].Enabled = false;
                gv[i].Visible = false;
                gv[i].GV.ch = null;
            }
        }
        if (devices == null) {
            return;
        }
        int nb = devices.Count;
        nbChannels = 0;
        for (int i = 0; i < nb; i++) {
            if ((gv != null) && (nbChannels < gv.Length) && (gv[nbChannels] != null)) {
                if (devices[i] != null && devices[i].ConnectionStatus != DTHWConnectionStatus.ConnectedAndPaused) {
                    DTSignal signal = devices[i].S;
                    if(signal != null) {
                        int ko = 0;
                        // ko shifts the sequential fallback. If slot 0 resolves to channel 5 (not
                        // 0 + 0), ko becomes -1, so an unresolved slot 1 falls back to channel 1 -
                        // 1 = 0 and slot 2 to channel 1.
                        for (int ii = 0; ii < NbChIndex; ii++) {
                            int jj = GetChannelsIndex(devices[i], signal, 1, ii);
                            // default to sequential, starting 0, but shift when error found
                            if (jj < 0) {
                                jj = ii + ko;
                            } else if (jj != ii + ko) {
                                ko -= 1;
                            }
                            // bad channel index => skip
                            if (jj < 0 || signal == null || !((signal.GetChannelCount() > jj))) {
                                continue;
                            }
                            DTChannel chj = signal.GetChannel(jj);
                            if (chj == null) {
                                continue;
                            }
                            int view_type = chj.view_type_collect;
                            if (view_type == 0) {
                                view_type = chj.view_type;
                            }
                            if (view_type == 3 || view_type == 4 || view_type == 6 || (chj.mode != 1 && chj.mode != 4)) {
                                continue;
                            }
                            DSGVCtrl gvi = gv[nbChannels];
                            if ((gvi.GV != null)) {
                                await SetChannel(gvi, chj, signal, signal.measurementinfo, mode, multi_patient_mode);
                                nbChannels += 1;
                            }
                        }
                    }
                }
            }
        }
        SetSkin(SkinIndex);
        await DoResize();
    }
    /// <summary>
    /// Sets one control up for a channel: binds channel and signal, picks cursor zoom, filter,
    /// model, pens and per-type settings, builds a data container fitting the mode, copies the
    /// channel's scale, sets the title, fills initial contents, then sets the view range,
    /// scrollbars, cursor and grid.
    /// </summary>
    public virtual async Task SetChannel(DSGVCtrl gvi, DTChannel ch, DTSignal sig, DTMeasurementInfo measurementinfo, int mode, int multi_patient_mode) {
        if (gvi?.GV == null) {
            return;
        }
        gvi.GV.ch = ch;
        gvi.GV.signal = sig;
        if (gvi?.GV?.GVCursor != null) {
            // Channels that DTChannelTools.IsChMeanCollect accepts get Y zoom mode 2, all others
            // mode 1.
            if (ch != null && DTChannelTools.IsChMeanCollect(ch.ch_cattype, ch.ch_type1)) {
                gvi.GV.GVCursor.ZoomYMode = 2;
            } else {
                gvi.GV.GVCursor.ZoomYMode = 1;
            }
        }
        // A filter set on the channel wins; otherwise the configured default filter index and
        // settings for this category and type are used. When neither applies, the control keeps
        // whatever filter it already had.
        int filter_index = DSConvert.ToInt(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "view_filter_type", 1), 0);
        if (ch?.view_filter_type > 0) {
            gvi.GV.filter = DTQFilterCreator.GetFilter(ch.view_filter_type, ch?.view_filter_settings, ch);
        } else if (filter_index > 0) {
            string s = DSConvert.GetString(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "view_filter_settings", 1));
            gvi.GV.filter = DTQFilterCreator.GetFilter(filter_index, s, ch);
        }
        DSGVModel1D gvm = null;
        // A control that already holds exactly one 1D model reuses it; otherwise its models are
        // replaced by a fresh one.
        if (gvi.GV.ModelList.Count == 1 && gvi.GV.ModelList[0] != null && gvi.GV.ModelList[0] is DSGVModel1D) {
            gvm = (DSGVModel1D) gvi.GV.ModelList[0];
        } else {
            gvi.GV.ModelList.Clear();
            gvm = new DSGVModel1D();
            gvi.GV.ModelList.Add(gvm);
        }
        gvm.PaintCacheMode = 0;
        // Pen colour index: 5 for the dark skin, 3 for ECG from ServerDB or ServerQSocket sources,
        // 1 otherwise.
        if (SkinIndex == 2) {
            gvm.GPen = DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 5), PixelSize);
        } else {
            if (ch.ch_cattype == DTChCatType.ECG && collect != null) {
                if (collect.CollectOptions.DeviceType == DTHWType.ServerDB || collect.CollectOptions.DeviceType == DTHWType.ServerQSocket) {
                    gvm.GPen = DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 3), PixelSize);
                } else {
                    gvm.GPen = DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 1), PixelSize);
                }
            } else {
                gvm.GPen = DSPen.GatPen(GetDTUtils().GetChannelColor(ch, 1), PixelSize);
            }
        }
        {
            // DynamicCalibration, default value for non empty fields
            double zoom_min = DSConvert.ToDouble(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "zoom_min", 1), 0);
            if ((zoom_min != 0)) {
                ch.zoom_min = zoom_min;
            }
            double zoom_max = DSConvert.ToDouble(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "zoom_max", 1), 0);
            if ((zoom_max != 0)) {
                ch.zoom_max = zoom_max;
            }
            int round_value = DSConvert.ToInt(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "round_value", 1), -1);
            if (round_value >= 0) {
                ch.round_value = round_value;
            }
            double set_invalid_value = DSConvert.ToDouble(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "invalid_value", 1), -99999999);
            double set_invalid_min = DSConvert.ToDouble(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "invalid_min", 1), 0);
            double set_invalid_max = DSConvert.ToDouble(DTDefinitions.G(DSC).GetChannelSetting(ch.ch_cattype, ch.ch_type1, "invalid_max", 1), 0);
            if ((set_invalid_value) != -99999999 && ((ch.invalid_value) == -99999999)) {
                ch.SetInvalidValue(set_invalid_value, set_invalid_min, set_invalid_max);
            }
        }
        gvi.GV.Title2Color = gvm.GPen.GetColor();
        DSGVModelData1D data = (DSGVModelData1D) gvm.Data;
        // Mode 2 wraps the channel itself, so the whole history is shown without copying. Other
        // modes get a separate buffer typed after the channel's sample storage; trend buffers use
        // one type for all three layers, plain ones a Byte second and third layer, which later
        // hold the marker values 0 to 2.
        if (mode == 2 && ch.mode != 4) {
            data = new DSGVModelData1DChannel(ch);
        } else if (mode == 2 && ch.mode == 4) {
            data = new DSGVModelData1DChannelTrend(ch);
        } else if (ch.data != null && ch.data is DTChannelData1DByte) {
            if (ch.mode == 4) {
                data = new DSGVModelData1DTrend(DSDataType.Byte, DSDataType.Byte, DSDataType.Byte);
            } else {
                data = new DSGVModelData1D(DSDataType.Byte, DSDataType.Byte, DSDataType.Byte);
            }
        } else if (ch.data != null && ch.data is DTChannelData1DUInt16) {
            if (ch.mode == 4) {
                data = new DSGVModelData1DTrend(DSDataType.UInt16, DSDataType.UInt16, DSDataType.UInt16);
            } else {
                data = new DSGVModelData1D(DSDataType.UInt16, DSDataType.Byte, DSDataType.Byte);
            }
        } else if (ch.data != null && ch.data is DTChannelData1DInt32) {
            if (ch.mode == 4) {
                data = new DSGVModelData1DTrend(DSDataType.Int32, DSDataType.Int32, DSDataType.Int32);
            } else {
                data = new DSGVModelData1D(DSDataType.Int32, DSDataType.Byte, DSDataType.Byte);
            }
        } else if (ch.data != null && ch.data is DTChannelData1DFloat32) {
            if (ch.mode == 4) {
                data = new DSGVModelData1DTrend(DSDataType.Float32, DSDataType.Float32, DSDataType.Float32);
            } else {
                data = new DSGVModelData1D(DSDataType.Float32, DSDataType.Byte, DSDataType.Byte);
            }
        } else if (ch.mode == 4) {
            data = new DSGVModelData1DTrend(DSDataType.Double64, DSDataType.Double64, DSDataType.Double64);
        } else {
            data = new DSGVModelData1D(DSDataType.Double64, DSDataType.Byte, DSDataType.Byte);
        }
        gvm.Data = data;
        // EEG draws as EEG lines with the bad-signal threshold, video channels of type 2 or 1 with
        // object data draw as images or video, everything else as plain lines.
        if (ch.ch_cattype == DTChCatType.EEG) {
            gvm.DrawingMode = DSGVModelDrawingMode1D.EEGLine;
            gvm.EEG_BadSignalThreshold = DTnDefinitions.GetEEGBadSignalThreshold2();
        } else if (ch.ch_cattype == DTChCatType.Video && ch.ch_type1 == 2 && ch.data_type == DSDataType.DSData) {
            gvm.DrawingMode = DSGVModelDrawingMode1D.VideoImage;
        } else if (ch.ch_cattype == DTChCatType.Video && ch.ch_type1 == 1 && ch.data_type == DSDataType.DSData) {
            gvm.DrawingMode = DSGVModelDrawingMode1D.Video;
        } else {
            gvm.DrawingMode = DSGVModelDrawingMode1D.GraphLine1;
        }
        // Trend channels (mode 4) always draw as trend lines with a fill brush: index 6 for the
        // dark skin, 4 for ECG from server sources, 2 otherwise.
        if (ch.mode == 4) {
            gvm.DrawingMode = DSGVModelDrawingMode1D.GraphLine1Trend;
            if (SkinIndex == 2) {
                gvm.GBrush = DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 6));
            } else {
                if (ch.ch_cattype == DTChCatType.ECG && collect != null) {
                    if (collect.CollectOptions.DeviceType == DTHWType.ServerDB || collect.CollectOptions.DeviceType == DTHWType.ServerQSocket) {
                        gvm.GBrush = DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 4));
                    } else {
                        gvm.GBrush = DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 2));
                    }
                } else {
                    gvm.GBrush = DSBrush.GatBrush(GetDTUtils().GetChannelColor(ch, 2));
                }
            }
        }
        gvi.GV.GridSize = new DSSize(12, 4);
        // Channel limits are stored in raw sample units: Min -5 with VStart 0 and VStep 0.01 gives
        // -500.
        data.ChCatType = (int) ch.ch_cattype;
        data.ChType1 = ch.ch_type1;
        data.RDataType = ch.data_type;
        data.RDataType1 = ch.data_type1;
        data.RDataType2 = ch.data_type2;
        data.RScale.X = ch.XStart;
        data.RScale.XScale = ch.XStep;
        data.RScale.V = ch.VStart;
        data.RScale.VScale = ch.VStep;
        data.InvalidValue = ch.invalid_value;
        data.InvalidMin = ch.invalid_min;
        data.InvalidMax = ch.invalid_max;
        data.Min = (ch.Min - ch.VStart) / ch.VStep;
        data.Max = (ch.Max - ch.VStart) / ch.VStep;
        data.RScale.XLabel = ch.XLabel;
        data.RScale.VLabel = ch.VLabel;
        // With units set to 1, temperature is shown in Fahrenheit by scaling VScale and the offset
        // by 9/5 and adding 32 to the offset.
        if (ch.ch_cattype == DTChCatType.Temperature && GetAppContext().Properties.GetUnits() == 1) {
            data.RScale.VLabel = "F";
            data.RScale.VScale = data.RScale.VScale * 9 / 5;
            data.RScale.V = data.RScale.V * 9 / 5 + 32;
        }
        gvi.Text = "";
        gvi.Text2 = "";
        gvi.ShowTitleMode = 1;
        // Waveform categories show no unit label; RR channels get a raw maximum of 2000.
        if (ch.ch_cattype == DTChCatType.ECG || ch.ch_cattype == DTChCatType.EEG || ch.ch_cattype == DTChCatType.PL || ch.ch_cattype == DTChCatType.EMG || ch.ch_cattype == DTChCatType.RespirationFlow || ch.ch_cattype == DTChCatType.Effort) {
            data.RScale.VLabel = "";
        } else if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1) {
            data.Max = 2000;
        }
        // In multi-patient mode the title is "first middle last: channel", leaving out empty name
        // parts; with no name at all a random number from 0 to 1000 follows the "Patient" text.
        if (sig?.patientinfo != null && multi_patient_mode == 2) {
            string pname = sig.patientinfo.lname;
            if (sig.patientinfo.mname != null && sig.patientinfo.mname != "") {
                pname = sig.patientinfo.mname + " " + pname;
            }
            if (sig.patientinfo.fname != null && sig.patientinfo.fname != "") {
                pname = sig.patientinfo.fname + " " + pname;
            }
            if (pname == null || pname == "") {
                pname = GetText("Patient") + " " + DSConvert.Random(0, 1000);
            }
            if ((ch.name??"") != "") {
                gvi.Text = pname + ": " + ch.name;
            } else {
                gvi.Text = pname + ": " + GetDTUtils().GetChannelName(ch.ch_cattype, ch.ch_type1);
            }
        } else if ((ch.name??"") != "") {
            gvi.Text = ch.name;
        } else {
            gvi.Text = GetDTUtils().GetChannelName(ch.ch_cattype, ch.ch_type1);
        }
        // Buffer length for live mode, for example 12 × 250 = 3000 points; channels at 4 or less
        // use the slow multiplier.
        int display_size = (int) ((gvDataSizeFast * ch.frequency));
        if (ch.frequency <= 4) {
            display_size = (int) ((gvDataSizeSlow * ch.frequency));
        }
        // History mode: the data wraps the channel, so this pass only finds the range. dmax ends
        // at the smallest non-zero valid value and dmin at the largest, starting from the
        // configured raw range; values equal to Int32.MaxValue or inside the invalid range are
        // left out.
        if (mode == 2) {
            if (collect != null && measurementinfo != null) {
                if (DTQHWChannelTools.IsTelemonitoringTest((measurementinfo.test), 0) && CDevice?.chRROnly != true) {
                    gvi.GV.XLabelType = 2;
                    // For telemonitoring tests the X origin becomes seconds since midnight of the
                    // measurement start plus XStart, for example 10:30:15 gives 37815, and
                    // XLabelType 2 makes the cursor text show clock times.
                    if (measurementinfo != null && measurementinfo.date != null && ((measurementinfo.date.Year) > 2008)) {
                        data.RScale.X = measurementinfo.date.Hour * 60 * 60 + measurementinfo.date.Minute * 60 + measurementinfo.date.Second + ch.XStart;
                    }
                }
            }
            double dmax = data.Max;
            double dmin = data.Min;
            if (ch.data_type != DSDataType.DSData) {
                if (data.Min == data.Max) {
                    dmin = Double.MinValue;
                    dmax = Double.MaxValue;
                }
                for (int i = 0; i < ch.SizeC; i++) {
                    double d = ch[i];
                    double d1 = d;
                    if (d == 2147483647 || ch.IsInvalidValue(d)) {
                        d1 = 0;
                    } else {
                        if (dmax > d1 && d1 != 0) {
                            dmax = d1;
                        }
                        if (dmin < d1 && d1 != 0) {
                            dmin = d1;
                        }
                    }
                    if (ch.mode == 4) {
                        d = ((DTChannelData1DTrend) ch.data).GetValueMin(i);
                        d1 = d;
                        if (d == 2147483647 || ch.IsInvalidValue(d)) {
                            d1 = 0;
                        } else {
                            if (dmax > d1 && d1 != 0) {
                                dmax = d1;
                            }
                            if (dmin < d1 && d1 != 0) {
                                dmin = d1;
                            }
                        }
                        d = ((DTChannelData1DTrend) ch.data).GetValueMax(i);
                        d1 = d;
                        if (d == 2147483647 || ch.IsInvalidValue(d)) {
                            d1 = 0;
                        } else {
                            if (dmax > d1 && d1 != 0) {
                                dmax = d1;
                            }
                            if (dmin < d1 && d1 != 0) {
                                dmin = d1;
                            }
                        }
                    }
                }
            }
            // When nothing valid was found the bounds cross, so both become 0. With a configured
            // range 0 to 100 and no data, the clamp below turns them into 100 and 0 again, and the
            // range stays 0 to 100.
            if (dmin < dmax) {
                dmin = 0;
                dmax = 0;
            }
            // With a configured range, found bounds are clamped into it and collapse back to it
            // when equal; without one, equal bounds are widened by 1 so the view never has zero
            // height.
            if (data.Min != data.Max) {
                if (dmin > data.Max) {
                    dmin = data.Max;
                }
                if (dmax < data.Min) {
                    dmax = data.Min;
                }
                if (dmin == dmax) {
                    dmin = data.Max;
                    dmax = data.Min;
                }
            } else {
                if (dmin == dmax) {
                    dmin = dmax + 1;
                }
            }
            // Dynamic Calibration
            if (data.Min == data.Max || (!DTChannelTools.IsChNoAutoMinMax(ch.ch_cattype, ch.ch_type1))) {
                data.Max = dmin;
                data.Min = dmax;
            }
            // RR channels always span up to 1600 raw, with the lower edge held between 300 and
            // 400.
            if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1) {
                if (data.Min < 300) {
                    data.Min = 300;
                } else if (data.Min > 400) {
                    data.Min = 400;
                }
                data.Max = 1600;
            }
        } else if (mode == 3) {
            if (collect != null && measurementinfo != null) {
                if (DTQHWChannelTools.IsTelemonitoringTest((measurementinfo.test), 0) && CDevice?.chRROnly != true) {
                    gvi.GV.XLabelType = 2;
                    if (measurementinfo != null && measurementinfo.date != null && ((measurementinfo.date.Year) > 2008)) {
                        data.RScale.X = measurementinfo.date.Hour * 60 * 60 + measurementinfo.date.Minute * 60 + measurementinfo.date.Second + ch.XStart;
                    }
                }
            }
            data.DataSize = (long) ch.SizeC;
            if (ch.mode == 4) {
                data.Data1Size = (long) ch.SizeC;
                data.Data2Size = (long) ch.SizeC;
            }
            double dmax = data.Max;
            double dmin = data.Min;
            if (ch.data_type != DSDataType.DSData) {
                if (data.Min == data.Max) {
                    dmin = Double.MinValue;
                    dmax = Double.MaxValue;
                }
                for (int i = 0; i < ch.SizeC; i++) {
                    double d = ch[i];
                    double d1 = d;
                    if (d == 2147483647 || ch.IsInvalidValue(d)) {
                        d1 = 0;
                    } else {
                        if (dmax > d1 && d1 != 0) {
                            dmax = d1;
                        }
                        if (dmin < d1 && d1 != 0) {
                            dmin = d1;
                        }
                    }
                    data[i,0,0,0] = d1;
                    if (ch.mode == 4) {
                        d = ((DTChannelData1DTrend) ch.data).GetValueMin(i);
                        d1 = d;
                        if (d == 2147483647 || ch.IsInvalidValue(d)) {
                            d1 = 0;
                        } else {
                            if (dmax > d1 && d1 != 0) {
                                dmax = d1;
                            }
                            if (dmin < d1 && d1 != 0) {
                                dmin = d1;
                            }
                        }
                        data.SetRawValue1(i, d1);
                        d = ((DTChannelData1DTrend) ch.data).GetValueMax(i);
                        d1 = d;
                        if (d == 2147483647 || ch.IsInvalidValue(d)) {
                            d1 = 0;
                        } else {
                            if (dmax > d1 && d1 != 0) {
                                dmax = d1;
                            }
                            if (dmin < d1 && d1 != 0) {
                                dmin = d1;
                            }
                        }
                        data.SetRawValue2(i, d1);
                    }
                }
            }
            if (dmin < dmax) {
                dmin = 0;
                dmax = 0;
            }
            if (data.Min != data.Max) {
                if (dmin > data.Max) {
                    dmin = data.Max;
                }
                if (dmax < data.Min) {
                    dmax = data.Min;
                }
                if (dmin == dmax) {
                    dmin = data.Max;
                    dmax = data.Min;
                }
            } else {
                if (dmin == dmax) {
                    dmin = dmax + 1;
                }
            }
            // Dynamic Calibration
            if (data.Min == data.Max || (!DTChannelTools.IsChNoAutoMinMax(ch.ch_cattype, ch.ch_type1))) {
                data.Max = dmin;
                data.Min = dmax;
            }
            if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1) {
                if (data.Min < 300) {
                    data.Min = 300;
                } else if (data.Min > 400) {
                    data.Min = 400;
                }
                data.Max = 1600;
            }
        } else {
            gvi.GV.XLabelType = 1;
            if (collect != null && measurementinfo != null) {
                if (DTQHWChannelTools.IsTelemonitoringTest((measurementinfo.test), 0) && CDevice?.chRROnly != true) {
                    gvi.GV.XLabelType = 2;
                }
            }
            if (data.Min == 0 && data.Max == 0) {
                data.Min = (-999999);
                data.Max = 999999;
            }
            data.DataSize = display_size;
            if (ch.mode == 4) {
                data.Data1Size = display_size;
                data.Data2Size = display_size;
            }
            if (refresh_mode == 4) {
                data.RScale.XScale = (-data.RScale.XScale);
            }
            // Sweep mode 2 sizes the marker layer (layer 3 for trends, layer 1 otherwise) and sets
            // up three pens, the second one fully transparent.
            if (refresh_mode == 2) {
                if (ch.mode == 4) {
                    data.Data3Size = display_size;
                } else {
                    data.Data1Size = display_size;
                }
                gvm.GPens = new DSPenList(3);
                gvm.GPens[0] = null;
                gvm.GPens[1] = DSPen.GatPen(DSColor.FromArgb(0, 0, 0, 0), PixelSize);
                if (SkinIndex == 2) {
                    gvm.GPens[2] = DSPen.GatPen(DSColor.FromArgb(80, 160, 160, 160), PixelSize);
                } else {
                    gvm.GPens[2] = DSPen.GatPen(DSColor.FromArgb(80, 80, 80, 80), PixelSize);
                }
                if (ch.mode == 4) {
                    gvm.GBrushes = new DSBrushList(3);
                    gvm.GBrushes[0] = null;
                    gvm.GBrushes[1] = DSBrush.GatBrush(DSColor.FromArgb(0, 0, 0, 0));
                    if (SkinIndex == 2) {
                        gvm.GPens[2] = DSPen.GatPen(DSColor.FromArgb(40, 160, 160, 160), PixelSize);
                    } else {
                        gvm.GPens[2] = DSPen.GatPen(DSColor.FromArgb(40, 80, 80, 80), PixelSize);
                    }
                }
                if (SkinIndex == 2) {
                    gvm.GPens[2] = DSPen.GatPen(DSColor.FromArgb(255, 160, 160, 160), PixelSize);
                } else {
                    gvm.GPens[2] = DSPen.GatPen(DSColor.FromArgb(255, 80, 80, 80), PixelSize);
                }
            } else {
                gvm.GPens = null;
                gvm.GBrushes = null;
            }
            // The buffer starts flat: object data gets null, channels accepted by IsChMeanCollect
            // start at the middle of the range, and all others start at 0.
            double d1 = data.Max;
            double dmin = data.Min;
            for (long i = 0; i < data.DataSize; i++) {
                if (ch.data_type == DSDataType.DSData) {
                    data.SetObjValue(null, i);
                } else {
                    double d = dmin + (d1 - dmin) / 2;
                    if (!DTChannelTools.IsChMeanCollect(ch.ch_cattype, ch.ch_type1)) {
                        if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1) {
                            d = 0;
                        } else {
                            d = 0;
                        }
                    }
                    data[i,0,0,0] = d;
                    if (ch.mode == 4) {
                        data.SetRawValue1(i, d);
                        data.SetRawValue2(i, d);
                    }
                }
            }
        }
        // The view starts over the whole buffer in X and the whole data range in Y.
        gvi.GV.PaintCacheMode = 0;
        gvi.GV.View.XMax = data.DataSize;
        gvi.GV.View.XMin = 0;
        gvi.GV.View.X = gvi.GV.View.XMin;
        gvi.GV.View.XSize = gvi.GV.View.XMax - gvi.GV.View.XMin;
        gvi.GV.View.YMax = data.Max;
        gvi.GV.View.YMin = data.Min;
        gvi.GV.View.Y = gvi.GV.View.YMin;
        gvi.GV.View.YSize = gvi.GV.View.YMax - gvi.GV.View.YMin;
        gvi.ScrollBarH.Visible = false;
        gvi.ScrollBarH.Enabled = false;
        gvi.ScrollBarH.Step = -1;
        gvi.ScrollBarH.Step1 = -1;
        gvi.ScrollBarH.Step2 = -1;
        gvi.ScrollBarV.Visible = false;
        gvi.ScrollBarV.Enabled = false;
        gvi.ScrollBarV.Step = -1;
        gvi.ScrollBarV.Step1 = -1;
        gvi.ScrollBarV.Step2 = -1;
        gvi.GV.XLabelNumber = 2;
        // History modes limit the visible window to the last 2 × display_size points: with a
        // 3000-point display and 100000 samples, XSize becomes 6000 and X 94000. They also turn
        // scrollbars on and attach a new, non-selectable cursor wired to gv_CursorChanged1.
        if ((mode == 2) || (mode == 3)) {
            if (gvi.GV.View.XSize > (display_size * 2)) {
                gvi.GV.View.XSize = display_size * 2;
                gvi.GV.View.X = data.DataSize - gvi.GV.View.XSize;
            }
            gvi.ScrollBarH.Visible = true;
            gvi.ScrollBarH.Enabled = true;
            gvi.ScrollBarV.Visible = true;
            gvi.ScrollBarV.Enabled = true;
            gvi.ScrollBarH.Step = -1;
            gvi.ScrollBarH.Step1 = -1;
            gvi.ScrollBarH.Step2 = -1;
            gvi.ScrollBarV.Step = -1;
            gvi.ScrollBarV.Step1 = -1;
            gvi.ScrollBarV.Step2 = -1;
            gvi.GV.GVCursor = new DSGVCursor();
            gvi.GV.GVCursor.CursorBrush = DSBrush.GatBrush(DSColor.FromArgb(40, 143, 148, 5));
            gvi.GV.GVCursor.CursorSize = new DSSize(0, 0);
            gvi.GV.GVCursor.Value.XSize = 0;
            gvi.GV.GVCursor.Changed -= new EventHandler(gv_CursorChanged1);
            gvi.GV.GVCursor.Changed += new EventHandler(gv_CursorChanged1);
            if ((gvi.GV.GVCursor != null)) {
                gvi.GV.GVCursor.Selectable = false;
                gvi.GV.GVCursor.EnableViewChange = true;
            }
        }
        else {
            gvi.GV.GVCursor = null;
        }
        // ECG and EMG grid cells follow the visible span: XSize × XStep × 5 wide and YSize × VStep
        // × 2 high.
        if (ch.ch_cattype == DTChCatType.ECG || ch.ch_cattype == DTChCatType.EMG) {
            if (ch.ch_cattype == DTChCatType.ECG) {
                // 1sec - 5mm on 25mm/sec, 2mV/cm - 10mm on 10mV
                gvi.GV.GridSize = new DSSize(gvi.GV.View.XSize * ch.XStep * 5, gvi.GV.View.YSize * ch.VStep * 2);
            }
            if (ch.ch_cattype == DTChCatType.EMG) {
                // 1sec - 5mm on 25mm/sec, 2mV/cm - 10mm on 10mV
                gvi.GV.GridSize = new DSSize(gvi.GV.View.XSize * ch.XStep * 5, gvi.GV.View.YSize * ch.VStep * 2);
            }
            if (ch.ch_cattype == DTChCatType.EEG) {
                if (ch.VLabel == "mV" || ch.VLabel == "mv") {
                    gvi.GV.GridSize = new DSSize(gvi.GV.View.XSize * ch.XStep * 5, gvi.GV.View.YSize * ch.VStep * 10);
                } else {
                    gvi.GV.GridSize = new DSSize(gvi.GV.View.XSize * ch.XStep * 5, gvi.GV.View.YSize * ch.VStep * 0.01);
                }
            }
            // Wide cells shrink by 20 above 1200 and halve above 120, at most 20 times: 1500
            // becomes 75, and 500 becomes 250, then 125, then 62.5.
            for (int j = 0; j < 20; j++) {
                if (gvi.GV.GridSize.Width > 1200) {
                    gvi.GV.GridSize = new DSSize(gvi.GV.GridSize.Width / 20, gvi.GV.GridSize.Height);
                } else if (gvi.GV.GridSize.Width > 120) {
                    gvi.GV.GridSize = new DSSize(gvi.GV.GridSize.Width / 2, gvi.GV.GridSize.Height);
                } else {
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Turns each data event into a full refresh at most every 0.4 s; events in between run as fast
    /// refreshes, which skip slow channels and title updates. Clearing DataChangedProcess first
    /// means a flag left set cannot block this dispatch.
    /// </summary>
    public override async ValueTask collect_DataChanged(object sender, EventArgs e) {
        DataChangedProcess = false;
        long now = DSDateTime.NowTicks();
        if ((DSDateTime.GetTimeSpanSeconds(now - collect_DataChanged_Last3) >= 0.4)) {
            collect_DataChanged_Last3 = now;
            await this.collect_DataChanged(1, false);
        } else {
            await this.collect_DataChanged(1, true);
        }
    }
    /// <summary>
    /// Copies new samples into every control after the guards pass: not closing, controls built,
    /// source present, the window visible, enabled and not paused, and no other refresh running.
    /// Exceptions are swallowed so DataChangedProcess is always cleared.
    /// </summary>
    public virtual async ValueTask collect_DataChanged(int mode, bool fast_refresh) {
        if (ToCloseInProcess == 1) {
            return;
        }
        if (gv == null) {
            return;
        }
        if (collect == null || collect.CollectOptions == null) {
            return;
        }
        if (multi_patient_mode == 1) {
            if (CDevice == null || CDevice.D == null || CDevice.S == null) {
                return;
            }
        }
        if (multi_patient_mode == 2) {
            if (collect.Devices == null || collect.Devices.Count <= 0) {
                return;
            }
        }
        if (!Visible || !Enabled || isPaused || isPausedChRefresh || GetAppContext().BackgroundTaskStatus) {
            return;
        }
        if (DataChangedProcess) {
            return;
        }
        DataChangedProcess = true;
        try {
            double DataSizeToRefresh = CDevice.D.DataSize;
            if (multi_patient_mode == 1) {
                if (UIRefreshDelay > 0 && DataSizeToRefresh > DataSize) {
                    // The backlog in milliseconds is (device size - shown size) × 1000 /
                    // PrimaryFrequency. Only values under UIRefreshDelay are blended in: 250
                    // samples ahead at 250 Hz is 1000 ms, and an average of 800 becomes (7200 +
                    // 1000) / 10 = 820.
                    if ((DataSizeToRefresh - DataSize) * 1000 / (CDevice.D.PrimaryFrequency) < UIRefreshDelay) {
                        int val = ((int) ((DataSizeToRefresh - DataSize) * 1000 / (CDevice.D.PrimaryFrequency)));
                        UIRefreshDelayAverage = (UIRefreshDelayAverage * 9 + val) / 10;
                    }
                }
            }
            // Every control is passed on; unbound or disabled ones return at once inside
            // collect_DataChanged_Channel.
            for (int index = 0; index < gv?.Length; index++) {
                DSGVCtrl gvi = gv?[index];
                collect_DataChanged_Channel(gvi, index, DataSizeToRefresh, mode, fast_refresh);
            }
            collect_DataChanged_Last1 = DSDateTime.NowTicks();
            // DataSize records the device size now shown, so the next pass measures the backlog
            // from here.
            DataSize = DataSizeToRefresh;
            kInvalidateGraphics = 1;
        } catch (Exception) {
        }
        DataChangedProcess = false;
    }
    /// <summary>
    /// Copies the channel samples from the last copied position (chDataSize) up to a paced target
    /// into the control's buffer, updates markers, Y range, title and X origin, and invalidates
    /// only the changed part where it can.
    /// </summary>
    public virtual void collect_DataChanged_Channel(DSGVCtrl gvi, int gv_index, double deviceDataSize, int mode, bool fast_refresh) {
        int return_code = 0;
        if (gvi == null || gvi.GV == null || gvi.GV.ch == null || !gvi.Enabled) {
            return;
        }
        DTChannel ch = (DTChannel) gvi.GV.ch;
        DTSignal S = (DTSignal) gvi.GV.signal;
        if (gvi == null || ch == null || S == null || S.measurementinfo == null) {
            return;
        }
        bool has_jitter = false;
        // A channel whose sample period × 3, in ms, exceeds the average backlog counts as slow
        // (XStep 0.5 gives 1500 > 820); slow channels skip fast refreshes and delay pacing.
        if ((ch.XStep * 1000 * 3) > UIRefreshDelayAverage) {
            has_jitter = true;
        }
        if (((has_jitter & fast_refresh))) {
            return;
        }
        int view_type = ch.view_type_collect;
        if (view_type == 0) {
            view_type = ch.view_type;
        }
        if (view_type == 3 || view_type == 4 || view_type == 6 || (ch.mode != 1 && ch.mode != 4)) {
            return;
        }
        DSGVModelData1D data = (DSGVModelData1D) ((DSGVModel1D) (gvi.GV.ModelList[0]))?.Data;
        if (data == null || data.DataSize < 1) {
            return;
        }
        bool invalidate_all = false;
        // DataSize2 is the target end and DataSize3 the end already copied; truncated to ints,
        // equal values mean nothing new.
        double DataSize2 = ch.SizeC;
        double DataSize3 = chDataSize[gv_index];
        if ((int) DataSize2 == (int) DataSize3) {
            return;
        }
        // Pacing with scale in samples per millisecond. With the device not ahead (or a timer fast
        // refresh), a gap over UIRefreshDelay jumps to SizeC minus the average backlog plus one
        // step, otherwise advances one step: at 250 Hz and 190 ms, 47.5 samples. With a backlog
        // over 300 ms, the target is held back by it, but still moves at least one step.
        if (UIRefreshDelay > 0 && multi_patient_mode != 2 && !has_jitter) {
            double scale = ch.frequency / 1000;
            if ((deviceDataSize == DataSize || (fast_refresh && (mode == 2)))) {
                if (UIRefreshDelayAverage > 0) {
                    if ((DataSize2 - DataSize3) > UIRefreshDelay * scale) {
                        DataSize2 = DataSize2 - (UIRefreshDelayAverage * scale) + (UIRefreshDelayRateAverage * scale);
                    } else {
                        DataSize2 = DataSize3 + (UIRefreshDelayRateAverage * scale);
                    }
                }
            } else {
                if (UIRefreshDelayAverage > 300 && UIRefreshDelayAverage > UIRefreshDelayRateAverage) {
                    DataSize2 -= UIRefreshDelayAverage * scale;
                    if (DataSize2 <= DataSize3) {
                        DataSize2 = DataSize3 + (UIRefreshDelayRateAverage * scale);
                    }
                }
            }
        }
        // Pacing can never show samples the channel does not have yet.
        if (DataSize2 > ch.SizeC) {
            DataSize2 = ch.SizeC;
        }
        if ((int) DataSize2 == (int) DataSize3) {
            return;
        }
        // Scrolling modes redraw the last buffer-length samples each pass, since every point
        // moves.
        if (refresh_mode == 3 || refresh_mode == 4) {
            DataSize3 = DataSize2 - data.DataSize;
        }
        // When behind by more than a buffer, copying restarts one buffer back: buffer 3000, copied
        // 1000, target 5000 gives a start of 1999.
        if (DataSize3 < DataSize2 - data.DataSize) {
            DataSize3 = DataSize2 - data.DataSize - 1;
            invalidate_all = true;
        }
        if (DataSize3 < 0) {
            DataSize3 = 0;
        }
        data.RScale.X = ch.XStart;
        if (CDevice != null && !CDevice.chRROnly && DTQHWChannelTools.IsTelemonitoringTest((S.measurementinfo.test), 0)) {
            data.RScale.X = S.measurementinfo.date.Hour * 60 * 60 + S.measurementinfo.date.Minute * 60 + S.measurementinfo.date.Second + ch.XStart;
        }
        // X origin: mode 3 moves it to (target - buffer length) × XScale past the start, mode 4 to
        // target × -XScale, which is positive because XScale was negated; sweep modes jump by
        // whole buffers, 7500 / 3000 → 2 × 3000 × 0.004 = 24.
        if (refresh_mode == 3) {
            double val = (DataSize2 - data.DataSize) * (data.RScale.XScale);
            if ((data.RScale.X == 0 && val < 0)) {
                val = 0;
            }
            data.RScale.X += val;
        } else if (refresh_mode == 4) {
            double val = DataSize2 * (-data.RScale.XScale);
            if ((data.RScale.X == 0 && val < 0)) {
                val = 0;
            }
            data.RScale.X += val;
        } else {
            data.RScale.X = data.RScale.X + (int) (DataSize2 / data.DataSize) * data.DataSize * (data.RScale.XScale);
        }
        // data_size_test is the marker stretch ahead of the write point (3000 / 40 = 75); x_step2
        // is the look-back used for the Y range, half a buffer, or the whole buffer in scrolling
        // modes.
        int data_size_test = (int) (data.DataSize / (40));
        int x_step2 = (int) (data.DataSize / (2));
        if (refresh_mode == 3 || refresh_mode == 4) {
            x_step2 = (int) (data.DataSize);
            invalidate_all = true;
        }
        // The range search starts from the channel's raw limits; dv_max moves down to the smallest
        // value seen and dv_min up to the largest, and both carry over between checkpoints within
        // one call.
        double dv_min = (ch.Min - ch.VStart) / ch.VStep;
        double dv_max = (ch.Max - ch.VStart) / ch.VStep;
        double valueOld = Double.MaxValue;
        object objOld = null;
        double dv = 0;
        double dv1 = 0;
        object obj = null;
        int i01 = 0;
        int i02 = 0;
        int index2 = 0;
        IDTQFilter filter = null;
        if (gvi.GV.filter != null) {
            filter = (IDTQFilter) gvi.GV.filter;
        }
        // Writing stops as soon as isPaused turns true during the loop.
        for (int i = (int) DataSize3; i < (int) DataSize2; i++) {
            if ((i >= 0) && (i < ch.SizeC && !isPaused)) {
                // Object samples that are null reuse the last non-null one, looking back at most
                // two samples.
                if (ch.data_type == DSDataType.DSData) {
                    obj = ch.GetObj(i);
                    i01 = (int) (i % data.DataSize);
                    if ((obj == null)) {
                        if ((objOld == null && i > 0)) {
                            objOld = ch.GetObj(i - 1);
                        }
                        if ((objOld == null && i > 1)) {
                            objOld = ch.GetObj(i - 2);
                        }
                        obj = objOld;
                    } else {
                        objOld = obj;
                    }
                    // Scrolling index: index2 = target - i - 1 counts back from the newest, so
                    // mode 3 writes the newest at the last position and mode 4 at position 0;
                    // older samples past a buffer are skipped.
                    if ((refresh_mode == 3) || (refresh_mode == 4)) {
                        index2 = (int) ((DataSize2 - (i) - 1));
                        if ((index2 < 0 || index2 >= data.DataSize)) {
                            continue;
                        }
                        if ((refresh_mode == 3)) {
                            data.SetObjValue(obj, (data.DataSize - index2 - 1));
                            if ((ch.mode == 4)) {
                                data.SetRawValue1((data.DataSize - index2 - 1), ((DTChannelData1DTrend) ch.data).GetValueMin(i));
                                data.SetRawValue2((data.DataSize - index2 - 1), ((DTChannelData1DTrend) ch.data).GetValueMax(i));
                            }
                        } else if ((refresh_mode == 4)) {
                            data.SetObjValue(obj, index2);
                            if ((ch.mode == 4)) {
                                data.SetRawValue1(index2, ((DTChannelData1DTrend) ch.data).GetValueMin(i));
                                data.SetRawValue2(index2, ((DTChannelData1DTrend) ch.data).GetValueMax(i));
                            }
                        }
                    } else {
                        data.SetObjValue(obj, i01);
                        if ((ch.mode == 4)) {
                            data.SetRawValue1(i01, ((DTChannelData1DTrend) ch.data).GetValueMin(i));
                            data.SetRawValue2(i01, ((DTChannelData1DTrend) ch.data).GetValueMax(i));
                        }
                    }
                }
                else {
                    // Numeric samples pass through the filter with their absolute index; invalid
                    // ones reuse the last valid value, looking back at most two samples, else the
                    // middle of the data range.
                    dv = ch[i];
                    if ((filter != null)) {
                        dv = filter.Calculate1(dv, i);
                    }
                    i01 = (int) (i % data.DataSize);
                    if ((ch.IsInvalidValue(dv))) {
                        if (valueOld == (double) Double.MaxValue || ch.IsInvalidValue(valueOld)) {
                            if (i > 0) {
                                valueOld = ch[i - 1];
                            }
                        }
                        if (valueOld == (double) Double.MaxValue || ch.IsInvalidValue(valueOld)) {
                            if (i > 1) {
                                valueOld = ch[i - 2];
                            }
                        }
                        dv = valueOld;
                        if (dv == (double) Double.MaxValue || ch.IsInvalidValue(dv)) {
                            dv = data.Min + (data.Max - data.Min) / 2;
                        }
                    } else {
                        valueOld = dv;
                    }
                    if ((refresh_mode == 3) || (refresh_mode == 4)) {
                        index2 = (int) ((DataSize2 - i - 1));
                        if ((index2 < 0 || index2 >= data.DataSize)) {
                            continue;
                        }
                        if ((refresh_mode == 3)) {
                            data[(data.DataSize - index2 - 1), 0, 0, 0] = dv;
                            if ((ch.mode == 4)) {
                                data.SetRawValue1((data.DataSize - index2 - 1), ((DTChannelData1DTrend) ch.data).GetValueMin(i));
                                data.SetRawValue2((data.DataSize - index2 - 1), ((DTChannelData1DTrend) ch.data).GetValueMax(i));
                            }
                        } else if ((refresh_mode == 4)) {
                            data[index2, 0, 0, 0] = dv;
                            if ((ch.mode == 4)) {
                                data.SetRawValue1(index2, ((DTChannelData1DTrend) ch.data).GetValueMin(i));
                                data.SetRawValue2(index2, ((DTChannelData1DTrend) ch.data).GetValueMax(i));
                            }
                        }
                    } else {
                        data[i01, 0, 0, 0] = dv;
                        if ((ch.mode == 4)) {
                            data.SetRawValue1(i01, ((DTChannelData1DTrend) ch.data).GetValueMin(i));
                            data.SetRawValue2(i01, ((DTChannelData1DTrend) ch.data).GetValueMax(i));
                        }
                    }
                }
                // Sweep mode 2 markers: 2 where the sample (after one step of look-back) is
                // invalid, 0 where it is valid, and 1 at data_size_test ahead of the write point,
                // for example 3065 % 3000 = 65.
                if ((refresh_mode == 2)) {
                    if(ch.DataType == DSDataType.DSData) {
                        obj = ch.GetObj(i);
                        if ((obj == null && i > 0)) {
                            obj = ch.GetObj(i - 1);
                        }
                        if ((obj == null)) {
                            dv = ch.invalid_value;
                        } else {
                            dv = 1;
                        }
                    } else {
                        dv = ch[i];
                        if ((ch.IsInvalidValue(dv) && i > 0)) {
                            dv = ch[i - 1];
                        }
                    }
                    if ((ch.IsInvalidValue(dv))) {
                        if ((ch.mode == 4)) {
                            data.SetRawValue3(i01, 2);
                        } else {
                            data.SetRawValue1(i01, 2);
                        }
                    } else {
                        if ((ch.mode == 4)) {
                            data.SetRawValue3(i01, 0);
                        } else {
                            data.SetRawValue1(i01, 0);
                        }
                    }
                    i02 = (int) ((i + data_size_test) % data.DataSize);
                    if ((ch.mode == 4)) {
                        data.SetRawValue3(i02, 1);
                    } else {
                        data.SetRawValue1(i02, 1);
                    }
                }
                // At the buffer start and middle the Y range is recomputed from the last x_step2
                // samples and padded by half its span on each side: smallest 40 and largest 80
                // give 20 to 100.
                if ((i01 == 0 || i01 == (data.DataSize / 2))) {
                    invalidate_all = true;
                    double dv_min1 = 0;
                    double dv_max1 = 0;
                    if (ch.DataType != DSDataType.DSData) {
                        for (int ii = i - x_step2; ii < i; ii++) {
                            if ((ii >= 0) && (ii < ch.SizeC)) {
                                dv1 = ch[ii];
                                if (dv1 != 2147483647 && !ch.IsInvalidValue(dv1)) {
                                    if (dv_max > dv1 && dv1 != 0) {
                                        dv_max = dv1;
                                    }
                                    if (dv_min < dv1 && dv1 != 0) {
                                        dv_min = dv1;
                                    }
                                }
                                if (ch.mode == 4) {
                                    dv1 = ((DTChannelData1DTrend) ch.data).GetValueMin(ii);
                                    if ((dv1 != 2147483647 && !ch.IsInvalidValue(dv1))) {
                                        if ((dv_max > dv1 && dv1 != 0)) {
                                            dv_max = dv1;
                                        }
                                        if ((dv_min < dv1 && dv1 != 0)) {
                                            dv_min = dv1;
                                        }
                                    }
                                    dv1 = ((DTChannelData1DTrend) ch.data).GetValueMax(ii);
                                    if ((dv1 != 2147483647 && !ch.IsInvalidValue(dv1))) {
                                        if ((dv_max > dv1 && dv1 != 0)) {
                                            dv_max = dv1;
                                        }
                                        if ((dv_min < dv1 && dv1 != 0)) {
                                            dv_min = dv1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    dv_max1 = dv_min + ((dv_min - dv_max) / 2);
                    dv_min1 = dv_max - ((dv_min - dv_max) / 2);
                    // Zoom
                    double cMin = ch.zoom_min / ch.VStep;
                    // A configured zoom_min, in raw units, widens a narrower range around its
                    // middle.
                    if (cMin > 0 && (dv_max1 > dv_min1 && (dv_max1 - dv_min1) < cMin)) {
                        dv_max1 += (cMin - (dv_max1 - dv_min1)) / 2;
                        dv_min1 -= (cMin - (dv_max1 - dv_min1)) / 2;
                    }
                    // CHMax
                    if (dv_max1 > (ch.Max - ch.VStart) / ch.VStep) {
                        dv_max1 = (ch.Max - ch.VStart) / ch.VStep;
                    }
                    // CHMin
                    if (dv_min1 < (ch.Min - ch.VStart) / ch.VStep) {
                        dv_min1 = (ch.Min - ch.VStart) / ch.VStep;
                    }
                    // No spread found means the full channel range is used. Otherwise the new
                    // range replaces the current one unless the current range contains the found
                    // span and is at most six times it: 0 to 600 against 40 to 80 (600 / 6 = 100 >
                    // 40) is replaced, while against 40 to 160 it stays.
                    if (dv_max >= dv_min) {
                        data.Min = (ch.Min - ch.VStart) / ch.VStep;
                        data.Max = (ch.Max - ch.VStart) / ch.VStep;

                    } else if (data.Min >= data.Max) {
                        data.Min = dv_min1;
                        data.Max = dv_max1;
                    } else if (!(((data.Max - data.Min) / 6) < (dv_min - dv_max) && (data.Max - data.Min) >= (dv_min - dv_max) && data.Min <= dv_max && data.Max >= dv_min)) {
                        data.Min = dv_min1;
                        data.Max = dv_max1;
                    }
                    if (return_code == 0 && enable_auto_scale_y) {
                        gvi.GV.View.Y = data.Min;
                        gvi.GV.View.YSize = data.Max - data.Min;
                    }
                }
                // At each wrap, sweep mode 2 resets the marker layer (1 over the first
                // data_size_test + 1 points, 2 elsewhere), and mode 1 clears the buffer to 0, or
                // to the middle for mean-collect channels.
                if ((i01 == 0)) {
                    //refresh all graph
                    if ((refresh_mode == 1) || (refresh_mode == 2)) {
                        for (int i0 = 0; i0 < data.DataSize; i0++) {
                            dv1 = dv_min + (dv_max - dv_min) / 2;
                            if (!(DTChannelTools.IsChMeanCollect(ch.ch_cattype, ch.ch_type1))) {
                                if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1) {
                                    dv1 = 0;
                                } else {
                                    dv1 = 0;
                                }
                            }
                            if ((refresh_mode == 2)) {
                                if (i0 <= data_size_test) {
                                    if ((ch.mode == 4)) {
                                        data.SetRawValue3(i0, 1);
                                    } else {
                                        data.SetRawValue1(i0, 1);
                                    }
                                } else {
                                    if ((ch.mode == 4)) {
                                        data.SetRawValue3(i0, 2);
                                    } else {
                                        data.SetRawValue1(i0, 2);
                                    }
                                }
                            } else if ((refresh_mode == 1)) {
                                if (ch.DataType == DSDataType.DSData) {
                                    data.SetObjValue(null, i0);
                                } else {
                                    data[i0, 0, 0, 0] = dv1;
                                }
                                if ((ch.mode == 4)) {
                                    data.SetRawValue1(i0, dv1);
                                    data.SetRawValue2(i0, dv1);
                                }
                            }
                        }
                    }
                }
            }
        }
        // The changed buffer span is x1 to x2, including the marker stretch in mode 2; a wrap puts
        // x2 below x1, so the whole control is redrawn.
        int x2 = (int) (DataSize2 % data.DataSize);
        if ((refresh_mode == 2)) {
            x2 = (int) ((DataSize2 + data_size_test) % data.DataSize);
        }
        int x1 = (int) ((DataSize3 % data.DataSize));
        if (x1 > x2) {
            x1 = 0;
            invalidate_all = true;
        }
        // Titles update only on full refreshes and only for QHW, MultiDB and MultiQSocket sources:
        // name, "Signal is bad" when status1 > 0 or no data has come for over 120 s on multi
        // sources, else the last valid value.
        if (return_code == 0 && !fast_refresh) {
            if ((collect is DTCollectQHW || collect is DTCollectMultiDB || collect is DTCollectMultiQSocket)) {
                string pname = "";
                if (S?.patientinfo != null && multi_patient_mode == 2) {
                    pname = S.patientinfo.lname;
                    if (S.patientinfo.mname != null && S.patientinfo.mname != "") {
                        pname = S.patientinfo.mname + " " + pname;
                    }
                    if (S.patientinfo.fname != null && S.patientinfo.fname != "") {
                        pname = S.patientinfo.fname + " " + pname;
                    }
                    if (pname == null || pname == "") {
                        // Fallback name is the "Patient" text followed by the control index.
                        pname = DTView.GetTextS("Patient") + gv_index.ToString();
                    }
                }
                gvi.Text2 = "";
                if((ch.name??"") != "") {
                    gvi.Text = ch.name;
                } else {
                    gvi.Text = DTDefinitions.GetChannelNameStatic(ch.ch_cattype, ch.ch_type1);
                }
                if (ch.status1 > 0 ) {
                    gvi.Text = gvi.Text + ": " + DTView.GetTextS("Signal is bad");
                } else if (collect is DTCollectMultiDB && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - S.last_data_time) > 120) {
                    gvi.Text = gvi.Text + ": " + DTView.GetTextS("Signal is bad");
                } else if (collect is DTCollectMultiQSocket && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - S.last_data_time) > 120) {
                    gvi.Text = gvi.Text + ": " + DTView.GetTextS("Signal is bad");
                } else {
                    if(ch.data_type != DSDataType.DSData) {
                        if (valueOld == (double) Double.MaxValue || ch.IsInvalidValue(valueOld)) {
                            if (ch.SizeC > 0) {
                                valueOld = ch.GetValue((long)ch.SizeC - 1, Double.NaN);
                            }
                        }
                        if (valueOld == (double) Double.MaxValue || ch.IsInvalidValue(valueOld)) {
                            if (ch.SizeC > 1) {
                                valueOld = ch.GetValue((long)ch.SizeC - 2, Double.NaN);
                            }
                        }
                        // The value shown is raw × VStep + VStart, rounded to round_value places
                        // (3 by default; -2 shows nothing). Raw 3650 with VStep 0.01 gives 36.5,
                        // or 97.7 in Fahrenheit; a value of 0 is not shown.
                        if (valueOld != (double) Double.MaxValue && !ch.IsInvalidValue(valueOld)) {
                            if (view_type != 5 && DTChannelTools.IsChShowValueEnabled(ch.ch_cattype, ch.ch_type1)) {
                                int round_value = 3;
                                if (ch.round_value >= 0) {
                                    round_value = ch.round_value;
                                }
                                if (ch.round_value != -2) {
                                    // The Fahrenheit readout converts the physical value: (value *
                                    // VStep + VStart) * 1.8 + 32.
                                    if (ch.ch_cattype == DTChCatType.Temperature && GetAppContext().Properties.GetUnits() == 1) {
                                        // Multi sources show the unit in Text and the number in
                                        // Text2; other sources append number and unit to Text.
                                        if (collect is DTCollectMultiDB || collect is DTCollectMultiQSocket) {
                                            gvi.Text += ": F";
                                            if (valueOld != 0) {
                                                gvi.Text2 = Math.Round((valueOld * ch.VStep + ch.VStart) * 1.8 + 32, round_value).ToString();
                                            }
                                        } else {
                                            if (valueOld != 0) {
                                                gvi.Text = gvi.Text + ": " + Math.Round((valueOld * ch.VStep + ch.VStart) * 1.8 + 32, round_value).ToString() + "F";
                                            }
                                        }
                                    } else {
                                        if (collect is DTCollectMultiDB || collect is DTCollectMultiQSocket) {
                                            gvi.Text = gvi.Text + ": " + ch.VLabel;
                                            if (valueOld != 0) {
                                                gvi.Text2 = Math.Round(valueOld * ch.VStep + ch.VStart, round_value).ToString();
                                            }
                                        } else {
                                            if (valueOld != 0) {
                                                gvi.Text = gvi.Text + ": " + Math.Round(valueOld * ch.VStep + ch.VStart, round_value).ToString() + ch.VLabel;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if(pname != null && pname != "") {
                    gvi.Text = pname + ": " + gvi.Text;
                }
            }
        }
        // Server sources and full-redraw cases invalidate the whole control; otherwise only the x1
        // to x2 span over the full Y range is redrawn.
        if (return_code == 0 && Visible) {
            if (invalidate_all || (collect.CollectOptions.DeviceType == DTHWType.ServerDB || collect.CollectOptions.DeviceType == DTHWType.ServerQSocket)) {
                gvi.Invalidate();
            } else {
                gvi.GV.InvalidateOtnos(new DSRectangle(x1, gvi.GV.View.YMin, x2 - x1, gvi.GV.View.YMax - gvi.GV.View.YMin));
            }
        }
        // Records the copied end so the next pass starts from here.
        chDataSize[gv_index] = DataSize2;
    }
    /// <summary>
    /// In multi-patient mode a change in the device list rebinds everything, as a device change
    /// does.
    /// </summary>
    public override async Task collect_DevicesChanged(object sender, EventArgs e) {
        await base.collect_DevicesChanged(sender, e);
        if (multi_patient_mode == 2) {
            await collect_DeviceChanged(sender, e);
        }
    }
    /// <summary>
    /// Resets the pacing averages, then, unless closing or paused, chooses window multipliers,
    /// rebinds in live mode, zeroes every chDataSize entry so each control refills, and sets
    /// DataSize to the device size so the backlog starts at zero.
    /// </summary>
    public override async Task collect_DeviceChanged(object sender, EventArgs e) {
        await base.collect_DeviceChanged(sender, e);
        UIRefreshDelayAverage = 0;
        UIRefreshDelayRateAverage = UIRefreshDelayRate;
        if (ToCloseInProcess == 1 ) {
            return;
        }
        if (isPaused) {
            return;
        }
        // New multipliers are chosen only while gvDataSizeFast is still 12 or not positive. Server
        // sources: QSocket 6/180, remote session 60/1800, others 40/600. Local sources: remote
        // session 60/1800, RR-only or RR first channel 20/300, others 12/180.
        if (gvDataSizeFast == 12 || gvDataSizeFast <= 0) {
            if (collect?.CollectOptions != null && (collect.CollectOptions.DeviceType == DTHWType.ServerDB || collect.CollectOptions.DeviceType == DTHWType.ServerQSocket)) {
                if (collect != null && collect.CollectOptions.DeviceType == DTHWType.ServerQSocket) {
                    gvDataSizeFast = 6;
                    gvDataSizeSlow = 180;
                } else if (collect != null && collect.CollectOptions.test == DTTestType.RemoteSessionTest) {
                    gvDataSizeFast = 60;
                    gvDataSizeSlow = 1800;
                } else if (CDevice?.chRROnly == true || (CDevice?.S?.GetChannel(0) != null && (CDevice.S.GetChannel(0).ch_cattype == DTChCatType.RR || CDevice.S.GetChannel(0).ch_cattype == DTChCatType.RR1))) {
                    gvDataSizeFast = 40;
                    gvDataSizeSlow = 600;
                } else {
                    gvDataSizeFast = 40;
                    gvDataSizeSlow = 600;
                }
            } else {
                if (collect?.CollectOptions != null && collect.CollectOptions.test == DTTestType.RemoteSessionTest) {
                    gvDataSizeFast = 60;
                    gvDataSizeSlow = 1800;
                } else if (CDevice?.chRROnly == true || (CDevice?.S?.GetChannel(0) != null && (CDevice.S.GetChannel(0).ch_cattype == DTChCatType.RR || CDevice.S.GetChannel(0).ch_cattype == DTChCatType.RR1))) {
                    gvDataSizeFast = 20;
                    gvDataSizeSlow = 300;
                } else {
                    gvDataSizeFast = 12;
                    gvDataSizeSlow = 180;
                }
            }
        }
        await SetChannels(1);
        if ((gv != null)) {
            chDataSize = new double[gv.Length];
        } else {
            chDataSize = new double[0];
        }
        if (CDevice?.D != null) {
            DataSize = CDevice.D.DataSize;
        } else {
            DataSize = 0;
        }
        isPaused = false;
        SetValueText("");
    }
    public override async Task collect_StatusChanged(object sender, EventArgs e) {
        await base.collect_StatusChanged(sender, e);
    }
    /// <summary>
    /// Runs a deferred SetChannels, clears the invalidate flag, and drives paced refreshes. When
    /// the time since the last refresh lies between UIRefreshDelayRate and twice UIRefreshDelay, it
    /// is blended into the rate average, (190 × 9 + 250) / 10 = 196, and a fast refresh in mode 2
    /// runs on the UI thread.
    /// </summary>
    public override async ValueTask timerLoop_Elapsed(object sender, object e) {
        await base.timerLoop_Elapsed(sender, e);
        if (kSetChannels == 1) {
            kSetChannels = 0;
            await SetChannels(1);
        }
        if (kInvalidateGraphics == 1) {
            kInvalidateGraphics = 0;
        }
        if (multi_patient_mode != 2 && UIRefreshDelay > 0 && Visible && Enabled && !isPaused) {
            if ((collect_DataChanged_Last1 > 0)) {
                double d = DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last1) * 1000;
                if (d >= UIRefreshDelayRate && d < UIRefreshDelay * 2) {
                    UIRefreshDelayRateAverage = (int) (((UIRefreshDelayRateAverage * 9) + d) / 10);
                    if(DSAsyncHelper.IsUIThread(this))
                    {
                        await collect_DataChanged(2, true);
                    }
                    else
                    {
                        DSAsyncHelper.RunOnUIThread(async () =>
                        {
                            await collect_DataChanged(2, true);
                        },this);
                    }
                }
            }
        }
    }
    /// <summary>
    /// async void adapter so the ValueTask handler can subscribe to an EventHandler event.
    /// </summary>
    private async void gv_XYZChanged1(object sender, EventArgs e) {
        await gv_XYZChanged(sender, e);
    }
    /// <summary>
    /// Keeps the controls in step after one view scrolls or zooms. While paused it finds the source
    /// control, copies its X window to the others, and, with auto-scale off, copies Y for the same
    /// category; then it syncs the cursor and lets GVUpdate rescale and regrid.
    /// </summary>
    protected virtual async ValueTask gv_XYZChanged(object sender, EventArgs e) {
        if (gv == null) {
            return;
        }
        if (!CursorChangedProcess && !XYZChangedProcess) {
            XYZChangedProcess = true;
            bool updateXY = false;
            bool updateXView = false;
            bool updateYView = false;
            bool VAutoScaling = isPaused;
            if (isPaused) {
                DSGVCtrl gvi0 = GV0;
                // The source is the control whose cursor, graph or wrapper raised the event,
                // searched among the bound controls; the first control is the default.
                if (arrange_mode != DTChannelsArrangeMode.OneGV && nbChannels > 0 && sender != null) {
                    int ngv = nbChannels;
                    if (ngv > gv?.Length) {
                        ngv = gv?.Length ?? 0;
                    }
                    if ((arrange_mode == DTChannelsArrangeMode.OneGV)) {
                        ngv = 1;
                    }
                    for (int idx = 0; idx < ngv; idx++) {
                        DSGVCtrl gv1 = gv?[idx];
                        if (gv1 != null && gv1.GV != null) {
                            if (sender == gv1.GV.GVCursor) {
                                gvi0 = gv1;
                                break;
                            }
                            if (sender == gv1.GV) {
                                gvi0 = gv1;
                                break;
                            }
                            if (sender == gv1) {
                                gvi0 = gv1;
                                break;
                            }
                        }
                    }
                }
                if (gvi0?.GV == null) {
                    XYZChangedProcess = false;
                    return;
                }
                double d = gvi0.GV.View.XSize;
                double d1 = gvi0.GV.View.X;
                double d2 = gvi0.GV.View.YSize;
                double d3 = gvi0.GV.View.Y;
                DSScaleCube rScale = gvi0.GV.GetPrimaryRScale();
                DSGVModelData data = (DSGVModelData) gvi0?.GV?.ModelList?[0]?.Data;
                if (rScale == null || data == null) {
                    XYZChangedProcess = false;
                    return;
                }
                for (int idx = 0; idx < gv.Length; idx++) {
                    DSGVCtrl gv1 = gv?[idx];
                    if (gv1 != null && gv1.GV != null && gv1.GV.ch != null && gv1.GV.ModelList.Count > 0 && gvi0 != gv1) {
                        if (gv1.GV.ch != null && gv1.GV.ch is DTChannel) {
                            if (((DTChannel) gv1.GV.ch).view_type_collect == 6) {
                                continue;
                            }
                            if (HiddenChannelTypes?.IndexOf(((DTChannel) gv1.GV.ch).ChannelType) >= 0) {
                                continue;
                            }
                        }
                        DSScaleCube rScale1 = gv1.GV.GetPrimaryRScale();
                        DSGVModelData data1 = (DSGVModelData) gv1?.GV?.ModelList?[0]?.Data;
                        if (rScale1 != null && data1 != null) {
                            // Windows convert through the X scale ratio: X 1000 at XScale 0.004
                            // gives 1000 × 0.004 / 0.5 = 8 on a control with XScale 0.5.
                            double dx1 = d * rScale.XScale / rScale1.XScale;
                            double dx2 = d1 * rScale.XScale / rScale1.XScale;
                            if (gv1.GV.View.X != dx2) {
                                updateXY = true;
                            }
                            if (gv1.GV.View.XSize != dx1) {
                                updateXView = true;
                            }
                            if ((gv1.GV.View.XSize != dx1 || gv1.GV.View.X != dx2)) {
                                gv1.GV.View.SetXs(dx2, dx1);
                            }
                            // Y windows are copied only when auto-scale is off, the category
                            // matches, and the source is the first control.
                            if (VAutoScaling && VScaleFixSame && data.ChCatType == data1.ChCatType && gvi0 == GV0) {
                                if (data is DSGVModelData1D) {
                                    double dy1 = d2 * rScale.VScale / rScale1.VScale;
                                    double dy2 = d3 * rScale.VScale / rScale1.VScale;
                                    if (gv1.GV.View.Y != dy2) {
                                        updateXY = true;
                                    }
                                    if (gv1.GV.View.YSize != dy1) {
                                        updateYView = true;
                                    }
                                    if ((gv1.GV.View.YSize != dy1 || gv1.GV.View.Y != dy2)) {
                                        gv1.GV.View.SetYs(dy2, dy1);
                                    }
                                } else {
                                    double dy1 = d2 * rScale.YScale / rScale1.YScale;
                                    double dy2 = d3 * rScale.YScale / rScale1.YScale;
                                    if (gv1.GV.View.Y != dy2) {
                                        updateXY = true;
                                    }
                                    if (gv1.GV.View.YSize != dy1) {
                                        updateYView = true;
                                    }
                                    if ((gv1.GV.View.YSize != dy1 || gv1.GV.View.Y != dy2)) {
                                        gv1.GV.View.SetYs(dy2, dy1);
                                    }
                                }
                            }
                        }
                    }
                }
                await gv_CursorChanged(sender, e);
            }
            // The change names in the event args mark which parts changed, so GVUpdate redoes only
            // the matching work.
            if (e != null && e is DSCubeChangeEventArgs && ((DSCubeChangeEventArgs) e).ParamName == "XYZ") {
                updateXY = true;
                updateXView = true;
                updateYView = true;
            }
            if (e != null && e is DSCubeChangeEventArgs && ((DSCubeChangeEventArgs) e).ParamName == "X") {
                updateXY = true;
            }
            if (e != null && e is DSCubeChangeEventArgs && (((DSCubeChangeEventArgs) e).ParamName == "XSize" || ((DSCubeChangeEventArgs) e).ParamName2 == "XSize")) {
                updateXView = true;
            }
            if (e != null && e is DSCubeChangeEventArgs && (((DSCubeChangeEventArgs) e).ParamName == "YSize" || ((DSCubeChangeEventArgs) e).ParamName2 == "YSize")) {
                updateYView = true;
            }
            await GVUpdate(VAutoScaling, updateXY, updateXView, updateYView);
            XYZChangedProcess = false;
        }
    }
    /// <summary>
    /// While paused with auto-scale on and X changed, fits each bound 1D control's Y window to the
    /// values in its visible X window; grids are recomputed whenever a view size changed.
    /// </summary>
    private async ValueTask GVUpdate(bool doVAutoScaling, bool updateXY, bool updateXView, bool updateYView) {
        if (gv == null) {
            return;
        }
        int nbChannels = this.nbChannels;
        if (nbChannels > gv.Length) {
            nbChannels = gv?.Length ?? 0;
        }
        if ((arrange_mode == DTChannelsArrangeMode.OneGV)) {
            nbChannels = 1;
        }
        if (((isPaused & doVAutoScaling & (!VScaleFixSame)) && ((updateXY | updateXView) && arrange_mode != DTChannelsArrangeMode.OneGV))) {
            for (int i = 0; i < nbChannels; i++) {
                DSGVCtrl gvi = gv?[i];
                if (gvi != null) {
                    if (gvi.GV?.ch != null && gvi.GV.ModelList != null && gvi.GV.ModelList.Count > 0 && gvi.GV.ModelList[0] != null && gvi.GV.ModelList[0] is DSGVModel1D) {
                        if (gvi.GV.ch is DTChannel) {
                            if (((DTChannel) gvi.GV.ch).view_type_collect == 6) {
                                continue;
                            }
                            if (HiddenChannelTypes?.IndexOf(((DTChannel) gvi.GV.ch).ChannelType) >= 0) {
                                continue;
                            }
                        }
                        DSGVModelData1D data = (DSGVModelData1D) ((DSGVModel1D) (gvi.GV.ModelList[0])).Data;
                        if (data.RDataType != DSDataType.DSData) {
                            double dv_max = data.Max;
                            double dv_min = data.Min;
                            if (data.Min == data.Max) {
                                dv_min = Double.MinValue;
                                dv_max = Double.MaxValue;
                            }
                            // Long windows are sampled sparsely: XSize 250000 gives a step of 25,
                            // so about 10000 points are read.
                            int step = (int) (gvi.GV.View.XSize / (10000));
                            if (step < 1) {
                                step = 1;
                            }
                            double idx1 = gvi.GV.View.X + gvi.GV.View.XSize;
                            for (int idx = (int) gvi.GV.View.X; idx < idx1; idx++) {
                                double d = data[idx,0,0,0];
                                double d1 = d;
                                if (d == 2147483647 || data.IsInvalidValue(d)) {
                                    d1 = 0;
                                } else {
                                    if (dv_max > d1 && d1 != 0) {
                                        dv_max = d1;
                                    }
                                    if (dv_min < d1 && d1 != 0) {
                                        dv_min = d1;
                                    }
                                }
                                if (data.Mode == 4) {
                                    d = data.GetRawValue1(idx);
                                    d1 = d;
                                    if (d == 2147483647 || data.IsInvalidValue(d)) {
                                        d1 = 0;
                                    } else {
                                        if ((dv_max > d1 && d1 != 0)) {
                                            dv_max = d1;
                                        }
                                        if ((dv_min < d1 && d1 != 0)) {
                                            dv_min = d1;
                                        }
                                    }
                                    d = data.GetRawValue2(idx);
                                    d1 = d;
                                    if (d == 2147483647 || data.IsInvalidValue(d)) {
                                        d1 = 0;
                                    } else {
                                        if ((dv_max > d1 && d1 != 0)) {
                                            dv_max = d1;
                                        }
                                        if ((dv_min < d1 && d1 != 0)) {
                                            dv_min = d1;
                                        }
                                    }
                                }
                                if (step > 1) {
                                    idx += step - 1;
                                }
                            }
                            // Values were found only when the largest exceeds the smallest; the
                            // window is then padded by about a twentieth of the span on each side
                            // and clamped to the configured range.
                            if (dv_min > dv_max) {
                                dv_min += (dv_min - dv_max) / 20;
                                dv_max -= (dv_min - dv_max) / 20;
                                if ((data.Min != data.Max)) {
                                    //CHMin
                                    if (dv_min > data.Max) {
                                        dv_min = data.Max;
                                    }
                                    //CHMax
                                    if (dv_max < data.Min) {
                                        dv_max = data.Min;
                                    }
                                    if (dv_min == dv_max) {
                                        dv_min = data.Max;
                                        dv_max = data.Min;
                                    }
                                } else {
                                    if ((dv_min == dv_max)) {
                                        dv_min = dv_max + 1;
                                    }
                                }
                                if (!VScaleFixSame && gvi.GV.View.YSize != dv_min - dv_max) {
                                    updateYView = true;
                                }
                                if (gvi.GV.View.Y != dv_max) {
                                    updateXY = true;
                                }
                                if ((!VScaleFixSame && gvi.GV.View.YSize != dv_min - dv_max || gvi.GV.View.Y != dv_max)) {
                                    if (VScaleFixSame) {
                                        gvi.GV.View.Y = dv_max;
                                    } else {
                                        gvi.GV.View.SetYs(dv_max, dv_min - dv_max);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        if ((updateXView | updateYView)) {
            for (int i = 0; i < nbChannels; i++) {
                DSGVCtrl gvi = gv?[i];
                if (gvi != null) {
                    if ((gvi.GV?.ch != null && gvi.GV.ch is DTChannel)) {
                        SetGVGrid(gvi);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Recomputes ECG and EMG grid cells from the current view, in the same way as SetChannel,
    /// except in OneGV layout, where grids are left alone.
    /// </summary>
    protected virtual void SetGVGrid(DSGVCtrl gvi) {
        if (arrange_mode != DTChannelsArrangeMode.OneGV) {
            if (((DTChannel) gvi?.GV?.ch) != null) {
                DTChannel ch = (DTChannel) gvi?.GV?.ch;
                if (ch.ch_cattype == DTChCatType.ECG || ch.ch_cattype == DTChCatType.EMG) {
                    if (ch.ch_cattype == DTChCatType.ECG) {
                        // 1sec - 5mm on 25mm/sec, 2mV/cm - 10mm on 10mV
                        gvi.GV.GridSize = new DSSize(gvi.GV.View.XSize * ch.XStep * 5, gvi.GV.View.YSize * ch.VStep * 2);
                    }
                    if (ch.ch_cattype == DTChCatType.EMG) {
                        // 1sec - 5mm on 25mm/sec, 2mV/cm - 10mm on 10mV
                        gvi.GV.GridSize = new DSSize(gvi.GV.View.XSize * ch.XStep * 5, gvi.GV.View.YSize * ch.VStep * 2);
                    }
                    if (ch.ch_cattype == DTChCatType.PL || ch.ch_cattype == DTChCatType.RespirationFlow) {
                        gvi.GV.GridSize = new DSSize(gvi.GV.View.XSize * ch.XStep * 5, gvi.GV.GridSize.Height);
                    }
                    if (ch.ch_cattype == DTChCatType.EEG) {
                        if (ch.VLabel == "mV" || ch.VLabel == "mv") {
                            gvi.GV.GridSize = new DSSize(gvi.GV.View.XSize * ch.XStep * 5, gvi.GV.View.YSize * ch.VStep * 10);
                        } else {
                            gvi.GV.GridSize = new DSSize(gvi.GV.View.XSize * ch.XStep * 5, gvi.GV.View.YSize * ch.VStep * 0.01);
                        }
                    }
                    for (int j = 0; j < 20; j++) {
                        if (gvi.GV.GridSize.Width > 1200) {
                            gvi.GV.GridSize = new DSSize(gvi.GV.GridSize.Width / 20, gvi.GV.GridSize.Height);
                        } else if (gvi.GV.GridSize.Width > 120) {
                            gvi.GV.GridSize = new DSSize(gvi.GV.GridSize.Width / 2, gvi.GV.GridSize.Height);
                        } else {
                            break;
                        }
                    }
                }
            }
        }
    }
    private async void gv_CursorChanged1(object sender, EventArgs e) {
        await gv_CursorChanged(sender, e);
    }
    /// <summary>
    /// Runs only while paused and not already syncing. It reads the cursor from a cursor, graph or
    /// control sender, copies its X position to the other cursors through the scale ratio (Y only
    /// between 2D models), and writes a readout of time and value through SetValueText.
    /// </summary>
    private async ValueTask gv_CursorChanged(object sender, EventArgs e) {
        if (gv == null) {
            return;
        }
        if (((CursorChangedProcess) || !isPaused)) {
            return;
        }
        SetValueText("");
        CursorChangedProcess = true;
        DSGVCtrl gvi = null;
        double X1 = 0;
        double XSize1 = 0;
        double Y1 = 0;
        double YSize1 = 0;
        if (sender != null) {
            if (sender is DSGVCursor) {
                X1 = ((DSGVCursor) sender).Value.X;
                XSize1 = ((DSGVCursor) sender).Value.XSize;
                Y1 = ((DSGVCursor) sender).Value.Y;
                YSize1 = ((DSGVCursor) sender).Value.YSize;
            }
            if (sender is DSGV && ((DSGV) sender).GVCursor != null) {
                if ((((Element) ((DSGV) sender).Parent) != null && ((Element) ((DSGV) sender).Parent) is DSGVCtrl)) {
                    gvi = (DSGVCtrl) ((Element) ((DSGV) sender).Parent);
                }
                X1 = ((DSGV) sender).GVCursor.Value.X;
                XSize1 = ((DSGV) sender).GVCursor.Value.XSize;
                Y1 = ((DSGV) sender).GVCursor.Value.Y;
                YSize1 = ((DSGV) sender).GVCursor.Value.YSize;
            }
            if (sender is DSGVCtrl && ((DSGVCtrl) sender).GV.GVCursor != null) {
                gvi = (DSGVCtrl) sender;
                X1 = ((DSGVCtrl) sender).GV.GVCursor.Value.X;
                XSize1 = ((DSGVCtrl) sender).GV.GVCursor.Value.XSize;
                Y1 = ((DSGVCtrl) sender).GV.GVCursor.Value.Y;
                YSize1 = ((DSGVCtrl) sender).GV.GVCursor.Value.YSize;
            }
        }
        if (sender != null && nbChannels > 0) {
            int ngv = nbChannels;
            if (ngv > gv?.Length) {
                ngv = gv?.Length ?? 0;
            }
            if ((arrange_mode == DTChannelsArrangeMode.OneGV)) {
                ngv = 1;
            }
            for (int idx = 0; idx < ngv; idx++) {
                DSGVCtrl gv1 = gv?[idx];
                if (gv1 != null && gv1.GV != null && gv1.GV.GVCursor != null) {
                    if (sender == gv1.GV.GVCursor) {
                        gvi = gv1;
                        break;
                    }
                    if (sender == gv1.GV) {
                        gvi = gv1;
                        break;
                    }
                    if (sender == gv1) {
                        gvi = gv1;
                        break;
                    }
                }
            }
        }
        if (gvi == null || gvi.GV == null) {
            CursorChangedProcess = false;
            return;
        }
        if (gvi.GV.ModelList == null || gvi.GV.ModelList.Count <= 0) {
            CursorChangedProcess = false;
            return;
        }
        DSScaleCube rScale = gvi.GV.GetPrimaryRScale();
        if (rScale == null) {
            CursorChangedProcess = false;
            return;
        }
        if (gvi?.GV?.ModelList?[0] == null) {
            CursorChangedProcess = false;
            return;
        }
        DSGVModel gvi_0 = gvi.GV.ModelList[0];
        DSGVModelData data0 = gvi_0.Data;
        for (int idx = 0; idx < gv.Length; idx++) {
            DSGVCtrl gv1 = gv?[idx];
            if (gv1 != null && gv1.GV != null && gv1.GV.GVCursor != null && gv1 != gvi) {
                if (gv1.GV.ch != null && gv1.GV.ch is DTChannel) {
                    if (((DTChannel) gv1.GV.ch).view_type_collect == 6) {
                        continue;
                    }
                    if (HiddenChannelTypes?.IndexOf(((DTChannel) gv1.GV.ch).ChannelType) >= 0) {
                        continue;
                    }
                }
                DSScaleCube rScale1 = gv1.GV.GetPrimaryRScale();
                if (rScale1 != null) {
                    double d11 = (X1) * rScale.XScale / rScale1.XScale;
                    double d12 = (XSize1) * rScale.XScale / rScale1.XScale;
                    if ((d11 != gv1.GV.GVCursor.Value.X || d12 != gv1.GV.GVCursor.Value.XSize)) {
                        gv1.GV.GVCursor.Value.SetXs(d11, d12);
                        gv1.Invalidate(true);
                    }
                    if (gv1?.GV?.ModelList?[0] is DSGVModel2D && gvi_0 is DSGVModel2D) {
                        double dY1 = Y1 * rScale.YScale / rScale1.YScale;
                        double dY2 = YSize1 * rScale.YScale / rScale1.YScale;
                        if ((dY1 != gv1.GV.GVCursor.Value.Y || dY2 != gv1.GV.GVCursor.Value.YSize)) {
                            gv1.GV.GVCursor.Value.SetYs(dY1, dY2);
                            gv1.Invalidate(true);
                        }
                    }
                }
            }
        }
        if ((data0 == null || data0.DataSize <= 0)) {
            CursorChangedProcess = false;
            return;
        }
        DSScaleCube oScale = new DSScaleCube(data0.ROScale);
        if ((data0.IsDataEmpty())) {
            CursorChangedProcess = false;
            return;
        }
        // The cursor is turned into data coordinates with the view offset and the output scale
        // before it is formatted.
        X1 = (X1 + gvi.GV.View.X - data0.OScale.X) / data0.OScale.XScale;
        XSize1 = (XSize1) / data0.OScale.XScale;
        Y1 = (Y1 + gvi.GV.View.Y - data0.OScale.Y) / data0.OScale.YScale;
        YSize1 = (YSize1) / data0.OScale.YScale;
        string s = gvi.Text + ": ";
        double v = 0;
        double v1 = 0;
        double v2 = 0;
        string vl = "";
        double d = X1 * oScale.XScale + oScale.X;
        double d1 = XSize1 * oScale.XScale;
        // Clock format counts seconds from today's midnight, so 37815 shows as 10:30:15.
        if ((gvi.GV.XLabelType == 2)) {
            DateTime startTime = System.DateTime.Now.Date.AddSeconds(d), endTime = System.DateTime.Now.Date.AddSeconds(d + d1);
            if ((d1 == 0)) {
                s = s + "  X = " + startTime.ToString("HH:mm:ss");
            } else {
                s = s + "  X = " + startTime.ToString("HH:mm:ss") + " - " + endTime.ToString("HH:mm:ss") + " (" + DSGVTools.GetString(d1) + data0.RScale.XLabel + ")";
            }
        } else {
            if ((d1 == 0)) {
                s = s + "  X = " + DSGVTools.GetString(d) + data0.RScale.XLabel;
            } else {
                s = s + "  X = " + DSGVTools.GetString(d) + " - " + DSGVTools.GetString(d + d1) + data0.RScale.XLabel + " (" + DSGVTools.GetString(d1) + ")";
            }
        }
        if (gvi_0 is DSGVModel2D) {
            double d2 = Y1 * oScale.YScale + oScale.Y;
            double d3 = YSize1 * oScale.YScale;
            if ((gvi.GV.YLabelType == 2)) {
                DateTime startTime = System.DateTime.Now.Date.AddSeconds(d2), endTime = System.DateTime.Now.Date.AddSeconds(d2 + d3);
                if ((d3 == 0)) {
                    s = s + "  Y = " + startTime.ToString("HH:mm:ss");
                } else {
                    s = s + "  Y = " + startTime.ToString("HH:mm:ss") + " - " + endTime.ToString("HH:mm:ss") + " (" + DSGVTools.GetString(d3) + data0.RScale.YLabel + ")";
                }
            } else {
                if ((d3 == 0)) {
                    s = s + "  Y = " + DSGVTools.GetString(d2) + data0.RScale.YLabel;
                } else {
                    s = s + "  Y = " + DSGVTools.GetString(d2) + " - " + DSGVTools.GetString(d2 + d3) + data0.RScale.YLabel + " (" + DSGVTools.GetString(d3) + ")";
                }
            }
        }
        if (arrange_mode != DTChannelsArrangeMode.OneGV) {
            if (data0.RDataType != DSDataType.DSData) {
                if ((data0 is DSGVModelData1D)) {
                    // A selection averages the valid raw values it covers, for example 10, invalid
                    // and 20 give 15, before scaling; the start and end values are also shown when
                    // they differ.
                    v = ((DSGVModelData1D) data0).GetData(X1);
                    if (XSize1 != 0) {
                        v1 = ((DSGVModelData1D) data0).GetData(X1) * oScale.VScale + oScale.V;
                        v2 = ((DSGVModelData1D) data0).GetData(X1 + XSize1) * oScale.VScale + oScale.V;
                        v = 0;
                        int k = 0;
                        if (XSize1 > 0) {
                            for (int i = 0; i < XSize1; i++) {
                                double v4 =((DSGVModelData1D) data0).GetData(X1 + i);
                                if (!(data0.IsInvalidValue(v4))) {
                                    v = v + v4;
                                    k += 1;
                                }
                            }
                        } else {
                            for (int i = 0; i < Math.Abs(XSize1); i++) {
                                double v5 = ((DSGVModelData1D) data0).GetData(X1 + XSize1 + i);
                                if (!(data0.IsInvalidValue(v5))) {
                                    v = v + v5;
                                    k += 1;
                                }
                            }
                        }
                        if (k != 0) {
                            v = v / k;
                        }
                    }
                    if ((!(data0.IsInvalidValue(v)))) {
                        v = v * oScale.VScale + oScale.V;
                    }
                    vl = data0.RScale.VLabel;
                } else if ((data0 is DSGVModelData2D)) {
                    v = ((DSGVModelData2D) data0).GetData(X1, Y1);
                    if ((!(((DSGVModelData2D) data0).IsInvalidValue(v)))) {
                        v = v * oScale.VScale + oScale.V;
                    } else {
                        v = ((DSGVModelData2D) data0).InvalidValue;
                    }
                    vl = data0.RScale.VLabel;
                } else {
                    v = data0.InvalidValue;
                }
                if ((!(data0.IsInvalidValue(v)))) {
                    s = s + "  V = " + DSGVTools.GetString(v) + vl;
                }
                if (v1 != 0 && v1 != v2) {
                    s = s + " (" + DSGVTools.GetString(v1) + " - " + DSGVTools.GetString(v2) + " (" + DSGVTools.GetString(v2 - v1) + "))";
                }
            }
        }
        SetValueText(s);
        CursorChangedProcess = false;
    }
    /// <summary>
    /// Toggles heart-rate sound when the collect utilities exist.
    /// </summary>
    protected virtual async Task bSound_Click(object sender, EventArgs e) {
        if (CUtils != null) {
            CUtils.HeartRateSound = !CUtils.HeartRateSound;
        }
    }
    /// <summary>
    /// Resume rebinds in live mode; pause rebinds in history mode and syncs all views with an "XYZ"
    /// change. Either way chDataSize is reset so every control refills from the start.
    /// </summary>
    protected virtual async Task bPause_Click(object sender, EventArgs e) {
        SetValueText("");
        if (isPaused) {
            isPaused = false;
            SetPauseButton(isPaused);
            await SetChannels(1);
            chDataSize = new double[gv.Length];
        } else {
            isPaused = true;
            SetPauseButton(isPaused);
            await SetChannels(2);
            chDataSize = new double[gv.Length];
            await gv_XYZChanged(sender, DSCubeChangeEventArgs.Create("XYZ"));
        }
        await this.collect_DataChanged(this, EventArgs.Empty);
    }
    /// <summary>
    /// Live zoom divides both multipliers by 1.2 (12 becomes 10) and rebinds; paused zoom narrows
    /// only the first control's X window.
    /// </summary>
    protected virtual async Task bZoomIn_Click(object sender, EventArgs e) {
        if (gv == null) {
            return;
        }
        if ((isPaused == false)) {
            gvDataSizeFast = gvDataSizeFast / 1.2;
            gvDataSizeSlow = gvDataSizeSlow / 1.2;
            await SetChannels(1);
            chDataSize = new double[gv.Length];
            await this.collect_DataChanged(this, EventArgs.Empty);
        } else {
            for (int i = 0, nbgv = 1; i < nbgv; i++) {
                DSGVCtrl gvi = gv?[i];
                if (gvi?.GV != null && gvi.GV.ModelList.Count > 0 && gvi.GV.ch != null) {
                    gvi.GV.View.XSize = gvi.GV.View.XSize / 1.2;
                }
            }
        }
    }
    protected virtual async Task bZoomOut_Click(object sender, EventArgs e) {
        if (gv == null) {
            return;
        }
        if (isPaused == false) {
            gvDataSizeFast = gvDataSizeFast * 1.2;
            gvDataSizeSlow = gvDataSizeSlow * 1.2;
            await SetChannels(1);
            chDataSize = new double[gv.Length];
            await this.collect_DataChanged(this, EventArgs.Empty);
        } else {
            for (int i = 0, nbgv = 1; i < nbgv; i++) {
                DSGVCtrl gvi = gv?[i];
                if (gvi?.GV != null && gvi.GV.ModelList.Count > 0 && gvi.GV.ch != null) {
                    gvi.GV.View.XSize = gvi.GV.View.XSize * 1.2;
                }
            }
        }
    }
    /// <summary>
    /// Only multi-patient mode reacts: it cycles the slots per device through 1 to 4 and rebinds.
    /// </summary>
    protected virtual async Task bArrangeMode_Click(object sender, EventArgs e) {
        if (multi_patient_mode == 2) {
            ChannelMode += 1;
            if (ChannelMode > 4) {
                ChannelMode = 1;
            }
            if (collect != null) {
                await SetChannels(1);
            }
        }
    }
    /// <summary>
    /// Rebinding after the palette switch is needed because SetChannel picks pen colours from
    /// SkinIndex.
    /// </summary>
    protected virtual async Task bSkin_Click(object sender, EventArgs e) {
        SkinIndex += 1;
        if (SkinIndex > 2) {
            SkinIndex = 1;
        }
        SetSkin(SkinIndex);
        await SetChannels(1);
    }
    /// <summary>
    /// Skin 1 uses white backgrounds and light grids, skin 2 dark backgrounds and grids; any other
    /// value changes no colours, but still redraws.
    /// </summary>
    protected virtual void SetSkin(int SkinIndex) {
        if (gv != null) {
            for (int i = 0; i < gv?.Length; i++) {
                DSGVCtrl gvi = gv?[i];
                if (gvi != null && gvi.GV != null) {
                    if (SkinIndex == 1) {
                        gvi.ForeColor = DSColor.Black;
                        gvi.GV.ForeColor = DSColor.Black;
                        gvi.GV.BorderColor = DSColor.Gray;
                        gvi.GV.BorderColorFocus = DSColor.Black;
                        gvi.BorderColor = DSColor.White;
                        gvi.BorderColorFocus = DSColor.White;
                        gvi.BackColor = DSColor.White;
                        gvi.GV.BackColor = DSColor.White;
                        gvi.GV.GridPen = DSPen.GatPen(DSColor.FromArgb(218, 225, 232), 1);
                    } else if (SkinIndex == 2) {
                        gvi.ForeColor = DSColor.FromArgb(225, 225, 225);
                        gvi.GV.ForeColor = DSColor.FromArgb(225, 225, 225);
                        gvi.GV.BorderColor = DSColor.FromArgb(83, 83, 83);
                        gvi.GV.BorderColorFocus = DSColor.FromArgb(83, 83, 83);
                        gvi.BorderColor = DSColor.FromArgb(20, 20, 20);
                        gvi.BorderColorFocus = DSColor.FromArgb(20, 20, 20);
                        gvi.BackColor = DSColor.FromArgb(20, 20, 20);
                        gvi.GV.BackColor = DSColor.FromArgb(20, 20, 20);
                        gvi.GV.GridPen = DSPen.GatPen(DSColor.FromArgb(32, 32, 32), 1);
                    }
                    gvi.Invalidate();
                }
            }
        }
        if (SkinIndex == 1) {
            BackColor = DSColor.White;
        } else if (SkinIndex == 2) {
            BackColor = DSColor.FromArgb(20, 20, 20);
        }
        Invalidate(true);
    }
    protected virtual void SetPauseButton(bool isPaused) {
    }
    protected virtual void SetValueText(string s) {
    }
    /// <summary>
    /// First control, or null before BuildGVs and after Dispose.
    /// </summary>
    public DSGVCtrl GV0 {
        get {
            return gv?[0];
        }
    }
    /// <summary>
    /// Replacing the array does not resize chDataSize, which is indexed by the same positions.
    /// </summary>
    public DSGVCtrl[] GV {
        get {
            return gv;
        }
        set {
            gv = value;
        }
    }
    /// <summary>
    /// True means automatic Y scaling is off, which lets paused Y windows be copied between
    /// controls.
    /// </summary>
    public bool VScaleFixSame {
        get {
            return !enable_auto_scale_y;
        }
        set {
            enable_auto_scale_y = !value;
        }
    }
}
}
