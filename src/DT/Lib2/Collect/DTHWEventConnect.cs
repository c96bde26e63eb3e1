/*
 * A multi-device connection with a public data-change handler, which UnInitialize clears before
 * the base teardown runs.
 */
using System;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWEventConnect : DTHWMultiConnectBase
    {
        public EventHandler onDataChange;
        public DTHWEventConnect()
        {
        }
        public override async Task<int> UnInitialize()
        {
            onDataChange = null;
            return await base.UnInitialize();
        }
    }
}
