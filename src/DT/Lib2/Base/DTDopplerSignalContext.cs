/*
 * Restricts an HRV signal context to Doppler vascular recordings. Its PWV, beat-to-beat and
 * Doppler result requests go to the object registered as "DTRpBeatToBeat" in the MivoNex context
 * of the caller's scx. OpenMeasurement must succeed before these calls, because the processor is
 * handed this context together with its loaded measurement and signal.
 */
using System;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using System.Threading.Tasks;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.Lib.IO;
using GALRALIX.DT.Proc.Ca;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Proc.ResultProcess;
using GALRALIX.DT.Lib1.DO.Results;

namespace GALRALIX.DT.Lib2.Base
{
	public class DTDopplerSignalContext: DTHRVSignalContext
	{

		public DTDopplerSignalContext(IDSContext c): base(c){
        }

		public DTDopplerSignalContext(IDSContext c, DTMeasurement s, int index = 0): base(c, s, index){
        }

        public override async Task<int> OpenMeasurement(IDSStorageFile file)
        {
			// Status is zeroed before loading so that a result cached for an earlier file is not
			// taken as current. Negative base codes pass through unchanged, and a file of any
			// other test type returns -4.
			if (Results != null) Results.status = 0;
            int r = await base.OpenMeasurement(file);
            if (r < 0) return r;
            if (Measurement.test != DTTestType.DopplerVascular) {
				return -4;
            }
            return 1;
        }

        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.DopplerSignalContext;
        }

        public override async Task<DTDOPWVResult> GetPWVResultsProcess(IDSContext scx)
        {
			// Returns null, with Error untouched, when no "DTRpBeatToBeat" object is registered.
			// The second lookup then casts the object, and that cast throws if the object does not
			// derive from DTRpBeatToBeatBase.
			if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null) return null;
            DTDOPWVResult r;
            r = await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetPWVResultsProcess(this);
            return r;
        }        

		public override async Task<DTDOBeatToBeatResultBase> GetBeatToBeatResultsProcess(IDSContext scx, int mode)
		{
			if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null) return null;
			DTDOBeatToBeatResultBase r;
			r = await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetBeatToBeatResultsProcess((DTSignalRRContext)this, mode);
			return r;
		}


		/// <summary>
		/// Gets the doppler results process.
		/// </summary>
		/// <returns>The doppler results process.</returns>
		public virtual async Task<DTDODopplerResult> GetDopplerResultsProcess(IDSContext scx, int mode)
        {
			if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null) return null;
			DTDODopplerResult r;
			r = await ((DTRpBeatToBeatBase)(GetMivoNexObject(scx, "DTRpBeatToBeat"))).GetDopplerResultsProcess((DTSignalRRContext)this, mode);
			return r;
        }
    }
}
