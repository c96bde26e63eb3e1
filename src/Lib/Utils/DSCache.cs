/*
 * Keeps values in a DSHashtable under one composite key, made by joining the three key parts with
 * colons. Each value sits in a DSCacheItem with an optional expiry. Expired items are dropped
 * lazily, when GetCache reads them or when RefreshCache sweeps all keys. ClearCache removes whole
 * groups of keys by prefix.
 */
using System;
using System.Collections.Generic;


using System.Net.Sockets;

using System.Linq;
using System.Runtime.CompilerServices;

using Microsoft.Win32;

namespace GALRALIX.Lib.Utils {
    public class DSCache {

        protected DSHashtable<DSCacheItem> htCache = new DSHashtable<DSCacheItem>();

        public virtual object GetCache(string k, string k1, string k2) {
            // Returns null both for a missing key and for an item whose value is null. An item
            // whose timeout_date is earlier than DSDateTime.Now is removed here and also reported
            // as null.
            if (htCache[k + ":" + k1 + ":" + k2] == null) {
                return null;
            }

            if (htCache[k + ":" + k1 + ":" + k2] != null) {
                DSCacheItem sss = (DSCacheItem)htCache[k + ":" + k1 + ":" + k2];
                if (sss.timeout_date != null && sss.timeout_date < DSDateTime.Now) {
                    htCache.Remove(k + ":" + k1 + ":" + k2);
                    return null;
                }

                return sss.value;
            }
            return htCache[k + ":" + k1 + ":" + k2];
        }



        public virtual bool IsContainCache(string k, string k1, string k2) {
            if (htCache == null) {
                return false;
            }
            // Does not check timeout_date, so an expired entry not yet swept still counts as
            // present.
            return htCache.ContainsKey(k + ":" + k1 + ":" + k2);
        }

        public virtual void SetCache(string k, string k1, string k2, object o, DSDateTime timeout_date = null) {
            DSCacheItem dscacheitem = new DSCacheItem();
            dscacheitem.value = o;
            // A null timeout_date means the item never expires. A second SetCache with the same
            // three parts replaces the item.
            dscacheitem.timeout_date = timeout_date;
            htCache[k + ":" + k1 + ":" + k2] = dscacheitem;
        }

        public virtual void ClearCache(string k = null, string k1 = null, string k2 = null) {
            // With no k, the whole table is replaced instead of scanned.
            if (htCache == null || k == null) {
                htCache = new DSHashtable<DSCacheItem>();
                return;
            }

            string st1 = k + ":";
            if (k1 != null) {
                st1 += k1 + ":";
            }
            if (k2 != null) {
                st1 += k2 + ":";
            }

            var akeyList = htCache.GetKeyList();
            if (akeyList == null || akeyList.Count <= 0) {
                return;
            }

            for (int i = 0; i < akeyList.Count; i++) {

                string st = (akeyList[i]?.ToString() ?? "");
                // Matching on the key plus a trailing colon keeps segments whole. For example, k =
                // "a" and k1 = "b" give the prefix "a:b:", which removes "a:b:c" (tested as
                // "a:b:c:") but not "a:bc:d".
                if ((st + ":").IndexOf(st1) == 0) {
                    htCache.Remove(akeyList[i]);
                }
            }
        }



        public virtual void RefreshCache() {
            if (htCache == null) {
                htCache = new DSHashtable<DSCacheItem>();
                return;
            }
            var akeyList = htCache.GetKeyList();
            if (akeyList == null || akeyList.Count <= 0) {
                return;
            }


            for (int i = 0; i < akeyList.Count; i++) {

                if (htCache[akeyList[i]] != null && htCache[akeyList[i]] != null) {
                    DSCacheItem sss = (DSCacheItem)htCache[akeyList[i]];

                    if (sss.timeout_date != null && sss.timeout_date < DSDateTime.Now) {
                        htCache.Remove(akeyList[i]);
                    }
                }
            }
        }

        public virtual void Clear() {
            htCache = new DSHashtable<DSCacheItem>();
        }


    }

    public class DSCacheItem {
        public object value;
        public string key;
        public DSDateTime timeout_date;
    }
}
