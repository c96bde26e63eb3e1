/*
 * Loads HRV biofeedback recordings and computes their result locally with DTCaHRVBiofeedback, not
 * through a registered processor. GetResultsProcess picks a heart-rate channel, derives an RR
 * series through GetRR, and fills a DTDOHRVBiofeedbackResult kept in Results. A status of 1 on
 * that result short-circuits later calls, and OpenMeasurement zeroes the status so the next call
 * starts a new result.
 */
using System;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using System.Threading.Tasks;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.Lib.IO;
using GALRALIX.DT.Proc.Ca;
using GALRALIX.DT.Proc;

namespace GALRALIX.DT.Lib2.Base
{
    public class DTHRVBiofeedbackSignalContext: DTSignalRRContext
    {

        public DTHRVBiofeedbackSignalContext(IDSContext c): base(c){
        }

		public DTHRVBiofeedbackSignalContext(IDSContext c, DTMeasurement s, int index = 0): base(c, s, index){
        }
		
        public override async Task<int> OpenMeasurement(IDSStorageFile file)
        {
			if (Results != null) Results.status = 0;
            int r = await base.OpenMeasurement(file);
            if (r < 0) return r;
            if (Measurement.test != DTTestType.HRVBiofeedback) {
				return -4;
            }
            return 1;
        }        

        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.HRVBiofeedback;
        }
        
        public async Task<DTDOHRVBiofeedbackResult> GetResultsProcess(IDSContext scx)
        {
            // When DTProc.Check fails, the method returns null without setting Error or touching
            // Results.
            if (DTProc.Check() == false) return null;
            Error = null;
            // An existing result is reused only if it already has the biofeedback type and a
            // positive status. A status of 0, as set by OpenMeasurement, or any lower value forces
            // a fresh object.
            if (Results == null || (Results is DTDOHRVBiofeedbackResult) == false || Results.status <= 0) {
                Results = new DTDOHRVBiofeedbackResult();
            }
            if (Results.status == 1) {
                return (DTDOHRVBiofeedbackResult)Results;
            }
            if (Signal == null) {
                Results = null;
                RR = null;
                Error = new DSError(1, 1, GetText("Invalid Channel Type."));
                return null;
            }
            ((DTDOHRVBiofeedbackResult)Results).difficulty = 1;
            if (Measurement != null) {
                if (Measurement.test1 <= 1) {
                    ((DTDOHRVBiofeedbackResult)Results).difficulty = 1;
                } else if (Measurement.test1 == 2) {
                    ((DTDOHRVBiofeedbackResult)Results).difficulty = 2;
                } else if (Measurement.test1 >= 3) {
                    ((DTDOHRVBiofeedbackResult)Results).difficulty = 3;
                }
            }
            // Channels are tried in this order: the first ECG, then PL, RR and RR1 channel. The
            // index found in Signal is then used to address the RR object, so GetRR must keep the
            // channel positions.
            int ch_rr = -1;
            if (Signal != null) {
                ch_rr = Signal.GetChannelIndexByType(DTChCatType.ECG, 0);
                if (ch_rr < 0) {
                    ch_rr = Signal.GetChannelIndexByType(DTChCatType.PL, 0);
                }
                if (ch_rr < 0) {
                    ch_rr = Signal.GetChannelIndexByType(DTChCatType.RR, 0);
                }
                if (ch_rr < 0) {
                    ch_rr = Signal.GetChannelIndexByType(DTChCatType.RR1, 0);
                }
            }
            if (ch_rr < 0) {
                Results = null;
                RR = null;
                Error = new DSError(1, 1, GetText("Invalid Channel Type."));
                return null;
            }
            RR = GetRR(Signal);
            // A chosen RR channel with fewer than 70 samples is rejected. Every failure path
            // clears both Results and RR, so no partial result stays cached.
            if (RR == null || RR.GetChannel(ch_rr) == null || RR.GetChannel(ch_rr).GetSize(0) < 70) {
                Results = null;
                RR = null;
                Error = new DSError(1, 1, GetText("Collected channel size is too short."));
                return null;
            }
			DTCaHRVBiofeedback ca_relax = new DTCaHRVBiofeedback(this.DSC, (DTDOHRVBiofeedbackResult)Results);
            if (await ca_relax.ProcessAsync(RR, ch_rr, 0, (int)RR.GetChannel(ch_rr).GetSize(0)) <= 0) {
                Results = null;
                RR = null;
                Error = new DSError(3, ca_relax.Error, ca_relax.SError);
                return null;
            }
            Results = Results;
            return (DTDOHRVBiofeedbackResult)Results;
        }
    }
}
