/*
 * Operators for an expression transform. AND, OR, NOT and XOR take 1 to 4, ADD to REMAIN take 5 to
 * 9, and AND1 takes 10.
 */
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.DT.Lib2.Ctrl.Graphic;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Trends;
using GALRALIX.DT.Lib2.DO;
using GALRALIX.DT.Lib2.UI;
using GALRALIX.DT.Lib2.UI.Graphic;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.SP
{
    public enum DTSPTransformExpressionType
    {
        AND = 1,
        OR = 2,
        NOT = 3,
        XOR = 4,

        ADD = 5,
        SUBTRACT = 6,
        MULTIPLICAT = 7,
        DIV = 8,
        REMAIN = 9,

        AND1 = 10,
    }
}
