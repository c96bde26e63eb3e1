namespace GALRALIX.Lib.Drawing
{
    /// <summary>
    /// This class represent a Texture Brush
    /// </summary>
    public class DSTextureBrush : DSBrush
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DSTextureBrush() : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DSTextureBrush(DSImage img)
            : base()
        {
        }
    }
}
