/*
 * Builds a Xamarin.Forms view tree at run time from XAML-like markup. Load reads one element,
 * copies its attributes into a DSHashtable, strips any ds: or dt: prefix from the element name and
 * dispatches to a Set* method. That method creates the matching control when none is passed in,
 * then applies the attributes. Setters form chains: a derived control's setter creates the
 * subclass, passes it to the standard setter, which ends in SetBaseView, and most chains finish
 * with SetDSCtrlBase or SetDTCtrlBase. Container setters call Load again for each child, passing
 * the container as parent, so child attributes that read the parent's size or resources see a
 * parent already configured.
 */
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.Lib.Drawing.Brush;
using GALRALIX.Lib.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Xml;
using Color = Xamarin.Forms.Color;
using Rectangle = Xamarin.Forms.Rectangle;

using Grid = Xamarin.Forms.Grid;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;
using Switch = Xamarin.Forms.Switch;
using ProgressBar = Xamarin.Forms.ProgressBar;

using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Ctrl.Graphic;
using GALRALIX.DT.Lib2.Ctrl.PieChart;
using GALRALIX.Lib.Ctrl.Graphic;

namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// Has no fields, so one instance can build a whole tree. The recursive Load calls made by the
    /// container setters all run on the same instance.
    /// </summary>
    public class DSXamlReader
    {
        #region "Methods/Functions - Static"

        /// <summary>
        /// Parses the markup text and loads its root element with no parent, so percentage sizes
        /// on the root have no parent to read from.
        /// </summary>
        public static async Task<VisualElement> Load(string xaml)
        {
            // DSXML turns the text into a node. The instance Load below returns null unless that
            // node is an element, so a declaration or other non-element node yields no view.
            var xn = DSXML.GetXMLNode(xaml);
            var f = new DSXamlReader();
            // Called with no parent, so the root's WidthPercentage and HeightPercentage keys are
            // ignored, and Style keys fall through to the global style lookup in FindStyle.
            return await f.Load(xn); 
        }

        #endregion

        #region "Methods/Functions - Public"

        /// <summary>
        /// Turns one element node into a view. parent is the container the view will be placed in.
        /// It is passed to every setter so attributes can read its size or search its resources,
        /// but Load does not attach the view itself; the container setters attach the returned
        /// value.
        /// </summary>
        public async Task<VisualElement> Load(XmlNode xmlNode, VisualElement parent = null)
        {
            if (xmlNode == null) { return null; } // Prevents when is null.
            if (xmlNode.NodeType == XmlNodeType.XmlDeclaration) { return null; }
            // Only element nodes become views. Comments, text and declaration nodes yield null,
            // which AddViewToLayout ignores.
            if (xmlNode.NodeType != XmlNodeType.Element) { return null; }

            VisualElement view = null;
            // Stays null when the element has no attributes, so every setter must accept a null
            // table; they do this through attr?.GetKeyList() and a zero loop count.
            DSHashtable attributes = null;
            XmlAttributeCollection xmlAttributeCollection = DSXML.GetXMLNodeAttributeList(xmlNode);
            if (xmlAttributeCollection != null)
            {
                for (int i = 0; i < xmlAttributeCollection.Count; i++)
                {
                    XmlAttribute xmlAttribute = xmlAttributeCollection[i];
                    if (attributes == null) { attributes = new DSHashtable(); }
                    // Keys are the attribute names exactly as written, prefix included, such as
                    // x:Name or Grid.Row. This is the form the setters compare against.
                    attributes[xmlAttribute.Name] = xmlAttribute.Value;
                }
            }
            string nodeName = xmlNode.Name;
            // Only the element name loses its prefix; attribute names keep theirs. Example:
            // ds:StackPanel becomes StackPanel and reaches SetStackLayout. Replace removes the
            // text anywhere in the name, and any other prefix stays, so local:Grid matches no
            // branch and Load returns null.
            nodeName = nodeName.Replace("ds:", "").Replace("dt:", "");

            // Exact, case-sensitive comparisons; the first matching branch wins. Several markup
            // names share one setter, for example StackPanel and StackLayout, or TextBlock, Label
            // and TextView. Each setter is called with view still null, so it creates its own
            // default control. A name that matches no branch leaves view null.
            if (nodeName == "StackLayout" || nodeName == "StackPanel") { view = await SetStackLayout(view, attributes, parent, xmlNode); }
            else if (nodeName == "ContentPresenter") { view = await SetContentPresenter(view, attributes, parent, xmlNode); }
            else if (nodeName == "UserControl" || nodeName == "ContentView") { view = await SetContentView(view, attributes, parent, xmlNode); }
            else if (nodeName == "Border" || nodeName == "Viewbox" || nodeName == "Frame") { view = await SetBorder(view, attributes, parent, xmlNode); }
            else if (nodeName == "ScrollViewer" || nodeName == "ScrollView") { view = await SetScrollView(view, attributes, parent, xmlNode); }
            else if (nodeName == "Canvas" || nodeName == "AbsoluteLayout") { view = await SetCanvas(view, attributes, parent, xmlNode); }
            else if (nodeName == "Grid") { view = await SetGrid(view, attributes, parent, xmlNode); }

            else if (nodeName == "RelativePanel" || nodeName == "RelativeLayout") { view = await SetRelativeLayout(view, attributes, parent, xmlNode); }
            else if (nodeName == "SplitView") { view = await SetSplitView(view, attributes, parent, xmlNode); }

            else if (nodeName == "RadioButton") { view = await SetRadioButton(view, attributes, parent, xmlNode); }
            else if (nodeName == "ProgressRing" || nodeName == "ActivityIndicator") { view = await SetProgressRing(view, attributes, parent, xmlNode); }
            else if (nodeName == "ProgressBar") { view = await SetProgressBar(view, attributes, parent, xmlNode); }
            else if (nodeName == "Rectangle" || nodeName == "BoxView") { view = await SetRectangle(view, attributes, parent, xmlNode); } // Xamarin.Forms  
            else if (nodeName == "Button") { view = await SetButton(view, attributes, parent, xmlNode); }
            else if (nodeName == "CalendarDatePicker" || nodeName == "CalendarView" || nodeName == "DatePicker") { view = await SetDatePicker(view, attributes, parent, xmlNode); }
            else if (nodeName == "TimePicker") { view = await SetTimePicker(view, attributes, parent, xmlNode); }
            else if (nodeName == "TextEdit" || nodeName == "Editor") { view = await SetEditBoxMultiline(view, attributes, parent, xmlNode); }
            else if (nodeName == "TextBox" || nodeName == "EditBox" || nodeName == "PasswordBox" || nodeName == "Entry") { view = await SetEditBox(view, attributes, parent, xmlNode); }
            else if (nodeName == "Slider") { view = await SetSlider(view, attributes, parent, xmlNode); }            
            else if (nodeName == "Image") { view = await SetImage(view, attributes, parent, xmlNode); }            
            else if (nodeName == "TextBlock" || nodeName == "Label" || nodeName == "TextView") { view = await SetLabel(view, attributes, parent, xmlNode); }
            else if (nodeName == "ListView") { view = await SetListView(view, attributes, parent, xmlNode); }
            else if (nodeName == "ListBox") { view = await SetListBox(view, attributes, parent, xmlNode); }
            else if (nodeName == "ComboBox" || nodeName == "Picker") { view = await SetComboBox(view, attributes, parent, xmlNode); }
            else if (nodeName == "CheckBox" || nodeName == "ToggleSwitch" || nodeName == "Switch") { view = await SetCheckBox(view, attributes, parent, xmlNode); }
            else if (nodeName == "WebView") { view = await SetWebView(view, attributes, parent, xmlNode); }
            else if (nodeName == "MapControl" || nodeName == "MapView") { view = await SetMapView(view, attributes, parent, xmlNode); }

            else if (nodeName == "Ellipse" || nodeName == "Circle") { view = await SetEllipse(view, attributes, parent, xmlNode); }
            else if (nodeName == "Polygon" || nodeName == "Polyline" || nodeName == "Path") { view = await SetPolygon(view, attributes, parent, xmlNode); }
            else if (nodeName == "Line") { view = await SetLine(view, attributes, parent, xmlNode); }

            else if (nodeName == "DSButton") { view = await SetDSButton(view, attributes, parent, xmlNode); }
            else if (nodeName == "DSPanel") { view = await SetDSPanel(view, attributes, parent, xmlNode); }
            else if (nodeName == "DSView") { view = await SetDSView(view, attributes, parent, xmlNode); }
            else if (nodeName == "DSWrapPanel") { view = await SetDSWrapPanel(view, attributes, parent, xmlNode); }
            else if (nodeName == "DSLabel") { view = await SetDSLabel(view, attributes, parent, xmlNode); }
            else if (nodeName == "DSPage") { view = await SetDSPage(view, attributes, parent, xmlNode); }
            else if (nodeName == "DSPieChart") { view = await SetDSPieChart(view, attributes, parent, xmlNode); }
            else if (nodeName == "DSGVTools") { view = await SetDSGVTools(view, attributes, parent, xmlNode); }
            else if (nodeName == "DSGVCtrl") { view = await SetDSGVCtrl(view, attributes, parent, xmlNode); }
            else if (nodeName == "DSGV" || nodeName == "DSGVCtrl") { view = await SetDSGV(view, attributes, parent, xmlNode); }

            else if (nodeName == "DTButton") { view = await SetDTButton(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTWidgetView") { view = await SetDTWidgetView(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTCheckBox") { view = await SetDTCheckBox(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTComboBox") { view = await SetDTComboBox(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTLabel") { view = await SetDTLabel(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTRadioButton") { view = await SetDTRadioButton(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTViewBase" || nodeName == "DTView") { view = await SetDTView(view, attributes, parent, xmlNode); }

            else if (nodeName == "DTPageBase" || nodeName == "DTPage") { view = await SetDTPage(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTGVCtrl" || nodeName == "DTGV") { view = await SetDTGVCtrl(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTWebView") { view = await SetDTWebView(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTEditBox") { view = await SetDTEditBox(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTNumericBox") { view = await SetDTNumericBox(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTReportView" || nodeName == "DTReportScrollView") { view = await SetDTReportScrollView(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTMapView") { view = await SetDTMapView(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTSplitView") { view = await SetDTSplitView(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTCarouselView") { view = await SetDTCarouselView(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTImageView") { view = await SetDTImageView(view, attributes, parent, xmlNode); }
            else if (nodeName == "DTListView") { view = await SetDTListView(view, attributes, parent, xmlNode); }
            
            // ForceLayout runs after the layout's children have been added by its setter, so the
            // layout recomputes with its final child list. Other views are returned as built.
            if (view != null && view is Xamarin.Forms.Layout) { ((Xamarin.Forms.Layout)view).ForceLayout(); }
            return view;
        }

        /// <summary>
        /// Builds a host that either holds one view or, when ve is a Layout&lt;View&gt;, many. Base
        /// attributes are applied first, so children loaded below already see this view's size
        /// requests. Children may sit in a Name.Content or Name.Children wrapper element, or
        /// directly under the node.
        /// </summary>
        public async Task<VisualElement> SetBaseContentView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // The caller creates ve; a null here ends the chain with null.
            if (ve == null) { return null; }
            ve = await SetBaseView(ve, attr, parent, xmlNode);
            if (xmlNode == null) { return ve; }
            // Wrapper names are compared with the node's full name, prefix included. Example:
            // under ds:ContentView the wrapper must be named ds:ContentView.Content, not
            // ContentView.Content.
            string nodeName = xmlNode?.Name;
            // Holds the one chosen child of a single-content host. It stays null for layouts,
            // which add each child as it loads.
            VisualElement content = null;
            IList<XmlNode> xnl = DSXML.GetXMLNodeList(xmlNode, null);
            if (xnl != null)
            {
                for (int i = 0; i < xnl.Count; i++)
                {
                    XmlNode xn = xnl[i];
                    string xnName = xn.Name;
                    // Exact text match. A wrapper written with a different prefix falls to the
                    // else branch and is passed to Load as if it were a view, where its name
                    // matches no setter and it yields null.
                    if (xnName == nodeName + ".Content" || xnName == nodeName + ".Children")
                    {                        
                        IList<XmlNode> xnl2 = DSXML.GetXMLNodeList(xn, null);
                        if (xnl2 != null && xnl2.Count > 0)
                        {
                            // A Layout<View> takes every inner node as a child, in document order.
                            // Any other host holds a single view, so only the first inner node that
                            // loads as a view is kept and the loop stops with break. Later siblings
                            // are then never read, not even their attributes.
                            if (ve is Layout<View>)
                            {
                                for (int i2 = 0; i2 < xnl2.Count; i2++)
                                {
                                    XmlNode innerNode = xnl2[i2];
                                    // Each child gets this host as parent, so its percentage sizes
                                    // and Style lookups use this view.
                                    VisualElement c = await Load(innerNode, ve);
                                    ((Layout<View>)ve).Children.Add((View)c);
                                }
                            }
                            else
                            {
                                // The loop condition stops at the first inner node that yields a
                                // view; nodes that yield null are skipped. Example: an unknown
                                // element followed by a Label gives the Label as content.
                                for (int i2 = 0; i2 < xnl2.Count && content == null; i2++) { content = await Load(xnl2[i2], ve); }
                                // break runs even when no inner node produced a view, so a wrapper
                                // that holds only unknown elements still ends the search with
                                // content null.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A child written directly under the host, without a ".Content" wrapper,
                        // follows the same rule: a Layout<View> gets every child added, and a
                        // single-content host keeps the first view and stops.
                        if (ve is Layout<View>) 
                        {
                            VisualElement c =  await Load(xn, ve);                            
                            ((Layout<View>)ve).Children.Add((View)c);
                        }
                        else 
                        { 
                            content = await Load(xn, ve); 
                            // A direct child that yields null does not end the search; the next
                            // direct child is tried instead.
                            if (content != null) { break; }
                        }
                    }
                }
            }
            // For a single-content host, the chosen child is attached once, here, through
            // AddViewToLayout, which sets Content on the matching host type.
            if (content != null && content is View)
            {
                AddViewToLayout(content, ve);
            }
            return ve;
        }

        /// <summary>
        /// Builds a multi-child container. Base attributes come first, then every child element,
        /// taken from a Name.Content or Name.Children wrapper or directly under the node, is loaded
        /// with this view as parent and attached through AddViewToLayout. There is no first-child
        /// rule here: on a single-content host each child would replace Content, so the last one
        /// wins.
        /// </summary>
        public async Task<VisualElement> SetBaseLayout(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { return null; }
            ve = await SetBaseView(ve, attr, parent, xmlNode);
            if (xmlNode == null) { return ve; }
            // As in SetBaseContentView, the wrapper names include the node's prefix.
            string nodeName = xmlNode?.Name;            
            IList<XmlNode> xnl = DSXML.GetXMLNodeList(xmlNode, null);
            if (xnl != null)
            {
                for (int i = 0; i < xnl.Count; i++)
                {
                    XmlNode xn = xnl[i];
                    string xnName = xn.Name;
                    if (xnName == nodeName + ".Content" || xnName == nodeName + ".Children")
                    {
                        IList<XmlNode> xnl2 = DSXML.GetXMLNodeList(xn, null);
                        if (xnl2 != null && xnl2.Count > 0)
                        {
                            for (int i2=0; i2 < xnl2.Count; i2++)
                            {
                                XmlNode innerNode = xnl2[i2];
                                VisualElement c = await Load(innerNode, ve);
                                // Children are attached in document order, which is the order a
                                // StackLayout stacks them in.
                                AddViewToLayout(c, ve);
                            }
                        }
                    }
                    else
                    {
                        // Grid.RowDefinitions and Grid.ColumnDefinitions also reach this branch
                        // for a Grid. They are not wrappers, so Load is called on them, matches no
                        // setter and returns null, and AddViewToLayout ignores that null.
                        var c = await Load(xn, ve);
                        AddViewToLayout(c, ve);
                    }
                }
            }            
            return ve;
        }

        /// <summary>
        /// Attaches content according to the parent's type. A Layout&lt;View&gt; appends the view;
        /// ContentView, ScrollView, ContentPage and ContentPresenter replace their Content. The
        /// checks are independent ifs, not an else chain. Null content, non-View content, or a
        /// parent of none of these types leaves the parent unchanged.
        /// </summary>
        public void AddViewToLayout(VisualElement content, VisualElement parent)
        {
            if (parent == null || content == null) { return; }
            if (content != null && content is View)
            {
                if (parent is Layout<View>) { ((Layout<View>)parent).Children.Add((View)content); }
                if (parent is ContentView) { ((ContentView)parent).Content = (View)content; }
                if (parent is ScrollView) { ((ScrollView)parent).Content = (View)content; }
                if (parent is ContentPage) { ((ContentPage)parent).Content = (View)content; }
                if (parent is ContentPresenter) { ((ContentPresenter)parent).Content = (View)content; }
            }
        }

        /// <summary>
        /// Resolves a style key by walking from start up the Parent chain and checking each
        /// VisualElement's own Resources, so the nearest definition wins. If none has the key, it
        /// falls back to DSUIHelper.GetResourcesStyle, and a result that is not a Style becomes
        /// null. start is the parent passed to the setters, so the element's own Resources are not
        /// searched.
        /// </summary>
        private static Style FindStyle(Xamarin.Forms.Element start, string key)
        {
            // With a null start, as for the root loaded through the static Load, the loop body
            // never runs and only the fallback is used.
            for (Xamarin.Forms.Element e = start; e != null; e = e.Parent)
            {
                VisualElement v = e as VisualElement;
                object o;
                // An entry under the key that is not a Style is passed over, and the search
                // continues with the next ancestor.
                if (v != null && v.Resources != null && v.Resources.TryGetValue(key, out o) && o is Style) { return (Style)o; }
            }
            return GALRALIX.Lib.Ctrl.DSUIHelper.GetResourcesStyle(null, key) as Style;
        }

        /// <summary>
        /// Standard leaf controls take only the shared view attributes. This step keeps their
        /// setters in the same shape as the container setters.
        /// </summary>
        public async Task<VisualElement> SetBaseCtrl(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { return null; }
            ve = await SetBaseView(ve, attr, parent, xmlNode);
            return ve;
        }

        /// <summary>
        /// Applies the attributes every View understands. Keys are read in the table's order, and
        /// each one is matched against a fixed list. Unknown keys are ignored, so control-specific
        /// keys in the same table do no harm here. When two aliases reach the same property, such
        /// as Width and WidthRequest, the one read later wins. Elements that are not a View get
        /// none of these attributes.
        /// </summary>
        public async Task<VisualElement> SetBaseView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { return null; }
            IList keys = attr?.GetKeyList();
            if (ve == null) { return ve; }
            if (keys != null)
            {
                if (ve is Xamarin.Forms.View)
                {
                    var view = (View)ve;
                    // Percentage keys read the parent's laid-out size when it is above zero, and
                    // otherwise its size request. Example: WidthPercentage 0.5 with a parent whose
                    // Width is still -1 but whose WidthRequest is 300 gives a WidthRequest of 150.
                    // The value is a fraction, not a percent. With no parent the key is ignored.
                    for (int i = 0; i < keys.Count; i++)
                    {
                        // A missing key or value becomes an empty string, so the converters and
                        // comparisons below never receive null.
                        string key = keys[i]?.ToString() ?? "";
                        // For the visibility keys, DSConvert.ToBool decides first. Then an empty
                        // value or the word Visible forces true, so Visibility="Visible" shows the
                        // view whatever ToBool returns for that word.
                        string val = attr[key]?.ToString() ?? "";

                        // x:Name is kept only in ClassId. Style values may be written as markup
                        // extensions: the {StaticResource , {Resource  and {DynamicResource
                        // prefixes and every closing brace are removed to get the key, so
                        // {StaticResource Title} looks up Title. An unresolved key leaves Style
                        // unset. X and Y set only the left or top Margin and keep the other three
                        // sides. TabIndex is accepted and ignored.
                        if (key == "x:Name") { view.ClassId = val; }
                        else if (key == "BackgroundColor" || key == "Background") { view.BackgroundColor = (Color)DSColor.GetColorFromHexa(val); }
                        else if (key == "IsEnabled" || key == "Enabled") { view.IsEnabled = DSConvert.ToBool(val); }
                        else if (key == "IsVisible" || key == "Visible" || key == "Visibility") { view.IsVisible = DSConvert.ToBool(val); if ((val ?? "") == "" || val == "Visible") { view.IsVisible = true; } }
                        else if (key == "Opacity") { view.Opacity = DSConvert.ToDouble(val, 0); }
                        else if (key == "MinimumWidthRequest" || key == "MinimumWidth" || key == "MinWidth") { view.MinimumWidthRequest = DSConvert.ToDouble(val, 0); }
                        else if (key == "MinimumHeightRequest" || key == "MinimumHeight" || key == "MinHeight") { view.MinimumHeightRequest = DSConvert.ToDouble(val, 0); }
                        else if (key == "WidthRequest" || key == "Width") { view.WidthRequest = DSConvert.ToDouble(val, 0); }
                        else if (key == "HeightRequest" || key == "Height") { view.HeightRequest = DSConvert.ToDouble(val, 0); }
                        else if (key == "WidthPercentageRequest" || key == "WidthPercentage") { if (parent != null && parent.Width > 0) { view.WidthRequest = parent.Width * DSConvert.ToDouble(val, 0); } else if (parent != null) { view.WidthRequest = parent.WidthRequest * DSConvert.ToDouble(val, 0); } }
                        else if (key == "HeightPercentageRequest" || key == "HeightPercentage") { if (parent != null && parent.Height > 0) { view.HeightRequest = parent.Height * DSConvert.ToDouble(val, 0); } else if (parent != null) { view.HeightRequest = parent.HeightRequest * DSConvert.ToDouble(val, 0); } }
                        else if (key == "Style") { string s = (val ?? "").Replace("{StaticResource ", "").Replace("{Resource ", "").Replace("{DynamicResource ", "").Replace("}", ""); Style st = FindStyle(parent, s); if (st != null) { view.Style = st; } }
                        else if (key == "CompressedLayout" || key == "CompressedLayout.IsHeadless") { CompressedLayout.SetIsHeadless(view, DSConvert.ToBool(val)); }
                        else if (key == "TabIndex") { }

                        else if (key == "HorizontalAlignment" || key == "HorizontalOptions")
                        {
                            // Besides the Xamarin.Forms names (Start, Center, End, Fill and their
                            // AndExpand forms), Left, Right and Stretch are accepted and mapped
                            // onto Start, End and Fill. Only one comparison can match a given
                            // value, and an unknown value keeps the current option.
                            if (val == "Center") { view.HorizontalOptions = LayoutOptions.Center; }
                            if (val == "CenterAndExpand") { view.HorizontalOptions = LayoutOptions.CenterAndExpand; }
                            if (val == "End") { view.HorizontalOptions = LayoutOptions.End; }
                            if (val == "EndAndExpand") { view.HorizontalOptions = LayoutOptions.EndAndExpand; }
                            if (val == "Fill") { view.HorizontalOptions = LayoutOptions.Fill; }
                            if (val == "FillAndExpand") { view.HorizontalOptions = LayoutOptions.FillAndExpand; }
                            if (val == "Start") { view.HorizontalOptions = LayoutOptions.Start; }
                            if (val == "StartAndExpand") { view.HorizontalOptions = LayoutOptions.StartAndExpand; }
                            if (val == "Left") { view.HorizontalOptions = LayoutOptions.Start; }
                            if (val == "Center") { view.HorizontalOptions = LayoutOptions.Center; }
                            if (val == "Right") { view.HorizontalOptions = LayoutOptions.End; }
                            if (val == "Stretch") { view.HorizontalOptions = LayoutOptions.Fill; }
                        }
                        else if (key == "VerticalAlignment" || key == "VerticalOptions")
                        {
                            // Top, Bottom and Stretch map to Start, End and Fill. For example,
                            // VerticalAlignment="Bottom" gives LayoutOptions.End.
                            if (val == "Center") { view.VerticalOptions = LayoutOptions.Center; }
                            if (val == "CenterAndExpand") { view.VerticalOptions = LayoutOptions.CenterAndExpand; }
                            if (val == "End") { view.VerticalOptions = LayoutOptions.End; }
                            if (val == "EndAndExpand") { view.VerticalOptions = LayoutOptions.EndAndExpand; }
                            if (val == "Fill") { view.VerticalOptions = LayoutOptions.Fill; }
                            if (val == "FillAndExpand") { view.VerticalOptions = LayoutOptions.FillAndExpand; }
                            if (val == "Start") { view.VerticalOptions = LayoutOptions.Start; }
                            if (val == "StartAndExpand") { view.VerticalOptions = LayoutOptions.StartAndExpand; }
                            if (val == "Top") { view.VerticalOptions = LayoutOptions.Start; }
                            if (val == "Center") { view.VerticalOptions = LayoutOptions.Center; }
                            if (val == "Bottom") { view.VerticalOptions = LayoutOptions.End; }
                            if (val == "Stretch") { view.VerticalOptions = LayoutOptions.Fill; }
                        }
                        else if (key == "Margin")
                        {
                            // Under an AbsoluteLayout parent, Margin is not a margin. Its value is
                            // parsed by DSRectangle.FromObject and used as the view's layout
                            // bounds, and the view's Margin is left unchanged.
                            if (parent != null && parent is AbsoluteLayout) { AbsoluteLayout.SetLayoutBounds(view, (Rectangle)DSRectangle.FromObject(val)); }
                            else { view.Margin = (Thickness)DSThickness.FromObject(val); }
                        }
                        else if (key == "X" || key == "XRequest") { view.Margin = (Thickness)new DSThickness(DSConvert.ToDouble(val, 0), view.Margin.Top, view.Margin.Right, view.Margin.Bottom); }
                        else if (key == "Y" || key == "YRequest") { view.Margin = (Thickness)new DSThickness(view.Margin.Left, DSConvert.ToDouble(val, 0), view.Margin.Right, view.Margin.Bottom); }
                        else if (key == "Padding")
                        {
                            // Padding applies only to Layout and Button views; on any other view
                            // the key is ignored. The Grid.Column, Grid.Row and span keys that
                            // follow set attached properties, which take effect only once the view
                            // sits inside a Grid.
                            if (view is Layout) { ((Layout)view).Padding = (Thickness)DSThickness.FromObject(val); }
                            else if (view is Button) { ((Button)view).Padding = (Thickness)DSThickness.FromObject(val); }
                        } 
                        else if (key == "AbsoluteLayout.LayoutBounds" || key == "LayoutBounds") { Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(view, (Rectangle)DSRectangle.FromObject(val)); }
                        else if (key == "Grid.Column") { Xamarin.Forms.Grid.SetColumn(view, DSConvert.ToInt(val, 0)); } 
                        else if (key == "Grid.Row") { Xamarin.Forms.Grid.SetRow(view, DSConvert.ToInt(val, 0)); } 
                        else if (key == "Grid.ColumnSpan") { Xamarin.Forms.Grid.SetColumnSpan(view, DSConvert.ToInt(val, 0)); } 
                        else if (key == "Grid.RowSpan") { Xamarin.Forms.Grid.SetRowSpan(view, DSConvert.ToInt(val, 0)); } 
                    }
                }
            }
            return ve;
        }

        /// <summary>
        /// Placeholder step for GALRALIX controls. It passes the control through unchanged, so
        /// every SetDS* method can keep the same two-stage shape.
        /// </summary>
        public async Task<VisualElement> SetDSCtrlBase(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { return null; }
            return ve;
        }

        /// <summary>
        /// Applies the live-data binding shared by FENLAVIA controls. The value is assigned before
        /// SetDynamicValue is awaited, so the control resolves the new value. DTGVCtrl only stores
        /// it; its content is built later, in SetDTGVCtrl, once every other attribute has been
        /// read. Controls not listed here ignore the key.
        /// </summary>
        public async Task<VisualElement> SetDTCtrlBase(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { return null; }
            IList keys = attr?.GetKeyList();
            for (int i = 0; i < (keys?.Count ?? 0); i++)
            {
                string key = keys[i]?.ToString() ?? "";
                string val = attr[key]?.ToString() ?? "";

                // Both key names feed the same binding. For DTLabel, DTWebView and DTImageView the
                // value is resolved at once. Each chain calls this step after the control's other
                // setters, so that happens after the markup attributes are in place.
                if (key == "ResultValueId" || key == "DynamicValue")
                {
                    if (ve is DTLabel) { ((DTLabel)ve).DynamicValue = val; await ((DTLabel)ve).SetDynamicValue(); }
                    else if (ve is DTWebView) { ((DTWebView)ve).DynamicValue = val; await ((DTWebView)ve).SetDynamicValue(); }
                    else if (ve is DTGVCtrl) { ((DTGVCtrl)ve).DynamicValue = val; }
                    else if (ve is DTImageView) { ((DTImageView)ve).DynamicValue = val; await ((DTImageView)ve).SetDynamicValue(); }
                }
            }
            return ve;
        }

        /// <summary>
        /// Reads no shape attributes and returns ve unchanged. SetRectangle calls it after the base
        /// attributes.
        /// </summary>
        public async Task<VisualElement> SetBaseShape(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { return null; }
            return ve;
        }

        /// <summary>
        /// ContentPresenter takes one content child through SetBaseContentView, which attaches it
        /// by setting Content.
        /// </summary>
        public async Task<VisualElement> SetContentPresenter(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new ContentPresenter(); }
            ve = await SetBaseContentView(ve, attr, parent, xmlNode);
            return ve;
        }

        /// <summary>
        /// UserControl and ContentView build a ContentView. SetBorder reuses this step with its own
        /// Frame passed in, so no ContentView is created for it.
        /// </summary>
        public async Task<VisualElement> SetContentView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new ContentView(); }
            ve = await SetBaseContentView(ve, attr, parent, xmlNode);
            return ve;
        }

        /// <summary>
        /// Orientation is set before the content is loaded. Horizontal, Vertical and Both are
        /// recognised; any other value keeps the current orientation.
        /// </summary>
        public async Task<VisualElement> SetScrollView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new ScrollView(); }
            if (ve != null && (ve is ScrollView))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    if (key == "Orientation")
                    {
                        if (val == "Horizontal") { ((ScrollView)ve).Orientation = ScrollOrientation.Horizontal; }
                        if (val == "Vertical") { ((ScrollView)ve).Orientation = ScrollOrientation.Vertical; }
                        if (val == "Both") { ((ScrollView)ve).Orientation = ScrollOrientation.Both; }
                    }
                }
            }
            ve = await SetBaseContentView(ve, attr, parent, xmlNode);
            return ve;
        }

        /// <summary>
        /// Border, Viewbox and Frame all become a Frame. Only the border color and HasShadow are
        /// read here; the Frame then takes a single content child through SetContentView.
        /// </summary>
        public async Task<VisualElement> SetBorder(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new Frame(); }
            if (ve != null && (ve is Frame))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    if (key == "OutlineColor" || key == "BorderBrush" || key == "BorderColor") { ((Frame)ve).BorderColor = (Color)(Xamarin.Forms.Color)DSColor.GetColorFromHexa(val); }
                    else if (key == "HasShadow") { ((Frame)ve).HasShadow = DSConvert.ToBool(val); }
                }
            }
            ve = await SetContentView(ve, attr, parent, xmlNode);
            return ve;
        }

        /// <summary>
        /// StackPanel and StackLayout both build a StackLayout. Orientation and Spacing are applied
        /// before the children load. CornerRadius is accepted but has no effect.
        /// </summary>
        public async Task<VisualElement> SetStackLayout(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new StackLayout(); }
            if (ve != null && (ve is StackLayout))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";
                    if (key == "Orientation")
                    {
                        if (val == "Horizontal") { ((StackLayout)ve).Orientation = StackOrientation.Horizontal; }
                        if (val == "Vertical") { ((StackLayout)ve).Orientation = StackOrientation.Vertical; }
                    }
                    else if (key == "Spacing") { ((StackLayout)ve).Spacing = DSConvert.ToDouble(val, 0); }
                    else if (key == "CornerRadius") { }
                }
            }
            ve = await SetBaseLayout(ve, attr, parent, xmlNode);
            return ve;
        }

        /// <summary>
        /// Canvas becomes an AbsoluteLayout. Each child is placed by its own LayoutBounds key, or
        /// by its Margin key, which SetBaseView turns into bounds under this parent.
        /// </summary>
        public async Task<VisualElement> SetCanvas(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new AbsoluteLayout(); }
            ve = await SetBaseLayout(ve, attr, parent, xmlNode);
            return ve;
        }

        /// <summary>
        /// Column and row spacing and the row and column definitions are read before SetBaseLayout
        /// loads the children. SetBaseLayout visits the definition elements again, but Load yields
        /// null for them, so they add nothing.
        /// </summary>
        public async Task<VisualElement> SetGrid(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new Grid(); }
            if (ve != null && (ve is Grid))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";
                    
                    if (key == "ColumnSpacing") { ((Grid)ve).ColumnSpacing = DSConvert.ToDouble(val, 0); }
                    else if (key == "RowSpacing") { ((Grid)ve).RowSpacing = DSConvert.ToDouble(val, 0); }
                }
                // Gets the RowDefinition and ColumnDefinition attributes.
                string nodeName = xmlNode?.Name;
                IList<XmlNode> xnl = DSXML.GetXMLNodeList(xmlNode, null);
                if (xnl != null)
                {
                    for (int i = 0; i < xnl.Count; i++)
                    {
                        XmlNode xn = xnl[i];
                        string xnName = xn.Name;
                        // Property element names must carry the same prefix as the Grid node, for
                        // example ds:Grid.RowDefinitions under ds:Grid.
                        if (xnName == nodeName + ".RowDefinitions")
                        {
                            // Gets the RowDefinition list.
                            IList<XmlNode> xnl2 = DSXML.GetXMLNodeList(xn, null);
                            if (xnl2 != null && xnl2.Count > 0)
                            {
                                for (int i2 = 0; i2 < xnl2.Count; i2++)
                                {
                                    XmlNode innerNode = xnl2[i2];
                                    // Only children named exactly RowDefinition, with no prefix,
                                    // add a row; other nodes in the list are skipped.
                                    if (innerNode.Name == "RowDefinition")
                                    {
                                        // Height rules, checked in order: * is one star; auto or
                                        // Auto is automatic; any other value containing * is a
                                        // weighted star after every * is removed, so 2* gives 2
                                        // stars; any other non-empty value is absolute units, so
                                        // 40 gives 40. An empty or missing Height adds a default
                                        // RowDefinition.
                                        string h = DSXML.GetXMLNodeText(DSXML.GetXMLNodeAttribute(innerNode, "Height"));                                        
                                        if (h == "*") { ((Grid)ve).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }); }
                                        else if (h == "auto" || h == "Auto") { ((Grid)ve).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) }); }
                                        else if ((h ?? "").IndexOf("*") >= 0) { ((Grid)ve).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(DSConvert.ToDouble(h.Replace("*", ""), 0), GridUnitType.Star) }); }
                                        else if ((h ?? "") != "") { ((Grid)ve).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(DSConvert.ToDouble(h, 0), GridUnitType.Absolute) }); }
                                        else { ((Grid)ve).RowDefinitions.Add(new RowDefinition()); }
                                    }
                                }
                            }
                        }
                        else if (xnName == nodeName + ".ColumnDefinitions")
                        {
                            // Gets the ColumnDefinition list.
                            IList<XmlNode> xnl2 = DSXML.GetXMLNodeList(xn, null);
                            if (xnl2 != null && xnl2.Count > 0)
                            {
                                for (int i2 = 0; i2 < xnl2.Count; i2++)
                                {
                                    XmlNode innerNode = xnl2[i2];
                                    if (innerNode.Name == "ColumnDefinition")
                                    {
                                        // Width follows the same rules as Height. For example, 3*
                                        // gives 3 stars, Auto is automatic, 120 gives 120 absolute
                                        // units, and an empty or missing Width adds a default
                                        // ColumnDefinition.
                                        string w = DSXML.GetXMLNodeText(DSXML.GetXMLNodeAttribute(innerNode, "Width"));
                                        if (w == "*") { ((Grid)ve).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }); }
                                        else if (w == "auto" || w == "Auto") { ((Grid)ve).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) }); }
                                        else if ((w ?? "").IndexOf("*") >= 0) { ((Grid)ve).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(DSConvert.ToDouble(w.Replace("*", ""), 0), GridUnitType.Star) }); }
                                        else if ((w ?? "") != "") { ((Grid)ve).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(DSConvert.ToDouble(w, 0), GridUnitType.Absolute) }); }
                                        else { ((Grid)ve).ColumnDefinitions.Add(new ColumnDefinition()); }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            ve = await SetBaseLayout(ve, attr, parent, xmlNode);
            return ve;
        }

        /// <summary>
        /// RelativePanel and RelativeLayout build a RelativeLayout. No constraint attributes are
        /// read, so the children are only added.
        /// </summary>
        public async Task<VisualElement> SetRelativeLayout(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new RelativeLayout(); }
            ve = await SetBaseLayout(ve, attr, parent, xmlNode);
            return ve;
        }

        /// <summary>
        /// SplitView markup builds a DTSplitView and loads its children as a layout. DTSplitView
        /// markup reuses this step after creating its own instance.
        /// </summary>
        public async Task<VisualElement> SetSplitView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new DTSplitView(); }
            ve = await SetBaseLayout(ve, attr, parent, xmlNode);
            return ve;
        }
        
        /// <summary>
        /// Creates no control of its own; it applies base attributes to the ve it is given, which
        /// SetDTRadioButton supplies.
        /// </summary>
        public async Task<VisualElement> SetRadioButton(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetProgressRing(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // ProgressRing and ActivityIndicator both become an ActivityIndicator with base
            // attributes only.
            if (ve == null) { ve = new ActivityIndicator(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetProgressBar(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Only base attributes are applied; no progress value is read from markup.
            if (ve == null) { ve = new ProgressBar(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetRectangle(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Rectangle and BoxView take their fill from Color. Background and BackgroundColor set
            // both BoxView.Color here and BackgroundColor in SetBaseView, which runs afterwards.
            if (ve == null) { ve = new BoxView(); }
            if (ve != null && (ve is BoxView))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";
                    if (key == "BackgroundColor" || key == "Background" || key == "Color") { ((BoxView)ve).Color = (Color)DSColor.GetColorFromHexa(val); }
                }
            }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            ve = await SetBaseShape(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetButton(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Text, Label and Title all set the button text. Image, BitmapIcon and IconBitmap load
            // a file image by name through ImageSource.FromFile.
            if (ve == null) { ve = new Button(); }
            if (ve != null && (ve is Button))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    if (key == "BorderColor" || key == "BorderBrush") { ((Button)ve).BorderColor = (Color)DSColor.GetColorFromHexa(val); }
                    else if (key == "BorderRadius" || key == "CornerRadius") { ((Button)ve).CornerRadius = DSConvert.ToInt(val, 0); }
                    else if (key == "BorderWidth" || key == "BorderThickness") { ((Button)ve).BorderWidth = DSConvert.ToDouble(val, 0); }
                    else if (key == "FontSize") { ((Button)ve).FontSize = DSConvert.ToDouble(val, 0); }
                    else if (key == "TextColor" || key == "Foreground" || key == "ForegroundColor" || key == "ForeColor" || key == "FontColor") { ((Button)ve).TextColor = (Color)DSColor.GetColorFromHexa(val); }
                    else if (key == "Text" || key == "Label" || key == "Title") { ((Button)ve).Text = val; }
                    else if (key == "FontFamily" || key == "Font") { ((Button)ve).FontFamily = val; }
                    else if (key == "Image" || key == "BitmapIcon" || key == "IconBitmap") { ((Button)ve).ImageSource = Xamarin.Forms.ImageSource.FromFile(val); }
                    else if (key == "FontStyle" || key == "FontAttributes")
                    {
                        // The key holds a single value, so Bold and Italic cannot be combined
                        // through it. An unknown value keeps the current attributes.
                        if (val == "Bold") { ((Button)ve).FontAttributes = FontAttributes.Bold; }
                        if (val == "Italic") { ((Button)ve).FontAttributes = FontAttributes.Italic; }
                        if (val == "None" || val == "Regular") { ((Button)ve).FontAttributes = FontAttributes.None; }
                    }
                    else if (key == "ContentLayout.Position" || key == "PictureAlignment" || key == "ContentAlignment")
                    {
                        // The image spacing is read straight from the table, whatever the key
                        // order: first ContentLayout.Spacing, then Spacing if that gives 0.
                        // Example: ContentAlignment="Left" with Spacing="8" puts the image left of
                        // the text, 8 units apart.
                        double sp = DSConvert.ToDouble(attr["ContentLayout.Spacing"], 0);
                        if (sp == 0) { sp = DSConvert.ToDouble(attr["Spacing"], 0); }
                        if (val == "Bottom" || val == "BottomCenter") { ((Button)ve).ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Bottom, sp); }
                        if (val == "Left" || val == "LeftCenter") { ((Button)ve).ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, sp); }
                        if (val == "Right" || val == "RightCenter") { ((Button)ve).ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right, sp); }
                        if (val == "Top" || val == "TopCenter") { ((Button)ve).ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, sp); }
                    }
                }                
            }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDatePicker(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // CalendarDatePicker, CalendarView and DatePicker all become a DatePicker. No date
            // attributes are read.
            if (ve == null) { ve = new DatePicker(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetTimePicker(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Only base attributes are applied; no time value is read.
            if (ve == null) { ve = new TimePicker(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetEditBoxMultiline(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // TextEdit and Editor build a multi-line Editor. Text is stored as written, without
            // the GetText lookup that SetLabel uses.
            if (ve == null) { ve = new Editor(); }
            if (ve != null && (ve is Editor))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";
                    
                    if (key == "FontFamily" || key == "Font") { ((Editor)ve).FontFamily = val; }
                    else if (key == "FontSize") { ((Editor)ve).FontSize = DSConvert.ToDouble(val, 0); }
                    else if (key == "TextColor" || key == "Foreground" || key == "ForegroundColor" || key == "ForeColor" || key == "FontColor") { ((Editor)ve).TextColor = (Color)DSColor.GetColorFromHexa(val); }
                    else if (key == "Text") { ((Editor)ve).Text = val; }
                }
            }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetEditBox(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // TextBox, EditBox, PasswordBox and Entry all become an Entry. The element name itself
            // is not checked, so a PasswordBox hides its input only when IsPassword is also set.
            if (ve == null) { ve = new Entry(); }
            if (ve != null && (ve is Entry))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    if (key == "FontFamily" || key == "Font") { ((Entry)ve).FontFamily = val; }
                    else if (key == "FontSize") { ((Entry)ve).FontSize = DSConvert.ToDouble(val, 0); }
                    else if (key == "TextColor" || key == "Foreground" || key == "ForegroundColor" || key == "ForeColor" || key == "FontColor") { ((Entry)ve).TextColor = (Color)DSColor.GetColorFromHexa(val); }
                    else if (key == "IsPassword") { ((Entry)ve).IsPassword = DSConvert.ToBool(val); }
                    else if (key == "Text") { ((Entry)ve).Text = val; }
                }
            }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetSlider(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Only base attributes are applied; range and value are not read.
            if (ve == null) { ve = new Slider(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetImage(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Source, Url and Uri are assigned as a string and turned into an ImageSource by its
            // implicit conversion from string.
            if (ve == null) { ve = new Image(); }
            if (ve != null && (ve is Image))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    if (key == "Source" || key == "Url" || key == "Uri") { ((Image)ve).Source = val; }
                    else if (key == "Aspect" || key == "Stretch")
                    {
                        // UniformToFill maps to AspectFill, Uniform to AspectFit, and Fill or
                        // Stretch to Fill. An unknown value keeps the current Aspect.
                        if (val == "AspectFill" || val == "UniformToFill") { ((Image)ve).Aspect = Aspect.AspectFill; }
                        if (val == "Fill" || val == "Stretch") { ((Image)ve).Aspect = Aspect.Fill; }
                        if (val == "AspectFit" || val == "Uniform") { ((Image)ve).Aspect = Aspect.AspectFit; }
                    }
                }
            }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetLabel(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // TextBlock, Label and TextView all become a Label.
            if (ve == null) { ve = new Label(); }
            if (ve != null && (ve is Label))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    // Text is passed through MivoNexContext.Global.GetText before it is shown. The
                    // other text controls here store Text unchanged.
                    if (key == "FontFamily" || key == "Font") { ((Label)ve).FontFamily = val; }
                    else if (key == "FontSize") { ((Label)ve).FontSize = DSConvert.ToDouble(val, 0); }
                    else if (key == "TextColor" || key == "Foreground" || key == "ForegroundColor" || key == "ForeColor" || key == "FontColor") { ((Label)ve).TextColor = (Color)DSColor.GetColorFromHexa(val); }
                    else if (key == "Text") { string v = MivoNexContext.Global.GetText(val); ((Label)ve).Text = v; }
                    else if (key == "HorizontalTextAlignment" || key == "TextAlignment")
                    {
                        // Left and Right map to Start and End, matching the alignment names
                        // accepted by SetBaseView.
                        if (val == "Center") { ((Label)ve).HorizontalTextAlignment = TextAlignment.Center; }
                        if (val == "End") { ((Label)ve).HorizontalTextAlignment = TextAlignment.End; }
                        if (val == "Start") { ((Label)ve).HorizontalTextAlignment = TextAlignment.Start; }
                        if (val == "Left") { ((Label)ve).HorizontalTextAlignment = TextAlignment.Start; }
                        if (val == "Center") { ((Label)ve).HorizontalTextAlignment = TextAlignment.Center; }
                        if (val == "Right") { ((Label)ve).HorizontalTextAlignment = TextAlignment.End; }
                    }
                    else if (key == "FontStyle" || key == "FontAttributes")
                    {
                        if (val == "Bold") { ((Label)ve).FontAttributes = FontAttributes.Bold; }
                        if (val == "Italic") { ((Label)ve).FontAttributes = FontAttributes.Italic; }
                        if (val == "None" || val == "Regular") { ((Label)ve).FontAttributes = FontAttributes.None; }
                    }
                }
            }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetListBox(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // ListBox builds exactly what ListView does.
            ve = await SetListView(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetListView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // No item source or template is read from markup; only base attributes apply.
            if (ve == null) { ve = new ListView(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetComboBox(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // ComboBox and Picker become a Picker with base attributes only; no items are read.
            if (ve == null) { ve = new Picker(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetCheckBox(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // CheckBox, ToggleSwitch and Switch all become a Switch. Any of five checked-state
            // names sets IsToggled.
            if (ve == null) { ve = new Switch(); }
            if (ve != null && (ve is Switch))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    if (key == "IsToggled" || key == "IsChecked" || key == "Checked" || key == "IsSelected" || key == "Selected") { ((Switch)ve).IsToggled = DSConvert.ToBool(val); }
                }
            }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetWebView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Url, Uri and Source are assigned as a string, which WebViewSource converts
            // implicitly. Html or Text wraps the value in an HtmlWebViewSource instead. If both
            // kinds are present, the key read later wins.
            if (ve == null) { ve = new WebView(); }
            if (ve != null && (ve is WebView))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    if (key == "Url" || key == "Uri" || key == "Source") { ((WebView)ve).Source = val; }
                    else if (key == "Html" || key == "Text")
                    {
                        Xamarin.Forms.HtmlWebViewSource hws = new Xamarin.Forms.HtmlWebViewSource();
                        hws.Html = val;
                        ((WebView)ve).Source = hws;
                    }
                }
            }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetMapView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // MapControl and MapView create the DTMapView widget. Along this path it gets base
            // attributes only; just DTMapView markup continues to SetDTCtrlBase.
            if (ve == null) { ve = new DTMapView(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetEllipse(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            ve = await SetBaseShape(ve, attr, parent, xmlNode);
            ve = await SetBaseView(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetPolygon(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            ve = await SetBaseShape(ve, attr, parent, xmlNode);
            ve = await SetBaseView(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetLine(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            ve = await SetBaseShape(ve, attr, parent, xmlNode);
            ve = await SetBaseView(ve, attr, parent, xmlNode);
            return ve;
        }

        #region "Methods/Functions - Controllers"

        public async Task<VisualElement> SetDSButton(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // GALRALIX controls are created as the GALRALIX subclass first, then filled by the
            // matching standard setter, which keeps the instance because ve is no longer null.
            if (ve == null) { ve = new GALRALIX.Lib.Ctrl.DSButton(); }
            // SetButton receives a non-null ve and keeps this instance. It applies the Button
            // attributes only if the instance is a Button; base attributes are applied either way.
            ve = await SetButton(ve, attr, parent, xmlNode);
            ve = await SetDSCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDSPanel(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // A DSPanel loads its children through SetBaseLayout, so every child element is
            // attached.
            if (ve == null) { ve = new GALRALIX.Lib.Ctrl.DSPanel(); }
            ve = await SetBaseLayout(ve, attr, parent, xmlNode);
            ve = await SetDSCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDSView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // A DSView is a single-content host, so only its first child view is kept.
            if (ve == null) { ve = new GALRALIX.Lib.Ctrl.DSView(); }
            ve = await SetBaseContentView(ve, attr, parent, xmlNode);
            ve = await SetDSCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDSWrapPanel(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // DSWrapPanel becomes a FlexLayout set to wrap rather than a GALRALIX type. Its
            // children are added through SetBaseLayout.
            if (ve == null) { ve = new FlexLayout() { Wrap = FlexWrap.Wrap }; }
            ve = await SetBaseLayout(ve, attr, parent, xmlNode);
            ve = await SetDSCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDSLabel(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new GALRALIX.Lib.Ctrl.DSLabel(); }
            // The Label attributes are applied to the DSLabel instance, then the pass-through
            // step.
            ve = await SetLabel(ve, attr, parent, xmlNode);
            ve = await SetDSCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDSPage(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // A DSPage loads a single content child through SetBaseContentView.
            if (ve == null) { ve = new GALRALIX.Lib.Ctrl.DSPage(); }
            ve = await SetBaseContentView(ve, attr, parent, xmlNode);
            ve = await SetDSCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }
        
        public async Task<VisualElement> SetDSPieChart(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // The pie chart takes base attributes only; no chart data is read from markup.
            if (ve == null) { ve = new GALRALIX.Lib.Ctrl.PieChart.DSPieChart(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            ve = await SetDSCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDSGVTools(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            ve = await SetDSCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDSGVCtrl(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // DSGVCtrl takes base attributes only.
            if (ve == null) { ve = new GALRALIX.Lib.Ctrl.Graphic.DSGVCtrl(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            ve = await SetDSCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDSGV(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // DSGV takes base attributes only. SetDTGVCtrl also routes its DTGVCtrl through here
            // for those base attributes.
            if (ve == null) { ve = new GALRALIX.Lib.Ctrl.Graphic.DSGV(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            ve = await SetDSCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }
        
        #endregion

        #region "Methods/Functions - Widgets"

        public async Task<VisualElement> SetDTButton(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Standard Button attributes come first, then the FENLAVIA step. DTButton is not among
            // the types SetDTCtrlBase binds, so a DynamicValue key has no effect on it.
            if (ve == null) { ve = new DTButton(); }
            ve = await SetButton(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTWidgetView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Widget attributes are only stored on the widget. BuildContent runs at the very end,
            // after the base attributes and the binding step, so it builds from the final values.
            // Text, FontSize, TextColor and similar keys are read here by the widget itself, not
            // by a Label or Button setter.
            if (ve == null) { ve = new DTWidgetView(); }
            if (ve != null && (ve is DTWidgetView))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    // Colors come from DSColor.GetColorFromHexa. BorderRadius and CornerRadius
                    // both set BorderRadius as an integer.
                    if (key == "BorderColor" || key == "BorderBrush") { ((DTWidgetView)ve).BorderColor = (Color)DSColor.GetColorFromHexa(val); }
                    else if (key == "IconColor" || key == "IconBrush") { ((DTWidgetView)ve).IconColor = (Color)DSColor.GetColorFromHexa(val); }
                    else if (key == "BorderRadius" || key == "CornerRadius") { ((DTWidgetView)ve).BorderRadius = DSConvert.ToInt(val, 0); }
                    else if (key == "BorderWidth" || key == "BorderThickness") { ((DTWidgetView)ve).BorderWidth = DSConvert.ToDouble(val, 0); }
                    else if (key == "EnableClick") { ((DTWidgetView)ve).EnableClick(DSConvert.ToBool(val)); }

                    else if (key == "FontSize") { ((DTWidgetView)ve).FontSize = DSConvert.ToDouble(val, 0); }
                    else if (key == "SubFontSize") { ((DTWidgetView)ve).SubFontSize = DSConvert.ToDouble(val, 0); }
                    else if (key == "TextColor" || key == "Foreground" || key == "ForegroundColor" || key == "ForeColor" || key == "FontColor") { ((DTWidgetView)ve).TextColor = DSColor.GetColorFromHexa(val); }
                    else if (key == "SubTextColor" || key == "SubFontColor") { ((DTWidgetView)ve).SubTextColor = DSColor.GetColorFromHexa(val); }

                    else if (key == "Text" || key == "Label" || key == "Title") { ((DTWidgetView)ve).Text = val; }
                    else if (key == "SubText") { ((DTWidgetView)ve).SubText = val; }
                    else if (key == "TextShort" || key == "LabelShort" || key == "TitleShort") { ((DTWidgetView)ve).LabelShort = val; }
                    else if (key == "Description") { ((DTWidgetView)ve).Description = val; }
                    else if (key == "FontFamily" || key == "Font") { ((DTWidgetView)ve).FontFamily = val; }
                    else if (key == "SubFontFamily" || key == "SubFont") { ((DTWidgetView)ve).SubFontFamily = val; }

                    else if (key == "Spacing") { ((DTWidgetView)ve).Spacing = DSConvert.ToDouble(val, 0); }
                    else if (key == "Image" || key == "BitmapIcon" || key == "IconBitmap") { ((DTWidgetView)ve).IconBitmap = (FileImageSource)Xamarin.Forms.ImageSource.FromFile(val); }
                    else if (key == "SymbolIcon" || key == "IconSymbol") { ((DTWidgetView)ve).IconSymbol = val; }
                    else if (key == "IconSize" || key == "ImageSize") { ((DTWidgetView)ve).IconSize = DSConvert.ToDouble(val, 0); }
                    
                    else if (key == "FontStyle" || key == "FontAttributes")
                    {
                        if (val == "Bold") { ((DTWidgetView)ve).FontAttributes = FontAttributes.Bold; }
                        if (val == "Italic") { ((DTWidgetView)ve).FontAttributes = FontAttributes.Italic; }
                        if (val == "None" || val == "Regular") { ((DTWidgetView)ve).FontAttributes = FontAttributes.None; }
                    }
                    else if (key == "ContentLayout.Position" || key == "PictureAlignment" || key == "ContentAlignment")
                    {
                        double sp = DSConvert.ToDouble(attr["ContentLayout.Spacing"], 0);
                        if (sp == 0) { sp = DSConvert.ToDouble(attr["Spacing"], 0); }
                        // The image position is stored as a ViewType code: Left is 1, Top is 2,
                        // Right is 3, Bottom is 4. Each name also accepts a Center suffix, such as
                        // LeftCenter. An unknown value keeps the current ViewType.
                        if (val == "Bottom" || val == "BottomCenter") { ((DTWidgetView)ve).ViewType = 4; }
                        if (val == "Left" || val == "LeftCenter") { ((DTWidgetView)ve).ViewType = 1; }
                        if (val == "Right" || val == "RightCenter") { ((DTWidgetView)ve).ViewType = 3; }
                        if (val == "Top" || val == "TopCenter") { ((DTWidgetView)ve).ViewType = 2; }
                    }
                }
            }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            // Built once, here. Attributes set on the widget after this point would not be
            // reflected unless BuildContent runs again.
            if (ve != null && (ve is DTWidgetView)) { ((DTWidgetView)ve).BuildContent(); }
            return ve;
        }

        public async Task<VisualElement> SetDTCheckBox(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // SetCheckBox applies IsToggled only if the DTCheckBox instance is a Switch; base
            // attributes apply either way.
            if (ve == null) { ve = new DTCheckBox(); }
            ve = await SetCheckBox(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTComboBox(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // SetComboBox keeps this instance and gives it base attributes, then the FENLAVIA
            // step.
            if (ve == null) { ve = new DTComboBox(); }
            ve = await SetComboBox(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTLabel(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // EnableClick is read before SetLabel applies the text and font attributes, and the
            // binding in SetDTCtrlBase runs after both.
            if (ve == null) { ve = new DTLabel(); }
            if (ve != null && (ve is DTLabel))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    if (key == "EnableClick") { ((DTLabel)ve).EnableClick(DSConvert.ToBool(val)); }
                }
            }
            ve = await SetLabel(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTRadioButton(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // SetRadioButton applies base attributes to this instance; without it, the radio
            // button chain would have no control to configure.
            if (ve == null) { ve = new DTRadioButton(); }
            ve = await SetRadioButton(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new DTViewBase(); }
            // DTViewBase is loaded through the DSView path, so it takes one content child. The
            // FENLAVIA binding is applied afterwards.
            ve = await SetDSView(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTPage(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new DTPageBase(); }
            // The DSPage path loads the page's content first, and the FENLAVIA binding is applied
            // afterwards.
            ve = await SetDSPage(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);                        
            return ve;
        }

        public async Task<VisualElement> SetDTGVCtrl(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Axis ranges, steps, labels, chart type and data are stored on the chart. XStartD and
            // XStepD are resolved through BuildDynamicValue as they are met, and the result is
            // parsed as a number, so a value that resolves to "5" sets XStart to 5. When XStart
            // and XStartD are both present, the key read later wins.
            if (ve == null) { ve = new DTGVCtrl(); }
            if (ve != null && (ve is DTGVCtrl))
            {
                IList keys = attr?.GetKeyList();
                for (int i = 0; i < (keys?.Count ?? 0); i++)
                {
                    string key = keys[i]?.ToString() ?? "";
                    string val = attr[key]?.ToString() ?? "";

                    if (key == "XStart") { ((DTGVCtrl)ve).XStart = DSConvert.ToDouble(val, 0); }
                    else if (key == "XStep") { ((DTGVCtrl)ve).XStep = DSConvert.ToDouble(val, 0); }
                    else if (key == "XStartD") { string d = await ((DTGVCtrl)ve).BuildDynamicValue(val); ((DTGVCtrl)ve).XStart = DSConvert.ToDouble(d, 0); }
                    else if (key == "XStepD") { string d = await ((DTGVCtrl)ve).BuildDynamicValue(val); ((DTGVCtrl)ve).XStep = DSConvert.ToDouble(d, 0); }
                    else if (key == "XMin") { ((DTGVCtrl)ve).XMin = DSConvert.ToDouble(val, 0); }
                    else if (key == "XMax") { ((DTGVCtrl)ve).XMax = DSConvert.ToDouble(val, 0); }
                    else if (key == "XLabel") { ((DTGVCtrl)ve).XLabel = val; }
                    else if (key == "YStart") { ((DTGVCtrl)ve).YStart = DSConvert.ToDouble(val, 0); }
                    else if (key == "YStep") { ((DTGVCtrl)ve).YStep = DSConvert.ToDouble(val, 0); }
                    else if (key == "VStart") { ((DTGVCtrl)ve).VStart = DSConvert.ToDouble(val, 0); }
                    else if (key == "VStep") { ((DTGVCtrl)ve).VStep = DSConvert.ToDouble(val, 0); }
                    else if (key == "YMin") { ((DTGVCtrl)ve).YMin = DSConvert.ToDouble(val, 0); }
                    else if (key == "YMax") { ((DTGVCtrl)ve).YMax = DSConvert.ToDouble(val, 0); }
                    else if (key == "VMin") { ((DTGVCtrl)ve).VMin = DSConvert.ToDouble(val, 0); }
                    else if (key == "VMax") { ((DTGVCtrl)ve).VMax = DSConvert.ToDouble(val, 0); }
                    else if (key == "YLabel") { ((DTGVCtrl)ve).YLabel = val; }
                    else if (key == "VLabel") { ((DTGVCtrl)ve).VLabel = val; }
                    else if (key == "ChartType") { ((DTGVCtrl)ve).ChartType = val; }
                    else if (key == "XmlData") { ((DTGVCtrl)ve).XmlData = val; }
                    else if (key == "JsonData") { ((DTGVCtrl)ve).JsonData = val; }                    
                    else if (key == "ChartBackground") { ((DTGVCtrl)ve).ChartBackground = DSColor.GetColorFromHexa(val); }
                }
            }
            // SetDSGV applies the base attributes to the existing DTGVCtrl, and SetDTCtrlBase only
            // stores DynamicValue. BuildContent then builds the chart once, from every value set
            // so far.
            ve = await SetDSGV(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            if (ve != null && (ve is DTGVCtrl)) { await ((DTGVCtrl)ve).BuildContent(); }            
            return ve;
        }

        public async Task<VisualElement> SetDTEditBox(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new DTEditBox(); }            
            // SetEditBox applies the Entry attributes to the DTEditBox instance, then the FENLAVIA
            // step runs.
            ve = await SetEditBox(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTNumericBox(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Only base attributes and the binding step apply; no numeric range is read from
            // markup.
            if (ve == null) { ve = new DTNumericBox(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }
        
        public async Task<VisualElement> SetDTWebView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // After the WebView attributes and the binding, StartAndExpand, the only Start option
            // that expands, is replaced by Start and DynamicHeight is switched on. Any other
            // vertical option is left as set.
            if (ve == null) { ve = new DTWebView(); }
            ve = await SetWebView(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            if (((View)ve).VerticalOptions.Alignment == LayoutAlignment.Start)
            {
                if (((View)ve).VerticalOptions.Expands)
                {
                    ((View)ve).VerticalOptions = LayoutOptions.Start;
                    ((DTWebView)ve).DynamicHeight = true;
                }
            }
            return ve;
        }

        public async Task<VisualElement> SetDTReportScrollView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new DTReportScrollView(); }
            // Treated as a content host only. No FENLAVIA attributes or dynamic value are applied
            // here.
            ve = await SetBaseContentView(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTMapView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new DTMapView(); }
            // MapView attributes are applied to the DTMapView created here, followed by the
            // binding step.
            ve = await SetMapView(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTSplitView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new DTSplitView(); }
            // SetSplitView sees a non-null ve, so it keeps this DTSplitView and loads its children
            // as a layout before the binding step.
            ve = await SetSplitView(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTCarouselView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            // Only base attributes and the binding step apply; no carousel items are read from
            // markup.
            if (ve == null) { ve = new DTCarouselView(); }
            ve = await SetBaseCtrl(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        public async Task<VisualElement> SetDTImageView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new DTImageView(); }
            // SetImage applies Source and Aspect first, so the DynamicValue resolved by
            // SetDTCtrlBase runs after the markup Source has been assigned.
            ve = await SetImage(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }
        
        public async Task<VisualElement> SetDTListView(VisualElement ve, DSHashtable attr, VisualElement parent, XmlNode xmlNode)
        {
            if (ve == null) { ve = new DTListView(); }
            // SetListView keeps this DTListView and applies base attributes only, then the binding
            // step runs.
            ve = await SetListView(ve, attr, parent, xmlNode);
            ve = await SetDTCtrlBase(ve, attr, parent, xmlNode);
            return ve;
        }

        #endregion

        #endregion
    }
}
