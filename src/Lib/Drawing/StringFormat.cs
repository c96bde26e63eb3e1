/*
 * Text alignment values and layout flags. Each flag is its own power of two, so flags combine with
 * |; for example, NoWrap | NoClip is 20480.
 */
namespace GALRALIX.Lib.Drawing
{
    public enum StringAlignment
    {
        Near = 0,
        Center = 1,
        Far = 2,
        Justify = 3,
    }

    public enum StringFormatFlags
    {
        DirectionRightToLeft = 1,
        DirectionVertical = 2,
        FitBlackBox = 4,
        DisplayFormatControl = 32,
        NoFontFallback = 1024,
        MeasureTrailingSpaces = 2048,
        NoWrap = 4096,
        LineLimit = 8192,
        NoClip = 16384,
    }
}
