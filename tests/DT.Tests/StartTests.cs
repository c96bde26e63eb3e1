using System.IO;
using Android.App;
using Android.OS;
using Host;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DT.Tests
{
    [Collection("phone")]
    public class StartTests
    {
        // A launcher activity of the plainest kind, started through the host's own start path.
        [Activity(MainLauncher = true)]
        public class TwoPagesActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle bundle)
            {
                base.OnCreate(bundle);
                Forms.Init(this, bundle);
                var first = new ContentPage { Title = "First" };
                first.Content = new Button { Text = "Next", Command = new Command(async () =>
                {
                    await first.Navigation.PushAsync(new ContentPage { Title = "Second", Content = new Label { Text = "Hello" } });
                    await first.DisplayAlert("Pushed", "", "OK");
                }) };
                first.ToolbarItems.Add(new ToolbarItem { Text = "About", Command = new Command(async () =>
                    await first.Navigation.PushModalAsync(new ContentPage { Title = "About", Content = new Entry { Placeholder = "Name" } })) });
                LoadApplication(new Xamarin.Forms.Application { MainPage = new NavigationPage(first) });
            }
        }

        [Fact]
        public void PagesAreCreatedAndNavigatedUnderFormsInit()
        {
            var phone = new Phone(Path.Combine(Path.GetTempPath(), "dt-start-" + Path.GetRandomFileName()), null, typeof(TwoPagesActivity).Assembly);
            Assert.Contains("=== First", phone.Start());
            string second = phone.Do("tap Next");
            Assert.Contains("=== Second", second);
            Assert.Contains("Hello", second);
            Assert.Contains("--- alert: Pushed [OK]", second);
            Assert.DoesNotContain("alert", phone.Do("answer OK"));
            Assert.Contains("=== First", phone.Do("back"));
            Assert.Contains("=== About", phone.Do("tap About"));
            Assert.Contains("Name: [Ann]", phone.Do("type Name Ann"));
            Assert.Contains("=== First", phone.Do("back"));
        }
    }
}
