using System.Collections.Generic;
using System.IO;
using Host;
using Xunit;

namespace DT.Tests
{
    [Collection("phone")]
    public class StartLoginTests
    {
        sealed class Uncaught : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
        {
            public Java.Lang.Throwable Last;

            public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable ex) { Last = ex; }
        }

        [Fact]
        public void TheStartShowsTheLoginPage()
        {
            // Android's own default handler for uncaught Java exceptions, the one that ends the process
            var android = new Uncaught();
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = android;
            var phone = new Phone(Path.Combine(Path.GetTempPath(), "dt-start-" + Path.GetRandomFileName()), new Dictionary<string, string>());
            phone.Start();
            // the app's handler logs an uncaught exception and hands it on to Android's
            var e = new Java.Lang.Throwable("failed");
            Java.Lang.Thread.DefaultUncaughtExceptionHandler.UncaughtException(new Java.Lang.Thread(), e);
            Assert.Same(e, android.Last);
            // the welcome page shows the login page after a moment of its own
            string screen = phone.Shows("E-mail: [");
            Assert.Contains("Password: [", screen);
            Assert.Contains("Login", screen);
            phone.Do("sleep");
            Assert.Contains("Password: [", phone.Do("resume"));
        }
    }
}
