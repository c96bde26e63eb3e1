using System.Linq;
using GALRALIX.Lib.Ctrl;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// The colours and styles that the controls look up by key through DSUIHelper.GetResourcesStyle
    /// (navigation and tab bars, menu, login, property grid, icon fonts). Creating it merges it into
    /// the running application's resources, once.
    /// </summary>
    public class CtrlStyles : ResourceDictionary
    {
        public CtrlStyles()
        {
            Color accent = Color.FromRgb(32, 82, 163);

            Add("NavigationColor", accent);
            Add("NavigationText", Color.White);
            Add("LoginBackgroundColor", Color.White);
            Add("MainMenuBackgroundColor", Color.FromRgb(245, 245, 245));

            Add("DefaultFontText", new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 16.0 } } });
            Add("FontIcon", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = DSIconFA4.FontFA4Name },
                    new Setter { Property = Label.FontSizeProperty, Value = 20.0 },
                }
            });
            Add("DTHeaderLabelIconStyle", new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontFamilyProperty, Value = DSIconFA4.FontFA4Name } } });
            Add("DTPropertyLabelStyle", new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 14.0 } } });

            Add("DTNavigationBarStyle", new Style(typeof(StackLayout)) { Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = accent } } });
            Add("DTNavigationBar2Style", new Style(typeof(StackLayout)) { Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = accent } } });
            Add("DTNavigationBarTransparentStyle", new Style(typeof(StackLayout)) { Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent } } });

            Add("DTTabViewBarSeparatorColor", Color.LightGray);
            Add("DTTabViewBar2SeparatorColor", Color.LightGray);
            Add("DTTabViewBarItemStyle", new Style(typeof(DTTabViewBarItem)) { Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White } } });
            Add("DTTabViewBar2ItemStyle", new Style(typeof(DTTabViewBarItem)) { Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White } } });

            var app = Application.Current;
            if (app != null && !app.Resources.MergedDictionaries.Any(d => d is CtrlStyles))
            {
                app.Resources.MergedDictionaries.Add(this);
            }
        }
    }
}
