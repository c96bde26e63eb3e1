/*
 * Builds an empty DTSignal for a bike-style recording. It fills patient, measurement and signal
 * info from the arguments, the collect options and a parameter table, then sizes and labels one or
 * two channels for cadence and power. SetSFC is the only method here with real work. DoCollect,
 * SetSpeed and SetResistance return null or -1 and are virtual, so subclasses can replace them.
 * SetSFC also resets the inherited DataSize counter, so call it before samples are added to the
 * returned signal.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.BLL;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib2.Measure;
using GALRALIX.DT.Lib1.BLL.Signal.View;
using GALRALIX.DT.Lib1.BLL.Signal;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Bike collector base on DTCollectBase2 that adds signal setup and speed and resistance hooks;
    /// its own DoCollect collects nothing.
    /// </summary>
    public class DTBikeCollectBase : DTCollectBase2
    {
        public DTBikeCollectBase(GALRALIX.Lib.Ctrl.IDSContext c)
            : base(c)
        {
        }
        public DTBikeCollectBase(GALRALIX.Lib.Ctrl.IDSContext c,  DTHWConnect conn1, DTDOCollectOptBase co)
            : base(c, conn1, co)
        {
        }

        /// <summary>
        /// Returns a new signal on each call, and status is not read. frequency sets both the
        /// buffer length and XStep, so a frequency of 0 gives an XStep of infinity.
        /// </summary>
        public virtual DTSignal SetSFC(int status, double frequency, int channels, DSDataType data_type,
            DTTestType test, int test1, int test2,
            DSHashtable param, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
        {
            ///初始化数据
            DTSignal sig = null;
            if(sig == null)
            {
                sig = new DTSignal();
            }

            // Passed-in info objects are used as they are, so the fields written below change the
            // caller's objects. Null arguments are replaced with fresh empty ones.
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

            if(sig.signalinfo == null)
            {
                sig.signalinfo = new DTSignalInfo();
            }

            // The serial number is always cleared. hw and hw1 come from the collect options only
            // when options exist; otherwise they keep whatever the passed measurementinfo held.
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

            // The test ids are stored on both the measurement info and the signal itself, so
            // either can be read later.
            sig.test = test;
            sig.test1 = test1;
            sig.test2 = test2;

            // One timestamp is taken and shared by the signal and the measurement info, so both
            // report the same creation time.
            sig.signalinfo.date = (DSDateTime)DateTime.Now;
            sig.signalinfo.datetime_mode = 1;

            sig.measurementinfo.date = sig.signalinfo.date;
            sig.measurementinfo.datetime_mode = 1;

            // Each key is copied only when its text is non-empty. A missing key, a null value or
            // an empty string leaves the existing field untouched.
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

            // Resets the inherited DataSize counter for the new recording.
            this.DataSize = 0;

            // channels selects the layout: 3 gives two channels (cadence then power), 2 gives one
            // power channel, and any other value gives one cadence channel. Each buffer holds five
            // minutes of samples; for example, 4 Hz gives 4*5*60 = 1200.
            if (channels == 3)
            {
                sig.InitChannels(2);
                sig.GetChannel(0).initDataWithBuffer(frequency * 5 * 60, 0);
                sig.GetChannel(1).initDataWithBuffer(frequency * 5 * 60, 0);
            }
            else
            {
                sig.InitChannels(1);
                sig.GetChannel(0).initDataWithBuffer(frequency * 5 * 60, 0);
            }


            // Channel 0 is first set up as cadence in rpm with a range of 0 to 200. The block
            // below overwrites this for the power-only layout.
            sig.GetChannel(0).frequency = frequency;
            sig.GetChannel(0).XStart = 0;
            sig.GetChannel(0).VStart = 0;

            sig.GetChannel(0).ch_cattype = DTChCatType.Cadence;
            sig.GetChannel(0).ch_type1 = 1;

            sig.GetChannel(0).VStep = 1;
            sig.GetChannel(0).Min = 0;
            sig.GetChannel(0).Max = 200;
            sig.GetChannel(0).XLabel = "s";
            sig.GetChannel(0).VLabel = "rpm";

            // With channels == 2, the single channel becomes power in watts with a range of 0 to
            // 1024.
            if (channels == 2)
            {
                sig.GetChannel(0).ch_cattype = DTChCatType.Power;
                sig.GetChannel(0).XLabel = "s";
                sig.GetChannel(0).VLabel = "w";
                sig.GetChannel(0).VStep = 1;
                sig.GetChannel(0).Min = 0;
                sig.GetChannel(0).Max = 1024;
                sig.GetChannel(0).VStart = 0;
            }

            sig.GetChannel(0).DataType = data_type;
            // XStep is the number of seconds between samples; for example, 4 Hz gives 0.25 s.
            sig.GetChannel(0).XStep = 1.0 / sig.GetChannel(0).frequency;


            // The second channel exists only in the three-value layout. It is always power and
            // copies channel 0's frequency and step.
            if (channels == 3)
            {
                sig.GetChannel(1).frequency = sig.GetChannel(0).frequency;
                sig.GetChannel(1).XStart = 0;
                sig.GetChannel(1).ch_cattype = DTChCatType.Power;
                sig.GetChannel(1).VStep = 1;
                sig.GetChannel(1).Min = 0;
                sig.GetChannel(1).Max = 1024;
                sig.GetChannel(1).VStart = 0;
                sig.GetChannel(1).DataType = data_type;
                sig.GetChannel(1).XStep = 1.0 / sig.GetChannel(0).frequency;

                sig.GetChannel(1).XLabel = "s";
                sig.GetChannel(1).VLabel = "w";
            }

            return sig;
        }

        /// <summary>
        /// This base returns null without collecting; subclasses that collect override it.
        /// </summary>
        public override async Task<DTHWCollectDeviceArrayList> DoCollect()
        {
            return null;
        }

        /// <summary>
        /// Returns -1 and does nothing here; it is virtual so a device-specific subclass can apply
        /// a speed.
        /// </summary>
        public virtual int SetSpeed(double s)
        {
            return -1;
        }

        /// <summary>
        /// Returns -1 and does nothing here; it is virtual so a device-specific subclass can apply
        /// a resistance.
        /// </summary>
        public virtual int SetResistance(double r)
        {
            return -1;
        }
    }
}
