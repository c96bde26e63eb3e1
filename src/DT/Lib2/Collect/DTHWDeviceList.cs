/*
 * Typed list of hardware devices; the multi-device connection uses it to hold its connected
 * devices.
 */
namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWDeviceList : GALRALIX.Lib.Utils.DSArrayList<IDTHWDevice>
    {
        public DTHWDeviceList()
        {
        }
    }
}
