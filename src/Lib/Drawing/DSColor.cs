/*
 * Stores a colour as one packed ARGB int plus an empty flag, so Empty stays distinct from a
 * transparent colour whose bits are the same. Every non-empty colour is built through FromArgb:
 * hex and name parsing, FromObject, the toolkit conversion and the named properties all end there.
 * Values are read back through the A, R, G and B shifts or ToArgb. Text round-trips as "#AARRGGBB"
 * through GetHexaFromColor and GetColorFromHexa, with Empty written as "" and read back from "".
 * Instances never change, and each named colour except Empty builds a new instance on every read.
 */
using System;
using System.Globalization;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Drawing
{
    /// <summary>
    /// An ARGB colour, compared by value, converted to and from the toolkit colour and an ARGB int,
    /// and saved as "#AARRGGBB" text. Empty is a colour of its own, distinct from Transparent.
    /// </summary>
    public partial class DSColor
    {
        /// <summary>
        /// Packed as alpha&lt;&lt;24 | red&lt;&lt;16 | green&lt;&lt;8 | blue, so an alpha of 128 or
        /// more makes the int negative: opaque red, 0xFFFF0000, is -65536.
        /// </summary>
        private readonly int argb;
        /// <summary>
        /// Set only on the Empty instance, which keeps Empty apart from FromArgb(0) although both
        /// hold 0.
        /// </summary>
        private readonly bool isEmpty;

        private DSColor(int argb, bool isEmpty)
        {
            this.argb = argb;
            this.isEmpty = isEmpty;
        }

        /// <summary>
        /// The value is shifted and then masked with 0xFF, so the sign of a negative argb never
        /// reaches the byte: for -65536, A and R are both 255.
        /// </summary>
        public byte A { get { return (byte)((argb >> 24) & 0xFF); } }
        public byte R { get { return (byte)((argb >> 16) & 0xFF); } }
        public byte G { get { return (byte)((argb >> 8) & 0xFF); } }
        public byte B { get { return (byte)(argb & 0xFF); } }

        public bool IsEmpty { get { return isEmpty; } }

        /// <summary>
        /// Empty also gives 0 here, the same as FromArgb(0), so test IsEmpty first when the two
        /// must be told apart.
        /// </summary>
        public int ToArgb()
        {
            return argb;
        }

        #region Create

        public static DSColor FromArgb(int argb)
        {
            return new DSColor(argb, false);
        }

        public static DSColor FromArgb(int r, int g, int b)
        {
            return FromArgb(255, r, g, b);
        }

        /// <summary>
        /// Components outside 0..255 are clipped to that range.
        /// </summary>
        public static DSColor FromArgb(int a, int r, int g, int b)
        {
            // For example, (300, -5, 128, 16) clips to 255, 0, 128, 16 and packs to 0xFF008010.
            return new DSColor((Clip(a) << 24) | (Clip(r) << 16) | (Clip(g) << 8) | Clip(b), false);
        }

        private static int Clip(int v)
        {
            if (v < 0) return 0;
            if (v > 255) return 255;
            return v;
        }

        /// <summary>
        /// Reads "#RGB", "#RRGGBB" or "#AARRGGBB" (the '#' may be left out) or a colour name such
        /// as "Red". Text that is none of these gives Empty.
        /// </summary>
        public static DSColor GetColorFromHexa(string s)
        {
            if (s == null) return Empty;
            s = s.Trim();
            if (s == "") return Empty;
            // The '#' is stripped only for the hex test; the name lookup below gets s with it, so
            // "#Red" is not found and gives Empty.
            string h = s[0] == '#' ? s.Substring(1) : s;
            int v;
            // HexNumber takes eight digits as the raw 32 bits, so "FF0000FF" parses to a negative
            // int rather than failing. Digit counts other than 3, 6 or 8 fall through to the name
            // lookup.
            if (int.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
            {
                if (h.Length == 3)
                {
                    // Multiplying a digit by 17 doubles it, so "#F80" gives 255, 136, 0, which is
                    // 0xFFFF8800.
                    int r = (v >> 8) & 0xF, g = (v >> 4) & 0xF, b = v & 0xF;
                    return FromArgb(r * 17, g * 17, b * 17);
                }
                // Alpha is forced to FF, so "#102030" gives 0xFF102030.
                if (h.Length == 6) return FromArgb(unchecked((int)0xFF000000) | v);
                if (h.Length == 8) return FromArgb(v);
            }
            System.Drawing.Color c = System.Drawing.Color.FromName(s);
            if (c.IsKnownColor) return FromArgb(c.ToArgb());
            return Empty;
        }

        /// <summary>
        /// "#AARRGGBB"; a null or Empty colour gives "".
        /// </summary>
        public static string GetHexaFromColor(DSColor c)
        {
            // Null and Empty both give "", which GetColorFromHexa reads back as Empty.
            if ((object)c == null || c.IsEmpty) return "";
            return "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Takes a DSColor, a toolkit colour, an ARGB number or colour text; anything else gives Empty.
        /// </summary>
        public static DSColor FromObject(object o)
        {
            if (o == null) return Empty;
            if (o is DSColor) return (DSColor)o;
            // Goes through the implicit toolkit conversion below, so the toolkit's Default becomes
            // Empty.
            if (o is Xamarin.Forms.Color) return (DSColor)(Xamarin.Forms.Color)o;
            if (o is int) return FromArgb((int)o);
            // Only the low 32 bits are kept, so a long outside the int range wraps.
            if (o is long || o is uint) return FromArgb(unchecked((int)Convert.ToInt64(o)));
            // Any other type is read as text, so a boxed short 255 becomes "255" and is parsed as
            // "#255", giving 34, 85, 85.
            return GetColorFromHexa(o.ToString());
        }

        public object ToSerialObject()
        {
            return GetHexaFromColor(this);
        }

        #endregion

        #region Conversions

        public Xamarin.Forms.Color ToXFColor()
        {
            // Empty maps to the toolkit's Default, not to a transparent colour.
            if (isEmpty) return Xamarin.Forms.Color.Default;
            return Xamarin.Forms.Color.FromRgba((int)R, (int)G, (int)B, (int)A);
        }

        public static implicit operator Xamarin.Forms.Color(DSColor d)
        {
            if ((object)d == null) return Xamarin.Forms.Color.Default;
            return d.ToXFColor();
        }

        /// <summary>
        /// The toolkit's Default colour (all components -1) becomes Empty.
        /// </summary>
        public static implicit operator DSColor(Xamarin.Forms.Color c)
        {
            // Default's -1 components would scale and clip to 0 and give transparent black, so it
            // is tested first.
            if (c.IsDefault) return Empty;
            // Each toolkit component is a double from 0 to 1, scaled by 255 and rounded: 0.5 gives
            // 127.5, which rounds to 128.
            return FromArgb((int)Math.Round(c.A * 255), (int)Math.Round(c.R * 255), (int)Math.Round(c.G * 255), (int)Math.Round(c.B * 255));
        }

        public static explicit operator int(DSColor d)
        {
            if ((object)d == null) return 0;
            return d.argb;
        }

        #endregion

        #region Standard operators

        public static bool operator ==(DSColor d, DSColor d1)
        {
            return Equals(d, d1);
        }

        public static bool operator !=(DSColor d, DSColor d1)
        {
            return !Equals(d, d1);
        }

        public static bool Equals(DSColor d, DSColor d1)
        {
            // Two nulls are equal; a null and a non-null never are.
            if ((object)d == null || (object)d1 == null) return (object)d == (object)d1;
            // The flag takes part in the test, so Empty and FromArgb(0) are unequal although their
            // packed values match.
            return d.argb == d1.argb && d.isEmpty == d1.isEmpty;
        }

        public override bool Equals(object o)
        {
            return Equals(this, o as DSColor);
        }

        public override int GetHashCode()
        {
            return argb;
        }

        public override string ToString()
        {
            // Empty is shown as a word here, while GetHexaFromColor gives "" for it.
            if (isEmpty) return "Empty";
            return GetHexaFromColor(this);
        }

        #endregion

        #region Named colours

        private static DSColor Known(System.Drawing.KnownColor k)
        {
            // Each read builds a new instance, so compare named colours with ==, never by
            // reference.
            return FromArgb(System.Drawing.Color.FromKnownColor(k).ToArgb());
        }

        /// <summary>
        /// Created once; it is the only instance with the empty flag set.
        /// </summary>
        public static DSColor Empty { get; } = new DSColor(0, true);
        /// <summary>
        /// This is white with alpha 0, so it differs from both Empty and FromArgb(0).
        /// </summary>
        public static DSColor Transparent { get { return FromArgb(0x00FFFFFF); } }
        public static DSColor White { get { return Known(System.Drawing.KnownColor.White); } }
        public static DSColor Black { get { return Known(System.Drawing.KnownColor.Black); } }
        public static DSColor Red { get { return Known(System.Drawing.KnownColor.Red); } }
        public static DSColor Green { get { return Known(System.Drawing.KnownColor.Green); } }
        public static DSColor Blue { get { return Known(System.Drawing.KnownColor.Blue); } }
        public static DSColor Yellow { get { return Known(System.Drawing.KnownColor.Yellow); } }
        public static DSColor Cyan { get { return Known(System.Drawing.KnownColor.Cyan); } }
        public static DSColor Gray { get { return Known(System.Drawing.KnownColor.Gray); } }
        public static DSColor LightGray { get { return Known(System.Drawing.KnownColor.LightGray); } }
        /// <summary>
        /// A grey lighter than LightGray, for backgrounds.
        /// </summary>
        public static DSColor LightGray2 { get { return FromArgb(240, 240, 240); } }
        public static DSColor DarkGray { get { return Known(System.Drawing.KnownColor.DarkGray); } }
        public static DSColor DarkBlue { get { return Known(System.Drawing.KnownColor.DarkBlue); } }
        public static DSColor DarkGreen { get { return Known(System.Drawing.KnownColor.DarkGreen); } }
        public static DSColor DarkRed { get { return Known(System.Drawing.KnownColor.DarkRed); } }
        public static DSColor DarkCyan { get { return Known(System.Drawing.KnownColor.DarkCyan); } }
        public static DSColor DarkMagenta { get { return Known(System.Drawing.KnownColor.DarkMagenta); } }
        public static DSColor DarkOrange { get { return Known(System.Drawing.KnownColor.DarkOrange); } }
        public static DSColor DarkGoldenrod { get { return Known(System.Drawing.KnownColor.DarkGoldenrod); } }
        public static DSColor DarkSeaGreen { get { return Known(System.Drawing.KnownColor.DarkSeaGreen); } }
        public static DSColor BlueViolet { get { return Known(System.Drawing.KnownColor.BlueViolet); } }
        public static DSColor Brown { get { return Known(System.Drawing.KnownColor.Brown); } }
        public static DSColor Gold { get { return Known(System.Drawing.KnownColor.Gold); } }
        public static DSColor HotPink { get { return Known(System.Drawing.KnownColor.HotPink); } }
        public static DSColor LightGreen { get { return Known(System.Drawing.KnownColor.LightGreen); } }
        public static DSColor LightSkyBlue { get { return Known(System.Drawing.KnownColor.LightSkyBlue); } }
        public static DSColor MediumAquamarine { get { return Known(System.Drawing.KnownColor.MediumAquamarine); } }
        public static DSColor Orange { get { return Known(System.Drawing.KnownColor.Orange); } }
        public static DSColor OrangeRed { get { return Known(System.Drawing.KnownColor.OrangeRed); } }
        public static DSColor Purple { get { return Known(System.Drawing.KnownColor.Purple); } }
        public static DSColor SkyBlue { get { return Known(System.Drawing.KnownColor.SkyBlue); } }
        public static DSColor Violet { get { return Known(System.Drawing.KnownColor.Violet); } }

        #endregion
    }

    /// <summary>
    /// Lets XAML give a DSColor as "#AARRGGBB", "#RRGGBB" or a colour name.
    /// </summary>
    public class DSColorConverter : Xamarin.Forms.TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            // Text that is neither hex nor a colour name gives Empty; nothing is thrown.
            return DSColor.GetColorFromHexa(value);
        }
    }
}
