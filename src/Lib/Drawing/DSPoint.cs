using System;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Drawing
{
    /// <summary>
    /// A point X, Y with an optional depth Z. Compared by value, converted to and from the toolkit
    /// point, and saved as a key-value table or as "x;y[;z]" text.
    /// </summary>
    public class DSPoint : IDSHashtableSerializable
    {
        public double X;
        public double Y;
        public double Z;

        public DSPoint()
        {
        }

        public DSPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public DSPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static DSPoint Empty
        {
            get { return new DSPoint(0, 0); }
        }

        public static implicit operator Xamarin.Forms.Point(DSPoint d)
        {
            if ((object)d == null) return Xamarin.Forms.Point.Zero;
            // Z has no place in the toolkit point and is dropped.
            return new Xamarin.Forms.Point(d.X, d.Y);
        }

        public static implicit operator DSPoint(Xamarin.Forms.Point d)
        {
            return new DSPoint(d.X, d.Y);
        }

        #region Standard operators
        public static bool operator ==(DSPoint d, DSPoint d1)
        {
            return Equals(d, d1);
        }

        public static bool operator !=(DSPoint d, DSPoint d1)
        {
            return !Equals(d, d1);
        }

        public override bool Equals(object d)
        {
            return Equals(this, d as DSPoint);
        }

        public static bool Equals(DSPoint d, DSPoint d1)
        {
            if ((object)d == null || (object)d1 == null) return (object)d == (object)d1;
            return d.X == d1.X && d.Y == d1.Y && d.Z == d1.Z;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }
        #endregion

        #region Interface Methods

        public DSHashtable ToHashtable()
        {
            DSHashtable ht = new DSHashtable();
            ht["ClassType"] = this.GetType().ToString();
            ht["X"] = X;
            ht["Y"] = Y;
            // Z is stored only when it is nonzero, as DSSize does with Deep.
            if (Z != 0)
                ht["Z"] = Z;
            return ht;
        }

        public void FromHashtable(IDSHashtable ht)
        {
            if (ht == null) return;
            if (ht.ContainsKey("X")) this.X = DSConvert.ToDouble(ht["X"], 0);
            if (ht.ContainsKey("Y")) this.Y = DSConvert.ToDouble(ht["Y"], 0);
            if (ht.ContainsKey("Z")) this.Z = DSConvert.ToDouble(ht["Z"], 0);
        }

        /// <summary>
        /// Takes a DSPoint (returned as is), a table, or "x;y[;z]" text (',' separates only when
        /// no ';' is present, else it is a decimal comma); anything else gives (0, 0).
        /// </summary>
        public static DSPoint FromObject(object o)
        {
            DSPoint Result = new DSPoint();
            if (o == null) return Result;
            if (o is DSPoint) return (DSPoint)o;
            if (o is IDSHashtable)
            {
                Result.FromHashtable((IDSHashtable)o);
                return Result;
            }
            if (o is string && (string)o != "")
            {
                string[] ss = ((string)o).Contains(";") ? ((string)o).Replace(",", ".").Split(';') : ((string)o).Split(',');
                if (ss.Length >= 1) Result.X = DSConvert.ToDouble(ss[0], 0);
                if (ss.Length >= 2) Result.Y = DSConvert.ToDouble(ss[1], 0);
                if (ss.Length >= 3) Result.Z = DSConvert.ToDouble(ss[2], 0);
            }
            return Result;
        }

        public object ToSerialObject()
        {
            string res = X.ToString() + ";" + Y.ToString();
            if (Z != 0)
                res += ";" + Z.ToString();
            return res;
        }

        public override string ToString()
        {
            string res = "X=" + X.ToString() + ";Y=" + Y.ToString();
            if (Z != 0)
                res += ";Z=" + Z.ToString();
            return res;
        }
        #endregion
    }
}
