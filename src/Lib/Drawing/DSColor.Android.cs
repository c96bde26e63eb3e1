namespace GALRALIX.Lib.Drawing
{
    /// <summary>
    /// Conversions between DSColor and the Android colour that paints carry.
    /// </summary>
    public partial class DSColor
    {
        public static implicit operator Android.Graphics.Color(DSColor d)
        {
            if ((object)d == null || d.IsEmpty) return new Android.Graphics.Color(0);
            return new Android.Graphics.Color(d.argb);
        }

        public static implicit operator DSColor(Android.Graphics.Color c)
        {
            return FromArgb(c.ToArgb());
        }
    }
}
