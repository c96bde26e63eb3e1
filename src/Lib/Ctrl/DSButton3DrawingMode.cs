/*
 * How a button is drawn: Standart (0), from an image, or mixed with an image.
 */
using System.Net.Mail;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Drawing.Graphic;
using GALRALIX.Lib.Drawing.Visual;

namespace GALRALIX.Lib.Ctrl
{
    public enum DSButton3DrawingMode
    {
        Standart = 0,
        Image = 1,
        ImageMixed = 2,
    }
}
