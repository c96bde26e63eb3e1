using System.Globalization;
using System.Threading;

namespace GALRALIX.Lib.Utils {
    /// <summary>
    /// Runs posted continuations on the thread pool with the culture of the thread that created it
    /// (or of the given LCID), so number and date formats stay the same after an await.
    /// </summary>
    public class DSCultureAwareSynchronizationContext : SynchronizationContext {

        readonly CultureInfo culture;
        readonly CultureInfo uiCulture;

        /// <summary>
        /// A negative lcid keeps the creating thread's cultures.
        /// </summary>
        public DSCultureAwareSynchronizationContext(int lcid) {
            culture = lcid < 0 ? CultureInfo.CurrentCulture : new CultureInfo(lcid);
            uiCulture = lcid < 0 ? CultureInfo.CurrentUICulture : culture;
        }

        public override void Post(SendOrPostCallback d, object state) {
            ThreadPool.QueueUserWorkItem(_ => Run(d, state));
        }

        public override void Send(SendOrPostCallback d, object state) {
            Run(d, state);
        }

        public override SynchronizationContext CreateCopy() {
            return this;
        }

        void Run(SendOrPostCallback d, object state) {
            SynchronizationContext previous = Current;
            CultureInfo c = CultureInfo.CurrentCulture, uc = CultureInfo.CurrentUICulture;
            try {
                SetSynchronizationContext(this);
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = uiCulture;
                d(state);
            }
            finally {
                CultureInfo.CurrentCulture = c;
                CultureInfo.CurrentUICulture = uc;
                SetSynchronizationContext(previous);
            }
        }
    }
}
