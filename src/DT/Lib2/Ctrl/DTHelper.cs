/*
 * Extension methods that let any IDTObject read settings, permissions and translated text through
 * its application context, and convert values through DSConvert. Every context-based call resolves
 * the context again through GetAppContext, so an object that is none of the three known types
 * reads from the default context returned by MivoNexContext.G().
 */
using System;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public static class DTHelper
    {
        /// <summary>
        /// Each known DTView, DTPage or DTObjectBase goes to its own context. Any other object,
        /// including null, falls back to MivoNexContext.G() with no arguments.
        /// </summary>
        public static MivoNexContext GetAppContext(this IDTObject c)
        {
            if (c is DTView)
            {
                return ((DTView)c).GetAppContext();
            }
            else if (c is DTPage)
            {
                return ((DTPage)c).GetAppContext();
            }
            else if (c is DTObjectBase)
            {
                return ((DTObjectBase)c).GetAppContext();
            }
            else
            {
                return MivoNexContext.G();
            }
        }
        public static MivoNexSessionContext GetAppSessionContext(this IDTObject c)
        {
            return c.GetAppContext().GetAppSessionContext();
        }
        public static string GetPropString(this IDTObject c, string key_type, string cat, string k, string default_value)
        {
            return c.GetAppContext().GetPropString(key_type, cat, k, default_value);
        }
        public static Int64 GetPropInt(this IDTObject c, string key_type, string cat, string k, Int64 default_value = 0)
        {
            return c.GetAppContext().GetPropInt(key_type, cat, k, default_value);
        }
        public static Int64 CheckPermission(this IDTObject c, String k, Int64 default_value = 0)
        {
            return c.GetAppContext().CheckPermission(k, default_value);
        }
        public static string GetText(this IDTObject c, string s)
        {
            return c.GetAppContext().GetText(s);
        }
        /// <summary>
        /// The receiver is not used; these conversions only make DSConvert callable as this.ToInt
        /// and similar from inside IDTObject classes.
        /// </summary>
        public static int ToInt(this IDTObject c, object o, int default_value=0)
        {
            return DSConvert.ToInt(o, default_value);
        }
        public static Int64 ToInt64(this IDTObject c, object o, Int64 default_value = 0)
        {
            return DSConvert.ToInt64(o, default_value);
        }
        public static double ToDouble(this IDTObject c, object o, double default_value=0)
        {
            return DSConvert.ToDouble(o, default_value);
        }
        /// <summary>
        /// Units and property writes go through the context's Properties object rather than through
        /// a method on the context itself.
        /// </summary>
        public static int GetUnits(this IDTObject c)
        {
            return c.GetAppContext().Properties.GetUnits();
        }

        /// <summary>
        /// isLocalSettingsMode is passed through unchanged, with -1 as its default here.
        /// </summary>
        public static void SetPropString(this IDTObject c, string key_type, string cat, string k, string s, int isLocalSettingsMode=-1)
        {
            c.GetAppContext().Properties.SetPropString(key_type, cat, k, s, isLocalSettingsMode);
        }
    } //end class
}
