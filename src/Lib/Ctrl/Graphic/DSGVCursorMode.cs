/*
 * Cursor drawing styles and dimensions; Cursor3D is 3, so no member has 2.
 */
namespace GALRALIX.Lib.Ctrl.Graphic
{
    public enum DSGVCursorDrawingMode
    {
        Lines = 0,
        Circuits = 1,
        Rectangle = 2,
    }

    public enum DSGVCursorMode
    {
        Cursor1D = 0,
        Cursor2D = 1,
        Cursor3D = 3,
    }
}
