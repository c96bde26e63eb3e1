/*
 * Three enums of numeric codes: kinds of result (DTDOResultType), trend parameters
 * (DTDOTrendParamType) and the grade a result value gets (DTResultValueStatus). Every member has
 * an explicit value, so the number identifies a member and reordering members changes nothing.
 * Some members share a value, which makes them equal as enum values.
 */
using GALRALIX.DT.Lib1.DO.Events;
using GALRALIX.DT.Lib1.DO.Trends;

namespace GALRALIX.DT.Lib1.DO.Results
{
    /// <summary>
    /// Values are scattered, not sequential (DTDOECGResult is 4, DTDOQRSResult 104, DTDOTrendResult
    /// 1062), so a new member needs a value no other member uses.
    /// </summary>
    public enum DTDOResultType
    {
        Unknown = 0,

        DTDOBaseResult = 1,

        DTDOHRVResultBase = 18,
        DTDOHRVResultBase1 = 181,
        DTDOQTHRVResult = 182,

        DTDOHRVPlusResultBase = 191,

        DTDOQRSResult = 104,
        DTDOECGResult = 4,

        DTDOMetabolicResult = 30,

        DTDOHRVBiofeedbackResultBase = 109,
        DTDOHRVBiofeedbackResult = 9,

        DTDOCorrelationResult = 5,
        DTDOHRVStressResult = 3,

        DTDOPhysicalActivityResult = 24,
        DTDOHRVActivityStep = 126,
        DTDOHRVActivityResult = 25,

        DTDOVitalityResult = 6,
        DTDOHealthRiskResult = 7,

        DTDONeuroFeedbackResult = 10,

        DTDOPWVResult = 22,
        DTDOPVRResult = 122,
        DTDOBeatToBeatResultBase = 143,

        DTDOArterialVascularResult = 43,

        DTDONeuroReactionResult = 41,

        DTDODopplerWaveResult = 601,
        DTDODopplerResult = 60,

        DTDOBioImpedanceResultBase = 610,
        DTDOBioImpedanceResult = 61,

        DTDOVitalSignResult = 62,

        DTDOEEGResult = 65,

        DTDOSleepResultEventSummary = 566,
        DTDOSleepResult = 66,

        DTDOTrendResult = 1062,
        DTDOBeatToBeatTrendResult = 243,

        DTDOANSResult = 8,
        DTDOANSRestingResult = 19,
        DTDOANSDeepBreathingResult = 17,
        DTDOANSValsalvaResult = 16,
        DTDOANSStandingResult = 23,

        DTDOTrainingAssessmentRestingResult = 31,
        DTDOTrainingAssessmentResult = 27,
        DTDOTrainingAssessmentResultBase = 128,
        DTDOTrainingAssessmentSquat15Result = 28,
        DTDOTrainingAssessmentSquat40Result = 29,
        /// <summary>
        /// This member and DTDOTrainingAssessmentValsalvaResult reuse 23 and 16, the values of
        /// DTDOANSStandingResult and DTDOANSValsalvaResult, so each pair compares equal and
        /// ToString on 23 or 16 may give either name of the pair.
        /// </summary>
        DTDOTrainingAssessmentStandingResult = 23,
        DTDOTrainingAssessmentValsalvaResult = 16,

        DTDOExerciseReserveResult = 35,
    }

    /// <summary>
    /// All named codes lie between 1025 and 1260 and are not contiguous, so they cannot serve as
    /// array indexes.
    /// </summary>
    public enum DTDOTrendParamType
    {
        Unknown = 0,
        
        //HighRes

        HR_HeartRate = 1028,
        HR_HeartRate_60 = 1087,
        SpO2 = 1025,
        Resp_Rate = 1260,
        BP_Sys = 1039,
        Sleep_Events = 1149,
        Sleep_Quality = 1151,
        Sleep_Stage = 1146,
        Sleep_BodyPosition = 1135,

        //HRV

        HRV_RelaxationIndex = 1100,
        HRV_SDNN = 1097,
        HRV_rmsSD = 1179,
        HRV_VLF = 1098,
        HRV_LF = 1099,
        HRV_HF = 1101,
        HRV_TP = 1109,
        HRV_LF_HF = 1110,

        ECG_Events = 1096,
        ECG_PRInterval = 1108,
        ECG_PRSegment = 1106,
        ECG_STInterval = 1104,
        ECG_STSegment = 1103,
        ECG_QRS = 1102,
        ECG_QTcInterval = 1107,
        ECG_STElevation = 1105,
        ECG_STDelta = 1114,

        EEG_Events = 1150,
    }

    public enum DTResultValueStatus
    {
        Unknown = 0,
        /// <summary>
        /// M1 shares 0 with Unknown, so the two are equal and default(DTResultValueStatus) is both.
        /// </summary>
        M1 = 0,
        Invalid = 2,

        //---- Basic diagnostics statues
        Normal = 11,
        LBorderlineNormal = 12,
        LModerate = 13,
        LBorderlineAbnormal = 14,
        LAbnormal  = 15,
        LSevere  = 16,
        Low  = 17,
        VeryLow  = 18,
        LNC = 19,
        /// <summary>
        /// Each H member is its L counterpart plus 10 (LBorderlineNormal 12 to HBorderlineNormal
        /// 22, Low 17 to High 27, LNC 19 to HNC 29), while Normal 11 has no pair.
        /// </summary>
        HBorderlineNormal = 22,
        HModerate = 23,
        HBorderlineAbnormal = 24,
        HAbnormal = 25,
        HSevere = 26,
        High = 27,
        VeryHigh = 28,
        HNC = 29,
    };
}
