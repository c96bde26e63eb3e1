/*
 * Adds optional telemonitoring and respiration channels to a signal. Which channels are added
 * depends on the channel settings in cs, the flags in collectOpt and the test type. Every channel
 * is built the same way. A new DTChannel takes its base settings from cs.SetCh for one set of
 * channel numbers (35–37, 36, 37 or 96). Its data type is then fixed and SetupChannelData is run
 * with the caller's chunk and buffer sizes. Category, display and axis fields follow, with the X
 * axis lined up with chPrimary. AddChannel finally stores it under a fixed name in sig and
 * channels, passing replaceIfExist through. Nothing is added unless both device and channels are
 * non-null.
 */
using System;

using Newtonsoft.Json;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Settings = Plugin.Settings.CrossSettings;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Dev;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.MVVM;
using GALRALIX.DT.Lib2.Collect;


namespace GALRALIX.DT.Lib2.Collect
{
  public partial class DTCollectQHW:DTCollectBase2
  {
    /// <summary>
    /// cs and chPrimary must be non-null once device and channels are: cs.IsCh is called at once,
    /// and every channel that gets built reads chPrimary.XStart. buffer_size (default 300) and
    /// data_chunk_size_sec (default 0) go unchanged into every SetupChannelData call.
    /// </summary>
    public static DTSignal SetChannels4(DTSignal sig, DTQHWDevice device, DTDOCollectOptQHW collectOpt, DSHashtableChannel channels, DTQHWChSettings cs, int replaceIfExist, DTChannel chPrimary, DTTestType test, int test1, DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, double buffer_size = 300, double data_chunk_size_sec = 0)
    {
      if (device != null && channels != null)
      {

        //-------------------------------
        #region Tele-monitoring

        if (cs.IsCh(new int[] { 35, 36, 37 }))
        {
          // The RR channel also needs a heart-rate calculation setting above zero and a test that
          // DTQHWChannelTools counts as telemonitoring.
          if (device != null && device.chHRCalc > 0 && DTQHWChannelTools.IsTelemonitoringTest(test, 0))
          {
            var ch = new DTChannel();
            if (cs.IsCh(new int[] { 35, 36, 37 }))
            {
              cs.SetCh(ch, new int[] { 35, 36, 37 });
              // RR intervals are stored as UInt16 whatever type SetCh set.
              ch.DataType = DSDataType.UInt16;
            }
            else
            {
              ch.frequency = 1;
              ch.group = 4;
              ch.DataType = DSDataType.UInt16;
            }
            SetupChannelData(ch, data_chunk_size_sec, buffer_size);
            ch.ch_cattype = DTChCatType.RR;
            ch.ch_type1 = 1;
            ch.hwremote_level = 1;
            ch.view_type = 1;
            // XStep is the time per sample, so 4 Hz gives 0.25; a frequency of 0 gives positive
            // infinity rather than an exception.
            ch.XStart = chPrimary.XStart;
            ch.XStep = 1.0 / ch.frequency;
            // Unlike the other channels, RR keeps its own X label and uses milliseconds for
            // values; the 300–2000 ms range equals 200 down to 30 beats per minute (60000 / 300 =
            // 200, 60000 / 2000 = 30).
            ch.XLabel = "nb";
            ch.VStart = 0;
            ch.VStep = 1;
            ch.VLabel = "ms";
            ch.Min = 300;
            ch.Max = 2000;
            // AddChannel's return value replaces ch, so later lines in the block see the channel
            // that was actually stored.
            ch = AddChannel(ch, "rr", sig, channels, replaceIfExist);
          }

        // Temperature depends only on the channel settings and chTemperature; unlike RR and
        // battery, it has no test-type condition.
        if (cs.IsCh(new int[] { 35, 36, 37 }) && collectOpt.chTemperature > 0)
        {
          var ch = new DTChannel();
          if (cs.IsCh(new int[] { 35, 36, 37 }))
          {
            cs.SetCh(ch, new int[] { 35, 36, 37 });
            // Converts whatever type SetCh gave into its signed form, so negative raw values are
            // kept.
            ch.DataType = DSConvert.GetDataTypeSigned(ch.DataType);
          }
          else
          {
            ch.frequency = 1;
            ch.group = 4;
            ch.DataType = DSDataType.Int16;
          }
          SetupChannelData(ch, data_chunk_size_sec, buffer_size);
          ch.ch_cattype = DTChCatType.Temperature;
          ch.ch_type1 = 2;
          ch.hwremote_level = 1;

          // Temperature is the only channel here that sets zoom_min.
          ch.zoom_min = 10;

          ch.XStart = chPrimary.XStart;
          ch.XStep = 1.0 / ch.frequency;
          ch.XLabel = chPrimary.XLabel;

          // The scale depends on the stored type: with Byte, raw 148 × 0.25 = 37.0 C; with any
          // other type, raw 370 × 0.1 = 37.0 C. Both give a 0–50 C range.
          if (ch.data_type == DSDataType.Byte)
          {
            ch.VStart = 0;
            ch.VStep = 0.25;
            ch.VLabel = "C";
            ch.Min = 0;
            ch.Max = 50;
          }
          else
          {
            ch.VStart = 0;
            ch.VStep = 0.1;
            ch.VLabel = "C";
            ch.Min = 0;
            ch.Max = 50;
          }

          ch = AddChannel(ch, "temperature", sig, channels, replaceIfExist);

        }

        // Battery needs its flag, a telemonitoring test and channels 35–37. It is always stored as
        // a Byte.
        if (collectOpt.chBattery > 0 &&
           DTQHWChannelTools.IsTelemonitoringTest(test, 0) &&
           cs.IsCh(new int[] { 35, 36, 37 }))
        {

          var ch = new DTChannel();
          cs.SetCh(ch, new int[] { 35, 36, 37 });
          ch.DataType = DSDataType.Byte;

          // Passes the extra values 0, 0, 100, 0, like the body position channel; the
          // accelerometer and GPS channels pass all zeros.
          SetupChannelData(ch, data_chunk_size_sec, buffer_size, 0, 0, 100, 0);
          ch.ch_cattype = DTChCatType.Battery;
          ch.ch_type1 = 1;
          ch.hwremote_level = 1;
          ch.view_type = 4;

          ch.XStart = chPrimary.XStart;
          ch.XStep = 1.0 / ch.frequency;
          ch.XLabel = chPrimary.XLabel;

          ch.VStart = 0;
          ch.VStep = 1;
          // A battery value is a whole percentage from 0 to 100.
          ch.VLabel = "%";
          ch.Min = 0;
          ch.Max = 100;

          ch = AddChannel(ch, "battery", sig, channels, replaceIfExist);

        }

        //body position detection
        if (collectOpt.chSleep > 0 &&
           DTQHWChannelTools.IsTelemonitoringTest(test, 0) &&
           cs.IsCh(new int[] { 37 }))
        {

          var ch = new DTChannel();
          if (cs.IsCh(new int[] { 37 }))
          {
            // Body position comes only from channel 37 and needs the chSleep flag; its values run
            // from 0 to 10 with no unit label.
            cs.SetCh(ch, new int[] { 37 });
            ch.DataType = DSDataType.Byte;
          }
          else
          {
            ch.frequency = 1;
            ch.group = 4;
            ch.DataType = DSDataType.Byte;
          }
          SetupChannelData(ch, data_chunk_size_sec, buffer_size, 0, 0, 100, 0);
          ch.ch_cattype = DTChCatType.BodyPosition;
          ch.ch_type1 = 2;
          ch.hwremote_level = 1;
          ch.view_type = 1;

          ch.XStart = chPrimary.XStart;
          ch.XStep = 1.0 / ch.frequency;
          ch.XLabel = chPrimary.XLabel;

          ch.VStart = 0;
          ch.VStep = 1;
          ch.VLabel = "";
          ch.Min = 0;
          ch.Max = 10;

          ch = AddChannel(ch, "body_position", sig, channels, replaceIfExist);

        }

        //accelerometer
        if (collectOpt.chAccelerometer > 0 &&
           DTQHWChannelTools.IsTelemonitoringTest(test, 0) &&
           cs.IsCh(new int[] { 36 }))
        {

          var ch = new DTChannel();
          // The accelerometer comes only from channel 36. Its settings type is made signed, and
          // values run from 0 to 256.
          cs.SetCh(ch, new int[] { 36 });
          ch.DataType = DSConvert.GetDataTypeSigned(ch.DataType);

          SetupChannelData(ch, data_chunk_size_sec, buffer_size, 0, 0, 0, 0);
          ch.ch_cattype = DTChCatType.Direction;
          ch.ch_type1 = 0;
          ch.hwremote_level = 1;
          ch.view_type = 3;

          ch.XStart = chPrimary.XStart;
          ch.XStep = 1.0 / ch.frequency;
          ch.XLabel = chPrimary.XLabel;

          ch.VStart = 0;
          ch.VStep = 1;
          ch.VLabel = "";
          ch.Min = 0;
          ch.Max = 256;

          ch = AddChannel(ch, "accelerometer", sig, channels, replaceIfExist);

        }

        //gps long
        if (collectOpt.chGPS > 0 &&
           DTQHWChannelTools.IsTelemonitoringTest(test, 0) &&
           cs.IsCh(new int[] { 36 }))
        {

          var ch = new DTChannel();
          cs.SetCh(ch, new int[] { 36 });
          // GPS coordinates are stored as Int32 scaled by 1e-07 degrees per step. Raw 123456789
          // reads as 12.3456789. The Int32 limit of about 2147483647 allows roughly ±214.7
          // degrees, which covers ±180.
          ch.DataType = DSDataType.Int32;

          SetupChannelData(ch, data_chunk_size_sec, buffer_size, 0, 0, 0, 0);
          // Both GPS channels share the GPSLocation category. They differ only by ch_type1 (2 for
          // longitude, 1 for latitude) and by their labels and names.
          ch.ch_cattype = DTChCatType.GPSLocation;
          ch.ch_type1 = 2;
          ch.hwremote_level = 1;
          ch.view_type = 3;

          ch.XStart = chPrimary.XStart;
          ch.XStep = 1.0 / ch.frequency;
          ch.XLabel = chPrimary.XLabel;

          ch.VStart = 0;
          ch.VStep = 1e-07;
          ch.VLabel = "Lon";
          ch.Min = -180;
          ch.Max = 180;

          ch = AddChannel(ch, "gps_longitude", sig, channels, replaceIfExist);

        }

        //gps lat
        if (collectOpt.chGPS > 0 &&
           DTQHWChannelTools.IsTelemonitoringTest(test, 0) &&
           cs.IsCh(new int[] { 36 }))
        {

          var ch = new DTChannel();
          cs.SetCh(ch, new int[] { 36 });
          ch.DataType = DSDataType.Int32;

          SetupChannelData(ch, data_chunk_size_sec, buffer_size, 0, 0, 0, 0);
          ch.ch_cattype = DTChCatType.GPSLocation;
          ch.ch_type1 = 1;
          ch.hwremote_level = 1;
          ch.view_type = 3;

          ch.XStart = chPrimary.XStart;
          ch.XStep = 1.0 / ch.frequency;
          ch.XLabel = chPrimary.XLabel;

          ch.VStart = 0;
          ch.VStep = 1e-07;
          ch.VLabel = "Lat";
          ch.Min = -180;
          ch.Max = 180;

          ch = AddChannel(ch, "gps_latitude", sig, channels, replaceIfExist);
        }
        }

          #endregion Tele-monitoring

          //-------------------------------
          #region Respirations

          if (cs.IsCh(new int[] { 96 }))
        {

          //resp
          if (!cs.IsCh(new int[] { 25, 26, 27, 28, 29, 30, 114, 115, 116, 117 }))
          {

            // The respiration channels need channel 96 and none of the listed channel numbers.
            // Each of the three variants is added only when its name is not yet in channels, so an
            // existing one stays even if replaceIfExist would allow replacing it.
            if (collectOpt.chResp > 0)
            {
              if (channels?["respiration_temp"] == null)
              {
                var ch = new DTChannel();
                cs.SetCh(ch, new int[] { 96 });

                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.RespirationFlow;
                // ch_type1 tells the variants apart: 0x10 temperature, 0x12 impedance, 0x11
                // pressure. The same codes are matched against chRespType below.
                ch.ch_type1 = 0x10;
                ch.hwremote_level = 1;
                ch.view_type = 5;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                // Applies the shared respiration settings from DTQHWChannelTools after the X axis
                // is set; both effort belts call it too.
                DTQHWChannelTools.SetChBitResp(ch);

                ch = AddChannel(ch, "respiration_temp", sig, channels, replaceIfExist);

                //respiration
                if (channels != null && collectOpt.chRespType == 0x10)
                {
                  // The variant whose code equals chRespType is also stored under "respiration" as
                  // the same object. For example, chRespType 0x12 points "respiration" at the
                  // impedance channel; a value matching none leaves that key unset.
                  channels["respiration"] = ch;
                }

              }
            }

            if (collectOpt.chResp > 0)
            {
              if (channels?["respiration_impedance"] == null)
              {
                var ch = new DTChannel();
                cs.SetCh(ch, new int[] { 96 });

                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.RespirationFlow;
                ch.ch_type1 = 0x12;
                ch.hwremote_level = 1;
                ch.view_type = 5;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                DTQHWChannelTools.SetChBitResp(ch);
                ch = AddChannel(ch, "respiration_impedance", sig, channels, replaceIfExist);

                if (channels != null && collectOpt.chRespType == 0x12)
                {
                  channels["respiration"] = ch;
                }

              }
            }

            if (collectOpt.chResp > 0)
            {
              if (channels?["respiration_pressure"] == null)
              {
                var ch = new DTChannel();
                cs.SetCh(ch, new int[] { 96 });

                SetupChannelData(ch, data_chunk_size_sec, buffer_size);
                ch.ch_cattype = DTChCatType.RespirationFlow;
                ch.ch_type1 = 0x11;
                ch.hwremote_level = 1;
                ch.view_type = 5;

                ch.XStart = chPrimary.XStart;
                ch.XStep = 1.0 / ch.frequency;
                ch.XLabel = chPrimary.XLabel;

                DTQHWChannelTools.SetChBitResp(ch);
                ch = AddChannel(ch, "respiration_pressure", sig, channels, replaceIfExist);

                if (channels != null && collectOpt.chRespType == 0x11)
                {
                  channels["respiration"] = ch;
                }

              }
            }

          }
            //effort
          if (collectOpt.chSleep > 0 &&
             (test == DTTestType.VitalSign || test == DTTestType.Sleep))
          {

            // The effort belts need chSleep and a VitalSign or Sleep test. They sit outside the
            // exclusion list and have no name check, so replaceIfExist alone decides what happens
            // to an existing entry.
            var ch = new DTChannel();
            cs.SetCh(ch, new int[] { 96 });

            SetupChannelData(ch, data_chunk_size_sec, buffer_size);
            ch.ch_cattype = DTChCatType.Effort;
            // ch_type1 2 and 3 are the only differences between the first and second belt besides
            // their names.
            ch.ch_type1 = 2;//belt1
            ch.hwremote_level = 1;
            ch.view_type = 5;

            ch.XStart = chPrimary.XStart;
            ch.XStep = 1.0 / ch.frequency;
            ch.XLabel = chPrimary.XLabel;

            DTQHWChannelTools.SetChBitResp(ch);
            ch = AddChannel(ch, "respiration_effort_belt", sig, channels, replaceIfExist);

          }

          //effort 2
          if (collectOpt.chSleep > 0 &&
             (test == DTTestType.VitalSign || test == DTTestType.Sleep))
          {

            var ch = new DTChannel();
            cs.SetCh(ch, new int[] { 96 });

            SetupChannelData(ch, data_chunk_size_sec, buffer_size);
            ch.ch_cattype = DTChCatType.Effort;
            ch.ch_type1 = 3;//belt2
            ch.hwremote_level = 1;
            ch.view_type = 5;

            ch.XStart = chPrimary.XStart;
            ch.XStep = 1.0 / ch.frequency;
            ch.XLabel = chPrimary.XLabel;

            DTQHWChannelTools.SetChBitResp(ch);
            ch = AddChannel(ch, "respiration_effort_belt2", sig, channels, replaceIfExist);

          }

        }

       #endregion

      }//if (channels != null)

      // Returns the sig that was passed in; channels are added to it through AddChannel. When
      // device or channels is null, sig comes back unchanged.
      return sig;
    }

  }

}
