/*
 * Acts as the general HRV signal context: it accepts a measurement of any test type and forwards
 * each result request to a processor looked up by key in the MivoNex context of the caller's scx.
 * The keys are "DTRpHRV", "DTRpBeatToBeat", "DTRpANS", "DTRpVitalSign" and "DTRpNeuro". Each
 * method returns null when its key is not registered; otherwise it casts the object to the
 * matching base type and passes this context, whose loaded signal and measurement the processor
 * reads. The methods are virtual, so test-specific subclasses such as the Doppler context can
 * route them differently.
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
    public class DTHRVSignalContext: DTSignalRRContext
    {
        public DTHRVSignalContext(IDSContext c): base(c){
        }
        
		public DTHRVSignalContext(IDSContext c, DTMeasurement s, int index = 0): base(c, s, index){
        }
		
        public override async Task<int> OpenMeasurement(IDSStorageFile file)
        {
			// Unlike the test-specific subclasses, this method checks no test type. Once the
			// cached result status is zeroed, any non-negative base result is reported as 1.
			if (Results != null) Results.status = 0;
            int r = await base.OpenMeasurement(file);
            if (r < 0) return r;
            return 1;
        }        

        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.HRV;
        }

        public virtual async Task<DTDOHRVStressResult> GetStressResultsProcess(IDSContext scx)
        {
			// Each lookup runs twice, once for the null check and once for the cast. A registered
			// object that does not derive from DTRpHRVBase makes the cast throw.
			if (GetMivoNexObject(scx, "DTRpHRV") == null) return null;
            DTDOHRVStressResult r;
            r = await ((DTRpHRVBase)GetMivoNexObject(scx, "DTRpHRV")).GetStressResultsProcess(this);
            return r;
        }

		public virtual async Task<DTDOPhysicalActivityResult> GetPhysicalActivityResultsProcess(IDSContext scx)
        {
			if (GetMivoNexObject(scx, "DTRpHRV") == null) return null;
            DTDOPhysicalActivityResult r;
            r = await ((DTRpHRVBase)GetMivoNexObject(scx, "DTRpHRV")).GetPhysicalActivityResultsProcess(this);
            return r;
        }

		public virtual async Task<DTDOHRVActivityResult> GetHRVTrendResultsProcess(IDSContext scx, DTDBTestProcedure bf)
        {
			// The test procedure bf is passed through unchanged, together with this context.
			if (GetMivoNexObject(scx, "DTRpHRV") == null) return null;
            DTDOHRVActivityResult r;
			r = await ((DTRpHRVBase)GetMivoNexObject(scx, "DTRpHRV")).GetHRVTrendResultsProcess(this, bf);
            return r;
        }
		
		public virtual async Task<DTDOECGResult> GetECGResultsProcess(IDSContext scx)
        {
			if (GetMivoNexObject(scx, "DTRpHRV") == null) return null;
            DTDOECGResult r;
            r = await ((DTRpHRVBase)GetMivoNexObject(scx, "DTRpHRV")).GetECGResultsProcess(this);
            return r;
        }

		public virtual async Task<DTDOCorrelationResult> GetCorrResultsProcess(IDSContext scx)
        {
			if (GetMivoNexObject(scx, "DTRpHRV") == null) return null;
            DTDOCorrelationResult r;
            r = await ((DTRpHRVBase)GetMivoNexObject(scx, "DTRpHRV")).GetCorrResultsProcess(this);
            return r;
        }

		public virtual async Task<DTDOPWVResult> GetPWVResultsProcess(IDSContext scx)
        {
			// PWV and beat-to-beat requests go to "DTRpBeatToBeat" rather than "DTRpHRV", so both
			// registrations are needed for the full set of results.
			if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null) return null;
            DTDOPWVResult r;
            r = await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetPWVResultsProcess(this);
            return r;
        }        

		public virtual async Task<DTDOBeatToBeatResultBase> GetBeatToBeatResultsProcess(IDSContext scx, int mode)
		{
			if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null) return null;
			DTDOBeatToBeatResultBase r;
			r = await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetBeatToBeatResultsProcess((DTSignalRRContext)this, mode);
			return r;
		}

		public virtual async Task<DTDOBeatToBeatTrendResult> GetBeatToBeatTrendResultsProcess(IDSContext scx, int mode, DTDBTestProcedure bf)
		{
			if (GetMivoNexObject(scx, "DTRpBeatToBeat") == null) return null;
			DTDOBeatToBeatTrendResult r;
			r = await ((DTRpBeatToBeatBase)GetMivoNexObject(scx, "DTRpBeatToBeat")).GetBeatToBeatTrendResultsProcess((DTSignalRRContext)this, mode, bf);
			return r;
		}


		public virtual async Task<DTDOANSRestingResult> GetABRestingResultsProcess(IDSContext scx)
		{
			if (GetMivoNexObject(scx, "DTRpANS") == null) return null;
			DTDOANSRestingResult r;
			r = await ((DTRpANSBase)GetMivoNexObject(scx, "DTRpANS")).GetABRestingResultsProcess(this);
			return r;
		}

		public virtual async Task<DTDOVitalSignResult> GetVitalSignResultsProcess(IDSContext scx, int mode)
		{
			// The mode value is forwarded as given, and the vital sign processor decides what it
			// means.
			if (GetMivoNexObject(scx, "DTRpVitalSign") == null) return null;
			DTDOVitalSignResult r;
			r = await ((DTRpVitalSignBase)GetMivoNexObject(scx, "DTRpVitalSign")).GetVitalSignResultsProcess(this, mode);
			return r;
		}

		public virtual async Task<DTDOEEGResult> GetEEGResultsProcess(IDSContext scx, int mode)
		{
			// EEG requests go to "DTRpNeuro", with this context passed as a DTSignalContext.
			if (GetMivoNexObject(scx, "DTRpNeuro") == null) return null;
            DTDOEEGResult r;
            r = await ((DTRpNeuroBase)GetMivoNexObject(scx, "DTRpNeuro")).GetEEGResultsProcess((DTSignalContext)this, mode);
            return r;
        }

		public virtual async Task<DTDOSleepResult> GetSleepResultsProcess(IDSContext scx, int mode)
        {
			// Sleep results share the "DTRpVitalSign" processor with the vital sign request, not
			// the neuro one.
			if (GetMivoNexObject(scx, "DTRpVitalSign") == null) return null;
			DTDOSleepResult r;
			r = await ((DTRpVitalSignBase)GetMivoNexObject(scx, "DTRpVitalSign")).GetSleepResultsProcess(this, mode);
            return r;
        }
	}
}
