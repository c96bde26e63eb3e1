using Android.OS;
using Xamarin.Forms;

namespace DT.Tests
{
    /// <summary>
    /// The app's main thread: one Looper for the whole run, as a phone has one, with Forms initialised on it.
    /// Every test class and the host's Phone post to it; two Looper threads would run Forms layouts side by side.
    /// </summary>
    static class MainThread
    {
        static readonly Lazy<Task> started = new Lazy<Task>(() =>
        {
            if (Looper.MainLooper != null) return Task.CompletedTask;
            var ready = new TaskCompletionSource();
            Android.Content.Context.HostDataFolder = Directory.CreateTempSubdirectory("dt-main").FullName;
            new Thread(() =>
            {
                Looper.PrepareMainLooper();
                Forms.Init(new Android.App.Activity(), null);
                ready.SetResult();
                Looper.Loop();
            }) { IsBackground = true, Name = "main" }.Start();
            return ready.Task;
        });

        public static Task Started => started.Value;

        public static async Task Run(Func<Task> f)
        {
            await Started;
            var done = new TaskCompletionSource();
            new Handler(Looper.MainLooper).Post(async () =>
            {
                try { await f(); done.SetResult(); }
                catch (Exception e) { done.SetException(e); }
            });
            await done.Task;
        }
    }
}
