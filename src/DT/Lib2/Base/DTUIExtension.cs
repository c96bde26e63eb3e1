/*
 * Adds extension methods to DSControl and DSPage. They reach the application's MivoNexContext
 * through the object's DSC and forward property, text and unit lookups to it. Number conversions
 * delegate to DSConvert. The two groups of methods are the same apart from the receiver type.
 */
using System;
using System.Runtime.CompilerServices;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.UI;
using GALRALIX.DT.Lib2.Ctrl;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Base
{
    public static class DTUIExtension
    {

         
        public static MivoNexContext GetAppContext(this DSControl t)
        {
            // A null control passes a null context to MivoNexContext.G instead of throwing here.
            return MivoNexContext.G(t != null ? t.DSC : null);
        }


		
        /// <summary>
        /// The call chain resolves the app context anew on every lookup rather than caching it.
        /// </summary>
        public static string GetPropString(this DSControl t, string key_type, string cat, string k, string default_value)
        {
            return t.GetAppContext().GetPropString(key_type, cat, k, default_value);
        }

		
        public static string GetText(this DSControl t, string s)
        {
            return t.GetAppContext().GetText(s);
        }

		
        /// <summary>
        /// The receiver is not used by the conversions; it only makes them callable as members of a
        /// control. default_value is passed to DSConvert unchanged.
        /// </summary>
        public static int ToInt(this DSControl t, object o, int default_value = 0)
        {
            return DSConvert.ToInt(o, default_value);
        }

        public static Int64 ToInt64(this DSControl t, object o, long default_value = 0)
        {
            return DSConvert.ToInt64(o, default_value);
        }


		
        public static double ToDouble(this DSControl t, object o, double default_value = 0)
        {
            return DSConvert.ToDouble(o, default_value);
        }

		
        /// <summary>
        /// Units come from the same app properties object that supplies the language for text
        /// lookups.
        /// </summary>
        public static int GetUnits(this DSControl t)
        {
            return t.GetAppContext().Properties.GetUnits();
        }


		
        /// <summary>
        /// Like the DSControl overload, a null page passes a null context to MivoNexContext.G
        /// instead of throwing here.
        /// </summary>
        public static MivoNexContext GetAppContext(this DSPage t)
        {
            return MivoNexContext.G(t != null ? t.DSC : null);
        }


		
        public static string GetPropString(this DSPage t, string key_type, string cat, string k, string default_value)
        {
            return t.GetAppContext().GetPropString(key_type, cat, k, default_value);
        }


		
        public static string GetText(this DSPage t, string s)
        {
            return t.GetAppContext().GetText(s);
        }

		
        /// <summary>
        /// As with controls, the page receiver is ignored by the conversions, which only forward to
        /// DSConvert.
        /// </summary>
        public static int ToInt(this DSPage t, object o, int default_value = 0)
        {
            return DSConvert.ToInt(o, default_value);
        }

        public static Int64 ToInt64(this DSPage t, object o, long default_value = 0)
        {
            return DSConvert.ToInt64(o, default_value);
        }


		
        public static double ToDouble(this DSPage t, object o, double default_value = 0)
        {
            return DSConvert.ToDouble(o, default_value);
        }

		
        public static int GetUnits(this DSPage t)
        {
            return t.GetAppContext().Properties.GetUnits();
        }

    }
}
