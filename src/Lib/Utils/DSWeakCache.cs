/*
 * Hands out reusable arrays by string key from a process-wide instance. Each getter returns the
 * stored array when its type and sizes match and, if the caller asks, when the key is not marked
 * taken. Otherwise it allocates a new array, stores it and marks the key taken. Entries are held
 * through a WeakReference to a DSWeakCacheData wrapper, so any garbage collection can empty them.
 * A separate table records taken flags, which callers clear with SetAsUnTaken.
 */
using System;
using System.Net.Sockets;


using System.Security.Cryptography;



namespace GALRALIX.Lib.Utils {
    public class DSWeakCache {
        protected DSHashtable _cache;
        protected DSHashtable _taken;

        protected static DSWeakCache dsWeakCache = null;
        public static long proccessStatus = 1;


        public static DSWeakCache G() {
            return GetDefault();
        }
        public static DSWeakCache GetDefault() {
            if (dsWeakCache == null) {
                long lastproccessStatus = proccessStatus;
                // proccessStatus reads 0 while the instance is being built and is restored to its
                // prior value afterwards.
                proccessStatus = 0;
                dsWeakCache = new DSWeakCache();
                proccessStatus = lastproccessStatus;
            }
            return dsWeakCache;
        }


        public byte[] GetByteArray(string key, bool recreate_if_taken, long l) {
            object b = this[key];
            // A reused array keeps whatever its last user wrote; only a newly allocated array
            // starts zeroed.
            if (b != null && b is byte[] && ((byte[])b).Length == l) {
                // With recreate_if_taken false, the stored array is returned even if taken, so two
                // callers may share it. For example, calling GetByteArray("a", true, 16) twice
                // with no SetAsUnTaken in between gives two different arrays, and the second
                // replaces the first in the cache.
                if (!recreate_if_taken || !this.CheckIfTaken(key)) {
                    SetAsTaken(key);
                    return (byte[])b;
                }
            }
            byte[] bb = new byte[l];
            // The new array replaces any cached entry of a different type or length under this
            // key.
            this[key] = bb;
            SetAsTaken(key);
            return bb;
        }


        public char[] GetCharArray(string key, bool recreate_if_taken, long l) {
            object b = this[key];
            if (b != null && b is char[] && ((char[])b).Length == l) {
                if (!recreate_if_taken || !CheckIfTaken(key)) {
                    SetAsTaken(key);
                    return (char[])b;
                }
            }
            char[] bb = new char[l];
            this[key] = bb;
            SetAsTaken(key);
            return bb;
        }

        public int[] GetIntArray(string key, bool recreate_if_taken, long l) {
            object b = this[key];
            if (b != null && b is int[] && ((int[])b).Length == l) {
                if (!recreate_if_taken || !CheckIfTaken(key)) {
                    SetAsTaken(key);
                    return (int[])b;
                }
            }
            int[] bb = new int[l];
            this[key] = bb;
            SetAsTaken(key);
            return bb;
        }


        public double[] GetDoubleArray(string key, bool recreate_if_taken, long l) {
            object b = this[key];
            if (b != null && b is double[] && ((double[])b).Length == l) {
                if (!recreate_if_taken || !CheckIfTaken(key)) {
                    SetAsTaken(key);
                    return (double[])b;
                }
            }
            double[] bb = new double[l];
            this[key] = bb;
            SetAsTaken(key);
            return bb;
        }


        public string[] GetStringArray(string key, bool recreate_if_taken, long l) {
            object b = this[key];
            if (b != null && b is string[] && ((string[])b).Length == l) {
                if (!recreate_if_taken || !CheckIfTaken(key)) {
                    SetAsTaken(key);
                    return (string[])b;
                }
            }
            string[] bb = new string[l];
            this[key] = bb;
            SetAsTaken(key);
            return bb;
        }


        public double[,,] GetDouble3Array(string key, bool recreate_if_taken, long l, long l1, long l2) {
            object b = this[key];
            // All three dimension lengths must match for reuse; a match on total size alone is not
            // enough.
            if (b != null && b is double[,,] && ((double[,,])b).GetLength(0) == l && ((double[,,])b).GetLength(1) == l1 && ((double[,,])b).GetLength(2) == l2) {
                if (!recreate_if_taken || !CheckIfTaken(key)) {
                    SetAsTaken(key);
                    return (double[,,])b;
                }
            }
            double[,,] bb = new double[l, l1, l2];
            this[key] = bb;
            SetAsTaken(key);
            return bb;
        }

        public IDSData[,,] GetDSData3Array(string key, bool recreate_if_taken, long l, long l1, long l2) {
            object b = this[key];
            if (b != null && b is IDSData[,,] && ((IDSData[,,])b).GetLength(0) == l && ((IDSData[,,])b).GetLength(1) == l1 && ((IDSData[,,])b).GetLength(2) == l2) {
                if (!recreate_if_taken || !CheckIfTaken(key)) {
                    SetAsTaken(key);
                    return (IDSData[,,])b;
                }
            }
            IDSData[,,] bb = new IDSData[l, l1, l2];
            this[key] = bb;
            SetAsTaken(key);
            return bb;
        }




        public void SetAsTaken(string key) {
            if (_taken == null) {
                _taken = new DSHashtable();
            }

            _taken[key] = 1;
        }

        public void SetAsUnTaken(string key) {
            if (_taken == null) {
                _taken = new DSHashtable();
            }

            // Clearing the flag is the only way a key becomes reusable when callers pass
            // recreate_if_taken true. No getter calls this method.
            _taken[key] = 0;
        }
        public bool CheckIfTaken(string key) {
            if (_taken == null) {
                return false;
            }



            // Flags are stored as boxed int, 1 or 0. A key never flagged reads as not taken.
            if (_taken[key] != null && (int)_taken[key] == 1) {
                return true;
            }
            return false;
        }


        public object this[string key] {
            get {
                if (_cache == null) {
                    return null;
                }

                if (_cache[key] == null) {
                    return null;
                }
                // The wrapper is referenced only through this WeakReference, so after a collection
                // Target is null and the key reads as absent, even if a caller still holds the
                // array.
                DSWeakCacheData value = ((WeakReference)_cache[key]).Target as DSWeakCacheData;
                if (value == null) {
                    return null;
                }
                return value.o;
            }
            set {
                if (_cache == null) {
                    _cache = new DSHashtable();
                }
                // Each write builds a new wrapper and WeakReference, so storing null leaves an
                // entry that reads as null.
                _cache[key] = new WeakReference(new DSWeakCacheData(value));

            }
        }


    }

    /// <summary>
    /// The strong holder that DSWeakCache refers to weakly.
    /// </summary>
    public class DSWeakCacheData {
        public object o;

        public DSWeakCacheData(object o) {
            this.o = o;
        }
    }
}
