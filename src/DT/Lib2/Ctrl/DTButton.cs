using GALRALIX.Lib.Ctrl;

namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// The app's button, as the pages name it in XAML and code.
    /// </summary>
    public class DTButton : DSButton
    {
        public DTButton()
        {
        }
    }
}
