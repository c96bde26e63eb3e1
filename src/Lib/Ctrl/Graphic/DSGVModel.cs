using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Iface;
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    public enum DSGVDrawingMode
    {
        Standart = 0,
        DSImage = 1,
    }

    /// <summary>
    /// Values are not ordered by kind, for example EEGLine is 14 while BarLine is 9, so match modes
    /// by name.
    /// </summary>
    public enum DSGVModelDrawingMode1D
    {
        GraphLine = 0,

        Bars = 1,
        Graph = 2,
        VerticalLines = 3,
        Rectangles = 4,
        Circuits = 5,
        VerticalLines1 = 6,
        GraphLine1 = 7,
        ECGLine = 8,
        EEGLine = 14,
        BarLine = 9,

        /// <summary>
        /// The Trend variants draw the same line modes for trend data.
        /// </summary>
        GraphLineTrend = 10,
        GraphLine1Trend = 11,
        GraphLine1OrTrend = 12,

        VideoImage = 15,

        Video = 16,
    }

    public enum DSGVModelDrawingModeFigure
    {
        Standart = 0,
    }

    public enum DSGVModelDrawingMode2D
    {
        Image = 0,
        ImageCircuits = 1,

        Bars3D = 2,
        Bars3D1 = 3,

        Line3D = 4,

        /// <summary>
        /// The three-dimensional variants are listed next to their flat forms.
        /// </summary>
        ContinuesLine = 5,
        ContinuesLine3D = 6,
    }

    public enum DSGVModelDrawingMode3D
    {
        Image = 0,
    }

    /// <summary>
    /// Invisible models are kept but are not drawn.
    /// </summary>
    public enum DSGVModelStatus
    {
        Normal = 0,

        Invisible = 1,
    }
}
