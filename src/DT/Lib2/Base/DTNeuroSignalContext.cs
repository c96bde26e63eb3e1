/*
 * Restricts a signal context to neurofeedback, EEG and neuro reaction recordings. Each of its four
 * result requests goes to the object registered as "DTRpNeuro" in the caller's scx. A missing
 * registration gives null and leaves Error untouched.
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
    public class DTNeuroSignalContext: DTSignalRRContext
    {

		public DTNeuroSignalContext(IDSContext c): base(c){
        }
		
		public DTNeuroSignalContext(IDSContext c, DTMeasurement s, int index = 0): base(c, s, index){
        }
		
        public override async Task<int> OpenMeasurement(IDSStorageFile file)
        {
			// Three test types are accepted here, unlike the single-type check of the other
			// subclasses. Any other test type after a successful base load returns -4.
			if (Results != null) Results.status = 0;
            int r = await base.OpenMeasurement(file);
            if (r < 0) return r;
            if (Measurement.test != DTTestType.NeuroFeedback
                && Measurement.test != DTTestType.EEG
                && Measurement.test != DTTestType.NeuroReaction)
            {
				return -4;
            }
            return 1;
        }


        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.Neuro;
        }
        
		public async Task<DTDONeuroFeedbackResult> GetNeuroFeedbackResultsProcess(IDSContext scx, int mode)
        {
			// This request passes the context as itself, while the EEG, annotation and reaction
			// requests pass it cast to DTSignalContext.
			if (GetMivoNexObject(scx, "DTRpNeuro") == null) return null;
			DTDONeuroFeedbackResult r;
			r = await ((DTRpNeuroBase)GetMivoNexObject(scx, "DTRpNeuro")).GetNeuroFeedbackResultsProcess(this, mode);
			return r;
        }
        
		/// <summary>
		/// These methods are not virtual, so a subclass can only hide them, not override them.
		/// </summary>
		public async Task<DTDOEEGResult> GetEEGResultsProcess(IDSContext scx, int mode)
		{
			if (GetMivoNexObject(scx, "DTRpNeuro") == null) return null;
			DTDOEEGResult r;
			r = await ((DTRpNeuroBase)GetMivoNexObject(scx, "DTRpNeuro")).GetEEGResultsProcess((DTSignalContext)this, mode);
			return r;
		}

		public async Task<DTDOEEGResult> GetEEGAnnotationsResultsProcess(IDSContext scx, int mode)
		{
			// Annotations come back as a DTDOEEGResult, the same type as the plain EEG request,
			// and mode is forwarded unchanged.
			if (GetMivoNexObject(scx, "DTRpNeuro") == null) return null;
			DTDOEEGResult r;
			r = await ((DTRpNeuroBase)GetMivoNexObject(scx, "DTRpNeuro")).GetEEGAnnotationsResultsProcess((DTSignalContext)this, mode);
			return r;
		}

		public async Task<DTDONeuroReactionResult> GetNeuroReactionResultsProcess(IDSContext scx, int mode)
        {
			if (GetMivoNexObject(scx, "DTRpNeuro") == null) return null;
			DTDONeuroReactionResult r;
			r = await ((DTRpNeuroBase)GetMivoNexObject(scx, "DTRpNeuro")).GetNeuroReactionResultsProcess((DTSignalContext)this, mode);
			return r;
        }

    }
}
