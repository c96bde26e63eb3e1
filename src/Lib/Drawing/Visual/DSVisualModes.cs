namespace GALRALIX.Lib.Drawing.Visual
{
    /// <summary>
    /// A drawable element of a visual panel.
    /// </summary>
    public interface IDSVisual
    {
    }

    /// <summary>
    /// How DSVisual.FixRectangle/FixPoint place coordinates in the client area
    /// (DSVisualTransform.SizeType): BySelf leaves them as they are, the others scale and offset
    /// them and mirror them from the named window corner.
    /// </summary>
    public static class DSTransformSizeType
    {
        public const int BySelf = 0;
        public const int BySelfXY = 1;
        public const int ByWindowBottomLeft = 2;
        public const int ByWindowBottomRight = 3;
        public const int ByWindowTopLeft = 4;
        public const int ByWindowTopRight = 5;
    }

    /// <summary>
    /// Transform modes of images (DSVisualTransform.SizeType): the image keeps its scaled size.
    /// </summary>
    public static class DSSizeType
    {
        public const int SCALED_SIZE_IMAGE = 10;
    }

    /// <summary>
    /// A size that follows the content (DSVisual.WidthMode/HeightMode).
    /// </summary>
    public static class DSSizeMode
    {
        public const int Dynamic = 1;
    }

    /// <summary>
    /// A size taken from the parent (DSVisual.WidthMode/HeightMode).
    /// </summary>
    public static class DSVisualSizeMode
    {
        public const int ByParent = 2;
    }

    public static class DSInitMode
    {
        public const int Default = 0;
    }

    /// <summary>
    /// Drawing types of a visual; above Standard the visual draws itself in its own way.
    /// </summary>
    public static class DSDrawingItemType
    {
        public const long Standard = 0;
    }
}
