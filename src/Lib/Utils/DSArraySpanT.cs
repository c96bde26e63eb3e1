using System;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// A view on an array of up to four dimensions: the part selected by one range a dimension,
    /// with transforms applied to the values.
    /// </summary>
    public interface IDSArraySpan<T>
    {
    }

    /// <summary>
    /// A span over an array (Data). Slicing and transforming give new spans over the same array;
    /// the array itself is never copied or changed.
    /// </summary>
    public class DSArraySpan<T> : IDSArraySpan<T>
    {
        public Array Data;

        public DSRange range0;
        public DSRange range1;
        public DSRange range2;
        public DSRange range3;

        public bool IsTransposed;
        public bool IsReadOnly;

        /// <summary>
        /// Transforms applied to every value, in order.
        /// </summary>
        public IDSTransform<T>[] Transforms = new IDSTransform<T>[0];

        /// <summary>
        /// A span over the same array as a span (with its ranges and transforms), or over a whole
        /// array; anything else gives null.
        /// </summary>
        public static DSArraySpan<T> CreateFrom(object source)
        {
            if (source is DSArraySpan<T> s)
            {
                return new DSArraySpan<T>()
                {
                    Data = s.Data,
                    range0 = s.range0,
                    range1 = s.range1,
                    range2 = s.range2,
                    range3 = s.range3,
                    IsTransposed = s.IsTransposed,
                    IsReadOnly = s.IsReadOnly,
                    Transforms = s.Transforms,
                };
            }
            if (source is Array a && a.GetType().GetElementType() == typeof(T))
            {
                return new DSArraySpan<T>() { Data = a };
            }
            return null;
        }

        /// <summary>
        /// A new span over the same values with transform t applied after the present ones.
        /// </summary>
        public IDSArraySpan<T> Transform(IDSTransform<T> t)
        {
            DSArraySpan<T> b = CreateFrom(this);
            if (t == null) return b;
            IDSTransform<T>[] tt = new IDSTransform<T>[Transforms.Length + 1];
            Array.Copy(Transforms, tt, Transforms.Length);
            tt[Transforms.Length] = t;
            b.Transforms = tt;
            return b;
        }
    }
}
