/*
 * Lets the user pick which measurement test to run and turns that choice into collection options.
 * SetOptions stores the incoming options as opt and seeds the test field from them, but only keeps
 * a test whose setting is enabled. ShowModalAsync offers a localized list of enabled tests and
 * maps the chosen label back to a test type. GetOptions then writes the test, a duration and a
 * channel code into opt, so it relies on opt having been assigned first. The settings table
 * decides which tests are available, and a test with no entry counts as enabled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Process.Result;
using GALRALIX.DT.Lib1.Ctrl;
using GALRALIX.DT.Lib2.Ctrl;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.UI.Collect.Options
{
    public class DTFrCoTestType : DTFrCoBase
    {

        /// <summary>
        /// Maps setting keys such as TEST_PWV to 1 or 0; IsSetting treats a null table or a null
        /// entry as enabled.
        /// </summary>
        private DSHashtable settings;

        public DTFrCoTestType(IDSContext contx) : base(contx)
        {
        }

        public DTFrCoTestType() : base()
        {
        }
        /// <summary>
        /// Held only for callers through PatientInfo and MeasurementInfo; resultInfo backs
        /// MeasurementInfo.
        /// </summary>
        private DTPatientInfo patientInfo;
        private DTMeasurementInfo resultInfo;

        /// <summary>
        /// Currently chosen test; it starts as HRVStressTest and is replaced by SetOptions and by a
        /// completed dialog choice.
        /// </summary>
        private DTTestType test = DTTestType.HRVStressTest;
        /// <summary>
        /// The loop in ShowModalAsync sets this to the position of the label matching test, and the
        /// dialog selection then overwrites it.
        /// </summary>
        private int testIndex;
        /// <summary>
        /// Labels offered in the dialog, rebuilt on each ShowModalAsync call.
        /// </summary>
        private DSArrayList testList;

        public override async Task<DSDialogBoxResult> ShowModalAsync(IDSUIContext context)
        {
            // Only enabled tests are listed, in this fixed order. Example: with TEST_ANS and
            // TEST_PWV set to 0 and all other keys absent, five of the seven labels are listed.
            // Labels come from GetText, so every comparison below relies on GetText returning the
            // same text on each call.
            testList = new DSArrayListString();
            if (IsSetting("TEST_HRVStressTest")) testList.Add(GetText("HRV") + " " + GetText("Health Assessment"));
            if (IsSetting("TEST_HRVHealthRisk")) testList.Add(GetText("HRV") + " " + GetText("Stress and Vitality"));
            if (IsSetting("TEST_TrainingAssessment")) testList.Add(GetText("Training Reserve Assessment"));
            if (IsSetting("TEST_ANS")) testList.Add(GetText("Autonomic Function Assessment") + " - ANS");
            if (IsSetting("TEST_PWV")) testList.Add(GetText("Pulse Wave Velocity Analysis"));
            if (IsSetting("TEST_VitalSign")) testList.Add(GetText("Vital Signs") + " " + GetText("Monitoring"));
            if (IsSetting("TEST_HRVBiofeedback")) testList.Add(GetText("HRV") + " " + GetText("BioFeedback"));
            
            DSArrayListString aListS = new DSArrayListString();
            // Copies each label as a string into aListS for the dialog and records in testIndex
            // the position whose label matches the current test; if none matches, testIndex keeps
            // its previous value.
            for (int i = 0; i < testList.Count; i++)
            {
                // Concatenating with an empty string turns the element into a string, giving empty
                // text for a null entry.
                string sV = "" + testList[i];
                aListS.Add(sV);

                if(test==DTTestType.HRVBiofeedback && sV == GetText("HRV") + " " + GetText("BioFeedback"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.HRVStressTest && sV == GetText("HRV") + " " + GetText("Health Assessment"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.VitalityTest && sV == GetText("Cardiovascular Vitality Test"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.HRVHealthRisk && sV == GetText("HRV") + " " + GetText("Stress and Vitality"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.TrainingAssessment && sV == GetText("Training Reserve Assessment"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.ExerciseReserve && sV == GetText("Exercise Assessment"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.ANS && sV == GetText("Autonomic Function Assessment"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.PhysicalActivity && sV == GetText("Physical Activity"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.PWV && sV == GetText("Pulse Wave Velocity Analysis"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.VitalSign && sV == GetText("Vital Signs") + " " + GetText("Monitoring"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.HRVCustomTest && sV == GetText("HRV") + " " + GetText("Custom Test"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.NeuroFeedback && sV == GetText("NeuroFeedback"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.ECG && sV == GetText("ECG Assessment"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.ArterialVascular && sV == GetText("Arterial Vascular Assessment") + " - ANS")
                {
                    testIndex = i;
                }
                if (test == DTTestType.NeuroReaction && sV == GetText("Neuro Functional Response Test"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.DopplerVascular && sV == GetText("Doppler Vascular Assessment"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.BioImpedance && sV == GetText("Bioelectrical Impedance Analysis"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.RemoteSessionTest && sV == GetText("Remote Session"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.EEG && sV == GetText("EEG Assessment"))
                {
                    testIndex = i;
                }
                if (test == DTTestType.Sleep && sV == GetText("Sleep Assessment"))
                {
                    testIndex = i;
                }
            }
            // The returned position lines up with testList because aListS was filled from it in
            // the same order; a negative value means the dialog was dismissed.
            int iSel = await DSDialogBox.ShowModalAsync(context, aListS,GetText("Test Type"));
            // On cancel, test is left unchanged, so a later GetOptions still uses the earlier
            // choice.
            if (iSel < 0) { DialogResult = DSDialogBoxResult.Cancel;return DialogResult; }
            testIndex = iSel;

            // The range check keeps an out-of-range selection from reaching the list indexer.
            if(testIndex >= 0 && testIndex < testList.Count)
            {
                // The chosen label is compared with every known label in independent ifs, so if
                // two labels ever rendered as the same text, the later one would win. If nothing
                // matches, test keeps its previous value while the result is still OK.
                string sV = "" + testList[testIndex];
                if (sV == GetText("HRV") + " " + GetText("BioFeedback"))
                {
                    test = DTTestType.HRVBiofeedback;
                }
                if (sV == GetText("HRV") + " " + GetText("Health Assessment"))
                {
                    test = DTTestType.HRVStressTest;
                }
                if (sV == GetText("Cardiovascular Vitality Test"))
                {
                    test = DTTestType.VitalityTest;
                }
                if (sV == GetText("HRV") + " " + GetText("Stress and Vitality"))
                {
                    test = DTTestType.HRVHealthRisk;
                }
                if (sV == GetText("Training Reserve Assessment"))
                {
                    test = DTTestType.TrainingAssessment;
                }
                if (sV == GetText("Exercise Assessment"))
                {
                    test = DTTestType.ExerciseReserve;
                }
                if (sV == GetText("Autonomic Function Assessment") + " - ANS")
                {
                    test = DTTestType.ANS;
                }
                if (sV == GetText("Physical Activity"))
                {
                    test = DTTestType.PhysicalActivity;
                }
                if (sV == GetText("Pulse Wave Velocity Analysis"))
                {
                    test = DTTestType.PWV;
                }
                if (sV == GetText("Vital Signs") + " " + GetText("Monitoring"))
                {
                    test = DTTestType.VitalSign;
                }
                if (sV == GetText("HRV") + " " + GetText("Custom Test"))
                {
                    test = DTTestType.HRVCustomTest;
                }
                if (sV == GetText("NeuroFeedback"))
                {
                    test = DTTestType.NeuroFeedback;
                }
                if (sV == GetText("ECG Assessment"))
                {
                    test = DTTestType.ECG;
                }
                if (sV == GetText("Arterial Vascular Assessment"))
                {
                    test = DTTestType.ArterialVascular;
                }
                if (sV == GetText("Neuro Functional Response Test"))
                {
                    test = DTTestType.NeuroReaction;
                }
                if (sV == GetText("Doppler Vascular Assessment"))
                {
                    test = DTTestType.DopplerVascular;
                }
                if (sV == GetText("Bioelectrical Impedance Analysis"))
                {
                    test = DTTestType.BioImpedance;
                }
                if (sV == GetText("Remote Session"))
                {
                    test = DTTestType.RemoteSessionTest;
                }
                if (sV == GetText("EEG Assessment"))
                {
                    test = DTTestType.EEG;
                }
                if (sV == GetText("Sleep Assessment"))
                {
                    test = DTTestType.Sleep;
                }
            }

            DialogResult = DSDialogBoxResult.OK;
            return DialogResult;
        }


        /// <summary>
        /// Takes the incoming options as the object GetOptions will later fill. Example: opt1.test
        /// is PWV but TEST_PWV is 0, so the first pass leaves test as Unknown and the fallback
        /// picks the first enabled test.
        /// </summary>
        public override async Task SetOptions(DTDOCollectOptBase opt1)
        {
            opt = opt1;

            // Resetting first stops a previous choice from surviving when the incoming test is
            // disabled.
            test = DTTestType.Unknown;
            if (opt1.test == DTTestType.HRVStressTest && IsSetting("TEST_HRVStressTest")) test = DTTestType.HRVStressTest;
            if (opt1.test == DTTestType.VitalityTest && IsSetting("TEST_VitalityTest")) test = DTTestType.VitalityTest;
            if (opt1.test == DTTestType.HRVHealthRisk && IsSetting("TEST_HRVHealthRisk")) test = DTTestType.HRVHealthRisk;
            if (opt1.test == DTTestType.HRVBiofeedback && IsSetting("TEST_HRVBiofeedback")) test = DTTestType.HRVBiofeedback;
            if (opt1.test == DTTestType.NeuroFeedback && IsSetting("TEST_NeuroFeedbacks")) test = DTTestType.NeuroFeedback;
            if (opt1.test == DTTestType.ANS && IsSetting("TEST_ANS")) test = DTTestType.ANS;
            if (opt1.test == DTTestType.PWV && IsSetting("TEST_PWV")) test = DTTestType.PWV;
            if (opt1.test == DTTestType.PhysicalActivity && IsSetting("TEST_PhysicalActivity")) test = DTTestType.PhysicalActivity;
            if (opt1.test == DTTestType.HRVCustomTest && IsSetting("TEST_HRVCustomTest")) test = DTTestType.HRVCustomTest;
            if (opt1.test == DTTestType.VitalSign && IsSetting("TEST_VitalSign")) test = DTTestType.VitalSign;
            if (opt1.test == DTTestType.TrainingAssessment && IsSetting("TEST_TrainingAssessment")) test = DTTestType.TrainingAssessment;
            if (opt1.test == DTTestType.ExerciseReserve && IsSetting("TEST_ExerciseReserve")) test = DTTestType.ExerciseReserve;
            if (opt1.test == DTTestType.ECG && IsSetting("TEST_ECG")) test = DTTestType.ECG;
            if (opt1.test == DTTestType.ArterialVascular && IsSetting("TEST_ArterialVascular")) test = DTTestType.ArterialVascular;
            if (opt1.test == DTTestType.NeuroReaction && IsSetting("TEST_NeuroReaction")) test = DTTestType.NeuroReaction;
            if (opt1.test == DTTestType.DopplerVascular && IsSetting("TEST_DOPPLER")) test = DTTestType.DopplerVascular;
            if (opt1.test == DTTestType.BioImpedance && IsSetting("TEST_BioImpedance")) test = DTTestType.BioImpedance;
            if (opt1.test == DTTestType.RemoteSessionTest && IsSetting("TEST_RemoteSessionTest")) test = DTTestType.RemoteSessionTest;
            if (opt1.test == DTTestType.EEG && IsSetting("TEST_EEG")) test = DTTestType.EEG;
            if (opt1.test == DTTestType.Sleep && IsSetting("TEST_SLEEP")) test = DTTestType.Sleep;
            // When no enabled match was found (the test's integer value is zero or below), this
            // falls back to the first enabled test in this priority order. With no settings table,
            // every IsSetting call is true, so HRVStressTest is chosen; if every key is disabled,
            // test stays as reset.
            if ((int)test <= 0)
            {
                if (IsSetting("TEST_HRVStressTest")) test = DTTestType.HRVStressTest;
                else if (IsSetting("TEST_VitalityTest")) test = DTTestType.VitalityTest;
                else if (IsSetting("TEST_HRVHealthRisk")) test = DTTestType.HRVHealthRisk;
                else if (IsSetting("TEST_HRVBiofeedback")) test = DTTestType.HRVBiofeedback;
                else if (IsSetting("TEST_ANS")) test = DTTestType.ANS;
                else if (IsSetting("TEST_PhysicalActivity")) test = DTTestType.PhysicalActivity;
                else if (IsSetting("TEST_PWV")) test = DTTestType.PWV;
                else if (IsSetting("TEST_HRVCustomTest")) test = DTTestType.HRVCustomTest;
                else if (IsSetting("TEST_VitalSign")) test = DTTestType.VitalSign;
                else if (IsSetting("TEST_NeuroFeedbacks")) test = DTTestType.NeuroFeedback;
                else if (IsSetting("TEST_TrainingAssessment")) test = DTTestType.TrainingAssessment;
                else if (IsSetting("TEST_ExerciseReserve")) test = DTTestType.ExerciseReserve;
                else if (IsSetting("TEST_ECG")) test = DTTestType.ECG;
                else if (IsSetting("TEST_ArterialVascular")) test = DTTestType.ArterialVascular;
                else if (IsSetting("TEST_NeuroReaction")) test = DTTestType.NeuroReaction;
                else if (IsSetting("TEST_DOPPLER")) test = DTTestType.DopplerVascular;
                else if (IsSetting("TEST_BioImpedance")) test = DTTestType.BioImpedance;
                else if (IsSetting("TEST_RemoteSessionTest")) test = DTTestType.RemoteSessionTest;
                else if (IsSetting("TEST_EEG")) test = DTTestType.EEG;
                else if (IsSetting("TEST_SLEEP")) test = DTTestType.Sleep;
            }
        }

        /// <summary>
        /// Fills opt from the chosen test: a channel code derived from the channel flags and the
        /// test's group, a duration, and cleared questionnaire and manual blood-pressure flags.
        /// </summary>
        public override async Task<DTDOCollectOptBase> GetOptions()
        {
            opt.DataTransferType = DTDataTransferType.Timeout;
            // Channel values start from the existing QHW options, so a test that sets no code
            // keeps the current channels; other option types start at 0.
            int iCH = 0;

            int iCH1 = 0;
            if (opt is DTDOCollectOptQHW o) { iCH = o.channels;iCH1 = o.channels1; }

            bool chECG = false;
            if (opt.chECG > 0) chECG = true;
            bool chPPG = false;
            if (opt.chPPG > 0) chPPG = true;
            bool chRF = false;
            // A respiration channel value of 1 or 2 counts as present; any other value does not.
            if (opt.chResp == 1 || opt.chResp == 2) chRF = true;
            bool chRFonly = false;
            if (opt.chRROnly) chRFonly = true;

            // In this group the RR-only flag wins over everything else, and otherwise the fullest
            // combination wins. Example: ECG and PPG on, no respiration and RR-only off give 4;
            // adding respiration gives 25.
            if (test == DTTestType.HRVStressTest ||
                test == DTTestType.VitalityTest ||
                test == DTTestType.TrainingAssessment ||
                test == DTTestType.ExerciseReserve ||
                test == DTTestType.ANS ||
                test == DTTestType.HRVCustomTest ||
                test == DTTestType.VitalSign
                )
            {
                if (chRFonly) iCH = 32;
                else if (chECG && chPPG && chRF) iCH = 25;
                else if (chECG && chPPG) iCH = 4;
                else if (chECG) iCH = 1;
                else if (chPPG) iCH = 2;
            }
            // Same order as above but without the respiration combination, so ECG plus PPG plus
            // respiration still gives 4.
            if (test == DTTestType.PhysicalActivity)
            {
                if (chRFonly) iCH = 32;
                else if (chECG && chPPG) iCH = 4;
                else if (chECG) iCH = 1;
                else if (chPPG) iCH = 2;
            }
            // PPG is tried before ECG here, so with both present the code is 2.
            if (test == DTTestType.HRVBiofeedback)
            {
                if (chRFonly) iCH = 32;
                else if (chPPG) iCH = 2;
                else if (chECG) iCH = 1;
            }
            // A PPG channel value of exactly 2 together with ECG selects 6; RR-only is not
            // considered for these tests.
            if (test == DTTestType.ArterialVascular || test == DTTestType.PWV)
            {
                if (chECG && opt.chPPG==2) iCH = 6;
                else if (chECG && chPPG) iCH = 4;
                else if (chPPG) iCH = 2;
            }
            // -1 remains the duration for any test the chain below gives none, such as VitalSign
            // or HRVBiofeedback.
            opt.duration = -1;
            opt.test = test;

            // Only the first matching branch runs, and some branches also set a fixed channel code
            // that replaces the one chosen above.
            if (test == DTTestType.HRVStressTest) { opt.duration = 180; }
            else if (test == DTTestType.HRVHealthRisk) { opt.duration = 180; }
            else if (test == DTTestType.VitalityTest) { opt.duration = 180; }
            else if (test == DTTestType.TrainingAssessment) { opt.duration = 240; }
            else if (test == DTTestType.ExerciseReserve) { opt.duration = 240; }
            else if (test == DTTestType.ArterialVascular) { opt.duration = 180; }
            else if (test == DTTestType.NeuroReaction) { opt.duration = 180; }
            else if (test == DTTestType.PWV) { opt.duration = 180; }
            else if (test == DTTestType.ECG)
            {
                // ECG belongs to none of the groups above, so its channel code is set here; with
                // PPG alone, the starting value is kept.
                if (chECG && chPPG) iCH = 4;
                else if (chECG) iCH = 1;
                opt.duration = 60;
            }
            else if (test == DTTestType.DopplerVascular)
            {
                iCH = 29;
            }
            else if (test == DTTestType.BioImpedance)
            {
                iCH = 33;
            }
            else if (test == DTTestType.RemoteSessionTest)
            {
            }
            else if (test == DTTestType.EEG)
            {
                iCH = 124;
            }
            else if (test == DTTestType.Sleep)
            {
                iCH = 96;
            }
            else if (test == DTTestType.HRVBiofeedback)
            {
            }
            else if (test == DTTestType.NeuroFeedback)
            {
                iCH = 124;
            }
            else if (test == DTTestType.ANS)
            {
                // ANS also belongs to the first group, so its channel code comes from there; here
                // it gets a longer duration and test1 set to 1.
                opt.duration = 240;
                opt.test1 = 1;
            }
            else if (test == DTTestType.HRVHealthRisk)
            {
            }
            else if (test == DTTestType.PhysicalActivity)
            {
            }
            else if (test == DTTestType.HRVCustomTest)
            {
            }

            opt.questionnaire = 0;
            opt.bp_manual = 0;

            // Channels are written back only for QHW options that are neither of the two server
            // subclasses, so for those subclasses the computed code is discarded; iCH1 is written
            // back as read.
            if (opt is DTDOCollectOptQHW && !(opt is DTDOCollectOptServerQSocket) && !(opt is DTDOCollectOptServerDB)) { ((DTDOCollectOptQHW)opt).channels = iCH;((DTDOCollectOptQHW)opt).channels1 = iCH1; }

            return opt;
        }

        /// <summary>
        /// Stores the flag as 1 or 0 and creates the table on first use.
        /// </summary>
        public void SetSetting(string key, bool value)
        {
            if(settings == null) settings = new DSHashtable();
            if (value)
                settings[key] = 1;
            else
                settings[key] = 0;
        }
        /// <summary>
        /// Example: after SetSetting("TEST_PWV", false), IsSetting("TEST_PWV") is false, while any
        /// key never set still reads true.
        /// </summary>
        public bool IsSetting(string key)
        {
            if(settings==null || settings[key] == null) return true;
            return DSConvert.ToBool(settings[key]);
        }


        /// <summary>
        /// This is the same table IsSetting reads, so replacing it changes which tests the next
        /// ShowModalAsync and SetOptions calls allow.
        /// </summary>
        public DSHashtable Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Same effect as the Settings setter.
        /// </summary>
        public void SetSettings(DSHashtable settings1)
        {
            settings = settings1;
        }

        public DTPatientInfo PatientInfo
        {
            get { return patientInfo; }
            set { patientInfo = value; }
        }

        public DTMeasurementInfo MeasurementInfo
        {
            get { return resultInfo; }
            set { resultInfo = value; }
        }
    }
}
