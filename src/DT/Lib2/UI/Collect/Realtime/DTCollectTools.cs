/*
 * Passes the base class the result of DSUIContextHelper.GetDSSessionContext for the given context,
 * or null when the context is null.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public class DTCollectTools : DTObjectBase
    {
        #region Constructor

        public DTCollectTools(IDSContext c)
            : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null)
        {
        }

        /// <summary>
        /// Builds a new instance on every call; nothing is cached or shared.
        /// </summary>
        public static DTCollectTools G(IDSContext c)
        {
            return new DTCollectTools(c);
        }

        #endregion
    }
}
