/*
 * A page base class that resolves its application context from its DSC and carries a table of
 * named parameters. Parameters arrive either as a DSHashtable through SetParams or as an
 * "&"-separated "key=value" string through the bindable ParamsString, which is parsed and passed
 * to SetParams. SetParams then writes the table's string form back into the bindable property. The
 * GetParam family reads single entries and converts them with DSConvert, returning null or the
 * default when no table has been set.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using GALRALIX.Lib;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;

using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Ctrl
{
    [ComVisible(false)]
    public class DTPage : DSPage
    {
        /// <summary>
        /// Guards SetParams against re-entry: its SetValue fires the propertyChanging callback,
        /// which assigns ParamsString and would otherwise call SetParams again.
        /// </summary>
        protected bool setParamsInProgress = false;

        public DTPage(IDSContext contx) : base(contx)
        {
        }

        public DTPage() : base()
        {
        }

        protected override void Dispose(bool disposing)
        {
            this.Params = null;

            base.Dispose(disposing);
        }

        public virtual MivoNexContext GetAppContext()
        {
            return MivoNexContext.G(this.DSC);
        }
        public virtual MivoNexSessionContext GetAppSessionContext()
        {
            return this.GetAppContext().GetAppSessionContext();
        }

        public string GetPropString(string key_type, string cat, string k, string default_value)
        {
            return this.GetAppContext().GetPropString(key_type, cat, k, default_value);
        }
        public Int64 GetPropInt(string key_type, string cat, string k, Int64 default_value=0)
        {
            return this.GetAppContext().GetPropInt(key_type, cat, k, default_value);
        }
        public Int64 CheckPermission(String k, Int64 default_value = 0)
        {
            return this.GetAppContext().CheckPermission(k, default_value);
        }
        public virtual bool GetPropBool(string key_type, string cat, string k, string default_value=null)
        {
            return this.GetAppContext().GetPropBool(key_type, cat, k, default_value);
        }
        public virtual Int64 GetAppSettingInt(String key)
        {
            return this.GetAppContext().GetAppSettingInt(key);
        }
        /// <summary>
        /// Falls back to MivoNexContext.Global when this page has no context.
        /// </summary>
        public String GetText(String s)
        {
            MivoNexContext app = this.GetAppContext();

            if (app == null)
            {
                return MivoNexContext.Global.GetText(s);
            }
            else
            {
                return app?.GetText(s);
            }
        }
        public virtual object GetMivoNexObject(String key)
        {
            return this.GetAppContext().GetMivoNexObject(key);
        }

        /// <summary>
        /// A value set from a binding or XAML passes through propertyChanging into the ParamsString
        /// setter, so bound strings are also parsed into Params.
        /// </summary>
        public static BindableProperty ParamsStringProperty = BindableProperty.Create(
                        propertyName: "ParamsString",
                        returnType: typeof(String),
                        declaringType: typeof(DTPage),
                        defaultValue: String.Empty,
                        propertyChanging: (d, oldValue, newValue) => ((DTPage)d).ParamsString = (string)newValue);

        public String ParamsString
        {
            get
            {
                return GetValue(ParamsStringProperty) as String;
            }
            set
            {
                this.SetParams(DSHashtable.FromString(value, "&", "="));
            }
        }

        /// <summary>
        /// Null until SetParams runs, and cleared again on Dispose.
        /// </summary>
        protected DSHashtable Params { get; set; } = null;

        /// <summary>
        /// Example: ParamsString = "id=5&amp;mode=edit" parses to a table holding id and mode,
        /// stores it, and sets the bindable value to that table's ToString(). Passing null stores
        /// null in both.
        /// </summary>
        public virtual void SetParams(DSHashtable ht)
        {
            if (setParamsInProgress)
            {
                return;
            }

            setParamsInProgress = true;

            Params = ht;

            SetValue(ParamsStringProperty, (ht == null ? null : ht.ToString()));

            setParamsInProgress = false;
        }
        public virtual Object GetParam(string k)
        {
            if (Params == null)
            {
                return null;
            }
            else
            {
                return Params[k];
            }
        }
        public int GetParamInt(string k, int default_value=0)
        {
            return DSConvert.ToInt(GetParam(k), default_value);
        }
        public Int64 GetParamInt64(string k, Int64 default_value=0)
        {
            return DSConvert.ToInt64(GetParam(k), default_value);
        }
        public double GetParamDouble(string k, int default_value = 0)
        {
            return DSConvert.ToDouble(GetParam(k), default_value);
        }
        public string GetParamStr(string k)
        {
            return DSConvert.GetString(GetParam(k));
        }
        /// <summary>
        /// The cast relies on a conversion from string defined by DSDateTime.
        /// </summary>
        public DSDateTime GetParamDateTime(string k)
        {
            return (DSDateTime)DSConvert.GetString(GetParam(k));
        }
    }
}
