namespace GALRALIX.Lib.Ctrl.Graphic.Data
{
    /// <summary>
    /// Coordinate systems a visual's sizes and positions are given in: the model's data units,
    /// the item's own units, or screen pixels.
    /// </summary>
    public static class DSSystemSizeMode
    {
        public const int CoordinatesModel = 0;
        public const int CoordinatesItem = 1;
        public const int CoordinatesScreen = 2;
    }

    /// <summary>
    /// How a visual is placed against its bounds or its parent on one axis.
    /// </summary>
    public static class DSVisualAlignmentType
    {
        public const int Center = 0;
        public const int LeftByBound = 1;
        public const int RightByBound = 2;
        public const int CenterByParent = 3;
        public const int RightByParent = 4;
        public const int TopByParent = 5;
    }

    /// <summary>
    /// Label styles for the X axis (DSGV.XLabelType).
    /// </summary>
    public enum DSGVModelLabel1Mode
    {
        RScale_Minus1xCross = 1,
        X_HMS = 2,
    }

    /// <summary>
    /// Where the axis labels of a graph are painted (DSGV.PaintLabelsMode).
    /// </summary>
    public enum DSGVModelPaintLabelsMode
    {
        MinMax_Minus1xCross = 1,
        YZero_X0_Y0 = 2,
    }

    /// <summary>
    /// More label placements (DSGV.PaintLabelsMode): in the middle of the X and Y axes, in the
    /// first column, and the values at the points.
    /// </summary>
    public static class DSGVPaintLabelsMode
    {
        public const int InMiddleX1Y1 = 3;
    }

    /// <summary>
    /// Labels that float with the values (DTGVCtrl's gauges).
    /// </summary>
    public static class GVPaintLabelsMode
    {
        public const int Float = 6;
    }

    public static class DSGVCtrlPaintLabelsMode
    {
        public const int FIRST_COLUMN = 4;
    }

    public static class DSGVCtrlPointModeLabel
    {
        public const int Value = 5;
    }

    /// <summary>
    /// Title placements of a graph (DSGV.ShowTitleMode); Sleva_vespod is left, at the bottom.
    /// </summary>
    public enum ShowTitleModes
    {
        Sleva_vespod = 2,
    }

    public static class DSGView
    {
        /// <summary>
        /// Y zoom of the cursor (DSGVCursor.ZoomYMode): 1 zooms the view, 3 zooms each model's own scale.
        /// </summary>
        public static class DSGVCursorZoomYMode
        {
            public const int YView = 1;
            public const int YTemplateView = 3;
        }
    }
}
