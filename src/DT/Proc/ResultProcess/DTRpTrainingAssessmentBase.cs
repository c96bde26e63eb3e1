/*
 * Declares two asynchronous training-assessment entry points, one for resting results from a
 * heart-rate context and one for results from a training-assessment context. Both return null here
 * unless a subclass overrides them.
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
    public class DTRpTrainingAssessmentBase : DTRpProcessBase
    {
        public DTRpTrainingAssessmentBase(IDSContext c) : base(c) { }
        public virtual async Task<DTDOTrainingAssessmentRestingResult> GetTrainingAssessmentRestingResultsProcess(DT.Lib2.Base.DTHRVSignalContext cx)
        {
            return null;
        }
        public virtual async Task<DTDOTrainingAssessmentResult> GetTrainingAssessmentResultsProcess(DT.Lib2.Base.DTTrainingAssessmentSignalContext cx)
        {
            return null;
        }
    }
}
