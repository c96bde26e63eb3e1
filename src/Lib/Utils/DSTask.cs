/*
 * Subclasses Task and forwards every constructor unchanged, so a DSTask behaves as a plain Task
 * built with the same arguments.
 */
using System;
using System.Net.Sockets;

using System.Threading.Tasks;
using System.Threading;

using System.Security.Cryptography;

using Android.App;
using Android.OS;


namespace GALRALIX.Lib.Utils {
    public class DSTask : Task {
        /// <summary>
        /// As with Task, these constructors create an unstarted task, which runs only after Start
        /// or RunSynchronously is called.
        /// </summary>
        public DSTask(Action action) : base(action) {
        }

        public DSTask(Action action, CancellationToken cancellationToken) : base(action, cancellationToken) {
        }

        public DSTask(Action action, TaskCreationOptions creationOptions) : base(action, creationOptions) {
        }

        /// <summary>
        /// The state object is passed to action as its argument when the task runs, and is also
        /// visible as AsyncState.
        /// </summary>
        public DSTask(Action<object> action, object state) : base(action, state) {
        }

        public DSTask(Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions) : base(action, cancellationToken, creationOptions) {
        }

        public DSTask(Action<object> action, object state, CancellationToken cancellationToken) : base(action, state, cancellationToken) {
        }

        public DSTask(Action<object> action, object state, TaskCreationOptions creationOptions) : base(action, state, creationOptions) {
        }

        public DSTask(Action<object> action, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions) : base(action, state, cancellationToken, creationOptions) {
        }
    }
}
