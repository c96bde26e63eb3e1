/*
 * Exposes the untyped DSArrayList base through IList<T>. Each typed member forwards to the base
 * list, and reads cast the stored object back to T, so the base keeps the storage and T applies
 * only at the boundary.
 */
using System;
using System.Collections;


using GALRALIX.Lib.Utils.DSUtilsNumerics;

using GALRALIX.Lib.Utils;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GALRALIX.Lib.Utils {
    public class DSArrayList<T> : DSArrayList, System.Collections.Generic.IList<T> {

        public DSArrayList(int c) : base(c) {
        }

        public DSArrayList() : base() {
        }

        public DSArrayList(ICollection c) : base(c) {
        }


        public virtual new T this[int index] {
            get {
                // A null slot yields default(T) without going through the cast, so a value-type T
                // reads 0 or false there. A stored object that is not a T throws
                // InvalidCastException.
                if (base[index] == null) {
                    return default(T);
                }
                return (T)base[index];
            }
            set {
                base[index] = value;
            }
        }

        public void CopyTo(T[] array, int arrayIndex) {
            base.CopyTo(array, arrayIndex);
        }





        System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator() {
            // Count is read once, so items appended during enumeration are not yielded.
            int count = this.Count;
            for (int i = 0; i < count; ++i) {
                yield return this[i];
            }
        }


        public bool Contains(T item) {
            return base.Contains(item);
        }


        public int IndexOf(T value) {
            return base.IndexOf(value);
        }

        void System.Collections.Generic.ICollection<T>.Add(T item) {
            base.Add(item);
        }

        bool System.Collections.Generic.ICollection<T>.Remove(T item) {
            base.Remove(item);
            return true;
        }

        public void Insert(int index, T value) {
            base.Insert(index, value);
        }



    }
}
