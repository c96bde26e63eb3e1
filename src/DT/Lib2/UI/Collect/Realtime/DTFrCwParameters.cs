/*
 * Shows the collection parameters as a scrollable list and refreshes that list from the current
 * device whenever collection data changes. LoadUI builds a ScrollView that wraps a
 * DTCollectParameterListWidget2. Both get a near-black background when SkinIndex is 2 and white
 * otherwise. When data changes, the handler runs the base logic first, then bails out on missing
 * objects, page closing or background mode. Otherwise it pushes device and options into the widget
 * and updates the running-time message. A device change clears the widget's items, so stale
 * parameters from the previous device are not shown.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GALRALIX.Lib.Collect;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Base;
using GALRALIX.Lib.Text;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.WebServices;
using GALRALIX.Lib.Print;
using GALRALIX.Lib.Repository;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.Cloud;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.Devices;
using GALRALIX.DT.Lib1.Devices.BLE.Std;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Ctrl.Collect;
using GALRALIX.DT.Lib2.DO.AlertData;
using GALRALIX.DT.Lib2.DO.Patient;
using GALRALIX.DT.Lib2.DO.Print;
using GALRALIX.DT.Lib2.Gestion.Codification;
using GALRALIX.DT.Lib2.Repository;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.Gestion;
using GALRALIX.DT.Lib2.Gestion.Tools.Patient;
using GALRALIX.DT.Lib2.Reports;
using GALRALIX.DT.Lib2.Xml.allXml;
using GALRALIX.DT.Lib2.Sensors;
using System.Threading.Tasks;
using DataCollect = GALRALIX.DT.Lib1.Collect;
using Timer = System.Threading.Timer;
using GALRALIX.DT.Lib2.UI.Gestion.Realtime;
using System.Threading;
using GALRALIX.DT.Lib2.UI.Gestion.Ellavik;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public class DTFrCwParameters : DTFrCwTachoBase
    {
        public int ViewType { get; set; }

        private Label lText;

        private DTCollectParameterListWidget2 frParameterList;

        /// <summary>
        /// Read only inside LoadUI, both for the background colours and to pass on to the widget,
        /// so it must be set before LoadUI runs. Changing it afterwards does not restyle the page.
        /// </summary>
        public int SkinIndex = 2;

        public DTFrCwParameters() : base() 
        {
        }
        public DTFrCwParameters(IDSContext context) :base(context)
        {
        }

        /// <summary>
        /// The base UI is loaded first. The page content is then replaced by the scroll container
        /// built here, so the parameter list is the only visible content.
        /// </summary>
        public override async Task LoadUI()
        {
            await base.LoadUI();

            Title = GetAppContext().GetText ("Parameters");

            ScrollView svContainer = new ScrollView() { VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill };

            if (SkinIndex == 2)
            {
                // Opaque ARGB (255, 20, 20, 20) is a near-black that matches the widget's own dark
                // background set below.
                svContainer.BackgroundColor = DSColor.FromArgb(255, 20, 20, 20);
            }
            else
            {
                svContainer.BackgroundColor = DSColor.White;
            }

            //Parameters
            frParameterList = new DTCollectParameterListWidget2 () { VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill};

            if (SkinIndex == 2)
            {
                frParameterList.BackgroundColor = DSColor.FromArgb(255, 20, 20, 20);
            }
            else
            {
                frParameterList.BackgroundColor = DSColor.White;
            }

            // The skin and design values are copied onto the widget so it can style its rows
            // consistently with this page.
            frParameterList.SkinIndex = SkinIndex;
            frParameterList.ContentPadding = new DSThickness(5, 5, 5, 0);
            frParameterList.SkinDesign = 1;

            svContainer.Content = frParameterList;

            lText = null;

            if (lText != null)
            {
                if (SkinIndex == 2)
                {
                    lText.TextColor = DSColor.White;
                }
                else
                {
                    lText.TextColor = DSColor.Black;
                }
            }

            Content = svContainer;
        }


        public override async Task OnOpened(System.EventArgs e)
        {
            await base.OnOpened(e);

            // The tacho pulse is turned off for this page.
            await SetShowTachoPulse(false);
        }

        public override async ValueTask collect_DataChanged(object sender, System.EventArgs e)
        {
            await base.collect_DataChanged(sender, e);

            // All these objects are dereferenced further down, so any null aborts the refresh
            // silently instead of throwing on a data event.
            if (collect == null || collect.CollectOptions == null || CDevice == null || CDevice.S == null || CDevice.ChRR == null || CDevice.ChPrimary == null)
                return;

            // No refresh while the page is being closed.
            if (ToCloseInProcess == 1)   
                return;

            // Only refreshes when the page is enabled, visible and the app is not running in the
            // background, which avoids UI work that nobody can see.
            if (Enabled && Visible && GetAppContext().BackgroundTaskStatus == false)
            {
                if (CDevice.D != null && CDevice.S != null && CDevice.ChPrimary != null)
                {
                    DTHWCollectDevice device = CDevice.D;
                    PopulateParametersValues(1, CDevice, device, Collect.CollectOptions);
                }

                if (collect.Status == (int)TCollectState.Run)
                {
                    // Adds 1.2 before truncating to int. For example, GetTime returning 3.5 gives
                    // (int)4.7 = 4 seconds.
                    int seconds = (int)(GetTime(CDevice, DataSize)+1.2);
                    UpdateCollectTextMessage(2, 1, 1, seconds, CDevice, collect, lText, null);
                }
                else
                {
                    if (lText != null) 
                        lText.Text = "";
                }
            }
        }

        public override async Task collect_DeviceChanged(object sender, System.EventArgs e)
        {
            await base.collect_DeviceChanged(sender, e);

            // frParameterList stays null until LoadUI has run, so device changes arriving earlier
            // are ignored here but still invalidate.
            if (frParameterList != null)
            {
                frParameterList.ClearAllItems();
            }

            Invalidate();
        }

        /// <summary>
        /// Thin pass-through to the list widget. It does nothing before LoadUI has created the
        /// widget.
        /// </summary>
        public void PopulateParametersValues(int mode, DTCDevice CDevice, DTHWCollectDevice device, GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase CollectOptions)
        {
            if (frParameterList != null)
            {
                frParameterList.PopulateParametersValues(mode, CDevice, device, CollectOptions);
            }
        }
    }
}
