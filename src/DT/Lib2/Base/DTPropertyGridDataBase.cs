using System.Collections.Generic;
using GALRALIX.DT.Lib2.Ctrl;

namespace GALRALIX.DT.Lib2.Base
{
    /// <summary>
    /// Data behind a DTPropertyGrid: the property specifications it shows, and their values,
    /// which a subclass keeps (OnGetValue/OnSetValue, GetValue/SetValue).
    /// </summary>
    public class DTPropertyGridDataBase
    {
        /// <summary>
        /// The properties in the order they were added.
        /// </summary>
        public class DTPropertyGridCollection : List<DTPropertyGridSpec>
        {
        }

        public DTPropertyGridCollection Properties { get; } = new DTPropertyGridCollection();

        protected virtual void OnGetValue(DTPropertyGridSpecEventArgs e)
        {
        }

        protected virtual void OnSetValue(DTPropertyGridSpecEventArgs e)
        {
        }

        public virtual object GetValue(DTPropertyGridSpec property)
        {
            DTPropertyGridSpecEventArgs e = new DTPropertyGridSpecEventArgs(property, null);
            OnGetValue(e);
            return e.Value;
        }

        public virtual void SetValue(DTPropertyGridSpec property, object v)
        {
            OnSetValue(new DTPropertyGridSpecEventArgs(property, v));
        }
    }
}
