/*
 * Specializes the HRV signal context for bioimpedance measurements. OpenMeasurement clears the
 * result status, returns negative base errors unchanged, and rejects a measurement of any other
 * test type with NotAppropriateMeasurement. GetBioImpedanceResultsProcess passes this context and
 * the mode to the DTRpBioImpedance object found through GetMivoNexObject, and returns null when
 * none is registered.
 */
using System;
using System.Threading.Tasks;


using GALRALIX.Lib;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.Proc;
using GALRALIX.AppFW.Ctrl.BT;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Proc.ResultProcess;


namespace GALRALIX.DT.Lib2.Base
{
    public class DTBioImpedanceSignalContext : DTHRVSignalContext
    {
        public DTBioImpedanceSignalContext(IDSContext c)
            : base(c)
        {
        }

		public DTBioImpedanceSignalContext(IDSContext c, DTMeasurement s, int index = 0)
            : base(c, s, index)
        {
		}

        public async override Task<int> OpenMeasurement(IDSStorageFile file)
        {
            if (Results != null)
            {
                Results.status = 0;
            }
            int result = await base.OpenMeasurement(file);
            if (result < 0)
            {
                return result;
            }

            if (Measurement.test != DTTestType.BioImpedance)
            {
                return (int)DTContextError.NotAppropriateMeasurement;
            }
            return (int)DTContextError.OK;
        }

        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.BioImpedance;
        }

        /// <summary>
        /// The object is looked up twice, once for the null check and once for the call. A
        /// registered object that is not a DTRpBioImpedanceBase makes the cast throw.
        /// </summary>
        public virtual async Task<DTDOBioImpedanceResult> GetBioImpedanceResultsProcess(IDSContext scx, int mode)
        {
            if (GetMivoNexObject(scx, "DTRpBioImpedance") == null)
            {
                return null;
            }
            else
            {
                return await ((DTRpBioImpedanceBase)GetMivoNexObject(scx, "DTRpBioImpedance")).GetBioImpedanceResultsProcess(this, mode);
            }
        }
    }
}
