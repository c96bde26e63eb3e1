/*
 * Lists the kinds of test a measurement can hold, with explicit numeric codes. Unknown is zero and
 * is the value of an unset field; the block of negative members sits apart from the positive
 * codes.
 */
namespace GALRALIX.DT.Lib1.DO
{
    public enum DTTestType
    {
        Unknown = 0,
        Multi = 1,
        HRVStressTest = 3,
        ECG_PPG_Correlation = 5,
        VitalityTest = 6,
        HRVHealthRisk = 7,
        HRVBiofeedback = 9,
        NeuroFeedback = 10,
        ANS = 8,
        Valsalva = 16,
        DeepBreathing = 17,
        Standing = 23,
        /// <summary>
        /// Resting has the same value as HRVStressTest, so the two names compare equal and a switch
        /// cannot hold a case for each. Converting the value 3 back to a name yields only one of
        /// them.
        /// </summary>
        Resting = 3,
        PWV = 22,
        PhysicalActivity = 24,
        HRVCustomTest = 26,
        VitalSign = 25,
        TrainingAssessment = 27,
        AnaerobicAlactic = 28,
        AnaerobicLactic = 29,
        Aerobic = 30,
        Metabolic = 31,
        CoronaryRespiratoryResponse = 34,
        ExerciseReserve = 35,
        Spirometer = 36,
        NeuroMuscular = 37,
        BodyReaction = 38,
        VO2Max = 39,
        BodyComposition = 40,
        NeuroReaction = 41,
        /// <summary>
        /// ECG1 (4) and ECG (42) are different values, so code that tests for one does not match
        /// the other.
        /// </summary>
        ECG1 = 4,
        ECG = 42,
        ArterialVascular = 43,
        DopplerVascular = 60,
        BioImpedance = 61,
        RemoteSessionTest = 62,
        EEG = 65,
        Sleep = 66,
        Questionnaire = 32,
        QEyeTest = 51,
        QEarTest = 52,
        QBloodPressure = 53,
        QLungTest = 54,
        QBodyComposition = 56,
        QBoneDensityTest = 57,
        QUrineTest = 58,
        QBloodTest = 59,
        QECGQuestionnaire = 63,
        QGeneralQuestionnaire = 64,
        QLifestyleQuestionnaire = 55,

        /// <summary>
        /// These negative members keep the names as written here.
        /// </summary>
        M1 = -1,
        M2 = -2,
        M3 = -3,
        M4 = -4,
        M25 = -25,
        M11 = -11,
    }
}
