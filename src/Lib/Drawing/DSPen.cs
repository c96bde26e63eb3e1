/*
 * Describes a stroke for Android drawing, held either as a DSColor in o with a Thickness or as an
 * Android Paint in o1. When both are set, the Paint wins for color lookups. Converting a pen to
 * Paint builds a stroke-style Paint from the color once and caches it in o1. Empty is simply null,
 * so every Empty comparison is a null check. Pens round-trip through a hashtable holding
 * ClassType, a hex Color and Thickness, or through the bare color when Thickness is 1.
 */
using Android.Graphics;

namespace GALRALIX.Lib.Drawing
{
    public class DSPen : Lib.Utils.IDSHashtableSerializable
    {
        #region Variables Locales

        /// <summary>
        /// Color source used when o1 is null.
        /// </summary>
        public DSColor o;
        /// <summary>
        /// Cached or wrapped Paint. Once set, GetColor reads from it instead of o, and Dispose
        /// releases it.
        /// </summary>
        public Paint o1;
        /// <summary>
        /// Memo for IsEmptyOrTransparent. Null means not yet computed.
        /// </summary>
        private bool? isEmptyOrTransparent = null;

        public bool IsDisposed { get; protected set; } = false;
        public double Thickness = 1;

        #endregion

        #region Constructeurs

        public DSPen() { }
        /// <summary>
        /// Takes only the brush's color. Thickness keeps its default of 1.
        /// </summary>
        public DSPen(DSBrush b)
        {
            this.o = b.o;
        }
        public DSPen(DSColor c)
        {
            this.o = c;
        }
        public DSPen(DSColor c, double width)
        {
            this.o = c;
            this.Thickness = width;
        }
        public static DSPen FromO(DSColor d)
        {
            if (d == null) return Empty;
            return new DSPen()
            {
                o = d
            };
        }

        public static DSPen Empty
        {
            get { return null; }
        }
        /// <summary>
        /// Wraps the given Paint itself rather than a copy, and switches the caller's Paint to
        /// stroke style as a side effect.
        /// </summary>
        public static DSPen FromO(Paint d)
        {
            if (d == null) return Empty;
            DSPen pen = new DSPen();
            pen.o1 = d;
            d.SetStyle(Paint.Style.Stroke);
            return pen;
        }

        /// <summary>
        /// Returns an existing o1 unchanged. Otherwise it builds a stroke Paint from the color
        /// only, since Thickness is not copied to it, and stores it in o1 so later conversions
        /// reuse the same instance.
        /// </summary>
        public static implicit operator Paint(DSPen d)
        {
            if (d == null || d == Empty) return null;
            if (d.o1 != null) return d.o1;
            if (d.GetColor() == null) return null;
            Paint pen = new Paint();
            pen.Color = (Android.Graphics.Color)d.GetColor();
            pen.SetStyle(Paint.Style.Stroke);
            d.o1 = pen;
            return d.o1;
        }
        public static implicit operator DSPen(Paint d)
        {
            if (d == null) return Empty;
            return DSPen.FromO(d);
        }

        /// <summary>
        /// Anything that is not a Paint yields DSColor.Empty.
        /// </summary>
        public virtual DSColor GetColor(object o)
        {
            if (o == null || !(o is Paint)) return DSColor.Empty;
            return (DSColor)((Paint)o).Color;
        }

        /// <summary>
        /// Priority is the Paint's color, then o, then Transparent when no color was ever set.
        /// </summary>
        public virtual DSColor GetColor()
        {
            if (o1 != null) return this.GetColor((object)o1);
            if (o == null || o == null) return DSColor.Transparent;
            return o;
        }


        #endregion

        #region misc fonctions

        /// <summary>
        /// The cached Paint is disposed here as well, including one passed in through FromO(Paint)
        /// or the Paint conversion. Any other holder of that Paint therefore sees it disposed.
        /// </summary>
        public virtual void Dispose()
        {
            IsDisposed = true;
            o = null;
            if (o1 != null) o1.Dispose();
            o1 = null;
        }


        public double GetThickness()
        {
            return Thickness;
        }
        /// <summary>
        /// The first answer is stored in isEmptyOrTransparent and returned on every later call. A
        /// pen counts as empty when its Thickness is 0 or less, or when its color is null or has
        /// alpha 0.
        /// </summary>
        public virtual bool IsEmptyOrTransparent()
        {
            if (isEmptyOrTransparent.HasValue) return isEmptyOrTransparent == true;
            var pen = this;
            if (pen == null || pen == DSPen.Empty || pen.GetThickness() <= 0 || isEmptyOrTransparent==true)
            {
                isEmptyOrTransparent = true;
                return true;
            }
            DSColor c = pen.GetColor();
            if (c == null || c.A == 0)
            {
                isEmptyOrTransparent = true;
                return true;
            }
            isEmptyOrTransparent = false;
            return false;
        }

        #endregion

        #region Conversions

        public static implicit operator DSColor(DSPen d)
        {
            if (d == null || d == DSPen.Empty) return null;
            return d.GetColor();
        }
        public static implicit operator DSPen(DSColor d)
        {
            if (d == null) return DSPen.Empty;
            return DSPen.GatPen(d);
        }

        #endregion

        #region Constructeurs statique

        /// <summary>
        /// A null color yields a null pen, which is the same as Empty.
        /// </summary>
        public static DSPen GatPen(DSColor c, double width = 1)
        {
            if (c == null) return null;
            return new DSPen(c, width);
        }
        public static DSPen GatPen(DSBrush b)
        {
            if (b == null) return null;
            return new DSPen(b);
        }

        #endregion

        #region Variable static

        /// <summary>
        /// Each of these properties builds a new DSPen on every read, so changing one returned pen
        /// does not affect later reads.
        /// </summary>
        public static DSPen Black
        {
            get
            {
                return GatPen(DSColor.Black);
            }
        }
        public static DSPen DarkBlue
        {
            get
            {
                return GatPen(DSColor.DarkBlue);
            }
        }
        public static DSPen DarkGray
        {
            get
            {
                return GatPen(DSColor.DarkGray);
            }
        }
        public static DSPen White
        {
            get
            {
                return GatPen(DSColor.White);
            }
        }
        public static DSPen LightGray
        {
            get
            {
                return GatPen(DSColor.LightGray);
            }
        }
        public static DSPen DarkGreen
        {
            get
            {
                return GatPen(DSColor.DarkGreen);
            }
        }
        public static DSPen DarkRed
        {
            get
            {
                return GatPen(DSColor.DarkRed);
            }
        }
        public static DSPen Red
        {
            get
            {
                return GatPen(DSColor.Red);
            }
        }
        public static DSPen Green
        {
            get
            {
                return GatPen(DSColor.Green);
            }
        }
        public static DSPen Blue
        {
            get
            {
                return GatPen(DSColor.Blue);
            }
        }
        public static DSPen Purple
        {
            get
            {
                return GatPen(DSColor.Purple);
            }
        }
        public static DSPen Gray
        {
            get
            {
                return GatPen(DSColor.Gray);
            }
        }

        #endregion

        #region IDSHashable Member
        /// <summary>
        /// Type checks run in order: pen, Paint, DSColor, hashtable, then string. A string is
        /// parsed as a hex color, and an empty string or any other type yields null.
        /// </summary>
        public static DSPen FromObject(object o)
        {
            DSPen p = null;
            if (o != null)
            {
                if (o is DSPen) p = (DSPen)o;
                else if (o is Paint) p = FromO((Paint)o); 
                else if (o is DSColor) p = GatPen((DSColor)o);
                else if (o is GALRALIX.Lib.Utils.IDSHashtable) { p = new DSPen(); p.FromHashtable((GALRALIX.Lib.Utils.IDSHashtable)o); }
                else if (o is string)
                {
                    string s = o?.ToString() ?? "";
                    if (s != "") p = DSPen.GatPen(DSColor.GetColorFromHexa(o?.ToString() ?? ""));
                }
            }
            return p;
        }
        public virtual GALRALIX.Lib.Utils.DSHashtable ToHashtable()
        {
            GALRALIX.Lib.Utils.DSHashtable ht = new Lib.Utils.DSHashtable();
            ht["ClassType"] = this.GetType().ToString();
            if (GetColor() != null) ht["Color"] = DSColor.GetHexaFromColor(GetColor());
            ht["Thickness"] = GetThickness();
            return ht;
        }
        /// <summary>
        /// Thickness defaults to 1 when the key is absent, and becomes 0 when the value cannot be
        /// converted. Both o and Thickness are assigned only when a Color key exists. For example,
        /// {Thickness:"x", Color:...} gives Thickness 0, so IsEmptyOrTransparent reports true.
        /// </summary>
        public virtual void FromHashtable(GALRALIX.Lib.Utils.IDSHashtable ht)
        {
            if (ht == null) return;
            double y = 1;
            if (ht.ContainsKey("Thickness")) y = GALRALIX.Lib.Utils.DSConvert.ToDouble(ht["Thickness"], 0d);
            if (ht.ContainsKey("Color"))
            {
                var p = DSColor.FromObject(ht["Color"]);
                this.o = p;
                this.Thickness = y;
            }
        }

        /// <summary>
        /// At Thickness 1 only the color is emitted, which FromObject reads back as a DSColor to
        /// make a width-1 pen. Thickness 2.5 instead emits the full hashtable.
        /// </summary>
        public object ToSerialObject()
        {
            if (GetThickness() == 1) return this.GetColor().ToSerialObject();
            return ToHashtable();
        }

        /// <summary>
        /// For example, Thickness 2 gives "Thickness=2;" followed by the color's own string form.
        /// </summary>
        public override string ToString()
        {
            return "Thickness=" + GetThickness() + ";" + GetColor();
        }
        #endregion
    }
}
