/*
 * Names a DSHashtable of DTChannel values, which DTHWDeviceChannelsInfo uses as its channel table.
 */
using GALRALIX.DT.Lib1.DO;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Lib2.Collect
{
	public class DSHashtableChannel : DSHashtable<DTChannel>
	{
		public DSHashtableChannel() : base(){ }
	}
}
