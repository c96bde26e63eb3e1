/*
 * Constant names and numbers shared by the collection screens. The TEST_ and OPT_ permission names
 * are matched in DTPropData, which takes their values from the logged-in user's properties while
 * user updates are on. The remaining types are numeric codes for yes/no, the data transfer type
 * and the report type.
 */
namespace GALRALIX.DT.Lib2.UI.Collect
{
    /// <summary>
    /// Names of the permissions (product data and the user's PERMITIONS) that CheckPermission reads.
    /// </summary>
    public static class DTPermissions
    {
        /// <summary>
        /// OPT_ names are read as text switches; the prefix is what routes them to the user's
        /// properties in DTPropData.
        /// </summary>
        public const string OPT_CHECK_IF_CLIENTCODE_ACTIVE = "OPT_CHECK_IF_CLIENTCODE_ACTIVE";
        public const string OPT_COLLECT = "OPT_COLLECT";
        /// <summary>
        /// Each TEST_ name enables one kind of test; the constant's value is its own name, so it
        /// can be looked up directly as a property key.
        /// </summary>
        public const string TEST_ANS = "TEST_ANS";
        public const string TEST_ArterialVascular = "TEST_ArterialVascular";
        public const string TEST_BLOOD_PRESSURE = "TEST_BLOOD_PRESSURE";
        public const string TEST_BioImpedance = "TEST_BioImpedance";
        public const string TEST_BodyComposition = "TEST_BodyComposition";
        public const string TEST_BodyReaction = "TEST_BodyReaction";
        public const string TEST_CoronaryRespiratoryResponse = "TEST_CoronaryRespiratoryResponse";
        public const string TEST_DOPPLER = "TEST_DOPPLER";
        public const string TEST_ECG = "TEST_ECG";
        public const string TEST_EEG = "TEST_EEG";
        public const string TEST_ExerciseReserve = "TEST_ExerciseReserve";
        public const string TEST_HRVBiofeedback = "TEST_HRVBiofeedback";
        public const string TEST_HRVCustomTest = "TEST_HRVCustomTest";
        public const string TEST_HRVStressTest = "TEST_HRVStressTest";
        public const string TEST_METABOLIC = "TEST_METABOLIC";
        public const string TEST_NeuroFeedbacks = "TEST_NeuroFeedbacks";
        public const string TEST_NeuroMuscular = "TEST_NeuroMuscular";
        public const string TEST_NeuroReaction = "TEST_NeuroReaction";
        public const string TEST_PWV = "TEST_PWV";
        public const string TEST_PhysicalActivity = "TEST_PhysicalActivity";
        public const string TEST_QSART = "TEST_QSART";
        public const string TEST_QUESTIONNAIRE = "TEST_QUESTIONNAIRE";
        public const string TEST_RemoteSessionTest = "TEST_RemoteSessionTest";
        public const string TEST_SLEEP = "TEST_SLEEP";
        public const string TEST_Spirometer = "TEST_Spirometer";
        public const string TEST_Sudomotor = "TEST_Sudomotor";
        public const string TEST_TrainingAssessment = "TEST_TrainingAssessment";
        public const string TEST_VO2MAX = "TEST_VO2MAX";
        public const string TEST_VitalSign = "TEST_VitalSign";
        public const string TEST_VitalityTest = "TEST_VitalityTest";
    }

    /// <summary>
    /// NO and YES are the 0/1 values of flag fields.
    /// </summary>
    public static class DTTypes
    {
        public const int NO = 0;
        public const int YES = 1;

        /// <summary>
        /// DataTransferType: 0 real time, 1 from the device's storage after the collection.
        /// </summary>
        public const int DATA_TRANSFER_REAL_TIME = 0;
        public const int DATA_TRANSFER_AFTER_COLLECTION = 1;
    }

    /// <summary>
    /// measurementinfo.reporting_type; 1 is the default report.
    /// </summary>
    public enum DTReportingType
    {
        /// <summary>
        /// There is no member for 0, so default(DTReportingType) is an unnamed value.
        /// </summary>
        Default = 1,
        ShowDiagnosis = 2,
    }
}
