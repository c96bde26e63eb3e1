/*
 * Finds and cuts out individual test segments from measurements. A lone ANS, TrainingAssessment or
 * HRVHealthRisk signal can carry a test procedure string. GetTestProcedure parses that string,
 * GetSegmentTestType maps each step's code to a test type, and GetTestSegments slices the channels
 * by each step's start and duration into new signals. GetTestSegment and GetMeasurement narrow
 * this to one requested test, and IsContainTestSegment checks for the test without slicing.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Proc.Neuro;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALRALIX.DT.Proc.ResultProcess
{
    public class DTRpANSBase : DTRpProcessBase
    {
        public DTRpANSBase(IDSContext c) : base(c)
        {
        }

        /// <summary>
        /// Both result methods here return null without awaiting anything; a caller gets a result
        /// only from a type that overrides them.
        /// </summary>
        public virtual async Task<DTDOANSRestingResult> GetABRestingResultsProcess(DTHRVSignalContext cx)
        {
            return null;
        }

        public virtual async Task<DTDOANSResult> GetABResultsProcess(DTANSSignalContext cx)
        {
            return null;
        }

        public static IDTTestProcedure GetTestProcedure(DTSignal signal)
        {
            return GetTestProcedure(signal?.measurementinfo?.testprocedure);
        }

        public static IDTTestProcedure GetTestProcedure(DTMeasurement measurement)
        {
            return GetTestProcedure(measurement?.measurementinfo?.testprocedure);
        }

        /// <summary>
        /// Chooses the parser by content. A string containing "ADuration": after its first
        /// character goes to DTnTestProcedureUtils, and anything else goes to the XML reader. Null
        /// or empty gives null.
        /// </summary>
        public static IDTTestProcedure GetTestProcedure(string s_testprocedure)
        {
            if (s_testprocedure == null || s_testprocedure == "") return null;
            if (s_testprocedure?.IndexOf("\"ADuration\":") > 0)
                return DTnTestProcedureUtils.GetTestProcedure(s_testprocedure);
            else
                return DTDBDataAccess.GetTestProcedureByXML(null, ref s_testprocedure);
        }

        /// <summary>
        /// True when the measurement already has a signal for the test. Also true when its only
        /// signal is an ANS, TrainingAssessment or HRVHealthRisk recording whose procedure has a
        /// step with positive duration and non-empty code that maps to that test. Unlike
        /// GetTestSegments, it doesn't check that the step's time range holds channel data.
        /// </summary>
        public static bool IsContainTestSegment(DTMeasurement measurement, DTTestType test_search)
        {
            DTSignal signal_single = measurement?.GetSignalByTest(test_search);
            if (signal_single != null) return true;

            string measurement_testprocedure = measurement?.measurementinfo?.testprocedure;
            if (measurement == null || measurement.signals == null || measurement.signals.Count != 1 || measurement.signals[0] == null || measurement_testprocedure == null || measurement_testprocedure == "") return false;

            signal_single = measurement.signals[0];
            if (signal_single.test != DTTestType.ANS && signal_single.test != DTTestType.TrainingAssessment && signal_single.test != DTTestType.HRVHealthRisk) return false;

            IList<IDTTestProcedure> test_procedures = GetTestProcedure(signal_single)?.GetItems();
            if (test_procedures == null) return false;

            for (int i = 0; i < test_procedures.Count; i++)
            {
                IDTTestProcedure procedure = test_procedures[i];
                if (procedure == null || procedure.ADuration <= 0 || procedure.Code == "") continue;
                DTTestType test = GetSegmentTestType(procedure);
                if (test == test_search) return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a step code, numeric or named, to its test type. Codes are compared exactly, so a
        /// code in different letter case gives Unknown, as does a null step.
        /// </summary>
        public static DTTestType GetSegmentTestType(IDTTestProcedure step)
        {
            DTTestType test = DTTestType.Unknown;
            if (step == null) return test;

            if (step.Code == "3" || step.Code == "Resting" || step.Code == "HRVResting") test = DTTestType.HRVStressTest;
            if (step.Code == "6" || step.Code == "VitalityTest") test = DTTestType.VitalityTest;
            if (step.Code == "17" || step.Code == "DeepBreathing") test = DTTestType.DeepBreathing;
            if (step.Code == "16" || step.Code == "Valsalva") test = DTTestType.Valsalva;
            if (step.Code == "23" || step.Code == "Standing" || step.Code == "Tilt") test = DTTestType.Standing;
            if (step.Code == "28" || step.Code == "AnaerobicAlactic" || step.Code == "Squats15") test = DTTestType.AnaerobicAlactic;
            if (step.Code == "29" || step.Code == "AnaerobicLactic" || step.Code == "Squats40") test = DTTestType.AnaerobicLactic;

            return test;
        }

        /// <summary>
        /// Returns the requested test's own signal as a one-element array when one exists.
        /// Otherwise, for a measurement with one ANS-type signal and a parsable procedure, builds
        /// one signal per recognised step, limited to the requested type unless test_search is
        /// Unknown. In every other case, or when no step yields data, the measurement's own signal
        /// list comes back unchanged, which may be null.
        /// </summary>
        public static IList<DTSignal> GetTestSegments(DTMeasurement measurement, DTTestType test_search = DTTestType.Unknown)
        {
            IList<DTSignal> signals = measurement?.signals;

            if (test_search != DTTestType.Unknown)
            {
                for (int i = 0; i < signals?.Count; i++)
                {
                    DTSignal signal_single = signals[i];
                    if (signal_single == null) continue;
                    if (signal_single.test == test_search) return new DTSignal[] { signal_single };
                }
            }

            string measurement_testprocedure = measurement?.measurementinfo?.testprocedure;
            if (signals == null || signals.Count != 1 || signals[0] == null || measurement_testprocedure == null || measurement_testprocedure == "") return signals;

            DTSignal signal_single2 = signals[0];
            if (signal_single2.test != DTTestType.ANS && signal_single2.test != DTTestType.TrainingAssessment && signal_single2.test != DTTestType.HRVHealthRisk) return signals;

            IList<IDTTestProcedure> test_procedures = GetTestProcedure(signal_single2)?.GetItems();
            if (test_procedures == null) return signals;

            DSArrayList<DTSignal> signals_new = new DSArrayList<DTSignal>();
            for (int i = 0; i < test_procedures.Count; i++)
            {
                IDTTestProcedure procedure = test_procedures[i];
                if (procedure == null || procedure.ADuration <= 0 || procedure.Code == "") continue;
                DTTestType test = GetSegmentTestType(procedure);
                if (test == DTTestType.Unknown) continue;
                if (test_search != DTTestType.Unknown && test != test_search) continue;
                // Step times are in seconds: a step starting at 120 with ADuration 180 takes the
                // range from 120 to 300 s. Steps whose range holds no channel data are skipped.
                DTChannelList channels_slice = signal_single2.Channels.GetSlice(new DSRange() { From = procedure.AStartTime, To = procedure.AStartTime + procedure.ADuration, Units = DSUnits.UnitsSec });
                if (channels_slice == null || channels_slice.Count <= 0) continue;

                // Each segment reuses the source's patient and measurement info but gets its own
                // signalinfo copy, so setting its duration below leaves the source unchanged.
                DTSignal signal_new = new DTSignal();
                signal_new.signalinfo = new DTSignalInfo();
                signal_new.patientinfo = signal_single2.patientinfo;
                signal_new.measurementinfo = signal_single2.measurementinfo;
                signal_new.signalinfo.DoCopy(signal_single2.signalinfo, true);
                signal_new.test = test;
                signal_new.signalinfo.duration = (double)procedure.ADuration;
                if (signal_new.signalinfo.date != null) signal_new.signalinfo.date.AddSeconds(procedure.AStartTime);
                signal_new.Channels = channels_slice;

                signals_new.Add(signal_new);
            }

            if (signals_new != null && signals_new.Count > 0) return signals_new;
            return signals;
        }

        /// <summary>
        /// Returns null unless the lookup yields exactly one signal. For example, a procedure with
        /// two steps of the same type gives two segments and therefore null.
        /// </summary>
        public static DTSignal GetTestSegment(DTMeasurement measurement, DTTestType test_search)
        {
            IList<DTSignal> signals = GetTestSegments(measurement, test_search);
            if (signals == null || signals.Count != 1) return null;
            return signals[0];
        }

        /// <summary>
        /// Unknown, or a test that matches the measurement's own, returns the measurement itself.
        /// Otherwise the single matching segment, if it holds data, is wrapped in a new
        /// DTMeasurement; anything else gives null.
        /// </summary>
        public static DTMeasurement GetMeasurement(DTMeasurement measurement, DTTestType test_search)
        {
            if (measurement == null) return null;
            if (measurement.test == test_search || test_search == DTTestType.Unknown) return measurement;
            DTSignal signal = GetTestSegment(measurement, test_search);
            if (signal == null || signal.Size <= 0) return null;
            return new DTMeasurement(signal);
        }
    }
}
