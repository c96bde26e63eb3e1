/*
 * Provides task and thread helpers for the Android app: blocking waits, continuation wrappers,
 * pool-thread launches with optional cancellation or culture context, callback-to-task bridges,
 * marshalling onto the main looper, culture setting and delays. GetDispatcher always returns
 * Looper.MainLooper, so every UI helper chooses between running inline and posting by checking
 * that looper. A null looper means the action runs on the calling thread.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics;

using System.Threading.Tasks;
using System.Threading;

using System.Security.Cryptography;

using Android.App;
using Android.OS;
using Activity = Android.App.Activity;

using System.Globalization;

namespace GALRALIX.Lib.Utils {
    public static class DSAsyncHelper {

        /// <summary>
        /// The returned handler is async void, so the event source cannot wait for func. Control
        /// returns to the source at func's first incomplete await.
        /// </summary>
        public static EventHandler CreateEventHandler(Func<object, EventArgs, Task> func) {
            //Callback handler for android events, which can be safely awaited
            return new EventHandler(async (sender, e) => { await func(sender, e); });
        }

        public static EventHandler CreateEventHandler1(Action<object, EventArgs> func) {
            // Any exception thrown by func is swallowed. The lambda has no await, so func runs to
            // completion synchronously inside the event.
            return new EventHandler(async (sender, e) => { try { func(sender, e); } catch { } });
        }

        public static TResult RunSync<TResult>(this Task<TResult> task) {
            return task.Result;
        }

        public static void RunSync(this Task task) {
            task.Wait();
        }



        public static void RunAsync(this Task task, Func<Task, int> func) {
            // The continuation runs however the task ended, including faulted or cancelled. func
            // gets the original task so it can read its state, and func's int result is discarded.
            task.ContinueWith(_ => func(task));
        }

        public static void RunAsync(this Task task) {
            task.ContinueWith(_ => { });
        }

        public static void RunAsync<TResult>(this Task<TResult> task, Func<Task<TResult>, int> func) {
            task.ContinueWith(_ => func(task));
        }

        public static void RunAsync<TResult>(this Task<TResult> task) {
            task.ContinueWith(_ => { });
        }





        //RunSyncNewThread

        public static void RunSyncNewThread(Action action) {
            Task.Run(action).Wait();
        }

        public static TResult RunSyncNewThread<TResult>(Func<TResult> func) {
            return Task.Run(func).Result;
        }

        public static TResult RunSyncNewThread<TResult>(Func<Task<TResult>> func) {
            // Task.Run unwraps the inner task here, so Result waits for all of func's asynchronous
            // work, not just its start.
            return Task.Run(func).Result;
        }

        public static async Task RunSyncNewThreadAsync(Action action) {
            await Task.Run(action);
        }

        public static async Task<TResult> RunSyncNewThreadAsync<TResult>(Func<TResult> func) {
            return await Task.Run(func);
        }

        public static async Task<TResult> RunSyncNewThreadAsync<TResult>(Func<Task<TResult>> func) {
            return await Task.Run(func);
        }



        //RunAsyncNewThread
        public static Task RunAsyncNewThread(Action action, CancellationTokenSource ct = null) {
            // The token only stops the action from starting. Once the action is running, it must
            // watch the token itself.
            if (ct != null) {
                return Task.Run(action, ct.Token);
            }
            return Task.Run(action);
        }
        public static Task RunAsyncNewThreadCultureAware(Func<Task> action, CancellationTokenSource ct = null) {
            if (ct != null) {
                return Task.Run(async () => {
                    // Installed on the pool thread before action starts, so awaits inside action
                    // resume through that context rather than on bare pool threads.
                    SynchronizationContext.SetSynchronizationContext(new DSCultureAwareSynchronizationContext(-1));
                    await action();
                }, ct.Token);
            }
            return Task.Run(async () => {
                SynchronizationContext.SetSynchronizationContext(new DSCultureAwareSynchronizationContext(-1));
                await action();
            });
        }




		//AsTask
		public static async Task<T> AsTask1<T>(this Action<Action<T>> target) {
			TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
			try {
				// Completes the task when target invokes the callback with its value. A second
				// invocation throws from SetResult, so target must call the callback once.
				target(_ => {
					tcs.SetResult(_);
				});
			} catch (Exception exc) {
				tcs.SetException(exc);
			}
			return await tcs.Task;

		}

		public static async Task AsTask1(this Action target) {
			TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
			try {
				target();
				tcs.TrySetResult(null);
			} catch (Exception exc) {
				tcs.SetException(exc);
			}
			await tcs.Task;
		}





        //IsUIThread
        public static bool IsUIThread() {
            // True only when a main looper exists and the current thread is its thread. The
            // activity and view overloads ignore their argument and run this same check.
            if (Looper.MainLooper == null || !Looper.MainLooper.IsCurrentThread) {
                return false;
            }

            return true;
        }

        public static bool IsUIThread(this Activity activity) {
            if (Looper.MainLooper == null || !Looper.MainLooper.IsCurrentThread) {
                return false;
            }

            return true;
        }

        public static bool IsUIThread(this Android.Views.View view) {
            if (Looper.MainLooper == null || !Looper.MainLooper.IsCurrentThread) {
                return false;
            }

            return true;
        }



        public static void RunOnUIThread(Action action, Activity activity = null) {
            var dispatcher = GetDispatcher(activity);
            if (dispatcher == null) {
                // Without a main looper the action runs inline, and the check below then skips
                // posting, so the action runs exactly once.
                action();
            }

            if (dispatcher != null) {
                if (activity != null) {
                    activity.RunOnUiThread(action);
                    return;
                }
                using (var handler = new Handler(dispatcher)) {
                    handler.Post(action);
                }
            }
        }

        public static async Task RunOnUIThreadAndWait(Func<Task> action, Activity activity = null) {
            var dispatcher = GetDispatcher(activity);
            if (dispatcher == null || dispatcher.IsCurrentThread) {
                await action();
                return;
            }
            var tcs = new TaskCompletionSource<object>();
            // Bridges the posted work back to the caller: tcs completes when action's task
            // finishes and carries its exception, so the outer await observes both.
            Action run = async () => {
                try {
                    await action();
                    tcs.TrySetResult(null);
                } catch (Exception exc) {
                    tcs.TrySetException(exc);
                }
            };
            if (dispatcher != null) {
                if (activity != null) {
                    activity.RunOnUiThread(run);
                    await tcs.Task;
                    return;
                }
                using (var handler = new Handler(dispatcher)) {
                    handler.Post(run);
                }
                await tcs.Task;
            }
        }




        public static async Task RunOnUIThreadAsync(Func<Task> action, Activity activity = null) {
            var dispatcher = GetDispatcher(activity);
            if (dispatcher == null || dispatcher.IsCurrentThread) {
                await action();
                return;
            }
            // Unlike RunOnUIThreadAndWait, the returned task completes once action is queued. The
            // caller neither waits for the action nor sees its exceptions.
            if (dispatcher != null) {
                if (activity != null) {
                    activity.RunOnUiThread(async () => await action());
                    return;
                }
                using (var handler = new Handler(dispatcher)) {
                    handler.Post(async () => await action());
                }
            }
        }


        public static Looper GetDispatcher(this Activity activity) {
            return Looper.MainLooper;
        }




        static public bool IsUIThread(this Xamarin.Forms.VisualElement e) {
            if (Looper.MainLooper == null || !Looper.MainLooper.IsCurrentThread) {
                return false;
            }

            return true;

        }

        static public void RunOnUIThread(Action action, Xamarin.Forms.VisualElement context) {
            // The context element is not used; Xamarin.Forms queues action on the main thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }




        //SetCurrentCulture
        ///culture name to display times, dates and number values e.g. fi-FI, fa-IR, en-US
        public static void SetCurrentCulture(string cultureName = "en-US") {
            try {
                // An unknown culture name makes the CultureInfo constructor throw, and the catch
                // then leaves both cultures unchanged.
                CultureInfo.CurrentCulture = new CultureInfo(cultureName);
                CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture;
            }
            catch {
            }
        }



        public static async Task SleepAsync(int milliseconds) {
            if (milliseconds <= 1) {
                return;
            }

            await Task.Delay(TimeSpan.FromMilliseconds(milliseconds));
        }


        public static async ValueTask SleepAsync1(int milliseconds) {
            if (milliseconds <= 1) {
                return;
            }

            // Under 20 ms the wait is a busy loop on the calling thread via Sleep, so the caller
            // is blocked for that time. From 20 ms on, the delay is awaited.
            if (milliseconds < 20) {
                Sleep(milliseconds);
            }
            else {
                await Task.Delay(TimeSpan.FromMilliseconds(milliseconds));
            }
        }


        public static void Sleep(int milliseconds) {
            if (milliseconds <= 1) {
                return;
            }

            // Short waits spin in Sleep1 instead of calling Thread.Sleep: 2 to 19 ms busy-wait,
            // and 20 ms and above sleep the thread.
            if (milliseconds < 20) {
                Sleep1(milliseconds);
                return;
            }

            Thread.Sleep(milliseconds);
        }

        public static void Sleep1(int milliseconds) {
            if (milliseconds <= 1) {
                return;
            }

            DateTime dt = DateTime.Now;
            TimeSpan ts;
            // Spins on DateTime.Now until the elapsed time reaches the target, keeping a core busy
            // for the whole wait.
            while (true) {
                ts = DateTime.Now - dt;
                if (ts.TotalMilliseconds >= milliseconds) {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the n-th prime by trial division. For n = 3 the loop counts 2, 3 and 5, stops
        /// with num at 6, and the pre-decrement returns 5. An n below 1 returns 0.
        /// </summary>
        public static long Sleep2(int n) {
            if (n < 1) {
                return 0;
            }

            int count = 0;
            long num = 2;
            while (count < n) {
                bool isPrime = true;
                for (long i = 2; i * i <= num; i++) {
                    if (num % i == 0) {
                        isPrime = false;
                        break;
                    }
                }

                if (isPrime) {
                    count++;
                }
                num++;
            }

            return --num;
        }

        public static void Sleep3(int milliseconds) {

            if (milliseconds < 1) {
                return;
            }
            Thread.Sleep(milliseconds);
        }


        public static void Sleep4(int milliseconds) {
            if (milliseconds < 1) {
                return;
            }
            Task.Delay(TimeSpan.FromMilliseconds(milliseconds)).Wait();
        }


        /// <summary>
        /// Uses the default scheduler with no options. StartNew through it runs work on the thread
        /// pool, where no synchronization context is installed, so awaits inside func never try to
        /// resume on the blocked caller's context.
        /// </summary>
        static readonly TaskFactory _myTaskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        public static TResult RunSync1<TResult>(Func<Task<TResult>> func) {
            // Unwrap waits for func's inner task, and GetAwaiter().GetResult() rethrows the
            // original exception rather than an AggregateException.
            return _myTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static void RunSync1(Func<Task> func) {
            _myTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }


        public static TResult RunSync2<TResult>(Func<Task<TResult>> func) {
            // Captured on the calling thread and applied on the pool thread before func starts, so
            // func's synchronous part formats with the caller's cultures.
            var cultureUi = CultureInfo.CurrentUICulture;
            var culture = CultureInfo.CurrentCulture;
            return _myTaskFactory.StartNew(() => {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = cultureUi;
                return func();
            }).Unwrap().GetAwaiter().GetResult();
        }



    

    }
}
