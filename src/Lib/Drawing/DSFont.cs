/*
 * Wraps a Xamarin.Forms Font for drawing code on Android. It keeps the family, attributes and size
 * as plain fields beside the wrapped Font in o1, and builds an Android Typeface in o on demand.
 * Constructors, FromO and FromHashtable all fill o1 first and then copy its values into the
 * fields, with SetOFontStyle applied last to set the attributes. Implicit conversions let a DSFont
 * stand in for a Font or a Typeface and back, and a null DSFont becomes Font.Default or a null
 * Typeface. ToHashtable and FromHashtable carry family, size and style through a DSHashtable, and
 * the UIFont properties hand out fresh system fonts by size.
 */
using System.IO;
using GALRALIX.Lib.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GALRALIX.Lib.Drawing
{
    public class DSFont : IDSHashtableSerializable
    {

        public int FontUpperCase = 0;

        /// <summary>
        /// Wrapped Font returned by the implicit Font conversion; SetOFontStyle rebuilds it from
        /// FontAttributes, so the two stay in step after a style change.
        /// </summary>
        public Xamarin.Forms.Font o1;


        /// <summary>
        /// Set only by Dispose and checked nowhere here, so a disposed font still converts and
        /// rebuilds its typeface when asked.
        /// </summary>
        public bool IsDisposed { get; protected set; } = false;

        public static string DefaultFontFamily
        {
            get
            {

                return "";
            }
        }
        /// <summary>
        /// This property and GetPrintFont just forward to their screen counterparts, so print and
        /// screen fonts come out identical.
        /// </summary>
        public static string DefaultPrintFontFamily
        {
            get
            {
                return DefaultFontFamily;
            }
        }

        public string FontFamily = "";

        public Xamarin.Forms.FontAttributes FontAttributes = Xamarin.Forms.FontAttributes.None;

        /// <summary>
        /// Builds a new font of the default family on every call; the style goes through
        /// SetOFontStyle inside the three-argument constructor.
        /// </summary>
        public static DSFont GetFont(double emSize, DSFontStyle style = DSFontStyle.Regular)
        {

            DSFont m = new DSFont(DefaultFontFamily, emSize, style);

            return m;
        }

        public static DSFont GetPrintFont(double emSize, DSFontStyle style = DSFontStyle.Regular)
        {

            return GetFont(emSize, style);
        }

        /// <summary>
        /// The default of 11 matches the fallback FromO uses for a zero size and the one
        /// FromHashtable uses when Size is absent.
        /// </summary>
        public double FontSize = 11f;

        /// <summary>
        /// Cached Android Typeface, filled by the first Typeface conversion and released and
        /// cleared by Dispose.
        /// </summary>
        public Android.Graphics.Typeface o;

        public DSFont()
        {

        }


        /// <summary>
        /// Only Bold and Italic change the attributes. Underline and Strikeout map to None like
        /// Regular, so GetOFontStyle later reads them back as Regular. A value matching none of the
        /// five leaves FontAttributes as it was. Either way o1 is rebuilt from the field, so the
        /// wrapped Font and FontAttributes agree afterwards.
        /// </summary>
        public void SetOFontStyle(DSFontStyle fs)
        {
            if (fs == DSFontStyle.Regular) this.FontAttributes = Xamarin.Forms.FontAttributes.None;
            if (fs == DSFontStyle.Bold) this.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
            if (fs == DSFontStyle.Italic) this.FontAttributes = Xamarin.Forms.FontAttributes.Italic;
            if (fs == DSFontStyle.Underline) this.FontAttributes = Xamarin.Forms.FontAttributes.None;
            if (fs == DSFontStyle.Strikeout) this.FontAttributes = Xamarin.Forms.FontAttributes.None;
            o1 = o1.WithAttributes(this.FontAttributes);
        }

        /// <summary>
        /// Reverses SetOFontStyle for single attributes only. FontAttributes is a flags enum, so a
        /// combined Bold and Italic value matches no check and yields Regular.
        /// </summary>
        public DSFontStyle GetOFontStyle()
        {
            var f = DSFontStyle.Regular;
            if (FontAttributes == Xamarin.Forms.FontAttributes.None) f = DSFontStyle.Regular;
            if (FontAttributes == Xamarin.Forms.FontAttributes.Bold) f = DSFontStyle.Bold;
            if (FontAttributes == Xamarin.Forms.FontAttributes.Italic) f = DSFontStyle.Italic;
            return f;
        }


        /// <summary>
        /// The fields are copied from the Font that OfSize returns rather than from the arguments,
        /// so they mirror o1.
        /// </summary>
        public DSFont(string familyName, double emSize)
        {
            o1 = Font.OfSize(familyName, emSize);
            FontFamily = o1.FontFamily;
            FontAttributes = o1.FontAttributes;
            FontSize = o1.FontSize;
        }

        public DSFont(string familyName, double emSize, DSFontStyle style)
        {
            o1 = Font.OfSize(familyName, emSize);
            FontFamily = o1.FontFamily;
            FontAttributes = o1.FontAttributes;
            FontSize = o1.FontSize;
            // Runs after the copy so that its attributes replace the ones just read from o1.
            SetOFontStyle(style);
        }

        /// <summary>
        /// Stores d in o1 unchanged, but puts 11 in FontSize when d has size 0. For example, a
        /// size-0 Font gives FontSize 11, yet converting back to Font still yields the size-0
        /// original.
        /// </summary>
        public static DSFont FromO(Xamarin.Forms.Font d)
        {
            DSFont g = new DSFont();
            g.o1 = d;
            g.FontFamily = d.FontFamily;
            g.FontAttributes = d.FontAttributes;
            if (d.FontSize == 0)
            {
                g.FontSize = 11f;
            }
            else
            {
                g.FontSize = d.FontSize;
            }
            
            return g;
        }

        /// <summary>
        /// Empty is null, so every comparison with Empty here is a plain null check.
        /// </summary>
        public static DSFont Empty
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gives a rough estimate with no real text metrics: each character counts as half the font
        /// size wide, and the height is one line of FontSize. For "Hello" at size 11 that is 5 ×
        /// 5.5 = 27.5 by 11. A positive width skips the estimate and returns that width with one
        /// line of height. Null or empty text gives 0 by 0.
        /// </summary>
        public DSSize MeasureString(string text, double width = 0, double pixelsPerDip = -1.0)
        {
            if (string.IsNullOrEmpty(text)) return new DSSize(0, 0);
            if (width > 0)
                return new DSSize(width, FontSize);
            return new DSSize(text.Length * (FontSize / 2f), FontSize);
        }

        /// <summary>
        /// A null DSFont becomes Font.Default, so a Font parameter never receives a missing value
        /// from this conversion.
        /// </summary>
        public static implicit operator Font(DSFont d)
        {
            if (d == null || d == Empty) return Font.Default;
            return d.o1;
        }

        public static implicit operator DSFont(Font d)
        {
            return FromO(d);
        }

        /// <summary>
        /// Releases only the typeface. o1 and the fields stay usable, and a later Typeface
        /// conversion creates a new typeface.
        /// </summary>
        public virtual void Dispose()
        {
            this.IsDisposed = true;
            if (o != null) o.Dispose();
            o = null;
        }

        /// <summary>
        /// The typeface is cached in d.o on the first conversion. Later changes to FontFamily are
        /// not picked up until Dispose clears the cache. It is created bold for a bold font and
        /// with Normal style otherwise.
        /// </summary>
        public static implicit operator Android.Graphics.Typeface(DSFont d)
        {
            if (d == null || d == Empty) return null;
            if (d.o != null) return d.o;
            Android.Graphics.TypefaceStyle style = d.FontAttributes.HasFlag(Xamarin.Forms.FontAttributes.Bold) ? Android.Graphics.TypefaceStyle.Bold : Android.Graphics.TypefaceStyle.Normal;

            // A null or empty family takes the platform default typeface in the chosen style; any
            // other name goes to Typeface.Create.
            if ((d.FontFamily == null) || (d.FontFamily == ""))
            {
                d.o = Android.Graphics.Typeface.DefaultFromStyle(style);
            }
            else
            {
                d.o = Android.Graphics.Typeface.Create(d.FontFamily, style);
            }

            return d.o;
        }

        /// <summary>
        /// Reads nothing from the typeface. A non-null one gives a new DSFont with the field
        /// defaults (size 11, no attributes), and the typeface is not kept in o.
        /// </summary>
        public static implicit operator DSFont(Android.Graphics.Typeface d)
        {
            if (d == null) return Empty;
            return new DSFont();
        }

        /// <summary>
        /// Each UIFont property builds a new DSFont from the system font of its size on every read,
        /// so changing one result does not affect later reads or other callers.
        /// </summary>
        public static DSFont UIFont5Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(5, Xamarin.Forms.FontAttributes.Bold);
            }
        }

        public static DSFont UIFont5
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(5);
            }
        }

        public static DSFont UIFont6Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(6, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont6
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(6);
            }
        }

        public static DSFont UIFont7Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(7, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont7
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(7);
            }
        }
        public static DSFont UIFont8Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(8, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont8
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(8);
            }
        }

        public static DSFont UIFont9Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(9, Xamarin.Forms.FontAttributes.Bold);
            }
        }

        public static DSFont UIFont9
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(9);
            }
        }

        public static DSFont UIFont10Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(10, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont10
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(10);
            }
        }
        public static DSFont UIFont11Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(11, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont11
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(11);
            }
        }

        public static DSFont UIFont12Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(12, Xamarin.Forms.FontAttributes.Bold);
            }
        }

        public static DSFont UIFont12
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(12);
            }
        }
        public static DSFont UIFont13Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(13, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont13
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(13);
            }
        }
        public static DSFont UIFont14Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(14, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont14
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(14);
            }
        }

        public static DSFont UIFont15Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(15, Xamarin.Forms.FontAttributes.Bold);
            }
        }

        public static DSFont UIFont15
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(15);
            }
        }
        public static DSFont UIFont16Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(16, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont16
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(16);
            }
        }
        public static DSFont UIFont17Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(17, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont17
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(17);
            }
        }
        public static DSFont UIFont19Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(19, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont19
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(19); 
            }
        }

        public static DSFont UIFont18Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(18, Xamarin.Forms.FontAttributes.Bold);
            }
        }

        public static DSFont UIFont18
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(18);
            }
        }

        public static DSFont UIFont21Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(21, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont21
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(21);
            }
        }
        public static DSFont UIFont20Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(20, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont20
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(20);
            }
        }
        public static DSFont UIFont22Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(22, Xamarin.Forms.FontAttributes.Bold);
            }
        }

        public static DSFont UIFont22
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(22);
            }
        }
        public static DSFont UIFont24Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(24, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont24
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(24);
            }
        }
        public static DSFont UIFont26Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(26, Xamarin.Forms.FontAttributes.Bold);
            }
        }

        public static DSFont UIFont26
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(26);
            }
        }

        public static DSFont UIFont30Bold
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(30, Xamarin.Forms.FontAttributes.Bold);
            }
        }
        public static DSFont UIFont30
        {
            get
            {
                return (DSFont)Xamarin.Forms.Font.SystemFontOfSize(30);
            }
        }
        /// <summary>
        /// Records the runtime type name under ClassType, so a subclass writes its own name. The
        /// three font keys are always written: a null family is stored as an empty string, the size
        /// as a double, and the style as the int of GetOFontStyle, so Underline and Strikeout are
        /// saved as Regular.
        /// </summary>
        public virtual DSHashtable ToHashtable()
        {


            DSHashtable ht = new DSHashtable();
            ht["ClassType"] = this.GetType().ToString();

            if ((this.FontFamily ?? "") != null)
            {
                ht["FontFamily"] = this.FontFamily != null ? this.FontFamily : "";
                ht["Size"] = this.FontSize;
                ht["FontStyle"] = (int)this.GetOFontStyle();
            }
            return ht;
        }

        /// <summary>
        /// Missing keys fall back to no family, size 11 and Regular. A non-empty family goes to
        /// Font.OfSize; otherwise the system font of that size is used. The fields are then copied
        /// from the new o1, and the style is applied last because SetOFontStyle works on o1, which
        /// the reassignment would otherwise overwrite. For example, an empty FontFamily, Size 14
        /// and a Bold style give the bold system font at size 14.
        /// </summary>
        public virtual void FromHashtable(IDSHashtable ht)
        {
            if (ht == null) return;
            string fontFamily = "";
            var size = 11d;
            var fontStyle = DSFontStyle.Regular;
            if (ht.ContainsKey("FontStyle"))
                fontStyle = (DSFontStyle)DSConvert.ToInt(ht["FontStyle"], 0);
            if (ht.ContainsKey("Size"))
                size = DSConvert.ToDouble(ht["Size"], 0);
            if (ht.ContainsKey("FontFamily"))
                fontFamily = ht["FontFamily"] != null ? ht["FontFamily"].ToString() : "";

            if ((fontFamily != null) && (fontFamily != ""))
            {
                this.o1 = Font.OfSize(fontFamily, size);
            }
            else
            {
                this.o1 = Font.SystemFontOfSize(size);
            }

            this.FontFamily = this.o1.FontFamily;
            this.FontAttributes = this.o1.FontAttributes;
            this.FontSize = this.o1.FontSize;

            this.SetOFontStyle(fontStyle);
        }


        /// <summary>
        /// A DSFont comes back as the same instance, not a copy, and a hashtable builds a new font;
        /// null and any other type give null.
        /// </summary>
        public static DSFont FromObject(object o)
        {
            DSFont d = null;
            if (o != null)
            {
                if (o is DSFont)
                {
                    d = (DSFont)o;
                }
                else
                if (o is IDSHashtable)
                {
                    d = new DSFont();
                    d.FromHashtable((IDSHashtable)o);
                }
            }
            return d;
        }

        /// <summary>
        /// The serial form is always the hashtable from ToHashtable, which FromObject reads back.
        /// </summary>
        public object ToSerialObject()
        {
            return ToHashtable();
        }


    }
}
