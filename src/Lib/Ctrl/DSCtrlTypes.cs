namespace GALRALIX.Lib.Ctrl
{
    /// <summary>
    /// An icon control (a glyph of an icon font).
    /// </summary>
    public interface IDSIcon
    {
    }

    /// <summary>
    /// The layout DSUIHelper creates in an empty ContentView; any other positive value gives a Grid.
    /// </summary>
    public enum UILayoutType
    {
        StackLayout = 1,
        RelativeLayout = 2,
        AbsoluteLayout = 3,
    }

    /// <summary>
    /// DSPage.BlockBackButton: No lets the back button through; Yes1 blocks it with no event, Yes2
    /// asks for confirmation, Yes3 raises an event.
    /// </summary>
    public enum DSBlockingBack
    {
        No = 0,
        Yes1 = 1,
        Yes2 = 2,
        Yes3 = 3,
    }

    /// <summary>
    /// The colours the library's controls read by key (NavigationColor, NavigationText). Creating
    /// it adds it to the application's resources, unless they already give those keys.
    /// </summary>
    public class CtrlStyles : Xamarin.Forms.ResourceDictionary
    {
        public CtrlStyles()
        {
            Add("NavigationColor", Xamarin.Forms.Color.FromHex("FAFAFA"));
            Add("NavigationText", Xamarin.Forms.Color.Black);
            Xamarin.Forms.ResourceDictionary res = Xamarin.Forms.Application.Current?.Resources;
            if (res != null && !res.TryGetValue("NavigationColor", out _))
            {
                res.MergedDictionaries.Add(this);
            }
        }
    }
}
