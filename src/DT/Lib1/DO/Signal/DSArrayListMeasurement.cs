/*
 * Typed list of DTMeasurement items, built on the generic DSArrayList base.
 */
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    public class DSArrayListMeasurement : DSArrayList<DTMeasurement>
    {
        public DSArrayListMeasurement() : base() { }
        
    }
}
