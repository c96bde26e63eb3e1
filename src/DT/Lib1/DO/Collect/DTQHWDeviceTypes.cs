namespace GALRALIX.DT.Lib1.DO.Measurement
{
    /// <summary>
    /// Sub-channel codes (DTChannel.ch_type1, and the device's respiration_primary_type) that the
    /// socket-server decoder (DTHWMultiQSocketConnect.DecodePackage) matches. Each is the number
    /// DTQHWChannelTools.GetChannel gives the channel that the branch fills: e.g. the respiration
    /// slot goes to "respiration_temp" 16, "respiration_pressure" 17 (the external sensor, read
    /// into Ps) or "respiration_impedance" 18. The lead branches each read the lead that the
    /// channel of that number holds (2 = I, 3 = II, 4 = III, 5 = aVF, 6 = aVL, 7 = aVR, 8..13 =
    /// V1..V6, 14 = RA, 15 = LA, 17 = LL in DTDefinitions), so ECG_Lead_II reads lead I and so on.
    /// EEG_* read the four generic EEG channels ("eeg".."eeg4", 2..5) from Ch1..Ch4; O1 and F7
    /// (Ch5, Ch6), LOCAL_PERIOD and ECG_Leg_L have no channel in any file and are numbered on.
    /// </summary>
    public static class CHANNEL_TYPE
    {
        public const int RESPIRATION_TEMPERATURE = 16;
        public const int RESPIRATION_EXTERNAL = 17;
        public const int RESPIRATION_IMPEDANCE = 18;
        public const int RESPIRATION_EFFORT_1 = 2;
        public const int RESPIRATION_EFFORT_2 = 3;
        public const int RESPIRATION_RATE = 7;
        public const int EVENTS = 1;
        public const int BP_SYS = 2;
        public const int ICG = 1;
        public const int CO_SV = 2;
        public const int SI = 4;
        public const int TFC = 5;
        public const int ECG_Z2 = 10;
        public const int SPO2_2 = 2;
        public const int DIRECTION = 0;
        public const int GPS_LATITUDE = 1;
        public const int GPS_LONGITUDE = 2;
        public const int BODY_POSITION = 2;
        public const int PULSE = 1;
        public const int LOCAL_PERIOD = 2;

        public const int ECG_Lead_I = 1;
        public const int ECG_Lead_II = 2;
        public const int ECG_Lead_III = 3;
        public const int ECG_aVF = 4;
        public const int ECG_aVL = 5;
        public const int ECG_aVR = 6;
        public const int ECG_V1 = 7;
        public const int ECG_V2 = 8;
        public const int ECG_V3 = 9;
        public const int ECG_V4 = 10;
        public const int ECG_V5 = 11;
        public const int ECG_V6 = 12;
        public const int ECG_Leg_R = 13;
        public const int ECG_Arm_R = 14;
        public const int ECG_Arm_L = 15;
        public const int ECG_Leg_F = 17;
        public const int ECG_Leg_L = 18;

        public const int EEG_Fp1 = 2;
        public const int EEG_F3 = 3;
        public const int EEG_C3 = 4;
        public const int EEG_P3 = 5;
        public const int EEG_O1 = 6;
        public const int EEG_F7 = 7;

        // The 10-20 electrodes, as GetEEGChannel numbers "eeg_Fp1" ... "eeg_M2".
        public const int ANC_Fp1 = 12;
        public const int ANC_F3 = 13;
        public const int ANC_C3 = 14;
        public const int ANC_P3 = 15;
        public const int ANC_O1 = 16;
        public const int ANC_F7 = 17;
        public const int ANC_T3 = 18;
        public const int ANC_T5 = 19;
        public const int ANC_Fz = 20;
        public const int ANC_Fp2 = 27;
        public const int ANC_F4 = 28;
        public const int ANC_C4 = 29;
        public const int ANC_P4 = 30;
        public const int ANC_O2 = 31;
        public const int ANC_F8 = 32;
        public const int ANC_T4 = 33;
        public const int ANC_T6 = 34;
        public const int ANC_Cz = 35;
        public const int ANC_Pz = 36;
        public const int ANC_M1 = 63;
        public const int ANC_M2 = 64;

        public const int EMG_Ch1 = 2;
        public const int EMG_Ch2 = 3;
    }
}

namespace GALRALIX.DT.Lib1.DO.Collect
{
    /// <summary>
    /// Display kind of a device channel (DTChannel.view_type). 5 is the wave of the device
    /// channels (DTCollectQHW), 6 is left out of the graph views; 3 and 4 are not drawn as a wave
    /// either, and no file says which of them is the number and which the gauge (taken in order).
    /// </summary>
    public enum DTHWViewType
    {
        Number = 3,
        Gauge = 4,
        Wave = 5,
        WaveHidden = 6,
    }

    /// <summary>
    /// Cuff state of a blood-pressure block (last_value["bp_state"]). No file gives the device's
    /// numbers; numbered in order.
    /// </summary>
    public enum DTBeatState
    {
        ArterialPulse = 1,
        ANS = 2,
    }

    public static class DTEnumsQHW
    {
        /// <summary>
        /// Channel group types of the bio-impedance groups: 34 carries frequency, segment and
        /// segment mode in channels 4 to 6 (the primary group), 33 only the four measured values.
        /// </summary>
        public enum QHWChannelGroup_cgID : uint
        {
            qhw_CID_BIOIMPCH_DATA2 = 33,
            qhw_CID_BIOIMPCH_DATA = 34,
        }

        /// <summary>
        /// Sensor ids of the bio-impedance controls (cmSetSensorValue). No file gives the
        /// device's numbers; numbered in order.
        /// </summary>
        public enum QHWSensorCtrl_enum : uint
        {
            qhw_SCTL_BIA = 1,
            qhw_SCTL_BIA_REZ,
            qhw_SCTL_BIA_AMP,
            qhw_SCTL_BIA_FRQ,
            qhw_SCTL_BIA_SEG,
            qhw_SCTL_BIA_CAL,
            qhw_SCTL_BIA_GAIN,
        }
    }
}

namespace GALRALIX.DT.Lib1.DO.Signal.Utils
{
    /// <summary>
    /// Channel group of a computed channel. The decoder grows only groups below 10 and 20/21 with
    /// the device samples; computed channels stand outside those, in group 10 as the BLE belt's
    /// events channel is.
    /// </summary>
    public enum DTChGroup
    {
        TD = 10,
    }

    /// <summary>
    /// Refresh level of a computed channel (DTChannel.hwremote_level, 1 to 4). Shown channels take
    /// 2, as the device channels do (levels up to 2 are sent on); an events channel without
    /// settings takes 3, as the BLE belt's does; the iterator kind is numbered on.
    /// </summary>
    public enum DTPropReceiveLevel
    {
        Visible_LastData_Diag = 2,
        NoSettings_LastData_Diag = 3,
        NoSettings_Iterator_Diag = 4,
    }
}

namespace GALRALIX.DT.Lib1.BO.Features
{
    public static class CalibrateParams
    {
        /// <summary>
        /// Sensor class of a blood-pressure command. A cuff index n selects class 0x40 + n, and the
        /// default cuff (BPMeasure) is class 0x40; the others have no number in any file and are
        /// numbered on in order.
        /// </summary>
        public enum ClassId
        {
            BPMeasure = 0x40,
            Temp = 0x41,
            Light = 0x42,
            DSST = 0x43,
            Reset = 0x44,
        }
    }
}
