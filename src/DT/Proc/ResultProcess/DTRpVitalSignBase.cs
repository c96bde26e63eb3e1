/*
 * Declares asynchronous entry points for vital-sign and sleep results over a heart-rate signal
 * context with a mode. Both return null in this class unless a subclass overrides them.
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
    public class DTRpVitalSignBase : DTRpProcessBase
    {
        public DTRpVitalSignBase(IDSContext c) : base (c) { }
        public virtual async Task<DTDOVitalSignResult> GetVitalSignResultsProcess(DT.Lib2.Base.DTHRVSignalContext cx, int mode)
        {
            return null;
        }
        public virtual async Task<DTDOSleepResult> GetSleepResultsProcess(DT.Lib2.Base.DTHRVSignalContext cx, int mode)
        {
            return null;
        }
    }
}
