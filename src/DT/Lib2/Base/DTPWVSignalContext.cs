/*
 * Restricts a signal context to PWV recordings. PWV, beat-to-beat and beat-to-beat trend requests
 * go to the "DTRpBeatToBeat" object registered in the caller's scx, and each returns null when
 * that object is absent.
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
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Proc.ResultProcess;

namespace GALRALIX.DT.Lib2.Base
{
    public class DTPWVSignalContext: DTSignalRRContext
    {
        public DTPWVSignalContext(IDSContext c): base(c){
        }

		public DTPWVSignalContext(IDSContext c, DTMeasurement s, int index = 0): base(c, s, index){
        }

        public override async Task<int> OpenMeasurement(IDSStorageFile file)
        {
			// The cached result status is zeroed first so that a result from an earlier file is
			// not reused. Negative base codes pass through, and any other test type returns -4.
			if (Results != null) Results.status = 0;
            int r = await base.OpenMeasurement(file);
            if (r < 0) return r;
            if (Measurement.test != DTTestType.PWV) {
				return -4;
            }
            return 1;
        }
        
		public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.PWV;
        }
        
		public virtual async Task<DTDOPWVResult> GetPWVResultsProcess(IDSContext scx)
		{
			if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null) return null;
			DTDOPWVResult r;
			r = await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetPWVResultsProcess(this);
			return r;
		}

		public virtual async Task<DTDOBeatToBeatResultBase> GetBeatToBeatResultsProcess(IDSContext scx, int mode)
		{
			// The context is cast to DTSignalRRContext, its own base type, so the processor
			// receives it under that type.
			if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null) return null;
			DTDOBeatToBeatResultBase r;
			r = await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetBeatToBeatResultsProcess((DTSignalRRContext)this, mode);
			return r;
		}

		public virtual async Task<DTDOBeatToBeatTrendResult> GetBeatToBeatTrendResultsProcess(IDSContext scx, int mode, DTDBTestProcedure bf)
		{
			// Both mode and bf are forwarded unchanged to the processor.
			if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null) return null;
			DTDOBeatToBeatTrendResult r;
			r = await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetBeatToBeatTrendResultsProcess((DTSignalRRContext)this, mode, bf);
			return r;
		}

    }
}
