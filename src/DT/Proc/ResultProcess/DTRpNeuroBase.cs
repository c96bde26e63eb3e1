/*
 * Declares asynchronous result entry points for neurofeedback, EEG, EEG annotation and
 * neuro-reaction results, with one overload per kind taking a signal context and a mode. Three
 * kinds also have an overload taking a raw signal with optional arguments. Every overload returns
 * null here, whatever arguments are passed.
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
    public class DTRpNeuroBase : DTRpProcessBase
    {
        public DTRpNeuroBase(IDSContext c) : base(c) { }
        
        public virtual async Task<DTDONeuroFeedbackResult> GetNeuroFeedbackResultsProcess(DT.Lib2.Base.DTSignalContext cx, int mode)
        {
            return null;
        }
        public virtual async Task<DTDOEEGResult> GetEEGResultsProcess(DT.Lib2.Base.DTSignalContext cx, int mode)
        {
            return null;
        }
        /// <summary>
        /// Omitting mode means Create, and omitting range passes null. Neither changes the null
        /// result in this class.
        /// </summary>
        public virtual async Task<DTDOEEGResult> GetEEGResultsProcess(DTSignal signal, int mode = (int)DTEProcessingMode.Create, DSRange range = null)
        {
            return null;
        }
        public virtual async Task<DTDOEEGResult> GetEEGAnnotationsResultsProcess(DT.Lib2.Base.DTSignalContext cx, int mode)
        {
            return null;
        }
        /// <summary>
        /// Uses the same defaults as the signal overload of GetEEGResultsProcess: Create mode and a
        /// null range.
        /// </summary>
        public virtual async Task<DTDOEEGResult> GetEEGAnnotationsResultsProcess(DTSignal signal, int mode = (int)DTEProcessingMode.Create, DSRange range = null)
        {
            return null;
        }
        public virtual async Task<DTDONeuroReactionResult> GetNeuroReactionResultsProcess(DT.Lib2.Base.DTSignalContext cx, int mode)
        {
            return null;
        }
        /// <summary>
        /// Uses the same optional Create mode and null range as the other signal overloads.
        /// </summary>
        public virtual async Task<DTDONeuroReactionResult> GetNeuroReactionResultsProcess(DTSignal signal, int mode = (int)DTEProcessingMode.Create, DSRange range = null)
        {
            return null;
        }
    }
}
