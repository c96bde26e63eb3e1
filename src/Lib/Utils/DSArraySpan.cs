/*
 * Fixes element types for DSArraySpan through empty subclasses and adds extension methods that
 * derive new spans from an existing one. Slicing copies the source through
 * DSArraySpan<T>.CreateFrom, carries over its transposed and read-only flags, and composes each
 * requested range onto the source's range with Add, so a slice of a slice addresses the underlying
 * data with accumulated offsets and steps. The arithmetic operations wrap a DSTransformLiner and
 * pass it to the span's Transform. Every entry point returns null for a null array or for one that
 * is not a DSArraySpan<T>.
 */
using System;
using System.Linq;
using Accord.Math;
using NativeImpl;
using Accord.Math.Distances;

namespace GALRALIX.Lib.Utils
{
    public class DSArraySpanInt : DSArraySpan<int>
    {

    }
    public class DSArraySpanUInt16 : DSArraySpan<uint>
    {

    }

    public class DSArraySpanStr : DSArraySpan<String>
    {

    }

    public class DSArraySpanD : DSArraySpan<double>
    {

    }
    /// <summary>
    /// DSArraySpan with no type argument is the double-typed span; none of these subclasses adds
    /// members of its own.
    /// </summary>
    public class DSArraySpan : DSArraySpanD
    {

    }
   


    public static class DSArraySpanExtension
    {
        /// <summary>
        /// Slices only the first dimension, from from up to to; the other dimensions keep the
        /// source ranges because Add returns the source range when the requested one is null.
        /// </summary>
        public static IDSArraySpan<T> Slice<T>(this IDSArraySpan<T> array, int from, int to)
        {
            return Slice(array, DSRange.C(from, to));
        }
        public static IDSArraySpan<T> Slice<T>(this IDSArraySpan<T> array, DSRange r0, DSRange r1 = null, DSRange r2 = null, DSRange r3 = null)
        {
            if (array == null)
                return null;
            if (!(array is DSArraySpan<T>))
                return null;

            DSArraySpan<T> a = (DSArraySpan<T>) array;
            DSArraySpan<T> b = DSArraySpan<T>.CreateFrom( array );
            if( b == null )
            {
                return null;
            }
            b.IsTransposed = a.IsTransposed;
            b.IsReadOnly = a.IsReadOnly;

            // On a transposed span the caller's first two ranges are swapped, so each lands on the
            // stored dimension it refers to in the transposed view.
            if (a.IsTransposed)
            {
                DSRange t = r0;
                r0 = r1;
                r1 = t;
            }

            // Update intervals
            b.range0 = Add(a.range0, r0);
            b.range1 = Add(a.range1, r1);
            b.range2 = Add(a.range2, r2);
            b.range3 = Add(a.range3, r3);

            // Set the new intervals
            return b;
        }
        /// <summary>
        /// A single index i0 becomes the one-element range [i0, i0+1) in the first dimension, e.g.
        /// i0 = 4 selects [4,5).
        /// </summary>
        public static IDSArraySpan<T> Slice<T>(this IDSArraySpan<T> array, long i0, DSRange r1 = null, DSRange r2 = null, DSRange r3 = null)
        {
            return Slice(array, DSRange.C(i0), r1, r2, r3);
        }
        public static IDSArraySpan<T> Slice<T>(this IDSArraySpan<T> array,DSRange r0, long i1 , DSRange r2 = null, DSRange r3 = null)
        {
            return Slice(array, r0, DSRange.C(i1), r2, r3);
        }

        public static IDSArraySpan<T> AddOperation<T>(this IDSArraySpan<T> array, double d)
        {
            if (array == null)
                return null;
            if (!(array is DSArraySpan<T>))
                return null;

            DSArraySpan<T> a = (DSArraySpan<T>)array;
            // Only Add is set, so Multiply and Devide stay at 1 and each element becomes element
            // plus d.
            return a?.Transform(new DSTransformLiner<T>() {Add=d});
        }
        public static IDSArraySpan<T> MultiplyOperation<T>(this IDSArraySpan<T> array, double d)
        {
            if (array == null)
                return null;
            if (!(array is DSArraySpan<T>))
                return null;

            DSArraySpan<T> a = (DSArraySpan<T>)array;
            return a?.Transform(new DSTransformLiner<T>() {Multiply=d});
        }
        public static IDSArraySpan<T> DevideOperation<T>(this IDSArraySpan<T> array, double d)
        {
            if (array == null)
                return null;
            if (!(array is DSArraySpan<T>))
                return null;

            DSArraySpan<T> a = (DSArraySpan<T>)array;
            return a?.Transform(new DSTransformLiner<T>() {Devide=d});
        }

        /// <summary>
        /// Composes r1 on top of r0: r1's bounds are offsets relative to r0. A null or whole-range
        /// side returns the other one unchanged. Example: r0 = [10,50), r1 = [5,20) gives [15,30).
        /// </summary>
        public static DSRange Add(this DSRange r0, DSRange r1)
        {
            if (r0 == null || r0.IsAll)
                return r1;
            if (r1 == null || r1.IsAll)
                return r0;

            DSRange r = DSRange.C(r0.From, r0.To, r0.Step);
            r.IndexMap = r0.IndexMap;

            // A sentinel or zero start in r1 adds no offset; a zero or vStart start in r0 simply
            // takes r1's start, scaled by r0's step.
            if (r1.From == 0 || r1.From == DSRange.vStart || r1.From == DSRange.vEnd || r1.From == DSRange.vEnd2 || r1.From == DSRange.vAll || r1.From == DSRange.vInvalid)
            {
                // Nothing
            }
            else if (r.From == 0 || r.From == DSRange.vStart)
            {
                // A start of 0 or vStart in r0 is replaced by r1's start times r0's step, e.g. r0
                // = [vStart, vEnd) with step 2 and r1 starting at 3 gives a start of 6.
                r.From = r1.From * r0.Step;
            }
            else if (r.From != DSRange.vEnd && r.From != DSRange.vEnd2 && r.From != DSRange.vAll && r.From != DSRange.vInvalid)
            {
                r.From = r.From + r1.From * r0.Step;
            }

            // The end is computed from r0's original start, scaled by r0's step.
            if (r1.To == DSRange.vEnd || r1.To == DSRange.vEnd2 || r1.To == DSRange.vStart || r1.To == DSRange.vAll || r1.To == DSRange.vInvalid)
            {
                // Nothing
            }
            else if (r.To == DSRange.vEnd || r.To == DSRange.vEnd2 || r.To == DSRange.vAll)
            {
                r.To = r1.To;
            }
            else if (r.To != DSRange.vStart && r.To != DSRange.vInvalid)
            {
                r.To = (r0.From == DSRange.vStart ? 0 : r0.From) + r1.To * r0.Step;
            }


            // Steps multiply, so a step of 2 sliced with a step of 3 walks every sixth element of
            // the base.
            if (r1.Step != 1)
            {
                if (r.Step == 1)
                    r.Step = r1.Step;
                else
                    r.Step = r.Step * r1.Step;
            }
            // IndexMap passes through from whichever side has one; when both carry one the
            // composition throws NotSupportedException.
            if (r.IndexMap == null)
            {
                r.IndexMap = r1.IndexMap;
            }
            else if (r1.IndexMap != null)
            {
                throw new NotSupportedException();
            }
            return r;
        }
    }
}
