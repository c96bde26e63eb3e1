/*
 * A base view that adds application services to DSView. It tracks open state, raises title, opened
 * and closed events, and closes itself through whichever page or dialog hosts it. Navigation
 * parameters arrive as text through a two-way bindable property, are parsed into a DSHashtable and
 * are read back by typed GetParam helpers. Title is the base text, and TitleFull adds a suffix and
 * raises TitleChanged only while the view is visible. A static loader reads an embedded XAML file,
 * wraps a marked Grid fragment in namespace declarations and moves its children into a target
 * container.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Base;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Graphic;
using GALRALIX.Lib.Graphic.Map;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Common.App;

namespace GALRALIX.DT.Lib2.Ctrl {
    [ComVisible(false), DesignerCategory("Code")]
    public class DTView : DSView
    {
        /// <summary>
        /// On every change of the bindable value, the callback routes the new text through the
        /// ParamsString setter, so bound updates and direct assignments both end in SetParams.
        /// </summary>
        public static BindableProperty ParamsStringProperty = BindableProperty.Create("ParamsString", typeof(string), typeof(DTView), string.Empty, BindingMode.TwoWay, null, null,
                (BindableObject d, object oldValue, object newValue) =>
                {
                    DTView f = ((DTView)d);
                    f.ParamsString = ((string)newValue);
                }
            );

        public int IsViewLoaded { get; set; }
        /// <summary>
        /// OnOpened sets this to 2 and OnClosed sets it to 1.
        /// </summary>
        public int IsViewOpened { get; set; }

        protected EventHandler onTitle;
        protected EventHandler onOpened;
        protected EventHandler onClosed;

        public bool IgnoreIsLoadedOnStart;
        

        /// <summary>
        /// This guards SetParams against re-entry. Writing ParamsStringProperty there fires the
        /// property callback, which calls SetParams again, and the flag makes that nested call
        /// return at once.
        /// </summary>
        protected bool setParamsInProgress = false;
       
        /// <summary>
        /// GetClassTypeName returns this only when reading the runtime type name throws.
        /// </summary>
        protected string sClassTypeName = null;

        /// <summary>
        /// title holds the base text. titleFull is title plus any suffix added by the
        /// OnTitleChanged handler, and it is the value that TitleChanged subscribers receive.
        /// </summary>
        protected string title = "";
        protected string titleFull = "";

        public DTView(IDSContext context) : base(context) {
           
        }

        public DTView() : base() { }

        /// <summary>
        /// The title subscribers and the parameter table are dropped before base disposal, so the
        /// view no longer references them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            onTitle = null;
            this.Params = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Visible is set before TitleFull because the TitleFull setter raises TitleChanged only
        /// while the view is visible. Reassigning it publishes the bare Title and drops any earlier
        /// suffix. The method always returns 1.
        /// </summary>
        public virtual async Task<int> ShowView()
        {
            Visible = true;
            Enabled = true;
            TitleFull = Title;
            await OnResize(EventArgs.Empty);
            return 1;
        }

        /// <summary>
        /// This reverses the visibility and enabled flags set by ShowView. It completes without
        /// awaiting anything and always returns 1.
        /// </summary>
        public virtual async Task<int> HideView()
        {
            Visible = false;
            Enabled = false;
            return 1;
        }

        /// <summary>
        /// The view is marked opened (2) and shown before OpenedEvent is raised, so handlers see a
        /// visible view whose title has already been published.
        /// </summary>
        public virtual async Task OnOpened(EventArgs e)
        {
            IsViewOpened = 2;
            await ShowView();
            OnOpenedEvent(EventArgs.Empty);
        }

        /// <summary>
        /// The view is marked closed (1) and ClosedEvent is raised. Hiding is left to OnClosing.
        /// </summary>
        public virtual async Task OnClosed(EventArgs e) {
            IsViewOpened = 1;
            OnClosedEvent(EventArgs.Empty);
        }

        /// <summary>
        /// The view is hidden and false is always returned.
        /// </summary>
        public virtual async Task<bool> OnClosing(EventArgs e)
        {
            // Set invisible
            await HideView();
            return false;
        }



        public virtual async Task Close()
        {
            await DoClose();
        }



        /// <summary>
        /// A DTPageBase host takes precedence over a dialog host. With neither, nothing is closed.
        /// </summary>
        public virtual async Task DoClose()
        {
            if (this.ParentPage != null)
            {
                await ParentPage.Close();
            }
            else if (this.ParentDialogPage != null) {
                await ParentDialogPage.Close();
            }
        }

        /// <summary>
        /// Returns -1 when the path or container is missing or when the markup loads to null, -2
        /// when any step throws, and 1 otherwise. Success is reported even when no child list was
        /// found and nothing was attached.
        /// </summary>
        public static async Task<int> LoadXamlUIFromFile(VisualElement container, string lib, string xamlPath, VisualElement view, bool clearAll = false)
        {
            try
            {
                if (xamlPath == null || xamlPath == "" || container == null)
                {
                    return -1;
                }

                // A path without ".xaml" after its first character gets the extension appended, so
                // "Forms/Edit" becomes "Forms/Edit.xaml". A match at index 0 also counts as
                // absent.
                if (xamlPath.IndexOf(".xaml") <= 0)
                {
                    xamlPath = xamlPath + ".xaml";
                }

                string xamlS = ((new System.IO.StreamReader(await GALRALIX.Lib.Utils.DSEmbeddedResource.GetResourceStream(2, xamlPath, lib))).ReadToEnd());
                // The text is cut from the padded opening marker through the end of the
                // 10-character closing marker, and anything outside them is dropped. The cut
                // happens only when the opening marker lies past index 0 and the closing marker
                // starts more than 10 characters after it.
                int ndx1 = xamlS.IndexOf("<Grid    >");
                int ndx2 = xamlS.IndexOf("</Grid   >");
                if (ndx1 > 0 && ndx2 > (ndx1 + 10)) {
                    xamlS = xamlS.Substring(ndx1, (ndx2 - ndx1) + 10);
                    string xamlStart = @"<Grid
                                     xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                                     xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'
                                     xmlns:mc='http://schemas.openxmlformats.org/markup-compatibility/2006'
                                     xmlns:d='http://schemas.microsoft.com/expression/blend/2008'
                                     xmlns:local='using:GALRALIX.DT.Lib2.UI'
                                     xmlns:base='using:GALRALIX.DT.Lib2.UI'
                                     xmlns:dt='using:GALRALIX.DT.Lib2.Ctrl'
                                     xmlns:ds='using:GALRALIX.Lib.Ctrl'
                                     xmlns:dsgraphic='using:GALRALIX.Lib.Ctrl.Graphic'
                                     mc:Ignorable='d'>";
                    // Replacing the bare opening marker with a Grid start tag that declares the
                    // namespaces lets the fragment parse on its own with the dt, ds and dsgraphic
                    // prefixes resolved.
                    xamlS = xamlS.Replace("<Grid    >", xamlStart);
                }

                VisualElement xamlItem = await DSXamlReader.Load(xamlS);
                if(xamlItem == null)
                {
                    return -1;
                }

                IList<View> children = null;
                // A page is replaced by its Content before a child list is sought, so the loaded
                // elements land inside the page's root view.
                if (container is GALRALIX.Lib.Ctrl.DSPage)
                {
                    container = ((DSPage)container).Content;
                }

                // The child list comes from the first matching container kind. For any other kind,
                // children stays null and the loaded markup is discarded.
                if (container is DSView) {
                    children = ((DSView)container).Children;
                }
                else if (container is DSPanel)
                {
                    children = ((DSPanel)container).Children;
                }
                else if (container is Layout<View>)
                {
                    children = ((Layout<View>)container).Children;
                }



                // A loaded layout is unpacked: its children move one by one into the container
                // instead of the layout itself being nested.
                if (xamlItem is Layout<View>)
                {
                    if (children != null) {

                        for (int i = 0; i < (((Layout<View>)xamlItem).Children.Count); i++)
                        {
                            VisualElement xamlItem1 = ((Layout<View>)xamlItem).Children[i];
                            if (xamlItem1 is View)
                            {
                                // Before it is detached, each DS element is flagged destroyed and
                                // not to be destroyed on unload, so removing it from the loaded
                                // layout does not tear it down.
                                if (xamlItem1 is DSControl) {
                                    ((DSControl)xamlItem1).IsDestroyed = true;
                                    ((DSControl)xamlItem1).IsDestroyOnUnload = 0;
                                } else if (xamlItem1 is DSView) {
                                    ((DSView)xamlItem1).IsDestroyed = true;
                                    ((DSView)xamlItem1).IsDestroyOnUnload = 0;
                                } else if (xamlItem1 is DSPanel) {
                                    ((DSPanel)xamlItem1).IsDestroyed = true;
                                    ((DSPanel)xamlItem1).IsDestroyOnUnload = 0;
                                } else if (xamlItem1 is DSPage) {
                                    ((DSPage)xamlItem1).IsDestroyed = true;
                                    ((DSPage)xamlItem1).IsDestroyOnUnload = 0;
                                }

                                (((Layout<View>)xamlItem).Children).Remove((View)xamlItem1);

                                (children).Add((View)xamlItem1);

                                // The normal flags come back only after the child is attached to
                                // its new parent and the unload that detaching it posted has run.
                                DSAsyncHelper.RunOnUIThread(() => {
                                if (xamlItem1 is DSControl) {
                                    ((DSControl)xamlItem1).IsDestroyed = false;
                                    ((DSControl)xamlItem1).IsDestroyOnUnload = 1;
                                } else if (xamlItem1 is DSView) {
                                    ((DSView)xamlItem1).IsDestroyed = false;
                                    ((DSView)xamlItem1).IsDestroyOnUnload = 1;
                                } else if (xamlItem1 is DSPanel) {
                                    ((DSPanel)xamlItem1).IsDestroyed = false;
                                    ((DSPanel)xamlItem1).IsDestroyOnUnload = 1;
                                } else if (xamlItem1 is DSPage) {
                                    ((DSPage)xamlItem1).IsDestroyed = false;
                                    ((DSPage)xamlItem1).IsDestroyOnUnload = 1;
                                }
                                }, xamlItem1);

                                // Removing a child shifts the rest down one slot, so the index
                                // steps back to reach the element now at i. With three children, i
                                // stays 0 for all three moves.
                                i--;
                            }
                        }
                        
                    }
                }
                else if (children != null && xamlItem is View)
                {
                    (children).Add((View)xamlItem);
                }

                xamlItem = null;

                // Only Layout containers are asked to lay out again after the new children arrive.
                if (container != null && container is Layout) {
                    ((Layout)container).ForceLayout();
                }
            }
            catch
            {
                // Any exception from reading, parsing or moving elements is returned as -2 instead
                // of propagating.
                return -2;
            }

            return 1;
        }

        public VisualElement GetXamlItem(VisualElement view, string itemTag)
        {
            return DSUIHelper.FindChild<VisualElement>(view, itemTag);
        }

        public virtual DTUtils GetDTUtils() {
            return DTUtils.G(this.UIC);
        }



        /// <summary>
        /// Unlike GetAppContext, this static form passes no view context to MivoNexContext.G.
        /// </summary>
        public static MivoNexContext GetAppContextS() {
            return MivoNexContext.G();
        }

        public static string GetTextS(string s)
        {
            return GetAppContextS().GetText(s);
        }

        public virtual MivoNexContext GetAppContext()
        {
            return MivoNexContext.G(this.DSC);
        }

        /// <summary>
        /// When no app context is found, this returns null instead of throwing.
        /// </summary>
        public virtual DTPatientContext GetPatientContext()
        {
            return this.GetAppContext()?.GetPatientContext();
        }

        public virtual MivoNexSessionContext GetAppSessionContext()
        {
            return this.GetAppContext()?.GetAppSessionContext();
        }

        /// <summary>
        /// The property, permission, text, setting and conversion helpers below forward to the app
        /// context or to DSConvert without adding logic.
        /// </summary>
        public string GetPropString(string key_type, string cat, string k, string default_value = null)
        {
            return this.GetAppContext().GetPropString(key_type, cat, k, default_value);
        }

        public long GetPropInt(string key_type, string cat, string k, long default_value = 0)
        {
            return this.GetAppContext().GetPropInt(key_type, cat, k, default_value);
        }



        public long CheckPermission(DTUG k, long default_value = 0) {
            return this.GetAppContext().CheckPermission(k, default_value);
        }

        public long CheckPermission(string k, long default_value = 0) {
            return this.GetAppContext().CheckPermission(k, default_value);
        }



        public virtual bool GetPropBool(string key_type, string cat, string k, string default_value = null)
        {
            return this.GetAppContext().GetPropBool(key_type, cat, k, default_value);
        }



        public virtual long GetAppSettingInt(string key)
        {
            return this.GetAppContext().GetAppSettingInt(key);
        }

        public string GetText(string s)
        {
            return this.GetAppContext().GetText(s);
        }

        public virtual string GetDTPropDataStr(string key)
        {
            return GetAppContext().GetDTPropDataStr(key);
        }



        public int ToInt(object o, int default_value = 0)
        {
            return DSConvert.ToInt(o, default_value);
        }



        public long ToInt64(object o, long default_value = 0)
        {
            return DSConvert.ToInt64(o, default_value);
        }



        public double ToDouble(object o, double default_value = 0)
        {
            return DSConvert.ToDouble(o, default_value);
        }

        public int GetUnits()
        {
            return this.GetAppContext().Properties.GetUnits();
        }

        public DSDateTime GetDate(DSDateTime date, int datetime_mode = 1)
        {
            return this.GetAppContext().GetDate(date, datetime_mode);
        }

        public void SetPropString(string key_type, string cat, string k, string s, int isLocalSettingsMode = -1)
        {
            this.GetAppContext().Properties.SetPropString(key_type, cat, k, s, isLocalSettingsMode);
        }

        public virtual object GetMivoNexObject(string key)
        {
            return GetAppContext().GetMivoNexObject(key);
        }

        /// <summary>
        /// SetParams replaces this parsed parameter table as a whole, and Dispose clears it.
        /// </summary>
        protected DSHashtable Params { get; set; }

        /// <summary>
        /// The getter returns the table's string form as stored by SetParams, not necessarily the
        /// exact text assigned. The setter parses with "&amp;" between pairs and "=" within them.
        /// </summary>
        public string ParamsString {
            get => (string)GetValue(ParamsStringProperty);
            set => SetParams(DSHashtable.FromString(value, "&", "="));
        }

        /// <summary>
        /// Assigning "a=1&amp;b=2" stores the parsed table in Params and then writes its string
        /// form back to the bindable property. That write fires the callback, re-enters
        /// ParamsString and SetParams, and the nested call returns at once because the guard is
        /// set. A null table stores null text.
        /// </summary>
        public virtual void SetParams(DSHashtable ht)
        {
            if (setParamsInProgress)
            {
                return;
            }

            setParamsInProgress = true;
            Params = ht;
            SetValue(ParamsStringProperty, (ht != null ? ht.ToString() : null));
            setParamsInProgress = false;
        }

        /// <summary>
        /// Yields null when no table has been set.
        /// </summary>
        public virtual object GetParam(string k)
        {
            return Params?[k];
        }

        public int GetParamInt(string k, int default_value = 0) {
            return DSConvert.ToInt(GetParam(k), default_value);
        }

        public long GetParamInt64(string k, long default_value = 0) {
            return DSConvert.ToInt64(GetParam(k), default_value);
        }

        public double GetParamDouble(string k, int default_value = 0) {
            return DSConvert.ToDouble(GetParam(k), default_value);
        }

        public string GetParamStr(string k) {
            return DSConvert.GetString(GetParam(k));
        }

        /// <summary>
        /// This relies on DSDateTime's explicit conversion from string.
        /// </summary>
        public DSDateTime GetParamDateTime(string k) {
            return (DSDateTime)DSConvert.GetString(GetParam(k));
        }

        /// <summary>
        /// This has an event-handler signature and appends the event's s to this view's Title.
        /// Title "Patient" with s "Notes" gives "Patient - Notes", an empty Title gives "Notes",
        /// and an empty s leaves "Patient". Arguments that are not DSEventArgs are ignored.
        /// </summary>
        public virtual void OnTitleChanged(object sender, EventArgs e) {
            if (e != null)
            {
                if (e is DSEventArgs)
                {
                    string st = Title;
                    if (((DSEventArgs)e).s != null && ((DSEventArgs)e).s.CompareTo("") != 0) {
                        if (st != null && st.CompareTo("") != 0) {
                            st += " - ";
                        }
                        st += ((DSEventArgs)e).s;
                    }
                    TitleFull = st;
                }
            }
        }

        /// <summary>
        /// DebuggerHidden keeps the debugger from stepping into this method. The stored name is
        /// used only if reading the runtime type name throws.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public virtual string GetClassTypeName() {
            try
            {
                return (this.GetType().Name);
            }
            catch {}
            return (sClassTypeName);
        }

        public virtual void SetClassTypeName(string name) {
            sClassTypeName = name;
        }


        /// <summary>
        /// The custom accessors keep subscribers in onTitle, which Dispose clears.
        /// </summary>
        public event EventHandler TitleChanged
        {
            add { onTitle += value; }
            remove { onTitle -= value; }
        }

        /// <summary>
        /// This single-parameter raiser is what the TitleFull setter calls. It differs from the
        /// two-parameter handler above.
        /// </summary>
        protected virtual void OnTitleChanged(EventArgs e) {
            if (onTitle != null)
            {
                onTitle(this, e);
            }
        }




        public event EventHandler OpenedEvent {
            add { onOpened += value; }
            remove { onOpened -= value; }
        }

        protected virtual void OnOpenedEvent(EventArgs e) {
            if (onOpened != null) {
                onOpened(this, e);
            }
        }




        public event EventHandler ClosedEvent {
            add { onClosed += value; }
            remove { onClosed -= value; }
        }

        protected virtual void OnClosedEvent(EventArgs e){
            if (onClosed != null) {
                onClosed(this, e);
            }
        }


        /// <summary>
        /// A new value resets TitleFull to the bare title and discards any suffix. Assigning the
        /// current value does nothing, so no event fires.
        /// </summary>
        public virtual string Title
        {
            get
            {
                return title;
            }

            set
            {
                if (title != value)
                {
                    title = value;
                    TitleFull = title;
                }

            }
        }

        /// <summary>
        /// The value is always stored, but TitleChanged carries it in DSEventArgs.s only while the
        /// view is Visible. A hidden view's subscribers hear the title later, when ShowView
        /// publishes Title.
        /// </summary>
        public string TitleFull
        {
            get
            {
                return titleFull;
            }

            set
            {
                titleFull = value;
                if (Visible) {
                    DSEventArgs e = new DSEventArgs();
                    e.s = titleFull;
                    OnTitleChanged(e);
                }
            }
        }


        /// <summary>
        /// At this level the property returns null and ignores assignments.
        /// </summary>
        public virtual View BaseContent {
            get { return null; }
            set {}
        }

        /// <summary>
        /// The page or dialog that hosts this view, as DSUIHelper.GetDSMasterParent finds it.
        /// </summary>
        public VisualElement GetDSMasterParent(bool isViewEnable)
        {
            return DSUIHelper.GetDSMasterParent(this, isViewEnable);
        }

        /// <summary>
        /// Only a DTPageBase host counts here. Any other host yields null.
        /// </summary>
        public DSPage ParentPage {
            get {
                VisualElement v = this.GetDSMasterParent(false);
                if(v != null && v is DTPageBase)
                {
                    return (DTPageBase)v;
                }
                return null;
            }
        }

        /// <summary>
        /// DTDialogPage is tested first, and any other DSDialogPage host is returned as well.
        /// </summary>
        public DSDialogPage ParentDialogPage {
            get {
                VisualElement v = this.GetDSMasterParent(false);
                if (v != null && v is DTDialogPage) {
                    return (DTDialogPage)v;
                } else if (v != null && v is DSDialogPage) {
                    return (DSDialogPage)v;
                }
                return null;
            }
        }



        /// <summary>
        /// Only DTPageBase and DTDialogPage hosts are read or written. For any other host, or none,
        /// the getter yields None and the setter does nothing.
        /// </summary>
        public DSDialogBoxResult DialogResult
        {
            get {
                VisualElement v = this.GetDSMasterParent(false);
                if (v != null && v is DTPageBase) {
                    return ((DTPageBase)v).DialogResult;
                }
                else if (v != null && v is DTDialogPage) {
                    return ((DTDialogPage)v).DialogResult;
                }
                return DSDialogBoxResult.None;
            }
            set {
                VisualElement v = this.GetDSMasterParent(false);
                if (v != null && v is DTPageBase) {
                    ((DTPageBase)v).DialogResult = value;
                }
                else if (v != null && v is DTDialogPage) {
                    ((DTDialogPage)v).DialogResult = value;
                }
            }
        }

        /// <summary>
        /// DSAsyncHelper adapts the async function to a plain EventHandler that can be attached to
        /// ordinary events.
        /// </summary>
        public EventHandler CreateRoutedEventHandler(Func<object, EventArgs, Task> func)
        {
            return DSAsyncHelper.CreateEventHandler(func);
        }
    }

}
