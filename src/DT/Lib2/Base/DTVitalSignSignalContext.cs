/*
 * Opens a measurement as a vital-sign context on top of the HRV context: the results status is
 * reset, the base open runs, and the measurement is rejected when its test is not a telemonitoring
 * test.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Trends;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Report;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Proc.ResultProcess;

namespace GALRALIX.DT.Lib2.Base
{
    public class DTVitalSignSignalContext : DTHRVSignalContext
    {
        public DTVitalSignSignalContext(IDSContext c) : base(c)
        {
        }

        public DTVitalSignSignalContext(IDSContext c, DTMeasurement s, int index = 0) : base(c, s, index)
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

            // A non-telemonitoring test returns the negative sensor-check error code, while a
            // negative code from the base open is passed through before this check.
            if (!Collect.DTQHWChannelTools.IsTelemonitoringTest(Measurement.test))
            {
                return -(int)DTState.DT_CHECK_SENSORS_ERROR;
            }
            return (int)DTResultStatus.OK;
        }

        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.VitalSign;
        }
    }
}
