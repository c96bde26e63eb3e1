/*
 * Pairs a measurement with tables of results and errors, and declares two asynchronous processing
 * entry points that return null until a subclass overrides them.
 */
using System.Threading.Tasks;
using GALRALIX.Lib;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Calculations;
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
    /// <summary>
    /// A plain holder whose fields are never set here, so each field stays null until a caller
    /// assigns it.
    /// </summary>
    public class DTRpMeasurementResult
    {
        public DTMeasurement Measurement;
        public DSArrayListHashtable Results;
        public DSArrayListHashtable Errors;
        
    }

    public class DTRpMeasurementBase : DTRpProcessBase
    {
        public DTRpMeasurementBase(IDSContext c) : base(c) { }

        public virtual async Task<DTRpMeasurementResult> GetResultsProcess(DTMeasurement measurement)
        {
            return null;
        }

        /// <summary>
        /// The XML form of the results is also null in this class.
        /// </summary>
        public virtual async Task<string> GetXMLResults(DTMeasurement measurement)
        {
            return null;
        }
    }
}
