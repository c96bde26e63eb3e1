/*
 * Clears the thread's synchronization context for the span of a using block and restores the
 * previous one on Dispose. Both steps act on whichever thread runs them.
 */
using System;
using System.Net.Sockets;

using System.Threading;

using System.Security.Cryptography;


namespace GALRALIX.Lib.Utils {
    public sealed class DSNoSyncrhonizationContext : IDisposable {

        SynchronizationContext previousSyncrhonizationContext;

        public DSNoSyncrhonizationContext() {
            previousSyncrhonizationContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
        }


        public void Dispose() {
            SynchronizationContext.SetSynchronizationContext(previousSyncrhonizationContext);
        }
    }
}
