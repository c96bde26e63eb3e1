/*
 * Defines two int-backed enumerations: DTChCatType, a category for a data channel, and
 * DTAnnotationType, a kind of event or annotation. Every member has an explicit number, so
 * reordering members keeps their values, but renumbering one changes what any stored or cast
 * integer means. Both enums group members into numeric ranges by family, and neither is a flags
 * enum. DTAnnotationType gives some numbers to two names, so an integer alone does not always say
 * which member was meant.
 */
using System.Security.Cryptography;

namespace GALRALIX.DT.Lib1.DO
{
    /// <summary>
    /// The default of a field or array slot of this type is 0, which is Unknown. Any int can be
    /// cast in, including numbers with no member, so a switch over it should handle the unnamed
    /// case.
    /// </summary>
    public enum DTChCatType
    {
        // define ChType Params -4..-1 (used for internal ZC data exchange only)
        M4 = -4, M3 = -3, M2 = -2, M1 = -1,

        Unknown = 0,
        ECG = 1,
        PL = 2,
        Breathing = 3,
        /// <summary>
        /// No member has the value 4, so (DTChCatType)4 is an unnamed value and its ToString gives
        /// "4".
        /// </summary>
        RR = 5,
        RR1 = 6,

        //channel types for atb.file
        EMG = 7,
        SPO2 = 8,
        HeartRate = 9,
        RespirationFlow = 10,
        Events = 11,
        EEG = 12,
        EEGraw = 13,
        Temperature = 14,
        Speed = 15, //sensor
        Force = 16,       //sensor
        Direction = 17, //sensor
        BloodPressure = 18,
        Altitude = 19,    //sensor
        Power = 20,      //sensor
        Cadence = 21,    //sensor
        GPSLocation = 22,
        Voltage = 23,
        Resistance = 24,
        ElectricCurrent = 25,
        Sound = 26,      //sensor
        Decibels = 27,   //sensor
        Weather = 28,    //sensor
        Price = 29,     //sensor
        VO2 = 30,
        Calories = 31,
        Strides = 32,
        DopplerWave = 33,
        DopplerData = 34,
        DopplerParam = 35,    // Doppler
        BioImpedance = 36,
        DopplerSound = 37,
        Frequency = 38,   //sensor
        Segment = 39,
        Battery = 40,
        Tocodynamometer = 41,
        EWS = 42,
        BodyPosition = 43,
        EOG = 44,
        Effort = 45,
        Stage = 46,
        Video = 47,
        ICG = 48,
        MCG = 49,
        MEG = 50,
        ERG = 51,
        Angle = 52, //sensor
        Mass = 53, //sensor
        Duration = 54,
        Volume = 55,
        Area = 56, //sensor
        Distance = 57, //sensor
        Percentage = 58, //sensor
        Light = 59, //sensor
        Respiration = 60,
        Stimulator = 61,        // Stimulator
        NeuroFeedback = 62,
        // Named by the channel views and the label import, with no other code: numbered on.
        ART = 63,
        TCO2 = 64,
        R = 65,
        Numeric1D = 66,
        Sensor3D = 67,

        // output channels 
        DTParam = 100,  // internal DT output parameters: DT_HRV_Short_Report
        /// <summary>
        /// These four output types are offsets from DTParam: HRV is 100 + 1 = 101, Sleep 102,
        /// ECGParam 103 and EEGParam 104. Changing DTParam moves all four together.
        /// </summary>
        HRV = DTParam + 1, // DT_HRV_Short_Report
        Sleep = DTParam + 2, // DT_Sleep_Report
        ECGParam = DTParam + 3, // DT_ECG_ST_Report
        EEGParam = DTParam + 4,

        /// <summary>
        /// Custom at 200 leaves 105 to 199 without names.
        /// </summary>
        Custom = 200,
    }

    //context category for event
    public enum DTAnnotationType
    {
        /// <summary>
        /// 0 is also the default of an uninitialised value of this type, so a missing annotation
        /// type reads as Unknown.
        /// </summary>
        Unknown = 0,
        Manual = 6,

        ConnectionLost = 7,
        LeadsOff = 8,
        Artifact = 9,

        R_peak = 11,

        Tachycardia = 14,
        Bradycardia = 15,
        OxygenDesaturation = 16,

        ECG_V_peak = 21,
        ECG_Q_peak = 22,
        ECG_P_peak = 23,
        ECG_S_peak = 24,
        ECG_T_peak = 25,

        ECG_R_wave = 31,  // QRS complex R wave
        ECG_Q_wave = 32,  // QRS complex Q wave
        ECG_P_wave = 33,  // ECG P wave
        ECG_S_wave = 34,  // QRS complex S wave
        ECG_T_wave = 35,  // ECG T-wave

        ECG_LeadsOff = 38,
        ECG_LongQT = 41,
        ECG_LongQwave = 42,
        ECG_Pacemaker = 43,
        ECG_Artifact = 49,

        ECG_VentricularExtrasystoleType1 = 51,
        ECG_VentricularExtrasystoleType2 = 52,
        ECG_AtrialExtrasystoleType1 = 53,
        ECG_AtrialExtrasystoleType2 = 54,
        ECG_AVBlock1Degree = 55,
        ECG_AVBlock2Degree = 56,
        ECG_AVBlock3Degree = 57,
        ECG_SupraventricularTachycardia = 58,
        ECG_AtrialFibrillation = 59,
        ECG_VentricularEscape = 60,
        ECG_VentricularAIVR = 61,
        ECG_VentricularTachycardia = 62,
        ECG_VentricularFibrillation = 63,
        ECG_AVNRT = 64,
        ECG_LBBB = 65,
        ECG_RBBB = 66,

        ECG_VentricularTrigeminy = 68,
        ECG_VentricularBigeminy = 69,
        ECG_VentricularCouplet = 70,
        ECG_VentricularTriplet = 71,
        ECG_SupraventricularTrigeminy = 72,
        ECG_SupraventricularBigeminy = 73,
        ECG_SupraventricularCouplet = 74,
        ECG_SupraventricularTriplet = 75,

        ECG_AtrialHypertrophyRight = 76,
        ECG_AtrialHypertrophyLeft = 77,
        ECG_VentricularHypertrophyRight = 78,
        ECG_VentricularHypertrophyLeft = 79,
        ECG_SinusPause = 80,
        ECG_SinusArrhythmia = 81,
        ECG_AtrialEscape = 82,
        /// <summary>
        /// The asystole alarm of the ecg_events channel (event code 24 there); numbered on after the ECG types.
        /// </summary>
        Asystole = 83,

        // PPG
        PPG_P = 22,
        /// <summary>
        /// The PPG members reuse numbers from the ECG peak block. For example, 23 is both
        /// ECG_P_peak and PPG_S. Enum.GetName on a shared number may return either name, so the
        /// family has to come from context such as the channel type.
        /// </summary>
        PPG_S = 23,
        PPG_S1 = 24,
        PPG_T = 25,
        PPG_T1 = 26,
        /// <summary>
        /// PPG_K and PPG_T1 compare equal, so one switch cannot give them separate case labels; the
        /// compiler rejects a duplicate label value.
        /// </summary>
        PPG_K = 26, // same as T1

        PPG_C = 27,
        PPG_D = 28,

        /// <summary>
        /// PPG_a to PPG_e (31 to 35) carry the same numbers as ECG_R_wave to ECG_T_wave.
        /// </summary>
        PPG_a = 31,
        PPG_b = 32,
        PPG_c = 33,
        PPG_d = 34,
        PPG_e = 35,

        /// <summary>
        /// Custom events are 200 + N for Custom_EventN, so Custom_Event7 is 207. The buttons follow
        /// on directly, with Button2 at 212.
        /// </summary>
        Custom_Event0 = 200,
        Custom_Event1 = 201,
        Custom_Event2 = 202,
        Custom_Event3 = 203,
        Custom_Event4 = 204,
        Custom_Event5 = 205,
        Custom_Event6 = 206,
        Custom_Event7 = 207,
        Custom_Event8 = 208,
        Custom_Event9 = 209,

        Button0 = 210,
        Button1 = 211,
        Button2 = 212,
        Button3 = 213,

        /// <summary>
        /// The sleep block is not listed in numeric order: Sleep_Snoring is 2024 but sits after
        /// 2007. The numbers 2008, 2009 and 2020 to 2023 have no name, so code must not assume
        /// these values are consecutive.
        /// </summary>
        Sleep_Apnea = 2002,
        Sleep_Hypopnea = 2003,
        Sleep_ApneaObstructive = 2004,
        Sleep_ApneaCentral = 2005,
        Sleep_HypopneaObstructive = 2006,
        Sleep_HypopneaCentral = 2007,
        Sleep_Snoring = 2024,
        Sleep_NotSleeping = 2010,
        Sleep_Awakening = 2011,
        Sleep_REM = 2012,
        Sleep_General = 2013,
        Sleep_Other = 2014,
        Sleep_NREM = 2015,
        Sleep_NREM1 = 2016,
        Sleep_NREM2 = 2017,
        Sleep_NREM3 = 2018,
        Sleep_NREM4 = 2019,

        /// <summary>
        /// The activity block runs without gaps from 3040 to 3048.
        /// </summary>
        Activity_Relax = 3040,
        Activity_Stress = 3041,
        Activity_Daily = 3042,
        Activity_PhysicalRecovery = 3043,
        Activity_Physical = 3044,
        Activity_Slow = 3045,
        Activity_Fast = 3046,
        Activity_VeryFast = 3047,
        Activity_Other = 3048,

        /// <summary>
        /// The EEG members lie between 1008 and 1321 and are also listed out of order: 1012 comes
        /// before 1008 and 1009.
        /// </summary>
        EEG_ERP_Stimulation = 1012,
        EEG_LeadsOff = 1008,
        EEG_Artifact = 1009,
        EEG_DeltaRhythm = 1021,
        EEG_ThetaRhythm = 1022,
        EEG_AlphaRhythm = 1023,
        EEG_BetaRhythm = 1024,
        EEG_GammaRhythm = 1025,
                                        //CatID = 31
        EEG_KComplex = 1031,
        EEG_SleepSpindle = 1032,
        EEG_Spike = 1033,
        EEG_SharpWave = 1034,
        EEG_SpikeAndSharpWave = 1035,
        EEG_Triphasics = 1036,
        EEG_Discharge = 1037,
        EEG_Suppression = 1038,
        EEG_Burst = 1039,
                                        //CatID = 40
        EEG_PolySpikes = 1043,
        EEG_SpikeWaveComplex = 1045,
                                        //CatID = 50
        EEG_Periodic_PolySpikes = 1053,
        EEG_Periodic_SpikeWaveComplex = 1055,
        EEG_Periodic_Discharge = 1057,
        EEG_Periodic_Burst = 1059,

        /// <summary>
        /// 1058 falls inside the periodic block, between EEG_Periodic_Discharge (1057) and
        /// EEG_Periodic_Burst (1059). A range check meant for periodic events would therefore also
        /// catch it.
        /// </summary>
        EEG_BurstSuppression = 1058,  //artifact exchange for EEG_ActivityEvents

        EEG_JuvenileMyoclonicEpilepsy = 1065,
        EEG_Activity_EyesOpen = 1301,
        EEG_Activity_EyesClosed = 1302,
        EEG_Activity_Sleep = 1303,
        EEG_Activity_ERP = 1304,
        EEG_Activity_Drowsy = 1305,
        EEG_Activity_HyperVentilation = 1306,
        EEG_Activity_HyperVentilationPost = 1307,
        EEG_Activity_PhoticStimulation = 1308,
        EEG_Activity_PhoticStimulationPost = 1309,
        EEG_Activity_Coma = 1310,
        EEG_Activity_SemiComa = 1311,
        EEG_Activity_Epilepticus = 1312,
        EEG_Activity_Awake = 1314,
        EEG_Activity_BrainTask = 1321,

        /// <summary>
        /// The ERP stimulus numbers are five digits (10120 to 10510), above every other range in
        /// this enum, so none of them share a number with another member.
        /// </summary>
        ERP_V_CheckerBoard = 10220,     // DS_CtxID.VisualCheckerBoard
        ERP_V_CheckerWaveBoard = 10230, // DS_CtxID.VisualCheckerWaveBoard
        ERP_V_Fruit = 10170,            // DS_CtxID.VisualFruit
        ERP_V_Vegetable = 10171,        // DS_CtxID.VisualVegetable
        ERP_V_CircleBlue = 10140,       // DS_CtxID.VisualCircleBlue
        ERP_V_CircleBlueSmall = 10142,  // DS_CtxID.VisualCircleBlueSmall
        ERP_V_CircleBlack = 10120,      // DS_CtxID.VisualCircleBlack
        ERP_V_CircleGreen = 10130,      // DS_CtxID.VisualCircleGreen
        ERP_V_CircleRed = 10150,        // DS_CtxID.VisualCircleRed
        ERP_V_CircleWhite = 10160,      // DS_CtxID.VisualCircleWhite
        ERP_A_BrownNoise = 10310,       // DS_CtxID.AudioBrownNoise
        ERP_A_PinkNoise = 10311,        // DS_CtxID.AudioPinkNoise
        ERP_A_AlertNoise = 10320,       // DS_CtxID.AudioAlert
        ERP_A_Photic = 10510,           // DS_CtxID.PhoticStraboStimulation
    }

}
