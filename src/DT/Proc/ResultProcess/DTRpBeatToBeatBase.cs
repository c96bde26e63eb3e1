/*
 * Declares the asynchronous entry points for beat-to-beat, arterial vascular, Doppler, exercise
 * reserve, trend and pulse wave results, plus one static blood-pressure conversion. Each
 * one-argument overload forwards to the matching overload that takes a processing mode, with a
 * fixed mode per result kind. Every mode-taking overload and per-beat method returns null or -1 in
 * this class, so callers get real results only from a subclass that overrides them.
 */
using System;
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
    public class DTRpBeatToBeatBase : DTRpProcessBase
    {
        public DTRpBeatToBeatBase(IDSContext c) : base(c) { }

        public virtual async Task<DTDOArterialVascularResult> GetArterialVascularResultsProcess(DT.Lib2.Base.DTArterialVascularSignalContext cx)
        {
            // The call is virtual, so a subclass that overrides only the mode-taking overload also
            // changes what this one-argument version returns; Create is the fixed mode here.
            return await GetArterialVascularResultsProcess(cx, (int)DTEProcessingMode.Create);
        }

        public virtual async Task<DTDODopplerResult> GetDopplerResultsProcess(DT.Lib2.Base.DTDopplerSignalContext cx)
        {
            return await GetDopplerResultsProcess(cx, (int)DTEProcessingMode.Create);
        }
        public virtual async Task<DTDOExerciseReserveResult> GetExerciseReserveResultsProcess(DT.Lib2.Base.DTExerciseReserveSignalContext cx)
        {
            // Exercise reserve results are requested in Update mode, unlike the arterial vascular
            // and Doppler forwards, which use Create.
            return await GetExerciseReserveResultsProcess(cx, (int)DTEProcessingMode.Update);
        }

        public virtual async Task<DTDOBeatToBeatTrendResult> GetBeatToBeatTrendResultsProcess(DT.Lib2.Base.DTSignalRRContext cx, DT.Lib2.DB.DTDBTestProcedure bf)
        {
            // The test procedure is passed through unchanged; Update is the fixed mode.
            return await GetBeatToBeatTrendResultsProcess(cx, (int)DTEProcessingMode.Update, bf);
        }

        public virtual async Task<DTDOBeatToBeatResultBase> GetBeatToBeatResultsProcess(DT.Lib2.Base.DTSignalRRContext cx)
        {
            // Beat-to-beat results are the only kind forwarded in Read mode.
            return await GetBeatToBeatResultsProcess(cx, (int)DTEProcessingMode.Read);
        }
        public virtual async Task<DTDOPWVResult> GetPWVResultsProcess(DT.Lib2.Base.DTSignalRRContext cx)
        {
            // There is no await in the body, so the returned task is already complete and holds
            // null.
            return null;
        }

        public virtual async Task<DTDOBeatToBeatResultBase> GetBeatToBeatResultsProcess(DT.Lib2.Base.DTSignalRRContext cx, int mode)
        {
            // Every mode-taking overload below returns null in this class, whatever mode is
            // passed.
            return null;
        }

        public virtual async Task<DTDOArterialVascularResult> GetArterialVascularResultsProcess(DT.Lib2.Base.DTSignalRRContext cx, int mode)
        {
            return null;
        }

        public virtual async Task<DTDODopplerResult> GetDopplerResultsProcess(DT.Lib2.Base.DTSignalRRContext cx, int mode)
        {
            return null;
        }
        public virtual async Task<DTDOExerciseReserveResult> GetExerciseReserveResultsProcess(DT.Lib2.Base.DTSignalRRContext cx, int mode)
        {
            return null;
        }
        public virtual async Task<DTDOBeatToBeatTrendResult> GetBeatToBeatTrendResultsProcess(DT.Lib2.Base.DTSignalRRContext cx, int mode, DT.Lib2.DB.DTDBTestProcedure bf)
        {
            return null;
        }

        public virtual async Task<DTDOPWVResult> ProcessPWV1(DTChannel channel, long startN, long brN, DTChannel chBits)
        {
            return null;
        }
        public virtual long PWVProcessBeat(DTChannel cha, DTChannel chBits, DTDOPWVResult res1, int i, int mode)
        {
            // -1 is what callers receive for a beat unless a subclass overrides this method.
            return -1;
        }

        public virtual async Task<DTDODopplerWaveResult> ProcessDopplerWave1(DTChannel channel, long startN, long brN, DTChannel chBits)
        {
            return null;
        }
        
        
        
        /// <summary>
        /// Applies a fixed linear map, (bpSys + 4.1) / 1.08. For example, 120 gives 124.1 / 1.08 ≈
        /// 114.9.
        /// </summary>
        public static double GetBpCASP(double bpSys)
        {
            // A zero input returns 0 instead of (0 + 4.1) / 1.08 ≈ 3.80, so zero passes through
            // unchanged.
            if (bpSys == 0) { return 0; }
            return (bpSys + 4.1) / 1.08;
        }
    }

}
