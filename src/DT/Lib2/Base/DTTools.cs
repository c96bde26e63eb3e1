/*
 * Gives a DTObjectBase helper bound to the session context derived from the given context, or to
 * no context when null is passed.
 */
using GALRALIX.Lib.Protocol;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.Multimedia;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Utils;

namespace GALRALIX.DT.Lib2.Base
{
	public class DTTools : DTObjectBase
	{
		public static DTTools G(IDSContext c) { return new DTTools(c); }

		public DTTools(IDSContext c) : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null) { }

	}
}
