/*
 * Holds per-axis cursor and zoom switches, border size, a DSGV reference and a horizontal zoom
 * scroll bar on a panel. It also offers GetString, which formats a number with more decimals the
 * smaller it is.
 */
using System;
using GALRALIX.Lib.Drawing;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    public class DSGVTools : DSPanel
    {
        /// <summary>
        /// Each decade below 1000 adds one rounding digit, up to 7. Example: 123.456 becomes 123.5.
        /// Zero and negative values fall to the last branch and keep 7 digits. ToString follows the
        /// current culture.
        /// </summary>
        public static string GetString(double v)
        {
            string st = "";
            if (v > 1000)
                st = Math.Round(v, 0).ToString();
            else if (v > 100)
                st = Math.Round(v, 1).ToString();
            else if (v > 10)
                st = Math.Round(v, 2).ToString();
            else if (v > 1)
                st = Math.Round(v, 3).ToString();
            else if (v > 0.1)
                st = Math.Round(v, 4).ToString();
            else if (v > 0.01)
                st = Math.Round(v, 5).ToString();
            else if (v > 0.001)
                st = Math.Round(v, 6).ToString();
            else if (v > 0.0001)
                st = Math.Round(v, 7).ToString();
            else
                st = Math.Round(v, 7).ToString();
            return st;
        }

        public bool XCursorEnable { get; set; }
        public bool XZoomEnable { get; set; }
        public bool YCursorEnable { get; set; }
        public bool YZoomEnable { get; set; }
        public bool ZCursorEnable { get; set; }
        public bool ZZoomEnable { get; set; }

        public DSThickness BorderSize { get; set; }

        public DSGV GV { get; set; }

        /// <summary>
        /// The scroll bar is created with the panel, so it is never null after construction.
        /// </summary>
        public DSScrollBarH XZoomSB = new DSScrollBarH();
        public DSGVTools()
        {
        }
    }
}
