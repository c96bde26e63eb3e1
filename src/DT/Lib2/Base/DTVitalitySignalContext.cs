/*
 * Vitality-test context built on the RR context: opening a measurement resets the results status,
 * runs the base open and accepts the file only when the measurement or its signal is a vitality
 * test. Result calculation is handed to report objects looked up by key, which receive this
 * context and do the processing.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;
using System;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Proc.ResultProcess;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Base
{
    public class DTVitalitySignalContext : DTSignalRRContext
    {
        public DTVitalitySignalContext(IDSContext c) : base(c)
        {
        }

        public DTVitalitySignalContext(IDSContext c, DTMeasurement s, int index = 0) : base(c, s, index)
        {
        }

        public override async Task<int> OpenMeasurement(IDSStorageFile file)
        {
            if (Results != null)
            {
                Results.status = (int)DTStepStatus.NONE;
            }
            int ret = await base.OpenMeasurement(file);
            if (ret < 0)
            {
                return ret;
            }

            // Rejection needs both tests to differ from VitalityTest; one match is enough to pass.
            if (Measurement.test != DTTestType.VitalityTest && Signal.test != DTTestType.VitalityTest)
            {
                return -(int)DTState.DT_CHECK_SENSORS_ERROR;
            }

            return (int)DTResultStatus.OK;

        }

        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.VitalityTest;
        }

        public async Task<DTDOVitalityResult> GetResultsProcess(IDSContext scx)
        {
            // When no object is registered under this key the result is null; otherwise it is
            // looked up again and cast to DTRpHRVBase.
            if (GetMivoNexObject(scx, "DTRpHRV") == null)
            {
                return null;
            }
            return await ((DTRpHRVBase)GetMivoNexObject(scx, "DTRpHRV")).GetVitalityResultsProcess(this);
        }

        public virtual async Task<DTDOBeatToBeatResultBase> GetBeatToBeatResultsProcess(IDSContext scx, int mode)
        {
            // Same lookup pattern with the beat-to-beat key; mode is passed on unchanged.
            if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null)
            {
                return null;
            }
            return await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetBeatToBeatResultsProcess(this, mode);
        }
    }
}
