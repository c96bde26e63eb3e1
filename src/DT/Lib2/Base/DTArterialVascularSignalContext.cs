/*
 * Specializes the HRV signal context for arterial-vascular measurements. Opening a file succeeds
 * only when the loaded measurement has that test type. The result getters pass this context to the
 * DTRpBeatToBeat object found through GetMivoNexObject, and return null when no such object is
 * registered. GetCombineSignal builds one signal from a multi-signal measurement in one of two
 * ways. It either copies the channels of a single ANS or TrainingAssessment signal and reads the
 * phase timings from its test procedure, or it appends the HRVStressTest, DeepBreathing, Valsalva
 * and Standing signals end to end through CombineSignals. In both cases the phase start times and
 * durations are written into the collect options of a copied measurement info.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GALRALIX.Lib;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.Proc;
using GALRALIX.AppFW.Ctrl.BT;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Proc.ResultProcess;

namespace GALRALIX.DT.Lib2.Base
{
    public class DTArterialVascularSignalContext : DTHRVSignalContext
    {
        public DTArterialVascularSignalContext(IDSContext c)
            : base(c)
        {
        }

		public DTArterialVascularSignalContext(IDSContext c, DTMeasurement s, int index = 0)
            : base(c, s, index)
        {
	    }

        /// <summary>
        /// Clears the result status before the base class loads the file. A negative base error is
        /// returned unchanged. A measurement of any other test type yields
        /// NotAppropriateMeasurement even though the base load succeeded.
        /// </summary>
        public async override Task<int> OpenMeasurement(IDSStorageFile file)
        {
            if (Results != null)
            {
                Results.status = 0;
            }
            int result = await base.OpenMeasurement(file);
            if (result < 0)
            {
                return result;
            }

            if (Measurement.test != DTTestType.ArterialVascular)
            {
                return (int)DTContextError.NotAppropriateMeasurement;
            }
            return (int)DTContextError.OK;
        }

        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.ArterialVascular;
        }

        /// <summary>
        /// The DTRpBeatToBeat object is looked up twice, once for the null check and once for the
        /// call. A registered object that is not a DTRpBeatToBeatBase makes the cast throw.
        /// </summary>
        public async override Task<DTDOPWVResult> GetPWVResultsProcess(IDSContext scx)
        {
            if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null)
            {
                return null;
            }
            else
            {
                return await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetPWVResultsProcess(this);
            }
        }


        /// <summary>
        /// mode is passed through unchanged to the beat-to-beat object together with this context.
        /// </summary>
        public async override Task<DTDOBeatToBeatResultBase> GetBeatToBeatResultsProcess(IDSContext scx, int mode)
        {
            if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null)
            {
                return null;
            }
            else
            {
                return await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetBeatToBeatResultsProcess(this, mode);
            }
        }

        /// <summary>
        /// Declared virtual here rather than overridden, so subclasses can replace how
        /// arterial-vascular results are obtained; the lookup and null handling match the other
        /// getters.
        /// </summary>
        public async virtual Task<DTDOArterialVascularResult> GetArterialVascularResultsProcess(IDSContext scx, int mode)
        {
            if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null)
            {
                return null;
            }
            else
            {
                return await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetArterialVascularResultsProcess(this, mode);
            }
        }

        /// <summary>
        /// Returns null for a null or empty measurement. With a single signal whose test is neither
        /// ANS nor TrainingAssessment, it returns that signal as is. chType and chType1 filter
        /// channels only in the CombineSignals branch, since the ANS branch copies every channel.
        /// The result is also null when none of the six test types is found.
        /// </summary>
        public static DTSignal GetCombineSignal(DTMeasurement measurement, DTChCatType chType = DTChCatType.M1, int chType1 = -1)
        {
            if (measurement == null || measurement.Size <= 0)
            {
                return null;
            }
            if (measurement.Size <= 1 && measurement.test != DTTestType.ANS
                && measurement.test != DTTestType.TrainingAssessment)
            {
                return measurement.GetSignal(0);
            }
            // collectoptions is parsed as key=value pairs joined by '&'. Only three of its keys
            // are carried over, and only when they are non-empty, so every other option is left
            // out of the combined signal.
            DSHashtable stms = DSHashtable.FromString(measurement.measurementinfo.collectoptions, "&", "=");
            DSHashtable stms1 = new DSHashtable();
            if (stms != null)
            {
                if ((stms["blood_pressure"]?.ToString() ?? "") != "")
                {
                    stms1["blood_pressure"] = stms["blood_pressure"];
                }
                if ((stms["supine_position"]?.ToString() ?? "") != "")
                {
                    stms1["supine_position"] = stms["supine_position"];
                }
                if ((stms["ab_tilt_table"]?.ToString() ?? "") != "")
                {
                    stms1["ab_tilt_table"] = stms["ab_tilt_table"];
                }
                // ab_resting is added only when the source options parsed. Otherwise stms1 holds
                // just the phase timings.
                stms1["ab_resting"] = "1";
            }

            // tmp is the running end of the combined signal, the first channel's sample count
            // times its XStep, and tmp1 keeps the previous end. Each phase's duration is the
            // difference, e.g. 300 samples at XStep 1 give RestingRight 0 and 300, then 60 more
            // DeepBreathing samples give Respiratory 300 and 60.
            double tmp = 0;
            double tmp1 = 0;

            DTSignal sig = null;
            // ANS is tried first and TrainingAssessment only when ANS is absent. When either
            // exists, the separate per-test signals are ignored entirely.
            int index = measurement.GetSignalIndexByTest(DTTestType.ANS, 0);
            if (index < 0)
            {
                index = measurement.GetSignalIndexByTest(DTTestType.TrainingAssessment, 0);
            }
            if (index >= 0)
            {
                DTSignal signal = measurement[index];
                IDTTestProcedure procedure = DTRpANSBase.GetTestProcedure(signal);
                // The new signal shares the source's patient and measurement info objects, while
                // signalinfo gets its own copy through DoCopy.
                sig = new DTSignal();
                sig.patientinfo = signal.patientinfo;
                sig.measurementinfo = signal.measurementinfo;
                sig.signalinfo = new DTSignalInfo();
                sig.signalinfo.DoCopy(signal.signalinfo, true);
                for (int j = 0; j < signal?.Size; j++)
                {
                    sig.AddChannel(signal[j], false);
                }

                // Items without a positive ADuration or with an empty Code are skipped. Each
                // remaining item is matched against a numeric code or a name, and a later item for
                // the same phase overwrites an earlier one's timing.
                IList<IDTTestProcedure> procedures = procedure?.GetItems();
                for (int j = 0; procedures != null && j < procedures?.Count; j++)
                {
                    IDTTestProcedure ps = procedures[j];
                    if (ps != null && ps.ADuration > 0 && ps.Code != "")
                    {
                        if (ps.Code == 3.ToString() || (ps.Code) == "Resting" || (ps.Code) == "HRVResting")
                        {
                            stms1["RestingRight_StartTime"] = ps.AStartTime;
                            stms1["RestingRight_PTime"] = ps.ADuration;
                        }
                        if (ps.Code == 17.ToString() || ps.Code == "DeepBreathing")
                        {
                            stms1["Respiratory_StartTime"] = ps.AStartTime;
                            stms1["Respiratory_PTime"] = ps.ADuration;
                        }
                        if (ps.Code == 16.ToString() || ps.Code == "Valsalva")
                        {
                            stms1["Valsalva_StartTime"] = ps.AStartTime;
                            stms1["Valsalva_PTime"] = ps.ADuration;
                        }
                        if (ps.Code == 23.ToString() || ps.Code == "Standing" || ps.Code == "Tilt")
                        {
                            stms1["Standing_StartTime"] = ps.AStartTime;
                            stms1["Standing_PTime"] = ps.ADuration;
                        }
                        if (ps.Code == 28.ToString() || ps.Code == "AnaerobicAlactic" || ps.Code == "Squats15")
                        {
                            stms1["AnaerobicAlactic_StartTime"] = ps.AStartTime;
                            stms1["AnaerobicAlactic_PTime"] = ps.ADuration;
                        }
                        if (ps.Code == 29.ToString() || ps.Code == "AnaerobicLactic" || ps.Code == "Squats40")
                        {
                            stms1["AnaerobicLactic_StartTime"] = ps.AStartTime;
                            stms1["AnaerobicLactic_PTime"] = ps.ADuration;
                        }
                    }
                }
            }
            else
            {
                index = measurement.GetSignalIndexByTest(DTTestType.HRVStressTest, 0);
                if (index >= 0)
                {
                    // The first signal found makes CombineSignals create the combined signal, and
                    // each later one appends its matching channels after the samples already
                    // there.
                    sig = CombineSignals(sig, measurement[index], chType, chType1, true);
                    // RestingRight always starts at 0 because tmp has not been advanced before
                    // this first phase.
                    stms1["RestingRight_StartTime"] = tmp;
                    tmp1 = tmp;
                    // If the combined signal has no first channel, tmp stays unchanged and the
                    // phase gets a duration of 0.
                    if (sig != null && sig.Size > 0 && sig.Channels[0] != null)
                    {
                        tmp = sig.Channels[0].Size * sig.Channels[0].XStep;
                    }
                    stms1["RestingRight_PTime"] = (tmp - tmp1);
                }

                // A phase whose signal is absent writes no keys, and the next phase found starts
                // where the previous one ended.
                index = measurement.GetSignalIndexByTest(DTTestType.DeepBreathing, 0);
                if (index >= 0)
                {
                    sig = CombineSignals(sig, measurement[index], chType, chType1, true);
                    stms1["Respiratory_StartTime"] = tmp;
                    tmp1 = tmp;
                    if (sig != null && sig.Size > 0 && sig.Channels[0] != null)
                    {
                        tmp = sig.Channels[0].Size * sig.Channels[0].XStep;
                    }
                    stms1["Respiratory_PTime"] = (tmp - tmp1);
                }

                index = measurement.GetSignalIndexByTest(DTTestType.Valsalva, 0);
                if (index >= 0)
                {
                    sig = CombineSignals(sig, measurement[index], chType, chType1, true);
                    stms1["Valsalva_StartTime"] = tmp;
                    tmp1 = tmp;
                    if (sig != null && sig.Size > 0 && sig.Channels[0] != null)
                    {
                        tmp = sig.Channels[0].Size * sig.Channels[0].XStep;
                    }
                    stms1["Valsalva_PTime"] = (tmp - tmp1);
                }

                index = measurement.GetSignalIndexByTest(DTTestType.Standing, 0);
                if (index >= 0)
                {
                    sig = CombineSignals(sig, measurement[index], chType, chType1, true);
                    stms1["Standing_StartTime"] = tmp;
                    tmp1 = tmp;
                    if (sig != null && sig.Size > 0 && sig.Channels[0] != null)
                    {
                        tmp = sig.Channels[0].Size * sig.Channels[0].XStep;
                    }
                    stms1["Standing_PTime"] = (tmp - tmp1);
                }
            }

            if (sig != null && sig.measurementinfo != null && stms1 != null)
            {
                // The measurement info is copied before retagging and before the timings are
                // written, so the source signal's info object shared with the measurement is not
                // changed.
                var old = sig.measurementinfo;
                sig.measurementinfo = new GALRALIX.DT.Lib1.DO.Signal.DTMeasurementInfo();
                sig.measurementinfo.DoCopy(old, true);
                // Only ANS, TrainingAssessment and HRVStressTest tags are changed to
                // ArterialVascular, with test1 set to 6. An info with any other test keeps its tag
                // but still receives the new collect options.
                if (sig.measurementinfo.test == DTTestType.ANS || sig.measurementinfo.test == DTTestType.TrainingAssessment
                    || sig.measurementinfo.test == DTTestType.HRVStressTest)
                {
                    sig.measurementinfo.test = DTTestType.ArterialVascular;
                    sig.measurementinfo.test1 = 6;
                    sig.test = sig.measurementinfo.test;
                    sig.test1 = sig.measurementinfo.test1;
                }
                // Writes the kept options and the phase timings back with the same '&' and '='
                // separators that the parse used.
                sig.measurementinfo.collectoptions = stms1.ToString("&", "=");
            }
            return sig;
        }


        /// <summary>
        /// Appends the samples of sig1's channels to the channels of sig that have the same
        /// ch_cattype and ch_type1. A null or empty sig1 returns sig unchanged. A null sig becomes
        /// a new signal that shares sig1's patient and measurement info. sig is changed in place
        /// and also returned.
        /// </summary>
        public static DTSignal CombineSignals(DTSignal sig, DTSignal sig1, DTChCatType chType, int chType1, bool addChannelIfNotExist)
        {
            if (sig1 == null || sig1.Size <= 0)
            {
                return sig;
            }
            if (sig == null)
            {
                sig = new DTSignal();
                sig.patientinfo = sig1.patientinfo;
                sig.measurementinfo = sig1.measurementinfo;
                sig.signalinfo = new DTSignalInfo();
                sig.signalinfo.DoCopy(sig1.signalinfo, true);
            }

            for (int i = 0; i < sig1.Size; i++)
            {
                DTChannel ch1 = sig1.GetChannel(i);
                if (ch1 != null)
                {
                    // A negative chType accepts every category and a negative chType1 accepts
                    // every subtype. Otherwise the channel must match exactly.
                    if ((int)chType < 0 || chType == ch1.ch_cattype)
                    {
                        if (chType1 < 0 || chType1 == ch1.ch_type1)
                        {
                            if (chType == DTChCatType.M2 && ch1.ch_cattype != DTChCatType.ECG && ch1.ch_cattype != DTChCatType.PL
                                 && ch1.ch_cattype != DTChCatType.RR && ch1.ch_cattype != DTChCatType.RR1 && ch1.ch_cattype != DTChCatType.BloodPressure
                                 && ch1.ch_cattype != DTChCatType.SPO2
                               )
                            {
                                continue;
                            }

                            DTChannel ch = null;
                            int chIndex = -1;
                            // Only the first channel of sig that has the same category and subtype
                            // receives the samples.
                            for (int j = 0; j < sig.Size; j++)
                            {
                                ch = sig.GetChannel(j);
                                if (ch != null && ch.ch_cattype == ch1.ch_cattype && ch.ch_type1 == ch1.ch_type1)
                                {
                                    chIndex = j;
                                    break;
                                }
                            }

                            // When no channel matches and addChannelIfNotExist is false, sig1's
                            // channel is skipped.
                            if (chIndex >= 0 || addChannelIfNotExist)
                            {
                                // The new channel takes sig1's settings from DoCopy with no
                                // samples, and then has sig1's samples appended.
                                if (chIndex < 0)
                                {
                                    ch = new DTChannel();
                                    ch.DoCopy(ch1, 0);
                                    sig.AddChannel(ch, false);
                                    chIndex = (int)(sig.Size - 1);
                                }


                                // The channel grows to hold both parts, then sig1's samples are
                                // copied after the old end. E.g. 300 existing samples plus 60 give
                                // 360, with indices 300 to 359 filled from 0 to 59.
                                long oldSize = ch.Size;
                                ch.SetSize(ch.Size + ch1.Size);

                                for (long j = oldSize; j < oldSize + ch1.Size; j++)
                                {
                                    ch[j] = ch1[j - oldSize];
                                }
                            }
                        }
                    }
                }
            }

            return sig;
        }




    }
}
