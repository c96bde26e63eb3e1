/*
 * Restricts an HRV signal context to exercise reserve recordings and hands result computation to
 * the "DTRpBeatToBeat" processor found through the caller's scx.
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
    public class DTExerciseReserveSignalContext: DTHRVSignalContext
    {

        public DTExerciseReserveSignalContext(IDSContext c): base(c){
        }

        public DTExerciseReserveSignalContext(IDSContext c, DTMeasurement s, int index = 0): base(c, s, index){
        }
		
        public override async Task<int> OpenMeasurement(IDSStorageFile file)
        {
			// Zeroes any cached result status and keeps negative base codes. It returns -4 unless
			// the loaded measurement's test is ExerciseReserve, so 1 means the file is usable for
			// this context.
			if (Results != null) Results.status = 0;
            int r = await base.OpenMeasurement(file);
            if (r < 0) return r;
            if (Measurement.test != DTTestType.ExerciseReserve) {
				return -4;
            }
            return 1;
        }

        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.ExerciseReserve;
        }
        
        public async Task<DTDOExerciseReserveResult> GetResultsProcess(IDSContext scx, int mode)
        {
			// A missing "DTRpBeatToBeat" registration yields null without setting Error, so
			// callers see a plain null result.
			if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null) return null;
			DTDOExerciseReserveResult r;
			r = await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetExerciseReserveResultsProcess((DTSignalRRContext)this, mode);
			return r;
        }
    }
}
