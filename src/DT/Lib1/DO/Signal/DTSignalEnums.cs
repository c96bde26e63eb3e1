namespace GALRALIX.DT.Lib1.DO.Signal
{
    // Enums and constant holders named by the signal-processing code. Where no file gives a
    // member's number, members are numbered in order; store them by name, not by number.

    /// <summary>
    /// Spectrum kinds that DTMainMath.MakeSpectrum switches on (the order of its cases).
    /// </summary>
    public enum DSSpectrumType
    {
        R2FT = 1,
        R2FF = 2,
        R4 = 3,
        R4TD = 4,
        R4FD = 5,
        R4FF = 6,
        RealD = 7,
        FFT_F = 8,
        Goertzel = 9,
        CFFT_D = 10,
        CFFT_F = 11,
        FFT_D = 12,
        HartleyR = 13,
        Real = 14,
        RealI = 15,
        HartleyI = 16,
        Accord = 17,
        Accord1 = 18,
        Accord2 = 19,
    }

    /// <summary>
    /// Marks written into the beat channel by the QRS detector of DTMainMath. The readers of that
    /// channel count 11, 21 and 101 to 189 as beats, and leave 21 out where only normal beats are
    /// wanted: a normal beat (at its R maximum, or a ventricular mark taken back) is 11, a
    /// ventricular beat 21. A sample beyond the range is marked with a code no reader counts.
    /// </summary>
    public enum BitChecks
    {
        SampleBeyondMax = 1,
        BeatMax = 11,
        Normal = 11,
        Ventricular = 21,
    }

    public static class DTSignalUtils
    {
        /// <summary>
        /// DTQFilterBase.FilterType: 0 is the pass-through base and 1 is DTQFilterIIR.
        /// </summary>
        public enum QFilterType
        {
            MovingAverage = 2,
            FFT = 3,
        }

        /// <summary>
        /// Filter sub-kind (FilterType1 / the FFT filter ranges' CType, 0 when not set).
        /// </summary>
        public enum FilterCType
        {
            DESPIKE = 1,
            BANDPASS = 2,
            MinusFixed = 3,
            MarginWithNoise = 4,
            PeakWithNoise = 5,
        }

        /// <summary>
        /// The spectrum the FFT filter makes and inverts: the double FFT of DTMainMath.
        /// </summary>
        public enum SpectrumType
        {
            FFT = DSSpectrumType.FFT_D,
        }
    }

    /// <summary>
    /// Sub-channel codes (DTChannel.ch_type1) of the channels that DTHRContinuesEngine creates,
    /// grouped by their category. Where DTChType holds the same sub-channel, its Ch_ code is used;
    /// the others have no code in any file and are numbered from 20001, where no Ch_ code lies.
    /// </summary>
    public static class DTChType1
    {
        public static class Heart
        {
            public const int HeartRhythm = (int)DTChType.Ch_HR_HeartRate;
            public const int RR = (int)DTChType.Ch_RR;
        }

        public static class EventData
        {
            public const int EcgEvents = (int)DTChType.Ch_Events_ECG;
            public const int SleepEvents = (int)DTChType.Ch_Events_Sleep;
            public const int EegEvents = (int)DTChType.Ch_Events_EEG;
        }

        public static class HRV
        {
            public const int StandDevNormalN1 = (int)DTChType.Ch_Param_HRV_SDNN;
            public const int FFTVery_Low_Freq_Abs = (int)DTChType.Ch_Param_HRV_VLF;
            public const int FFTLow_Freq_Abs = (int)DTChType.Ch_Param_HRV_LF;
            public const int FFTHigh_Freq_Abs = (int)DTChType.Ch_Param_HRV_HF;
            public const int FFTLowHigh_Freq_Relation = (int)DTChType.Ch_Param_HRV_LF_HF;
            public const int Spectogram = (int)DTChType.Ch_Param_Spectrogram;
        }

        public static class ECGPar
        {
            public const int PrInterval = (int)DTChType.Ch_Param_ECG_PRInterval;
            public const int QrsWidth = (int)DTChType.Ch_Param_ECG_QRS;
            public const int QrsStSegmentInterval = (int)DTChType.Ch_Param_ECG_STSegment;
            public const int QTc_Bazett = (int)DTChType.Ch_Param_ECG_QTcInterval;
            public const int QTInterval = 20001;
            public const int QT_Index = 20002;
        }

        public static class ICG
        {
            public const int CardioOut = (int)DTChType.Ch_ICG_CardiacOutput;
            public const int StrokeVol = (int)DTChType.Ch_ICG_StrokeVolume;
            public const int ThorFluidConduct = (int)DTChType.Ch_ICG_TFC;
            public const int SystemicVascResist = (int)DTChType.Ch_ICG_SVR;
        }

        public static class BPress
        {
            public const int BloodPressSys = (int)DTChType.Ch_BP_Sys;
            public const int BloodPressSys2 = (int)DTChType.Ch_BP_Sys2;
        }

        public static class Respir
        {
            public const int RespirationFlow = (int)DTChType.Ch_Resp;
            public const int RespirationRate = (int)DTChType.Ch_Resp_Rate;
            public const int RespInhaleExhale = (int)DTChType.Ch_Resp_IERatio;
            public const int RespEffortBelt = (int)DTChType.Ch_Resp_EffortBeltPhase;
            public const int RespEffortBeltRsa = (int)DTChType.Ch_Resp_RSA;
            public const int RespiratTension = 20003;
        }

        public static class Sleep
        {
            public const int SleepQual = (int)DTChType.Ch_Param_SleepQuality;
        }

        public static class Stage
        {
            public const int SleepStage = (int)DTChType.Ch_Stage_Sleep;
        }

        public static class EWS
        {
            public const int EWSTotalScore = (int)DTChType.Ch_EWS;
        }

        public static class EegCh
        {
            public const int Hemicraz_TP = 20004;
            public const int Hemicraz_relax = 20005;
        }
    }

    /// <summary>
    /// Source of a computed channel, kept in DTChannel.hwremote_level (the refresh level, 1 to 4,
    /// that DTDBDataAccess compares in "R" mode). No file gives the numbers; numbered in order.
    /// </summary>
    public static class DTHwRmtID
    {
        public const int LIFENT = 1;
        public const int CALC = 2;
        public const int LIBECG = 3;
        public const int LIBEEG = 4;
        public const int OXY = 5;
    }

    /// <summary>
    /// Display kind (DTChannel.view_type). 1 is DTChannel's default; the graph views leave out
    /// 3, 4 and 6 (not drawn as a wave). The other numbers are not given by any file.
    /// </summary>
    public static class DTChView
    {
        public const int Normal = 1;
        public const int ChartAbs = 2;
        public const int Events = 3;
        public const int ChartFlow = 7;
        public const int ChartResp = 8;
        public const int ChartZoom = 9;
        public const int ChartDiscreet = 10;
    }
}
