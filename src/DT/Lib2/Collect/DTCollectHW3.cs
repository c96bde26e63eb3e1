/*
 * Defines a subclass of DTCollectHW5 that adds no behavior of its own; both constructors pass
 * their arguments straight to the matching base constructors.
 */
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.Algo;
using GALRALIX.DT.Lib1.Collect;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.HW;
using GALRALIX.DT.Lib1.HW;
using GALRALIX.Lib;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Serial;
using GALRALIX.Lib.Util;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTCollectHW3 : DTCollectHW5
    {
        public DTCollectHW3(IDSContext c) : base(c)
        {
        }

        /// <summary>
        /// The connection and options reach the base unchanged, with no checks here.
        /// </summary>
        public DTCollectHW3(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co) : base(c, conn1, co)
        {
        }
    }
}
