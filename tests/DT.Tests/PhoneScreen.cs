using Host;
using Xunit;

namespace DT.Tests
{
    /// <summary>What a test waits for on the phone's screen, and the login it types there.</summary>
    static class PhoneScreen
    {
        // The screen once it shows text: a page may still be filling in (from the server, or after a timer of its own)
        // when the phone's main thread falls quiet.
        public static string Shows(this Phone phone, string text)
        {
            string screen = null;
            Assert.True(SpinWait.SpinUntil(() => (screen = phone.Do("wait 0")).Contains(text), 30000), "the screen never showed " + text + ":\n" + screen);
            return screen;
        }

        // The welcome page shows the login page after a moment of its own; the login ends on the home page.
        public static void LogIn(this Phone phone, string user, string password)
        {
            phone.Shows("E-mail: [");
            phone.Do("type E-mail " + user);
            phone.Do("type Password " + password);
            phone.Do("tap Login");
            phone.Shows("[menu]");
        }
    }
}
