/*
 * Registers the current device's push-notification token with the online data access object taken
 * from the app context. Like the other tools, it is a DTObjectBase bound to the session context
 * derived from the given context.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils.Font;
using GALRALIX.Lib.Utils.Multimedia;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;
using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Utils.Registration;

namespace GALRALIX.DT.Lib2.Utils
{
	public class DTMobileTools : DTObjectBase
	{
		public static DTMobileTools G(IDSContext c) { return new DTMobileTools(c); }

		public DTMobileTools(IDSContext c) : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null) { }

		//
		// push notifications
		//
		public async Task<int> RegisterClientDevice(string DeviceToken, int type, int status = 1)
		{
			DTDBDataAccess dbDataAccess = GetAppContext().GetOnlineDataAccess();
			// An empty token skips registration, yet the method still returns 1; a null token
			// passes this test and is sent.
			if (DeviceToken != "")
			{
				await dbDataAccess.EditUserClientDevice(0, type, status, DeviceToken, "ellavik");
			}
			return 1;
		}
	}
}
