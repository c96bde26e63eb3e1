/*
 * Shows an activity summary once per second. It displays pulse and calories from the newest RR
 * value of CDevice, the highest pulse and accumulated calories, speed, distance and altitude from
 * the last samples of collect1's channels, and elapsed collection time. Running maxima, the
 * calorie total and the GPS anchor live in fields that persist across ticks and are cleared on
 * device or status change. A device change also shows the distance, speed, altitude and
 * total-calorie widgets only for physical-activity tests. GetEnergy turns a pulse and patient data
 * into a per-minute figure that the display scales by 60 for kcal/h.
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
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.Ctrl.Common;
using GALRALIX.DT.Lib1.DO.Device;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    /// <summary>
    /// Reuses DTFrCwTachoBase members such as collect, collect1, CDevice and gvRR, and awaits each
    /// base handler before doing its own work.
    /// </summary>
    public class DTFrCwSummary : DTFrCwTachoBase
    {
        public DTFrCwSummary() { }
        public DTFrCwSummary(IDSContext context) : base(context) { }
        /// <summary>
        /// Loads the layout and binds each widget by name; a missing name leaves its field null,
        /// and every use below checks for that.
        /// </summary>
        public override async Task LoadUI()
        {
            await base.LoadUI();

            Title = GetAppContext().GetText("Summary");
            await GALRALIX.DT.Lib2.Ctrl.DTView.LoadXamlUIFromFile(this, "DTLib1", "Layout/DTFrCwSummary", this, true);

            gvRR = GetXamlItem(this, "gvRR") as DSGVCtrl;
            lPulse = GetXamlItem(this, "lPulse") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lPulseMax = GetXamlItem(this, "lPulseMax") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lDistance = GetXamlItem(this, "lDistance") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lDuration = GetXamlItem(this, "lDuration") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lSpeed = GetXamlItem(this, "lSpeed") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lSpeedMax = GetXamlItem(this, "lSpeedMax") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lCalories = GetXamlItem(this, "lCalories") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lAltitude = GetXamlItem(this, "lAltitude") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lCaloriesTotal = GetXamlItem(this, "lCaloriesTotal") as GALRALIX.DT.Lib2.Ctrl.DTWidgetView;
            lText = GetXamlItem(this, "lText") as Label;

            if (lPulse != null)
                lPulse.SubText = GetText("Heart Rate");
            if (lPulseMax != null)
                lPulseMax.SubText = GetText("Max. Heart Rate");
            if (lDistance != null)
                lDistance.SubText = GetText("Distance");
            if (lDuration != null)
                lDuration.SubText = GetText("Duration");
            if (lSpeed != null)
                lSpeed.SubText = GetText("Speed");
            if (lSpeedMax != null)
                lSpeedMax.SubText = GetText("Max. Speed");
            if (lCalories != null)
                lCalories.SubText = GetText("Calories");
            if (lCaloriesTotal != null)
                lCaloriesTotal.SubText = GetText("Total Calories");
            if (lAltitude != null)
                lAltitude.SubText = GetText("Altitude");
        }
        public override async Task OnOpened(EventArgs e)
        {
            await base.OnOpened(e);
            await SetShowTachoPulse(true);
        }

        /// <summary>
        /// Hides the base lPulse with a DTWidgetView field, so base-class code that refers to
        /// lPulse does not see this widget.
        /// </summary>
        new protected DTWidgetView lPulse = null;
        protected DTWidgetView lPulseMax = null;
        protected DTWidgetView lCalories = null;
        protected DTWidgetView lDuration = null;
        protected DTWidgetView lDistance = null;
        protected DTWidgetView lSpeed = null;
        protected DTWidgetView lSpeedMax = null;
        protected DTWidgetView lCaloriesTotal = null;
        protected DTWidgetView lAltitude = null;
        protected Label lText = null;

        /// <summary>
        /// Running values for the session: highest pulse, highest speed and calorie total, plus the
        /// committed distance and the GPS anchor position and sample index used for the current
        /// leg.
        /// </summary>
        double tPulseMax = 0d;
        double tSpeedMax = 0;
        double tCaloriesTotal = 0d;
        double tDistanceTotal = 0d;
        double tLastPositionLatitude = 0d;
        double tLastPositionLongitude = 0d;
        double tLastPositionTime = 0d;
        /// <summary>
        /// Tick of the last pass; it stays 0 until the first pass, and that pass adds no calories
        /// because tElapsedS is 0.
        /// </summary>
        protected long collect_DataChanged_Last2 = 0;

        public override async ValueTask collect_DataChanged(object sender, EventArgs e)
        {
            await base.collect_DataChanged(sender, e);
            if (collect == null || collect.CollectOptions == null)
                return;
            if (CDevice == null || CDevice.D == null || CDevice.S == null || CDevice.ChRR == null || CDevice.ChPrimary == null || ToCloseInProcess == 1)
                return;

            // Throttles to once per second, and only while the page is shown and the app is not in
            // the background, so accumulated values do not grow while hidden.
            if (Enabled & Visible && !GetAppContext().BackgroundTaskStatus && (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last2) >= 1.0))
            {
                // Seconds since the previous pass, measured before the marker is reset; it weights
                // the calorie increment, so 1.5 s at 5 kcal per minute adds 0.125 kcal.
                double tElapsedS = collect_DataChanged_Last2 > 0 ? DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last2) : 0d;
                collect_DataChanged_Last2 = DSDateTime.NowTicks();

                if (lPulse != null || lCalories != null || lCaloriesTotal != null)
                {
                    // Samples since CDevice.LastBit, converted to milliseconds by
                    // ChPrimary.frequency, must be under 6000 for a pulse to be shown.
                    if ((int)(((CDevice.D.DataSize - CDevice.LastBit) * 1000.0) / CDevice.ChPrimary.frequency) < 6000)
                    {
                        int RR = 0;
                        if (CDevice.ChRR != null)
                        {
                            if (CDevice.DataSizeRR > 0 && CDevice.DataSizeRR <= CDevice.ChRR.GetSize(0))
                                RR = (int)CDevice.ChRR.GetValue(CDevice.DataSizeRR - 1, double.NaN);
                        }
                        // An RR from 301 to 1999 yields integer pulses from 199 down to 30, and
                        // 750 gives 80. Out-of-range values blank the pulse but leave the
                        // calories, the total and the maximum unchanged.
                        if (RR > 300 && RR < 2000)
                        {
                            if (lPulse != null)
                                lPulse.Text = (60000 / RR) + "";
                            // GetEnergy returns a per-minute figure, so multiplying by 60 gives
                            // the hourly rate: an untrained male of 80 kg at pulse 100 gets 4.982,
                            // shown as 298.92 kcal/h.
                            if (lCalories != null)
                                lCalories.Text = Math.Round(GetEnergy(CDevice.S, (double)(60000 / RR)) * 60, 2).ToString() + " kcal/h";
                            // Adds to the total only while collecting, scaled by elapsed seconds
                            // over 60.
                            if (collect.Status == DSCollectStatus.COLLECTING)
                                tCaloriesTotal += GetEnergy(CDevice.S, (double)(60000 / RR)) * tElapsedS / 60d;
                            if ((60000 / RR) > tPulseMax)
                                tPulseMax = (60000 / RR);
                        }
                        else
                        {
                            if (lPulse != null)
                                lPulse.Text = "--";
                        }
                    }
                    else
                    {
                        if (lPulse != null)
                            lPulse.Text = "--";
                    }
                    if(lPulseMax != null)
                    {
                        // A maximum of 0 means no valid pulse has been seen yet, so -- is shown.
                        if(tPulseMax <= 0)
                        {
                            lPulseMax.Text = "--";
                        }
                        else
                        {
                            lPulseMax.Text = tPulseMax + "";
                        }
                    }
                    if (lCaloriesTotal != null)
                        lCaloriesTotal.Text = Math.Round(tCaloriesTotal, 2).ToString() + " kcal";
                }

                // GPS values are read only when at least one of these widgets is visible;
                // collect_DeviceChanged hides them all outside physical-activity tests.
                if ((lDistance != null && lDistance.Visible) || (lAltitude != null && lAltitude.Visible) || (lSpeed != null && lSpeed.Visible) || (lSpeedMax != null && lSpeedMax.Visible))
                {
                    if (collect1 != null && collect1.Device != null && collect1.Device.S != null)
                    {
                        double altitude = 0d, Latitude = 0d, Longitude = 0d, distance = 0d, gspeed = 0d, ts = 0d;
                        // Scans every channel of collect1's signal and keeps the last sample of
                        // each matching kind, scaled by VStep and VStart; speed is also multiplied
                        // by 3 and floored at 0. A later matching channel overwrites an earlier
                        // one.
                        for (int i = 0; i < collect1.Device.S.Size; i++)
                        {
                            DTChannel c = collect1.Device.S.GetChannel(i);
                            if (c != null)
                            {
                                if (c.ch_cattype == DTChCatType.Speed)
                                {
                                    gspeed = c.GetValue((long)(c.SizeC - 1d), double.NaN) * 3d * c.VStep + c.VStart;
                                    if (gspeed < 0)
                                        gspeed = 0;
                                }
                                if (c.ch_cattype == DTChCatType.GPSLocation && c.ch_type1 == 1)
                                {
                                    Latitude = c.GetValue((long)(c.SizeC - 1d), double.NaN) * c.VStep + c.VStart;
                                    // ts is a sample index of the GPS channel rather than a clock
                                    // time, so the 120 limit below counts samples.
                                    ts = c.SizeC - 1d;
                                }
                                if (c.ch_cattype == DTChCatType.GPSLocation && c.ch_type1 == 2)
                                {
                                    Longitude = c.GetValue((long)(c.SizeC - 1d), double.NaN) * c.VStep + c.VStart;
                                    ts = c.SizeC - 1d;
                                }
                                if (c.ch_cattype == DTChCatType.Altitude)
                                {
                                    altitude = c.GetValue((long)(c.SizeC - 1d), double.NaN) * c.VStep + c.VStart;
                                }
                            }
                        }
                        // The first fix with a nonzero latitude or longitude becomes the anchor
                        // for the distance leg.
                        if ((Latitude != 0d && tLastPositionLatitude == 0d) || (Longitude != 0d && tLastPositionLongitude == 0d))
                        {
                            tLastPositionLatitude = Latitude;
                            tLastPositionLongitude = Longitude;
                            tLastPositionTime = ts;
                        }
                        // The distance from the anchor to the current fix uses the spherical law
                        // of cosines on the values as read, multiplied by E_R; units setting 1
                        // swaps E_R to match the miles label below.
                        if (distance <= 0 && Latitude != 0 && tLastPositionLatitude != 0 && Longitude != 0 && tLastPositionLongitude != 0)
                        {
                            if (Latitude != tLastPositionLatitude || Longitude != tLastPositionLongitude)
                            {
                                double E_R = 6371d;
                                if (GetAppContext().Properties.GetUnits() == 1)
                                {
                                    E_R = 3958.7558657440545d;
                                }
                                distance = Math.Acos(Math.Sin(tLastPositionLatitude) * Math.Sin(Latitude) + (Math.Cos(tLastPositionLatitude) * Math.Cos(Latitude) * Math.Cos(Longitude - tLastPositionLongitude))) * E_R;
                            }
                        }
                        // The first branch can be taken only when gspeed is 0 or less, so every
                        // positive speed reaches the else and, under units setting 1, is divided
                        // by 1.609344.
                        if (gspeed <= 0 && distance != 0 && tLastPositionTime > 0 && ts> 0 && tLastPositionTime != ts)
                        {
                        }
                        else
                        {
                            if (gspeed > 0 && GetAppContext().Properties.GetUnits() == 1)
                                gspeed = gspeed / 1.609344d;
                        }
                        if (gspeed < 0)
                            gspeed = 0;

                        // Once more than 120 samples have passed since the anchor, the leg is
                        // added to tDistanceTotal and the anchor moves to the current fix; until
                        // then the shown distance is the total plus the open leg.
                        if (Latitude != 0 && Longitude != 0 && ts - tLastPositionTime > 120)
                        {
                            tLastPositionLatitude = Latitude;
                            tLastPositionLongitude = Longitude;
                            tLastPositionTime = ts;
                            tDistanceTotal = tDistanceTotal + distance;
                        }
                        // tSpeedMax is compared after unit conversion, so it holds values in the
                        // unit active on each tick.
                        if (gspeed > tSpeedMax)
                            tSpeedMax = gspeed;

                        // Units setting 1 labels in miles and multiplies altitude by 3.28084 with
                        // a ' suffix; any other value shows km and m unchanged.
                        if (GetAppContext().Properties.GetUnits() == 1)
                        {
                            if (lSpeed != null)
                                lSpeed.Text = Math.Round(gspeed, 2) + " miles/h";
                            if (lSpeedMax != null)
                                lSpeedMax.Text = Math.Round(tSpeedMax, 2) + " miles/h";
                            if (lDistance != null)
                                lDistance.Text = Math.Round(tDistanceTotal + distance, 2) + " miles";
                            if (lAltitude != null)
                                lAltitude.Text = Math.Round(altitude * 3.28084d, 2) + "'";
                        }
                        else
                        {
                            if (lSpeed != null)
                                lSpeed.Text = Math.Round(gspeed, 2) + " km/h";
                            if (lSpeedMax != null)
                                lSpeedMax.Text = Math.Round (tSpeedMax, 2) + " km/h";
                            if (lDistance != null)
                                lDistance.Text = Math.Round(tDistanceTotal + distance, 2) + " km";
                            if (lAltitude != null)
                                lAltitude.Text = Math.Round(altitude, 2) + " m";
                        }
                    }
                }
                // Duration uses the same truncated GetTime plus 1.2 seconds as the status text;
                // outside collection both are cleared.
                if (collect.Status == DSCollectStatus.COLLECTING)
                {
                    int timeS = (int)(GetTime(CDevice, DataSize) + 1.2);
                    if (lDuration != null)
                        lDuration.Text = DTCollectBroker.ToTimeFromSec(timeS);
                    UpdateCollectTextMessage(2, 1, 1, timeS, CDevice, collect, lText, null);
                }
                else
                {
                    if (lText != null)
                        lText.Text = "";
                    if (lDuration != null)
                        lDuration.Text = "--";
                }
            }
        }
        /// <summary>
        /// Clears every running value and the anchor, then shows the GPS and total-calorie widgets
        /// only when the device test is PhysicalActivity; a null CDevice hides them.
        /// </summary>
        public override async Task collect_DeviceChanged(object sender, EventArgs e)
        {
            await base.collect_DeviceChanged(sender, e);

            tPulseMax = 0d;
            tSpeedMax = 0;
            tCaloriesTotal = 0d;
            tLastPositionLatitude = 0d;
            tLastPositionLongitude = 0d;
            tDistanceTotal = 0d;
            tLastPositionTime = 0d;

            if (CDevice?.Test == DTTestType.PhysicalActivity)
            {
                if (lDistance != null)
                    lDistance.Visible = true;
                if (lSpeed != null)
                    lSpeed.Visible = true;
                if (lSpeedMax != null)
                    lSpeedMax.Visible = true;
                if (lCaloriesTotal != null)
                    lCaloriesTotal.Visible = true;
                if (lAltitude != null)
                    lAltitude.Visible = true;
            }
            else
            {
                if (lDistance != null)
                    lDistance.Visible = false;
                if (lSpeed != null)
                    lSpeed.Visible = false;
                if (lSpeedMax != null)
                    lSpeedMax.Visible = false;
                if (lCaloriesTotal != null)
                    lCaloriesTotal.Visible = false;
                if (lAltitude != null)
                    lAltitude.Visible = false;
            }
        }
        /// <summary>
        /// Clears the same running values as a device change but leaves widget visibility as it is.
        /// </summary>
        public override async Task collect_StatusChanged(object sender, EventArgs e)
        {
            await base.collect_StatusChanged(sender, e);

            tPulseMax = 0d;
            tSpeedMax = 0;
            tCaloriesTotal = 0d;
            tLastPositionLatitude = 0d;
            tLastPositionLongitude = 0d;
            tDistanceTotal = 0d;
            tLastPositionTime = 0d;
        }
        /// <summary>
        /// Replaces out-of-range patient values before calling the formula: weight outside 30..250
        /// becomes 80, age outside 10..100 becomes 35, and a training level beyond ±10 becomes 0.
        /// Returns 0 when the signal, patient info or measurement info is null.
        /// </summary>
        public static double GetEnergy(DTSignal signal, double HR)
        {
            if (signal == null || signal.patientinfo == null || signal.measurementinfo == null)
                return 0;
            double height = signal.patientinfo.height;
            double weight = signal.patientinfo.weight;
            double traininglevel = signal.patientinfo.traininglevel;
            int sex = signal.patientinfo.sex;
            int age = signal.patientinfo.age;
            int HRrest = signal.patientinfo.hr_rest;
            int HRmax = signal.patientinfo.hr_max;
            double VO2max = signal.patientinfo.vo2max;

            if (height < 100 || height > 250)
                height = 175;
            if (weight < 30 || weight > 250)
                weight = 80;
            if (age < 10 || age > 100)
                age = 35;
            if (traininglevel == 0)
                traininglevel = 0;
            if (traininglevel > 10)
                traininglevel = 0;
            if (traininglevel < -10)
                traininglevel = 0;
            // Weight is truncated to an integer here, so 72.9 kg is computed as 72.
            return GetEnergy(age, sex, traininglevel, (int)weight, HR);
        }
        /// <summary>
        /// Chooses one of four linear formulas in pulse and weight, by sex value 2 versus any other
        /// value and by training level up to 1 versus above, then clamps the result to 0..20. For
        /// sex 2, level 0, pulse 100 and 60 kg: -4.7 + 4.49 - 0.114 + 3.12 = 2.796.
        /// </summary>
        public static double GetEnergy(int age, int sex, double traininglevel, int weight, double HR)
        {
            double energy = 0;
            if (sex == 2)//female
            {
                if (traininglevel <= 1)//untrained
                {
                    energy = -4.7d + 0.0449d * HR - 0.0019d * weight + 0.00052 * HR * weight;
                }
                else //trained
                {
                    energy = -5.92d + 0.0577d * HR - 0.0167d * weight + 0.00052 * HR * weight;
                }
            }
            else//male
            {
                if (traininglevel <= 1)//untrained
                {
                    energy = 4.56d - 0.0265 * HR - 0.1506 * weight + 0.00189 * HR * weight;
                }
                else //trained
                {
                    energy = 3.56 - 0.0138 * HR - 0.1358 * weight + 0.00189 * HR * weight;
                }
            }
            // Low pulses can make the formula negative: an untrained male of 80 kg at pulse 60
            // gives 4.56 - 1.59 - 12.048 + 9.072 = -0.006, which becomes 0.
            if (energy < 0)
                energy = 0;
            if (energy > 20d)
                energy = 20d;
            return energy;
        }
    }
}
