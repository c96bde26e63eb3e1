/*
 * Builds a signal record carrying stimulator channels and holds flash settings in public fields.
 * SetPhotic only stores cycle type, rate, intensity and flash duration. SetSFC attaches the given
 * patient and measurement info to a new DTSignal and copies device types from collectOpt. It
 * stamps one shared timestamp and takes selected text entries from param. For channel group 1 it
 * registers three byte-typed stimulator channels through DTCollectQHW. It also resets DataSize to
 * zero on each call.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.HW;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTPhoticCollectBase : DTCollectBase2
    {
        #region [Property]

        public int cycle_type;
        public double frequency_rate;
        public int intensity;
        public int flash_duration;
        public int stimulator_type = 2;
        
        #endregion

        #region [초기화]

        public DTPhoticCollectBase(IDSContext c)
            : base(c)
        {
        }

        public DTPhoticCollectBase(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co)
            : base(c, conn1, co)
        {
        }

        /// <summary>
        /// Only assigns the four public fields. Intensity and flash duration default to 200 when
        /// the caller omits them.
        /// </summary>
        public virtual void SetPhotic(int cycle_type1, double frequency_rate1, int intensity1 = 200, int flash_duration1 = 200)
        {
            cycle_type = cycle_type1;
            frequency_rate = frequency_rate1;
            intensity = intensity1;
            flash_duration = flash_duration1;
        }

        #endregion

        #region [SFC]

        /// <summary>
        /// Returns a new signal on each call. A non-null patientinfo or measurementinfo is attached
        /// to the signal by reference, so the fields set below also change the caller's
        /// measurementinfo object. A null argument is replaced with a fresh instance.
        /// </summary>
        public virtual DTSignal SetSFC(int status, double frequency, int channel_group, DTTestType test, int test1, int test2, DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
        {
            // ad_max and min give the 0 to 300 range passed to SetupChannelData for every
            // stimulator channel below.
            double ad_max = 300;
            double min = 0;
            int timerindex = 0;
            DSHashtableChannel hashCh = new DSHashtableChannel();
            DTSignal sig = null;

            if (sig == null)
            {
                sig = new DTSignal();
            }
            if (patientinfo != null)
            {
                sig.patientinfo = patientinfo;
            }
            if (sig.patientinfo == null)
            {
                sig.patientinfo = new DTPatientInfo();
            }

            if (measurementinfo != null)
            {
                sig.measurementinfo = measurementinfo;
            }
            if (sig.measurementinfo == null)
            {
                sig.measurementinfo = new DTMeasurementInfo();
            }
            if (sig.signalinfo == null)
            {
                sig.signalinfo = new DTSignalInfo();
            }

            // hw_sn is cleared on every call. hw and hw1 keep their incoming values when
            // collectOpt is null.
            sig.measurementinfo.hw_sn = "";
            if (this.collectOpt != null)
            {
                sig.measurementinfo.hw = this.collectOpt.DeviceType;
                sig.measurementinfo.hw1 = this.collectOpt.DeviceType1;
            }
            sig.measurementinfo.IsNew = true;
            sig.measurementinfo.test = test;
            sig.measurementinfo.test1 = test1;
            sig.measurementinfo.test2 = test2;
            sig.test = test;
            sig.test1 = test1;
            sig.test2 = test2;

            // Both info objects take the same DateTime.Now reading, so their dates match exactly.
            sig.signalinfo.date = DateTime.Now;
            sig.signalinfo.datetime_mode = 1;
            sig.measurementinfo.date = sig.signalinfo.date;
            sig.measurementinfo.datetime_mode = 1;

            // An entry overwrites its field only when its value is non-null and non-empty. A
            // missing or empty entry leaves the text that came in with measurementinfo.
            if (param != null)
            {
                if ((param["patientcondition"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.patientcondition = param["patientcondition"]?.ToString() ?? "";
                }
                if ((param["patientcondition1"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.patientcondition1 = param["patientcondition1"]?.ToString() ?? "";
                }
                if ((param["whenisdone"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.whenisdone = param["whenisdone"]?.ToString() ?? "";
                }
                if ((param["medicaments"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.medicaments = param["medicaments"]?.ToString() ?? "";
                }
                if ((param["symptoms"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.symptoms = param["symptoms"]?.ToString() ?? "";
                }
                if ((param["collectoptions"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.collectoptions = param["collectoptions"]?.ToString() ?? "";
                }
                if ((param["hwoptions"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.hwoptions = param["hwoptions"]?.ToString() ?? "";
                }
                if ((param["testprocedure"]?.ToString() ?? "") != "")
                {
                    sig.measurementinfo.testprocedure = param["testprocedure"]?.ToString() ?? "";
                }
            }

            // DataSize is reset to zero on every call, including calls that add no channels.
            this.DataSize = 0;

            // Any other channel_group returns the signal with patient, measurement and signal info
            // filled in but no channels.
            if (channel_group == 1) //광자극
            {
                DTChannel ch1 = new DTChannel();
                ch1.frequency = frequency;
                ch1.group = 1;
                ch1.DataType = DSDataType.Byte;

                ch1.ch_cattype = DTChCatType.Stimulator;
                ch1.ch_type1 = 2;
                DTCollectQHW.SetupChannelData(ch1, min, ad_max, 0, 0, 0, 0, 1, 1);

                ch1.hwremote_level = 2;
                ch1.XStart = 0;
                // The sample step in seconds is the reciprocal of the rate. For example, frequency
                // 500 gives 0.002 s. frequency must be nonzero for the step to be finite.
                ch1.XStep = 1D / ch1.frequency;
                ch1.XLabel = "s";

                ch1.VStart = 0;
                ch1.VStep = 1;
                ch1.VLabel = "";

                ch1.Min = 0;
                ch1.Max = 20;

                ch1.view_type = 3;

                // ch1 takes whatever AddChannel returns. All three channels share the same signal,
                // hashCh and timer index 0.
                ch1 = DTCollectQHW.AddChannel(ch1, "stimulation_type", sig, hashCh, timerindex);

                // A new DTChannel is created here so the channel just added is not altered by the
                // assignments that follow.
                ch1 = new DTChannel();
                ch1.frequency = frequency;
                ch1.group = 1;
                ch1.DataType = DSDataType.Byte;

                ch1.ch_cattype = DTChCatType.Stimulator;
                // This channel differs from the first only in ch_type1 3, its "Hz" label, a Max of
                // 60 and its name.
                ch1.ch_type1 = 3;
                DTCollectQHW.SetupChannelData(ch1, min, ad_max, 0, 0, 0, 0, 1, 1);

                ch1.hwremote_level = 2;
                ch1.XStart = 0;
                ch1.XStep = 1D / ch1.frequency;
                ch1.XLabel = "s";
                ch1.VStart = 0;
                ch1.VStep = 1;
                ch1.VLabel = "Hz";
                ch1.Min = 0;
                ch1.Max = 60;
                ch1.view_type = 3;

                ch1 = DTCollectQHW.AddChannel(ch1, "stimulation_frequency", sig, hashCh, timerindex);

                ch1 = new DTChannel();
                ch1.frequency = frequency;
                ch1.group = 1;
                ch1.DataType = DSDataType.Byte;

                ch1.ch_cattype = DTChCatType.Stimulator;
                // The third channel matches the first except for ch_type1 4, a Max of 100 and the
                // name stimulation_intensity.
                ch1.ch_type1 = 4;
                DTCollectQHW.SetupChannelData(ch1, min, ad_max, 0, 0, 0, 0, 1, 1);

                ch1.hwremote_level = 2;
                ch1.XStart = 0;
                ch1.XStep = 1D / ch1.frequency;
                ch1.XLabel = "s";
                ch1.VStart = 0;
                ch1.VStep = 1;
                ch1.VLabel = "";
                ch1.Min = 0;
                ch1.Max = 100;
                ch1.view_type = 3;

                ch1 = DTCollectQHW.AddChannel(ch1, "stimulation_intensity", sig, hashCh, timerindex);
            }

            return sig;
        }

        #endregion

        #region [Collect]

        public override async Task<DTHWCollectDeviceArrayList> DoCollect()
        {
            return null;
        }
        #endregion
        
    }
}
