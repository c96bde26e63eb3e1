/*
 * Pairs an event list with a test procedure; both start null, and the two-argument constructor
 * stores the given references unchanged.
 */
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    public class DTChannelMarkers
    {
        public DSArrayListEvent EventList = null;
        public IDTTestProcedure TestProcedure = null;

        public DTChannelMarkers()
        {

        }

        public DTChannelMarkers(DSArrayListEvent el, IDTTestProcedure tp)
        {
            EventList = el;
            TestProcedure = tp;
        }
    }
}
