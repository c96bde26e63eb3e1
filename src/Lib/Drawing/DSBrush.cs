using GALRALIX.Lib.Utils;
#if NATIVEDROID
using D = Android.Graphics;
#else
using D = System.Object;
#endif

namespace GALRALIX.Lib.Drawing
{
    /// <summary>
    /// Defines objects used to fill the interior of graphical shapes such as rectangles, ellipses, pies, polygons, and paths.
    /// </summary>
    public class DSBrush : IDSHashtableSerializable
    {

        public object ToSerialObject()
        {
            if (this is DSSolidBrush)
            {
                return ((DSSolidBrush)this).GetColor().ToSerialObject();
            }
            return ToHashtable();
        }

        /// <summary>
        /// This property is used to dispose the instance of this object and free resource. Accessing an disposed instance of this object might result in a exception
        /// </summary>
        public bool IsDisposed { get; protected set; }

        /// <summary>
        /// The color of the brush
        /// </summary>
        public DSColor o;

#if NATIVEDROID
        /// <summary>
        /// The Android brush
        /// </summary>
        public Android.Graphics.Paint o1 = null;
#endif

        /// <summary>
        /// Constructor
        /// </summary>
        public DSBrush() { }

        /// <summary>
        /// Gets a new Brush from a Color object
        /// </summary>
        public static DSBrush FromO(DSColor d)
        {
            if (d == null) { return Empty; }
            return new DSSolidBrush(d);
        }

        /// <summary>
        /// Disposes the current bursh, free resource and make it enavailable
        /// </summary>
        public virtual void Dispose()
        {
            IsDisposed = true;
            o = null;
#if NATIVEDROID
            if (o1 != null)
            {
                o1.Dispose();
            }
            o1 = null;
#endif

        }

        /// <summary>
        /// Gets an empty brush that will not draw anything
        /// </summary>
        public static DSBrush Empty { get { return null; } }

        /// <summary>
        /// Gets an DSColor from a brush
        /// </summary>
        public static implicit operator DSColor(DSBrush d)
        {
            if (d == null || d == Empty) { return null; }
            return d.GetColor();
        }

        /// <summary>
        /// Gets a DSBrush from DSColor (to allow use with with method based on brush but that needs color only
        /// </summary>
        public static implicit operator DSBrush(DSColor d)
        {
            if (d == null) { return Empty; }
            return FromO(d);
        }

#if NATIVEDROID
        /// <summary>
        /// Gets a new Brush from an Android paint object
        /// </summary>
        public static DSBrush FromO(D.Paint d)
        {
            if (d == null) { return Empty; }
            DSBrush d1 = new DSBrush();
            d1.o1 = d;
            d.SetStyle(D.Paint.Style.Fill);
            return d1;
        }

        /// <summary>
        /// Gets an Android paint object from a Brush object
        /// </summary>
        public static implicit operator D.Paint(DSBrush d)
        {
            if (d == null || d == Empty) { return null; }
            if (d.o1 != null) { return d.o1; }
            if (d.GetColor() == null) { return null; }
            D.Paint p = new D.Paint();
            p.Color = d.GetColor();
            p.SetStyle(D.Paint.Style.Fill);
            d.o1 = p;
            return p;
        }

        /// <summary>
        /// Gets a Brush from an Android paint object
        /// </summary>
        public static implicit operator DSBrush(D.Paint d)
        {
            if (d == null) { return Empty; }
            return FromO(d);
        }
#endif
        /// <summary>
        /// Gets the color of the brush.
        /// </summary>
        public virtual DSColor GetColor(object o)
        {
#if NATIVEDROID
            if (o == null || !(o is D.Paint)) { return DSColor.Empty; }
            return(DSColor)((D.Paint)o).Color;
#else
            return DSColor.Empty;
#endif
        }

        /// <summary>
        /// Gets the color of the brush.
        /// </summary>
        public virtual DSColor GetColor()
        {
#if NATIVEDROID
            if (o1 != null) { return GetColor(o1); }
#endif
            if (o == null || o == null) { return DSColor.Empty; }
            return o;
        }

        /// <summary>
        /// Repesent if this brush is empty or transparent (with no alpha)
        /// </summary>
        public virtual bool IsEmptyOrTransparent()
        {
            DSBrush b = (DSBrush)this;
            if (b == null || b == Empty)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Gets a new brush with solid color from a color
        /// </summary>
        public static DSSolidBrush GatBrush(DSColor c)
        {
            if (c == null) { return null; }
            return new DSSolidBrush(c);
        }




        /// <summary>
        /// Gets a black brush
        /// </summary>
        public static DSBrush Black { get { return DSBrush.GatBrush(DSColor.Black); } }

        /// <summary>
        /// Gets a Dark Blue brush
        /// </summary>
        public static DSBrush DarkBlue { get { return DSBrush.GatBrush(DSColor.DarkBlue); } }

        /// <summary>
        /// Gets a Blue brush
        /// </summary>
        public static DSBrush Blue { get { return DSBrush.GatBrush(DSColor.Blue); } }

        /// <summary>
        /// Gets a Red brush
        /// </summary>
        public static DSBrush DarkRed { get { return DSBrush.GatBrush(DSColor.DarkRed); } }

        /// <summary>
        /// Gets a Red brush
        /// </summary>
        public static DSBrush Red { get { return DSBrush.GatBrush(DSColor.Red); } }

        /// <summary>
        /// Gets a Green brush
        /// </summary>
        public static DSBrush DarkGreen { get { return DSBrush.GatBrush(DSColor.DarkGreen); } }

        /// <summary>
        /// Gets a Green brush
        /// </summary>
        public static DSBrush Green { get { return DSBrush.GatBrush(DSColor.Green); } }

        /// <summary>
        /// Gets a Gray brush
        /// </summary>
        public static DSBrush DarkGray { get { return DSBrush.GatBrush(DSColor.DarkGray); } }

        /// <summary>
        /// Gets a Gray brush
        /// </summary>
        public static DSBrush Gray { get { return DSBrush.GatBrush(DSColor.Gray); } }

        /// <summary>
        /// Gets a Gray brush
        /// </summary>
        public static DSBrush LightGray { get { return DSBrush.GatBrush(DSColor.LightGray); } }

        /// <summary>
        /// Gets a light Gray brush
        /// </summary>
        public static DSBrush LightGray2 { get { return DSBrush.GatBrush(DSColor.LightGray2); } }

        /// <summary>
        /// Gets a purple brush
        /// </summary>
        public static DSBrush Purple { get { return DSBrush.GatBrush(DSColor.Purple); } }

        /// <summary>
        /// Gets a Cyan brush
        /// </summary>
        public static DSBrush Cyan { get { return DSBrush.GatBrush(DSColor.Cyan); } }

        /// <summary>
        /// Gets a Dard Cyan brush
        /// </summary>
        public static DSBrush DarkCyan { get { return DSBrush.GatBrush(DSColor.DarkCyan); } }

        /// <summary>
        /// Gets a White brush
        /// </summary>
        public static DSBrush White { get { return DSBrush.GatBrush(DSColor.White); } }

        /// <summary>
        /// Gets a Transparent brush
        /// </summary>
        public static DSBrush Transparent { get { return DSBrush.GatBrush(DSColor.Transparent); } }






        /// <summary>
        /// Gets a brush from any object that could be used to instenciate one
        /// </summary>
        public static DSBrush FromObject(object o)
        {
            DSBrush b = null;
            if (o != null)
            {
                if (o is DSBrush)
                {
                    b = (DSBrush)o;
                }
#if NATIVEDROID
                else if (o is D.Paint)
                {
                    b = DSBrush.FromO((D.Paint)o);
                }
#endif
                else if (o is DSColor)
                {
                    b = DSBrush.GatBrush((DSColor)o);
                }
                else if (o is IDSHashtable)
                {
                    b = DSBrush.GatBrush(DSColor.Transparent);
                    b.FromHashtable((IDSHashtable)o);
                }
                else if (o is string)
                {
                    if (o + "" != "")
                    {
                        b = DSBrush.GatBrush(DSColor.GetColorFromHexa(o + ""));
                    }
                }
            }
            return b;
        }

        public virtual DSHashtable ToHashtable()
        {
            return new DSHashtable() { { "ClassType", this.GetType().ToString() } };
        }

        public virtual void FromHashtable(IDSHashtable ht)
        {
        }
        public override string ToString()
        {
            if (this is DSSolidBrush)
            {
                return ((DSSolidBrush)this).GetColor()?.ToString() ?? "";
            }
            return base.ToString();
        }
    }

    /// <summary>
    /// This class represent a Brush
    /// </summary>
    public class DSSolidBrush : DSBrush
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DSSolidBrush()
            : base()
        {
        }

        /// <summary>
        /// Brush constructor with color
        /// </summary>
        /// <param name="color">Color</param>
        public DSSolidBrush(DSColor color)
            : base()
        {
            o = color;
        }

        public override DSColor GetColor()
        {
            if (o == null || o == null) { return DSColor.Empty; }
            return o;
        }


        private bool? isEmptyOrTransparent;

        public override bool IsEmptyOrTransparent()
        {
            if (isEmptyOrTransparent != null) { return (bool)isEmptyOrTransparent; }
            DSSolidBrush b = (DSSolidBrush)this;
            if (b == null || b == DSBrush.Empty || isEmptyOrTransparent == true)
            {
                isEmptyOrTransparent = true;
                return true;
            }
            DSColor c = b.GetColor();
            if (c == null || c.A == 0)
            {
                isEmptyOrTransparent = true;
                return true;
            }
            isEmptyOrTransparent = false;
            return false;
        }

        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            ht["ClassType"] = this.GetType().ToString();
            if (GetColor() != null)
            {
                ht["Color"] = DSColor.GetHexaFromColor(GetColor());
            }
            return ht;
        }

        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null) { return; }
            if (ht.ContainsKey("Color"))
            {
                DSColor c = DSColor.FromObject(ht["Color"]);
                this.o = c;
            }
        }
    }
}
