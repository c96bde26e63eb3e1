/*
 * Keeps a fixed array of 15 measurement-context slots for one session and fills it from an
 * in-memory DTMeasurement or from a .dsf or .bmf file, choosing each context class by test type.
 * The file overloads read a measurement, record failures in Error and return negative codes, then
 * pass the result to the in-memory overloads. The whole-measurement overload first disposes every
 * slot, then recognizes combined sessions and places a primary context in slot 0 and derived
 * contexts in later slots; unrecognized multi-signal data gets one slot per signal index.
 * GetSessionMeasurement goes the other way and rebuilds a single measurement from the filled
 * slots.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.DT.Proc.Neuro;
using GALRALIX.DT.Proc.ResultProcess;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Base
{
    /// <summary>
    /// The slot array belongs to this object: contexts it creates are disposed when Clear runs or
    /// when a slot is reopened through OpenMeasurement.
    /// </summary>
    public class MivoNexSessionContext : DTBaseContext
    {
        #region Constructors

        /// <summary>
        /// A null c passes null to the base constructor. Clear is called here only to allocate the
        /// 15 empty slots, because resContexts is still null at this point and nothing is disposed.
        /// </summary>
        public MivoNexSessionContext(IDSContext c) : base(c?.GetDSSessionContext())
        {
            Clear();
        }

        #endregion Constructors

        /// <summary>
        /// Each call builds a new context with its own empty slots. No instance is cached or
        /// reused.
        /// </summary>
        public static MivoNexSessionContext G(IDSContext c)
        {
            return new MivoNexSessionContext(c);
        }

        #region DTSignalContext functions

        /// <summary>
        /// Returns the slot count (15 after Clear), not the number of filled slots. The loops below
        /// compare an int index against it.
        /// </summary>
        public double GetSize()
        {
            return resContexts.Length;
        }

        /// <summary>
        /// Returns null both for an empty or out-of-range slot and for a slot whose context is not
        /// a DTSignalContext, so callers cannot tell these cases apart.
        /// </summary>
        public DTSignalContext GetSignalContext(long i)
        {
            DTMeasurementContext sc = GetResultContext(i);

            if (sc is DTSignalContext)
            {
                return (DTSignalContext)sc;
            }

            return null;
        }

        /// <summary>
        /// When nothing matches, index -1 reaches GetSignalContext, and the range check in
        /// GetResultContext turns it into null.
        /// </summary>
        public DTSignalContext GetSignalContextByTest(DTTestType test, int test1 = 0)
        {
            return GetSignalContext(GetSignalContextIndexByTest(test, test1));
        }

        /// <summary>
        /// Returns the first slot that holds a DTSignalContext with a non-null Signal and matching
        /// test values. A test or test1 of zero or less acts as a wildcard. For example, test
        /// HRVBiofeedback with test1 0 returns the lowest HRVBiofeedback slot whatever its test1
        /// is. It returns -1 when no slot matches.
        /// </summary>
        public int GetSignalContextIndexByTest(DTTestType test, int test1 = 0)
        {
            int index = -1;

            for (int i = 0; i < GetSize(); i++)
            {
                DTSignalContext sc = GetSignalContext(i);

                if (sc != null && sc.Signal != null)
                {
                    if (test <= 0 || sc.test == test)
                    {
                        if (test1 <= 0 || sc.test1 == test1)
                        {
                            index = i;
                            break;
                        }
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Returns null when no slot has the type, because the -1 index is out of range.
        /// </summary>
        public DTMeasurementContext GetMeasurementContextByType(DTMeasurementContextType type)
        {
            return GetResultContext(GetMeasurementContextIndexByType(type));
        }

        /// <summary>
        /// Passing the default DTMeasurementContextType matches any non-null slot, so the call
        /// returns the first filled index.
        /// </summary>
        public int GetMeasurementContextIndexByType(DTMeasurementContextType type)
        {
            var index = -1;

            for (var i = 0; i < GetSize(); i++)
            {
                var rc = GetResultContext(i);

                if (rc != null)
                {
                    if (rc.GetMeasurementContextType() == type || type == default(DTMeasurementContextType))
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Forwards to SetResultContext, so any DTMeasurementContext is accepted, not only signal
        /// contexts.
        /// </summary>
        public void SetSignalContext(long i, DTMeasurementContext sc)
        {
            SetResultContext(i, sc);
        }

        /// <summary>
        /// Returns null when the array is missing or i is outside 0..Length-1, so lookup loops can
        /// pass -1 or any index without guarding it.
        /// </summary>
        public DTMeasurementContext GetResultContext(long i)
        {
            return resContexts == null
                       ? null
                       : i < 0L || i >= resContexts.Length ? null : resContexts[i];
        }

        /// <summary>
        /// The index is not range-checked here. Outside 0..14 the array access throws
        /// IndexOutOfRangeException. A context already in the slot is overwritten without being
        /// disposed.
        /// </summary>
        public void SetResultContext(long i, DTMeasurementContext sc)
        {
            resContexts[i] = sc;
        }

        /// <summary>
        /// Each held context is disposed before its slot is nulled. A new 15-slot array then
        /// replaces the old one, so references to the old array see only nulls.
        /// </summary>
        public void Clear()
        {
            if (resContexts != null)
            {
                for (int i = 0; i < resContexts.Length; i++)
                {
                    if (resContexts[i] != null) resContexts[i].Dispose();
                    resContexts[i] = null;
                }
            }

            resContexts = new DTMeasurementContext[15];
        }

        /// <summary>
        /// Empty means the array is missing or every slot is null. A single filled slot anywhere
        /// makes this return false.
        /// </summary>
        public bool IsResultContextEmpty()
        {
            if (resContexts == null)
            {
                return true;
            }

            for (int i = 0; i < resContexts.Length; i++)
            {
                if (resContexts[i] != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Does nothing. Slots are prepared by Clear and filled by OpenMeasurement.
        /// </summary>
        public override void InitContext()
        {
        }

        /// <summary>
        /// Fills only slot resContextID, leaving the other slots alone. It returns -1 when the
        /// measurement or its patient or measurement info is missing, and 1 otherwise. resContextID
        /// must be 0..14.
        /// </summary>
        public int OpenMeasurement(DTMeasurement measurement, int signal_index, int resContextID)
        {
            if (measurement == null || measurement.measurementinfo == null || measurement.patientinfo == null)
            {
                return -1;
            }

            if (resContexts == null)
            {
                resContexts = new DTMeasurementContext[15];
            }

            // The measurement's test decides the class unless the branch below chooses the
            // signal's own test. For example, a HRVStressTest measurement opened at signal 1,
            // which is a VitalityTest, yields a DTVitalitySignalContext.
            var test = measurement.test;

            // Signal 0 always uses the measurement's test. ANS and TrainingAssessment measurements
            // also keep their own test at any index, because their contexts cover the whole
            // measurement.
            if (measurement?[signal_index] != null && test != DTTestType.TrainingAssessment && test != DTTestType.ANS && signal_index > 0)
            {
                test = measurement[signal_index].test;
            }

            // The previous occupant is disposed before replacement, so reopening a slot does not
            // leave its old context alive.
            if (resContexts[resContextID] != null)
            {
                resContexts[resContextID].Dispose();
                resContexts[resContextID] = null;
            }

            if (test == DTTestType.VitalityTest)
            {
                resContexts[resContextID] = new DTVitalitySignalContext(UIC, measurement, signal_index);
            }
            else if (test == DTTestType.HRVBiofeedback)
            {
                resContexts[resContextID] = new DTHRVBiofeedbackSignalContext(UIC, measurement, signal_index);
            }
            else if (test == DTTestType.NeuroFeedback || test == DTTestType.EEG || test == DTTestType.NeuroReaction)
            {
                resContexts[resContextID] = new DTNeuroSignalContext(UIC, measurement, signal_index);
            }
            else if (test == DTTestType.ANS)
            {
                // ANS and TrainingAssessment contexts take the whole measurement and ignore
                // signal_index.
                resContexts[resContextID] = new DTANSSignalContext(UIC, measurement);
            }
            else if (test == DTTestType.TrainingAssessment)
            {
                resContexts[resContextID] = new DTTrainingAssessmentSignalContext(UIC, measurement);
            }
            else if (test == DTTestType.ExerciseReserve)
            {
                resContexts[resContextID] = new DTExerciseReserveSignalContext(UIC, measurement, signal_index);
            }
            else if (test == DTTestType.ArterialVascular)
            {
                resContexts[resContextID] = new DTArterialVascularSignalContext(UIC, measurement, signal_index);
            }
            else if (test == DTTestType.DopplerVascular)
            {
                resContexts[resContextID] = new DTDopplerSignalContext(UIC, measurement, signal_index);
            }
            else if (test == DTTestType.BioImpedance)
            {
                resContexts[resContextID] = new DTBioImpedanceSignalContext(UIC, measurement, signal_index);
            }
            else if (test == DTTestType.RemoteSessionTest || test == DTTestType.Sleep)
            {
                resContexts[resContextID] = new DTVitalSignSignalContext(UIC, measurement, signal_index);
            }
            else if (test == DTTestType.PWV)
            {
                resContexts[resContextID] = new DTPWVSignalContext(UIC, measurement, signal_index);
            }
            else if (test == DTTestType.PhysicalActivity)
            {
                // PhysicalActivity and every test not listed above both get an HRV context.
                resContexts[resContextID] = new DTHRVSignalContext(UIC, measurement, signal_index);
            }
            else
            {
                resContexts[resContextID] = new DTHRVSignalContext(UIC, measurement, signal_index);
            }

            return 1;
        }

        /// <summary>
        /// Loads a file into a single slot. The format is chosen by ".dsf" or ".bmf" appearing
        /// after the first character of FullPath. A null file, or a path with neither extension,
        /// reads nothing: Error is set to null and the method returns -1.
        /// </summary>
        public async Task<int> OpenMeasurement(IDSStorageFile file, int resContextID)
        {
            DTMeasurement measurement = null;

            try
            {
                if (file?.FullPath?.IndexOf(".dsf") > 0)
                {
                    DTDSFRead dsfRead = new DTDSFRead(file);

                    // A null stream is reported as a load failure with code -1.
                    if ((await dsfRead.OpenStream()) == null)
                    {
                        Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n");
                        return -1;
                    }

                    // A negative result from Read is shifted by -1000, so Read's -3 becomes -1003.
                    // This keeps reader codes apart from the -1, -2 and -3 used by the exception
                    // handlers.
                    int retVal = dsfRead.Read(ref measurement);
                    dsfRead.CloseStream();

                    if (retVal < 0)
                    {
                        Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n");
                        return retVal - 1000;
                    }
                }
                else if (file?.FullPath?.IndexOf(".bmf") > 0)
                {
                    DTFileRead reader = new DTFileRead(file);

                    // A BMF read that yields no measurement returns -1000.
                    measurement = await reader.ReadBMF();

                    if (measurement == null)
                    {
                        Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n");
                        return -1000;
                    }
                }

                Error = null;
            }
            catch (FileNotFoundException ex)
            {
                Error = new DSError(1, 1, GetText("File Not Found") + ".\n" + ex);
                return -1;
            }
            catch (FileLoadException ex)
            {
                Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n" + ex);
                return -2;
            }
            catch (IOException ex)
            {
                Error = new DSError(3, 1, GetText("IOException") + ".\n" + ex);
                return -3;
            }

            // Only signal 0 is opened, into the requested slot. The inner result is not checked,
            // so 1 is returned once signal 0 exists.
            if (measurement != null && measurement.GetSize() > 0 && measurement[0] != null)
            {
                OpenMeasurement(measurement, 0, resContextID);
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Replaces the whole session with this measurement. It returns -1 only for a null
        /// measurement. Every later path returns 1, even when no slot was filled.
        /// </summary>
        public int OpenMeasurement(DTMeasurement measurement)
        {
            if (measurement == null)
            {
                return -1;
            }

            // Clear disposes every existing context, so combined sessions below always start from
            // empty slots.
            Clear();

            // The combined autonomic case needs 3 to 6 signals. The first three must be
            // HRVStressTest plus two different tests from Standing, Valsalva and DeepBreathing, in
            // any order. Because && binds tighter than ||, a measurement whose own test is ANS
            // takes this branch even if signals 1 and 2 are null.
            if (measurement.GetSize() is > 2 and <= 6 && measurement[0] != null &&
                measurement[0].measurementinfo != null)
            {
                if (measurement[1] != null && measurement[1].measurementinfo != null &&
                    measurement[2] != null && measurement[2].measurementinfo != null &&
                    (measurement[0].test == DTTestType.HRVStressTest && measurement[1].test == DTTestType.Standing && measurement[2].test == DTTestType.Valsalva ||
                    measurement[0].test == DTTestType.HRVStressTest && measurement[1].test == DTTestType.Valsalva && measurement[2].test == DTTestType.Standing ||
                    measurement[0].test == DTTestType.Standing && measurement[1].test == DTTestType.HRVStressTest && measurement[2].test == DTTestType.Valsalva ||
                    measurement[0].test == DTTestType.Standing && measurement[1].test == DTTestType.Valsalva && measurement[2].test == DTTestType.HRVStressTest ||
                    measurement[0].test == DTTestType.Valsalva && measurement[1].test == DTTestType.HRVStressTest && measurement[2].test == DTTestType.Standing ||
                    measurement[0].test == DTTestType.Valsalva && measurement[1].test == DTTestType.Standing && measurement[2].test == DTTestType.HRVStressTest ||
                    measurement[0].test == DTTestType.HRVStressTest && measurement[1].test == DTTestType.Standing && measurement[2].test == DTTestType.DeepBreathing ||
                    measurement[0].test == DTTestType.HRVStressTest && measurement[1].test == DTTestType.DeepBreathing && measurement[2].test == DTTestType.Standing ||
                    measurement[0].test == DTTestType.Standing && measurement[1].test == DTTestType.HRVStressTest && measurement[2].test == DTTestType.DeepBreathing ||
                    measurement[0].test == DTTestType.Standing && measurement[1].test == DTTestType.DeepBreathing && measurement[2].test == DTTestType.HRVStressTest ||
                    measurement[0].test == DTTestType.DeepBreathing && measurement[1].test == DTTestType.HRVStressTest && measurement[2].test == DTTestType.Standing ||
                    measurement[0].test == DTTestType.DeepBreathing && measurement[1].test == DTTestType.Standing && measurement[2].test == DTTestType.HRVStressTest ||
                    measurement[0].test == DTTestType.HRVStressTest && measurement[1].test == DTTestType.DeepBreathing && measurement[2].test == DTTestType.Valsalva ||
                    measurement[0].test == DTTestType.HRVStressTest && measurement[1].test == DTTestType.Valsalva && measurement[2].test == DTTestType.DeepBreathing ||
                    measurement[0].test == DTTestType.DeepBreathing && measurement[1].test == DTTestType.HRVStressTest && measurement[2].test == DTTestType.Valsalva ||
                    measurement[0].test == DTTestType.DeepBreathing && measurement[1].test == DTTestType.Valsalva && measurement[2].test == DTTestType.HRVStressTest ||
                    measurement[0].test == DTTestType.Valsalva && measurement[1].test == DTTestType.HRVStressTest && measurement[2].test == DTTestType.DeepBreathing ||
                    measurement[0].test == DTTestType.Valsalva && measurement[1].test == DTTestType.DeepBreathing && measurement[2].test == DTTestType.HRVStressTest) ||
                    measurement.test == DTTestType.ANS)
                {
                    // Slot 0 holds one ANS context over the whole measurement. Each VitalityTest
                    // signal then takes the next slot from 1 upward. For example, signals
                    // HRVStressTest, Standing, Valsalva and VitalityTest give the ANS context in
                    // slot 0 and signal 3's vitality context in slot 1.
                    resContexts[0] = new DTANSSignalContext(UIC, measurement);

                    var j = 1;

                    for (int i = 0; i < measurement.GetSize(); i++)
                    {
                        if (measurement[i] != null && measurement[i].measurementinfo != null &&
                            measurement[i].test == DTTestType.VitalityTest)
                        {
                            resContexts[j++] = new DTVitalitySignalContext(UIC, measurement, i);
                        }
                    }

                    return 1;
                }
            }

            // A training assessment is HRVStressTest followed by Aerobic, AnaerobicAlactic or
            // AnaerobicLactic in 2 to 6 signals, or any such measurement tagged
            // TrainingAssessment. The ANS check above runs first, so a measurement that matches
            // both is opened as ANS.
            if (measurement.GetSize() is > 1 and <= 6 && measurement[0] != null && measurement[1] != null &&
                measurement[0].measurementinfo != null && measurement[1].measurementinfo != null)
            {
                if (measurement[0].test == DTTestType.HRVStressTest &&
                    measurement[1].test == DTTestType.AnaerobicAlactic ||
                    measurement[0].test == DTTestType.HRVStressTest &&
                    measurement[1].test == DTTestType.AnaerobicLactic ||
                    measurement[0].test == DTTestType.HRVStressTest && measurement[1].test == DTTestType.Aerobic ||
                    measurement.test == DTTestType.TrainingAssessment)
                {
                    resContexts[0] = new DTTrainingAssessmentSignalContext(UIC, measurement);
                    return 1;
                }
            }

            // Exactly two signals, HRVStressTest then VitalityTest, or a measurement tagged
            // HRVHealthRisk, give an HRV context for signal 0 in slot 0 and a vitality context for
            // signal 1 in slot 1.
            if (measurement.GetSize() == 2 && measurement[0] != null && measurement[1] != null &&
                measurement[0].measurementinfo != null && measurement[1].measurementinfo != null)
            {
                if (measurement[0].test == DTTestType.HRVStressTest &&
                    measurement[1].test == DTTestType.VitalityTest || measurement.test == DTTestType.HRVHealthRisk)
                {
                    resContexts[0] = new DTHRVSignalContext(UIC, measurement, 0);
                    resContexts[1] = new DTVitalitySignalContext(UIC, measurement, 1);

                    return 1;
                }
            }

            // Single-signal measurements may derive a second context in slot 1 from the same data.
            // Any other size falls through to the per-index loop at the end.
            if (measurement.GetSize() == 1 && measurement[0] != null && measurement[0].measurementinfo != null)
            {
                // With test1 of 14, the bioimpedance context goes in slot 0, and an HRVStressTest
                // signal built from the same recording goes in slot 1.
                if (measurement.test == DTTestType.BioImpedance && measurement.test1 == 14)
                {
                    resContexts[0] = new DTBioImpedanceSignalContext(UIC, measurement, 0);

                    var hrvSignal = new DTSignal();
                    hrvSignal.patientinfo = measurement.patientinfo;
                    hrvSignal.measurementinfo = new DTMeasurementInfo();
                    hrvSignal.signalinfo = new DTSignalInfo();

                    // The derived signal copies the measurement info, including its date, then is
                    // retagged as HRVStressTest with Test1 and Test2 of 1. The signal-level fields
                    // are set from that info, so both levels agree.
                    hrvSignal.measurementinfo.DoCopy(measurement.measurementinfo, copy_date: true);
                    hrvSignal.measurementinfo.TestType = DTTestType.HRVStressTest;
                    hrvSignal.measurementinfo.Test1 = 1;
                    hrvSignal.measurementinfo.Test2 = 1;

                    hrvSignal.TestType = hrvSignal.measurementinfo.TestType;
                    hrvSignal.Test1 = hrvSignal.measurementinfo.Test1;
                    hrvSignal.Test2 = hrvSignal.measurementinfo.Test2;

                    hrvSignal.signalinfo.date = hrvSignal.measurementinfo.date;
                    hrvSignal.signalinfo.datetime_mode = hrvSignal.measurementinfo.datetime_mode;
                    hrvSignal.signalinfo.duration = hrvSignal.measurementinfo.duration;

                    hrvSignal.Channels = DTChannelList.Create(measurement[0].Channels, true);
                    hrvSignal.signal_code = measurement[0].signal_code;
                    hrvSignal.eventList = measurement[0].eventList;

                    var channel = hrvSignal.GetChannelByType(DTChCatType.ECG, 0);
                    // An ECG longer than 190 s is replaced in the HRV signal by a copy of its first
                    // 180 s, so the bioimpedance signal keeps it whole. For example, 60000 samples
                    // at 250 Hz is 240 s, so the copy holds 45000. An ECG of 190 s or less is left
                    // whole.
                    if ((channel != null) && ((channel.Size / channel.frequency) > 190))
                    {
                        hrvSignal.Channels[hrvSignal.Channels.IndexOf(channel)] = channel.GetSlice(new DSRange {From = 0, To = 180, Units = DSUnits.UnitsSec});
                    }

                    // The derived signal is wrapped in its own measurement, so the HRV context in
                    // slot 1 does not reference the bioimpedance measurement.
                    var hrvMeasurement = new DTMeasurement(hrvSignal);
                    resContexts[1] = new DTHRVSignalContext(UIC, hrvMeasurement, 0);
                }
                else if (measurement.test == DTTestType.NeuroReaction)
                {
                    // The neuro context in slot 0 is always opened. An HRV context is added only
                    // when the test procedure has a usable eyes-open step. Otherwise the method
                    // returns 1 with slot 1 empty.
                    resContexts[0] = new DTNeuroSignalContext(UIC, measurement, 0);

                    var procedure = DTnTestProcedureUtils.GetTestProcedure(measurement?[0]);

                    if (procedure == null || !(procedure.Items?.Count > 0))
                    {
                        return 1;
                    }

                    DTnTestProcedure eyesOpenProcedure = null;

                    // The loop has no break, so when several items match, the last
                    // DTnTestProcedure with Code "EyesOpen" is used.
                    for (int i = 0; i < procedure.Items.Count; i++)
                    {
                        if (procedure.Items[i] != null && procedure.Items[i] is DTnTestProcedure && procedure.Items[i].Code == "EyesOpen")
                        {
                            eyesOpenProcedure = (DTnTestProcedure)procedure.Items[i];
                        }
                    }

                    // The step must have a positive ActualDuration, but the slice below is cut
                    // using AStartTime and ADuration.
                    if (eyesOpenProcedure == null || eyesOpenProcedure.ActualDuration <= 0)
                    {
                        return 1;
                    }

                    var hrvSignal = new DTSignal();
                    hrvSignal.patientinfo = measurement.patientinfo;
                    hrvSignal.measurementinfo = new DTMeasurementInfo();
                    hrvSignal.signalinfo = new DTSignalInfo();

                    hrvSignal.measurementinfo.DoCopy(measurement.measurementinfo, copy_date: true);
                    hrvSignal.measurementinfo.TestType = DTTestType.HRVStressTest;
                    hrvSignal.measurementinfo.Test1 = 1;
                    hrvSignal.measurementinfo.Test2 = 1;

                    hrvSignal.TestType = hrvSignal.measurementinfo.TestType;
                    hrvSignal.Test1 = hrvSignal.measurementinfo.Test1;
                    hrvSignal.Test2 = hrvSignal.measurementinfo.Test2;

                    hrvSignal.signalinfo.date = hrvSignal.measurementinfo.date;
                    hrvSignal.signalinfo.datetime_mode = hrvSignal.measurementinfo.datetime_mode;
                    hrvSignal.signalinfo.duration = hrvSignal.measurementinfo.duration;

                    // Only the eyes-open window of signal 0's channels goes into the HRV signal.
                    // For example, AStartTime 30 and ADuration 60 give the span from 30 s to 90 s.
                    // If signal 0 has no channel list, Channels is left null.
                    hrvSignal.Channels = measurement[0]?.Channels?.GetSlice(new DSRange
                        {From = eyesOpenProcedure.AStartTime, To = eyesOpenProcedure.AStartTime + eyesOpenProcedure.ADuration, Units = DSUnits.UnitsSec});
                    hrvSignal.signal_code = measurement[0].signal_code;

                    var hrvMeasurement = new DTMeasurement(hrvSignal);
                    resContexts[1] = new DTHRVSignalContext(UIC, hrvMeasurement, 0);
                }
                else if (measurement.test == DTTestType.ANS || measurement.test == DTTestType.TrainingAssessment ||
                         measurement.test == DTTestType.HRVHealthRisk)
                {
                    // The segments are computed for all three tests, but the TrainingAssessment
                    // branch does not use them.
                    var segments = DTRpANSBase.GetTestSegments(measurement);

                    if (measurement.test == DTTestType.HRVHealthRisk)
                    {
                        // Each HRVStressTest segment goes into slot 0 and each VitalityTest
                        // segment into slot 1, each wrapped in its own measurement. A later
                        // segment of the same test replaces an earlier one in its slot.
                        for (var i = 0; segments != null && i < DSMatrix.GetSize(segments, 0); i++)
                        {
                            var signal = segments[i];

                            if (signal != null)
                            {
                                if (signal.test == DTTestType.HRVStressTest)
                                {
                                    resContexts[0] = new DTHRVSignalContext(UIC, new DTMeasurement(signal), 0);
                                }

                                if (signal.test == DTTestType.VitalityTest)
                                {
                                    resContexts[1] = new DTVitalitySignalContext(UIC, new DTMeasurement(signal), 0);
                                }
                            }
                        }
                    }
                    else if (measurement.test == DTTestType.ANS)
                    {
                        for (var i = 0; segments != null && i < DSMatrix.GetSize(segments, 0); i++)
                        {
                            var signal = segments[i];

                            if (signal != null)
                            {
                                if (signal.test == DTTestType.VitalityTest)
                                {
                                    // For ANS, vitality segments fill slot 1 first. The call below
                                    // then puts the ANS context over the whole measurement into
                                    // slot 0.
                                    resContexts[1] = new DTVitalitySignalContext(UIC, new DTMeasurement(signal), 0);
                                }
                            }
                        }

                        OpenMeasurement(measurement, 0, 0);
                    }
                    else if (measurement.test == DTTestType.TrainingAssessment)
                    {
                        OpenMeasurement(measurement, 0, 0);
                    }
                }
                else
                {
                    // Any other single signal is opened at index 0, and its class is chosen from
                    // the measurement's test.
                    OpenMeasurement(measurement, 0, 0);
                }
            }
            else
            {
                // Covers measurements with zero signals or unmatched multi-signal ones: signal i
                // goes into slot i. With zero signals no slot is filled, yet 1 is still returned.
                for (var i = 0; i < measurement.GetSize(); i++)
                {
                    OpenMeasurement(measurement, i, i /*index in result context*/);
                }
            }

            return 1;
        }


        /// <summary>
        /// Works like the single-slot file overload, except that it opens the whole measurement
        /// through the overload above and returns that result. When OpenStream gives null, it
        /// returns -1 and leaves Error as it was.
        /// </summary>
        public async Task<int> OpenMeasurement(IDSStorageFile file)
        {
            DTMeasurement measurement = null;

            try
            {
                if (file?.FullPath?.IndexOf(".dsf") > 0)
                {
                    DTDSFRead dsfRead = new DTDSFRead(file);

                    if ((await dsfRead.OpenStream()) == null)
                    {
                        return -1;
                    }

                    int retVal = dsfRead.Read(ref measurement);
                    dsfRead.CloseStream();

                    if (retVal < 0)
                    {
                        Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n");
                        return retVal - 1000;
                    }
                }
                else if (file?.FullPath?.IndexOf(".bmf") > 0)
                {
                    DTFileRead reader = new DTFileRead(file);

                    measurement = await reader.ReadBMF();

                    if (measurement == null)
                    {
                        Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n");
                        return -1000;
                    }
                }

                Error = null;
            }
            catch (FileNotFoundException ex)
            {
                Error = new DSError(1, 1, GetText("File Not Found") + ".\n" + ex);
                return -1;
            }
            catch (FileLoadException ex)
            {
                Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n" + ex);
                return -2;
            }
            catch (IOException ex)
            {
                Error = new DSError(3, 1, GetText("IOException") + ".\n" + ex);
                return -3;
            }

            if (measurement != null && measurement.GetSize() > 0 && measurement[0] != null)
            {
                return OpenMeasurement(measurement);
            }

            return -1;
        }

        /// <summary>
        /// Rebuilds one measurement from the filled slots. Only slots holding signal contexts with
        /// a non-default type, a signal, patient info, measurement info and at least one sample are
        /// used. A test above zero keeps only contexts that match it. count tracks how many
        /// distinct source measurements were seen, and decides whether the first one is returned as
        /// is or a new measurement is built from the collected signals.
        /// </summary>
        public DTMeasurement GetSessionMeasurement(DTTestType test = DTTestType.Unknown)
        {
            var ctx = this;

            int count = 0;
            DTMeasurement measurement = null;
            DSArrayList signals = new DSArrayList();

            for (int i = 0; i < ctx.GetSize(); i++)
            {
                var sctx = ctx.GetSignalContext(i);

                if (sctx != null)
                {
                    if (sctx.GetMeasurementContextType() == default(DTMeasurementContextType))
                    {
                        sctx = null;
                        continue;
                    }

                    if (sctx == null || sctx.Signal == null || sctx.PatientInfo == null || sctx.MeasurementInfo == null ||
                        sctx.Signal.Size <= 0)
                    {
                        sctx = null;
                        continue;
                    }

                    var sc = sctx;

                    // Bioimpedance, arterial vascular, neuro, ANS and training-assessment contexts
                    // are used only from slot 0. In later slots they are skipped, so
                    // whole-measurement contexts are not collected twice.
                    if (i > 0 && sctx is DTBioImpedanceSignalContext && sc.Measurement != null)
                    {
                        continue;
                    }

                    if (i > 0 && sctx is DTArterialVascularSignalContext && sc.Measurement != null)
                    {
                        continue;
                    }

                    if (i > 0 && sctx is DTNeuroSignalContext && sc.Measurement != null)
                    {
                        continue;
                    }

                    if (i > 0 && sctx is DTANSSignalContext && sc.Measurement != null)
                    {
                        continue;
                    }

                    if (i > 0 && sctx is DTTrainingAssessmentSignalContext && sc.Measurement != null)
                    {
                        continue;
                    }

                    // An HRVStressTest context after slot 0 is skipped when the first measurement
                    // is bioimpedance, arterial vascular or HRVStressTest. This leaves out the HRV
                    // signal that OpenMeasurement derives into slot 1 for bioimpedance.
                    if (i > 0 && sc.Measurement?.test == DTTestType.HRVStressTest && (measurement != null && measurement.test == DTTestType.BioImpedance || measurement != null && measurement.test == DTTestType.ArterialVascular || measurement != null && measurement.test == DTTestType.HRVStressTest))
                    {
                        continue;
                    }

                    // ANS and training-assessment contexts add every signal of their measurement
                    // that has patient info, measurement info and samples and is not already
                    // collected, rather than just the context's own signal.
                    if (sctx is DTANSSignalContext && sc.Measurement != null)
                    {
                        if (test > 0 && test != DTTestType.ANS)
                        {
                            sctx = null;
                            continue;
                        }

                        for (int j = 0; j < sc.Measurement.GetSize(); j++)
                        {
                            if (sc.Measurement[j] != null && sc.Measurement[j].patientinfo != null &&
                                sc.Measurement[j].measurementinfo != null && sc.Measurement[j].Size > 0 && signals.IndexOf(sc.Measurement[j]) < 0)
                            {
                                signals.Add(sc.Measurement[j]);
                            }
                        }

                        if (sc.Measurement != null)
                        {
                            // Precedence groups this as: no first measurement yet, or a
                            // measurement that differs from the first both by reference and by
                            // measurementinfo. A second context over the same measurement
                            // therefore does not raise count.
                            if (measurement == null || measurement != sc.Measurement && measurement.measurementinfo != sc.Measurement.measurementinfo)
                            {
                                count++;
                            }

                            if (measurement == null)
                            {
                                measurement = sc.Measurement;
                            }
                        }
                    }
                    else if (sctx is DTTrainingAssessmentSignalContext && sc.Measurement != null)
                    {
                        if (test > 0 && test != DTTestType.TrainingAssessment)
                        {
                            sctx = null;
                            continue;
                        }

                        for (int j = 0; j < sc.Measurement.GetSize(); j++)
                        {
                            if (sc.Measurement[j] != null && sc.Measurement[j].patientinfo != null && sc.Measurement[j].measurementinfo != null && sc.Measurement[j].Size > 0 && signals.IndexOf(sc.Measurement[j]) < 0)
                            {
                                signals.Add(sc.Measurement[j]);
                            }
                        }

                        if (sc.Measurement != null)
                        {
                            if (measurement == null || measurement != sc.Measurement && measurement.measurementinfo != sc.Measurement.measurementinfo)
                            {
                                count++;
                            }

                            if (measurement == null)
                            {
                                measurement = sc.Measurement;
                            }
                        }
                    }
                    else if (test > 0 && test != sc.test && test != sc.MeasurementInfo.test)
                    {
                        sctx = null;
                        continue;
                    }
                    else
                    {
                        if (signals.IndexOf(sc.Signal) < 0)
                        {
                            signals.Add(sc.Signal);
                        }

                        if (sc.Measurement != null)
                        {
                            if (measurement == null || measurement != sc.Measurement && measurement.measurementinfo != sc.Measurement.measurementinfo)
                            {
                                count++;
                            }

                            if (measurement == null)
                            {
                                measurement = sc.Measurement;
                            }
                        }
                    }
                }
            }

            // Nothing usable in any slot gives null.
            if (count <= 0 && signals.Count <= 0)
            {
                return null;
            }

            // When every used context points to one source measurement, that measurement is
            // returned directly. For example, HRV and vitality contexts that report the same
            // Measurement keep count at 1.
            if (count == 1 && measurement != null)
            {
                return measurement;
            }

            // Signals keep collection order: slot order, and within an ANS or training-assessment
            // context, the measurement's signal order.
            var signalsArr = new DTSignal[signals.Count];

            for (int i = 0; i < signals.Count; i++)
            {
                signalsArr[i] = (DTSignal)signals[i];
            }

            var retm = new DTMeasurement(signalsArr);

            // The built measurement takes patient and measurement info from the first source
            // measurement, when one was seen.
            if (measurement != null)
            {
                retm.patientinfo = measurement.patientinfo;
                retm.measurementinfo = measurement.measurementinfo;
            }

            // Every case that reaches this point, with count 0, count above 1, or no first
            // measurement, returns the built measurement.
            if (count <= 0 || measurement == null)
            {
                if (signals.Count > 0)
                {
                    return retm;
                }
            }

            if (count > 1)
            {
                return retm;
            }

            return retm;
        }

        /// <summary>
        /// Slot array indexed by resContextID. Clear replaces it with 15 empty slots, and the
        /// single-slot OpenMeasurement recreates it when it is null. Writers must stay within
        /// 0..14.
        /// </summary>
        protected DTMeasurementContext[] resContexts;

        #endregion DTSignalContext functions

        /// <summary>
        /// Falls back to MivoNexContext.Global when GetAppContext returns null. Otherwise the text
        /// comes from the app context for DSC.
        /// </summary>
        public string GetText(string s)
        {
            var actx = GetAppContext();

            return actx == null ? MivoNexContext.Global.GetText(s) : actx?.GetText(s);
        }

        public MivoNexContext GetAppContext()
        {
            return MivoNexContext.G(DSC);
        }

    }
}
