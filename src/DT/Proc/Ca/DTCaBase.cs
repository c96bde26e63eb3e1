/*
 * Base class for calculation steps. It keeps a session context taken from the given UI context, or
 * null when none is given. It also holds an optional result object, two type codes and a status,
 * all starting at 1, plus an error code with accumulated message text. Subclasses override
 * ProcessAsync, which here just returns 1, and can use the threshold helpers to scale values
 * beyond breakpoints.
 */
using System.Threading.Tasks;

using Android.Util;
using Java.Lang;
using Java.Util;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utility;
using GALRALIX.DT.Lib1.Ctrl;

using GALRALIX.DT.Lib1.DO.Results;

namespace GALRALIX.DT.Proc.Ca
{
    /*
      * 
      *    Calculations base
      * 
      * */
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DTCaBase
    {

        protected GALRALIX.DT.Lib1.DO.Results.DTDOBaseResult doResult;

        public DTCaBase(GALRALIX.Lib.Ctrl.IDSContext c)
        {
            this.DSC = c!=null? GALRALIX.Lib.Ctrl.DSUIContextHelper.GetDSSessionContext(c):null;
            this.SetStatus(1);
            this.SetCaType(1);
            this.SetCaType1(1);
            this.SetError(0, "");
        }

        public DTCaBase(GALRALIX.Lib.Ctrl.IDSContext c, GALRALIX.DT.Lib1.DO.Results.DTDOBaseResult r)
        {
            this.DSC = c != null ? GALRALIX.Lib.Ctrl.DSUIContextHelper.GetDSSessionContext(c) : null;
            this.SetResult(r);
            this.SetStatus(1);
            this.SetCaType(1);
            this.SetCaType1(1);
            this.SetError(0, "");
        }

        ~DTCaBase()
        {

        }

        public GALRALIX.Lib.Ctrl.IDSSessionContext DSC { get; set; }

        protected long type = 1;
        protected long type1 = 1;
        protected long status = 1;

        public string SError;
        public int Error = 0;

        /// <summary>
        /// Scales only the part of v above the highest threshold it exceeds, checking p4 first, so
        /// the thresholds are expected to rise from p1 to p4; a v at or below p1 comes back
        /// unchanged. Example: v=150, p1=100, k1=0.5, with p2 to p4 above 150, gives
        /// 100+50*0.5=125.
        /// </summary>
        public double calcPGranici(double v, double p1, double k1, double p2, double k2, double p3, double k3, double p4, double k4)
        {
            double d;
            if (v > p4) { d = v - p4; return p4 + d * k4; }
            else if (v > p3) { d = v - p3; return p3 + d * k3; }
            else if (v > p2) { d = v - p2; return p2 + d * k2; }
            else if (v > p1) { d = v - p1; return p1 + d * k1; }
            return v;
        }

        /// <summary>
        /// Mirror of calcPGranici for values below the thresholds: it checks p4 first, so the
        /// thresholds should fall from p1 to p4. Example: v=50, p1=100, k1=0.5, with p2 to p4 below
        /// 50, gives 100-50*0.5=75.
        /// </summary>
        public double calcMGranici(double v, double p1, double k1, double p2, double k2, double p3, double k3, double p4, double k4)
        {
            double d;
            if (v < p4) { d = p4 - v; return p4 - d * k4; }
            else if (v < p3) { d = p3 - v; return p3 - d * k3; }
            else if (v < p2) { d = p2 - v; return p2 - d * k2; }
            else if (v < p1) { d = p1 - v; return p1 - d * k1; }
            return v;
        }

        public GALRALIX.DT.Lib1.DO.Results.DTDOBaseResult GetResult()
        {
            return doResult;
        }

        public void SetResult( GALRALIX.DT.Lib1.DO.Results.DTDOBaseResult r)
        {
            doResult = r;
        }

       
        public virtual async Task<long> ProcessAsync()
        {
            return 1;
        }

        public long GetCaType() { return type; }

        public void SetCaType(long r) { type = r; }

        public long GetCaType1() { return type1; }

        public void SetCaType1(long r) { type1 = r; }

        public long GetStatus() { return status; }
        public void SetStatus(long r) { status = r; }

        /// <summary>
        /// A zero code, or no earlier error, overwrites both fields, so SetError(0) clears them.
        /// Otherwise the result, if set, gets status 0 and the new message is appended after a
        /// space: Error=3 with "a", then SetError(5,"b"), leaves Error=5 and "a b".
        /// </summary>
        public void SetError(long e, string eS = "")
        {
            if (e == 0 || this.Error == 0)
            {
                this.Error = (int)e;
                this.SError = eS;
            }
            else
            {
                if (this.doResult != null)
                {
                    //if we have result 
                    this.doResult.status = 0;
                }
                this.Error = (int)e;
                if (this.SError != null && this.SError != "")
                {
                    this.SError += " ";
                    this.SError += eS;
                }
                else
                {
                    this.SError = eS;
                }
            }
        }


    }
}
