/*
 * Ways to arrange channels. Values do not follow the column count (Columns2 is 8, Columns3 is 4,
 * Columns4 is 6), so the count cannot be computed from the value.
 */
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Trends;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.SP;
using GALRALIX.DT.Lib2.UI.Graphic;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.DO;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.UI
{
    public enum DTChannelsArrangeMode
    {
        Unknown = 0,

        Auto = 1,
        Columns1 = 2,
        Columns1FixHeight = 3,
        Columns2 = 8,
        Columns3 = 4,
        Columns4 = 6,
        OneGV = 5,

        MultiLines = 7,

        OneGVGrouped = 9,
    }
}
