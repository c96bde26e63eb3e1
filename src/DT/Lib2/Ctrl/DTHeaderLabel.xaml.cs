/*
 * A header control that shows a text label and an icon glyph, each driven by a bindable property.
 * Both properties write new values into the XAML children HeaderLabel and HeaderIcon in two
 * places: the property's propertyChanging callback and its CLR setter. Either path therefore
 * updates the view, whether the value comes from a binding or a direct assignment.
 */
using Xamarin.Forms ;
using GALRALIX.GeoLib;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.Lib.Ctrl;
using DSCommon1;
using GALRALIX.DT.Lib ;

using Xamarin.CommunityToolkit.Helpers ;
using Xamarin.CommunityToolkit.Effects ;
using Xamarin.CommunityToolkit.Converters ;
namespace GALRALIX.DT.Lib2.Ctrl
{
  public
  partial class DTHeaderLabel : ContentView
  {
    public
    DTHeaderLabel (  )
    {
      // Must run before any property is set, because both setters and callbacks use HeaderLabel
      // and HeaderIcon.
      InitializeComponent (  );
    }

    /// <summary>
    /// The propertyChanging callback copies bound values to HeaderLabel, so HeaderLabel is
    /// updated too.
    /// </summary>
    public
    static BindableProperty TextProperty =
      BindableProperty.Create (
        propertyName: "Header" ,
        returnType: typeof ( string ) ,
        declaringType: typeof ( DTHeaderLabel ) ,
        defaultValue: string.Empty ,
        defaultBindingMode: BindingMode.TwoWay ,
        propertyChanging:(d,oldValue,newValue)=>((DTHeaderLabel)d).HeaderLabel.Text = (string)newValue) ;

    public
    string Text
    {
      get { return (string)GetValue ( TextProperty ) ; }
      set
      {
        // SetValue with an equal value raises no change callback, but the direct assignment below
        // still runs.
        SetValue ( TextProperty , value ) ;
        HeaderLabel.Text = value ;
      }
    }

    public
static BindableProperty IconFA4Property =
      BindableProperty.Create (
        propertyName: "IconFA4" ,
        returnType: typeof ( DSIconFA4Icon ) ,
        declaringType: typeof ( DTHeaderLabel ) ,
        defaultValue: DSIconFA4Icon.Empty ,
        defaultBindingMode: BindingMode.TwoWay ,
        propertyChanging: ( d , oldValue , newValue ) =>
        {
          var ctrl = (DTHeaderLabel)d ;
          ctrl.HeaderIcon.Text = DSIconFA4.GetIconStr ( (DSIconFA4Icon)newValue ) ;
          // The cast throws InvalidCastException if the lookup returns a non-Style object.
          ctrl.HeaderIcon.Style = (Style)DSUIHelper.GetResourcesStyle ( ctrl , "DTHeaderLabelIconStyle" ) ;
        } ) ;

    public
    DSIconFA4Icon IconFA4
    {
      get { return (DSIconFA4Icon)GetValue ( IconFA4Property ) ; }
      set
      {
        SetValue ( IconFA4Property , value ) ;
        // Repeats the callback's work so direct sets also refresh the glyph and style.
        var icon = DSIconFA4.GetIconStr ( value ) ;
        HeaderIcon.Text = icon ;
        HeaderIcon.Style = (Style)DSUIHelper.GetResourcesStyle ( this , "DTHeaderLabelIconStyle" ) ;
      }
    }
  }
}
