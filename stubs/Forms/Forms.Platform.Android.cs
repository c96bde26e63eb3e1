// Stand-in for Xamarin.Forms.Platform.Android (the Android platform of Xamarin.Forms 5, shipped
// only for MonoAndroid). Forms.Init gives Xamarin.Forms what a platform gives it: Device.PlatformServices
// (main-thread queue and timers on the main Looper, named sizes, hashes, streams), Device.Info and
// the idiom, and the system styles provider. FormsAppCompatActivity.LoadApplication makes the app
// current and drives its life cycle from the activity's as Android does: the first start sends
// Start, a stop sends Sleep, a restart sends Resume. Its screen is the host's: pages are marked
// platform-enabled and laid out at the phone's size as they appear, and nothing is drawn.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AOS = global::Android.OS;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		public static global::Android.Content.Context Context { get; private set; }

		public static void Init(global::Android.Content.Context activity, AOS.Bundle bundle)
		{
			Context = activity;
			if (IsInitialized) return;
			if (AOS.Looper.MainLooper == null) throw new InvalidOperationException("Forms.Init needs the main Looper");
			Device.PlatformServices = new AndroidPlatformServices(activity);
			Device.Info = new AndroidDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Device.SetFlowDirection(FlowDirection.LeftToRight);
			DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
			IsInitialized = true;
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	sealed class AndroidDeviceInfo : DeviceInfo
	{
		// A phone of 1080 x 1920 pixels at 420 dpi.
		public override Size PixelScreenSize => new Size(1080, 1920);

		public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

		public override double ScalingFactor => 2.625;
	}

	sealed class AndroidTicker : Ticker
	{
		readonly AOS.Handler handler = new AOS.Handler(AOS.Looper.MainLooper);
		readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		bool enabled;

		protected override void EnableTimer()
		{
			if (enabled) return;
			enabled = true;
			handler.PostDelayed(Tick, 16);
		}

		protected override void DisableTimer() { enabled = false; }

		void Tick()
		{
			if (!enabled) return;
			SendSignals(clock.ElapsedMilliseconds);
			if (enabled) handler.PostDelayed(Tick, 16);
		}
	}

	sealed class AndroidPlatformServices : IPlatformServices
	{
		static readonly HttpClient http = new HttpClient();
		readonly global::Android.Content.Context context;
		readonly AOS.Handler main = new AOS.Handler(AOS.Looper.MainLooper);

		public AndroidPlatformServices(global::Android.Content.Context context) { this.context = context; }

		public bool IsInvokeRequired => !AOS.Looper.MainLooper.IsCurrentThread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) { main.Post(action); }

		public Ticker CreateTicker() { return new AndroidTicker(); }

		public Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }

		public string GetHash(string input) { return GetMD5Hash(input); }

		public string GetMD5Hash(string input)
		{
			var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
			return string.Concat(bytes.Select(b => b.ToString("x2")));
		}

		// Android's text sizes in scaled pixels.
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Subtitle: return 16;
				case NamedSize.Title: return 24;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) { return Color.Default; }

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
			if (!response.IsSuccessStatusCode) return null;
			return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
		}

		public IIsolatedStorageFile GetUserStoreForApplication() { return new FolderStorage(context.FilesDir.AbsolutePath); }

		/// <summary>No browser here: the address is written where the host shows the screen.</summary>
		public void OpenUriAction(Uri uri) { Console.WriteLine("[opened " + uri + "]"); }

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			long ms = (long)interval.TotalMilliseconds;
			void Run()
			{
				if (callback()) main.PostDelayed(Run, ms);
			}
			main.PostDelayed(Run, ms);
		}

		public void QuitApplication() { (context as global::Android.App.Activity)?.Finish(); }

		/// <summary>Text is measured at an average glyph width of 0.55 em, lines of 1.17 em; other
		/// views take 40 x 40.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			string text = null;
			double fontSize = 14;
			switch (view)
			{
				case Label l: text = l.Text ?? l.FormattedText?.ToString(); fontSize = l.FontSize; break;
				case Button b: text = b.Text; fontSize = b.FontSize; break;
				case Entry e: text = string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text; fontSize = e.FontSize; break;
			}
			if (text == null) return new SizeRequest(new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint)));
			double w = text.Length * fontSize * 0.55, line = fontSize * 1.17;
			double lines = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? 1 : Math.Max(1, Math.Ceiling(w / widthConstraint));
			if (!double.IsInfinity(widthConstraint) && widthConstraint > 0) w = Math.Min(w, widthConstraint);
			return new SizeRequest(new Size(w, lines * line));
		}
	}

	/// <summary>Xamarin.Forms' file store (image cache), in the app's files folder.</summary>
	sealed class FolderStorage : IIsolatedStorageFile
	{
		readonly string root;

		public FolderStorage(string root) { this.root = root; }

		string P(string path) { return Path.Combine(root, path); }

		public Task CreateDirectoryAsync(string path)
		{
			Directory.CreateDirectory(P(path));
			return Task.CompletedTask;
		}

		public Task<bool> GetDirectoryExistsAsync(string path) { return Task.FromResult(Directory.Exists(P(path))); }

		public Task<bool> GetFileExistsAsync(string path) { return Task.FromResult(File.Exists(P(path))); }

		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) { return Task.FromResult((DateTimeOffset)File.GetLastWriteTimeUtc(P(path))); }

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
		{
			return Task.FromResult((Stream)new FileStream(P(path), mode, access));
		}

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return Task.FromResult((Stream)new FileStream(P(path), mode, access, share));
		}
	}

	/// <summary>The styles Device.Styles names, with Android's text sizes.</summary>
	sealed class ResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			var d = new ResourceDictionary();
			void Add(string key, double size)
			{
				var s = new Style(typeof(Label));
				s.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
				d[key] = s;
			}
			Add(Device.Styles.TitleStyleKey, 24);
			Add(Device.Styles.SubtitleStyleKey, 16);
			Add(Device.Styles.BodyStyleKey, 14);
			Add(Device.Styles.CaptionStyleKey, 12);
			Add(Device.Styles.ListItemTextStyleKey, 16);
			Add(Device.Styles.ListItemDetailTextStyleKey, 14);
			return d;
		}
	}

	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		enum State { None, Created, Started, Stopped, Restarted }

		public static int ToolbarResource { get; set; }

		public static int TabLayoutResource { get; set; }

		Xamarin.Forms.Application application;
		State state;
		bool resumed;

		protected void LoadApplication(Xamarin.Forms.Application application)
		{
			if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
			this.application = application ?? throw new ArgumentNullException(nameof(application));
			Xamarin.Forms.Application.Current = application;
			// The platform builds a renderer for each page it shows; here the page is made live
			// (so alerts raised on it are delivered) and laid out at the screen's size.
			// A page on the window gets Appearing from its renderer once the activity is resumed.
			application.DescendantAdded += (s, e) => ShowElement(e.Element);
			application.ModalPushed += (s, e) => { ShowElement(e.Modal); if (resumed) e.Modal.SendAppearing(); };
			application.ModalPopped += (s, e) => e.Modal.SendDisappearing();
			application.PropertyChanging += (s, e) =>
			{
				if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage)) application.MainPage?.SendDisappearing();
			};
			application.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName != nameof(Xamarin.Forms.Application.MainPage)) return;
				ShowElement(application.MainPage);
				if (resumed) application.MainPage?.SendAppearing();
			};
			ShowElement(application.MainPage);
			if (state == State.Started) application.SendStart();
		}

		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<NavigationPage, object> navs = new System.Runtime.CompilerServices.ConditionalWeakTable<NavigationPage, object>();
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<FlyoutPage, object> flyouts = new System.Runtime.CompilerServices.ConditionalWeakTable<FlyoutPage, object>();
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<TabbedPage, object> tabs = new System.Runtime.CompilerServices.ConditionalWeakTable<TabbedPage, object>();

		static void ShowElement(Element e)
		{
			if (e == null) return;
			foreach (var v in new[] { e }.Concat(e.Descendants()).OfType<VisualElement>())
				v.IsPlatformEnabled = true;
			// A navigation page's renderer shows the page on top: it appears, the one it covers disappears.
			foreach (var n in new[] { e }.Concat(e.Descendants()).OfType<NavigationPage>())
			{
				if (navs.TryGetValue(n, out _)) continue;
				navs.Add(n, null);
				n.Pushed += (s, a) =>
				{
					var stack = n.Navigation.NavigationStack;
					if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
					a.Page.SendAppearing();
				};
				n.Popped += (s, a) => { a.Page.SendDisappearing(); n.CurrentPage?.SendAppearing(); };
				n.PoppedToRoot += (s, a) => n.CurrentPage?.SendAppearing();
			}
			// A flyout page's renderer shows its menu and its detail with it; a new detail replaces the old.
			foreach (var f in new[] { e }.Concat(e.Descendants()).OfType<FlyoutPage>())
			{
				if (flyouts.TryGetValue(f, out _)) continue;
				flyouts.Add(f, null);
				bool shown = false;
				f.Appearing += (s, a) => { shown = true; f.Flyout?.SendAppearing(); f.Detail?.SendAppearing(); };
				f.Disappearing += (s, a) => { shown = false; f.Flyout?.SendDisappearing(); f.Detail?.SendDisappearing(); };
				f.PropertyChanging += (s, a) => { if (shown && a.PropertyName == nameof(FlyoutPage.Detail)) f.Detail?.SendDisappearing(); };
				f.PropertyChanged += (s, a) => { if (shown && a.PropertyName == nameof(FlyoutPage.Detail)) f.Detail?.SendAppearing(); };
			}
			// A tabbed page's renderer shows the selected tab: a newly selected one appears, the one it replaces disappears.
			foreach (var t in new[] { e }.Concat(e.Descendants()).OfType<TabbedPage>())
			{
				if (tabs.TryGetValue(t, out _)) continue;
				tabs.Add(t, null);
				bool shown = false;
				t.Appearing += (s, a) => shown = true;
				t.Disappearing += (s, a) => shown = false;
				t.PropertyChanging += (s, a) => { if (shown && a.PropertyName == nameof(TabbedPage.CurrentPage)) t.CurrentPage?.SendDisappearing(); };
				t.PropertyChanged += (s, a) => { if (shown && a.PropertyName == nameof(TabbedPage.CurrentPage)) t.CurrentPage?.SendAppearing(); };
			}
			if (e is Page p && p.Parent is Xamarin.Forms.Application)
			{
				var size = Device.Info.ScaledScreenSize;
				p.Layout(new Rectangle(0, 0, size.Width, size.Height));
			}
		}

		protected override void OnCreate(AOS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			state = State.Created;
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (state == State.Created) application?.SendStart();
			else if (state == State.Restarted) application?.SendResume();
			state = State.Started;
		}

		protected override void OnResume()
		{
			base.OnResume();
			resumed = true;
			application?.MainPage?.SendAppearing();
		}

		protected override void OnRestart()
		{
			base.OnRestart();
			state = State.Restarted;
		}

		protected override void OnStop()
		{
			base.OnStop();
			state = State.Stopped;
			application?.SendSleep();
		}

		/// <summary>The page on top handles Back first; when it doesn't, a modal page is closed, and
		/// with none left the activity finishes.</summary>
		public override void OnBackPressed()
		{
			var page = application?.MainPage;
			var modal = page?.Navigation?.ModalStack?.LastOrDefault();
			for (Page p = modal ?? page; p != null; p = (p as IPageContainer<Page>)?.CurrentPage ?? (p as FlyoutPage)?.Detail)
			{
				// An open side menu closes first.
				if (p is FlyoutPage f && f.IsPresented)
				{
					f.IsPresented = false;
					return;
				}
			}
			if ((modal ?? page)?.SendBackButtonPressed() == true) return;
			if (modal != null)
			{
				page.Navigation.PopModalAsync();
				return;
			}
			base.OnBackPressed();
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }

		public TElement NewElement { get; }
	}

	/// <summary>A renderer pairs a Forms view with the native view that shows it. No renderer is
	/// made by the host; SetElement attaches one as the platform would.</summary>
	public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View
		where TView : View where TNativeView : global::Android.Views.View
	{
		protected ViewRenderer(global::Android.Content.Context context) : base(context) { }

		public TView Element { get; private set; }

		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control) { Control = control; }

		protected abstract TNativeView CreateNativeControl();

		public void SetElement(TView element)
		{
			var old = Element;
			Element = element;
			if (Control == null) SetNativeControl(CreateNativeControl());
			OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
	}

	public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
	{
		public LabelRenderer(global::Android.Content.Context context) : base(context) { }

		protected override global::Android.Widget.TextView CreateNativeControl() { return new global::Android.Widget.TextView(Context); }
	}

	public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
	{
		public WebViewRenderer(global::Android.Content.Context context) : base(context) { }

		protected override global::Android.Webkit.WebView CreateNativeControl() { return new global::Android.Webkit.WebView(Context); }
	}

	/// <summary>The client through which a WebViewRenderer raises the web view's navigation events; no page
	/// loads here, so it raises none.</summary>
	public class FormsWebViewClient : global::Android.Webkit.WebViewClient
	{
		public FormsWebViewClient(WebViewRenderer renderer) { }
	}

	public delegate SizeRequest? GetDesiredSizeDelegate(object renderer, int widthConstraint, int heightConstraint);

	public delegate bool? OnLayoutDelegate(object renderer, bool changed, int l, int t, int r, int b);

	public delegate bool OnMeasureDelegate(object renderer, int widthMeasureSpec, int heightMeasureSpec);

	/// <summary>A native view placed among Forms views.</summary>
	public class NativeViewWrapper : View
	{
		public NativeViewWrapper(global::Android.Views.View nativeView, GetDesiredSizeDelegate getDesiredSizeDelegate = null,
			OnLayoutDelegate onLayoutOverrideDelegate = null, OnMeasureDelegate onMeasureOverrideDelegate = null)
		{
			NativeView = nativeView;
		}

		public global::Android.Views.View NativeView { get; }
	}
}
