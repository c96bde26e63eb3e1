/*
 * Describes a navigation entry: its labels, icons, colours, navigation target and state. It raises
 * click, right-click, double-click and focus events only while both Visible and Enabled are true.
 * Several properties are aliases over one backing value (Name/Label, IconFA4/IconSymbol,
 * Image/IconBitmap, IsEnabled/IsDisabled/Enabled). CopyTo copies the data properties onto another
 * item, and Dispose drops the handlers and references. A list type and a tab-item subtype that
 * carries a DTView complete the file.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.DT.Lib2.BO;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTDONavItem : IDisposable
    {
        public long ID { get; set; }
        public string Code { get; set; }
        public string Label { get; set; }
        public string Name { get => Label; set => Label = value; }
        public string SubLabel { get; set; }
        public string LabelShort { get; set; }
        /// <summary>
        /// Falls back to Label when LabelShort is null or empty; for example, LabelShort "" with
        /// Label "Home" gives "Home".
        /// </summary>
        public string LabelShort1 => (LabelShort ?? "") == "" ? Label : LabelShort;
        public string Description { get; set; }
        public string ToolTip { get; set; }
        public DSIconFA4Icon IconSymbol { get; set; }
        public DSIconFA4Icon IconFA4 { get => IconSymbol; set => IconSymbol = value; }
        public string IconBitmap { get; set; }
        public string Image { get => IconBitmap; set => IconBitmap = value; }
        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }
        public string BackgroundImage { get; set; }
        public object Arguments { get; set; }
        public bool IsSelected { get; set; }
        public bool IsChecked { get; set; }
        public int ViewType { get; set; }
        public int Priority { get; set; }
        public string Category { get; set; }
        public int NavigationType { get; set; }
        public Type NavPageClassType { get; set; }
        public string NavSubPage { get; set; }
        public string ParamsString { get; set; }
        public virtual string Group { get; set; }

        public virtual bool Visible { get; set; }
        public virtual bool Enabled { get; set; }
        public bool IsEnabled { get => Enabled; set => Enabled = value; }
        /// <summary>
        /// Inverse alias of Enabled: setting IsDisabled to true sets Enabled to false.
        /// </summary>
        public bool IsDisabled { get => !Enabled; set => Enabled = !value; }

        /// <summary>
        /// New items start shown and enabled, so their events fire until either flag is cleared.
        /// </summary>
        public DTDONavItem()
        {
            Visible = true;
            Enabled = true;
        }


        /// <summary>
        /// The untyped slots o and o1 are cleared by Dispose and are not copied by CopyTo.
        /// </summary>
        public object o;
        public object o1;

        public void NotifyPropertyChanged()
        {

        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clears all four handler lists, Code and the untyped slots whatever the value of
        /// disposing; subclasses override it and call this base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            onClick = null;
            onRightClick = null;
            onDoubleClick = null;
            onFocused = null;
            Code = null;
            o = null; o1 = null;
        }

        protected EventHandler onClick;
        /// <summary>
        /// Can be wired as a handler for another control's event. It re-raises the event to Click
        /// subscribers with this item as sender, and drops the call when the item is hidden or
        /// disabled.
        /// </summary>
        public void OnClickChanged(object sender, System.EventArgs e)
        {
            if (!Visible || !Enabled) return;
            if (onClick != null) onClick(this, e);
        }
        public event EventHandler Click
        {
            add { onClick += value; }
            remove { onClick -= value; }
        }
        /// <summary>
        /// Second name for Click: both add to and remove from the same onClick list, so a handler
        /// added through one can be removed through the other.
        /// </summary>
        public event EventHandler ClickChanged
        {
            add { onClick += value; }
            remove { onClick -= value; }
        }

        protected EventHandler onRightClick;
        /// <summary>
        /// Uses the same visibility and enabled guard and the same sender substitution as
        /// OnClickChanged, for right clicks.
        /// </summary>
        public void OnRightClickChanged(object sender, System.EventArgs e)
        {
            if (!Visible || !Enabled) return;
            if (onRightClick != null) onRightClick(this, e);
        }
        public event EventHandler RightClickChanged
        {
            add { onRightClick += value; }
            remove { onRightClick -= value; }
        }

        protected EventHandler onDoubleClick;
        public void OnDoubleClickChanged(object sender, System.EventArgs e)
        {
            if (!Visible || !Enabled) return;
            if (onDoubleClick != null) onDoubleClick(this, e);
        }
        public event EventHandler DoubleClickChanged
        {
            add { onDoubleClick += value; }
            remove { onDoubleClick -= value; }
        }

        protected EventHandler onFocused;
        public void OnFocusedChanged(object sender, System.EventArgs e)
        {
            if (!Visible || !Enabled) return;
            if (onFocused != null) onFocused(this, e);
        }
        public event EventHandler FocusedChanged
        {
            add { onFocused += value; }
            remove { onFocused -= value; }
        }

        /// <summary>
        /// Makes a shallow copy of the data properties. Reference values such as Arguments and
        /// NavPageClassType are shared, while event handlers, o, o1 and subclass members such as
        /// ContentView are not copied. Returns the target, or null when the target is null.
        /// </summary>
        public DTDONavItem CopyTo(DTDONavItem to)
        {
            if (to == null) return to;
            var n = this;
            to.ID = n.ID;
            to.Code = n.Code;
            to.Label = n.Label;
            to.SubLabel = n.SubLabel;
            to.LabelShort = n.LabelShort;
            to.Description = n.Description;
            to.ToolTip = n.ToolTip;
            to.IconSymbol = n.IconSymbol;
            to.IconFA4 = n.IconFA4;
            to.IconBitmap = n.IconBitmap;
            to.BackgroundColor = n.BackgroundColor;
            to.TextColor = n.TextColor;
            to.BackgroundImage = n.BackgroundImage;
            to.Arguments = n.Arguments;
            to.IsSelected = n.IsSelected;
            to.IsChecked = n.IsChecked;
            to.ViewType = n.ViewType;
            to.Priority = n.Priority;
            to.Category = n.Category;
            to.NavigationType = n.NavigationType;
            to.NavPageClassType = n.NavPageClassType;
            to.NavSubPage = n.NavSubPage;
            to.ParamsString = n.ParamsString;
            to.Visible = n.Visible;
            to.Enabled = n.Enabled;
            to.Group = n.Group;
            return to;
        }
    }

    /// <summary>
    /// List of navigation items built on DSArrayList with no added members.
    /// </summary>
    public class DTArrayListNavItem : DSArrayList<DTDONavItem>
    {
        public DTArrayListNavItem()
        {
        }
    }

    public class DTDONavTabsItem : DTDONavItem
    {
        /// <summary>
        /// Sets the view type, Code, Label and content view; Visible and Enabled still come from
        /// the base constructor as true.
        /// </summary>
        public DTDONavTabsItem(int type, string c, string t, DTView view)
        {
            ViewType = type;
            Code = c;
            Label = t;
            ContentView = view;
        }

        public DTView ContentView { get; set; }

        /// <summary>
        /// Drops the content view reference before the base clears handlers and fields.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ContentView = null;
            base.Dispose(disposing);
        }
    }
}
