/*
 * Font styles numbered 0 to 4, one style each. They do not combine: Bold | Italic gives 3, which
 * is Underline.
 */
namespace GALRALIX.Lib.Drawing
{
    public enum DSFontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 3,
        Strikeout = 4,
    }
}
