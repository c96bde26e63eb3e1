/*
 * Holds sizes, rectangles and edge thicknesses as mutable double fields and converts them to and
 * from Android graphics rectangles and Xamarin.Forms structs through implicit operators.
 * Conversions out of these classes turn null or an all-zero value into the target's zero value,
 * and conversions in turn null into the class's Empty. Z and Deep are dropped when the target has
 * no third axis. Equality compares every field exactly, and IsEmpty treats null as empty. Each
 * class writes itself to a DSHashtable or a ';'-joined string, and its static FromObject reads
 * either form back or returns the same instance when given one.
 */
using GALRALIX.Lib.Utils;

using System;
using System.Drawing;

using Android.Graphics;

namespace GALRALIX.Lib.Drawing
{
    /// <summary>
    /// Three extents where Deep is the third axis; two-dimensional sizes keep Deep at zero, and
    /// both serializers omit it in that case.
    /// </summary>
    public class DSSize : IDSHashtableSerializable
    {

        public double Width;
        public double Height;
        public double Deep;

        public DSSize(double w, double h) {
            Width = w;
            Height = h;
            Deep = 0;
        }

        public DSSize(double w, double h, double d) {
            Width = w;
            Height = h;
            Deep = d;
        }

        /// <summary>
        /// Deep is not assigned here and keeps the double default of zero, so a size made this way
        /// equals Empty.
        /// </summary>
        public DSSize() {
            Width = 0;
            Height = 0;
        }

        #region Operators
        
        /// <summary>
        /// Returns a new instance on each read, so a caller may change the result without affecting
        /// any other user of Empty.
        /// </summary>
        public static DSSize Empty
        {
            get { return new DSSize(0, 0); }
        }

        /// <summary>
        /// Copies only Width and Height, because the Xamarin.Forms size has no third axis.
        /// </summary>
        private DSSize(Xamarin.Forms.Size o1) {
            Width = o1.Width;
            Height = o1.Height;
            Deep = 0;
        }
        /// <summary>
        /// A zero Xamarin.Forms size maps to Empty; any other value becomes a new instance with
        /// Deep zero.
        /// </summary>
        public static DSSize FromO(Xamarin.Forms.Size d) {
            if (d == null)
                return Empty;
            if (d == DSSize.GetXEmpty())
                return Empty;
            return new DSSize(d);
        }
        /// <summary>
        /// Null or an all-zero size, Deep included, becomes Size.Zero; otherwise Deep is dropped,
        /// so (3, 4, 5) converts to a size of 3 by 4.
        /// </summary>
        public static implicit operator Xamarin.Forms.Size(DSSize d) {
            if (d == null)
                return GetXEmpty();
            if (IsEmpty(d))
                return GetXEmpty();
            return new Xamarin.Forms.Size(d.Width, d.Height);
        }
        /// <summary>
        /// Repeats the zero test and then delegates to FromO, which gives the same result for the
        /// same input.
        /// </summary>
        public static implicit operator DSSize(Xamarin.Forms.Size d) {
            if (d == null)
                return Empty;
            if (d == DSSize.GetXEmpty())
                return Empty;
            return DSSize.FromO(d);
        }
        private static Xamarin.Forms.Size GetXEmpty() {
            return Xamarin.Forms.Size.Zero;
        }
        #endregion

        #region Standard operators
        /// <summary>
        /// Casting to object makes the null tests compare references instead of calling this
        /// operator again recursively; after that, all three fields must match exactly.
        /// </summary>
        public static Boolean operator ==(DSSize d, DSSize d1) {
            if ((object)d == null && (object)d1 == null) return true;
            if ((object)d == null && (object)d1 != null) return false;
            if ((object)d != null && (object)d1 == null) return false;
            if (d.Width == d1.Width && d.Height == d1.Height && d.Deep == d1.Deep) return true;
            return false;
        }
        /// <summary>
        /// Object.Equals returns true for the same reference, false when one side is null, and
        /// otherwise calls the Equals override, so the result is the negation of ==.
        /// </summary>
        public static Boolean operator !=(DSSize d, DSSize d1) {
            return !Object.Equals(d, d1);
        }
        /// <summary>
        /// Matches only DSSize instances, or derived ones, with identical Width, Height and Deep;
        /// exact double comparison means 1 and 1.0000001 differ.
        /// </summary>
        public override Boolean Equals(Object d) {
            if (d == null) return false;
            if (!(d is DSSize)) return false;
            if (((DSSize)d).Width == Width && ((DSSize)d).Height == Height && ((DSSize)d).Deep == Deep)
                return true;
            return false;
        }
        /// <summary>
        /// The null tests here go through the == operator above, which handles null by reference.
        /// </summary>
        public static Boolean Equals(DSSize d, DSSize d1) {
            if (d == null && d1 == null) return true;
            if (d == null && d1 != null) return false;
            if (d != null && d1 == null) return false;
            if (d.Width == d1.Width && d.Height == d1.Height && d.Deep == d1.Deep) return true;
            return false;
        }
        #endregion Standard operators

        #region Operations

        /// <summary>
        /// Null counts as empty, and a size with a nonzero Deep is not empty even when Width and
        /// Height are zero.
        /// </summary>
        public static Boolean IsEmpty(DSSize d) {
            if (d == null) return true;
            if (d.Width == 0 && d.Height == 0 && d.Deep == 0) return true;
            return false;
        }

        #endregion Operations

        #region Interface Methods

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// ClassType holds the runtime type name and FromHashtable does not read it; Deep is
        /// written only when nonzero, and reading a table without it leaves Deep as it was.
        /// </summary>
        public DSHashtable ToHashtable() {
            DSHashtable ht = new DSHashtable();
            ht["ClassType"] = this.GetType().ToString();

            ht["Width"] = Width;
            ht["Height"] = Height;
            if (Deep != 0)
                ht["Deep"] = Deep;

            return ht;
        }

        /// <summary>
        /// Each field changes only when its key is present, so a partial table updates just those
        /// fields of an existing size.
        /// </summary>
        public void FromHashtable(IDSHashtable ht) {
            if (ht == null) return;

            if(ht.ContainsKey("Width")) this.Width = DSConvert.ToDouble(ht["Width"], 0);
            if(ht.ContainsKey("Height")) this.Height = DSConvert.ToDouble(ht["Height"], 0);
            if (ht.ContainsKey("Deep")) this.Deep = DSConvert.ToDouble(ht["Deep"], 0);
        }

        /// <summary>
        /// A DSSize argument is returned as the same reference, not a copy; a hashtable or a
        /// non-empty string builds a new size; null, an empty string and any other type give a zero
        /// size.
        /// </summary>
        public static DSSize FromObject(object o) {
            DSSize Result = new DSSize();

            if (o != null) {
                if (o is DSSize)
                    Result = (DSSize)o;

                else if (o is IDSHashtable) {
                    Result = new DSSize();
                    Result.FromHashtable((IDSHashtable)o);
                }

                else if (o is string) {
                    if ((o?.ToString() ?? "") != "") {
                        // ';' separates values, or ',' when no ';' is present, in the order Width, Height, Deep.
                        // With ';' a ',' is a decimal comma. Example: "30;40,5" gives Width 30, Height 40.5 and Deep 0.
                        string[] ss = (o?.ToString() ?? "").Contains(";") ? (o?.ToString() ?? "").Replace(",", ".").Split(';') : (o?.ToString() ?? "").Split(',');
                        Result = new DSSize();
                        if (ss != null && ss.Length >= 1) Result.Width = DSConvert.ToDouble(ss[0], 0);
                        if (ss != null && ss.Length >= 2) Result.Height = DSConvert.ToDouble(ss[1], 0);
                        if (ss != null && ss.Length >= 3) Result.Deep = DSConvert.ToDouble(ss[2], 0);
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Writes Width;Height and appends ;Deep only when Deep is nonzero, in the order FromObject
        /// reads. Example: width 30, height 40 and deep 0 give "30;40".
        /// </summary>
        public object ToSerialObject() {
            string res = Width.ToString() + ";" + Height.ToString();
            if (Deep != 0)
                res += ";" + Deep.ToString();
            return res;
        }

        /// <summary>
        /// Labels each value with its field name, unlike ToSerialObject, and also omits Deep when
        /// it is zero.
        /// </summary>
        public override string ToString() {
            string res = "Width=" + Width.ToString() + ";Height=" + Height.ToString();
            if (Deep != 0)
                res += ";Deep=" + Deep.ToString();
            return res;
        }
        #endregion
    }

    /// <summary>
    /// Box with origin X, Y, Z and extents Width, Height, Deep; the four-argument constructor and
    /// the Android and Xamarin.Forms conversions leave Z and Deep at zero.
    /// </summary>
    public class DSRectangle : IDSHashtableSerializable
    {
        public double X;
        public double Y;
        public double Z;
        public double Height;
        public double Width;
        public double Deep;

        public DSRectangle(double x, double y, double w, double h) {
            X = x; Y = y; Z = 0;
            Width = w; Height = h; Deep = 0;
        }

        public DSRectangle(double x, double y, double z, double w, double h, double d) {
            X = x; Y = y; Z = z;
            Width = w; Height = h; Deep = d;
        }

        public DSRectangle() {
            X = 0; Y = 0; Z = 0;
            Width = 0; Height = 0; Deep = 0;
        }

        #region Operators

        /// <summary>
        /// Returns a new instance on each read, so changing the result does not change later reads
        /// of Empty.
        /// </summary>
        public static DSRectangle Empty
        {
            get { return new DSRectangle(0, 0, 0, 0); }
        }

        /// <summary>
        /// Takes two opposite corners in any order and lets Fix make the extents positive. Example:
        /// (10, 20) and (4, 5) give width -6 and height -15, which Fix turns into origin (4, 5),
        /// width 6, height 15.
        /// </summary>
        public static DSRectangle FromCoordinates(double x1, double y1, double x2, double y2) {
            return new DSRectangle(x1, y1, x2 - x1, y2 - y1).Fix();
        }

        #region RectF
        /// <summary>
        /// Takes Left and Top as the origin and Width() and Height() as the extents; Z and Deep
        /// keep their default of zero.
        /// </summary>
        private DSRectangle(RectF o1) {
            X = o1.Left;
            Y = o1.Top;
            Width = o1.Width();
            Height = o1.Height();
        }

        /// <summary>
        /// Same mapping for the integer Rect, with its int values widened to double.
        /// </summary>
        private DSRectangle(Rect o1) {
            X = o1.Left;
            Y = o1.Top;
            Width = o1.Width();
            Height = o1.Height();
        }

        /// <summary>
        /// Null gives Empty; otherwise the private constructor copies the RectF's origin and
        /// extents.
        /// </summary>
        public static DSRectangle FromO(RectF d) {
            if (d == null)
                return Empty;
            if (d == GetOEmpty())
                return Empty;
            return new DSRectangle(d);
        }

        /// <summary>
        /// Null gives Empty; otherwise the private constructor copies the Rect's origin and
        /// extents.
        /// </summary>
        public static DSRectangle FromO(Rect d) {
            if (d == null)
                return Empty;
            if (d == new Rect())
                return Empty;
            return new DSRectangle(d);
        }

        /// <summary>
        /// Null or an all-zero rectangle gives a default RectF; otherwise right and bottom are X +
        /// Width and Y + Height. Example: (10, 20, 30, 40) gives RectF(10, 20, 40, 60), and Z and
        /// Deep are dropped.
        /// </summary>
        public static implicit operator RectF(DSRectangle d) {
            if (d == null)
                return GetOEmpty();
            if (IsEmpty(d))
                return GetOEmpty();
            return new RectF((float)d.X, (float)d.Y, (float)(d.X + d.Width), (float)(d.Y + d.Height));
        }
        /// <summary>
        /// Checks for null here and then delegates to FromO(RectF).
        /// </summary>
        public static implicit operator DSRectangle(RectF d) {
            if (d == null)
                return Empty;
            if (d == GetOEmpty())
                return Empty;
            return DSRectangle.FromO(d);
        }

        /// <summary>
        /// Each edge is cast to int after the addition, which truncates toward zero, so X 0.5 and
        /// Width 0.6 give left 0 and right 1, a width of 1.
        /// </summary>
        public static implicit operator Rect(DSRectangle d) {
            if (d == null)
                return new Rect();
            if (IsEmpty(d))
                return new Rect();
            return new Rect((int)d.X, (int)d.Y, (int)(d.X + d.Width), (int)(d.Y + d.Height));
        }

        /// <summary>
        /// Runs the implicit RectF conversion, so an empty rectangle gives a default RectF.
        /// </summary>
        public RectF ToRectF() {
            return (RectF)this;
        }

        /// <summary>
        /// Runs the implicit Rect conversion, with its truncation of each edge to int.
        /// </summary>
        public Rect ToRect() {
            return (Rect)this;
        }

        private static RectF GetOEmpty() {
            return new RectF();
        }
        #endregion RectF

        #region Xamarin.Forms.Rectangle
        /// <summary>
        /// Copies X, Y, Width and Height from the Xamarin.Forms struct; Z and Deep keep their
        /// default of zero.
        /// </summary>
        private DSRectangle(Xamarin.Forms.Rectangle o1) {
            X = o1.X;
            Y = o1.Y;
            Width = o1.Width;
            Height = o1.Height;
        }
        /// <summary>
        /// Rectangle.Zero maps to Empty; any other value becomes a new rectangle.
        /// </summary>
        public static DSRectangle FromO(Xamarin.Forms.Rectangle d) {
            if (d == null)
                return Empty;
            if (d == DSRectangle.GetXEmpty())
                return Empty;
            return new DSRectangle(d);
        }
        /// <summary>
        /// Null or an all-zero rectangle gives Rectangle.Zero; otherwise Z and Deep are dropped.
        /// </summary>
        public static implicit operator Xamarin.Forms.Rectangle(DSRectangle d) {
            if (d == null)
                return GetXEmpty();
            if (IsEmpty(d))
                return GetXEmpty();
            return new Xamarin.Forms.Rectangle(d.X, d.Y, d.Width, d.Height);
        }
        public static implicit operator DSRectangle(Xamarin.Forms.Rectangle d) {
            if (d == null)
                return Empty;
            if (d == DSRectangle.GetXEmpty())
                return Empty;
            return DSRectangle.FromO(d);
        }
        private static Xamarin.Forms.Rectangle GetXEmpty() {
            return Xamarin.Forms.Rectangle.Zero;
        }
        #endregion

        /// <summary>
        /// Returns a new rectangle and leaves this one unchanged: each negative extent is negated
        /// and its origin moved back by that amount, so the same area is covered from its lowest
        /// corner. Example: X 10 and Width -6 become X 4 and Width 6.
        /// </summary>
        public DSRectangle Fix() {
            double x = X, y = Y, z = Z, w = Width, h = Height, d = Deep;
            if (w < 0) {
                w = -w;
                x = x - w;
            }
            if (h < 0) {
                h = -h;
                y = y - h;
            }
            if (d < 0) {
                d = -d;
                z = z - d;
            }
            return new DSRectangle(x, y, z, w, h, d);
        }

        #endregion

        #region Standard operators
        /// <summary>
        /// Null tests cast to object to avoid recursion; otherwise all six fields must match
        /// exactly.
        /// </summary>
        public static Boolean operator ==(DSRectangle d, DSRectangle d1) {
            if ((object)d == null && (object)d1 == null) return true;
            if ((object)d == null && (object)d1 != null) return false;
            if ((object)d != null && (object)d1 == null) return false;
            if (d.X == d1.X && d.Y == d1.Y && d.Z == d1.Z && d.Width == d1.Width && d.Height == d1.Height && d.Deep == d1.Deep)
                return true;
            return false;
        }
        /// <summary>
        /// Same as DSSize: the negation of ==, through Object.Equals and the Equals override.
        /// </summary>
        public static Boolean operator !=(DSRectangle d, DSRectangle d1) {
            return !Object.Equals(d, d1);
        }
        public override Boolean Equals(Object d) {
            if (d == null) return false;
            if (!(d is DSRectangle)) return false;
            if (((DSRectangle)d).X == X && ((DSRectangle)d).Y == Y && ((DSRectangle)d).Z == Z && ((DSRectangle)d).Width == Width && ((DSRectangle)d).Height == Height && ((DSRectangle)d).Deep == Deep)
                return true;
            return false;
        }
        public static Boolean Equals(DSRectangle d, DSRectangle d1) {
            if (d == null && d1 == null) return true;
            if (d == null && d1 != null) return false;
            if (d != null && d1 == null) return false;
            if (d.X == d1.X && d.Y == d1.Y && d.Z == d1.Z && d.Width == d1.Width && d.Height == d1.Height && d.Deep == d1.Deep)
                return true;
            return false;
        }
        #endregion Standard operators

        #region Operations
        /// <summary>
        /// Edges are inclusive on all three axes, so a flat rectangle with Z and Deep zero contains
        /// only points whose Z is zero. With a negative extent no value lies between both bounds,
        /// so such a rectangle contains nothing until Fix is applied.
        /// </summary>
        public Boolean Contains(DSPoint p) {
            if (p == null)
                return false;
            if (X <= p.X && Y <= p.Y && Z <= p.Z && (X + Width) >= p.X && (Y + Height) >= p.Y && (Z + Deep >= p.Z))
                return true;
            return false;
        }

        /// <summary>
        /// The getter builds a new DSPoint, so changing it does not move the rectangle; the setter
        /// copies X, Y and Z and leaves the extents unchanged.
        /// </summary>
        public DSPoint Location
        {
            get {
                return new DSPoint(this.X, this.Y, this.Z);
            }

            set {
                this.X = value.X;
                this.Y = value.Y;
                this.Z = value.Z;
            }
        }

        /// <summary>
        /// The getter returns a new DSSize, so edits must go back through the setter, which copies
        /// all three extents and leaves the origin in place.
        /// </summary>
        public DSSize Size
        {
            get {
                return new DSSize(this.Width, this.Height, this.Deep);
            }

            set {
                this.Width = value.Width;
                this.Height = value.Height;
                this.Deep = value.Deep;
            }
        }

        /// <summary>
        /// Only the all-zero rectangle is empty; a zero-size rectangle at (5, 5) is not, and it
        /// converts to RectF(5, 5, 5, 5).
        /// </summary>
        public static Boolean IsEmpty(DSRectangle d) {
            if (d == null) return true;
            if (d.X == 0 && d.Y == 0 && d.Z == 0 && d.Width == 0 && d.Height == 0 && d.Deep == 0) return true;
            return false;
        }
        #endregion

        #region Interface Methods

        public void Dispose() { }

        /// <summary>
        /// Z and Deep are written only when nonzero, so reading the table back into an existing
        /// rectangle leaves those two at their current value.
        /// </summary>
        public DSHashtable ToHashtable() {
            DSHashtable ht = new DSHashtable();
            ht["ClassType"] = this.GetType().ToString();

            ht["X"] = X;
            ht["Y"] = Y;
            if (Z != 0)
                ht["Z"] = Z;
            ht["Width"] = Width;
            ht["Height"] = Height;
            if (Deep != 0)
                ht["Deep"] = Deep;

            return ht;
        }

        /// <summary>
        /// Each field is assigned only when its key exists, so a table holding only X and Y moves
        /// an existing rectangle without resizing it.
        /// </summary>
        public void FromHashtable(IDSHashtable ht) {
            if (ht == null) return;

            if (ht.ContainsKey("X")) this.X = DSConvert.ToDouble(ht["X"], 0);
            if (ht.ContainsKey("Y")) this.Y = DSConvert.ToDouble(ht["Y"], 0);
            if (ht.ContainsKey("Z")) this.Z = DSConvert.ToDouble(ht["Z"], 0);
            if (ht.ContainsKey("Width")) this.Width = DSConvert.ToDouble(ht["Width"], 0);
            if (ht.ContainsKey("Height")) this.Height = DSConvert.ToDouble(ht["Height"], 0);
            if (ht.ContainsKey("Deep")) this.Deep = DSConvert.ToDouble(ht["Deep"], 0);
        }

        /// <summary>
        /// A DSRectangle argument is returned as the same reference; a hashtable or a non-empty
        /// string builds a new rectangle; null, an empty string and any other type give an all-zero
        /// rectangle.
        /// </summary>
        public static DSRectangle FromObject(object o) {
            DSRectangle Result = new DSRectangle();

            if (o != null) {
                if (o is DSRectangle)
                    Result = (DSRectangle)o;

                else if (o is IDSHashtable) {
                    Result = new DSRectangle();
                    Result.FromHashtable((IDSHashtable)o);
                }

                else if (o is string) {
                    if ((o?.ToString() ?? "") != "") {
                        // The order is X, Y, Width, Height, Z, Deep, which matches ToSerialObject.
                        // ';' separates values, or ',' when no ';' is present (with ';' a ',' is a
                        // decimal comma), and positions past the end of the list keep the zero defaults.
                        string[] ss = (o?.ToString() ?? "").Contains(";") ? (o?.ToString() ?? "").Replace(",", ".").Split(';') : (o?.ToString() ?? "").Split(',');
                        Result = new DSRectangle();
                        if (ss != null && ss.Length >= 1) Result.X = DSConvert.ToDouble(ss[0], 0);
                        if (ss != null && ss.Length >= 2) Result.Y = DSConvert.ToDouble(ss[1], 0);
                        if (ss != null && ss.Length >= 3) Result.Width = DSConvert.ToDouble(ss[2], 0);
                        if (ss != null && ss.Length >= 4) Result.Height = DSConvert.ToDouble(ss[3], 0);
                        if (ss != null && ss.Length >= 5) Result.Z = DSConvert.ToDouble(ss[4], 0);
                        if (ss != null && ss.Length >= 6) Result.Deep = DSConvert.ToDouble(ss[5], 0);
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Z and Deep are appended together when either is nonzero, which keeps Z at position five
        /// and Deep at six for FromObject. Example: origin (1, 2), size 3 by 4 and Deep 5 give
        /// "1;2;3;4;0;5".
        /// </summary>
        public object ToSerialObject() {
            string res = X.ToString() + ";" + Y.ToString() + ";" + Width.ToString() + ";" + Height.ToString();
            if (Z != 0 || Deep != 0)
                res += ";" + Z.ToString() + ";" + Deep.ToString();
            return res;
        }

        /// <summary>
        /// Uses the same field order and the same rule for Z and Deep as ToSerialObject, with each
        /// value labelled.
        /// </summary>
        public override string ToString() {
            string res = "X=" + X.ToString() + ";Y=" + Y.ToString() + ";Width=" + Width.ToString() + ";Height=" + Height.ToString();
            if (Z != 0 || Deep != 0)
                res += ";Z=" + Z.ToString() + ";Deep=" + Deep.ToString();
            return res;
        }
        #endregion
    }

    /// <summary>
    /// Four edge values; the Xamarin.Forms conversions treat X, Y, X1 and Y1 as left, top, right
    /// and bottom, while the RectF conversions treat X1 and Y1 as width and height.
    /// </summary>
    public class DSThickness : IDSHashtableSerializable
    {
        public double X;
        public double Y;
        public double X1;
        public double Y1;

        public DSThickness(double x, double y, double x1, double y1) {
            X = x; Y = y;
            X1 = x1; Y1 = y1;
        }

        public DSThickness() {
            X = 0; Y = 0;
            X1 = 0; Y1 = 0;
        }

        #region Operators

        public static DSThickness Empty
        {
            get { return new DSThickness(0, 0, 0, 0); }
        }

        #region RectF
        /// <summary>
        /// Stores the RectF's width and height, not its right and bottom edges, in X1 and Y1.
        /// </summary>
        private DSThickness(RectF o1) {
            X = o1.Left;
            Y = o1.Top;
            X1 = o1.Width();
            Y1 = o1.Height();
        }

        /// <summary>
        /// Null gives Empty; otherwise the constructor above copies Left, Top, width and height.
        /// </summary>
        public static DSThickness FromO(RectF d) {
            if (d == null)
                return Empty;
            if (d == GetOEmpty())
                return Empty;
            return new DSThickness(d);
        }

        /// <summary>
        /// Adds X1 to X and Y1 to Y to get the right and bottom edges. Example: (1, 2, 3, 4) gives
        /// RectF(1, 2, 4, 6).
        /// </summary>
        public static implicit operator RectF(DSThickness d) {
            if (d == null)
                return GetOEmpty();
            if (IsEmpty(d))
                return GetOEmpty();
            return new RectF((float)d.X, (float)d.Y, (float)(d.X + d.X1), (float)(d.Y + d.Y1));
        }
        public static implicit operator DSThickness(RectF d) {
            if (d == null)
                return Empty;
            if (d == GetOEmpty())
                return Empty;
            return DSThickness.FromO(d);
        }

        private static RectF GetOEmpty() {
            return new RectF();
        }
        #endregion RectF

        #region Xamarin.Forms.Thickness
        /// <summary>
        /// Copies the edges in the order the Xamarin.Forms constructor takes them in the conversion
        /// below, so a round trip through Thickness keeps every value.
        /// </summary>
        private DSThickness(Xamarin.Forms.Thickness o1) {
            X = o1.Left;
            Y = o1.Top;
            X1 = o1.Right;
            Y1 = o1.Bottom;
        }
        /// <summary>
        /// A default, all-zero Thickness maps to Empty; any other value becomes a new instance.
        /// </summary>
        public static DSThickness FromO(Xamarin.Forms.Thickness d) {
            if (d == null)
                return Empty;
            if (d == DSThickness.GetXEmpty())
                return Empty;
            return new DSThickness(d);
        }
        /// <summary>
        /// Null or all-zero gives a default Thickness; otherwise X, Y, X1 and Y1 become left, top,
        /// right and bottom.
        /// </summary>
        public static implicit operator Xamarin.Forms.Thickness(DSThickness d) {
            if (d == null)
                return GetXEmpty();
            if (IsEmpty(d))
                return GetXEmpty();
            return new Xamarin.Forms.Thickness(d.X, d.Y, d.X1, d.Y1);
        }
        public static implicit operator DSThickness(Xamarin.Forms.Thickness d) {
            if (d == null)
                return Empty;
            if (d == DSThickness.GetXEmpty())
                return Empty;
            return DSThickness.FromO(d);
        }
        private static Xamarin.Forms.Thickness GetXEmpty() {
            return new Xamarin.Forms.Thickness();
        }
        #endregion

        #endregion

        #region Standard operators
        /// <summary>
        /// Null tests cast to object to avoid recursion; otherwise all four values must match
        /// exactly.
        /// </summary>
        public static Boolean operator ==(DSThickness d, DSThickness d1) {
            if ((object)d == null && (object)d1 == null) return true;
            if ((object)d == null && (object)d1 != null) return false;
            if ((object)d != null && (object)d1 == null) return false;
            if (d.X == d1.X && d.Y == d1.Y && d.X1 == d1.X1 && d.Y1 == d1.Y1)
                return true;
            return false;
        }
        public static Boolean operator !=(DSThickness d, DSThickness d1) {
            return !Object.Equals(d, d1);
        }
        public override Boolean Equals(Object d) {
            if (d == null) return false;
            if (!(d is DSThickness)) return false;
            if (((DSThickness)d).X == X && ((DSThickness)d).Y == Y && ((DSThickness)d).X1 == X1 && ((DSThickness)d).Y1 == Y1)
                return true;
            return false;
        }
        public static Boolean Equals(DSThickness d, DSThickness d1) {
            if (d == null && d1 == null) return true;
            if (d == null && d1 != null) return false;
            if (d != null && d1 == null) return false;
            if (d.X == d1.X && d.Y == d1.Y && d.X1 == d1.X1 && d.Y1 == d1.Y1)
                return true;
            return false;
        }
        #endregion Standard operators

        #region Operations

        /// <summary>
        /// Null counts as empty, as in the other two classes.
        /// </summary>
        public static Boolean IsEmpty(DSThickness d) {
            if (d == null) return true;
            if (d.X == 0 && d.Y == 0 && d.X1 == 0 && d.Y1 == 0) return true;
            return false;
        }
        #endregion

        #region Interface Methods

        public void Dispose() { }

        /// <summary>
        /// Writes all four values, zeros included, unlike the other two classes, which omit a zero
        /// third axis.
        /// </summary>
        public DSHashtable ToHashtable() {
            DSHashtable ht = new DSHashtable();
            ht["ClassType"] = this.GetType().ToString();

            ht["X"] = X;
            ht["Y"] = Y;
            ht["X1"] = X1;
            ht["Y1"] = Y1;

            return ht;
        }

        /// <summary>
        /// Each value is assigned only when its key exists, so a partial table updates only those
        /// edges.
        /// </summary>
        public void FromHashtable(IDSHashtable ht) {
            if (ht == null) return;

            if (ht.ContainsKey("X")) this.X = DSConvert.ToDouble(ht["X"], 0);
            if (ht.ContainsKey("Y")) this.Y = DSConvert.ToDouble(ht["Y"], 0);
            if (ht.ContainsKey("X1")) this.X1 = DSConvert.ToDouble(ht["X1"], 0);
            if (ht.ContainsKey("Y1")) this.Y1 = DSConvert.ToDouble(ht["Y1"], 0);
        }

        /// <summary>
        /// A string is read in the order X, Y, X1, Y1 with the same separator rule as the other
        /// FromObject methods, and positions past the end stay zero.
        /// </summary>
        public static DSThickness FromObject(object o) {
            DSThickness Result = new DSThickness();

            if (o != null) {
                if (o is DSThickness)
                    Result = (DSThickness)o;

                else if (o is IDSHashtable) {
                    Result = new DSThickness();
                    Result.FromHashtable((IDSHashtable)o);
                }

                else if (o is string) {
                    if ((o?.ToString() ?? "") != "") {
                        string[] ss = (o?.ToString() ?? "").Contains(";") ? (o?.ToString() ?? "").Replace(",", ".").Split(';') : (o?.ToString() ?? "").Split(',');
                        Result = new DSThickness();
                        if (ss != null && ss.Length >= 1) Result.X = DSConvert.ToDouble(ss[0], 0);
                        if (ss != null && ss.Length >= 2) Result.Y = DSConvert.ToDouble(ss[1], 0);
                        if (ss != null && ss.Length >= 3) Result.X1 = DSConvert.ToDouble(ss[2], 0);
                        if (ss != null && ss.Length >= 4) Result.Y1 = DSConvert.ToDouble(ss[3], 0);
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Writes all four values, so FromObject on the result fills every field.
        /// </summary>
        public object ToSerialObject() {
            return X.ToString() + ";" + Y.ToString() + ";" + X1.ToString() + ";" + Y1.ToString();
        }

        /// <summary>
        /// Labels each of the four values in the same order as ToSerialObject.
        /// </summary>
        public override string ToString() {
            return "X=" + X.ToString() + ";Y=" + Y.ToString() + ";X1=" + X1.ToString() + ";Y1=" + Y1.ToString();
        }
        #endregion
    }
}
