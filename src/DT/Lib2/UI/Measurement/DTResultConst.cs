/*
 * Holds the report sub-page names as public string constants, giving callers one spelling for each
 * page. Each value is its constant's name without the Page_ prefix, and the pages of one test
 * share a leading stem; where a constant holds the bare stem, the rest extend it. Because these
 * are const fields, their values are compiled into every assembly that reads them, so changing one
 * means rebuilding those assemblies and renaming the matching layout file. Entries run in ordinal,
 * case-sensitive order of their values.
 */
namespace GALRALIX.DT.Lib2.UI.Measurement
{
    /// <summary>
    /// Report sub-pages: each names the layout "Layout/&lt;name&gt;.xaml" that DTReportView loads.
    /// </summary>
    public static class DTResultConst
    {
        /// <summary>
        /// ANS family: the bare stem ResANS comes first, followed by four pages whose values begin
        /// with it.
        /// </summary>
        public const string Page_ResANS = "ResANS";
        public const string Page_ResANSAutonomicBalance = "ResANSAutonomicBalance";
        public const string Page_ResANSDeepBreathing = "ResANSDeepBreathing";
        public const string Page_ResANSRestingBaseline = "ResANSRestingBaseline";
        public const string Page_ResANSStanding = "ResANSStanding";
        public const string Page_ResANSValsalva = "ResANSValsalva";
        /// <summary>
        /// The bare ResArterialVascular page plus one assessment page.
        /// </summary>
        public const string Page_ResArterialVascular = "ResArterialVascular";
        public const string Page_ResArterialVascularAssessment = "ResArterialVascularAssessment";
        /// <summary>
        /// No constant holds the bare ResBioImpedance stem, so all five pages of this family carry
        /// a suffix.
        /// </summary>
        public const string Page_ResBioImpedanceAssessment = "ResBioImpedanceAssessment";
        public const string Page_ResBioImpedanceBIA = "ResBioImpedanceBIA";
        public const string Page_ResBioImpedanceQSART = "ResBioImpedanceQSART";
        public const string Page_ResBioImpedanceSSR = "ResBioImpedanceSSR";
        public const string Page_ResBioImpedanceSudomotor = "ResBioImpedanceSudomotor";
        /// <summary>
        /// ResDV pages have no bare stem either; every value here ends in Report. In ordinal order,
        /// uppercase letters sort before lowercase, so ResDVBPReport precedes ResDVBloodReport.
        /// </summary>
        public const string Page_ResDVBPReport = "ResDVBPReport";
        public const string Page_ResDVBloodReport = "ResDVBloodReport";
        public const string Page_ResDVBodyCompositionReport = "ResDVBodyCompositionReport";
        public const string Page_ResDVBoneDensityReport = "ResDVBoneDensityReport";
        public const string Page_ResDVECGReport = "ResDVECGReport";
        public const string Page_ResDVEarReport = "ResDVEarReport";
        public const string Page_ResDVEyeReport = "ResDVEyeReport";
        public const string Page_ResDVGeneralReport = "ResDVGeneralReport";
        public const string Page_ResDVLifestyleReport = "ResDVLifestyleReport";
        public const string Page_ResDVLungReport = "ResDVLungReport";
        public const string Page_ResDVUrineReport = "ResDVUrineReport";
        /// <summary>
        /// Doppler family: the bare stem followed by its assessment page.
        /// </summary>
        public const string Page_ResDoppler = "ResDoppler";
        public const string Page_ResDopplerAssessment = "ResDopplerAssessment";
        /// <summary>
        /// The third page repeats the stem, so its value reads ResECGAnalysisECGAnalysis.
        /// </summary>
        public const string Page_ResECGAnalysis = "ResECGAnalysis";
        public const string Page_ResECGAnalysisDetails = "ResECGAnalysisDetails";
        public const string Page_ResECGAnalysisECGAnalysis = "ResECGAnalysisECGAnalysis";
        public const string Page_ResEEG = "ResEEG";
        public const string Page_ResEEGTest = "ResEEGTest";
        /// <summary>
        /// ExerciseReserve family: the bare stem followed by two pages that extend it.
        /// </summary>
        public const string Page_ResExerciseReserve = "ResExerciseReserve";
        public const string Page_ResExerciseReserveAssessment = "ResExerciseReserveAssessment";
        public const string Page_ResExerciseReserveDetails = "ResExerciseReserveDetails";
        /// <summary>
        /// HRV holds two stemmed groups: ResHRVAnalysis with four extensions, and from the
        /// stress-test line, ResHRVStressTest with four. ResHRVBiofeedback and ResHRVHealthRisk
        /// stand alone between them.
        /// </summary>
        public const string Page_ResHRVAnalysis = "ResHRVAnalysis";
        public const string Page_ResHRVAnalysisFrequencyDomain = "ResHRVAnalysisFrequencyDomain";
        public const string Page_ResHRVAnalysisStepComparison = "ResHRVAnalysisStepComparison";
        public const string Page_ResHRVAnalysisTimeDomain = "ResHRVAnalysisTimeDomain";
        public const string Page_ResHRVAnalysisTrend = "ResHRVAnalysisTrend";
        public const string Page_ResHRVBiofeedback = "ResHRVBiofeedback";
        public const string Page_ResHRVHealthRisk = "ResHRVHealthRisk";
        public const string Page_ResHRVStressTest = "ResHRVStressTest";
        public const string Page_ResHRVStressTestAdvance = "ResHRVStressTestAdvance";
        public const string Page_ResHRVStressTestFunctionalAge = "ResHRVStressTestFunctionalAge";
        public const string Page_ResHRVStressTestMentalStress = "ResHRVStressTestMentalStress";
        public const string Page_ResHRVStressTestPhysicalStress = "ResHRVStressTestPhysicalStress";
        /// <summary>
        /// ResMetabolicReport stands alone, with no related pages.
        /// </summary>
        public const string Page_ResMetabolicReport = "ResMetabolicReport";
        /// <summary>
        /// NeuroReaction has no bare stem; its Advance, Results and Test trio matches the Sleep
        /// pages below.
        /// </summary>
        public const string Page_ResNeuroReactionAdvance = "ResNeuroReactionAdvance";
        public const string Page_ResNeuroReactionResults = "ResNeuroReactionResults";
        public const string Page_ResNeuroReactionTest = "ResNeuroReactionTest";
        /// <summary>
        /// PWV family: the bare stem followed by two detail pages.
        /// </summary>
        public const string Page_ResPWVAnalysis = "ResPWVAnalysis";
        public const string Page_ResPWVAnalysisDetails = "ResPWVAnalysisDetails";
        public const string Page_ResPWVAnalysisPulseWaveVelocity = "ResPWVAnalysisPulseWaveVelocity";
        /// <summary>
        /// PhysicalActivity family: the bare stem followed by five pages that extend it.
        /// </summary>
        public const string Page_ResPhysicalActivity = "ResPhysicalActivity";
        public const string Page_ResPhysicalActivityEnergyExpenditure = "ResPhysicalActivityEnergyExpenditure";
        public const string Page_ResPhysicalActivityGPS = "ResPhysicalActivityGPS";
        public const string Page_ResPhysicalActivityPhysicalWorkload = "ResPhysicalActivityPhysicalWorkload";
        public const string Page_ResPhysicalActivityStressReaction = "ResPhysicalActivityStressReaction";
        public const string Page_ResPhysicalActivityTrainingEffect = "ResPhysicalActivityTrainingEffect";
        /// <summary>
        /// ResQuestionnaireReport and ResRemoteSessionTest belong to no family.
        /// </summary>
        public const string Page_ResQuestionnaireReport = "ResQuestionnaireReport";
        public const string Page_ResRemoteSessionTest = "ResRemoteSessionTest";
        /// <summary>
        /// Sleep pages use the same Advance, Results and Test suffixes as NeuroReaction, with no
        /// bare stem.
        /// </summary>
        public const string Page_ResSleepAdvance = "ResSleepAdvance";
        public const string Page_ResSleepResults = "ResSleepResults";
        public const string Page_ResSleepTest = "ResSleepTest";
        /// <summary>
        /// The last page of this family repeats the stem, as in the ECG group.
        /// </summary>
        public const string Page_ResTrainingAssessment = "ResTrainingAssessment";
        public const string Page_ResTrainingAssessmentDetails = "ResTrainingAssessmentDetails";
        public const string Page_ResTrainingAssessmentOverTraining = "ResTrainingAssessmentOverTraining";
        public const string Page_ResTrainingAssessmentTrainingAssessment = "ResTrainingAssessmentTrainingAssessment";
        /// <summary>
        /// ResVitalSign sorts before ResVitalityTest because uppercase S comes before lowercase i
        /// in ordinal order.
        /// </summary>
        public const string Page_ResVitalSign = "ResVitalSign";
        /// <summary>
        /// VitalityTest family: the bare stem followed by two pages that extend it.
        /// </summary>
        public const string Page_ResVitalityTest = "ResVitalityTest";
        public const string Page_ResVitalityTestDetails = "ResVitalityTestDetails";
        public const string Page_ResVitalityTestLevel = "ResVitalityTestLevel";
    }
}
