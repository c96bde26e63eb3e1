using System.Collections.Generic;
using System.IO;
using Host;
using Xunit;

namespace DT.Tests
{
    /// <summary>
    /// Tests in the "phone" collection never run in parallel, since each starts its own phone.
    /// </summary>
    [Collection("phone")]
    public class StartLoginTests
    {
        [Fact]
        public void TheStartShowsTheLoginPage()
        {
            var phone = new Phone(Path.Combine(Path.GetTempPath(), "dt-start-" + Path.GetRandomFileName()), new Dictionary<string, string>());
            phone.Start();
            // the welcome page shows the login page after a moment of its own
            string screen = phone.Shows("E-mail: [");
            Assert.Contains("Password: [", screen);
            Assert.Contains("Login", screen);
            // The login page must survive a sleep and resume.
            phone.Do("sleep");
            Assert.Contains("Password: [", phone.Do("resume"));
        }
    }
}
