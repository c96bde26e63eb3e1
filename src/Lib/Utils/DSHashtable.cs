/*
 * Gives the untyped DSHashtable a typed view. Reads cast stored objects to T. Writes that arrive
 * as object, through the untyped interface indexer, SetByKey or SetByIndex, pass through
 * DSConvert.ConvertT<T> before storage.
 */
using GALRALIX.Lib.Utils.DSUtilsNumerics;

using GALRALIX.Lib.Utils;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace GALRALIX.Lib.Utils {
    public class DSHashtable<T> : DSHashtable, IDSHashtable<T>, IDSHashtable<object, T>, IDSHashtable {

        public DSHashtable() : base() {

        }


        public new virtual T this[object key] {
            get {
                // A missing key or null value reads as default(T), so a value-type T cannot tell
                // an absent entry from zero.
                if (base[key] == null) {
                    return default(T);
                }
                return (T)base[key];
            }
            set {
                base[key] = value;
            }
        }


        object IDSHashtable.this[object key] {
            get {
                return (T)this[key];
            }
            set {
                value = DSConvert.ConvertT<T>(value);
                base[key] = value;
            }
        }


        public override void SetByKey(object key, object value) {
            value = DSConvert.ConvertT<T>(value);
            base.SetByKey(key, value);
        }

        public override void SetByIndex(int index, object value) {
            value = DSConvert.ConvertT<T>(value); ;
            base.SetByIndex(index, value);
        }


        ///returns the T
        public virtual T ByIndex(int index) {
            // Unlike the indexer, a null entry is cast directly, with no default(T) substitute.
            return (T)base.GetByIndex(index);
        }



    }


    public class DSHashtable<T1, T> : DSHashtable<T> {
        public DSHashtable() : base() {
        }
    }
}
