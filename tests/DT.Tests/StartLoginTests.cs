using System.Collections.Generic;
using System.IO;
using Host;
using Xunit;

namespace DT.Tests
{
    [Collection("phone")]
    public class StartLoginTests
    {
        [Fact]
        public void TheStartShowsTheLoginPage()
        {
            var phone = new Phone(Path.Combine(Path.GetTempPath(), "dt-start-" + Path.GetRandomFileName()), new Dictionary<string, string>());
            phone.Start();
            // the welcome page shows the login page after a moment of its own
            string screen = null;
            Assert.True(SpinWait.SpinUntil(() => (screen = phone.Do("wait 0")).Contains("E-mail: ["), 30000), screen);
            Assert.Contains("Password: [", screen);
            Assert.Contains("Login", screen);
            phone.Do("sleep");
            Assert.Contains("Password: [", phone.Do("resume"));
        }
    }
}
