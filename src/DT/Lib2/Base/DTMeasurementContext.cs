/*
 * Base for measurement contexts: it holds the computed result object and resolves texts and
 * registered processors through MivoNexContext.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.Lib.IO;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Proc.ResultProcess;

namespace GALRALIX.DT.Lib2.Base
{
    public class DTMeasurementContext : DTBaseContext
    {

        protected DTDOBaseResult result = null;

        /// <summary>
        /// A null c passes null on to the base constructor instead of throwing.
        /// </summary>
        public DTMeasurementContext(IDSContext c) : base(c?.GetDSSessionContext()){
        }

        protected override void Dispose(bool disposing)
        {
            if (result != null) result = null;
            base.Dispose(disposing);
        }		

        public override void InitContext()
        {
            base.InitContext();
        }

		public virtual DTMeasurementContextType GetMeasurementContextType() { return DTMeasurementContextType.Unknown;  }

		/// <summary>
		/// Looks up the key in the context of scx, not of this object's DSC, so the caller decides
		/// which registry is searched.
		/// </summary>
		public virtual object GetMivoNexObject(IDSContext scx, string k) { return (MivoNexContext.G(scx)).GetMivoNexObject(k);  }

		public string GetText(string s){
            // Falls back to the global MivoNexContext when no app context is bound to DSC.
            if(GetAppContext() == null) return MivoNexContext.Global.GetText(s);
            return GetAppContext()?.GetText(s);
        }

        public MivoNexContext GetAppContext(){
			return MivoNexContext.G(DSC);
        }

		[System.ComponentModel.Bindable(false)]
		public DTDOBaseResult Results
        {
            get { return result; }
            set { result = value; }
        }

    }

}
