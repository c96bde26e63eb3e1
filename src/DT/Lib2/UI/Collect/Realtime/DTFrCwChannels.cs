/*
 * Real-time channel view that loads a tablet or phone XAML layout, binds its 24 pre-declared graph
 * controls and buttons, and sizes the graphs to the view. LoadUI must run first, because every
 * later step relies on the controls it looks up. ShowView then picks a skin from the device type.
 * Resize requests go through OnResizeGraphics and then UpdateGVSize, using the shared
 * arrange_mode, nbChannels and pause state.
 */
using GALRALIX.DT.Lib2.Ctrl;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public class DTFrCwChannels : DTFrCwChannelsBase
    {
        protected DTButton bPause;
        protected Label lVal;

        public StackLayout pGVContainer;
        public StackLayout pNav;

        public DTFrCwChannels(GALRALIX.Lib.Ctrl.IDSContext context) : base(context) { }
        public DTFrCwChannels() { }
        public override async System.Threading.Tasks.Task LoadUI()
        {
            await base.LoadUI();


            // The layout is loaded into "pChannels" when the page declares it; otherwise the
            // existing Content is reused, or a new Grid becomes the Content.
            var container = GetXamlItem(this, "pChannels") as Grid;
            if (container == null)
            {
                if (Content == null)
                {
                    container = new Grid();
                    Content = container;
                }
                else
                {
                    container = (Grid)Content;
                }
            }
            
            // Tablets and landscape screens get the tablet layout with automatic arrangement;
            // portrait phones get one column.
            if (DTUIHelper.IsTablet() || DTUIHelper.IsLandscape(null))
            {
                await DTView.LoadXamlUIFromFile(container, "DTLib1", "Layout/DTFrCwChannelsTablet", this, true);
                arrange_mode = DTChannelsArrangeMode.Auto;

            }
            else
            {
                await DTView.LoadXamlUIFromFile(container, "DTLib1", "Layout/DTFrCwChannels", this, true);
                arrange_mode = DTChannelsArrangeMode.Columns1;
            }
            

            
            // These lookups must follow the XAML load, since the named items exist only
            // afterwards; any that the chosen layout lacks stay null.
            pGVContainer = GetXamlItem(this, "pGVContainer") as StackLayout;
            pNav = GetXamlItem(this, "pNav") as StackLayout;
            lVal = GetXamlItem(this, "lVal") as Label;
            bPause = GetXamlItem(this, "bPause") as DTButton;
            var bZoomIn = GetXamlItem(this, "bZoomIn") as DTButton;
            var bZoomOut = GetXamlItem(this, "bZoomOut") as DTButton;
            var bSkin = GetXamlItem(this, "bSkin") as DTButton;
            var bArrangeMode = GetXamlItem(this, "bArrangeMode") as DTButton;
            BuildGVs1();
            // Each handler is attached only when its button exists, so a layout can leave buttons
            // out.
            if (bPause != null) bPause.Clicked += GALRALIX.Lib.Utils.DSAsyncHelper.CreateEventHandler(bPause_Click);
            if (bZoomIn != null) bZoomIn.Clicked += GALRALIX.Lib.Utils.DSAsyncHelper.CreateEventHandler(bZoomIn_Click);
            if (bZoomOut != null) bZoomOut.Clicked += GALRALIX.Lib.Utils.DSAsyncHelper.CreateEventHandler(bZoomOut_Click);
            if (bSkin != null) bSkin.Clicked += GALRALIX.Lib.Utils.DSAsyncHelper.CreateEventHandler(bSkin_Click);
            if (bArrangeMode != null) bArrangeMode.Clicked += GALRALIX.Lib.Utils.DSAsyncHelper.CreateEventHandler(bArrangeMode_Click);

        }

        public async override System.Threading.Tasks.Task<int> ShowView()
        {
            var result = await base.ShowView();
            // Server-fed sources (QSocket or DB) get skin 2 and every other device type gets skin
            // 1.
            if (collect.collectOpt.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerQSocket ||
                collect.collectOpt.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerDB)
                SkinIndex = 2;
            else
                SkinIndex = 1;

            SetSkin(SkinIndex);


            return result;
        }

        public override void BuildGVs()
        {
            // Runs once: a second call leaves the existing array untouched.
            if (gv != null) return;

            // Always 24 slots, filled from XAML items named "gv0" to "gv23"; a slot whose item is
            // absent stays null.
            gv = new GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl[24];
            for (int i = 0; i < gv.Length; i++)
            {
                var gv1 = CreateGV(i);
                gv1 = InitGV(i, gv1);
                gv1 = AddGVtoUI(i, gv1);
                gv[i] = gv1;
            }
        }
        protected override GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl CreateGV(int index)
        {
            var gv1 = GetXamlItem(this, "gv" + index.ToString()) as GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl;
            return gv1;
        }
        protected override GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl InitGV(int index, GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl gvi)
        {
            // A null slot is passed through unchanged, so callers must tolerate null entries.
            if (gvi == null) return gvi;
            gvi.IsEnabled = false;
            gvi.Visible = false;
            if (gvi.GV != null)
            {
                gvi.GV.ch = null;
            }

            return gvi;

        }
        /// <summary>
        /// Nothing is added here, because the controls already live in the loaded layout.
        /// </summary>
        protected override GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl AddGVtoUI(int index, GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl gvi)
        {
            return gvi;
        }

        public override async System.Threading.Tasks.ValueTask OnResize(System.EventArgs e)
        {
            await base.OnResize(e);

            // Without a collector, device, device S or graph container there is nothing to lay
            // out, so only the base resize runs.
            if (collect == null || CDevice == null || CDevice.S == null || pGVContainer == null)
            {
                await base.OnResize(e);
                return;
            }

            int mode = 0;
            // Mode 1 is passed while paused and 0 while running.
            if (isPaused) mode = 1;
            
            await OnResizeGraphics(gv, nbChannels, 
                new GALRALIX.Lib.Drawing.DSRectangle(0, 0, Width, Height),
                null,
                false, false, arrange_mode, -1, mode);

            await UpdateGVSize();

        }


        public override async System.Threading.Tasks.ValueTask DoResize()
        {

            if (collect == null || CDevice == null || CDevice.S == null || pGVContainer == null )
            {
                return;
            }


            // The layout work is posted to the UI thread, so this method returns before the graphs
            // are resized.
            GALRALIX.Lib.Utils.DSAsyncHelper.RunOnUIThread(
                async () =>
                {
                    int mode = 0;
                    if (isPaused) mode = 1;
                    await OnResizeGraphics(gv, nbChannels, new GALRALIX.Lib.Drawing.DSRectangle(0, 0, Width, Height),
                    null,
                    false, false, arrange_mode, -1, mode);

                    await UpdateGVSize();
                }, this);

        }

        public virtual async System.Threading.Tasks.Task DoResize1()
        {

            if (collect == null || CDevice == null || CDevice.S == null || pGVContainer == null )
            {
                return;
            }


            int nb = nbChannels;
            // In OneGV and MultiLines modes at most one graph slot is laid out, whatever the
            // channel count.
            if (arrange_mode == DTChannelsArrangeMode.OneGV || arrange_mode == DTChannelsArrangeMode.MultiLines)
            {
                if (nb > 1) nb = 1;
            }
            int mode = 0;
            // Unlike OnResize and DoResize, this path passes mode 2 when paused.
            if (isPaused) mode = 2;
            await OnResizeGraphics(gv, nb, new GALRALIX.Lib.Drawing.DSRectangle(0, 0, Width, Height),
                null,
                false, false, arrange_mode, -1, mode);

            await UpdateGVSize();
        }
  
        public virtual async System.Threading.Tasks.Task UpdateGVSize()
        {
            // Height is split among a capped number of visible rows with a 100 floor. For 12
            // channels: a tablet uses 6 rows, landscape 3 and portrait 5. At Height 800 in
            // portrait, each graph gets 160. With 1 channel the divisor is raised to 2, and at
            // Height 150 the result of 75 is raised to 100.
            double h = 100; 
            int nb = nbChannels;
            if (DTUIHelper.IsTablet()) { nb /= 2;  if (nb > 8) nb = 8; }
            else if (DTUIHelper.IsLandscape(this)) { nb /= 2;  if (nb > 3) nb = 3; }
            else if (nb > 5) nb = 5;
            if (nb < 2) nb = 2;
            if (nb > 0) h = Height / nb;
            if (h < 100) h = 100;

            if (gv !=null && nbChannels > 0)
            {
                for (int i = 0; i < nbChannels; i++)
                {
                    if (nbChannels > gv.Length) break;
                    // Only slots whose GV.ch is set get a height; slots cleared by InitGV keep
                    // their current size.
                    if ( gv[i]!=null && gv[i].GV != null && gv[i].GV.ch != null)
                    {
                        gv[i].HeightRequest = (int)h;
                    }
                }
            }
        }
        public async override System.Threading.Tasks.Task collect_DeviceChanged(object sender, System.EventArgs e)
        {
            await base.collect_DeviceChanged(sender, e);
            // The base handler may start closing the view; in that case nothing is shown or
            // refreshed.
            if (ToCloseInProcess == 1) return;

            // Only server sources show the navigation bar, and they immediately reload data for
            // the new device.
            if (collect != null && (collect.CollectOptions.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerDB || collect.CollectOptions.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerQSocket))
            {
                if (pNav != null) pNav.IsVisible = true;
                await collect_DataChanged(this, System.EventArgs.Empty);
            }
            else
            {
                if (pNav != null) pNav.IsVisible = false;
            }

        }

        protected override void SetSkin(int SkinIndex)
        {
            base.SetSkin(SkinIndex);
            // Skin 1 uses black text on white; skin 2 uses white text on the 30,30,30 colour. Any
            // other index leaves these colours as the base set them.
            if (SkinIndex == 1)
            {
                if (lVal != null) lVal.TextColor = GALRALIX.Lib.Drawing.DSColor.Black;
            }
            else if (SkinIndex == 2)
            {
                if (lVal != null) lVal.TextColor = GALRALIX.Lib.Drawing.DSColor.White;
            }


            if (SkinIndex == 1)
            {
                BackColor = GALRALIX.Lib.Drawing.DSColor.White;
            }
            else if (SkinIndex == 2)
            {
                BackColor = GALRALIX.Lib.Drawing.DSColor.FromArgb(255, 30, 30, 30);
                // With skin 2 the content and the "topScrollView" item also get the background, so
                // no lighter area shows around the graphs.
                if (Content != null) Content.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.FromArgb(255, 30, 30, 30);
                var v = (GetXamlItem(this, "topScrollView") as View);
                if (v != null) v.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.FromArgb(255, 30, 30, 30);

            }
            // Forces a repaint so the new colours appear at once.
            Invalidate(true);
        }

        protected override void SetPauseButton(bool isPaused)
        {
            // The button shows the action it will perform: "||" while data is running, ">" while
            // paused.
            if (!isPaused)
            {
                if (bPause != null) bPause.Text = "||";
            }
            else
            {
                if (bPause != null) bPause.Text = ">";
            }
        }

        protected override void SetValueText(string s)
        {
            if (lVal != null) lVal.Text = s;
        }

    }
}
