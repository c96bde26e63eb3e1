/*
 * Turns numeric test types, channel identifiers and annotation types into display text, and keeps
 * one process-wide table of per-channel display settings that drives plot colors. A channel is
 * identified in two ways: a category plus a small sub-index, or a single combined code, mostly
 * from 1001 upward. GetChannelName goes from the first form to a name and a combined code, and
 * GetChannelName1 goes back, which CheckChType1 uses to normalize values.
 * UpdateUserChannelSettings fills the static table from user records through SetChannelSetting,
 * and GetChannelSetting and GetChannelColor read it back with fallbacks and built-in defaults. The
 * static helpers each build a throwaway instance with a null context, and all instances share the
 * one table.
 */
using System;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Proc.Neuro;
using System.Threading.Tasks;
using GALRALIX.DT.Lib2.DB;

namespace GALRALIX.DT.Lib2.Base
{
    /// <summary>
    /// Instances carry a session context that is handed to the base class, and every name branch
    /// calls the inherited GetText. The settings table is the only state here, and it lives in a
    /// static field, so entries written through one instance are seen by every other instance and
    /// by the static wrappers.
    /// </summary>
    public class DTDefinitions : DTObjectBase
    {
        /// <summary>
        /// Keys are strings of the form category-number:sub-index:field:mode. For example, a
        /// category with numeric value 3, sub-index 2, field color and mode 1 gives "3:2:color:1".
        /// The field stays null until the first SetChannelSetting and goes back to null after
        /// ClearChannelSettings, so every reader checks for null before indexing. Because it is
        /// static, every instance and every static wrapper shares it.
        /// </summary>
        protected static DSHashtable htChannelSettings;

        /// <summary>
        /// A null context is passed through to the base as null instead of being resolved; the
        /// static helpers rely on this when they call new DTDefinitions(null). A non-null context
        /// is first turned into its session context by DSUIContextHelper.
        /// </summary>
        public DTDefinitions(IDSContext c) : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null) { }

        /// <summary>
        /// Factory that builds a new instance on every call and caches nothing. Repeated calls each
        /// allocate an object, but they all see the same static settings table.
        /// </summary>
        public static DTDefinitions G(IDSContext c)
        {
            return new DTDefinitions(c);
        }

        /// <summary>
        /// Returns true for the three named questionnaire types and for any value whose integer
        /// lies between 51 and 59 inclusive; every other value gives false. The range check sits
        /// only in the default arm, so the named cases return before it and don't need to fall
        /// inside that range.
        /// </summary>
        public bool IsTestQuestionnaire(DTTestType test)
        {
            switch (test)
            {
                case DTTestType.Questionnaire:
                case DTTestType.QGeneralQuestionnaire:
                case DTTestType.QECGQuestionnaire:
                    return true;
                default:
                    // The cast to int lets undefined enum values pass too: (DTTestType)55 counts
                    // as a questionnaire whether or not the enum declares a member with that
                    // value.
                    if ((int)test >= 51 && (int)test <= 59)
                        return true;
                    else
                        break;
            }

            return false;
        }

        /// <summary>
        /// Public entry that forwards to GetTestName1, with mode defaulting to 1. test1 picks a
        /// sub-variant title for four test types (ArterialVascular, QLifestyleQuestionnaire,
        /// BioImpedance and RemoteSessionTest), and every other type ignores it.
        /// </summary>
        public string GetTestName(DTTestType test, int test1, int mode = 1)
        {
            return GetTestName1(test, test1, mode);
        }

        /// <summary>
        /// Builds a display title by comparing test against each type in turn and appending the
        /// GetText result. str starts empty, so += works the same as plain assignment here. For the
        /// four variant-bearing types, separate test1 checks then replace the title; a test1 value
        /// without a check keeps the default title set just before.
        /// </summary>
        public string GetTestName1(DTTestType test, int test1, int mode)
        {
            var str = "";
            // Each branch uses ==, so the order of the chain doesn't change the result. Adding a
            // test type means adding one more else-if before the final else; otherwise the new
            // type falls to the Unknown text.
            if (test == DTTestType.HRVStressTest)
            {
                str += GetText("HRV") + " " + GetText("Health Assessment");
            }
            else if (test == DTTestType.VitalityTest)
            {
                str += GetText("Cardiovascular Vitality Test");
            }
            else if (test == DTTestType.HRVHealthRisk)
            {
                str += GetText("HRV") + " " + GetText("Stress and Vitality");
            }
            else if (test == DTTestType.HRVBiofeedback)
            {
                str += GetText("HRV") + " " + GetText("Biofeedback");
            }
            else if (test == DTTestType.NeuroFeedback)
            {
                str += GetText("NeuroFeedback");
            }
            else if (test == DTTestType.ANS)
            {
                str += GetText("Autonomic Function Assessment") + " - ANS";
            }
            else if (test == DTTestType.PWV)
            {
                str += GetText("Pulse Wave Velocity Analysis");
            }
            else if (test == DTTestType.Valsalva)
            {
                str += GetText("Valsalva");
            }
            else if (test == DTTestType.DeepBreathing)
            {
                str += GetText("Deep Breathing");
            }
            else if (test == DTTestType.Standing)
            {
                str += GetText("Standing");
            }
            else if (test == DTTestType.PhysicalActivity)
            {
                str += GetText("Physical Activity");
            }
            else if (test == DTTestType.HRVCustomTest)
            {
                str += GetText("HRV") + " " + GetText("Custom Test");
            }
            else if (test == DTTestType.VitalSign)
            {
                str += GetText("Vital Signs") + " " + GetText("Monitoring");
            }
            else if (test == DTTestType.TrainingAssessment)
            {
                str += GetText("Training Assessment");
            }
            else if (test == DTTestType.AnaerobicAlactic)
            {
                str += GetText("Anaerobic Alactic");
            }
            else if (test == DTTestType.AnaerobicLactic)
            {
                str += GetText("Anaerobic Lactic");
            }
            else if (test == DTTestType.Aerobic)
            {
                str += GetText("Aerobic");
            }
            else if (test == DTTestType.Metabolic)
            {
                str += GetText("Metabolic Assessment");
            }
            else if (test == DTTestType.Questionnaire)
            {
                str += GetText("Questionnaire");
            }
            else if (test == DTTestType.CoronaryRespiratoryResponse)
            {
                str += GetText("Coronary Artery - Respiratory Assessment");
            }
            else if (test == DTTestType.ExerciseReserve)
            {
                str += GetText("Exercise Reserve Assessment");
            }
            else if (test == DTTestType.Spirometer)
            {
                str += GetText("Spirometer Assessment");
            }
            else if (test == DTTestType.NeuroMuscular)
            {
                str += GetText("Neuromuscular Assessment");
            }
            else if (test == DTTestType.BodyReaction)
            {
                str += GetText("Body Reaction Assessment");
            }
            else if (test == DTTestType.VO2Max)
            {
                str += GetText("VO2Max Assessment");
            }
            else if (test == DTTestType.BodyComposition)
            {
                str += GetText("Body Composition Assessment");
            }
            else if (test == DTTestType.NeuroReaction)
            {
                str += GetText("Neuro Functional Response Test");
            }
            else if (test == DTTestType.ECG)
            {
                str += GetText("ECG Assessment");
            }
            else if (test == DTTestType.ArterialVascular)
            {
                str += GetText("Arterial Vascular Assessment");
                // These are separate ifs, not else-ifs, but each one tests a different test1
                // value, so at most one of them fires. Example: test1 4 gives the PAT title with
                // the literal " (PAT)" appended after the GetText result, while test1 3 matches
                // nothing and keeps "Arterial Vascular Assessment".
                if (test1 == 4)
                    str = GetText("Peripheral Arterial Tone Assessment") + " (PAT)";
                // test1 1 and 2 assign the same text the default already produced, so for them the
                // result equals the unmatched case.
                if (test1 == 1 || test1 == 2)
                    str = GetText("Arterial Vascular Assessment");
                if (test1 == 5)
                    str = GetText("Coronary Artery Respiratory Response") + " (CRR)";
                if (test1 == 6)
                    str = GetText("Arterial Vascular Assessment") + " & " + GetText("CRR");
                if (test1 == 7)
                    str = GetText("Exercise Arterial Assessment");
                if (test1 == 8)
                    str = GetText("Segmental Vascular Assessment") + " - " + GetText("Right & Left side");
            }
            else if (test == DTTestType.QEyeTest)
            {
                str += GetText("Eye Test");
            }
            else if (test == DTTestType.QEarTest)
            {
                str += GetText("Ear Test");
            }
            else if (test == DTTestType.QBloodPressure)
            {
                str += GetText("Blood Pressure Test");
            }
            else if (test == DTTestType.QLungTest)
            {
                str += GetText("Lung Test");
            }
            else if (test == DTTestType.QBodyComposition)
            {
                str += GetText("Body Composition Test");
            }
            else if (test == DTTestType.QBoneDensityTest)
            {
                str += GetText("Bone Density Test");
            }
            else if (test == DTTestType.QUrineTest)
            {
                str += GetText("Urine Test");
            }
            else if (test == DTTestType.QBloodTest)
            {
                str += GetText("Blood Test");
            }
            else if (test == DTTestType.QECGQuestionnaire)
            {
                str += GetText("ECG Questionnaire");
            }
            else if (test == DTTestType.QGeneralQuestionnaire)
            {
                str += GetText("General Assessment");
            }
            else if (test == DTTestType.QLifestyleQuestionnaire)
            {
                str += GetText("Lifestyle Questionnaire");
                // The variant keys are passed to GetText exactly as written. test1 values 2
                // through 8 each pick one of them; test1 1, or any value outside 2 to 8, keeps the
                // Lifestyle Questionnaire title.
                if (test1 == 2)
                    str = GetText("Algemene Gezondheid");
                if (test1 == 3)
                    str = GetText("Beeldschermwerk");
                if (test1 == 4)
                    str = GetText("Kantooromgeving");
                if (test1 == 5)
                    str = GetText("Energiebalans");
                if (test1 == 6)
                    str = GetText("Lichamelijke Belasting");
                if (test1 == 7)
                    str = GetText("Leefstijl (BRAVO)");
                if (test1 == 8)
                    str = GetText("Vitaliteit Vragenlijst");
            }
            else if (test == DTTestType.DopplerVascular)
            {
                str += GetText("Doppler Vascular Assessment");
            }
            else if (test == DTTestType.BioImpedance)
            {
                str += GetText("Bioelectrical Impedance Analysis");
                // Variants cover test1 from 2 to 15, but 13 has no check, so 13 (like 1 or 16)
                // keeps the default Bioelectrical Impedance Analysis title. Several values share a
                // title: 8 and 9 give the axon reflex title, 2 and 11 the sudomotor response, and
                // 10 and 12 the Sudomotor and QSART pair.
                if (test1 == 2)
                    str = GetText("Sudomotor sympathetic response");
                if (test1 == 3)
                    str = GetText("Bioelectric Impedance Analysis");
                if (test1 == 4)
                    str = GetText("Electro Interstitial Scan");
                if (test1 == 5)
                    str = GetText("Sudomotor") + ", " + GetText("BioImpedance") + ", " + GetText("Electro Interstitial Scan");
                if (test1 == 6)
                    str = GetText("BioImpedance") + ", " + GetText("Electro Interstitial Scan");
                if (test1 == 7)
                    str = GetText("Sympathetic Skin Response");
                if (test1 == 8)
                    str = GetText("Sudomotor Axon Reflex Test");
                if (test1 == 9)
                    str = GetText("Sudomotor Axon Reflex Test");
                if (test1 == 10)
                    str = GetText("Sudomotor") + ", " + GetText("QSART");
                if (test1 == 11)
                    str = GetText("Sudomotor sympathetic response");
                if (test1 == 12)
                    str = GetText("Sudomotor") + ", " + GetText("QSART");
                // Multi-part titles join the separate GetText results with ", ". For example,
                // test1 14 yields four translated parts in this order: Sudomotor, BioImpedance,
                // HRV, PWV.
                if (test1 == 14)
                    str = GetText("Sudomotor") + ", " + GetText("BioImpedance") + ", " + GetText("HRV") + ", " + GetText("PWV");
                if (test1 == 15)
                    str = GetText("Sudomotor") + ", " + GetText("BIA") + ", " + GetText("QSART");
            }
            else if (test == DTTestType.RemoteSessionTest)
            {
                str += GetText("Remote Session");
                // Each remote variant keeps the Remote Session prefix and adds " - " plus a device
                // part. test1 2 also joins ECG and PPG with " & "; test1 1 or an unmatched value
                // gives the bare Remote Session title.
                if (test1 == 2)
                    str = GetText("Remote Session") + " - " + GetText("ECG") + " & " + GetText("PPG");
                if (test1 == 3)
                    str = GetText("Remote Session") + " - " + GetText("Ventilator");
                if (test1 == 4)
                    str = GetText("Remote Session") + " - " + GetText("Fetal Monitor");
                if (test1 == 5)
                    str = GetText("Remote Session") + " - " + GetText("Sleep Monitor");
                if (test1 == 6)
                    str = GetText("Remote Session") + " - " + GetText("Neuro");
            }
            else if (test == DTTestType.EEG)
            {
                str += GetText("EEG Assessment");
            }
            else if (test == DTTestType.Sleep)
            {
                str += GetText("Sleep Assessment");
            }
            else
            {
                // Any test type without a branch, including undefined enum values, yields only the
                // GetText result for Unknown appended to the empty string.
                str = str + GetText("Unknown");
            }

            return str;
        }

        /// <summary>
        /// Static form of GetChannelType. The temporary instance is built with a null context and
        /// dropped after the single call.
        /// </summary>
        public static int GetChannelTypeStatic(DTChCatType ch_cattype, long ch_type1)
        {
            return new DTDefinitions(null).GetChannelType(ch_cattype, ch_type1);
        }

        /// <summary>
        /// Returns only the combined code that GetChannelName computes and throws away the name.
        /// Example: ECG with 3 and ECG with 1003 both return 1003, while ECG with an unlisted value
        /// such as 40 returns the category default 1001.
        /// </summary>
        public int GetChannelType(DTChCatType ch_cattype, long ch_type1)
        {
            int channel_type = 0;
            // The full name is still built here, including its GetText calls, even though only the
            // out value is kept.
            GetChannelName(ch_cattype, ch_type1, out channel_type, 1);
            return channel_type;
        }

        /// <summary>
        /// Static form of GetChannelType1 on a temporary instance with a null context. CheckChType1
        /// calls it to decode a combined code into a category and a sub-index.
        /// </summary>
        public static void GetChannelType1Static(int channel_type, out DTChCatType ch_cattype, out int ch_type1)
        {
            new DTDefinitions(null).GetChannelType1(channel_type, out ch_cattype, out ch_type1);
        }

        /// <summary>
        /// Splits a combined code into category and sub-index through GetChannelName1 and throws
        /// away the name. Example: 1194 gives EEG with 13, and 1097 gives HRV with 10017.
        /// </summary>
        public void GetChannelType1(int channel_type, out DTChCatType ch_cattype, out int ch_type1)
        {
            GetChannelName1(channel_type, out ch_cattype, out ch_type1, 1);
        }

        /// <summary>
        /// Static form of the two-argument GetChannelName, which returns only the name and uses
        /// mode 1.
        /// </summary>
        public static string GetChannelNameStatic(DTChCatType ch_cattype, long ch_type1)
        {
            return new DTDefinitions(null).GetChannelName(ch_cattype, ch_type1);
        }

        /// <summary>
        /// Static form of the one-argument GetChannelName1; it returns the name for a combined code
        /// and drops the decoded category and sub-index.
        /// </summary>
        public static string GetChannelName1Static(int channel_type)
        {
            return new DTDefinitions(null).GetChannelName1(channel_type);
        }

        /// <summary>
        /// Normalizes a value that may be either a sub-index or a combined code into the sub-index
        /// form, but only when the decoded category matches the caller's. Example: (ECG, 1003)
        /// decodes to ECG and 3, so 3 is returned; (PL, 1003) decodes to ECG, which doesn't match,
        /// so 1003 comes back unchanged. The Unknown category and values outside 1000 to 5000 skip
        /// decoding entirely.
        /// </summary>
        public static int CheckChType1(DTChCatType ch_cattype, int ch_type1)
        {
            // Combined codes produced by GetChannelName run from 1001 to 1472, while the
            // sub-indexes it reads are small numbers or parameter identifiers in the 10000s, so
            // this window separates them. Codes that decode to a different category, such as 1097
            // (HRV) for a DTParam caller or 1258 (EEGraw) for an EEG caller, are returned as
            // passed.
            if (ch_cattype != DTChCatType.Unknown && ch_type1 >= 1000 && ch_type1 <= 5000)
            {
                DTChCatType ch_cattype_check;
                int ch_type1_check = 0;
                // The reverse lookup always assigns both out values, so the comparison below is
                // well defined even for codes its table doesn't contain.
                GetChannelType1Static(ch_type1, out ch_cattype_check, out ch_type1_check);
                if (ch_cattype == ch_cattype_check)
                    ch_type1 = ch_type1_check;
            }

            return ch_type1;
        }

        /// <summary>
        /// Convenience overload that drops the combined code and uses mode 1.
        /// </summary>
        public string GetChannelName(DTChCatType ch_cattype, long ch_type1)
        {
            int channel_type = 0;
            return GetChannelName(ch_cattype, ch_type1, out channel_type, 1);
        }

        /// <summary>
        /// Convenience overload of the reverse lookup that keeps only the name. The locals passed
        /// as out arguments are overwritten, so their starting values don't matter.
        /// </summary>
        public string GetChannelName1(int channel_type)
        {
            var ch_cattype = DTChCatType.Unknown;
            int ch_type1 = 0;
            return GetChannelName1(channel_type, out ch_cattype, out ch_type1, 1);
        }

        /// <summary>
        /// Forward lookup from a category plus a value to a display name and a combined code.
        /// Within a category the value may be the small sub-index or the combined code itself, so
        /// ECG with 3 and ECG with 1003 both give ECG:II and 1003. Most categories first set a
        /// default name and code, which an unmatched value keeps, and then an inner chain refines
        /// them. The final fallback only helps when no code was set.
        /// </summary>
        public string GetChannelName(DTChCatType ch_cattype, long ch_type1, out int channel_type, int mode = 1)
        {
            var str = "";
            // An out parameter has to be assigned on every path. Starting at 0 also marks "no code
            // yet" for the fallback at the end of the method.
            channel_type = 0;
            // Categories are tested in sequence with ==, so at most one outer branch runs. A
            // category with no branch here, such as Unknown or HRV, leaves the name empty and the
            // code 0, for example HRV with 10017 returns an empty name and code 0.
            if (ch_cattype == DTChCatType.ECG)
            {
                str = "ECG";
                // Default code for the plain ECG category. Sub-index 1, and any value not listed
                // below, keeps the name "ECG" and code 1001.
                channel_type = 1001;
                if (ch_type1 == 2L || ch_type1 == 1002L)
                {
                    str += ":I";
                    channel_type = 1002;
                }
                else if (ch_type1 == 3L || ch_type1 == 1003L)
                {
                    str += ":II";
                    channel_type = 1003;
                }
                else if (ch_type1 == 4L || ch_type1 == 1004L)
                {
                    str += ":III";
                    channel_type = 1004;
                }
                else if (ch_type1 == 5L || ch_type1 == 1005L)
                {
                    str += ":aVF";
                    channel_type = 1005;
                }
                else if (ch_type1 == 6L || ch_type1 == 1006L)
                {
                    str += ":aVL";
                    channel_type = 1006;
                }
                else if (ch_type1 == 7L || ch_type1 == 1007L)
                {
                    str += ":aVR";
                    channel_type = 1007;
                }
                else if (ch_type1 == 8L || ch_type1 == 1008L)
                {
                    str += ":V1";
                    channel_type = 1008;
                }
                else if (ch_type1 == 9L || ch_type1 == 1009L)
                {
                    str += ":V2";
                    channel_type = 1009;
                }
                else if (ch_type1 == 10L || ch_type1 == 1010L)
                {
                    str += ":V3";
                    channel_type = 1010;
                }
                else if (ch_type1 == 11L || ch_type1 == 1011L)
                {
                    str += ":V4";
                    channel_type = 1011;
                }
                else if (ch_type1 == 12L || ch_type1 == 1012L)
                {
                    str += ":V5";
                    channel_type = 1012;
                }
                else if (ch_type1 == 13L || ch_type1 == 1013L)
                {
                    str += ":V6";
                    channel_type = 1013;
                }
                else if (ch_type1 == 14L || ch_type1 == 1014L)
                {
                    str += ":RA";
                    channel_type = 1014;
                }
                else if (ch_type1 == 15L || ch_type1 == 1015L)
                {
                    str += ":LA";
                    channel_type = 1015;
                }
                else if (ch_type1 == 16L || ch_type1 == 1016L)
                {
                    str += ":RL";
                    channel_type = 1016;
                }
                else if (ch_type1 == 17L || ch_type1 == 1017L)
                {
                    str += ":LL";
                    channel_type = 1017;
                }
            }
            else if (ch_cattype == DTChCatType.PL)
            {
                // PPG and PVR channels share this category. Sub-indexes 4 to 7 replace the name
                // with a PVR form instead of appending to it. Sub-index 8 maps to PPG:4 with code
                // 1172, so the sub-index and the name suffix don't run in step.
                str = "PPG";
                channel_type = 1018;
                // Sub-index 1 only repeats the default, so the name stays plain PPG with code
                // 1018.
                if (ch_type1 == 1L || ch_type1 == 1018L)
                    channel_type = 1018;
                else if (ch_type1 == 2L || ch_type1 == 1019L)
                {
                    str += ":2";
                    channel_type = 1019;
                }
                else if (ch_type1 == 3L || ch_type1 == 1020L)
                {
                    str += ":3";
                    channel_type = 1020;
                }
                else if (ch_type1 == 8L || ch_type1 == 1172L)
                {
                    str += ":4";
                    channel_type = 1172;
                }
                else if (ch_type1 == 4L || ch_type1 == 1160L)
                {
                    str = "PVR";
                    channel_type = 1160;
                }
                else if (ch_type1 == 5L || ch_type1 == 1161L)
                {
                    str = "PVR:2";
                    channel_type = 1161;
                }
                else if (ch_type1 == 6L || ch_type1 == 1170L)
                {
                    str = "PVR:3";
                    channel_type = 1170;
                }
                else if (ch_type1 == 7L || ch_type1 == 1171L)
                {
                    str = "PVR:4";
                    channel_type = 1171;
                }
            }
            else if (ch_cattype == DTChCatType.Breathing)
            {
                str = GetText("Breathing");
                channel_type = 1021;
            }
            else if (ch_cattype == DTChCatType.RR)
            {
                // Within RR, sub-index 2 renames to RRa with code 1443 and sub-index 12 renames to
                // QT with code 1266. Every other value keeps RR and 1022.
                str = "RR";
                channel_type = 1022;
                if (ch_type1 == 2L || ch_type1 == 1443L)
                {
                    str = "RRa";
                    channel_type = 1443;
                }
                else if (ch_type1 == 12L || ch_type1 == 1266L)
                {
                    str = "QT";
                    channel_type = 1266;
                }
            }
            else if (ch_cattype == DTChCatType.RR1)
            {
                // The second RR category has one fixed code, 1023, and never reads ch_type1; its
                // name text is the same as the first RR category, so only the code tells them
                // apart.
                str = "RR";
                channel_type = 1023;
            }
            else if (ch_cattype == DTChCatType.EMG)
            {
                str = "EMG";
                channel_type = 1024;
                // Sub-indexes 2 and 3 append a digit with codes 1176 and 1177. Sub-indexes 4 to 12
                // append a body site from GetText: 4 and 5 map to 1116 and 1115, and 6 to 12 map
                // to codes counting down from 1127 to 1121.
                if (ch_type1 == 1L || ch_type1 == 1024L)
                    channel_type = 1024;
                else if (ch_type1 == 2L || ch_type1 == 1176L)
                {
                    str += ":1";
                    channel_type = 1176;
                }
                else if (ch_type1 == 3L || ch_type1 == 1177L)
                {
                    str += ":2";
                    channel_type = 1177;
                }
                else if (ch_type1 == 4L || ch_type1 == 1116L)
                {
                    str = str + ":" + GetText("Chin");
                    channel_type = 1116;
                }
                else if (ch_type1 == 5L || ch_type1 == 1115L)
                {
                    str = str + ":" + GetText("Chin") + "2";
                    channel_type = 1115;
                }
                else if (ch_type1 == 6L || ch_type1 == 1127L)
                {
                    str = str + ":" + GetText("Left Leg");
                    channel_type = 1127;
                }
                else if (ch_type1 == 7L || ch_type1 == 1126L)
                {
                    str = str + ":" + GetText("Right Leg");
                    channel_type = 1126;
                }
                else if (ch_type1 == 8L || ch_type1 == 1125L)
                {
                    str = str + ":" + GetText("Left Arm");
                    channel_type = 1125;
                }
                else if (ch_type1 == 9L || ch_type1 == 1124L)
                {
                    str = str + ":" + GetText("Right Arm");
                    channel_type = 1124;
                }
                else if (ch_type1 == 10L || ch_type1 == 1123L)
                {
                    str = str + ":" + GetText("Back");
                    channel_type = 1123;
                }
                else if (ch_type1 == 11L || ch_type1 == 1122L)
                {
                    str = str + ":" + GetText("Chest");
                    channel_type = 1122;
                }
                else if (ch_type1 == 12L || ch_type1 == 1121L)
                {
                    str = str + ":" + GetText("Abdomen");
                    channel_type = 1121;
                }
            }
            else if (ch_cattype == DTChCatType.SPO2)
            {
                str = "SPO2";
                channel_type = 1025;
                if (ch_type1 == 1L || ch_type1 == 1025L)
                    channel_type = 1025;
                else if (ch_type1 == 2L || ch_type1 == 1026L)
                {
                    str += ":2";
                    channel_type = 1026;
                }
                else if (ch_type1 == 3L || ch_type1 == 1027L)
                {
                    str += ":3";
                    channel_type = 1027;
                }
                else if (ch_type1 == 4L || ch_type1 == 1083L)
                {
                    // Sub-indexes 4 to 8 reuse the SPO2 category for other gas and saturation
                    // readings and replace the name instead of appending. For example, 4 or 1083
                    // gives PCO2 with 1083, and 8 or 1094 gives xSPO2 with 1094.
                    str = "PCO2";
                    channel_type = 1083;
                }
                else if (ch_type1 == 5L || ch_type1 == 1084L)
                {
                    str = "FSPO2";
                    channel_type = 1084;
                }
                else if (ch_type1 == 6L || ch_type1 == 1090L)
                {
                    str = "FiO2";
                    channel_type = 1090;
                }
                else if (ch_type1 == 7L || ch_type1 == 1091L)
                {
                    str = "SAO2";
                    channel_type = 1091;
                }
                else if (ch_type1 == 8L || ch_type1 == 1094L)
                {
                    str = "xSPO2";
                    channel_type = 1094;
                }
            }
            else if (ch_cattype == DTChCatType.HeartRate)
            {
                str = "HR";
                channel_type = 1028;
                // Sub-indexes 1 and 2 both display HR but keep separate codes, 1028 and 1087, so
                // only the code tells them apart. Sub-indexes 5 and 6 give FHR1 and FHR2, and 3 or
                // 4 keep the default HR and 1028.
                if (ch_type1 == 1L || ch_type1 == 1028L)
                {
                    str = "HR";
                    channel_type = 1028;
                }
                else if (ch_type1 == 2L || ch_type1 == 1087L)
                {
                    str = "HR";
                    channel_type = 1087;
                }
                else if (ch_type1 == 5L || ch_type1 == 1085L)
                {
                    str = "FHR1";
                    channel_type = 1085;
                }
                else if (ch_type1 == 6L || ch_type1 == 1086L)
                {
                    str = "FHR2";
                    channel_type = 1086;
                }
            }
            else if (ch_cattype == DTChCatType.RespirationFlow)
            {
                str = GetText("Respiration");
                channel_type = 1029;
                // Values 101 to 105 further down only change the name, to LP, HP, Out, Wave or
                // WaveAmp, and leave the code at the default 1029. They have no combined-code
                // form, so GetChannelType returns 1029 for them, the same as for sub-index 1.
                if (ch_type1 == 1L || ch_type1 == 1029L)
                {
                    str = GetText("Respiration Wave");
                    channel_type = 1029;
                }
                else if (ch_type1 == 7L || ch_type1 == 1078L)
                {
                    str = GetText("Respiration Rate");
                    channel_type = 1078;
                }
                else if (ch_type1 == 16L || ch_type1 == 1120L)
                {
                    str = GetText("Airflow") + " " + GetText("Therm");
                    channel_type = 1120;
                }
                else if (ch_type1 == 17L || ch_type1 == 1119L)
                {
                    str = GetText("Airflow") + " " + GetText("Pressure");
                    channel_type = 1119;
                }
                else if (ch_type1 == 18L || ch_type1 == 1159L)
                {
                    str = GetText("Airflow") + " " + GetText("Imp");
                    channel_type = 1159;
                }
                else if (ch_type1 == 19L || ch_type1 == 1173L)
                {
                    str = GetText("Airflow") + " " + GetText("Calc") + " " + GetText("Imp");
                    channel_type = 1173;
                }
                else if (ch_type1 == 101L)
                    str = "LP";
                else if (ch_type1 == 102L)
                    str = "HP";
                else if (ch_type1 == 103L)
                    str = "Out";
                else if (ch_type1 == 104L)
                    str = "Wave";
                else if (ch_type1 == 105L)
                    str = "WaveAmp";
            }
            else if (ch_cattype == DTChCatType.Respiration)
            {
                // Each respiration measurement gets a sub-index from 1 to 17. The default code
                // here is 1261, not the 1029 used by RespirationFlow. Both tables have a
                // Respiration Rate entry at sub-index 7, with code 1078 there and 1260 here.
                str = GetText("Respiration");
                channel_type = 1261;
                if (ch_type1 == 1L || ch_type1 == 1261L)
                {
                    str = GetText("Respiration");
                    channel_type = 1261;
                }
                else if (ch_type1 == 2L || ch_type1 == 1073L)
                {
                    str = GetText("Insp. Time");
                    channel_type = 1073;
                }
                else if (ch_type1 == 3L || ch_type1 == 1074L)
                {
                    str = GetText("Exp. Time");
                    channel_type = 1074;
                }
                else if (ch_type1 == 4L || ch_type1 == 1075L)
                {
                    str = GetText("Insp. Tidal Volume");
                    channel_type = 1075;
                }
                else if (ch_type1 == 5L || ch_type1 == 1076L)
                {
                    str = GetText("Exp. Tidal Volume");
                    channel_type = 1076;
                }
                else if (ch_type1 == 6L || ch_type1 == 1077L)
                {
                    str = GetText("I:E Ratio");
                    channel_type = 1077;
                }
                else if (ch_type1 == 7L || ch_type1 == 1260L)
                {
                    str = GetText("Respiration Rate");
                    channel_type = 1260;
                }
                else if (ch_type1 == 8L || ch_type1 == 1079L)
                {
                    str = GetText("Respiration Pressure");
                    channel_type = 1079;
                }
                else if (ch_type1 == 9L || ch_type1 == 1080L)
                {
                    str = GetText("Mean Respiration Pressure");
                    channel_type = 1080;
                }
                else if (ch_type1 == 10L || ch_type1 == 1081L)
                {
                    str = GetText("Respiration Leaks");
                    channel_type = 1081;
                }
                else if (ch_type1 == 11L || ch_type1 == 1082L)
                {
                    str = GetText("Tidal Volume");
                    channel_type = 1082;
                }
                else if (ch_type1 == 12L || ch_type1 == 1088L)
                {
                    str = GetText("Insp. Volume per Minute");
                    channel_type = 1088;
                }
                else if (ch_type1 == 13L || ch_type1 == 1089L)
                {
                    str = GetText("Exp. Volume per Minute");
                    channel_type = 1089;
                }
                else if (ch_type1 == 14L || ch_type1 == 1095L)
                {
                    str = GetText("Expiratory Positive Airway Pressure");
                    channel_type = 1095;
                }
                else if (ch_type1 == 15L || ch_type1 == 1111L)
                {
                    str = GetText("Minute Ventilation");
                    channel_type = 1111;
                }
                else if (ch_type1 == 16L || ch_type1 == 1158L)
                {
                    str = GetText("Effort Belt Phase");
                    channel_type = 1158;
                }
                else if (ch_type1 == 17L || ch_type1 == 1192L)
                {
                    str = GetText("RSA");
                    channel_type = 1192;
                }
            }
            else if (ch_cattype == DTChCatType.Events)
            {
                // Sub-indexes 2, 3 and 4 select the ECG, sleep and EEG event streams with codes
                // 1096, 1149 and 1150. Anything else keeps the generic Events code 1030.
                str = GetText("Events");
                channel_type = 1030;
                if (ch_type1 == 2L || ch_type1 == 1096L)
                {
                    str = "ECG " + GetText("Events");
                    channel_type = 1096;
                }
                else if (ch_type1 == 3L || ch_type1 == 1149L)
                {
                    str = GetText("Sleep") + " " + GetText("Events");
                    channel_type = 1149;
                }
                else if (ch_type1 == 4L || ch_type1 == 1150L)
                {
                    str = GetText("EEG") + " " + GetText("Events");
                    channel_type = 1150;
                }
            }
            else if (ch_cattype == DTChCatType.EEG)
            {
                // EEG has the largest table. Sub-indexes 2 to 11 are numbered and E entries; 12 to
                // 42 single-site labels; 63 to 75 and 81 to 117 further sites and reference or
                // derived entries; 120 and 136 raw entries; and 203 to 243 pairs written as A-B.
                // Any value not listed keeps EEG with code 1031.
                str = "EEG";
                channel_type = 1031;
                // Numbered entries for sub-indexes 2 to 9 append a digit one less than the
                // sub-index. Their codes don't follow sub-index order; for example, 4 maps to 1118
                // and 5 maps to 1117.
                if (ch_type1 == 2L || ch_type1 == 1174L)
                {
                    str += ":1";
                    channel_type = 1174;
                }
                else if (ch_type1 == 3L || ch_type1 == 1175L)
                {
                    str += ":2";
                    channel_type = 1175;
                }
                else if (ch_type1 == 4L || ch_type1 == 1118L)
                {
                    str += ":3";
                    channel_type = 1118;
                }
                else if (ch_type1 == 5L || ch_type1 == 1117L)
                {
                    str += ":4";
                    channel_type = 1117;
                }
                else if (ch_type1 == 6L || ch_type1 == 1129L)
                {
                    str += ":5";
                    channel_type = 1129;
                }
                else if (ch_type1 == 7L || ch_type1 == 1128L)
                {
                    str += ":6";
                    channel_type = 1128;
                }
                else if (ch_type1 == 8L || ch_type1 == 1130L)
                {
                    str += ":7";
                    channel_type = 1130;
                }
                else if (ch_type1 == 9L || ch_type1 == 1131L)
                {
                    str += ":8";
                    channel_type = 1131;
                }
                else if (ch_type1 == 10L || ch_type1 == 1132L)
                {
                    str += ":E1";
                    channel_type = 1132;
                }
                else if (ch_type1 == 11L || ch_type1 == 1133L)
                {
                    str += ":E2";
                    channel_type = 1133;
                }
                else if (ch_type1 == 12L || ch_type1 == 1193L)
                {
                    str += ":FP1";
                    channel_type = 1193;
                }
                else if (ch_type1 == 13L || ch_type1 == 1194L)
                {
                    str += ":F3";
                    channel_type = 1194;
                }
                else if (ch_type1 == 14L || ch_type1 == 1195L)
                {
                    str += ":C3";
                    channel_type = 1195;
                }
                else if (ch_type1 == 15L || ch_type1 == 1196L)
                {
                    str += ":P3";
                    channel_type = 1196;
                }
                else if (ch_type1 == 16L || ch_type1 == 1197L)
                {
                    str += ":O1";
                    channel_type = 1197;
                }
                else if (ch_type1 == 17L || ch_type1 == 1198L)
                {
                    str += ":F7";
                    channel_type = 1198;
                }
                else if (ch_type1 == 18L || ch_type1 == 1199L)
                {
                    str += ":T3";
                    channel_type = 1199;
                }
                else if (ch_type1 == 19L || ch_type1 == 1200L)
                {
                    str += ":T5";
                    channel_type = 1200;
                }
                else if (ch_type1 == 20L || ch_type1 == 1201L)
                {
                    str += ":Fz";
                    channel_type = 1201;
                }
                else if (ch_type1 == 21L || ch_type1 == 1202L)
                {
                    str += ":FCz";
                    channel_type = 1202;
                }
                else if (ch_type1 == 22L || ch_type1 == 1203L)
                {
                    str += ":CP3";
                    channel_type = 1203;
                }
                else if (ch_type1 == 23L || ch_type1 == 1204L)
                {
                    str += ":FC3";
                    channel_type = 1204;
                }
                else if (ch_type1 == 24L || ch_type1 == 1205L)
                {
                    str += ":TP7";
                    channel_type = 1205;
                }
                else if (ch_type1 == 25L || ch_type1 == 1206L)
                {
                    str += ":FPz";
                    channel_type = 1206;
                }
                else if (ch_type1 == 26L || ch_type1 == 1207L)
                {
                    str += ":FT7";
                    channel_type = 1207;
                }
                else if (ch_type1 == 27L || ch_type1 == 1208L)
                {
                    str += ":FP2";
                    channel_type = 1208;
                }
                else if (ch_type1 == 28L || ch_type1 == 1209L)
                {
                    str += ":F4";
                    channel_type = 1209;
                }
                else if (ch_type1 == 29L || ch_type1 == 1210L)
                {
                    str += ":C4";
                    channel_type = 1210;
                }
                else if (ch_type1 == 30L || ch_type1 == 1211L)
                {
                    str += ":P4";
                    channel_type = 1211;
                }
                else if (ch_type1 == 31L || ch_type1 == 1212L)
                {
                    str += ":O2";
                    channel_type = 1212;
                }
                else if (ch_type1 == 32L || ch_type1 == 1213L)
                {
                    str += ":F8";
                    channel_type = 1213;
                }
                else if (ch_type1 == 33L || ch_type1 == 1214L)
                {
                    str += ":T4";
                    channel_type = 1214;
                }
                else if (ch_type1 == 34L || ch_type1 == 1215L)
                {
                    str += ":T6";
                    channel_type = 1215;
                }
                else if (ch_type1 == 35L || ch_type1 == 1216L)
                {
                    str += ":Cz";
                    channel_type = 1216;
                }
                else if (ch_type1 == 36L || ch_type1 == 1217L)
                {
                    str += ":Pz";
                    channel_type = 1217;
                }
                else if (ch_type1 == 37L || ch_type1 == 1218L)
                {
                    str += ":CPz";
                    channel_type = 1218;
                }
                else if (ch_type1 == 38L || ch_type1 == 1219L)
                {
                    str += ":CP4";
                    channel_type = 1219;
                }
                else if (ch_type1 == 39L || ch_type1 == 1220L)
                {
                    str += ":FC4";
                    channel_type = 1220;
                }
                else if (ch_type1 == 40L || ch_type1 == 1221L)
                {
                    str += ":TP8";
                    channel_type = 1221;
                }
                else if (ch_type1 == 41L || ch_type1 == 1222L)
                {
                    str += ":Oz";
                    channel_type = 1222;
                }
                else if (ch_type1 == 42L || ch_type1 == 1223L)
                {
                    str += ":FT8";
                    channel_type = 1223;
                }
                else if (ch_type1 == 203L || ch_type1 == 1224L)
                {
                    // Pair sub-indexes 203 to 222 map in order to codes 1224 to 1243, so code =
                    // sub-index + 1021. Later pairs from 223 use codes from 1444 upward.
                    // Sub-indexes 225 and 240 have no entry and keep plain EEG with 1031.
                    str += ":FP1-F7";
                    channel_type = 1224;
                }
                else if (ch_type1 == 204L || ch_type1 == 1225L)
                {
                    str += ":F7-T3";
                    channel_type = 1225;
                }
                else if (ch_type1 == 205L || ch_type1 == 1226L)
                {
                    str += ":T3-T5";
                    channel_type = 1226;
                }
                else if (ch_type1 == 206L || ch_type1 == 1227L)
                {
                    str += ":T5-O1";
                    channel_type = 1227;
                }
                else if (ch_type1 == 207L || ch_type1 == 1228L)
                {
                    str += ":FP1-F3";
                    channel_type = 1228;
                }
                else if (ch_type1 == 208L || ch_type1 == 1229L)
                {
                    str += ":F3-C3";
                    channel_type = 1229;
                }
                else if (ch_type1 == 209L || ch_type1 == 1230L)
                {
                    str += ":C3-P3";
                    channel_type = 1230;
                }
                else if (ch_type1 == 210L || ch_type1 == 1231L)
                {
                    str += ":P3-O1";
                    channel_type = 1231;
                }
                else if (ch_type1 == 211L || ch_type1 == 1232L)
                {
                    str += ":FP1-Fz";
                    channel_type = 1232;
                }
                else if (ch_type1 == 212L || ch_type1 == 1233L)
                {
                    str += ":Fz-Cz";
                    channel_type = 1233;
                }
                else if (ch_type1 == 213L || ch_type1 == 1234L)
                {
                    str += ":Cz-Pz";
                    channel_type = 1234;
                }
                else if (ch_type1 == 214L || ch_type1 == 1235L)
                {
                    str += ":Pz-O1";
                    channel_type = 1235;
                }
                else if (ch_type1 == 243L || ch_type1 == 1464L)
                {
                    // Sub-index 243 sits out of numeric order in this chain. Every test is an
                    // equality check, so its position has no effect on the result.
                    str += ":Pz-O2";
                    channel_type = 1464;
                }
                else if (ch_type1 == 215L || ch_type1 == 1236L)
                {
                    str += ":FP2-F4";
                    channel_type = 1236;
                }
                else if (ch_type1 == 216L || ch_type1 == 1237L)
                {
                    str += ":F4-C4";
                    channel_type = 1237;
                }
                else if (ch_type1 == 217L || ch_type1 == 1238L)
                {
                    str += ":C4-P4";
                    channel_type = 1238;
                }
                else if (ch_type1 == 218L || ch_type1 == 1239L)
                {
                    str += ":P4-O2";
                    channel_type = 1239;
                }
                else if (ch_type1 == 219L || ch_type1 == 1240L)
                {
                    str += ":FP2-F8";
                    channel_type = 1240;
                }
                else if (ch_type1 == 220L || ch_type1 == 1241L)
                {
                    str += ":F8-T4";
                    channel_type = 1241;
                }
                else if (ch_type1 == 221L || ch_type1 == 1242L)
                {
                    str += ":T4-T6";
                    channel_type = 1242;
                }
                else if (ch_type1 == 222L || ch_type1 == 1243L)
                {
                    str += ":T6-O2";
                    channel_type = 1243;
                }
                else if (ch_type1 == 223L || ch_type1 == 1444L)
                {
                    str += ":F7-FP1";
                    channel_type = 1444;
                }
                else if (ch_type1 == 224L || ch_type1 == 1445L)
                {
                    str += ":FP1-FP2";
                    channel_type = 1445;
                }
                else if (ch_type1 == 226L || ch_type1 == 1447L)
                {
                    str += ":F7-F3";
                    channel_type = 1447;
                }
                else if (ch_type1 == 227L || ch_type1 == 1448L)
                {
                    str += ":F3-Fz";
                    channel_type = 1448;
                }
                else if (ch_type1 == 228L || ch_type1 == 1449L)
                {
                    str += ":Fz-F4";
                    channel_type = 1449;
                }
                else if (ch_type1 == 229L || ch_type1 == 1450L)
                {
                    str += ":F4-F8";
                    channel_type = 1450;
                }
                else if (ch_type1 == 230L || ch_type1 == 1451L)
                {
                    str += ":M1-T3";
                    channel_type = 1451;
                }
                else if (ch_type1 == 231L || ch_type1 == 1452L)
                {
                    str += ":T3-C3";
                    channel_type = 1452;
                }
                else if (ch_type1 == 232L || ch_type1 == 1453L)
                {
                    str += ":C3-Cz";
                    channel_type = 1453;
                }
                else if (ch_type1 == 233L || ch_type1 == 1454L)
                {
                    str += ":Cz-C4";
                    channel_type = 1454;
                }
                else if (ch_type1 == 234L || ch_type1 == 1455L)
                {
                    str += ":C4-T4";
                    channel_type = 1455;
                }
                else if (ch_type1 == 235L || ch_type1 == 1456L)
                {
                    str += ":T4-M2";
                    channel_type = 1456;
                }
                else if (ch_type1 == 236L || ch_type1 == 1457L)
                {
                    str += ":T5-P3";
                    channel_type = 1457;
                }
                else if (ch_type1 == 237L || ch_type1 == 1458L)
                {
                    str += ":P3-Pz";
                    channel_type = 1458;
                }
                else if (ch_type1 == 238L || ch_type1 == 1459L)
                {
                    str += ":Pz-P4";
                    channel_type = 1459;
                }
                else if (ch_type1 == 239L || ch_type1 == 1460L)
                {
                    str += ":P4-T6";
                    channel_type = 1460;
                }
                else if (ch_type1 == 241L || ch_type1 == 1462L)
                {
                    str += ":O1-O2";
                    channel_type = 1462;
                }
                else if (ch_type1 == 242L || ch_type1 == 1461L)
                {
                    str += ":O2-T6";
                    channel_type = 1461;
                }
                else if (ch_type1 == 63L || ch_type1 == 1256L)
                {
                    // Sub-indexes 63 to 69 map to codes 1256 to 1265, with 65 handled further
                    // down. The codes skip from 1259 to 1263 because 1258 belongs to the Ref entry
                    // and 1260 to 1262 belong to the Respiration and Segment categories.
                    str += ":M1";
                    channel_type = 1256;
                }
                else if (ch_type1 == 64L || ch_type1 == 1257L)
                {
                    str += ":M2";
                    channel_type = 1257;
                }
                else if (ch_type1 == 66L || ch_type1 == 1259L)
                {
                    str += ":Nz";
                    channel_type = 1259;
                }
                else if (ch_type1 == 67L || ch_type1 == 1263L)
                {
                    str += ":Avg";
                    channel_type = 1263;
                }
                else if (ch_type1 == 68L || ch_type1 == 1264L)
                {
                    str += ":Av1";
                    channel_type = 1264;
                }
                else if (ch_type1 == 69L || ch_type1 == 1265L)
                {
                    str += ":Av2";
                    channel_type = 1265;
                }
                else if (ch_type1 == 81L || ch_type1 == 1401L)
                {
                    // Sub-indexes 81 to 97 map one to one onto codes 1401 to 1417, so code =
                    // sub-index + 1320 across this run; for example, 88 gives CP1 at 1408.
                    str += ":AF3";
                    channel_type = 1401;
                }
                else if (ch_type1 == 82L || ch_type1 == 1402L)
                {
                    str += ":F1";
                    channel_type = 1402;
                }
                else if (ch_type1 == 83L || ch_type1 == 1403L)
                {
                    str += ":F5";
                    channel_type = 1403;
                }
                else if (ch_type1 == 84L || ch_type1 == 1404L)
                {
                    str += ":FC1";
                    channel_type = 1404;
                }
                else if (ch_type1 == 85L || ch_type1 == 1405L)
                {
                    str += ":FC5";
                    channel_type = 1405;
                }
                else if (ch_type1 == 86L || ch_type1 == 1406L)
                {
                    str += ":C1";
                    channel_type = 1406;
                }
                else if (ch_type1 == 87L || ch_type1 == 1407L)
                {
                    str += ":C5";
                    channel_type = 1407;
                }
                else if (ch_type1 == 88L || ch_type1 == 1408L)
                {
                    str += ":CP1";
                    channel_type = 1408;
                }
                else if (ch_type1 == 89L || ch_type1 == 1409L)
                {
                    str += ":CP5";
                    channel_type = 1409;
                }
                else if (ch_type1 == 90L || ch_type1 == 1410L)
                {
                    str += ":P1";
                    channel_type = 1410;
                }
                else if (ch_type1 == 91L || ch_type1 == 1411L)
                {
                    str += ":P5";
                    channel_type = 1411;
                }
                else if (ch_type1 == 92L || ch_type1 == 1412L)
                {
                    str += ":PO3";
                    channel_type = 1412;
                }
                else if (ch_type1 == 93L || ch_type1 == 1413L)
                {
                    str += ":PO5";
                    channel_type = 1413;
                }
                else if (ch_type1 == 94L || ch_type1 == 1414L)
                {
                    str += ":PO7";
                    channel_type = 1414;
                }
                else if (ch_type1 == 95L || ch_type1 == 1415L)
                {
                    str += ":CB1";
                    channel_type = 1415;
                }
                else if (ch_type1 == 96L || ch_type1 == 1416L)
                {
                    str += ":AF7";
                    channel_type = 1416;
                }
                else if (ch_type1 == 97L || ch_type1 == 1417L)
                {
                    str += ":FT9";
                    channel_type = 1417;
                }
                else if (ch_type1 == 71L || ch_type1 == 1418L)
                {
                    // Sub-indexes 71 and 72 continue the code run at 1418 and 1419, even though
                    // they are smaller numbers than the 81 block before them.
                    str += ":POz";
                    channel_type = 1418;
                }
                else if (ch_type1 == 72L || ch_type1 == 1419L)
                {
                    str += ":AFz";
                    channel_type = 1419;
                }
                else if (ch_type1 == 101L || ch_type1 == 1421L)
                {
                    // Sub-indexes 101 to 117 map to codes 1421 to 1437, again code = sub-index +
                    // 1320. This mirrors the 81 to 97 run, 20 sub-indexes and 20 codes later; for
                    // example, 104 gives FC2 at 1424.
                    str += ":AF4";
                    channel_type = 1421;
                }
                else if (ch_type1 == 102L || ch_type1 == 1422L)
                {
                    str += ":F2";
                    channel_type = 1422;
                }
                else if (ch_type1 == 103L || ch_type1 == 1423L)
                {
                    str += ":F6";
                    channel_type = 1423;
                }
                else if (ch_type1 == 104L || ch_type1 == 1424L)
                {
                    str += ":FC2";
                    channel_type = 1424;
                }
                else if (ch_type1 == 105L || ch_type1 == 1425L)
                {
                    str += ":FC6";
                    channel_type = 1425;
                }
                else if (ch_type1 == 106L || ch_type1 == 1426L)
                {
                    str += ":C2";
                    channel_type = 1426;
                }
                else if (ch_type1 == 107L || ch_type1 == 1427L)
                {
                    str += ":C6";
                    channel_type = 1427;
                }
                else if (ch_type1 == 108L || ch_type1 == 1428L)
                {
                    str += ":CP2";
                    channel_type = 1428;
                }
                else if (ch_type1 == 109L || ch_type1 == 1429L)
                {
                    str += ":CP6";
                    channel_type = 1429;
                }
                else if (ch_type1 == 110L || ch_type1 == 1430L)
                {
                    str += ":P2";
                    channel_type = 1430;
                }
                else if (ch_type1 == 111L || ch_type1 == 1431L)
                {
                    str += ":P6";
                    channel_type = 1431;
                }
                else if (ch_type1 == 112L || ch_type1 == 1432L)
                {
                    str += ":PO6";
                    channel_type = 1432;
                }
                else if (ch_type1 == 113L || ch_type1 == 1433L)
                {
                    str += ":PO4";
                    channel_type = 1433;
                }
                else if (ch_type1 == 114L || ch_type1 == 1434L)
                {
                    str += ":PO8";
                    channel_type = 1434;
                }
                else if (ch_type1 == 115L || ch_type1 == 1435L)
                {
                    str += ":CB2";
                    channel_type = 1435;
                }
                else if (ch_type1 == 116L || ch_type1 == 1436L)
                {
                    str += ":AF8";
                    channel_type = 1436;
                }
                else if (ch_type1 == 117L || ch_type1 == 1437L)
                {
                    str += ":FT10";
                    channel_type = 1437;
                }
                else if (ch_type1 == 65L || ch_type1 == 1258L)
                {
                    // These reference, ground, derived and raw entries are repeated in the EEGraw
                    // category below with the same codes, so either category resolves them. The
                    // reverse lookup reports EEGraw for all seven of these codes.
                    str += ":Ref";
                    channel_type = 1258;
                }
                else if (ch_type1 == 70L || ch_type1 == 1267L)
                {
                    str += ":Gnd";
                    channel_type = 1267;
                }
                else if (ch_type1 == 73L || ch_type1 == 1465L)
                {
                    str += ":CSD";
                    channel_type = 1465;
                }
                else if (ch_type1 == 74L || ch_type1 == 1471L)
                {
                    str += ":Laplacian";
                    channel_type = 1471;
                }
                else if (ch_type1 == 75L || ch_type1 == 1472L)
                {
                    str += ":RefAdj";
                    channel_type = 1472;
                }
                else if (ch_type1 == 120L || ch_type1 == 1269L)
                {
                    str += ":Fz raw";
                    channel_type = 1269;
                }
                else if (ch_type1 == 136L || ch_type1 == 1268L)
                {
                    str += ":Pz raw";
                    channel_type = 1268;
                }
            }
            else if (ch_cattype == DTChCatType.EEGraw)
            {
                // EEGraw recognizes only the seven reference and raw entries. Any other value
                // keeps the name EEGraw and code 1269, which is the same code as the Fz raw entry.
                str = "EEGraw";
                // Because the default is 1269, GetChannelType(EEGraw, x) returns 1269 for every
                // unlisted x, and CheckChType1 would then decode that code back to sub-index 120.
                channel_type = 1269;
                if (ch_type1 == 65L || ch_type1 == 1258L)
                {
                    str += ":Ref";
                    channel_type = 1258;
                }
                else if (ch_type1 == 70L || ch_type1 == 1267L)
                {
                    str += ":Gnd";
                    channel_type = 1267;
                }
                else if (ch_type1 == 73L || ch_type1 == 1465L)
                {
                    str += ":CSD";
                    channel_type = 1465;
                }
                else if (ch_type1 == 74L || ch_type1 == 1471L)
                {
                    str += ":Laplacian";
                    channel_type = 1471;
                }
                else if (ch_type1 == 75L || ch_type1 == 1472L)
                {
                    str += ":RefAdj";
                    channel_type = 1472;
                }
                else if (ch_type1 == 120L || ch_type1 == 1269L)
                {
                    str += ":Fz raw";
                    channel_type = 1269;
                }
                else if (ch_type1 == 136L || ch_type1 == 1268L)
                {
                    str += ":Pz raw";
                    channel_type = 1268;
                }
            }
            else if (ch_cattype == DTChCatType.Temperature)
            {
                // Sub-indexes 2 and 3 replace the name with two GetText results joined by a space,
                // giving codes 1112 and 1113; any other value keeps the plain Temperature name and
                // code 1032.
                str = GetText("Temperature");
                channel_type = 1032;
                if (ch_type1 == 2L || ch_type1 == 1112L)
                {
                    str = GetText("Skin") + " " + GetText("Temperature");
                    channel_type = 1112;
                }
                else if (ch_type1 == 3L || ch_type1 == 1113L)
                {
                    str = GetText("Rectal") + " " + GetText("Temperature");
                    channel_type = 1113;
                }
            }
            else if (ch_cattype == DTChCatType.Speed)
            {
                str = GetText("Speed");
                channel_type = 1033;
            }
            else if (ch_cattype == DTChCatType.Force)
            {
                str = GetText("Force");
                channel_type = 1034;
            }
            else if (ch_cattype == DTChCatType.Direction)
            {
                // The Direction category is displayed as Acceleration. Its default code 1093
                // covers the unqualified channel, and sub-indexes 1 to 3 add an x, y or z suffix
                // with codes 1035 to 1037.
                str = GetText("Acceleration");
                channel_type = 1093;
                if (ch_type1 == 1L || ch_type1 == 1035L)
                {
                    str += ":x";
                    channel_type = 1035;
                }
                else if (ch_type1 == 2L || ch_type1 == 1036L)
                {
                    str += ":y";
                    channel_type = 1036;
                }
                else if (ch_type1 == 3L || ch_type1 == 1037L)
                {
                    str += ":z";
                    channel_type = 1037;
                }
            }
            else if (ch_cattype == DTChCatType.BloodPressure)
            {
                // Blood pressure sub-indexes: 2, 3 and 6 give the first systolic, diastolic and
                // cuff set (1039, 1040, 1041); 4, 5 and 7 the second; 10 to 12 and 14 to 16 the
                // third and fourth; and 8 and 9 the calculated values. Sub-index order and code
                // order differ: 6 maps to 1041 but 4 maps to 1042, and in the fourth set diastolic
                // is 1169 while cuff is 1168.
                str = "BP";
                channel_type = 1038;
                if (ch_type1 == 1L || ch_type1 == 1038L)
                    channel_type = 1038;
                else if (ch_type1 == 2L || ch_type1 == 1039L)
                {
                    str = str + ":" + GetText("Systolic");
                    channel_type = 1039;
                }
                else if (ch_type1 == 3L || ch_type1 == 1040L)
                {
                    str = str + ":" + GetText("Diastolic");
                    channel_type = 1040;
                }
                else if (ch_type1 == 6L || ch_type1 == 1041L)
                {
                    str = str + ":" + GetText("Cuff");
                    channel_type = 1041;
                }
                else if (ch_type1 == 4L || ch_type1 == 1042L)
                {
                    str = str + ":" + GetText("Systolic") + " 2";
                    channel_type = 1042;
                }
                else if (ch_type1 == 5L || ch_type1 == 1043L)
                {
                    str = str + ":" + GetText("Diastolic") + " 2";
                    channel_type = 1043;
                }
                else if (ch_type1 == 7L || ch_type1 == 1044L)
                {
                    str = str + ":" + GetText("Cuff") + " 2";
                    channel_type = 1044;
                }
                else if (ch_type1 == 10L || ch_type1 == 1164L)
                {
                    str = str + ":" + GetText("Systolic") + " 3";
                    channel_type = 1164;
                }
                else if (ch_type1 == 11L || ch_type1 == 1165L)
                {
                    str = str + ":" + GetText("Diastolic") + " 3";
                    channel_type = 1165;
                }
                else if (ch_type1 == 12L || ch_type1 == 1166L)
                {
                    str = str + ":" + GetText("Cuff") + " 3";
                    channel_type = 1166;
                }
                else if (ch_type1 == 14L || ch_type1 == 1167L)
                {
                    str = str + ":" + GetText("Systolic") + " 4";
                    channel_type = 1167;
                }
                else if (ch_type1 == 15L || ch_type1 == 1169L)
                {
                    str = str + ":" + GetText("Diastolic") + " 4";
                    channel_type = 1169;
                }
                else if (ch_type1 == 16L || ch_type1 == 1168L)
                {
                    str = str + ":" + GetText("Cuff") + " 4";
                    channel_type = 1168;
                }
                else if (ch_type1 == 8L || ch_type1 == 1162L)
                {
                    str = str + ":" + GetText("Systolic") + " " + GetText("Calc");
                    channel_type = 1162;
                }
                else if (ch_type1 == 9L || ch_type1 == 1163L)
                {
                    str = str + ":" + GetText("Diastolic") + " " + GetText("Calc");
                    channel_type = 1163;
                }
            }
            else if (ch_cattype == DTChCatType.Altitude)
            {
                str = GetText("Altitude");
                channel_type = 1045;
            }
            else if (ch_cattype == DTChCatType.Power)
            {
                str = GetText("Power");
                channel_type = 1046;
            }
            else if (ch_cattype == DTChCatType.Cadence)
            {
                str = "RPM-" + GetText("Cadence");
                channel_type = 1047;
            }
            else if (ch_cattype == DTChCatType.GPSLocation)
            {
                // GPS sub-indexes 1 and 2 append latitude or longitude. Sub-index 3 switches to a
                // plain Distance name with code 1050, which is separate from the Distance
                // category's code 1254 further down.
                str = "GPS";
                channel_type = 1048;
                if (ch_type1 == 1L || ch_type1 == 1048L)
                {
                    str = str + ":" + GetText("Latitude");
                    channel_type = 1048;
                }
                else if (ch_type1 == 2L || ch_type1 == 1049L)
                {
                    str = str + ":" + GetText("Longitude");
                    channel_type = 1049;
                }
                else if (ch_type1 == 3L || ch_type1 == 1050L)
                {
                    str = GetText("Distance");
                    channel_type = 1050;
                }
            }
            else if (ch_cattype == DTChCatType.Voltage)
            {
                str = "V-" + GetText("Voltage");
                channel_type = 1051;
            }
            else if (ch_cattype == DTChCatType.Resistance)
            {
                str = "R-" + GetText("Resistance");
                channel_type = 1052;
            }
            else if (ch_cattype == DTChCatType.ElectricCurrent)
            {
                str = "I-" + GetText("Electric Current");
                channel_type = 1053;
            }
            else if (ch_cattype == DTChCatType.Sound)
            {
                str = GetText("Sound");
                channel_type = 1054;
                // Sub-index 1 or 1054 skips the inner checks and stays at the Sound default. Only
                // 21 and 22 change anything, selecting the two snore channels with codes 1147 and
                // 1148.
                if (ch_type1 != 1L && ch_type1 != 1054L)
                {
                    if (ch_type1 == 21L || ch_type1 == 1147L)
                    {
                        str = str + GetText("Snore") + ":" + GetText("Mic");
                        channel_type = 1147;
                    }
                    else if (ch_type1 == 22L || ch_type1 == 1148L)
                    {
                        str = str + GetText("Snore") + ":" + GetText("Resp");
                        channel_type = 1148;
                    }
                }
            }
            else if (ch_cattype == DTChCatType.Decibels)
            {
                str = GetText("Decibels");
                channel_type = 1055;
            }
            else if (ch_cattype == DTChCatType.Weather)
            {
                str = GetText("Weather");
                channel_type = 1056;
            }
            else if (ch_cattype == DTChCatType.Price)
            {
                str = GetText("Price");
                channel_type = 1057;
            }
            else if (ch_cattype == DTChCatType.VO2)
            {
                str = "VO2";
                channel_type = 1058;
            }
            else if (ch_cattype == DTChCatType.Calories)
            {
                str = GetText("Calories");
                channel_type = 1059;
            }
            else if (ch_cattype == DTChCatType.Strides)
            {
                str = GetText("Strides");
                channel_type = 1060;
            }
            else if (ch_cattype == DTChCatType.DopplerWave)
            {
                str = GetText("Doppler Wave");
                channel_type = 1061;
            }
            else if (ch_cattype == DTChCatType.DopplerData)
            {
                str = "Doppler Data";
                channel_type = 1062;
            }
            else if (ch_cattype == DTChCatType.DopplerParam)
            {
                str = GetText("Doppler");
                channel_type = 1070;
                // Doppler parameter sub-indexes 1 to 7 each set a different suffix but all share
                // code 1070, and only sub-index 1 also accepts 1070 as input. The combined code
                // therefore can't tell these entries apart, and a reverse lookup of 1070 gives
                // sub-index 1.
                if (ch_type1 == 1L || ch_type1 == 1070L)
                {
                    str = str + ":Vp";
                    channel_type = 1070;
                }
                else if (ch_type1 == 2L)
                {
                    str = str + ":Vm";
                    channel_type = 1070;
                }
                else if (ch_type1 == 3L)
                {
                    str = str + ":Vd";
                    channel_type = 1070;
                }
                else if (ch_type1 == 4L)
                {
                    str = str + ":PI";
                    channel_type = 1070;
                }
                else if (ch_type1 == 5L)
                {
                    str = str + ":SD";
                    channel_type = 1070;
                }
                else if (ch_type1 == 6L)
                {
                    str = str + ":RI";
                    channel_type = 1070;
                }
                else if (ch_type1 == 7L)
                {
                    str = str + ":HR";
                    channel_type = 1070;
                }
            }
            else if (ch_cattype == DTChCatType.BioImpedance)
            {
                // Each of the three impedance components replaces the name and adds a letter in
                // parentheses. For example, 1 or 1063 gives the (Z) form, and 3 or 1065 the (X)
                // form with code 1065.
                str = GetText("Bio Impedance");
                channel_type = 1063;
                if (ch_type1 == 1L || ch_type1 == 1063L)
                {
                    str = GetText("Bio Impedance") + " (Z)";
                    channel_type = 1063;
                }
                else if (ch_type1 == 2L || ch_type1 == 1064L)
                {
                    str = GetText("Resistance") + " (R)";
                    channel_type = 1064;
                }
                else if (ch_type1 == 3L || ch_type1 == 1065L)
                {
                    str = GetText("Reactance") + " (X)";
                    channel_type = 1065;
                }
            }
            else if (ch_cattype == DTChCatType.DopplerSound)
            {
                str = GetText("Doppler Sound");
                channel_type = 1066;
            }
            else if (ch_cattype == DTChCatType.Frequency)
            {
                str = GetText("Frequency");
                channel_type = 1067;
            }
            else if (ch_cattype == DTChCatType.Segment)
            {
                str = GetText("Segment");
                channel_type = 1068;
                // Segment sub-index 3 gives the Test Type channel with code 1262. That code sits
                // numerically among the EEG codes but belongs to this category.
                if (ch_type1 == 1L || ch_type1 == 1068L)
                {
                    str = GetText("Segment");
                    channel_type = 1068;
                }
                else if (ch_type1 == 2L || ch_type1 == 1069L)
                {
                    str = GetText("Segment Mode");
                    channel_type = 1069;
                }
                else if (ch_type1 == 3L || ch_type1 == 1262L)
                {
                    str = GetText("Test Type");
                    channel_type = 1262;
                }
            }
            else if (ch_cattype == DTChCatType.Battery)
            {
                str = GetText("Battery");
                channel_type = 1071;
            }
            else if (ch_cattype == DTChCatType.Tocodynamometer)
            {
                str = GetText("Tocodynamometer");
                channel_type = 1072;
            }
            else if (ch_cattype == DTChCatType.EWS)
            {
                str = "EWS";
                channel_type = 1092;
            }
            else if (ch_cattype == DTChCatType.BodyPosition)
            {
                // Only sub-index 2 or 1135 refines body position, appending the Sleep text after a
                // colon. Everything else keeps 1134.
                str = GetText("Body Position");
                channel_type = 1134;
                if (ch_type1 == 2L || ch_type1 == 1135L)
                {
                    str = str + ":" + GetText("Sleep");
                    channel_type = 1135;
                }
            }
            else if (ch_cattype == DTChCatType.EOG)
            {
                str = GetText("EOG");
                channel_type = 1136;
                if (ch_type1 == 2L || ch_type1 == 1137L)
                {
                    str += ":LEOG";
                    channel_type = 1137;
                }
                else if (ch_type1 == 3L || ch_type1 == 1138L)
                {
                    str += ":REOG";
                    channel_type = 1138;
                }
            }
            else if (ch_cattype == DTChCatType.Effort)
            {
                str = GetText("Effort");
                channel_type = 1139;
                if (ch_type1 == 2L || ch_type1 == 1140L)
                {
                    str = str + ":" + GetText("Thorax");
                    channel_type = 1140;
                }
                else if (ch_type1 == 3L || ch_type1 == 1141L)
                {
                    str = str + ":" + GetText("Abdomen");
                    channel_type = 1141;
                }
            }
            else if (ch_cattype == DTChCatType.Stage)
            {
                str = GetText("Stage");
                channel_type = 1142;
                // In the Stage category, sub-index 2 renames to Environment and 3 to Sub-Stage.
                // The codes 1143, 1145 and 1146 skip 1144, which is the Video code.
                if (ch_type1 == 2L || ch_type1 == 1143L)
                {
                    str = GetText("Environment");
                    channel_type = 1143;
                }
                else if (ch_type1 == 3L || ch_type1 == 1145L)
                {
                    str = GetText("Sub") + "-" + GetText("Stage");
                    channel_type = 1145;
                }
                else if (ch_type1 == 4L || ch_type1 == 1146L)
                {
                    str = GetText("Sleep") + " " + GetText("Stage");
                    channel_type = 1146;
                }
            }
            else if (ch_cattype == DTChCatType.Video)
            {
                str = GetText("Video");
                channel_type = 1144;
                if (ch_type1 == 2L || ch_type1 == 1466L)
                {
                    str = GetText("Video") + " " + GetText("Images");
                    channel_type = 1466;
                }
            }
            else if (ch_cattype == DTChCatType.ICG)
            {
                str = GetText("ICG");
                channel_type = 1180;
                if (ch_type1 == 2L || ch_type1 == 1191L)
                {
                    str = GetText("Cardiac Output");
                    channel_type = 1191;
                }
                else if (ch_type1 == 3L || ch_type1 == 1181L)
                {
                    str = GetText("ACI");
                    channel_type = 1181;
                }
                else if (ch_type1 == 4L || ch_type1 == 1182L)
                {
                    str = GetText("Stroke Volume");
                    channel_type = 1182;
                }
                else if (ch_type1 == 5L || ch_type1 == 1183L)
                {
                    str = GetText("TFC");
                    channel_type = 1183;
                }
                else if (ch_type1 == 6L || ch_type1 == 1184L)
                {
                    str = GetText("SVR");
                    channel_type = 1184;
                }
                else if (ch_type1 == 7L || ch_type1 == 1185L)
                {
                    str = GetText("VET");
                    channel_type = 1185;
                }
                else if (ch_type1 == 8L || ch_type1 == 1186L)
                {
                    str = GetText("PEP");
                    channel_type = 1186;
                }
                else if (ch_type1 == 9L || ch_type1 == 1187L)
                {
                    str = GetText("STR");
                    channel_type = 1187;
                }
                else if (ch_type1 == 10L || ch_type1 == 1188L)
                {
                    str = GetText("SVRI");
                    channel_type = 1188;
                }
                else if (ch_type1 == 11L || ch_type1 == 1189L)
                {
                    str = GetText("TFCI");
                    channel_type = 1189;
                }
                else if (ch_type1 == 12L || ch_type1 == 1190L)
                {
                    str = GetText("Cardiac Index");
                    channel_type = 1190;
                }
            }
            else if (ch_cattype == DTChCatType.MCG)
            {
                str = "MCG";
                channel_type = 1246;
            }
            else if (ch_cattype == DTChCatType.MEG)
            {
                str = "MEG";
                channel_type = 1247;
            }
            else if (ch_cattype == DTChCatType.ERG)
            {
                str = "ERG";
                channel_type = 1248;
            }
            else if (ch_cattype == DTChCatType.Angle)
            {
                str = GetText("Angle");
                channel_type = 1249;
            }
            else if (ch_cattype == DTChCatType.Mass)
            {
                str = GetText("Mass");
                channel_type = 1250;
            }
            else if (ch_cattype == DTChCatType.Duration)
            {
                str = GetText("Duration");
                channel_type = 1251;
            }
            else if (ch_cattype == DTChCatType.Volume)
            {
                str = GetText("Volume");
                channel_type = 1252;
            }
            else if (ch_cattype == DTChCatType.Area)
            {
                str = GetText("Area");
                channel_type = 1253;
            }
            else if (ch_cattype == DTChCatType.Distance)
            {
                str = GetText("Distance");
                channel_type = 1254;
            }
            else if (ch_cattype == DTChCatType.Percentage)
            {
                str = GetText("Percentage");
                channel_type = 1255;
            }
            else if (ch_cattype == DTChCatType.Light)
            {
                str = GetText("Light");
                channel_type = 1245;
            }
            else if (ch_cattype == DTChCatType.Stimulator)
            {
                str = GetText("Stimulator");
                channel_type = 1270;
                // The Stimulator default and sub-index 2 both resolve to code 1270. Sub-index 1
                // therefore gives the plain Stimulator name while 2 gives Stimulator Type under
                // the same code, and passing 1270 itself gives the Type name.
                if (ch_type1 == 2L || ch_type1 == 1270L)
                {
                    str = GetText("Stimulator") + " " + GetText("Type");
                    channel_type = 1270;
                }
                else if (ch_type1 == 3L || ch_type1 == 1271L)
                {
                    str = GetText("Stimulator") + " " + GetText("Frequency");
                    channel_type = 1271;
                }
                else if (ch_type1 == 4L || ch_type1 == 1272L)
                {
                    str = GetText("Stimulator") + " " + GetText("Intensity");
                    channel_type = 1272;
                }
            }
            else if (ch_cattype == DTChCatType.NeuroFeedback)
            {
                str = GetText("NeuroFeedback");
                channel_type = 1467;
                // Each of the first two NeuroFeedback entries accepts three input forms: the
                // sub-index, the combined code, and one more value in the 10000s (11388 for the
                // first score, 12532 for the second).
                if (ch_type1 == 1L || ch_type1 == 1467L || ch_type1 == 11388L)
                {
                    str = GetText("NeuroFeedback") + " " + GetText("Score");
                    channel_type = 1467;
                }
                else if (ch_type1 == 2L || ch_type1 == 1468L || ch_type1 == 12532L)
                {
                    str = GetText("NeuroFeedback") + " " + GetText("Score") + "2";
                    channel_type = 1468;
                }
                else if (ch_type1 == 3L || ch_type1 == 1469L)
                {
                    str = GetText("NeuroFeedback") + " " + GetText("Threshold");
                    channel_type = 1469;
                }
                else if (ch_type1 == 4L || ch_type1 == 1470L)
                {
                    str = GetText("NeuroFeedback") + " " + GetText("Threshold") + "2";
                    channel_type = 1470;
                }
            }
            else if (ch_cattype == DTChCatType.DTParam || ch_cattype == DTChCatType.ECGParam ||
                     ch_cattype == DTChCatType.EEGParam || ch_cattype == DTChCatType.Sleep)
            {
                // The four parameter categories share one table with no default code. The name
                // starts as GetText of an empty key, and a match sets both name and code. Input
                // may be a parameter identifier in the 10000s or the combined code: 10017 and 1097
                // both give SDNN at 1097. An unmatched value leaves the code at 0, so the fallback
                // below may still copy a four-digit input into the code.
                str = GetText("");
                channel_type = 0;

                if (ch_type1 == 10017L || ch_type1 == 1097L)
                {
                    str = "SDNN";
                    channel_type = 1097;
                }
                else if (ch_type1 == 10020L || ch_type1 == 1098L)
                {
                    str = "VLF";
                    channel_type = 1098;
                }
                else if (ch_type1 == 10021L || ch_type1 == 1099L)
                {
                    str = "LF";
                    channel_type = 1099;
                }
                else if (ch_type1 == 10022L || ch_type1 == 1101L)
                {
                    str = "HF";
                    channel_type = 1101;
                }
                else if (ch_type1 == 10031L || ch_type1 == 1109L)
                {
                    str = "TP";
                    channel_type = 1109;
                }
                else if (ch_type1 == 10426L || ch_type1 == 1110L)
                {
                    str = "LF/HF";
                    channel_type = 1110;
                }
                else if (ch_type1 == 10345L || ch_type1 == 1100L)
                {
                    str = GetText("Relaxation Index");
                    channel_type = 1100;
                }
                else if (ch_type1 == 10049L || ch_type1 == 1102L)
                {
                    str = "QRS";
                    channel_type = 1102;
                }
                else if (ch_type1 == 10047L || ch_type1 == 1104L)
                {
                    str = "ST " + GetText("interval");
                    channel_type = 1104;
                }
                else if (ch_type1 == 10048L || ch_type1 == 1103L)
                {
                    str = "ST " + GetText("segment");
                    channel_type = 1103;
                }
                else if (ch_type1 == 11391L || ch_type1 == 1105L)
                {
                    str = "ST " + GetText("elevation");
                    channel_type = 1105;
                }
                else if (ch_type1 == 11392L || ch_type1 == 1114L)
                {
                    str = "ST " + GetText("delta");
                    channel_type = 1114;
                }
                else if (ch_type1 == 11390L || ch_type1 == 1107L)
                {
                    str = "QTc " + GetText("interval");
                    channel_type = 1107;
                }
                else if (ch_type1 == 11475L || ch_type1 == 1151L)
                {
                    str = GetText("Sleep Quality");
                    channel_type = 1151;
                }
                else if (ch_type1 == 10045L || ch_type1 == 1108L)
                {
                    str = "PR " + GetText("interval");
                    channel_type = 1108;
                }
                else if (ch_type1 == 10046L || ch_type1 == 1106L)
                {
                    str = "PR " + GetText("segment");
                    channel_type = 1106;
                }
                else if (ch_type1 == 10095L || ch_type1 == 1178L)
                {
                    str = GetText("Spectrogram");
                    channel_type = 1178;
                }
            }
            else if (ch_cattype == DTChCatType.Custom)
            {
                // Custom channels Ch1 to Ch40 follow code = 1300 + sub-index; for example, 7 gives
                // Ch7 at 1307. A sub-index above 40 keeps the GetText default name and code 1301.
                str = GetText("CH");
                channel_type = 1301;
                // Sub-index 1 and code 1301 repeat the default code; the only difference is the
                // literal Ch1 instead of the GetText result for CH.
                if (ch_type1 == 1L || ch_type1 == 1301L)
                {
                    str = "Ch1";
                    channel_type = 1301;
                }
                else if (ch_type1 == 2L || ch_type1 == 1302L)
                {
                    str = "Ch2";
                    channel_type = 1302;
                }
                else if (ch_type1 == 3L || ch_type1 == 1303L)
                {
                    str = "Ch3";
                    channel_type = 1303;
                }
                else if (ch_type1 == 4L || ch_type1 == 1304L)
                {
                    str = "Ch4";
                    channel_type = 1304;
                }
                else if (ch_type1 == 5L || ch_type1 == 1305L)
                {
                    str = "Ch5";
                    channel_type = 1305;
                }
                else if (ch_type1 == 6L || ch_type1 == 1306L)
                {
                    str = "Ch6";
                    channel_type = 1306;
                }
                else if (ch_type1 == 7L || ch_type1 == 1307L)
                {
                    str = "Ch7";
                    channel_type = 1307;
                }
                else if (ch_type1 == 8L || ch_type1 == 1308L)
                {
                    str = "Ch8";
                    channel_type = 1308;
                }
                else if (ch_type1 == 9L || ch_type1 == 1309L)
                {
                    str = "Ch9";
                    channel_type = 1309;
                }
                else if (ch_type1 == 10L || ch_type1 == 1310L)
                {
                    str = "Ch10";
                    channel_type = 1310;
                }
                else if (ch_type1 == 11L || ch_type1 == 1311L)
                {
                    str = "Ch11";
                    channel_type = 1311;
                }
                else if (ch_type1 == 12L || ch_type1 == 1312L)
                {
                    str = "Ch12";
                    channel_type = 1312;
                }
                else if (ch_type1 == 13L || ch_type1 == 1313L)
                {
                    str = "Ch13";
                    channel_type = 1313;
                }
                else if (ch_type1 == 14L || ch_type1 == 1314L)
                {
                    str = "Ch14";
                    channel_type = 1314;
                }
                else if (ch_type1 == 15L || ch_type1 == 1315L)
                {
                    str = "Ch15";
                    channel_type = 1315;
                }
                else if (ch_type1 == 16L || ch_type1 == 1316L)
                {
                    str = "Ch16";
                    channel_type = 1316;
                }
                else if (ch_type1 == 17L || ch_type1 == 1317L)
                {
                    str = "Ch17";
                    channel_type = 1317;
                }
                else if (ch_type1 == 18L || ch_type1 == 1318L)
                {
                    str = "Ch18";
                    channel_type = 1318;
                }
                else if (ch_type1 == 19L || ch_type1 == 1319L)
                {
                    str = "Ch19";
                    channel_type = 1319;
                }
                else if (ch_type1 == 20L || ch_type1 == 1320L)
                {
                    str = "Ch20";
                    channel_type = 1320;
                }
                else if (ch_type1 == 21L || ch_type1 == 1321L)
                {
                    str = "Ch21";
                    channel_type = 1321;
                }
                else if (ch_type1 == 22L || ch_type1 == 1322L)
                {
                    str = "Ch22";
                    channel_type = 1322;
                }
                else if (ch_type1 == 23L || ch_type1 == 1323L)
                {
                    str = "Ch23";
                    channel_type = 1323;
                }
                else if (ch_type1 == 24L || ch_type1 == 1324L)
                {
                    str = "Ch24";
                    channel_type = 1324;
                }
                else if (ch_type1 == 25L || ch_type1 == 1325L)
                {
                    str = "Ch25";
                    channel_type = 1325;
                }
                else if (ch_type1 == 26L || ch_type1 == 1326L)
                {
                    str = "Ch26";
                    channel_type = 1326;
                }
                else if (ch_type1 == 27L || ch_type1 == 1327L)
                {
                    str = "Ch27";
                    channel_type = 1327;
                }
                else if (ch_type1 == 28L || ch_type1 == 1328L)
                {
                    str = "Ch28";
                    channel_type = 1328;
                }
                else if (ch_type1 == 29L || ch_type1 == 1329L)
                {
                    str = "Ch29";
                    channel_type = 1329;
                }
                else if (ch_type1 == 30L || ch_type1 == 1330L)
                {
                    str = "Ch30";
                    channel_type = 1330;
                }
                else if (ch_type1 == 31L || ch_type1 == 1331L)
                {
                    str = "Ch31";
                    channel_type = 1331;
                }
                else if (ch_type1 == 32L || ch_type1 == 1332L)
                {
                    str = "Ch32";
                    channel_type = 1332;
                }
                else if (ch_type1 == 33L || ch_type1 == 1333L)
                {
                    str = "Ch33";
                    channel_type = 1333;
                }
                else if (ch_type1 == 34L || ch_type1 == 1334L)
                {
                    str = "Ch34";
                    channel_type = 1334;
                }
                else if (ch_type1 == 35L || ch_type1 == 1335L)
                {
                    str = "Ch35";
                    channel_type = 1335;
                }
                else if (ch_type1 == 36L || ch_type1 == 1336L)
                {
                    str = "Ch36";
                    channel_type = 1336;
                }
                else if (ch_type1 == 37L || ch_type1 == 1337L)
                {
                    str = "Ch37";
                    channel_type = 1337;
                }
                else if (ch_type1 == 38L || ch_type1 == 1338L)
                {
                    str = "Ch38";
                    channel_type = 1338;
                }
                else if (ch_type1 == 39L || ch_type1 == 1339L)
                {
                    str = "Ch39";
                    channel_type = 1339;
                }
                else if (ch_type1 == 40L || ch_type1 == 1340L)
                {
                    str = "Ch40";
                    channel_type = 1340;
                }
            }

            // Fallback for values the tables didn't resolve: when no code was set and ch_type1
            // itself has four digits, it is used as the combined code. Example: Unknown with 1500
            // returns an empty name and code 1500, while DTParam with 10999 returns code 0 because
            // 10999 is outside 1000 to 9999. Categories with a positive default code never take
            // this path.
            if (channel_type <= 0 && ch_type1 >= 1000L && ch_type1 < 10000L)
                channel_type = (int)ch_type1;
            return str;
        }

        /// <summary>
        /// Reverse lookup from a combined code to a name, a category and a sub-index. An unlisted
        /// code leaves the category at Unknown, the sub-index at 0 and the name empty. Names here
        /// are not always the same text that GetChannelName produces for the same channel.
        /// </summary>
        public string GetChannelName1(int channel_type, out DTChCatType ch_type0, out int ch_type1, int mode = 1)
        {
            // The category is kept in a local and copied to the out parameter once at the end,
            // while ch_type1 is assigned directly. Both outs are therefore set on every path,
            // including when nothing matches.
            DTChCatType category = DTChCatType.Unknown;
            ch_type1 = 0;
            string str = "";
            // One flat else-if chain over combined codes, grouped roughly by category but not
            // sorted; for example, the PPG codes 1172 and 1160 come before 1021. Every test is an
            // equality check, so moving a branch changes nothing, but a second branch for a code
            // that is already listed would never be reached.
            if (channel_type == 1001)
            {
                str = "ECG";
                category = DTChCatType.ECG;
                ch_type1 = 1;
            }
            else if (channel_type == 1002)
            {
                str = "ECG:I";
                category = DTChCatType.ECG;
                ch_type1 = 2;
            }
            else if (channel_type == 1003)
            {
                str = "ECG:II";
                category = DTChCatType.ECG;
                ch_type1 = 3;
            }
            else if (channel_type == 1004)
            {
                str = "ECG:III";
                category = DTChCatType.ECG;
                ch_type1 = 4;
            }
            else if (channel_type == 1005)
            {
                str = "ECG:aVF";
                category = DTChCatType.ECG;
                ch_type1 = 5;
            }
            else if (channel_type == 1006)
            {
                str = "ECG:aVL";
                category = DTChCatType.ECG;
                ch_type1 = 6;
            }
            else if (channel_type == 1007)
            {
                str = "ECG:aVR";
                category = DTChCatType.ECG;
                ch_type1 = 7;
            }
            else if (channel_type == 1008)
            {
                str = "ECG:V1";
                category = DTChCatType.ECG;
                ch_type1 = 8;
            }
            else if (channel_type == 1009)
            {
                str = "ECG:V2";
                category = DTChCatType.ECG;
                ch_type1 = 9;
            }
            else if (channel_type == 1010)
            {
                str = "ECG:V3";
                category = DTChCatType.ECG;
                ch_type1 = 10;
            }
            else if (channel_type == 1011)
            {
                str = "ECG:V4";
                category = DTChCatType.ECG;
                ch_type1 = 11;
            }
            else if (channel_type == 1012)
            {
                str = "ECG:V5";
                category = DTChCatType.ECG;
                ch_type1 = 12;
            }
            else if (channel_type == 1013)
            {
                str = "ECG:V6";
                category = DTChCatType.ECG;
                ch_type1 = 13;
            }
            else if (channel_type == 1014)
            {
                str = "ECG:RA";
                category = DTChCatType.ECG;
                ch_type1 = 14;
            }
            else if (channel_type == 1015)
            {
                str = "ECG:LA";
                category = DTChCatType.ECG;
                ch_type1 = 15;
            }
            else if (channel_type == 1016)
            {
                str = "ECG:RL";
                category = DTChCatType.ECG;
                ch_type1 = 16;
            }
            else if (channel_type == 1017)
            {
                str = "ECG:LL";
                category = DTChCatType.ECG;
                ch_type1 = 17;
            }
            else if (channel_type == 1018)
            {
                // 1018 decodes to PL with sub-index 1, which matches the forward table, where 1 or
                // 1018 gives the plain PPG name.
                str = "PPG";
                category = DTChCatType.PL;
                ch_type1 = 1;
            }
            else if (channel_type == 1019)
            {
                str = "PPG:2";
                category = DTChCatType.PL;
                ch_type1 = 2;
            }
            else if (channel_type == 1020)
            {
                str = "PPG:3";
                category = DTChCatType.PL;
                ch_type1 = 3;
            }
            else if (channel_type == 1172)
            {
                // 1172 decodes to sub-index 8, and 1160 to 1171 decode to 4 to 7. A round trip
                // through GetChannelName with these sub-indexes therefore gives back the same
                // codes.
                str = "PPG:4";
                category = DTChCatType.PL;
                ch_type1 = 8;
            }
            else if (channel_type == 1160)
            {
                str = "PVR";
                category = DTChCatType.PL;
                ch_type1 = 4;
            }
            else if (channel_type == 1161)
            {
                str = "PVR:2";
                category = DTChCatType.PL;
                ch_type1 = 5;
            }
            else if (channel_type == 1170)
            {
                str = "PVR:3";
                category = DTChCatType.PL;
                ch_type1 = 6;
            }
            else if (channel_type == 1171)
            {
                str = "PVR:4";
                category = DTChCatType.PL;
                ch_type1 = 7;
            }
            else if (channel_type == 1021)
            {
                str = GetText("Breathing");
                category = DTChCatType.Breathing;
                ch_type1 = 1;
            }
            else if (channel_type == 1022)
            {
                str = "RR";
                category = DTChCatType.RR;
                ch_type1 = 1;
            }
            else if (channel_type == 1443)
            {
                str = "RR";
                category = DTChCatType.RR;
                ch_type1 = 2;
            }
            else if (channel_type == 1266)
            {
                str = "QT";
                category = DTChCatType.RR;
                ch_type1 = 12;
            }
            else if (channel_type == 1023)
            {
                // The second RR category's code 1023 decodes to RR1 with sub-index 1. The codes
                // 1443 and 1266 above decode to the first RR category with 2 and 12.
                str = "R-R";
                category = DTChCatType.RR1;
                ch_type1 = 1;
            }
            else if (channel_type == 1024)
            {
                str = "EMG";
                category = DTChCatType.EMG;
                ch_type1 = 1;
            }
            else if (channel_type == 1025)
            {
                str = "SPO2";
                category = DTChCatType.SPO2;
                ch_type1 = 1;
            }
            else if (channel_type == 1026)
            {
                str = "SPO2:2";
                category = DTChCatType.SPO2;
                ch_type1 = 2;
            }
            else if (channel_type == 1027)
            {
                str = "SPO2:3";
                category = DTChCatType.SPO2;
                ch_type1 = 3;
            }
            else if (channel_type == 1083)
            {
                str = "PCO2";
                category = DTChCatType.SPO2;
                ch_type1 = 4;
            }
            else if (channel_type == 1084)
            {
                str = "FSPO2";
                category = DTChCatType.SPO2;
                ch_type1 = 5;
            }
            else if (channel_type == 1090)
            {
                str = "FiO2";
                category = DTChCatType.SPO2;
                ch_type1 = 6;
            }
            else if (channel_type == 1091)
            {
                str = "SAO2";
                category = DTChCatType.SPO2;
                ch_type1 = 7;
            }
            else if (channel_type == 1094)
            {
                str = "xSPO2";
                category = DTChCatType.SPO2;
                ch_type1 = 8;
            }
            else if (channel_type == 1028)
            {
                // Heart rate codes 1028 and 1087 decode to sub-indexes 1 and 2, and 1085 and 1086
                // decode to 5 and 6, matching the forward table's inputs.
                str = GetText("Heart Rate");
                category = DTChCatType.HeartRate;
                ch_type1 = 1;
            }
            else if (channel_type == 1087)
            {
                str = GetText("Heart Rate Average");
                category = DTChCatType.HeartRate;
                ch_type1 = 2;
            }
            else if (channel_type == 1085)
            {
                str = "FHR";
                category = DTChCatType.HeartRate;
                ch_type1 = 5;
            }
            else if (channel_type == 1086)
            {
                str = "FHR:2";
                category = DTChCatType.HeartRate;
                ch_type1 = 6;
            }
            else if (channel_type == 1029)
            {
                str = GetText("Respiration Wave");
                category = DTChCatType.RespirationFlow;
                ch_type1 = 1;
            }
            else if (channel_type == 1078)
            {
                str = GetText("Respiration Rate");
                category = DTChCatType.RespirationFlow;
                ch_type1 = 7;
            }
            else if (channel_type == 1120)
            {
                str = GetText("Airflow") + " " + GetText("Therm");
                category = DTChCatType.RespirationFlow;
                ch_type1 = 16;
            }
            else if (channel_type == 1119)
            {
                str = GetText("Airflow") + " " + GetText("Pressure");
                category = DTChCatType.RespirationFlow;
                ch_type1 = 17;
            }
            else if (channel_type == 1159)
            {
                str = GetText("Airflow") + " " + GetText("Imp");
                category = DTChCatType.RespirationFlow;
                ch_type1 = 18;
            }
            else if (channel_type == 1173)
            {
                str = GetText("Airflow") + " " + GetText("Calc") + " " + GetText("Imp");
                category = DTChCatType.RespirationFlow;
                ch_type1 = 19;
            }
            else if (channel_type == 1261)
            {
                str = GetText("Respiration");
                category = DTChCatType.Respiration;
                ch_type1 = 1;
            }
            else if (channel_type == 1073)
            {
                str = GetText("Insp. Time");
                category = DTChCatType.Respiration;
                ch_type1 = 2;
            }
            else if (channel_type == 1074)
            {
                str = GetText("Exp. Time");
                category = DTChCatType.Respiration;
                ch_type1 = 3;
            }
            else if (channel_type == 1075)
            {
                str = GetText("Insp. Tidal Volume");
                category = DTChCatType.Respiration;
                ch_type1 = 4;
            }
            else if (channel_type == 1076)
            {
                str = GetText("Exp. Tidal Volume");
                category = DTChCatType.Respiration;
                ch_type1 = 5;
            }
            else if (channel_type == 1077)
            {
                str = GetText("I:E Ratio");
                category = DTChCatType.Respiration;
                ch_type1 = 6;
            }
            else if (channel_type == 1260)
            {
                str = GetText("Respiration Rate");
                category = DTChCatType.Respiration;
                ch_type1 = 7;
            }
            else if (channel_type == 1079)
            {
                str = GetText("Respiration Pressure");
                category = DTChCatType.Respiration;
                ch_type1 = 8;
            }
            else if (channel_type == 1080)
            {
                str = GetText("Mean Respiration Pressure");
                category = DTChCatType.Respiration;
                ch_type1 = 9;
            }
            else if (channel_type == 1081)
            {
                str = GetText("Respiration Leaks");
                category = DTChCatType.Respiration;
                ch_type1 = 10;
            }
            else if (channel_type == 1082)
            {
                str = GetText("Tidal Volume");
                category = DTChCatType.Respiration;
                ch_type1 = 11;
            }
            else if (channel_type == 1088)
            {
                str = GetText("Insp. Volume per Minute");
                category = DTChCatType.Respiration;
                ch_type1 = 12;
            }
            else if (channel_type == 1089)
            {
                str = GetText("Exp. Volume per Minute");
                category = DTChCatType.Respiration;
                ch_type1 = 13;
            }
            else if (channel_type == 1095)
            {
                str = GetText("Expiratory Positive Airway Pressure");
                category = DTChCatType.Respiration;
                ch_type1 = 14;
            }
            else if (channel_type == 1111)
            {
                str = GetText("Minute Ventilation");
                category = DTChCatType.Respiration;
                ch_type1 = 15;
            }
            else if (channel_type == 1158)
            {
                str = GetText("Effort Belt Phase");
                category = DTChCatType.Respiration;
                ch_type1 = 16;
            }
            else if (channel_type == 1192)
            {
                str = GetText("RSA");
                category = DTChCatType.Respiration;
                ch_type1 = 17;
            }
            else if (channel_type == 1030)
            {
                str = GetText("Events");
                category = DTChCatType.Events;
                ch_type1 = 1;
            }
            else if (channel_type == 1096)
            {
                str = "ECG " + GetText("Events");
                category = DTChCatType.Events;
                ch_type1 = 2;
            }
            else if (channel_type == 1032)
            {
                str = GetText("Temperature");
                category = DTChCatType.Temperature;
                ch_type1 = 1;
            }
            else if (channel_type == 1112)
            {
                str = GetText("Skin Temperature");
                category = DTChCatType.Temperature;
                ch_type1 = 2;
            }
            else if (channel_type == 1113)
            {
                str = GetText("Rectal Temperature");
                category = DTChCatType.Temperature;
                ch_type1 = 3;
            }
            else if (channel_type == 1033)
            {
                str = GetText("Speed");
                category = DTChCatType.Speed;
                ch_type1 = 1;
            }
            else if (channel_type == 1034)
            {
                str = GetText("Force");
                category = DTChCatType.Force;
                ch_type1 = 1;
            }
            else if (channel_type == 1035)
            {
                // Axis codes 1035 to 1037 decode to Direction with sub-indexes 1 to 3, the same
                // values the forward table uses to add the x, y and z suffixes.
                str = GetText("Direction") + ":x";
                category = DTChCatType.Direction;
                ch_type1 = 1;
            }
            else if (channel_type == 1036)
            {
                str = GetText("Direction") + ":y";
                category = DTChCatType.Direction;
                ch_type1 = 2;
            }
            else if (channel_type == 1037)
            {
                str = GetText("Direction") + ":z";
                category = DTChCatType.Direction;
                ch_type1 = 3;
            }
            else if (channel_type == 1093)
            {
                // The unqualified Acceleration code 1093 decodes to sub-index 0. The forward
                // lookup treats 0 as unmatched for Direction and gives back 1093, so the round
                // trip holds.
                str = GetText("Acceleration");
                category = DTChCatType.Direction;
                ch_type1 = 0;
            }
            else if (channel_type == 1038)
            {
                str = "BP";
                category = DTChCatType.BloodPressure;
                ch_type1 = 1;
            }
            else if (channel_type == 1039)
            {
                str = "BP:" + GetText("Systolic");
                category = DTChCatType.BloodPressure;
                ch_type1 = 2;
            }
            else if (channel_type == 1040)
            {
                str = "BP:" + GetText("Diastolic");
                category = DTChCatType.BloodPressure;
                ch_type1 = 3;
            }
            else if (channel_type == 1042)
            {
                str = "BP:" + GetText("Systolic") + " 2";
                category = DTChCatType.BloodPressure;
                ch_type1 = 4;
            }
            else if (channel_type == 1043)
            {
                str = "BP:" + GetText("Diastolic") + " 2";
                category = DTChCatType.BloodPressure;
                ch_type1 = 5;
            }
            else if (channel_type == 1041)
            {
                str = "BP:" + GetText("Cuff");
                category = DTChCatType.BloodPressure;
                ch_type1 = 6;
            }
            else if (channel_type == 1044)
            {
                str = "BP:" + GetText("Cuff") + " 2";
                category = DTChCatType.BloodPressure;
                ch_type1 = 7;
            }
            else if (channel_type == 1164)
            {
                str = "BP:" + GetText("Systolic") + " 3";
                category = DTChCatType.BloodPressure;
                ch_type1 = 10;
            }
            else if (channel_type == 1165)
            {
                str = "BP:" + GetText("Diastolic") + " 3";
                category = DTChCatType.BloodPressure;
                ch_type1 = 11;
            }
            else if (channel_type == 1166)
            {
                str = "BP:" + GetText("Cuff") + " 3";
                category = DTChCatType.BloodPressure;
                ch_type1 = 12;
            }
            else if (channel_type == 1167)
            {
                str = "BP:" + GetText("Systolic") + " 4";
                category = DTChCatType.BloodPressure;
                ch_type1 = 14;
            }
            else if (channel_type == 1169)
            {
                str = "BP:" + GetText("Diastolic") + " 4";
                category = DTChCatType.BloodPressure;
                ch_type1 = 15;
            }
            else if (channel_type == 1168)
            {
                str = "BP:" + GetText("Cuff") + " 4";
                category = DTChCatType.BloodPressure;
                ch_type1 = 16;
            }
            else if (channel_type == 1162)
            {
                str = "BP:" + GetText("Systolic") + " " + GetText("Calc");
                category = DTChCatType.BloodPressure;
                ch_type1 = 8;
            }
            else if (channel_type == 1163)
            {
                str = "BP:" + GetText("Diastolic") + " " + GetText("Calc");
                category = DTChCatType.BloodPressure;
                ch_type1 = 9;
            }
            else if (channel_type == 1045)
            {
                str = GetText("Altitude");
                category = DTChCatType.Altitude;
                ch_type1 = 1;
            }
            else if (channel_type == 1046)
            {
                str = GetText("Power");
                category = DTChCatType.Power;
                ch_type1 = 1;
            }
            else if (channel_type == 1047)
            {
                str = "RPM-" + GetText("Cadence");
                category = DTChCatType.Cadence;
                ch_type1 = 1;
            }
            else if (channel_type == 1048)
            {
                str = "GPS:" + GetText("Latitude");
                category = DTChCatType.GPSLocation;
                ch_type1 = 1;
            }
            else if (channel_type == 1049)
            {
                str = "GPS:" + GetText("Longitude");
                category = DTChCatType.GPSLocation;
                ch_type1 = 2;
            }
            else if (channel_type == 1050)
            {
                str = GetText("Distance");
                category = DTChCatType.GPSLocation;
                ch_type1 = 3;
            }
            else if (channel_type == 1051)
            {
                str = "V-" + GetText("Voltage");
                category = DTChCatType.Voltage;
                ch_type1 = 1;
            }
            else if (channel_type == 1052)
            {
                str = "R-" + GetText("Resistance");
                category = DTChCatType.Resistance;
                ch_type1 = 1;
            }
            else if (channel_type == 1053)
            {
                str = "I-" + GetText("Electric Current");
                category = DTChCatType.ElectricCurrent;
                ch_type1 = 1;
            }
            else if (channel_type == 1054)
            {
                str = GetText("Sound");
                category = DTChCatType.Sound;
                ch_type1 = 1;
            }
            else if (channel_type == 1055)
            {
                str = GetText("Decibels");
                category = DTChCatType.Decibels;
                ch_type1 = 1;
            }
            else if (channel_type == 1056)
            {
                str = GetText("Weather");
                category = DTChCatType.Weather;
                ch_type1 = 1;
            }
            else if (channel_type == 1057)
            {
                str = GetText("Price");
                category = DTChCatType.Price;
                ch_type1 = 1;
            }
            else if (channel_type == 1058)
            {
                str = "VO2";
                category = DTChCatType.VO2;
                ch_type1 = 1;
            }
            else if (channel_type == 1059)
            {
                str = GetText("Calories");
                category = DTChCatType.Calories;
                ch_type1 = 1;
            }
            else if (channel_type == 1060)
            {
                str = GetText("Strides");
                category = DTChCatType.Strides;
                ch_type1 = 1;
            }
            else if (channel_type == 1061)
            {
                str = GetText("Doppler Wave");
                category = DTChCatType.DopplerWave;
                ch_type1 = 1;
            }
            else if (channel_type == 1062)
            {
                str = "Doppler Data";
                category = DTChCatType.DopplerData;
                ch_type1 = 1;
            }
            else if (channel_type == 1070)
            {
                // 1070 always decodes to sub-index 1, because all seven Doppler parameter
                // sub-indexes share that code in the forward table.
                str = GetText("Doppler");
                category = DTChCatType.DopplerParam;
                ch_type1 = 1;
            }
            else if (channel_type == 1063)
            {
                str = GetText("Bio Impedance") + " (Z)";
                category = DTChCatType.BioImpedance;
                ch_type1 = 1;
            }
            else if (channel_type == 1064)
            {
                str = GetText("Bio Resistance") + " (R)";
                category = DTChCatType.BioImpedance;
                ch_type1 = 2;
            }
            else if (channel_type == 1065)
            {
                str = GetText("Bio Reactance") + " (X)";
                category = DTChCatType.BioImpedance;
                ch_type1 = 3;
            }
            else if (channel_type == 1066)
            {
                str = "Doppler Sound";
                category = DTChCatType.DopplerSound;
                ch_type1 = 1;
            }
            else if (channel_type == 1067)
            {
                str = GetText("Frequency");
                category = DTChCatType.Frequency;
                ch_type1 = 1;
            }
            else if (channel_type == 1068)
            {
                str = GetText("Segment");
                category = DTChCatType.Segment;
                ch_type1 = 1;
            }
            else if (channel_type == 1069)
            {
                str = GetText("Segment Mode");
                category = DTChCatType.Segment;
                ch_type1 = 2;
            }
            else if (channel_type == 1262)
            {
                str = GetText("Test Type");
                category = DTChCatType.Segment;
                ch_type1 = 3;
            }
            else if (channel_type == 1071)
            {
                str = GetText("Battery");
                category = DTChCatType.Battery;
                ch_type1 = 1;
            }
            else if (channel_type == 1072)
            {
                str = GetText("Tocodynamometer");
                category = DTChCatType.Tocodynamometer;
                ch_type1 = 1;
            }
            else if (channel_type == 1092)
            {
                str = "EWS";
                category = DTChCatType.EWS;
                ch_type1 = 1;
            }
            else if (channel_type == 1097)
            {
                // HRV parameter codes decode to the HRV category with an identifier in the 10000s,
                // the same identifiers the forward lookup accepts under DTParam, ECGParam,
                // EEGParam or Sleep. Example: 1097 gives HRV with 10017, and passing DTParam with
                // 10017 forward gives back 1097.
                str = "SDNN";
                category = DTChCatType.HRV;
                ch_type1 = 10017;
            }
            else if (channel_type == 1098)
            {
                str = "VLF";
                category = DTChCatType.HRV;
                ch_type1 = 10020;
            }
            else if (channel_type == 1099)
            {
                str = "LF";
                category = DTChCatType.HRV;
                ch_type1 = 10021;
            }
            else if (channel_type == 1101)
            {
                str = "HF";
                category = DTChCatType.HRV;
                ch_type1 = 10022;
            }
            else if (channel_type == 1109)
            {
                str = "TP";
                category = DTChCatType.HRV;
                ch_type1 = 10031;
            }
            else if (channel_type == 1110)
            {
                str = "LF/HF";
                category = DTChCatType.HRV;
                ch_type1 = 10426;
            }
            else if (channel_type == 1100)
            {
                str = GetText("Relaxation Index");
                category = DTChCatType.HRV;
                ch_type1 = 10345;
            }
            else if (channel_type == 1178)
            {
                str = GetText("Spectrogram");
                category = DTChCatType.HRV;
                ch_type1 = 10095;
            }
            else if (channel_type == 1102)
            {
                // ECG parameter codes decode to ECGParam with their identifier, and 1151 further
                // down decodes to Sleep. The forward table accepts all of these under any of the
                // four parameter categories.
                str = "QRS";
                category = DTChCatType.ECGParam;
                ch_type1 = 10049;
            }
            else if (channel_type == 1104)
            {
                str = "ST " + GetText("interval");
                category = DTChCatType.ECGParam;
                ch_type1 = 10047;
            }
            else if (channel_type == 1103)
            {
                str = "ST " + GetText("segment");
                category = DTChCatType.ECGParam;
                ch_type1 = 10048;
            }
            else if (channel_type == 1105)
            {
                str = "ST " + GetText("elevation");
                category = DTChCatType.ECGParam;
                ch_type1 = 11391;
            }
            else if (channel_type == 1114)
            {
                str = "ST " + GetText("delta");
                category = DTChCatType.ECGParam;
                ch_type1 = 11392;
            }
            else if (channel_type == 1107)
            {
                str = "QTc " + GetText("interval");
                category = DTChCatType.ECGParam;
                ch_type1 = 11390;
            }
            else if (channel_type == 1108)
            {
                str = "PR " + GetText("interval");
                category = DTChCatType.ECGParam;
                ch_type1 = 10045;
            }
            else if (channel_type == 1106)
            {
                str = "PR " + GetText("segment");
                category = DTChCatType.ECGParam;
                ch_type1 = 10046;
            }
            else if (channel_type == 1151)
            {
                // 1151 decodes to the Sleep category with identifier 11475, and the forward table
                // maps that identifier back to 1151 under any parameter category.
                str = GetText("Sleep Quality");
                category = DTChCatType.Sleep;
                ch_type1 = 11475;
            }
            else if (channel_type == 1176)
            {
                // The EMG sub-codes sit here, after the parameter codes, instead of next to the
                // 1024 entry. A branch's position doesn't affect which one matches.
                str = "EMG:1";
                category = DTChCatType.EMG;
                ch_type1 = 2;
            }
            else if (channel_type == 1177)
            {
                str = "EMG:2";
                category = DTChCatType.EMG;
                ch_type1 = 3;
            }
            else if (channel_type == 1116)
            {
                str = "EMG:" + GetText("Chin");
                category = DTChCatType.EMG;
                ch_type1 = 4;
            }
            else if (channel_type == 1115)
            {
                str = "EMG:" + GetText("Chin") + "2";
                category = DTChCatType.EMG;
                ch_type1 = 5;
            }
            else if (channel_type == 1127)
            {
                str = "EMG:" + GetText("Left Leg");
                category = DTChCatType.EMG;
                ch_type1 = 6;
            }
            else if (channel_type == 1126)
            {
                str = "EMG:" + GetText("Right Leg");
                category = DTChCatType.EMG;
                ch_type1 = 7;
            }
            else if (channel_type == 1125)
            {
                str = "EMG:" + GetText("Left Arm");
                category = DTChCatType.EMG;
                ch_type1 = 8;
            }
            else if (channel_type == 1124)
            {
                str = "EMG:" + GetText("Right Arm");
                category = DTChCatType.EMG;
                ch_type1 = 9;
            }
            else if (channel_type == 1123)
            {
                str = "EMG:" + GetText("Back");
                category = DTChCatType.EMG;
                ch_type1 = 10;
            }
            else if (channel_type == 1122)
            {
                str = "EMG:" + GetText("Chest");
                category = DTChCatType.EMG;
                ch_type1 = 11;
            }
            else if (channel_type == 1121)
            {
                str = "EMG:" + GetText("Abdomen");
                category = DTChCatType.EMG;
                ch_type1 = 12;
            }
            else if (channel_type == 1031)
            {
                str = "EEG";
                category = DTChCatType.EEG;
                ch_type1 = 1;
            }
            else if (channel_type == 1174)
            {
                str = "EEG:1";
                category = DTChCatType.EEG;
                ch_type1 = 2;
            }
            else if (channel_type == 1175)
            {
                str = "EEG:2";
                category = DTChCatType.EEG;
                ch_type1 = 3;
            }
            else if (channel_type == 1118)
            {
                str = "EEG:3";
                category = DTChCatType.EEG;
                ch_type1 = 4;
            }
            else if (channel_type == 1117)
            {
                str = "EEG:4";
                category = DTChCatType.EEG;
                ch_type1 = 5;
            }
            else if (channel_type == 1129)
            {
                str = "EEG:5";
                category = DTChCatType.EEG;
                ch_type1 = 6;
            }
            else if (channel_type == 1128)
            {
                str = "EEG:6";
                category = DTChCatType.EEG;
                ch_type1 = 7;
            }
            else if (channel_type == 1130)
            {
                str = "EEG:7";
                category = DTChCatType.EEG;
                ch_type1 = 8;
            }
            else if (channel_type == 1131)
            {
                str = "EEG:8";
                category = DTChCatType.EEG;
                ch_type1 = 9;
            }
            else if (channel_type == 1132)
            {
                str = "EEG:E1";
                category = DTChCatType.EEG;
                ch_type1 = 10;
            }
            else if (channel_type == 1133)
            {
                str = "EEG:E2";
                category = DTChCatType.EEG;
                ch_type1 = 11;
            }
            else if (channel_type == 1193)
            {
                str = "EEG:FP1";
                category = DTChCatType.EEG;
                ch_type1 = 12;
            }
            else if (channel_type == 1194)
            {
                str = "EEG:F3";
                category = DTChCatType.EEG;
                ch_type1 = 13;
            }
            else if (channel_type == 1195)
            {
                str = "EEG:C3";
                category = DTChCatType.EEG;
                ch_type1 = 14;
            }
            else if (channel_type == 1196)
            {
                str = "EEG:P3";
                category = DTChCatType.EEG;
                ch_type1 = 15;
            }
            else if (channel_type == 1197)
            {
                str = "EEG:O1";
                category = DTChCatType.EEG;
                ch_type1 = 16;
            }
            else if (channel_type == 1198)
            {
                str = "EEG:F7";
                category = DTChCatType.EEG;
                ch_type1 = 17;
            }
            else if (channel_type == 1199)
            {
                str = "EEG:T3";
                category = DTChCatType.EEG;
                ch_type1 = 18;
            }
            else if (channel_type == 1200)
            {
                str = "EEG:T5";
                category = DTChCatType.EEG;
                ch_type1 = 19;
            }
            else if (channel_type == 1201)
            {
                str = "EEG:Fz";
                category = DTChCatType.EEG;
                ch_type1 = 20;
            }
            else if (channel_type == 1202)
            {
                str = "EEG:FCz";
                category = DTChCatType.EEG;
                ch_type1 = 21;
            }
            else if (channel_type == 1203)
            {
                str = "EEG:CP3";
                category = DTChCatType.EEG;
                ch_type1 = 22;
            }
            else if (channel_type == 1204)
            {
                str = "EEG:FC3";
                category = DTChCatType.EEG;
                ch_type1 = 23;
            }
            else if (channel_type == 1205)
            {
                str = "EEG:TP7";
                category = DTChCatType.EEG;
                ch_type1 = 24;
            }
            else if (channel_type == 1206)
            {
                str = "EEG:FPz";
                category = DTChCatType.EEG;
                ch_type1 = 25;
            }
            else if (channel_type == 1207)
            {
                str = "EEG:FT7";
                category = DTChCatType.EEG;
                ch_type1 = 26;
            }
            else if (channel_type == 1208)
            {
                str = "EEG:FP2";
                category = DTChCatType.EEG;
                ch_type1 = 27;
            }
            else if (channel_type == 1209)
            {
                str = "EEG:F4";
                category = DTChCatType.EEG;
                ch_type1 = 28;
            }
            else if (channel_type == 1210)
            {
                str = "EEG:C4";
                category = DTChCatType.EEG;
                ch_type1 = 29;
            }
            else if (channel_type == 1211)
            {
                str = "EEG:P4";
                category = DTChCatType.EEG;
                ch_type1 = 30;
            }
            else if (channel_type == 1212)
            {
                str = "EEG:O2";
                category = DTChCatType.EEG;
                ch_type1 = 31;
            }
            else if (channel_type == 1213)
            {
                str = "EEG:F8";
                category = DTChCatType.EEG;
                ch_type1 = 32;
            }
            else if (channel_type == 1214)
            {
                str = "EEG:T4";
                category = DTChCatType.EEG;
                ch_type1 = 33;
            }
            else if (channel_type == 1215)
            {
                str = "EEG:T6";
                category = DTChCatType.EEG;
                ch_type1 = 34;
            }
            else if (channel_type == 1216)
            {
                str = "EEG:Cz";
                category = DTChCatType.EEG;
                ch_type1 = 35;
            }
            else if (channel_type == 1217)
            {
                str = "EEG:Pz";
                category = DTChCatType.EEG;
                ch_type1 = 36;
            }
            else if (channel_type == 1218)
            {
                str = "EEG:CPz";
                category = DTChCatType.EEG;
                ch_type1 = 37;
            }
            else if (channel_type == 1219)
            {
                str = "EEG:CP4";
                category = DTChCatType.EEG;
                ch_type1 = 38;
            }
            else if (channel_type == 1220)
            {
                str = "EEG:FC4";
                category = DTChCatType.EEG;
                ch_type1 = 39;
            }
            else if (channel_type == 1221)
            {
                str = "EEG:TP8";
                category = DTChCatType.EEG;
                ch_type1 = 40;
            }
            else if (channel_type == 1222)
            {
                str = "EEG:Oz";
                category = DTChCatType.EEG;
                ch_type1 = 41;
            }
            else if (channel_type == 1223)
            {
                str = "EEG:FT8";
                category = DTChCatType.EEG;
                ch_type1 = 42;
            }
            else if (channel_type == 1224)
            {
                str = "EEG:FP1-F7";
                category = DTChCatType.EEG;
                ch_type1 = 203;
            }
            else if (channel_type == 1225)
            {
                str = "EEG:F7-T3";
                category = DTChCatType.EEG;
                ch_type1 = 204;
            }
            else if (channel_type == 1226)
            {
                str = "EEG:T3-T5";
                category = DTChCatType.EEG;
                ch_type1 = 205;
            }
            else if (channel_type == 1227)
            {
                str = "EEG:T5-O1";
                category = DTChCatType.EEG;
                ch_type1 = 206;
            }
            else if (channel_type == 1228)
            {
                str = "EEG:FP1-F3";
                category = DTChCatType.EEG;
                ch_type1 = 207;
            }
            else if (channel_type == 1229)
            {
                str = "EEG:F3-C3";
                category = DTChCatType.EEG;
                ch_type1 = 208;
            }
            else if (channel_type == 1230)
            {
                str = "EEG:C3-P3";
                category = DTChCatType.EEG;
                ch_type1 = 209;
            }
            else if (channel_type == 1231)
            {
                str = "EEG:P3-O1";
                category = DTChCatType.EEG;
                ch_type1 = 210;
            }
            else if (channel_type == 1232)
            {
                str = "EEG:FP1-Fz";
                category = DTChCatType.EEG;
                ch_type1 = 211;
            }
            else if (channel_type == 1233)
            {
                str = "EEG:Fz-Cz";
                category = DTChCatType.EEG;
                ch_type1 = 212;
            }
            else if (channel_type == 1234)
            {
                str = "EEG:Cz-Pz";
                category = DTChCatType.EEG;
                ch_type1 = 213;
            }
            else if (channel_type == 1235)
            {
                str = "EEG:Pz-O1";
                category = DTChCatType.EEG;
                ch_type1 = 214;
            }
            else if (channel_type == 1464)
            {
                str = "EEG:Pz-O2";
                category = DTChCatType.EEG;
                ch_type1 = 243;
            }
            else if (channel_type == 1236)
            {
                str = "EEG:FP2-F4";
                category = DTChCatType.EEG;
                ch_type1 = 215;
            }
            else if (channel_type == 1237)
            {
                str = "EEG:F4-C4";
                category = DTChCatType.EEG;
                ch_type1 = 216;
            }
            else if (channel_type == 1238)
            {
                str = "EEG:C4-P4";
                category = DTChCatType.EEG;
                ch_type1 = 217;
            }
            else if (channel_type == 1239)
            {
                str = "EEG:P4-O2";
                category = DTChCatType.EEG;
                ch_type1 = 218;
            }
            else if (channel_type == 1240)
            {
                str = "EEG:FP2-F8";
                category = DTChCatType.EEG;
                ch_type1 = 219;
            }
            else if (channel_type == 1241)
            {
                str = "EEG:F8-T4";
                category = DTChCatType.EEG;
                ch_type1 = 220;
            }
            else if (channel_type == 1242)
            {
                str = "EEG:T4-T6";
                category = DTChCatType.EEG;
                ch_type1 = 221;
            }
            else if (channel_type == 1243)
            {
                str = "EEG:T6-O2";
                category = DTChCatType.EEG;
                ch_type1 = 222;
            }
            else if (channel_type == 1444)
            {
                str = "EEG:F7-FP1";
                category = DTChCatType.EEG;
                ch_type1 = 223;
            }
            else if (channel_type == 1445)
            {
                str = "EEG:FP1-FP2";
                category = DTChCatType.EEG;
                ch_type1 = 224;
            }
            else if (channel_type == 1447)
            {
                str = "EEG:F7-F3";
                category = DTChCatType.EEG;
                ch_type1 = 226;
            }
            else if (channel_type == 1448)
            {
                str = "EEG:F3-Fz";
                category = DTChCatType.EEG;
                ch_type1 = 227;
            }
            else if (channel_type == 1449)
            {
                str = "EEG:Fz-F4";
                category = DTChCatType.EEG;
                ch_type1 = 228;
            }
            else if (channel_type == 1450)
            {
                str = "EEG:F4-F8";
                category = DTChCatType.EEG;
                ch_type1 = 229;
            }
            else if (channel_type == 1451)
            {
                str = "EEG:M1-T3";
                category = DTChCatType.EEG;
                ch_type1 = 230;
            }
            else if (channel_type == 1452)
            {
                str = "EEG:T3-C3";
                category = DTChCatType.EEG;
                ch_type1 = 231;
            }
            else if (channel_type == 1453)
            {
                str = "EEG:C3-Cz";
                category = DTChCatType.EEG;
                ch_type1 = 232;
            }
            else if (channel_type == 1454)
            {
                str = "EEG:Cz-C4";
                category = DTChCatType.EEG;
                ch_type1 = 233;
            }
            else if (channel_type == 1455)
            {
                str = "EEG:C4-T4";
                category = DTChCatType.EEG;
                ch_type1 = 234;
            }
            else if (channel_type == 1456)
            {
                str = "EEG:T4-M2";
                category = DTChCatType.EEG;
                ch_type1 = 235;
            }
            else if (channel_type == 1457)
            {
                str = "EEG:T5-P3";
                category = DTChCatType.EEG;
                ch_type1 = 236;
            }
            else if (channel_type == 1458)
            {
                str = "EEG:P3-Pz";
                category = DTChCatType.EEG;
                ch_type1 = 237;
            }
            else if (channel_type == 1459)
            {
                str = "EEG:Pz-P4";
                category = DTChCatType.EEG;
                ch_type1 = 238;
            }
            else if (channel_type == 1460)
            {
                str = "EEG:P4-T6";
                category = DTChCatType.EEG;
                ch_type1 = 239;
            }
            else if (channel_type == 1462)
            {
                str = "EEG:O1-O2";
                category = DTChCatType.EEG;
                ch_type1 = 241;
            }
            else if (channel_type == 1461)
            {
                str = "EEG:O2-T6";
                category = DTChCatType.EEG;
                ch_type1 = 242;
            }
            else if (channel_type == 1256)
            {
                str = "EEG:M1";
                category = DTChCatType.EEG;
                ch_type1 = 63;
            }
            else if (channel_type == 1257)
            {
                str = "EEG:M2";
                category = DTChCatType.EEG;
                ch_type1 = 64;
            }
            else if (channel_type == 1259)
            {
                str = "EEG:Nz";
                category = DTChCatType.EEG;
                ch_type1 = 66;
            }
            else if (channel_type == 1263)
            {
                str = "EEG:Avg";
                category = DTChCatType.EEG;
                ch_type1 = 67;
            }
            else if (channel_type == 1264)
            {
                str = "EEG:Av1";
                category = DTChCatType.EEG;
                ch_type1 = 68;
            }
            else if (channel_type == 1265)
            {
                str = "EEG:Av2";
                category = DTChCatType.EEG;
                ch_type1 = 69;
            }
            else if (channel_type == 1401)
            {
                // From here through 1437 the name is built with += on a str that is still empty,
                // which gives the same text as plain assignment.
                str += "EEG:AF3";
                category = DTChCatType.EEG;
                ch_type1 = 81;
            }
            else if (channel_type == 1402)
            {
                str += "EEG:F1";
                category = DTChCatType.EEG;
                ch_type1 = 82;
            }
            else if (channel_type == 1403)
            {
                str += "EEG:F5";
                category = DTChCatType.EEG;
                ch_type1 = 83;
            }
            else if (channel_type == 1404)
            {
                str += "EEG:FC1";
                category = DTChCatType.EEG;
                ch_type1 = 84;
            }
            else if (channel_type == 1405)
            {
                str += "EEG:FC5";
                category = DTChCatType.EEG;
                ch_type1 = 85;
            }
            else if (channel_type == 1406)
            {
                str += "EEG:C1";
                category = DTChCatType.EEG;
                ch_type1 = 86;
            }
            else if (channel_type == 1407)
            {
                str += "EEG:C5";
                category = DTChCatType.EEG;
                ch_type1 = 87;
            }
            else if (channel_type == 1408)
            {
                str += "EEG:CP1";
                category = DTChCatType.EEG;
                ch_type1 = 88;
            }
            else if (channel_type == 1409)
            {
                str += "EEG:CP5";
                category = DTChCatType.EEG;
                ch_type1 = 89;
            }
            else if (channel_type == 1410)
            {
                str += "EEG:P1";
                category = DTChCatType.EEG;
                ch_type1 = 90;
            }
            else if (channel_type == 1411)
            {
                str += "EEG:P5";
                category = DTChCatType.EEG;
                ch_type1 = 91;
            }
            else if (channel_type == 1412)
            {
                str += "EEG:PO3";
                category = DTChCatType.EEG;
                ch_type1 = 92;
            }
            else if (channel_type == 1413)
            {
                str += "EEG:PO5";
                category = DTChCatType.EEG;
                ch_type1 = 93;
            }
            else if (channel_type == 1414)
            {
                str += "EEG:PO7";
                category = DTChCatType.EEG;
                ch_type1 = 94;
            }
            else if (channel_type == 1415)
            {
                str += "EEG:CB1";
                category = DTChCatType.EEG;
                ch_type1 = 95;
            }
            else if (channel_type == 1416)
            {
                str += "EEG:AF7";
                category = DTChCatType.EEG;
                ch_type1 = 96;
            }
            else if (channel_type == 1417)
            {
                str += "EEG:FT9";
                category = DTChCatType.EEG;
                ch_type1 = 97;
            }
            else if (channel_type == 1418)
            {
                str += "EEG:POz";
                category = DTChCatType.EEG;
                ch_type1 = 71;
            }
            else if (channel_type == 1419)
            {
                str += "EEG:AFz";
                category = DTChCatType.EEG;
                ch_type1 = 72;
            }
            else if (channel_type == 1421)
            {
                str += "EEG:AF4";
                category = DTChCatType.EEG;
                ch_type1 = 101;
            }
            else if (channel_type == 1422)
            {
                str += "EEG:F2";
                category = DTChCatType.EEG;
                ch_type1 = 102;
            }
            else if (channel_type == 1423)
            {
                str += "EEG:F6";
                category = DTChCatType.EEG;
                ch_type1 = 103;
            }
            else if (channel_type == 1424)
            {
                str += "EEG:FC2";
                category = DTChCatType.EEG;
                ch_type1 = 104;
            }
            else if (channel_type == 1425)
            {
                str += "EEG:FC6";
                category = DTChCatType.EEG;
                ch_type1 = 105;
            }
            else if (channel_type == 1426)
            {
                str += "EEG:C2";
                category = DTChCatType.EEG;
                ch_type1 = 106;
            }
            else if (channel_type == 1427)
            {
                str += "EEG:C6";
                category = DTChCatType.EEG;
                ch_type1 = 107;
            }
            else if (channel_type == 1428)
            {
                str += "EEG:CP2";
                category = DTChCatType.EEG;
                ch_type1 = 108;
            }
            else if (channel_type == 1429)
            {
                str += "EEG:CP6";
                category = DTChCatType.EEG;
                ch_type1 = 109;
            }
            else if (channel_type == 1430)
            {
                str += "EEG:P2";
                category = DTChCatType.EEG;
                ch_type1 = 110;
            }
            else if (channel_type == 1431)
            {
                str += "EEG:P6";
                category = DTChCatType.EEG;
                ch_type1 = 111;
            }
            else if (channel_type == 1432)
            {
                str += "EEG:PO6";
                category = DTChCatType.EEG;
                ch_type1 = 112;
            }
            else if (channel_type == 1433)
            {
                str += "EEG:PO4";
                category = DTChCatType.EEG;
                ch_type1 = 113;
            }
            else if (channel_type == 1434)
            {
                str += "EEG:PO8";
                category = DTChCatType.EEG;
                ch_type1 = 114;
            }
            else if (channel_type == 1435)
            {
                str += "EEG:CB2";
                category = DTChCatType.EEG;
                ch_type1 = 115;
            }
            else if (channel_type == 1436)
            {
                str += "EEG:AF8";
                category = DTChCatType.EEG;
                ch_type1 = 116;
            }
            else if (channel_type == 1437)
            {
                str += "EEG:FT10";
                category = DTChCatType.EEG;
                ch_type1 = 117;
            }
            else if (channel_type == 1258)
            {
                // The reference, ground, derived and raw codes decode to EEGraw, even though the
                // forward table also accepts them under EEG. CheckChType1 with EEG and one of
                // these codes therefore sees a mismatch and returns the value as passed; for
                // example, (EEG, 1258) stays 1258.
                str = "EEG:Ref";
                category = DTChCatType.EEGraw;
                ch_type1 = 65;
            }
            else if (channel_type == 1267)
            {
                str = "EEG:Gnd";
                category = DTChCatType.EEGraw;
                ch_type1 = 70;
            }
            else if (channel_type == 1465)
            {
                str = "EEG:CSD";
                category = DTChCatType.EEGraw;
                ch_type1 = 73;
            }
            else if (channel_type == 1471)
            {
                str = "EEG:Laplacian";
                category = DTChCatType.EEGraw;
                ch_type1 = 74;
            }
            else if (channel_type == 1472)
            {
                str = "EEG:RefAdj";
                category = DTChCatType.EEGraw;
                ch_type1 = 75;
            }
            else if (channel_type == 1269)
            {
                str = "EEG:Fz raw";
                category = DTChCatType.EEGraw;
                ch_type1 = 120;
            }
            else if (channel_type == 1268)
            {
                str = "EEG:Pz raw";
                category = DTChCatType.EEGraw;
                ch_type1 = 136;
            }
            else if (channel_type == 1134)
            {
                // Body position, EOG, effort and stage codes decode to sub-indexes 1 to 4 within
                // their categories. The Video code 1144 falls numerically between the stage codes
                // 1143 and 1145.
                str = GetText("Body") + " " + GetText("Position");
                category = DTChCatType.BodyPosition;
                ch_type1 = 1;
            }
            else if (channel_type == 1135)
            {
                str = GetText("Sleep") + " " + GetText("Position");
                category = DTChCatType.BodyPosition;
                ch_type1 = 2;
            }
            else if (channel_type == 1136)
            {
                str = "EOG";
                category = DTChCatType.EOG;
                ch_type1 = 1;
            }
            else if (channel_type == 1137)
            {
                str = "LEOG";
                category = DTChCatType.EOG;
                ch_type1 = 2;
            }
            else if (channel_type == 1138)
            {
                str = "REOG";
                category = DTChCatType.EOG;
                ch_type1 = 3;
            }
            else if (channel_type == 1139)
            {
                str = GetText("Effort");
                category = DTChCatType.Effort;
                ch_type1 = 1;
            }
            else if (channel_type == 1140)
            {
                str = GetText("Thorax") + " " + GetText("Effort");
                category = DTChCatType.Effort;
                ch_type1 = 2;
            }
            else if (channel_type == 1141)
            {
                str = GetText("Abdomen") + " " + GetText("Effort");
                category = DTChCatType.Effort;
                ch_type1 = 3;
            }
            else if (channel_type == 1142)
            {
                str = GetText("Stage");
                category = DTChCatType.Stage;
                ch_type1 = 1;
            }
            else if (channel_type == 1143)
            {
                str = GetText("Environment");
                category = DTChCatType.Stage;
                ch_type1 = 2;
            }
            else if (channel_type == 1145)
            {
                str = GetText("Sub") + "-" + GetText("Stage");
                category = DTChCatType.Stage;
                ch_type1 = 3;
            }
            else if (channel_type == 1146)
            {
                str = GetText("Sleep") + " " + GetText("Stage");
                category = DTChCatType.Stage;
                ch_type1 = 4;
            }
            else if (channel_type == 1144)
            {
                str = GetText("Video");
                category = DTChCatType.Video;
                ch_type1 = 1;
            }
            else if (channel_type == 1466)
            {
                str = GetText("Video") + " " + GetText("Images");
                category = DTChCatType.Video;
                ch_type1 = 2;
            }
            else if (channel_type == 1147)
            {
                // The snore codes decode to Sound with sub-indexes 21 and 22, matching the forward
                // table's inner checks.
                str = GetText("Snore") + ":" + GetText("Mic");
                category = DTChCatType.Sound;
                ch_type1 = 21;
            }
            else if (channel_type == 1148)
            {
                str = GetText("Snore") + ":" + GetText("Resp");
                category = DTChCatType.Sound;
                ch_type1 = 22;
            }
            else if (channel_type == 1149)
            {
                str = GetText("Sleep") + " " + GetText("Events");
                category = DTChCatType.Events;
                ch_type1 = 3;
            }
            else if (channel_type == 1150)
            {
                str = GetText("EEG") + " " + GetText("Events");
                category = DTChCatType.Events;
                ch_type1 = 4;
            }
            else if (channel_type == 1180)
            {
                str = GetText("ICG");
                category = DTChCatType.ICG;
                ch_type1 = 1;
            }
            else if (channel_type == 1191)
            {
                str = GetText("Cardiac Output");
                category = DTChCatType.ICG;
                ch_type1 = 2;
            }
            else if (channel_type == 1181)
            {
                str = GetText("ACI");
                category = DTChCatType.ICG;
                ch_type1 = 3;
            }
            else if (channel_type == 1182)
            {
                str = GetText("Stroke Volume");
                category = DTChCatType.ICG;
                ch_type1 = 4;
            }
            else if (channel_type == 1183)
            {
                str = GetText("TFC");
                category = DTChCatType.ICG;
                ch_type1 = 5;
            }
            else if (channel_type == 1184)
            {
                str = GetText("SVR");
                category = DTChCatType.ICG;
                ch_type1 = 6;
            }
            else if (channel_type == 1185)
            {
                str = GetText("VET");
                category = DTChCatType.ICG;
                ch_type1 = 7;
            }
            else if (channel_type == 1186)
            {
                str = GetText("PEP");
                category = DTChCatType.ICG;
                ch_type1 = 8;
            }
            else if (channel_type == 1187)
            {
                str = GetText("STR");
                category = DTChCatType.ICG;
                ch_type1 = 9;
            }
            else if (channel_type == 1188)
            {
                str = GetText("SVRI");
                category = DTChCatType.ICG;
                ch_type1 = 10;
            }
            else if (channel_type == 1189)
            {
                str = GetText("TFCI");
                category = DTChCatType.ICG;
                ch_type1 = 11;
            }
            else if (channel_type == 1190)
            {
                str = GetText("Cardiac Index");
                category = DTChCatType.ICG;
                ch_type1 = 12;
            }
            else if (channel_type == 1245)
            {
                str = GetText("Light");
                category = DTChCatType.Light;
                ch_type1 = 1;
            }
            else if (channel_type == 1246)
            {
                str = "MCG";
                category = DTChCatType.MCG;
                ch_type1 = 1;
            }
            else if (channel_type == 1247)
            {
                str = "MEG";
                category = DTChCatType.MEG;
                ch_type1 = 1;
            }
            else if (channel_type == 1248)
            {
                str = "ERG";
                category = DTChCatType.ERG;
                ch_type1 = 1;
            }
            else if (channel_type == 1249)
            {
                str = GetText("Angle");
                category = DTChCatType.Angle;
                ch_type1 = 1;
            }
            else if (channel_type == 1250)
            {
                str = GetText("Mass");
                category = DTChCatType.Mass;
                ch_type1 = 1;
            }
            else if (channel_type == 1251)
            {
                str = GetText("Duration");
                category = DTChCatType.Duration;
                ch_type1 = 1;
            }
            else if (channel_type == 1252)
            {
                str = GetText("Volume");
                category = DTChCatType.Volume;
                ch_type1 = 1;
            }
            else if (channel_type == 1253)
            {
                str = GetText("Area");
                category = DTChCatType.Area;
                ch_type1 = 1;
            }
            else if (channel_type == 1254)
            {
                str = GetText("Distance");
                category = DTChCatType.Distance;
                ch_type1 = 1;
            }
            else if (channel_type == 1255)
            {
                str = GetText("Percentage");
                category = DTChCatType.Percentage;
                ch_type1 = 1;
            }
            else if (channel_type == 1270)
            {
                // Only the three refined stimulator codes appear here. 1270 decodes to sub-index
                // 2, even though the forward table also uses 1270 for the plain Stimulator
                // default.
                str = GetText("Stimulator") + " " + GetText("Type");
                category = DTChCatType.Stimulator;
                ch_type1 = 2;
            }
            else if (channel_type == 1271)
            {
                str = GetText("Stimulator") + " " + GetText("Frequency");
                category = DTChCatType.Stimulator;
                ch_type1 = 3;
            }
            else if (channel_type == 1272)
            {
                str = GetText("Stimulator") + " " + GetText("Intensity");
                category = DTChCatType.Stimulator;
                ch_type1 = 4;
            }
            else if (channel_type == 1467)
            {
                str = GetText("NeuroFeedback") + " " + GetText("Score");
                category = DTChCatType.NeuroFeedback;
                ch_type1 = 1;
            }
            else if (channel_type == 1468)
            {
                str = GetText("NeuroFeedback") + " " + GetText("Score") + "2";
                category = DTChCatType.NeuroFeedback;
                ch_type1 = 2;
            }
            else if (channel_type == 1469)
            {
                str = GetText("NeuroFeedback") + " " + GetText("Threshold");
                category = DTChCatType.NeuroFeedback;
                ch_type1 = 3;
            }
            else if (channel_type == 1470)
            {
                str = GetText("NeuroFeedback") + " " + GetText("Threshold") + "2";
                category = DTChCatType.NeuroFeedback;
                ch_type1 = 4;
            }
            else if (channel_type == 1301)
            {
                // Custom codes 1301 to 1340 decode to sub-index = code - 1300, the inverse of the
                // forward rule; for example, 1325 gives Custom with 25.
                str = "Ch1";
                category = DTChCatType.Custom;
                ch_type1 = 1;
            }
            else if (channel_type == 1302)
            {
                str = "Ch2";
                category = DTChCatType.Custom;
                ch_type1 = 2;
            }
            else if (channel_type == 1303)
            {
                str = "Ch3";
                category = DTChCatType.Custom;
                ch_type1 = 3;
            }
            else if (channel_type == 1304)
            {
                str = "Ch4";
                category = DTChCatType.Custom;
                ch_type1 = 4;
            }
            else if (channel_type == 1305)
            {
                str = "Ch5";
                category = DTChCatType.Custom;
                ch_type1 = 5;
            }
            else if (channel_type == 1306)
            {
                str = "Ch6";
                category = DTChCatType.Custom;
                ch_type1 = 6;
            }
            else if (channel_type == 1307)
            {
                str = "Ch7";
                category = DTChCatType.Custom;
                ch_type1 = 7;
            }
            else if (channel_type == 1308)
            {
                str = "Ch8";
                category = DTChCatType.Custom;
                ch_type1 = 8;
            }
            else if (channel_type == 1309)
            {
                str = "Ch9";
                category = DTChCatType.Custom;
                ch_type1 = 9;
            }
            else if (channel_type == 1310)
            {
                str = "Ch10";
                category = DTChCatType.Custom;
                ch_type1 = 10;
            }
            else if (channel_type == 1311)
            {
                str = "Ch11";
                category = DTChCatType.Custom;
                ch_type1 = 11;
            }
            else if (channel_type == 1312)
            {
                str = "Ch12";
                category = DTChCatType.Custom;
                ch_type1 = 12;
            }
            else if (channel_type == 1313)
            {
                str = "Ch13";
                category = DTChCatType.Custom;
                ch_type1 = 13;
            }
            else if (channel_type == 1314)
            {
                str = "Ch14";
                category = DTChCatType.Custom;
                ch_type1 = 14;
            }
            else if (channel_type == 1315)
            {
                str = "Ch15";
                category = DTChCatType.Custom;
                ch_type1 = 15;
            }
            else if (channel_type == 1316)
            {
                str = "Ch16";
                category = DTChCatType.Custom;
                ch_type1 = 16;
            }
            else if (channel_type == 1317)
            {
                str = "Ch17";
                category = DTChCatType.Custom;
                ch_type1 = 17;
            }
            else if (channel_type == 1318)
            {
                str = "Ch18";
                category = DTChCatType.Custom;
                ch_type1 = 18;
            }
            else if (channel_type == 1319)
            {
                str = "Ch19";
                category = DTChCatType.Custom;
                ch_type1 = 19;
            }
            else if (channel_type == 1320)
            {
                str = "Ch20";
                category = DTChCatType.Custom;
                ch_type1 = 20;
            }
            else if (channel_type == 1321)
            {
                str = "Ch21";
                category = DTChCatType.Custom;
                ch_type1 = 21;
            }
            else if (channel_type == 1322)
            {
                str = "Ch22";
                category = DTChCatType.Custom;
                ch_type1 = 22;
            }
            else if (channel_type == 1323)
            {
                str = "Ch23";
                category = DTChCatType.Custom;
                ch_type1 = 23;
            }
            else if (channel_type == 1324)
            {
                str = "Ch24";
                category = DTChCatType.Custom;
                ch_type1 = 24;
            }
            else if (channel_type == 1325)
            {
                str = "Ch25";
                category = DTChCatType.Custom;
                ch_type1 = 25;
            }
            else if (channel_type == 1326)
            {
                str = "Ch26";
                category = DTChCatType.Custom;
                ch_type1 = 26;
            }
            else if (channel_type == 1327)
            {
                str = "Ch27";
                category = DTChCatType.Custom;
                ch_type1 = 27;
            }
            else if (channel_type == 1328)
            {
                str = "Ch28";
                category = DTChCatType.Custom;
                ch_type1 = 28;
            }
            else if (channel_type == 1329)
            {
                str = "Ch29";
                category = DTChCatType.Custom;
                ch_type1 = 29;
            }
            else if (channel_type == 1330)
            {
                str = "Ch30";
                category = DTChCatType.Custom;
                ch_type1 = 30;
            }
            else if (channel_type == 1331)
            {
                str = "Ch31";
                category = DTChCatType.Custom;
                ch_type1 = 31;
            }
            else if (channel_type == 1332)
            {
                str = "Ch32";
                category = DTChCatType.Custom;
                ch_type1 = 32;
            }
            else if (channel_type == 1333)
            {
                str = "Ch33";
                category = DTChCatType.Custom;
                ch_type1 = 33;
            }
            else if (channel_type == 1334)
            {
                str = "Ch34";
                category = DTChCatType.Custom;
                ch_type1 = 34;
            }
            else if (channel_type == 1335)
            {
                str = "Ch35";
                category = DTChCatType.Custom;
                ch_type1 = 35;
            }
            else if (channel_type == 1336)
            {
                str = "Ch36";
                category = DTChCatType.Custom;
                ch_type1 = 36;
            }
            else if (channel_type == 1337)
            {
                str = "Ch37";
                category = DTChCatType.Custom;
                ch_type1 = 37;
            }
            else if (channel_type == 1338)
            {
                str = "Ch38";
                category = DTChCatType.Custom;
                ch_type1 = 38;
            }
            else if (channel_type == 1339)
            {
                str = "Ch39";
                category = DTChCatType.Custom;
                ch_type1 = 39;
            }
            else if (channel_type == 1340)
            {
                str = "Ch40";
                category = DTChCatType.Custom;
                ch_type1 = 40;
            }

            // Copying the local into the out parameter here covers the definite-assignment rule
            // for every branch at once.
            ch_type0 = category;
            return str;
        }

        /// <summary>
        /// Static wrappers for the event-name lookups, each on a temporary instance with a null
        /// context. All three end in GetAnnotationName, so the ECG, EEG and sleep variants give the
        /// same text for the same number.
        /// </summary>
        public static string GetECGEventNameStatic(int annotation_type)
        {
            return new DTDefinitions(null).GetECGEventName(annotation_type);
        }

        public static string GetEEGEventNameStatic(int annotation_type)
        {
            return new DTDefinitions(null).GetEEGEventName(annotation_type);
        }

        public static string GetSleepEventNameStatic(int annotation_type)
        {
            return new DTDefinitions(null).GetSleepEventName(annotation_type);
        }

        /// <summary>
        /// Casts the integer directly to the annotation enum. C# allows values the enum doesn't
        /// declare in this cast; such a value matches no branch and gives an empty string.
        /// </summary>
        public string GetEEGEventName(int annotation_type)
        {
            return GetAnnotationName((DTAnnotationType)annotation_type);
        }

        /// <summary>
        /// Same cast and lookup as GetEEGEventName. The word in the method name doesn't limit which
        /// annotation types are recognized; an ECG type passed here still gets its ECG text.
        /// </summary>
        public string GetSleepEventName(int annotation_type)
        {
            return GetAnnotationName((DTAnnotationType)annotation_type);
        }

        public string GetECGEventName(int annotation_type)
        {
            return GetAnnotationName((DTAnnotationType)annotation_type);
        }

        /// <summary>
        /// Maps an annotation type to display text by running a series of independent if
        /// statements, not an else-if chain, so every test executes on each call. With distinct
        /// enum values at most one assignment happens; if two members shared a value, the last
        /// matching if would decide the text. A type with no test returns an empty string.
        /// </summary>
        public string GetAnnotationName(DTAnnotationType annotation_type)
        {
            var annotationType = annotation_type;
            var str = "";
            // Artifact and EEG_Artifact produce the same text, while ECG_Artifact appends the
            // translated word for beat after it.
            if (annotationType == DTAnnotationType.Artifact)
                str = GetText("Irregular") + " / " + GetText("Artifact");
            if (annotationType == DTAnnotationType.LeadsOff)
                str = GetText("Leads off");
            if (annotationType == DTAnnotationType.ConnectionLost)
                str = GetText("Connection Lost");
            if (annotationType == DTAnnotationType.Manual)
                str = GetText("Manual");
            if (annotationType == DTAnnotationType.Tachycardia)
                str = GetText("Tachycardia");
            if (annotationType == DTAnnotationType.Bradycardia)
                str = GetText("Bradycardia");
            if (annotationType == DTAnnotationType.OxygenDesaturation)
                str = GetText("Oxygen Desaturation");
            if (annotationType == DTAnnotationType.ECG_Artifact)
                str = GetText("Irregular") + " / " + GetText("Artifact") + " " + GetText("beat");
            if (annotationType == DTAnnotationType.ECG_LeadsOff)
                str = GetText("ECG") + " " + GetText("Leads off");
            if (annotationType == DTAnnotationType.ECG_LongQT)
                str = GetText("Long QT");
            if (annotationType == DTAnnotationType.ECG_LongQwave)
                str = GetText("Long Q-wave");
            if (annotationType == DTAnnotationType.ECG_Pacemaker)
                str = GetText("Pacemaker");
            // The PVC and PAC pairs differ only by an asterisk in the literal prefix. These
            // prefixes are literals and are not passed to GetText.
            if (annotationType == DTAnnotationType.ECG_VentricularExtrasystoleType1)
                str = "PVC - " + GetText("Ventricular Extrasystole");
            if (annotationType == DTAnnotationType.ECG_VentricularExtrasystoleType2)
                str = "PVC* - " + GetText("Ventricular Extrasystole");
            if (annotationType == DTAnnotationType.ECG_AtrialExtrasystoleType1)
                str = "PAC - " + GetText("Atrial Extrasystole");
            if (annotationType == DTAnnotationType.ECG_AtrialExtrasystoleType2)
                str = "PAC* - " + GetText("Atrial Extrasystole");
            if (annotationType == DTAnnotationType.ECG_AVBlock1Degree)
                str = GetText("AV block") + " " + GetText("First degree");
            if (annotationType == DTAnnotationType.ECG_AVBlock2Degree)
                str = GetText("AV block") + " " + GetText("Second degree");
            if (annotationType == DTAnnotationType.ECG_AVBlock3Degree)
                str = GetText("AV block") + " " + GetText("Third degree");
            if (annotationType == DTAnnotationType.ECG_SupraventricularTachycardia)
                str = "SVT - " + GetText("Supraventricular tachycardia");
            if (annotationType == DTAnnotationType.ECG_AtrialFibrillation)
                str = GetText("Atrial fibrillation");
            if (annotationType == DTAnnotationType.ECG_VentricularEscape)
                str = GetText("Ventricular escape");
            if (annotationType == DTAnnotationType.ECG_VentricularAIVR)
                str = "AIVR - " + GetText("Accelerated idioventricular rhythm");
            if (annotationType == DTAnnotationType.ECG_VentricularTachycardia)
                str = "VT - " + GetText("Ventricular tachycardia");
            if (annotationType == DTAnnotationType.ECG_VentricularFibrillation)
                str = GetText("Ventricular fibrillation");
            if (annotationType == DTAnnotationType.ECG_AVNRT)
                str = "AVNRT - AV " + GetText("Junctional Rhythms");
            if (annotationType == DTAnnotationType.ECG_LBBB)
                str = "LBBB - " + GetText("Intraventricular Conduction");
            if (annotationType == DTAnnotationType.ECG_RBBB)
                str = "RBBB - " + GetText("Intraventricular Conduction");
            if (annotationType == DTAnnotationType.ECG_VentricularTrigeminy)
                str = GetText("Ventricular") + " " + GetText("Trigeminy");
            if (annotationType == DTAnnotationType.ECG_VentricularBigeminy)
                str = GetText("Ventricular") + " " + GetText("Bigeminy");
            if (annotationType == DTAnnotationType.ECG_VentricularCouplet)
                str = GetText("Ventricular") + " " + GetText("Couplet");
            if (annotationType == DTAnnotationType.ECG_VentricularTriplet)
                str = GetText("Ventricular") + " " + GetText("Triplet");
            if (annotationType == DTAnnotationType.ECG_SupraventricularTrigeminy)
                str = GetText("Supraventricular") + " " + GetText("Trigeminy");
            if (annotationType == DTAnnotationType.ECG_SupraventricularBigeminy)
                str = GetText("Supraventricular") + " " + GetText("Bigeminy");
            if (annotationType == DTAnnotationType.ECG_SupraventricularCouplet)
                str = GetText("Supraventricular") + " " + GetText("Couplet");
            if (annotationType == DTAnnotationType.ECG_SupraventricularTriplet)
                str = GetText("Supraventricular") + " " + GetText("Triplet");
            if (annotationType == DTAnnotationType.ECG_AtrialHypertrophyRight)
                str = GetText("Right") + " " + GetText("Atrial Hypertrophy");
            if (annotationType == DTAnnotationType.ECG_AtrialHypertrophyLeft)
                str = GetText("Left") + " " + GetText("Atrial Hypertrophy");
            if (annotationType == DTAnnotationType.ECG_VentricularHypertrophyRight)
                str = GetText("Right") + " " + GetText("Ventricular Hypertrophy");
            if (annotationType == DTAnnotationType.ECG_VentricularHypertrophyLeft)
                str = GetText("Left") + " " + GetText("Ventricular Hypertrophy");
            if (annotationType == DTAnnotationType.ECG_SinusPause)
                str = GetText("Sinus Pause");
            if (annotationType == DTAnnotationType.ECG_SinusArrhythmia)
                str = GetText("Sinus arrhythmia");
            if (annotationType == DTAnnotationType.ECG_AtrialEscape)
                str = GetText("Atrial Escape");
            // Custom events and buttons append the digit straight after the translated word with
            // no space; for example, Custom_Event3 gives the GetText result for Event followed by
            // 3.
            if (annotationType == DTAnnotationType.Custom_Event0)
                str = GetText("Event") + "0";
            if (annotationType == DTAnnotationType.Custom_Event1)
                str = GetText("Event") + "1";
            if (annotationType == DTAnnotationType.Custom_Event2)
                str = GetText("Event") + "2";
            if (annotationType == DTAnnotationType.Custom_Event3)
                str = GetText("Event") + "3";
            if (annotationType == DTAnnotationType.Custom_Event4)
                str = GetText("Event") + "4";
            if (annotationType == DTAnnotationType.Custom_Event5)
                str = GetText("Event") + "5";
            if (annotationType == DTAnnotationType.Custom_Event6)
                str = GetText("Event") + "6";
            if (annotationType == DTAnnotationType.Custom_Event7)
                str = GetText("Event") + "7";
            if (annotationType == DTAnnotationType.Custom_Event8)
                str = GetText("Event") + "8";
            if (annotationType == DTAnnotationType.Custom_Event9)
                str = GetText("Event") + "9";
            if (annotationType == DTAnnotationType.Button0)
                str = GetText("Button") + "0";
            if (annotationType == DTAnnotationType.Button1)
                str = GetText("Button") + "1";
            if (annotationType == DTAnnotationType.Button2)
                str = GetText("Button") + "2";
            if (annotationType == DTAnnotationType.Button3)
                str = GetText("Button") + "3";
            if (annotationType == DTAnnotationType.Sleep_Apnea)
                str = GetText("Sleep Apnea");
            if (annotationType == DTAnnotationType.Sleep_Hypopnea)
                str = GetText("Hypopnea");
            if (annotationType == DTAnnotationType.Sleep_ApneaObstructive)
                str = GetText("Obstructive Sleep Apnea");
            if (annotationType == DTAnnotationType.Sleep_ApneaCentral)
                str = GetText("Central Sleep Apnea");
            if (annotationType == DTAnnotationType.Sleep_HypopneaObstructive)
                str = GetText("Obstructive Hypopnea");
            if (annotationType == DTAnnotationType.Sleep_HypopneaCentral)
                str = GetText("Central Hypopnea");
            if (annotationType == DTAnnotationType.Sleep_Snoring)
                str = GetText("Snoring");
            // The not-sleeping type is shown with the Active text.
            if (annotationType == DTAnnotationType.Sleep_NotSleeping)
                str = GetText("Active");
            if (annotationType == DTAnnotationType.Sleep_Awakening)
                str = GetText("Awakening");
            // The null-coalescing here keeps str non-null for this type even if GetText returns
            // null for the Sleep key.
            if (annotationType == DTAnnotationType.Sleep_General)
                str = GetText("Sleep") ?? "";
            if (annotationType == DTAnnotationType.Sleep_REM)
                str = "REM " + GetText("Sleep");
            if (annotationType == DTAnnotationType.Sleep_Other)
                str = GetText("Other") + " " + GetText("Sleep");
            if (annotationType == DTAnnotationType.Sleep_NREM)
                str = "NREM " + GetText("Sleep");
            // The four NREM stage texts are literals and don't go through GetText.
            if (annotationType == DTAnnotationType.Sleep_NREM1)
                str = "NREM 1";
            if (annotationType == DTAnnotationType.Sleep_NREM2)
                str = "NREM 2";
            if (annotationType == DTAnnotationType.Sleep_NREM3)
                str = "NREM 3";
            if (annotationType == DTAnnotationType.Sleep_NREM4)
                str = "NREM 4";
            if (annotationType == DTAnnotationType.Activity_Relax)
                str = GetText("Relax");
            if (annotationType == DTAnnotationType.Activity_Stress)
                str = GetText("Stress");
            if (annotationType == DTAnnotationType.Activity_Daily)
                str = GetText("Daily") + " " + GetText("Activity");
            if (annotationType == DTAnnotationType.Activity_PhysicalRecovery)
                str = GetText("Physical Recovery");
            if (annotationType == DTAnnotationType.Activity_Physical)
                str = GetText("Physical") + " " + GetText("Activity");
            if (annotationType == DTAnnotationType.Activity_Slow)
                str = GetText("Slow") + " " + GetText("Activity");
            if (annotationType == DTAnnotationType.Activity_Fast)
                str = GetText("Fast") + " " + GetText("Activity");
            if (annotationType == DTAnnotationType.Activity_VeryFast)
                str = GetText("Very Fast") + " " + GetText("Activity");
            if (annotationType == DTAnnotationType.Activity_Other)
                str = GetText("Other") + " " + GetText("Activity");
            if (annotationType == DTAnnotationType.EEG_ERP_Stimulation)
                str = GetText("ERP");
            if (annotationType == DTAnnotationType.EEG_Artifact)
                str = GetText("Irregular") + " / " + GetText("Artifact");
            if (annotationType == DTAnnotationType.EEG_LeadsOff)
                str = GetText("EEG") + " " + GetText("leads off");
            if (annotationType == DTAnnotationType.EEG_DeltaRhythm)
                str = GetText("Delta") + " " + GetText("Rhythm");
            if (annotationType == DTAnnotationType.EEG_ThetaRhythm)
                str = GetText("Theta") + " " + GetText("Rhythm");
            if (annotationType == DTAnnotationType.EEG_AlphaRhythm)
                str = GetText("Alpha") + " " + GetText("Rhythm");
            if (annotationType == DTAnnotationType.EEG_BetaRhythm)
                str = GetText("Beta") + " " + GetText("Rhythm");
            if (annotationType == DTAnnotationType.EEG_GammaRhythm)
                str = GetText("Gamma") + " " + GetText("Rhythm");
            if (annotationType == DTAnnotationType.EEG_KComplex)
                str = "K-" + GetText("complex");
            if (annotationType == DTAnnotationType.EEG_SleepSpindle)
                str = GetText("Sleep Spindle");
            if (annotationType == DTAnnotationType.EEG_Spike)
                str = GetText("Spike");
            if (annotationType == DTAnnotationType.EEG_SharpWave)
                str = GetText("Sharp Wave");
            if (annotationType == DTAnnotationType.EEG_SpikeAndSharpWave)
                str = GetText("Spike") + " & " + GetText("Sharp Wave");
            if (annotationType == DTAnnotationType.EEG_Triphasics)
                str = GetText("Triphasics");
            if (annotationType == DTAnnotationType.EEG_Discharge)
                str = GetText("Discharge");
            if (annotationType == DTAnnotationType.EEG_Suppression)
                str = GetText("Suppression");
            if (annotationType == DTAnnotationType.EEG_Burst)
                str = GetText("Irregular");
            if (annotationType == DTAnnotationType.EEG_PolySpikes)
                str = GetText("PolySpikes");
            if (annotationType == DTAnnotationType.EEG_SpikeWaveComplex)
                str = GetText("Spike Wave") + " " + GetText("Complex");
            if (annotationType == DTAnnotationType.EEG_Periodic_PolySpikes)
                str = GetText("Periodic") + " " + GetText("PolySpikes");
            if (annotationType == DTAnnotationType.EEG_Periodic_SpikeWaveComplex)
                str = GetText("Periodic") + " " + GetText("Spike Wave") + " " + GetText("Complex");
            if (annotationType == DTAnnotationType.EEG_Periodic_Discharge)
                str = GetText("Periodic") + " " + GetText("Discharge");
            if (annotationType == DTAnnotationType.EEG_BurstSuppression)
                str = GetText("Burst Suppression");
            if (annotationType == DTAnnotationType.EEG_Periodic_Burst)
                str = GetText("Periodic") + " " + GetText("Burst");
            // Composite labels join separate GetText results with spaces and literal punctuation.
            // JME is looked up on its own and wrapped in parentheses after the full name.
            if (annotationType == DTAnnotationType.EEG_JuvenileMyoclonicEpilepsy)
                str = GetText("Juvenile Myoclonic Epilepsy") + " (" + GetText("JME") + ")";
            if (annotationType == DTAnnotationType.EEG_Activity_EyesOpen)
                str = GetText("Eyes Open");
            if (annotationType == DTAnnotationType.EEG_Activity_EyesClosed)
                str = GetText("Eyes Closed");
            if (annotationType == DTAnnotationType.EEG_Activity_Sleep)
                str = GetText("Asleep");
            if (annotationType == DTAnnotationType.EEG_Activity_ERP)
                str = GetText("ERP");
            if (annotationType == DTAnnotationType.EEG_Activity_Drowsy)
                str = GetText("Drowsy");
            if (annotationType == DTAnnotationType.EEG_Activity_HyperVentilation)
                str = GetText("HyperVentilation");
            if (annotationType == DTAnnotationType.EEG_Activity_HyperVentilationPost)
                str = GetText("After") + " " + GetText("HyperVentilation");
            if (annotationType == DTAnnotationType.EEG_Activity_PhoticStimulation)
                str = GetText("Photic Stimulation");
            if (annotationType == DTAnnotationType.EEG_Activity_PhoticStimulationPost)
                str = GetText("After") + " " + GetText("Photic Stimulation");
            if (annotationType == DTAnnotationType.EEG_Activity_Coma)
                str = GetText("Coma");
            if (annotationType == DTAnnotationType.EEG_Activity_SemiComa)
                str = GetText("Semi Coma");
            // Epilepticus activity is shown with the Seizure text.
            if (annotationType == DTAnnotationType.EEG_Activity_Epilepticus)
                str = GetText("Seizure");
            if (annotationType == DTAnnotationType.EEG_Activity_Awake)
                str = GetText("Awake");
            if (annotationType == DTAnnotationType.EEG_Activity_BrainTask)
                str = GetText("Brain Task");
            return str;
        }

        /// <summary>
        /// Drops the whole shared table, not just entries written through this instance. Reads then
        /// return null until UpdateUserChannelSettings or SetChannelSetting fills it again, and
        /// GetChannelColor falls back to its built-in defaults.
        /// </summary>
        public void ClearChannelSettings()
        {
            htChannelSettings = null;
        }

        /// <summary>
        /// Static form of GetChannelSetting on a temporary instance. The table is static, so the
        /// result equals a call through any instance.
        /// </summary>
        public static object GetChannelSettingStatic(DTChCatType ch_cattype, long ch_type1, string field, int mode)
        {
            return new DTDefinitions(null).GetChannelSetting(ch_cattype, ch_type1, field, mode);
        }

        /// <summary>
        /// Stores c under the composite key, creating the table on first use and overwriting any
        /// earlier value for that key. The key uses ch_type1 exactly as given, so an entry written
        /// under code 1003 and a read under sub-index 3 reach different keys unless one side
        /// normalizes first, as GetChannelColor does through CheckChType1. Storing null makes the
        /// entry look missing to GetChannelSetting.
        /// </summary>
        public void SetChannelSetting(DTChCatType ch_cattype, long ch_type1, string field, int mode, object c)
        {
            if (htChannelSettings == null)
                htChannelSettings = new DSHashtable();
            // Example: category value 5, sub-index 2, field zoom_min and mode 1 give the key
            // "5:2:zoom_min:1". A long formats without a suffix, so long and int callers build
            // identical keys.
            htChannelSettings[(int)ch_cattype + ":" + ch_type1 + ":" + field + ":" + mode] = c;
        }

        /// <summary>
        /// Reloads the shared settings from the user's channel type records. If the data call
        /// returns null or an empty list, the existing table is left as it is. Otherwise the table
        /// is cleared first and rebuilt, so entries that came only from earlier SetChannelSetting
        /// calls are gone. Each record is resolved to category and sub-index, then its fields are
        /// stored under mode 1, and its colors also under modes 2 to 6. Exceptions from the awaited
        /// call are not caught here.
        /// </summary>
        public async System.Threading.Tasks.Task<int> UpdateUserChannelSettings()
        {
            // The five integer arguments are fixed values. GetAppContext and its data access
            // object come from the base class.
            var list = await GetAppContext().GetOnlineDataAccess().GetUserChannelTypes(1, 1, 0, 1, 0);

            if (list != null && list.Count > 0)
            {
                // Clearing happens only after a non-empty result has arrived, so a null or empty
                // answer doesn't wipe the current settings.
                ClearChannelSettings();
                for (int index = 0; index < list.Count; ++index)
                {
                    // Null entries are skipped, and so are records whose channel_type is zero or
                    // negative.
                    if (list[index] != null)
                    {
                        var dbUserChannelType = list[index];
                        if (dbUserChannelType.channel_type > 0L)
                        {
                            DTChCatType ch_cattype = DTChCatType.Unknown;
                            int ch_type1 = 0;
                            // Entries are keyed by sub-index, not by combined code, so the reverse
                            // lookup must run before any SetChannelSetting. A code missing from
                            // the reverse table gets Unknown and 0, and that record's settings are
                            // stored under those keys. The cast to int keeps only the low 32 bits
                            // of a channel_type that doesn't fit.
                            GetChannelName1((int)dbUserChannelType.channel_type, out ch_cattype, out ch_type1, 1);
                            // Names are stored only when non-empty, and null counts as empty. For
                            // a record without a name, GetChannelSetting keeps returning null for
                            // that field.
                            if ((dbUserChannelType.Name ?? "") != "")
                                SetChannelSetting(ch_cattype, ch_type1, "name", 1, dbUserChannelType.Name);
                            if ((dbUserChannelType.name_short ?? "") != "")
                                SetChannelSetting(ch_cattype, ch_type1, "name_short", 1, dbUserChannelType.name_short);
                            // These six values are stored unconditionally, so a zero from the
                            // record is kept as a real setting instead of being treated as
                            // missing.
                            SetChannelSetting(ch_cattype, ch_type1, "round_value", 1, dbUserChannelType.round_value);
                            SetChannelSetting(ch_cattype, ch_type1, "zoom_min", 1, dbUserChannelType.zoom_min);
                            SetChannelSetting(ch_cattype, ch_type1, "zoom_max", 1, dbUserChannelType.zoom_max);
                            SetChannelSetting(ch_cattype, ch_type1, "invalid_value", 1, dbUserChannelType.invalid_value);
                            SetChannelSetting(ch_cattype, ch_type1, "invalid_min", 1, dbUserChannelType.invalid_min);
                            SetChannelSetting(ch_cattype, ch_type1, "invalid_max", 1, dbUserChannelType.invalid_max);
                            // The three filter frequencies and four filter types count as set only
                            // when positive. A zero or negative value leaves no entry, and
                            // GetChannelSetting then returns null for that field.
                            if (dbUserChannelType.filters_high_pass > 0.0)
                                SetChannelSetting(ch_cattype, ch_type1, "filters_high_pass", 1, dbUserChannelType.filters_high_pass);
                            if (dbUserChannelType.filters_low_pass > 0.0)
                                SetChannelSetting(ch_cattype, ch_type1, "filters_low_pass", 1, dbUserChannelType.filters_low_pass);
                            if (dbUserChannelType.filters_notch > 0.0)
                                SetChannelSetting(ch_cattype, ch_type1, "filters_notch", 1, dbUserChannelType.filters_notch);
                            if (dbUserChannelType.filter1_type > 0)
                                SetChannelSetting(ch_cattype, ch_type1, "filter1_type", 1, dbUserChannelType.filter1_type);
                            if (dbUserChannelType.filter2_type > 0)
                                SetChannelSetting(ch_cattype, ch_type1, "filter2_type", 1, dbUserChannelType.filter2_type);
                            if (dbUserChannelType.view_filter_type > 0)
                                SetChannelSetting(ch_cattype, ch_type1, "view_filter_type", 1, dbUserChannelType.view_filter_type);
                            if (dbUserChannelType.average_filter_type > 0)
                                SetChannelSetting(ch_cattype, ch_type1, "average_filter_type", 1, dbUserChannelType.average_filter_type);
                            // The four filter setting strings follow the same non-empty rule as
                            // the names.
                            if ((dbUserChannelType.filter1_settings ?? "") != "")
                                SetChannelSetting(ch_cattype, ch_type1, "filter1_settings", 1, dbUserChannelType.filter1_settings);
                            if ((dbUserChannelType.filter2_settings ?? "") != "")
                                SetChannelSetting(ch_cattype, ch_type1, "filter2_settings", 1, dbUserChannelType.filter2_settings);
                            if ((dbUserChannelType.view_filter_settings ?? "") != "")
                                SetChannelSetting(ch_cattype, ch_type1, "view_filter_settings", 1, dbUserChannelType.view_filter_settings);
                            if ((dbUserChannelType.average_filter_settings ?? "") != "")
                                SetChannelSetting(ch_cattype, ch_type1, "average_filter_settings", 1, dbUserChannelType.average_filter_settings);
                            // Each of the four color fields is parsed from hex text and, on
                            // success, written under six modes. Modes 1 and 3 get the parsed
                            // color, mode 5 a lightened opaque copy, modes 2 and 4 the same RGB at
                            // alpha 50, and mode 6 the lightened RGB at alpha 50. color2 and
                            // color4 skip the lightening and reuse the parsed RGB for modes 5 and
                            // 6.
                            if (dbUserChannelType.color != null && dbUserChannelType.color != "")
                            {
                                DSColor colorFromHexa = null;
                                // Any exception from parsing is swallowed. colorFromHexa stays
                                // null, and the whole field is skipped for this record.
                                try
                                {
                                    colorFromHexa = DSColor.GetColorFromHexa(dbUserChannelType.color);
                                }
                                catch
                                {
                                }

                                if (colorFromHexa != null)
                                {
                                    SetChannelSetting(ch_cattype, ch_type1, "color", 1, colorFromHexa);
                                    SetChannelSetting(ch_cattype, ch_type1, "color", 3, colorFromHexa);
                                    // Lightening moves each channel 20 percent of the way toward
                                    // 255 and truncates. R 100 becomes 100 + 155 * 0.2 = 131, R 0
                                    // becomes 51, and R 255 stays 255. The result has full alpha.
                                    SetChannelSetting(ch_cattype, ch_type1, "color", 5, DSColor.FromArgb(byte.MaxValue, (int)(colorFromHexa.R + (255.0 - colorFromHexa.R) * 0.2), (int)(colorFromHexa.G + (255.0 - colorFromHexa.G) * 0.2), (int)(colorFromHexa.B + (255.0 - colorFromHexa.B) * 0.2)));
                                    // Alpha 50 out of 255 gives the translucent forms used by
                                    // modes 2, 4 and 6; of these, only mode 6 is also lightened.
                                    SetChannelSetting(ch_cattype, ch_type1, "color", 2, DSColor.FromArgb(50, colorFromHexa.R, colorFromHexa.G, colorFromHexa.B));
                                    SetChannelSetting(ch_cattype, ch_type1, "color", 4, DSColor.FromArgb(50, colorFromHexa.R, colorFromHexa.G, colorFromHexa.B));
                                    SetChannelSetting(ch_cattype, ch_type1, "color", 6, DSColor.FromArgb(50, (int)(colorFromHexa.R + (255.0 - colorFromHexa.R) * 0.2), (int)(colorFromHexa.G + (255.0 - colorFromHexa.G) * 0.2), (int)(colorFromHexa.B + (255.0 - colorFromHexa.B) * 0.2)));
                                }
                            }

                            if (dbUserChannelType.color2 != null && dbUserChannelType.color2 != "")
                            {
                                DSColor colorFromHexa = null;
                                try
                                {
                                    colorFromHexa = DSColor.GetColorFromHexa(dbUserChannelType.color2);
                                }
                                catch
                                {
                                }

                                if (colorFromHexa != null)
                                {
                                    SetChannelSetting(ch_cattype, ch_type1, "color2", 1, colorFromHexa);
                                    SetChannelSetting(ch_cattype, ch_type1, "color2", 3, colorFromHexa);
                                    // Unlike color, the color2 entry for mode 5 is the parsed
                                    // color itself, and its mode 6 entry below is an alpha-50 copy
                                    // without lightening.
                                    SetChannelSetting(ch_cattype, ch_type1, "color2", 5, colorFromHexa);
                                    SetChannelSetting(ch_cattype, ch_type1, "color2", 2, DSColor.FromArgb(50, colorFromHexa.R, colorFromHexa.G, colorFromHexa.B));
                                    SetChannelSetting(ch_cattype, ch_type1, "color2", 4, DSColor.FromArgb(50, colorFromHexa.R, colorFromHexa.G, colorFromHexa.B));
                                    SetChannelSetting(ch_cattype, ch_type1, "color2", 6, DSColor.FromArgb(50, colorFromHexa.R, colorFromHexa.G, colorFromHexa.B));
                                }
                            }

                            if (dbUserChannelType.color3 != null && dbUserChannelType.color3 != "")
                            {
                                DSColor colorFromHexa = null;
                                try
                                {
                                    colorFromHexa = DSColor.GetColorFromHexa(dbUserChannelType.color3);
                                }
                                catch
                                {
                                }

                                if (colorFromHexa != null)
                                {
                                    SetChannelSetting(ch_cattype, ch_type1, "color3", 1, colorFromHexa);
                                    SetChannelSetting(ch_cattype, ch_type1, "color3", 3, colorFromHexa);
                                    // color3 follows the same six-mode pattern as color, including
                                    // the 20 percent lightening for modes 5 and 6.
                                    SetChannelSetting(ch_cattype, ch_type1, "color3", 5, DSColor.FromArgb(byte.MaxValue, (int)(colorFromHexa.R + (255.0 - colorFromHexa.R) * 0.2), (int)(colorFromHexa.G + (255.0 - colorFromHexa.G) * 0.2), (int)(colorFromHexa.B + (255.0 - colorFromHexa.B) * 0.2)));
                                    SetChannelSetting(ch_cattype, ch_type1, "color3", 2, DSColor.FromArgb(50, colorFromHexa.R, colorFromHexa.G, colorFromHexa.B));
                                    SetChannelSetting(ch_cattype, ch_type1, "color3", 4, DSColor.FromArgb(50, colorFromHexa.R, colorFromHexa.G, colorFromHexa.B));
                                    SetChannelSetting(ch_cattype, ch_type1, "color3", 6, DSColor.FromArgb(50, (int)(colorFromHexa.R + (255.0 - colorFromHexa.R) * 0.2), (int)(colorFromHexa.G + (255.0 - colorFromHexa.G) * 0.2), (int)(colorFromHexa.B + (255.0 - colorFromHexa.B) * 0.2)));
                                }
                            }

                            if (dbUserChannelType.color4 != null && dbUserChannelType.color4 != "")
                            {
                                DSColor colorFromHexa = null;
                                try
                                {
                                    colorFromHexa = DSColor.GetColorFromHexa(dbUserChannelType.color4);
                                }
                                catch
                                {
                                }

                                if (colorFromHexa != null)
                                {
                                    SetChannelSetting(ch_cattype, ch_type1, "color4", 1, colorFromHexa);
                                    SetChannelSetting(ch_cattype, ch_type1, "color4", 3, colorFromHexa);
                                    // color4 follows the color2 pattern: modes 1, 3 and 5 get the
                                    // parsed color, and 2, 4 and 6 the alpha-50 copy without
                                    // lightening.
                                    SetChannelSetting(ch_cattype, ch_type1, "color4", 5, colorFromHexa);
                                    SetChannelSetting(ch_cattype, ch_type1, "color4", 2, DSColor.FromArgb(50, colorFromHexa.R, colorFromHexa.G, colorFromHexa.B));
                                    SetChannelSetting(ch_cattype, ch_type1, "color4", 4, DSColor.FromArgb(50, colorFromHexa.R, colorFromHexa.G, colorFromHexa.B));
                                    SetChannelSetting(ch_cattype, ch_type1, "color4", 6, DSColor.FromArgb(50, colorFromHexa.R, colorFromHexa.G, colorFromHexa.B));
                                }
                            }
                        }
                    }
                }
            }

            // The constant return value doesn't tell the caller whether any records were loaded.
            return 1;
        }

        /// <summary>
        /// Looks up a setting with two fallbacks: the exact sub-index, then sub-index 1, then
        /// sub-index 0. It returns null if none of these is set or the table is null. Example:
        /// category value 5, sub-index 3, field color, mode 1 tries "5:3:color:1", "5:1:color:1"
        /// and "5:0:color:1" in that order. A stored null counts as missing, so the lookup moves on
        /// to the next key.
        /// </summary>
        public object GetChannelSetting(DTChCatType ch_cattype, long ch_type1, string field, int mode)
        {
            // Each key string is built twice, once for the test and once for the return.
            if (htChannelSettings != null && htChannelSettings[(int)ch_cattype + ":" + ch_type1 + ":" + field + ":" + mode] != null)
                return htChannelSettings[(int)ch_cattype + ":" + ch_type1 + ":" + field + ":" + mode];
            if (htChannelSettings != null && htChannelSettings[(int)ch_cattype + ":1:" + field + ":" + mode] != null)
                return htChannelSettings[(int)ch_cattype + ":1:" + field + ":" + mode];
            // Sub-index 0 is where settings land for codes the reverse lookup decodes to 0, such
            // as 1093 for Direction. It also serves as the last per-category fallback.
            return htChannelSettings != null && htChannelSettings[(int)ch_cattype + ":0:" + field + ":" + mode] != null ? htChannelSettings[(int)ch_cattype + ":0:" + field + ":" + mode] : null;
        }

        /// <summary>
        /// A color already set on the channel object takes priority over everything else; otherwise
        /// the color comes from the category and sub-index lookup. A null channel returns null
        /// instead of a default color.
        /// </summary>
        public DSColor GetChannelColor(DTChannel ch, int mode)
        {
            if (ch == null)
                return null;
            // ch.ch_type1 may hold either form, because the overload below normalizes it before
            // building keys.
            return ch.graph_color != null ? ch.graph_color : GetChannelColor(ch.ch_cattype, ch.ch_type1, mode);
        }

        /// <summary>
        /// Resolves a plot color in three steps: a stored DSColor setting (color2 first for modes 5
        /// and 6, then color), then a stored string parsed as hex, then built-in defaults by
        /// category and mode. Modes 1, 3 and 5 give opaque defaults, and 2, 4 and 6 give
        /// translucent ones at alpha 50; 5 and 6 are also lightened. Any other mode returns
        /// DSColor.Red.
        /// </summary>
        public DSColor GetChannelColor(DTChCatType ch_cattype, long ch_type1, int mode)
        {
            object obj = null;
            // Converts a combined code to the sub-index form that UpdateUserChannelSettings uses
            // in its keys; for example, ECG with 1003 becomes 3. A category mismatch leaves the
            // value unchanged, so such a lookup only finds entries stored under the raw value or
            // the sub-index 1 and 0 fallbacks.
            ch_type1 = CheckChType1(ch_cattype, (int)ch_type1);
            // Only modes 5 and 6 look at color2. For them a stored color2 takes priority over
            // color, and GetChannelSetting's fallbacks to sub-indexes 1 and 0 apply to color2
            // before color is tried at all.
            if (mode == 5 || mode == 6)
                obj = GetChannelSetting(ch_cattype, ch_type1, "color2", mode);
            // A color2 value that isn't a DSColor, such as a string, is ignored here and replaced
            // by the color lookup, so only strings stored under color get parsed below.
            if (obj == null || !(obj is DSColor))
                obj = GetChannelSetting(ch_cattype, ch_type1, "color", mode);
            if (obj != null && obj is DSColor)
                return (DSColor)obj;
            // Handles colors stored as text by other callers of SetChannelSetting;
            // UpdateUserChannelSettings itself stores parsed DSColor objects. Empty or unparsable
            // text falls through to the defaults.
            if (obj != null && obj is string)
            {
                string str = obj != null ? obj.ToString() : null;
                if (str == null)
                    str = "";
                if (str != "")
                {
                    try
                    {
                        return DSColor.GetColorFromHexa(DSConvert.GetString(obj));
                    }
                    catch
                    {
                    }
                }
            }

            // Value returned for modes outside 1 to 6: neither default block below runs for them.
            var colorFromArgb1 = DSColor.Red;
            // The category checks run in order and each later match replaces the earlier one. A
            // category that matches none of them keeps the DSColor.Red assigned at the top of this
            // block.
            if (mode == 1 || mode == 3 || mode == 5)
            {
                var colorFromArgb2 = DSColor.Red;
                // For ECG, mode 1 keeps the starting red, while modes 3 and 5 use (146, 39, 143);
                // for mode 5 that value is then lightened below like every other category.
                if (ch_cattype == DTChCatType.ECG && mode == 1)
                    colorFromArgb2 = DSColor.Red;
                if (ch_cattype == DTChCatType.ECG && mode == 3)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 146, 39, 143);
                if (ch_cattype == DTChCatType.ECG && mode == 5)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 146, 39, 143);
                // The EEG color depends on the sub-index, checked through the DTnDefinitions
                // helpers. The checks run right, left, center, so if more than one returns true
                // the last one wins. The right-side value equals the EEG default set just before
                // it.
                if (ch_cattype == DTChCatType.EEG)
                {
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 0, 84, 166);
                    if (DTnDefinitions.IsEEGRight((int)ch_type1))
                        colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 0, 84, 166);
                    if (DTnDefinitions.IsEEGLeft((int)ch_type1))
                        colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 0, 125, 166);
                    if (DTnDefinitions.IsEEGCenter((int)ch_type1))
                        colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 74, 0, 166);
                }

                if (ch_cattype == DTChCatType.RR || ch_cattype == DTChCatType.RR1 || ch_cattype == DTChCatType.HeartRate)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 51, 153, 51);
                if (ch_cattype == DTChCatType.PL || ch_cattype == DTChCatType.SPO2)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 0, 174, 239);
                if (ch_cattype == DTChCatType.Temperature)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 242, 101, 34);
                if (ch_cattype == DTChCatType.RespirationFlow)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 25, 123, 48);
                if (ch_cattype == DTChCatType.Respiration)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 25, 123, 48);
                if (ch_cattype == DTChCatType.BloodPressure)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 0, 84, 166);
                if (ch_cattype == DTChCatType.Battery || ch_cattype == DTChCatType.EWS)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 64, 64, 64);
                // The four parameter categories share the default (64, 64, 64), the same value as
                // Battery and EWS. A switch sets the flag, and the next statement applies the
                // color.
                int isParamCategory;
                switch (ch_cattype)
                {
                    case DTChCatType.DTParam:
                    case DTChCatType.ECGParam:
                    case DTChCatType.EEGParam:
                    case DTChCatType.Sleep:
                        isParamCategory = 1;
                        break;
                    default:
                        isParamCategory = 0;
                        break;
                }

                if (isParamCategory != 0)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, 64, 64, 64);
                // Example of the lightening: (0, 174, 239) becomes (51, 190, 242). 0 + 255 * 0.2 =
                // 51; 174 + 81 * 0.2 = 190.2, truncated to 190; 239 + 16 * 0.2 = 242.2, truncated
                // to 242.
                if (mode == 5)
                    colorFromArgb2 = DSColor.FromArgb(byte.MaxValue, (int)(colorFromArgb2.R + (255.0 - colorFromArgb2.R) * 0.2), (int)(colorFromArgb2.G + (255.0 - colorFromArgb2.G) * 0.2), (int)(colorFromArgb2.B + (255.0 - colorFromArgb2.B) * 0.2));
                colorFromArgb1 = colorFromArgb2;
            }

            // Translucent defaults at alpha 50. ECG and EEG have no entry in this block and keep
            // the (50, 192, 0, 0) starting value, unlike in the opaque block.
            if (mode == 2 || mode == 4 || mode == 6)
            {
                var colorFromArgb2 = DSColor.FromArgb(50, 192, 0, 0);
                if (ch_cattype == DTChCatType.RR || ch_cattype == DTChCatType.RR1 || ch_cattype == DTChCatType.HeartRate)
                    colorFromArgb2 = DSColor.FromArgb(50, 51, 153, 51);
                if (ch_cattype == DTChCatType.PL || ch_cattype == DTChCatType.SPO2)
                    colorFromArgb2 = DSColor.FromArgb(50, 0, 174, 239);
                if (ch_cattype == DTChCatType.Temperature)
                    colorFromArgb2 = DSColor.FromArgb(50, 242, 101, 34);
                if (ch_cattype == DTChCatType.RespirationFlow)
                    colorFromArgb2 = DSColor.FromArgb(50, 25, 123, 48);
                if (ch_cattype == DTChCatType.Respiration)
                    colorFromArgb2 = DSColor.FromArgb(50, 25, 123, 48);
                if (ch_cattype == DTChCatType.BloodPressure)
                    colorFromArgb2 = DSColor.FromArgb(50, 0, 84, 166);
                if (ch_cattype == DTChCatType.Battery || ch_cattype == DTChCatType.EWS)
                    colorFromArgb2 = DSColor.FromArgb(50, 64, 64, 64);
                int isParamCategory;
                switch (ch_cattype)
                {
                    case DTChCatType.DTParam:
                    case DTChCatType.ECGParam:
                    case DTChCatType.EEGParam:
                    case DTChCatType.Sleep:
                        isParamCategory = 1;
                        break;
                    default:
                        isParamCategory = 0;
                        break;
                }

                if (isParamCategory != 0)
                    colorFromArgb2 = DSColor.FromArgb(50, 64, 64, 64);
                // Mode 6 lightens the translucent color and keeps alpha 50, the same formula
                // UpdateUserChannelSettings uses for the stored mode 6 color and color3.
                if (mode == 6)
                    colorFromArgb2 = DSColor.FromArgb(50, (int)(colorFromArgb2.R + (255.0 - colorFromArgb2.R) * 0.2), (int)(colorFromArgb2.G + (255.0 - colorFromArgb2.G) * 0.2), (int)(colorFromArgb2.B + (255.0 - colorFromArgb2.B) * 0.2));
                colorFromArgb1 = colorFromArgb2;
            }

            // The chosen default isn't stored in the table, so every call recomputes it.
            return colorFromArgb1;
        }
    }
}
