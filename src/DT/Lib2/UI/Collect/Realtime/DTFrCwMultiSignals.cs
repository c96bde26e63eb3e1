/*
 * Shows several live signal graphs in a XAML layout chosen for tablet or landscape screens or for
 * portrait phones, with pause, zoom, skin and arrangement buttons. LoadUI loads the layout and
 * wires the buttons. It then disables and hides every graph control and clears its ch reference.
 * BuildGVs fills a 24-slot DSGVCtrl array once, from XAML items named gv0 to gv23. ShowView picks
 * a dark skin for server-fed device types and a light skin otherwise. Resize calls end in
 * DoResize1, which lays out the graphs and then sets the height of each active graph in
 * UpdateGVSize.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.UI.Advice;
using Xamarin.Forms;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Events;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.UI;
using GALRALIX.DT.Lib1.DO.Collect;


namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public class DTFrCwMultiSignals : DTFrCwMultiSignalsBase
    {
        protected DTButton bPause = null;

        protected Label lVal = null;

        

        public StackLayout pGVContainer = null;
        public StackLayout pNav = null;


        public DTFrCwMultiSignals(IDSContext context)
            : base(context)
        {

        }

        public DTFrCwMultiSignals()
        {
         
        }


        public override async Task LoadUI()
        {
            await base.LoadUI();

            // The channel grid is the XAML item pChannels. If that item is absent, the view's
            // Content is used, or a new Grid becomes the Content when there is none.
            Grid pChannels = GetXamlItem(this, "pChannels") as Grid;
            if (pChannels == null)
                if (Content == null)
                {
                    pChannels = new Grid();
                    Content = pChannels;
                }
                else
                    pChannels = (Grid)Content;

            // Tablets and landscape screens get the tablet channel layout, and portrait phones get
            // the plain one.
            if (DTUIHelper.IsTablet() || DTUIHelper.IsLandscape())
                await DTView.LoadXamlUIFromFile(pChannels, "DTLib1", "Layout/DTFrCwChannelsTablet", this);
            else
                await DTView.LoadXamlUIFromFile(pChannels, "DTLib1", "Layout/DTFrCwChannels", this);


            this.pGVContainer = GetXamlItem(this, "pGVContainer") as StackLayout;
            this.pNav = GetXamlItem(this, "pNav") as StackLayout;
            lVal = GetXamlItem(this, "lVal") as Label;
            bPause = GetXamlItem(this, "bPause") as DTButton;
            var bZoomIn = GetXamlItem(this, "bZoomIn") as DTButton;
            var bZoomOut = GetXamlItem(this, "bZoomOut") as DTButton;
            var bSkin = GetXamlItem(this, "bSkin") as DTButton;
            var bArrangeMode = GetXamlItem(this, "bArrangeMode") as DTButton;

            BuildGVs1();

            // Each button may be missing from the layout, so a handler is attached only when the
            // item was found.
            if (bPause != null)
                bPause.Clicked += DSAsyncHelper.CreateEventHandler(this.bPause_Click);

            if (bZoomIn != null)
                bZoomIn.Clicked += DSAsyncHelper.CreateEventHandler(this.bZoomIn_Click);

            if (bZoomOut != null)
                bZoomOut.Clicked += DSAsyncHelper.CreateEventHandler(this.bZoomOut_Click);

            if (bSkin != null)
                bSkin.Clicked += DSAsyncHelper.CreateEventHandler(this.bSkin_Click);

            if (bArrangeMode != null)
                bArrangeMode.Clicked += DSAsyncHelper.CreateEventHandler(this.bArrangeMode_Click);


            // Every graph control starts disabled and hidden, with its ch reference cleared.
            for (int i = 0; i < gv.Length; i++)
            {
                if (gv[i] != null && gv[i].GV != null)
                {
                    gv[i].Enabled = false;
                    gv[i].Visible = false;
                    gv[i].GV.ch = null;
                }
            }
        }

        public override async Task<int> ShowView()
        {
            int res = await base.ShowView();
            // The server-fed sources ServerQSocket and ServerDB get skin 2, which is white text on
            // black. Other device types get skin 1, which is black on white.
            if (collect.collectOpt.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerQSocket
                || collect.collectOpt.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerDB)
            {
                SkinIndex = 2;
            }
            else
                SkinIndex = 1;

            SetSkin(SkinIndex);

            return res;
        }

        public override void BuildGVs()
        {
            // The array is built only once, and later calls keep the existing controls.
            if (gv != null)
                return;

            int MAX_GVS = 24;
            gv = new DSGVCtrl[MAX_GVS];
            for (int i = 0; i < gv.Length; i++)
            {
                // Each slot is looked up by name, for example slot 7 from "gv7". A missing item
                // stays null: InitGV passes null through, and AddGVtoUI returns it unchanged.
                DSGVCtrl g = CreateGV(i);

                g = InitGV(i, g);

                g = AddGVtoUI(i, g);

                gv[i] = g;
     
            }

        }

        protected override DSGVCtrl CreateGV(int index)
        {
            return GetXamlItem(this, "gv" + index) as DSGVCtrl;
        }

        protected override DSGVCtrl InitGV(int index, DSGVCtrl gvi)
        {
            if (gvi == null)
                return gvi;

            gvi.IsEnabled = false;
            gvi.Visible = false;

            
            if (gvi.GV != null)
                gvi.GV.ch = null;

            return gvi;
        }

        protected override DSGVCtrl AddGVtoUI(int index, DSGVCtrl gvi)
        {       
            
            return gvi;
        }



        public override async ValueTask OnResize(EventArgs e)
        {
            await base.OnResize(e);

            // Resizing is skipped until collect, CDevice, its S value and the graph container all
            // exist.
            if (collect == null || CDevice == null || CDevice.S == null || pGVContainer == null)
            {
                await base.OnResize(e);
                return;
            }

            await DoResize1();
        }
        public override async ValueTask DoResize()
        {
            if (collect == null || CDevice == null || CDevice.S == null || pGVContainer == null)
                return;

            // The layout work is posted to the UI thread and not awaited, so DoResize returns
            // before the graphs are resized.
            DSAsyncHelper.RunOnUIThread(async () =>
                {
                    await DoResize1();
                }, this); 
        }

        public virtual async Task DoResize1()
        {
            if (collect == null || CDevice == null || CDevice.S == null || pGVContainer == null)
                return;

            int nch = this.nbChannels;
            // The one-graph and multi-line arrangements are laid out as a single channel, so 4
            // channels become 1.
            if (arrange_mode == DTChannelsArrangeMode.OneGV
                || arrange_mode == DTChannelsArrangeMode.MultiLines)
            {
                if (nch > 1)
                    nch = 1;
            }

            // hmode is 2 while paused and 0 otherwise.
            int hmode = 0;
            if (isPaused) hmode = 2;

            await OnResizeGraphics(this.gv, nch, new DSRectangle(0, 0, Width, Height), null, false, false, arrange_mode, -1, hmode);

            await this.UpdateGVSize();
        }

        public virtual async Task UpdateGVSize()
        {
            // Graph height is Height divided by a row count and is never below 100. Phones count 2
            // to 5 rows: 3 channels at Height 600 give 200 each, and 1 channel counts as 2 rows,
            // giving 300. Tablets and landscape screens count half the channels, at most 3: 8
            // channels at Height 900 give 300, while 1 channel gives 0 rows and keeps the default
            // of 100.
            double hgv = 100;
            int nchs = this.nbChannels;
            if (DTUIHelper.IsTablet())
            {
                nchs = nchs / 2;
                if (nchs > 3) nchs = 3;
            }
            else
            if (DTUIHelper.IsLandscape(this))
            {
                nchs = nchs / 2;
                if (nchs > 3) nchs = 3;
                
            }
            else
            {
                if (nchs > 5) nchs = 5;
                if (nchs < 2) nchs = 2;
            }
            
            if(nchs > 0)
                hgv = Height / nchs;
            if(hgv < 100)
                hgv = 100;
            if (gv != null && nbChannels > 0)
            {
                for (int i = 0; i < nbChannels; i++)
                {
                    // If nbChannels exceeds the array length, the loop stops at once and no height
                    // is set.
                    if (nbChannels > this.gv.Length)
                        break;

                    // Only graphs with a ch assigned get the new height.
                    if (gv[i] != null && gv[i].GV != null && gv[i].GV.ch != null)
                    {
                        gv[i].HeightRequest = (int)hgv;
                    }

                }
            }

        }

        protected override void SetSkin(int SkinIndex)
        {
            base.SetSkin(SkinIndex);

            // Indices other than 1 and 2 change only what the base SetSkin sets.
            if (SkinIndex == 1)
            {
                if (this.lVal != null)
                    this.lVal.TextColor = DSColor.Black;
            }
            else if (SkinIndex == 2)
            {
                if (this.lVal != null)
                    this.lVal.TextColor = DSColor.White;
            }

            //For Frame
            if (SkinIndex == 1)
            {
                BackColor = DSColor.White;
            }
            else if (SkinIndex == 2)
            {
                BackColor = DSColor.Black;
            }

            // Invalidate(true) redraws the view with the new colors.
            this.Invalidate(true);
            
        }


        protected override void SetPauseButton(bool isPaused)
        {
            // The button shows "||" while running and ">" while paused.
            if (!isPaused)
            {
                if (bPause != null)
                    bPause.Text = "||";
            }
            else
            {
                if (bPause != null)
                    bPause.Text = ">";
            }
        }

        protected override void SetValueText(string s)
        {
            // The value label may be absent from the layout, and the text is then dropped.
            if (this.lVal != null)
                this.lVal.Text = s;
        }
    }

}
