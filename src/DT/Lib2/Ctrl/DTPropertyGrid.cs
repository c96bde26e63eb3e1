/*
 * Builds a Xamarin.Forms TableView editor for a DTPropertyGridDataBase and reads the edited values
 * back into it. Assigning Items stores the data and calls SetItems, which orders the property
 * specs with GetSortedItems, groups them into TableSections by category and asks
 * GetItemValueUIElement for one cell per property, tagging each cell with ClassId + "_" + Code +
 * "_Value". GetItems walks the specs again, finds each cell by that tag with FindName, converts
 * the cell state to the property's TypeName and writes it through SetValue. The view must be built
 * before GetItems can read anything, and ClassId must not change in between. A Hashtable-backed
 * data class keyed by property code and an event-args type carrying a spec and its value complete
 * the file.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTPropertyGrid : DSControl
    {
        /// <summary>
        /// The data being edited; the Items setter assigns it and rebuilds the view at once.
        /// </summary>
        DTPropertyGridDataBase items;

        public int ViewType { get; set; }
        public int ShowDescriptionType { get; set; } = 1;
        /// <summary>
        /// When true, rows are grouped into a titled section each time the category changes; when
        /// false, every row goes into one untitled section.
        /// </summary>
        public bool ShowCategory { get; set; }
        /// <summary>
        /// Grid-wide read-only flag: non-switch, non-image rows become text cells, and GetItems
        /// reads back no row at all.
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// With ShowCategory, true orders rows by "Category - Name" and false orders by Category
        /// alone; without it, true orders by Name and false keeps the given order.
        /// </summary>
        public bool Sorting { get; set; }
        public string StylePrefix { get; set; } = "DTPropertyGrid";
        /// <summary>
        /// 1 or 2 after SetSkin, which maps anything above 2 back to 1.
        /// </summary>
        public int SkinIndex = 1;

        /// <summary>
        /// Defaults give a sorted view grouped by category.
        /// </summary>
        public DTPropertyGrid():base()
        {
            Sorting = true;
            ViewType = 1;
            ShowCategory = true;
        }

        /// <summary>
        /// Copies the current state of each editable cell into items and returns that same object.
        /// When there is no data or the content is not a TableView, for example before any build,
        /// items comes back unchanged.
        /// </summary>
        public DTPropertyGridDataBase GetItems()
        {
            // Must equal the prefix used when the cells were built, since cells are found by
            // ClassId.
            string pref = ClassId + "_";

            if(items == null || items.Properties == null || Content == null || !(Content is TableView))
            {
                return items;
            }

            DTPropertyGridDataBase.DTPropertyGridCollection properties = items.Properties;
            TableView tableView = (TableView)Content;
            // Walks the unsorted spec list; the order does not matter because each cell is looked
            // up by name.
            for (int i = 0; i < properties.Count; i++)
            {
                DTPropertyGridSpec property = properties[i];
                if (property == null)
                {
                    continue;
                }
                if ((property.Code ?? "") == "")
                {
                    continue;
                }
                // Read-only rows, and the rows of a read-only grid, are rendered as text cells
                // whose detail can show a list label instead of the stored key. Skipping them keeps
                // their stored value from being overwritten with display text.
                if (ReadOnly || property.ReadOnly)
                {
                    continue;
                }

                // A property that has no cell, such as one skipped while building, keeps its
                // stored value.
                Xamarin.Forms.Cell c = FindName(tableView, pref + property.Code + "_Value");
                if (c == null)
                {
                    continue;
                }

                // Switch state maps to the property type: true/false for bool, 1/0 for the numeric
                // types and "Yes"/"No" for anything else, so a switch that is on for an "Int"
                // property stores 1.
                if (c is Xamarin.Forms.SwitchCell) 
                {
                    Xamarin.Forms.SwitchCell switchCell = (Xamarin.Forms.SwitchCell)c;
                    if (property.TypeName == "Bool" || property.TypeName == "Boolean" || property.TypeName == "bool" || property.TypeName == typeof(System.Boolean).FullName)
                    {
                        if (switchCell.On)
                        {
                            items.SetValue(property, true);
                        }
                        else
                        {
                            items.SetValue(property, false);
                        }
                    }
                    else if (property.TypeName == "Int" || property.TypeName == "int" || property.TypeName == typeof(System.Int32).FullName)
                    {
                        if (switchCell.On)
                        {
                            items.SetValue(property, 1);
                        }
                        else
                        {
                            items.SetValue(property, 0);
                        }
                    }
                    else if (property.TypeName == "Int64" || property.TypeName == "Long" || property.TypeName == "long" || property.TypeName == typeof(System.Int64).FullName)
                    {
                        if (switchCell.On)
                        {
                            items.SetValue(property, 1);
                        }
                        else
                        {
                            items.SetValue(property, 0);
                        }
                    }
                    else if (property.TypeName == "Double" || property.TypeName == "double" || property.TypeName == typeof(System.Double).FullName)
                    {
                        if (switchCell.On)
                        {
                            items.SetValue(property, 1);
                        }
                        else
                        {
                            items.SetValue(property, 0);
                        }
                    }
                    else
                    {
                        if (switchCell.On)
                        {
                            items.SetValue(property, "Yes");
                        }
                        else
                        {
                            items.SetValue(property, "No");
                        }
                    }

                    // Skips the general conversion below, which would otherwise overwrite the
                    // value just stored.
                    continue;
                }

                // Stays null when the cell yields nothing, for example a combo box with no
                // selection.
                object v = null;
                if (c is DTComboBoxCell)
                {
                    // Combo entries are DTListItem objects whose o field holds the list key, so
                    // the key is stored, not the visible label.
                    object item = ((DTComboBoxCell)c).SelectedItem;
                    if (item != null && item is DTListItem)
                    {
                        v = ((DTListItem)item).o;
                    }
                }
                else if (c is DTDatePickerCell)
                {
                    DSDateTime d = ((DTDatePickerCell)c).Date;
                    // The picked date is stored in the form of the property's current value.
                    object old = items.GetValue(property);
                    // With no picked date, or with an old value of some other type such as an int,
                    // v stays null. A string old value receives the short date text instead.
                    if (d != null)
                    {
                        if (old is DSDateTime || old == null)
                        {
                            v = d;
                        }
                        else if (old is System.DateTime)
                        {
                            v = (System.DateTime)d;
                        }
                        else if (old is string)
                        {
                            v = d.ToShortDateString();
                        }
                    }
                }
                else if (c is Xamarin.Forms.ImageCell)
                {
                    Xamarin.Forms.ImageCell imageCell = (Xamarin.Forms.ImageCell)c;
                    if (imageCell.ImageSource is Xamarin.Forms.FileImageSource)
                    {
                        // A string given to ImageCell.ImageSource becomes a FileImageSource, or a
                        // UriImageSource for a web address; either way this returns the same text
                        // that was set.
                        v = ((Xamarin.Forms.FileImageSource)imageCell.ImageSource).File;
                    }
                    // Checked separately, but a source is only ever one of the two types, so at
                    // most one branch sets v.
                    if (imageCell.ImageSource is Xamarin.Forms.UriImageSource)
                    {
                        v = ((Xamarin.Forms.UriImageSource)imageCell.ImageSource).Uri?.OriginalString;
                    }
                    
                }
                else if (c is Xamarin.Forms.TextCell)
                {
                    // Text cells reach this point only from the "StaticText" editor on editable
                    // rows; the Detail holds the value that was shown.
                    v = ((Xamarin.Forms.TextCell)c).Detail;
   
                }
                else if (c is Xamarin.Forms.EntryCell)
                {
                    v = ((Xamarin.Forms.EntryCell)c).Text;
                    
                }

                // Non-switch values are converted by TypeName, with lower-case and full .NET
                // aliases. Entry text "42" on an "Int" property goes through ToInt, and unknown
                // types such as "DateTime" store the raw object.
                if (property.TypeName == "Bool" || property.TypeName == "Boolean" || property.TypeName == "bool" || property.TypeName == typeof(System.Boolean).FullName)
                {
                    items.SetValue(property, v.ToBool());
                }
                else if (property.TypeName == "Int" || property.TypeName == "int" || property.TypeName == typeof(System.Int32).FullName)
                {
                    items.SetValue(property, v.ToInt());
                }
                else if (property.TypeName == "Int64" || property.TypeName == "Long" || property.TypeName == "long" || property.TypeName == typeof(System.Int64).FullName)
                {
                    items.SetValue(property, v.ToInt64());
                }
                else if (property.TypeName == "Double" || property.TypeName == "double" || property.TypeName == typeof(System.Double).FullName)
                {
                    items.SetValue(property, v.ToDouble());
                }
                else if (property.TypeName == "String" || property.TypeName == "string" || property.TypeName == "Text" || property.TypeName == "text" || property.TypeName == typeof(System.String).FullName)
                {
                    items.SetValue(property, v.GetString());
                }
                else
                {
                    items.SetValue(property, v);
                }
            }

            return items;
        }
        /// <summary>
        /// Rebuilds the whole view from items and replaces Content with a new TableView, so cell
        /// edits not read through GetItems first are lost. Null items or properties produce an
        /// empty table.
        /// </summary>
        public void SetItems()
        {
            string pref = ClassId + "_";
            string ss = "";
            TableView tableView = new TableView();
            tableView.VerticalOptions = LayoutOptions.FillAndExpand;
            if (items != null && items.Properties != null)
            {
                // Sort code 0 returns the list itself. The branches pick 2 for sorting with
                // categories, 1 for sorting alone, 4 for categories alone and leave 0 otherwise.
                IList pl = GetSortedItems(items.Properties, 0);
                if (Sorting)
                {
                    if (this.ShowCategory)
                    {
                        pl = GetSortedItems(items.Properties, 2);
                    }
                    else
                    {
                        pl = GetSortedItems(items.Properties, 1);
                    }
                }
                else
                {
                    if (this.ShowCategory)
                    {
                        pl = GetSortedItems(items.Properties, 4);
                    }
                }

                // The section that receives rows; it changes only when a new category starts.
                TableSection ts = null;
                for (int i = 0; i < pl.Count; i++)
                {
                    DTPropertyGridSpec property = (DTPropertyGridSpec)pl[i];
                    if (property == null)
                    {
                        continue;
                    }
                    if ((property.Code ?? "") == "")
                    {
                        continue;
                    }

                    // ss starts as "", so leading rows with a null or empty category fall to the
                    // else branch and share one untitled section. A category that reappears after
                    // a different one opens a second section with the same title, which the
                    // category sort prevents.
                    if (this.ShowCategory && (ss ?? "") != (property.Category ?? ""))
                    {
                        ss = property.Category;
                        ts = new TableSection();
                        ts.Title = ss;

                        tableView.Root.Add(ts);
                    }
                    else
                    {
                        if (ts == null)
                        {
                            ts = new TableSection();
                            ts.Title = "";

                            tableView.Root.Add(ts);
                        }
                    }

                    // A null cell is skipped, and its section stays in place even if it ends up
                    // empty.
                    Xamarin.Forms.Cell uiElement = GetItemValueUIElement(property);
                    if (uiElement != null)
                    {
                        ts.Add(uiElement);
                    }
                        
                }
            }

            this.Content = tableView;
        }

        /// <summary>
        /// Picks a cell type by checks in fixed order: checkbox or bool gives a switch, "Image" an
        /// image cell, read-only or "StaticText" a text cell, a list editor a combo box, a date
        /// type a date picker, and anything else an entry. Because of this order a read-only bool
        /// still gets a disabled switch. The value comes from items.GetValue, so items must be set.
        /// </summary>
        public Cell GetItemValueUIElement(DTPropertyGridSpec item)
        {
            Xamarin.Forms.Cell c = null;
            string pref = ClassId + "_";

            if (item == null)
            {
                return null;
            }

            object v = items.GetValue(item);

            if (item.EditorTypeName == "CheckBox" || item.TypeName == "Bool" || item.TypeName == "Boolean" || item.TypeName == "bool" || item.TypeName == typeof(System.Boolean).FullName)
            {
                Xamarin.Forms.SwitchCell switchCell = new Xamarin.Forms.SwitchCell();
                // This ClassId is the key GetItems passes to FindName; if two properties share a
                // code, the first cell found wins.
                switchCell.ClassId = pref + item.Code + "_Value";
                switchCell.Text = item.Name;
                // Only the property's own flag disables the switch; the grid-wide flag is not
                // checked here.
                if (item.ReadOnly)
                {
                    switchCell.IsEnabled = false;
                }
                

                // A new switch starts off and is turned on only for a true value.
                if (v.ToBool())
                {
                    switchCell.On = true;
                }

                c = switchCell;
            } 
            else if (item.EditorTypeName == "Image")
            {
                Xamarin.Forms.ImageCell imageCell = new Xamarin.Forms.ImageCell();
                imageCell.ClassId = pref + item.Code + "_Value";
                imageCell.Text = item.Name;
                imageCell.Detail = item.Description;
                if (v != null)
                {
                   // An empty string leaves the image unset; a non-empty string is turned into an
                   // image source by implicit conversion.
                   if(v.ToString()+"" != "")
                    {
                        imageCell.ImageSource = v.ToString() + "";
                    }
                }

                c = imageCell;
            } 
            else if (ReadOnly || item.ReadOnly || item.EditorTypeName == "StaticText")
            {
                // Read-only list rows show the label for the stored key, matched by string form.
                // With ListValues {1:"Low", 2:"High"} and a value of 2, the detail reads "High";
                // with no match the raw value is shown.
                if (item.EditorTypeName == "ComboBox" || item.EditorTypeName == "List" || item.EditorTypeName == "ListBox")
                {
                    if (item.ListValues != null)
                    {
                        // Key order comes from the "ItemsSort" editor setting, passed to the
                        // table's own sorted-key list.
                        IList keys = GetSortedKeyList(item.ListValues, ((item.EditorSettings?["ItemsSort"]).ToInt()));
                        for (int i = 0; i < keys.Count; i++)
                        {
                            if ((keys[i] + "") == (v + ""))
                            {
                                v = item.ListValues[keys[i]];
                                break;
                            }
                        }
                    }
                }
                
                Xamarin.Forms.TextCell textCell = new Xamarin.Forms.TextCell();
                textCell.ClassId = pref + item.Code + "_Value";
                textCell.Text = item.Name;
                textCell.Detail = v + "";

                c = textCell;
            }
            else if (item.EditorTypeName == "ComboBox" || item.EditorTypeName == "List" || item.EditorTypeName == "ListBox")
            {
               
                DTComboBoxCell comboBox = new DTComboBoxCell();
                comboBox.ClassId = pref + item.Code + "_Value";
                comboBox.BuildContent();
                comboBox.Text = (item.Name);
                if (ReadOnly || item.ReadOnly)
                {
                    comboBox.ReadOnly = true;
                }

                // One DTListItem per non-null key, labelled with the key's value text and holding
                // the key in o. The key whose string form equals the current value's becomes the
                // selection.
                if (item.ListValues != null)
                {
                    IList keys = GetSortedKeyList(item.ListValues, ((item.EditorSettings?["ItemsSort"]).ToInt()));

                    IList<object> o1 = null;
                    int j = -1;
                    object o2 = null;
                    for (int i = 0; i < keys.Count; i++)
                    {
                        if (keys[i] != null)
                        {
                            DTListItem li = new DTListItem(item.ListValues[keys[i]] + "");
                            li.o = keys[i];

                            if (o1 == null)
                            {
                                o1 = new List<object>();
                            }
                            o1.Add(li);

                            if (keys[i] + "" == v + "")
                            {
                                j = i;
                                o2 = li;
                            }

                        }
                    }
                    // Items are assigned only when there is at least one key, and the selection
                    // only when a key matched.
                    if (o1 != null)
                    {
                        comboBox.Items = o1;
                    }
                    if(o2 != null)
                    {
                        comboBox.SelectedItem = (o2);
                        comboBox.SelectedIndex = j;
                    }
                }

                c = comboBox;
            }
            else if (item.EditorTypeName == "DTDatePickerCell" || item.TypeName == "DateTime" || item.TypeName == "DSDateTime")
            {
                DTDatePickerCell dataPicker = new DTDatePickerCell();
                dataPicker.ClassId = pref + item.Code + "_Value";
                dataPicker.BuildContent();
                dataPicker.Text = item.Name;
                if (ReadOnly || item.ReadOnly)
                {
                    dataPicker.ReadOnly = true;
                }

                // A DateTime value is cast to DSDateTime; any other value, such as a string,
                // leaves the picker's own default date.
                if (v != null && v is DSDateTime)
                {
                    dataPicker.Date = ((DSDateTime)v);
                }
                if (v != null && v is System.DateTime)
                {
                    dataPicker.Date = ((DSDateTime)(System.DateTime)v);
                }

                c = dataPicker;
            }
            else
            {
                // Every remaining property is edited as plain text; a null value shows as an empty
                // entry.
                Xamarin.Forms.EntryCell entryCell = new Xamarin.Forms.EntryCell();
                entryCell.ClassId = pref + item.Code + "_Value";
                entryCell.Label = item.Name;
                entryCell.Text = (v + "");

                c = entryCell;

            }

            return c;
        }

        /// <summary>
        /// Linear search over every cell of every section; returns the first cell whose ClassId
        /// equals code, or null.
        /// </summary>
        public Cell FindName(TableView tableView, string code)
        {
            if (tableView == null)
            {
                return null;
            }

            for (int si = 0; si < tableView.Root.Count; si++)
            {
                for (int ii = 0; ii < tableView.Root[si].Count; ii++)
                {
                    Xamarin.Forms.Cell c = tableView.Root[si][ii];
                    if (c.ClassId == code)
                    {
                        return c;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Null for a null table; otherwise the table's own key ordering for sort_type.
        /// </summary>
        public IList GetSortedKeyList(DSHashtable ht, int sort_type = 0)
        {
            if (ht == null)
            {
                return null;
            }

            return ht.GetSortedKeyList(sort_type);
        }

        public virtual string GetText(string s)
        {
            return GetAppContext().GetText(s);
        }

        /// <summary>
        /// Context resolved from this control's DSC; GetText above delegates to it.
        /// </summary>
        public virtual MivoNexContext GetAppContext()
        {
            return MivoNexContext.G(DSC);
        }

        /// <summary>
        /// Returns a sorted copy and leaves the input untouched; sort code 0, a null list or one
        /// with fewer than two items comes back as is. The bubble sort makes itemCount full passes
        /// and swaps only on a strictly greater key, so it is stable: with code 4, rows keep their
        /// given order inside each category.
        /// </summary>
        public IList GetSortedItems(IList items, int sortBy)
        {
            if (sortBy == 0)
            {
                return items;
            }
            if (items == null || items.Count <= 1)
            {
                return items;
            }
            DSArrayList list = new DSArrayList();
            int itemCount = items.Count;
            for (int i = 0; i < itemCount; i++)
            {
                list.Add(items[i]);
            }
            string s1 = "";
            string s2 = "";
            object o = null;
            itemCount = list.Count;
            for (int i = 0; i < itemCount; i++)
            {
                for (int k = 0; k < itemCount - 1; k++)
                {
                    // Null entries, unknown sortBy values and a missing name, category or code
                    // get an empty key, so null entries move to the front. Key 2 is
                    // "Category - Name", so "Display - Font" sorts before "Display - Size", which
                    // sorts before "Network - Host".
                    s1 = "";
                    if (list[k] != null && sortBy == 1)
                    {
                        s1 = ((DTPropertyGridSpec)list[k]).Name;
                    }
                    else if (list[k] != null && sortBy == 2)
                    {
                        s1 = ((DTPropertyGridSpec)list[k]).Category + " - " + ((DTPropertyGridSpec)list[k]).Name;
                    }
                    else if (list[k] != null && sortBy == 3)
                    {
                        s1 = ((DTPropertyGridSpec)list[k]).Code;
                    }
                    else if (list[k] != null && sortBy == 4)
                    {
                        s1 = ((DTPropertyGridSpec)list[k]).Category;
                    }
                    s2 = "";
                    if (list[k + 1] != null && sortBy == 1)
                    {
                        s2 = ((DTPropertyGridSpec)list[k + 1]).Name;
                    }
                    else if (list[k + 1] != null && sortBy == 2)
                    {
                        s2 = ((DTPropertyGridSpec)list[k + 1]).Category + " - " + ((DTPropertyGridSpec)list[k + 1]).Name;
                    }
                    else if (list[k + 1] != null && sortBy == 3)
                    {
                        s2 = ((DTPropertyGridSpec)list[k + 1]).Code;
                    }
                    else if (list[k + 1] != null && sortBy == 4)
                    {
                        s2 = ((DTPropertyGridSpec)list[k + 1]).Category;
                    }
                    // String.CompareTo compares by the current culture, so the order of accented
                    // or mixed-case names follows that culture.
                    if ((s1 ?? "").CompareTo(s2 ?? "") > 0)
                    {
                        o = list[k + 1];
                        list[k + 1] = list[k];
                        list[k] = o;
                    }
                }
            }
            return list;
        }

        public override async ValueTask OnContentBuild()
        {
        }

        /// <summary>
        /// The getter returns the stored object without reading the cells; use GetItems to collect
        /// edits.
        /// </summary>
        public DTPropertyGridDataBase Items
        {
            get { return items; }
            set { items = value; SetItems(); }
        }

        /// <summary>
        /// Values above 2 fall back to 1, so SetSkin(5) uses skin 1. Index 1 selects the light
        /// prefix and 2 the dark one; 0 or below changes SkinIndex but keeps the old prefix. The
        /// view is rebuilt afterwards.
        /// </summary>
        public virtual async Task SetSkin(int skinIndex)
        {
            if (skinIndex > 2)
            {
                skinIndex = 1;
            }
            SkinIndex = skinIndex;
            if (SkinIndex == 1)
            {
                StylePrefix = "DTPropertyGrid";
            }
            else if (SkinIndex == 2)
            {
                StylePrefix = "DTPropertyGridDark";
            }
            SetItems();
        }
    }


    /// <summary>
    /// Enum converter that also keeps the enum type given to its constructor in _enumType.
    /// </summary>
    public class DTPropertyGridEnumConverter : System.ComponentModel.EnumConverter
    {
        private Type _enumType;

        public DTPropertyGridEnumConverter(Type type) : base(type)
        {
            _enumType = type;
        }
    }

    public class DTPropertyGridBooleanConverter : System.ComponentModel.BooleanConverter
    {
        public DTPropertyGridBooleanConverter() : base()
        {
        }
    }

    public class DTPropertyGridIntBooleanConverter : System.ComponentModel.Int32Converter
    {
        public DTPropertyGridIntBooleanConverter() : base()
        {
        }
    }

    /// <summary>
    /// Carries a property spec and its value; Value is writable so a get handler can supply the
    /// value.
    /// </summary>
    public class DTPropertyGridSpecEventArgs : System.EventArgs
    {
        DTPropertyGridSpec property;
        object val;

        public DTPropertyGridSpecEventArgs(DTPropertyGridSpec property, object val)
        {
            this.property = property;
            this.val = val;
        }

        public DTPropertyGridSpec Property
        {
            get { return property; }
        }

        public object Value
        {
            get { return val; }
            set { val = value; }
        }
    }

    /// <summary>
    /// Keeps values in a Hashtable keyed by property Code. The GetValue and SetValue overrides read
    /// and write the table directly, without calling OnGetValue, OnSetValue or the base class.
    /// </summary>
    public class DTPropertyGridData : DTPropertyGridDataBase
    {
        Hashtable propValues;

        public DTPropertyGridData()
        {
            propValues = new Hashtable();

        }

        /// <summary>
        /// Raw access by code; reading a missing key returns null, and setting adds or replaces the
        /// entry.
        /// </summary>
        public object this[string key]
        {
            get
            {
                return propValues?[key];
            }
            set
            {
                propValues[key] = value;
            }
        }

        /// <summary>
        /// Fills e.Value from the table before the base hook runs, so the base sees the stored
        /// value.
        /// </summary>
        protected override void OnGetValue(DTPropertyGridSpecEventArgs e)
        {
            e.Value = propValues?[e.Property.Code];
            base.OnGetValue(e);
        }

        /// <summary>
        /// Stores the value before the base hook runs.
        /// </summary>
        protected override void OnSetValue(DTPropertyGridSpecEventArgs e)
        {
            propValues[e.Property.Code] = e.Value;
            base.OnSetValue(e);
        }

        /// <summary>
        /// Returns null for an unknown code; a null code makes the Hashtable throw, which is why
        /// GetItems skips rows with empty codes.
        /// </summary>
        public override object GetValue(DTPropertyGridSpec property)
        {
            return propValues?[property.Code];
        }

        public override void SetValue(DTPropertyGridSpec property, object v)
        {
            propValues[property.Code] = v;
        }
    }
}
