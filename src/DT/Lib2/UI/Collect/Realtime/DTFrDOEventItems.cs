/*
 * Data item for one event row. It holds the source device, an ID and the related alert, plus the
 * status, colour, three text lines, icon and selection flag used to display that row.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public class DTFrDOEventItems
    {
        public DTHWCollectDevice Device;
        public int ID;
        public IDTEvent Alert;
        public string Status { get; set; }
        public Xamarin.Forms.Color BackColor { get; set; }
        public string Text { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public DSIconFA4Icon IconFA4 { get; set; }
        public bool IsSelected { get; set; }
        public DTFrDOEventItems() { }
    }

}
