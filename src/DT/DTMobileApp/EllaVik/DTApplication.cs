/*
 * Android application object that runs before any activity. It installs process-wide hooks:
 * certificate validation for .NET HTTP calls, reporting of unhandled .NET and Java exceptions, and
 * a log line on process exit. It also registers itself for activity lifecycle callbacks so the
 * current-activity plugin always points at the activity most recently created, started or resumed.
 * The default context and the plugin's activity are static state that the rest of the app reads.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using GALRALIX.DT.DTMobileApp.EllaVik.Droid;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Droid.Services;
using GALRALIX.Lib.Droid.Utils;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.HTTP;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Forms;

namespace GALRALIX.DT.DTMobileApp.EllaVik
{
    /// <summary>
    /// Android creates this class under the Java name given in Name, so anything that refers to the
    /// application by that name must change with it.
    /// </summary>
    [Application(Label = "EllaVik"
                    , Icon = "@drawable/EllaVikIcon_48"
                    , Theme = "@android:style/Theme.Holo.Light"
                    , Enabled = true
                    , Name = "ds.dt.ellavik.DTApplication"
                    , LargeHeap = true
                    )]
    public class DTApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
    {
        //---------------------------------------------------------------------
        public DTApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer){}

        //---------------------------------------------------------------------
        public override void OnCreate()
        {
            DSLog.Log(1, "DTApplication", "OnCreate()","1");
            base.OnCreate();
            // The On* methods below are only called after this registration. OnTerminate removes
            // it again.
            this.RegisterActivityLifecycleCallbacks(this);
            // Stored before any activity exists, so code running during startup already has a
            // context to use.
            DSUIContextWrapper.aContextDefault = this;
            ServicePointManager.ServerCertificateValidationCallback += (a, b, c, d) =>
            {
                // A certificate passes only with no policy errors. A chain error or a host name
                // mismatch makes the connection fail.
                return d == SslPolicyErrors.None;
            };
            //-------------------------------------------------------------------------
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
            {
                // Handles managed exceptions that reach the Java side and reports them at level 1
                // with an empty detail text.
                DTUtilsStatic.SendExceptionError("AndroidEnvironment.UnhandledExceptionRaiser()", "", args.Exception, 1);
            };
            //-------------------------------------------------------------------------
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // ExceptionObject is typed as object and need not be an Exception. Only real
                // exceptions are sent as error reports.
                if (args.ExceptionObject is System.Exception)
                {
                    DTUtilsStatic.SendExceptionError("AndroidEnvironment.UnhandledException()", "", (System.Exception)args.ExceptionObject, 1);
                }
                else
                {
                    // Any other thrown object is logged as text. A null object is logged as an
                    // empty string.
                    DSLog.Log(1, "AppDomain.CurrentDomain.UnhandledException()", "", args.ExceptionObject != null ? args.ExceptionObject.ToString() : "");
                }
            };


            //-------------------------------------------------------------------------
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                DSLog.Log(1, "AppDomain.CurrentDomain.ProcessExit()", "", "");
            };
            //-------
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new DTUncaughtExceptionHandler { previous = Java.Lang.Thread.DefaultUncaughtExceptionHandler };
        }

        //---------------------------------------------------------------------
        public override void OnTerminate()
        {
            base.OnTerminate();
            // Pairs with the registration in OnCreate.
            this.UnregisterActivityLifecycleCallbacks(this);
        }

        //---------------------------------------------------------------------
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // Created, started and resumed all overwrite the plugin's activity. Paused, stopped
            // and destroyed leave it unchanged, so it can still refer to an activity that is no
            // longer in front.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        //---------------------------------------------------------------------
        public void OnActivityDestroyed(Activity activity)
        {
        }

        //---------------------------------------------------------------------
        public void OnActivityPaused(Activity activity)
        {
        }

        //---------------------------------------------------------------------
        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        //---------------------------------------------------------------------
        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        //---------------------------------------------------------------------
        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        //---------------------------------------------------------------------
        public void OnActivityStopped(Activity activity)
        {
        }

        //---------------------------------------------------------------------
        public class DTUncaughtExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
        {
            /// <summary>
            /// Captured when this handler replaces the default in OnCreate. It may be null.
            /// </summary>
            public Java.Lang.Thread.IUncaughtExceptionHandler previous;

            /// <summary>
            /// Set as the default handler for every Java thread. It logs the throwable with its
            /// stack trace, then hands it to the earlier default, which ends the process.
            /// </summary>
            public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable e)
            {
                // Both the throwable's text and its stack trace are written, because the text
                // alone does not include the trace.
                DSLog.Log(1, "AndroidEnvironment.UnhandledExceptionRaiser()", "", e + ":" + e.StackTrace);
                // When no earlier default was captured, the throwable is only logged.
                previous?.UncaughtException(thread, e);
            }
        }
    }
}

namespace GALRALIX.DT.DTMobileApp.EllaVik.Droid
{
}
