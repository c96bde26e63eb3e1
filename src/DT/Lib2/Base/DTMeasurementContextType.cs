/*
 * Codes for kinds of measurement context. Unknown and MeasurementBase share 0, and SignalBase and
 * RRBase share 1, so each pair compares equal.
 */
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Common;
using GALRALIX.DT.Lib2.DO;
using GALRALIX.DT.Lib2.SP;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Base
{
    public enum DTMeasurementContextType
    {
        Unknown = 0,

        MeasurementBase = 0,

        SignalBase = 1,
        RRBase = 1,

        Patient = 1001,

        /// <summary>
        /// Some codes match their DTDOResultType numbers (Sleep 66, BioImpedance 61), but HRV is 2
        /// while DTDOHRVResultBase is 18.
        /// </summary>
        HRV = 2,
        VitalityTest = 3,
        HRVBiofeedback = 4,
        Neuro = 5,
        ANS = 6,
        PWV = 7,

        TrainingAssessment = 15,

        ExerciseReserve = 35,

        ArterialVascular = 43,

        DopplerSignalContext = 60,

        BioImpedance = 61,
        VitalSign = 62,

        Sleep = 66,
    }
}
