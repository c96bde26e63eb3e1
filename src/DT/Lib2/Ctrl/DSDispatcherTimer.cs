/*
 * Wraps System.Timers.Timer behind a dispatcher-timer style surface: each Elapsed event is
 * forwarded to Tick, IsEnabled mirrors Enabled, and Interval converts between TimeSpan and the
 * base class's millisecond double.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System;
using System.Timers;
using Xamarin.Essentials;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DSDispatcherTimer : System.Timers.Timer
    {
        public DSDispatcherTimer() {
            base.Elapsed += OnElapsed;
        }


        void OnElapsed(object sender, ElapsedEventArgs e)
        {
            if (Tick != null) {
                Tick(sender, e);
            }
        }


        public bool IsEnabled {
            get { return (this.Enabled); }
            set { this.Enabled = value; }
        }

        public TimeSpan Interval {
            // The base milliseconds are truncated to int, so 1500.7 ms reads back as 1500 ms.
            get { return (new TimeSpan(0, 0, 0, 0, (int)base.Interval)); }
            set { base.Interval = value.TotalMilliseconds; }
        }

        public event EventHandler<Object> Tick;
    }
}
