/*
 * Linear per-element transform used by the span arithmetic: value times Multiply, divided by
 * Devide, plus Add.
 */
using System;
using Accord.Math;
using NativeImpl;
using Accord.Math.Distances;

namespace GALRALIX.Lib.Utils
{
    public class DSTransformLiner<T> :IDSTransform<T>
    {
        public double Add = 0;
        public double Multiply = 1;
        public double Devide = 1;

        /// <summary>
        /// Computed in double and cast back, so int and UInt16 results truncate toward zero, e.g.
        /// int 7 with Devide 2 gives 3; types other than double, int, UInt16 and float come back
        /// unchanged.
        /// </summary>
        public T Transform(T d, long index0 = 0, long index1 =0, long index2 = 0, long index3 = 0)
        {
            if (d is double)
                d = (T)((Object)((((double) ((Object)d)) * Multiply / Devide + Add)));
            if (d is Int32)
                d = (T)((Object)((Int32)((((Int32) ((Object)d)) * Multiply / Devide + Add))));
            if (d is UInt16)
                d = (T)((Object)((UInt16)((((UInt16) ((Object)d)) * Multiply / Devide + Add))));
            if (d is float)
                d = (T)((Object)((float)((((float) ((Object)d)) * Multiply / Devide + Add))));
            return d;
        }
    }


}
