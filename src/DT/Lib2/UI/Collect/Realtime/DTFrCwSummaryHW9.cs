/*
 * Shows a summary of live vital values for a device, one widget per value, and keeps their text
 * and visibility in step with the device and the test type. LoadUI picks one of two XAML layouts
 * by ViewType, looks up each widget by name and gives it a localized caption. Data-change events
 * are throttled to one refresh per second. Each refresh fills a fresh DTFrDODeviceValues through
 * DTFrCwMultiPatientsBase.UpdateDeviceWidget and writes each value, or "--" when its number is
 * zero or negative. Visibility is decided in two places: collect_DeviceChanged resets it per
 * ViewType and per sleep versus non-sleep test, and later refreshes reveal widgets as positive
 * values arrive. ViewType must be set before LoadUI.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GALRALIX.Lib.Collect;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Base;
using GALRALIX.Lib.Ctrl.Graphic;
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
    public class DTFrCwSummaryHW9 : DTFrCwTachoBase
    {
        /// <summary>
        /// Selects the layout in LoadUI and the visibility reset in collect_DeviceChanged. Value 2
        /// means the compact layout, where widgets start hidden and appear only once they have
        /// data.
        /// </summary>
        public int ViewType { get; set; }

        /// <summary>
        /// Each widget field is filled by name from the loaded layout. The `as` lookup leaves it
        /// null when the layout has no such element, which is why most uses check for null first.
        /// </summary>
        private DTWidgetView lHR;
        private DTWidgetView lSpO2;
        private DTWidgetView lTemperature;
        private DTWidgetView lBattery;
        private DTWidgetView lRespirationRate;
        private DTWidgetView lQTc;
        private DTWidgetView lBP;
        private DTWidgetView lRelax;
        private DTWidgetView lEWS;
        private DTWidgetView lSleepQuality;
        private DTWidgetView lSleepStage;
        private DTWidgetView lOther;
        private Label lText;

        /// <summary>
        /// Ticks of the last accepted refresh. Its start value of 0 lets the first data event
        /// through immediately.
        /// </summary>
        protected long collect_DataChanged_Last2 = 0;

        public DTFrCwSummaryHW9() : base() 
        {

        }

        public DTFrCwSummaryHW9(IDSContext context) : base(context)
        {

        }

        public override async Task LoadUI()
        {
            await base.LoadUI();

            Title = GetAppContext().GetText("Summary");

            // The two layouts differ only in the XAML file loaded. Every later lookup depends on
            // which file supplied the named elements.
            if (ViewType == 2)
            {
                await DTView.LoadXamlUIFromFile(this, "DTLib1", "Layout/DTFrCwSummary2HW9", this);
            }
            else
            {
                await DTView.LoadXamlUIFromFile(this, "DTLib1", "Layout/DTFrCwSummaryHW9", this);
            }

            // gvRR, declared outside this class, is taken from the same layout. It becomes null if
            // the element is missing or is not a DSGVCtrl.
            gvRR = GetXamlItem(this, "gvRR") as DSGVCtrl;
            lHR = GetXamlItem(this, "lHR") as DTWidgetView;
            lTemperature = GetXamlItem(this, "lTemperature") as DTWidgetView;
            lBP = GetXamlItem(this, "lBP") as DTWidgetView;
            lSpO2 = GetXamlItem(this, "lSpO2") as DTWidgetView;
            lEWS = GetXamlItem(this, "lEWS") as DTWidgetView;
            lSleepQuality = GetXamlItem(this, "lSleepQuality") as DTWidgetView;
            lSleepStage = GetXamlItem(this, "lSleepStage") as DTWidgetView;
            lBattery = GetXamlItem(this, "lBattery") as DTWidgetView;
            
            lQTc = GetXamlItem(this, "lQTc") as DTWidgetView;
            lRespirationRate = GetXamlItem(this, "lRespirationRate") as DTWidgetView;

            lRelax = GetXamlItem(this, "lRelax") as DTWidgetView;
            lOther = GetXamlItem(this, "lOther") as DTWidgetView;
            
            lText = GetXamlItem(this, "lText") as Label;


            // Captions go through GetText so they follow the app's localization. Each one is set
            // only when the layout supplies that widget.
            if (lHR != null)
            {
                lHR.SubText = GetText("Heart Rate");
            }
            if (lTemperature != null)
            {
                lTemperature.SubText = GetText("Temperature");
            }
            if (lBP != null)
            {
                lBP.SubText = GetText("Blood Pressure");
            }
            if (lSpO2 != null)
            {
                lSpO2.SubText = GetText("%SpO2");
            }
            if (lEWS != null)
            {
                lEWS.SubText = GetText("EWS");
            }

            if (lSleepQuality != null)
            {
                lSleepQuality.SubText = GetText("Sleep Quality");
            }
            if (lSleepStage != null)
            {
                lSleepStage.SubText = GetText("Sleep Stage");
            }
            if (lBattery != null)
            {
                lBattery.SubText = GetText("Battery");
            }
            if (lQTc != null)
            {
                lQTc.SubText = GetText("QTc");
            }
            if (lRespirationRate != null)
            {
                lRespirationRate.SubText = GetText("Respiration Rate");
            }

            if (lRelax != null)
            {
                lRelax.SubText = GetText("Relaxation Index");
            }
            if (lOther != null)
            {
                lOther.SubText = GetText("");
            }
        }


        public override async Task OnOpened(System.EventArgs e)
        {
            await base.OnOpened(e);

            // This summary page turns the tacho pulse on.
            await SetShowTachoPulse(true);

            // The relaxation widget is hidden unless the collection's device type is ServerDB. If
            // collect or its options are null, its visibility is left as the layout set it.
            if ((collect != null) && collect.collectOpt != null && (collect.collectOpt.DeviceType != DTHWType.ServerDB) && (lRelax != null))
            {
                lRelax.Visible = false;
            }
            

            lOther.Visible = false;
        }



        public override async ValueTask collect_DataChanged(object sender, System.EventArgs e)
        {
            await base.collect_DataChanged(sender, e);
            // Any missing collection, options or device part aborts the refresh before the
            // throttle timestamp is touched, so the next valid event is not delayed.
            if (collect == null || collect.CollectOptions == null || CDevice == null || CDevice.S == null || CDevice.ChRR == null || CDevice.ChPrimary == null)
                return;

            if (ToCloseInProcess == 1)   
                return;

            // Throttle: if the last refresh was at tick T and an event arrives 0.4 s later, the
            // elapsed seconds are below 1 and the event is dropped. An event 1.0 s or more after T
            // is processed.
            if (Enabled && Visible && GetAppContext().BackgroundTaskStatus == false && DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last2) >= 1)
            {
                // The timestamp is stored before the awaited update, so events that arrive while
                // that update is still awaiting are also dropped within the same second.
                collect_DataChanged_Last2 = DSDateTime.NowTicks();

                // A new values object per refresh means no value from a previous device or tick
                // can leak into this one. UpdateDeviceWidget fills the numeric v* and text s*
                // fields read below.
                DTFrDODeviceValues d = new DTFrDODeviceValues();
                d.Device = CDevice.D;
                await DTFrCwMultiPatientsBase.UpdateDeviceWidget(d, CDevice.D, collect);

                if (lHR != null)
                {
                    // A rule shared by every widget below: a value of zero or less shows "--" but
                    // does not hide the widget. A positive value shows its text, or empty text if
                    // that is null, and makes the widget visible.
                    if (d.vHR <= 0)
                    {
                        lHR.Text = "--";                        
                    }
                    else
                    {
                        lHR.Text = d.sHR ?? "";
                        lHR.Visible = true;
                    }
                }

                if (lTemperature != null)
                {
                    if (d.vTemperature <= 0)
                    {
                        lTemperature.Text = "--";                    
                    }
                    else
                    {
                        lTemperature.Text = d.sTemperature ?? "";
                        // During a sleep test, temperature, blood pressure, EWS and QTc keep their
                        // text updated but are never made visible. This matches their hiding in
                        // collect_DeviceChanged.
                        if (CDevice?.Test != DTTestType.Sleep) lTemperature.Visible = true;
                    }
                }

                if (lBP != null)
                {
                    if (d.vBP <= 0)
                    {
                        lBP.Text = "--";                    
                    }
                    else
                    {
                        lBP.Text = d.sBP ?? "";
                        if (CDevice?.Test != DTTestType.Sleep) lBP.Visible = true;
                    }
                }

                if (lSpO2 != null)
                {
                    if (d.vSpO2 <= 0)
                    {
                        lSpO2.Text = "--";                    
                    }
                    else
                    {
                        lSpO2.Text = d.sSpO2 ?? "";
                        lSpO2.Visible = true;
                    }
                }

                if (lEWS != null)
                {
                    if (d.vEWS <= 0)
                    {
                        lEWS.Text = "--";                    
                    }
                    else
                    {
                        lEWS.Text = d.sEWS ?? "";
                        if (CDevice?.Test != DTTestType.Sleep) lEWS.Visible = true;
                    }
                }

                if (lBattery != null)
                {
                    if (d.vBattery <= 0)
                    {
                        lBattery.Text = "--";                    
                    }
                    else
                    {
                        lBattery.Text = d.sBattery ?? "";
                        lBattery.Visible = true;
                    }
                }

                if (lQTc != null)
                {
                    if (d.vQTc <= 0)
                    {
                        lQTc.Text = "--";                    
                    }
                    else
                    {
                        lQTc.Text = d.sQTc ?? "";
                        if (CDevice?.Test != DTTestType.Sleep) lQTc.Visible = true;
                    }
                }

                if (lRelax != null)
                {
                    if (d.vRelax <= 0)
                    {
                        lRelax.Text = "--";                    
                    }
                    else
                    {
                        lRelax.Text = d.sRelax ?? "";
                        lRelax.Visible = true;
                    }
                }

                if (lRespirationRate != null)
                {
                    if (d.vRespirationRate <= 0)
                    {
                        lRespirationRate.Text = "--";                    
                    }
                    else
                    {
                        lRespirationRate.Text = d.sRespirationRate ?? "";
                        lRespirationRate.Visible = true;
                    }
                }

                // Sleep quality and stage are only touched during a sleep test. In other tests
                // they keep the hidden state set at device change.
                if (CDevice?.Test == DTTestType.Sleep)
                {
                    if (lSleepQuality != null)
                    {
                        if (d.vSleepQuality <= 0)
                        {
                            lSleepQuality.Text = "--";                   
                        }
                        else
                        {
                            lSleepQuality.Text = d.sSleepQuality ?? "";
                            lSleepQuality.Visible = true;
                        }
                    }

                    if (lSleepStage != null)
                    {
                        if (d.vSleepStage <= 0)
                        {
                            lSleepStage.Text = "--";                   
                        }
                        else
                        {
                            lSleepStage.Text = d.sSleepStage ?? "";
                            lSleepStage.Visible = true;
                        }
                    }
                }  


                // For example, GetTime returning 0.9 gives (int)2.1 = 2 seconds for the
                // running-collection message.
                if (collect.Status == (int)TCollectState.Run)
                {
                    int seconds = (int)(GetTime(CDevice, DataSize) + 1.2);
                    UpdateCollectTextMessage(2, 1, 1, seconds, CDevice, collect, lText, null);
                }
                else
                {
                    // When the collection is not running, the status label is emptied rather than
                    // left with an outdated elapsed time.
                    if (lText != null) 
                        lText.Text = "";
                }
            }
        }

        public override async Task collect_DeviceChanged(object sender, System.EventArgs e)
        {
            await base.collect_DeviceChanged(sender, e);

            // The compact layout starts each device with every widget hidden. Widgets reappear
            // only through the refresh handler once they receive positive values.
            if (ViewType == 2)
            {
                if (lHR != null)
                {
                    lHR.Visible = false;
                }
                if (lTemperature != null)
                {
                    lTemperature.Visible = false;
                }
                if (lBP != null)
                {
                    lBP.Visible = false;
                }
                if (lSpO2 != null)
                {
                    lSpO2.Visible = false;
                }
                if (lEWS != null)
                {
                    lEWS.Visible = false;
                }
                if (lSleepQuality != null)
                {
                    lSleepQuality.Visible = false;
                }
                if (lSleepStage != null)
                {
                    lSleepStage.Visible = false;
                }
                if (lBattery != null)
                {
                    lBattery.Visible = false;
                }
                if (lQTc != null)
                {
                    lQTc.Visible = false;
                }
                if (lRespirationRate != null)
                {
                    lRespirationRate.Visible = false;
                }
                if (lRelax != null)
                {
                    lRelax.Visible = false;
                }
                if (lOther != null)
                {
                    lOther.Visible = false;
                }
            }

            // For the other layout, these six widgets are shown. Heart rate, SpO2, battery,
            // respiration rate and relaxation keep whatever visibility they already had.
            if (ViewType != 2)
            {
                lBP.Visible = true;
                lEWS.Visible = true;
                lTemperature.Visible = true;
                lQTc.Visible = true;
                lSleepQuality.Visible = true;
                lSleepStage.Visible = true;
            }

            

            // This runs after the ViewType step and overrides it. With ViewType 1 in a sleep test,
            // blood pressure is first shown and then hidden, while sleep quality stays visible. In
            // a non-sleep test the two sleep widgets end hidden.
            if (CDevice?.Test == DTTestType.Sleep)
            {
                lBP.Visible = false;
                lEWS.Visible = false;
                lTemperature.Visible = false;
                lQTc.Visible = false;
            }
            else
            {
                lSleepQuality.Visible = false;
                lSleepStage.Visible = false;
            } 

            

            // Requests a redraw so the visibility changes made above take effect at once.
            Invalidate();
        }
    }
}
