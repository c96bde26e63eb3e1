/*
 * Visual status and type codes, and a visual panel contract that keeps the last relative point as
 * a settable DSPoint.
 */
using GALRALIX.Lib.Collections;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;

namespace GALRALIX.Lib.Drawing.Visual
{
    public enum DSVisualStatus
    {
        Normal = 0,

        Invisible = 1,
    }

    public enum DSVisualType
    {
        Standart = 0,
    }

    public interface IDSVisualPanel : IDSVisual
    {
        DSPoint LastRelativePoint { set; get; }
    }
}
