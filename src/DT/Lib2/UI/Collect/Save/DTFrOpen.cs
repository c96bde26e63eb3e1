/*
 * Holds one static table that DTSaveOffline uses to cache patient and measurement info read from
 * measurement file headers.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.UI.Collect.Save
{
	public class DTFrOpen
	{
		public DTFrOpen ()
		{
		}
		
		public static DSHashtable FileDataCashe;
		
	}
}
