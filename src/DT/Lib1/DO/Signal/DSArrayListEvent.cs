/*
 * Typed list of IDTEvent items, built on the generic DSArrayList base.
 */
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    public class DSArrayListEvent : DSArrayList<IDTEvent>
    {
        public DSArrayListEvent() : base() { }

    }
}
