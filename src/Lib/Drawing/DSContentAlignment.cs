/*
 * Nine-cell alignments numbered row by row, value = row * 3 + column, so MiddleRight = 1 * 3 + 2 =
 * 5.
 */
namespace GALRALIX.Lib.Drawing
{
    public enum DSContentAlignment
    {
        /// <summary>
        /// Left, Right, Bottom, Top and Center equal MiddleLeft, MiddleRight, BottomCenter,
        /// TopCenter and MiddleCenter.
        /// </summary>
        Left = 3,
        Right = 5,
        Bottom = 7,
        Top = 1,
        Center = 4,

        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8
    }

    public enum ContentAlignment
    {
        None = -1,
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8
    }
}
