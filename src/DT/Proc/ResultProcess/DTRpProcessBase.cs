/*
 * Common base for every result process: it keeps the most recent error in a public field. SetError
 * replaces it and ClearError resets it to null.
 */
using GALRALIX.Lib;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib2.Science.Algorithms;
using GALRALIX.Lib.Data;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.DB;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc.ResultProcess
{
    public class DTRpProcessBase : DT.Lib2.Base.DTObjectBase
    {
        public DSError Error;

        /// <summary>
        /// A null context is passed to the base as null; GetDSSessionContext is called only for a
        /// non-null context.
        /// </summary>
        public DTRpProcessBase(IDSContext c) : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null)
        {
        }

        public void SetError(int er, string es)
        {
            // Replaces any earlier error, so only the most recent one is kept.
            Error = new DSError(er, es);
        }
        public void SetError(int er, int er1, string es)
        {
            Error = new DSError(er, er1, es);
        }
        public void ClearError() 
        {
            Error = null;
        }
    }
}
