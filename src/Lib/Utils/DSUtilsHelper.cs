/*
 * Extension that runs a Type subclass check through its TypeInfo.
 */
using System;
using System.Reflection;

namespace GALRALIX.Lib.Utils {
    public static class DSUtilsHelper {
		public static bool IsSubclassOf(this System.Type t, System.Type t1) {
			return t.GetTypeInfo().IsSubclassOf(t1);
		}
	}
}
