// Stand-in for outside namespaces that src/ names only in `using` directives, with no type of theirs used:
// ComponentOne (C1.Android.TouchManager), NativeImpl, FormsPro gauges (Xamarin.FormsPro.Gauge), Xamarin Community
// Toolkit (not served by NuGet here), and the non-GALRALIX names DSCommon1, DSL.BLE, DT.Lib, DT.Lib.UI.Home,
// DT.DS.Lib2.UI.ST. A namespace exists in a referenced assembly only through a type, hence one empty internal class each.
namespace C1.Android.TouchManager { internal static class NamespaceHolder { } }
namespace NativeImpl { internal static class NamespaceHolder { } }
namespace Xamarin.FormsPro.Gauge { internal static class NamespaceHolder { } }
namespace Xamarin.CommunityToolkit { internal static class NamespaceHolder { } }
namespace Xamarin.CommunityToolkit.Animations { internal static class NamespaceHolder { } }
namespace Xamarin.CommunityToolkit.Behaviors { internal static class NamespaceHolder { } }
namespace Xamarin.CommunityToolkit.Behaviors.Internals { internal static class NamespaceHolder { } }
namespace Xamarin.CommunityToolkit.Converters { internal static class NamespaceHolder { } }
namespace Xamarin.CommunityToolkit.Effects { internal static class NamespaceHolder { } }
namespace Xamarin.CommunityToolkit.Extensions { internal static class NamespaceHolder { } }
namespace Xamarin.CommunityToolkit.Helpers { internal static class NamespaceHolder { } }
namespace Xamarin.CommunityToolkit.UI.Views { internal static class NamespaceHolder { } }
namespace DSCommon1 { internal static class NamespaceHolder { } }
namespace DSL.BLE { internal static class NamespaceHolder { } }
namespace DT.Lib { internal static class NamespaceHolder { } }
namespace DT.Lib.UI.Home { internal static class NamespaceHolder { } }
namespace DT.DS.Lib2.UI.ST { internal static class NamespaceHolder { } }
