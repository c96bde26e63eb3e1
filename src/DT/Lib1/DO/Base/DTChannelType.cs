namespace GALRALIX.DT.Lib1.DO.Base
{
    /// <summary>
    /// Channel type codes of events and channels (IDTEvent.ChannelType), the numbers
    /// DTDefinitions.GetChannelName gives: ECG 1001, its leads I 1002 and II 1003, events 1030,
    /// EEG 1031, airflow pressure 1119, respiration flow 1029, sleep events 1149. Unknown and the
    /// non-default events channel have no number in any file; numbered in order below 1000.
    /// </summary>
    public enum DTChannelType
    {
        Unknown = 1,
        Events_NonDef = 2,
        ECG = 1001,
        ECG_1 = 1002,
        ECG_2 = 1003,
        Flow_L_mstar = 1029,
        Events = 1030,
        EEG = 1031,
        Nasal_pressure_2_1 = 1119,
        Sleep = 1149,
    }

    /// <summary>
    /// Sleep annotation types (IDTEvent.AnnotationType). Wake is DTAnnotationType.Sleep_Awakening;
    /// the others have no number in any file and are numbered on after Sleep_Snoring (2024).
    /// </summary>
    public enum DTSleepEventType
    {
        SLEEP_EVENT_WAKE = (int)DTAnnotationType.Sleep_Awakening,
        SLEEP_EVENT_PARASOMNIA = 2025,
        SLEEP_EVENT_FRAGMENTED_SLEEP = 2026,
        SLEEP_EVENT_COUGH = 2027,
        SLEEP_EVENT_KAWASAKI_APNEA = 2028,
    }

    /// <summary>
    /// EEG annotation types: artifact, awake and epilepticus as DTAnnotationType holds them; the
    /// warning has no number in any file and takes the free one between them.
    /// </summary>
    public enum DTEEGEventType
    {
        EEG_EVENT_ARTIFACT = (int)DTAnnotationType.EEG_Artifact,
        EEG_EVENT_EPILEPSY = (int)DTAnnotationType.EEG_Activity_Epilepticus,
        EEG_EVENT_EPILEPSY_WARNING = 1313,
        EEG_EVENT_WAKE = (int)DTAnnotationType.EEG_Activity_Awake,
    }

    /// <summary>
    /// State of a test procedure step (IDTTestProcedure.Status). No file gives the number; 1.
    /// </summary>
    public enum DTTestProcedureStatus
    {
        Executed = 1,
    }
}
