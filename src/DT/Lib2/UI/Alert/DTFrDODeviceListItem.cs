/*
 * Holds the display data for one row of the device list: identifiers, icon, two text lines, a
 * selection flag and device codes copied from a device record, which DeviceObj also keeps.
 */
using GALRALIX.Lib.Ctrl;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.UI.Alert
{
    public class DTFrDODeviceListItem
    {
        public long ID { get; set; }

        public DSIconFA4Icon IconFA4 { get; set; }

        public string Name { get; set; }

        public string HW_SN { get; set; }

        public string Description { get; set; }

        public string Description2 { get; set; }

        public bool Selected { get; set; }

        public int DeviceModel { get; set; }

        public int DeviceType1 { get; set; }

        public int DeviceType2 { get; set; }

        public int DeviceStatus { get; set; }

        public Color Color { get; set; }


        /// <summary>
        /// The full record is kept so a tap handler can pass it on without a second lookup.
        /// </summary>
        public DT.Lib2.DB.DTDBDevice DeviceObj { get; set; }

    }
}
