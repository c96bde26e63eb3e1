/*
 * Declares asynchronous result entry points over heart-rate signal contexts: vitality, stress,
 * physical activity, trend, ECG and correlation. Each of the six returns a task that already holds
 * null here, so real results come only from a subclass override.
 */
using System.Threading.Tasks;
using GALRALIX.Lib;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Processes;
using GALRALIX.DT.Lib1.DO.Resources;
using GALRALIX.DT.Lib2.Science.Algorithms;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.DB;
using GALRALIX.Lib.Data;
using GALRALIX.Lib.Utils;

using Accord.Math;


namespace GALRALIX.DT.Proc.ResultProcess
{
    public class DTRpHRVBase : DTRpProcessBase
    {
        public DTRpHRVBase(IDSContext c) : base (c) { }


        public virtual async Task<DTDOVitalityResult> GetVitalityResultsProcess(DT.Lib2.Base.DTVitalitySignalContext cx)
        {
            return null;
        }

        public virtual async Task<DTDOHRVStressResult> GetStressResultsProcess(DT.Lib2.Base.DTHRVSignalContext cx)
        {
            return null;
        }

        public virtual async Task<DTDOPhysicalActivityResult> GetPhysicalActivityResultsProcess(DT.Lib2.Base.DTHRVSignalContext cx)
        {
            return null;
        }

        /// <summary>
        /// The trend entry is the only one that also takes a test procedure; it is ignored in this
        /// class.
        /// </summary>
        public virtual async Task<DTDOHRVActivityResult> GetHRVTrendResultsProcess(DT.Lib2.Base.DTHRVSignalContext cx, DT.Lib1.DO.IDTTestProcedure bf)
        {
            return null;
        }
        public virtual async Task<DTDOECGResult> GetECGResultsProcess(DT.Lib2.Base.DTHRVSignalContext cx)
        {
            return null;
        }

        public virtual async Task<DTDOCorrelationResult> GetCorrResultsProcess(DT.Lib2.Base.DTHRVSignalContext cx)
        {
            return null;
        }
    }
}
