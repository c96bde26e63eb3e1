/*
 * Carries collection-event data: the device concerned, one alert and a list of alerts.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Lib2.Collect
{
	public class DTCollectEventArgs : DSEventArgs
	{
		public IDTHWDevice device;
		public DSArrayListEvent alerts;
		public IDTEvent alert;
		
	}
}
