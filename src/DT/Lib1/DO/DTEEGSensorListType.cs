namespace GALRALIX.DT.Lib1.DO
{
    /// <summary>
    /// EEG sensor positions of the sensor list (odd numbers on the left, even on the right), as
    /// DTnDefinitions compares them with a channel's ch_type1 next to the raw codes. No file gives
    /// their numbers; they are numbered from 3001, apart from those raw codes.
    /// </summary>
    public enum DTEEGSensorListType
    {
        EEG_F3_odd = 3001,
        EEG_F4_ev,
        EEG_Fz_odd,
        EEG_F7_odd,
        EEG_F8_ev,
        EEG_T3_odd,
        EEG_T4_ev,
        EEG_Cz_odd,
        EEG_C3_odd,
        EEG_C4_ev,
        EEG_T5_ev,
        EEG_P3_odd,
        EEG_T6_ev,
        EEG_P4_ev,
        EEG_O1_odd,
        EEG_O2_ev,
        EEG_Pz_odd,
        EEG_P7_ev,
        EEG_P8_odd,
        EEG_Oz_ev,
        EEG_Cb_ev,
    }
}
