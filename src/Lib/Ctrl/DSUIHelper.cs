/*
 * Static helpers for Xamarin.Forms element trees built from the library's DS types. They look up
 * resources in the element's dictionary, then the application's dictionary, then the merged
 * dictionaries. They find the page, navigation and UI context an element belongs to by walking
 * Parent links, falling back to the application's MainPage. They also find, list and unwrap
 * children through Content and Children properties. DisposeChildrens and DisposeChildren call each
 * other recursively to tear subtrees down, leaving DSControl, DSView, DSPage and DSDialogPage
 * elements alone unless their IsDestroyOnUnload is 1. Selector helpers turn list items into keys
 * and display text, and SelectItemByKey uses them to match a value and set the selected index.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Reflection;
using System.Collections;
using GALRALIX.Lib.Utils;
using System.Linq;
using GALRALIX.Lib;
using GALRALIX.Lib.Drawing;

namespace GALRALIX.Lib.Ctrl
{
    public static class DSUIHelper
    {
        /// <summary>
        /// Static cache of the application's merged dictionaries. GetResourcesStyle fills it only
        /// when it is still null at the point a lookup reaches the merged-dictionary stage. Once
        /// set, this code reads the cached collection instead of asking the application again, so
        /// setting it back to null makes the next such lookup fetch it anew.
        /// </summary>
        public static System.Collections.Generic.ICollection<ResourceDictionary> ApplicationResourcesMergedDictionaries;

        // Obtener recursos
        public static Object GetResourcesStyle(this VisualElement element, string key)
        {
            // The element's own Resources are searched first, then Application.Current.Resources,
            // then each merged dictionary in enumeration order. The first non-null value wins and
            // null is returned when nothing has the key. A key stored with a null value counts as
            // missing, so the search goes on past it.
            Object res = null;

            if (element?.Resources != null)
            {
                element?.Resources?.TryGetValue(key, out res);
            }

            if (res == null)
            {
                Xamarin.Forms.Application.Current?.Resources?.TryGetValue(key, out res);
            }

            if (res == null)
            {
                if (Xamarin.Forms.Application.Current?.Resources?.MergedDictionaries != null)
                {
                    // This is the only place the cache is filled; later calls skip the application
                    // lookup and enumerate whatever collection was stored here.
                    if (ApplicationResourcesMergedDictionaries == null)
                    {
                        ApplicationResourcesMergedDictionaries = Xamarin.Forms.Application.Current?.Resources?.MergedDictionaries;
                    }

                    if (res == null && ApplicationResourcesMergedDictionaries != null)
                    {
                        // The loop stops at the first dictionary that yields a non-null value, so
                        // for a key present in several merged dictionaries the earliest one
                        // enumerated takes precedence.
                        foreach (var x in ApplicationResourcesMergedDictionaries)
                        {
                            x?.TryGetValue(key, out res);
                            if (res != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return res;
        }

        public static bool IsPhoneDevice()
        {
            // Only TargetIdiom.Phone gives true; tablet, desktop, TV, watch and unknown idioms all
            // give false.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                return true;
            }

            return false;
        }

        // Bölge görünebilir oldu mu
        public static bool IsVisibileToUser(VisualElement element, VisualElement container)
        {
            // Null arguments, or an element or container with IsVisible false or Opacity exactly
            // 0, count as not visible; a small non-zero opacity such as 0.01 still passes.
            if (element == null || container == null)
            {
                return false;
            }

            if ((!element.IsVisible) || (element.Opacity == 0))
            {
                return false;
            }

            if ((!container.IsVisible) || (container.Opacity == 0))
            {
                return false;
            }

            // The element's X and Y are used as they stand while the container rectangle is
            // anchored at 0,0, so the element's position is read as if it were in the container's
            // coordinate space.
            DSRectangle bounds = new DSRectangle(element.X, element.Y, element.Width, element.Height);
            DSRectangle boundsAnc = new DSRectangle(0, 0, container.Width, container.Height);

            // Only the horizontal ranges are compared, with strict inequalities. For a container
            // 300 wide, an element at X 290 with width 20 overlaps (290 < 300 and 310 > 0), while
            // one at X 300 does not (300 < 300 is false). Y and Height play no part.
            return (bounds.X < boundsAnc.X + boundsAnc.Width) && (bounds.X + bounds.Width > boundsAnc.X);
        }

        // Obtener página actual
        public static Page GetCurrentPage(IDSUIContext contx)
        {
            // A DSPage context is its own page, and any other VisualElement context is resolved
            // through the element overload. Anything else, including a null context, falls back to
            // Application.Current.MainPage.
            if (contx is DSPage)
            {
                return (DSPage)contx;
            }

            if (contx is VisualElement)
            {
                return GetCurrentPage((VisualElement)contx);
            }

            return Xamarin.Forms.Application.Current.MainPage;
        }

        // Obtener página actual
        public static Page GetCurrentPage(VisualElement ui)
        {
            // Resolution order: the element itself if it is a Page, its UI context if that is a
            // DSPage, its nearest DS master ancestor if that is a Page, the top of the modal
            // stack, the top of the navigation stack, and finally MainPage. A null ui skips the
            // first three steps.
            if(ui != null && ui is Page)
            {
                return (Page)ui;
            }

            Page page = null;
            INavigation nav;

            if (ui != null)
            {
                var contx = GetUIContext(ui);
                if ((contx != null) && (contx is DSPage))
                {
                    return (DSPage)contx;
                }

                var view = GetDSMasterParent(ui);
                if ((view != null) && (view is Page))
                {
                    page = (Page)view;
                }
            }

            // GetNavigation is called even when ui is null; in that case it ends on MainPage's
            // navigation.
            nav = GetNavigation(ui);
            if (page == null && nav != null && nav.ModalStack.Count > 0)
            {
                // The last entry of a stack is its topmost page, so a modal page currently shown
                // takes precedence over the regular navigation stack.
                var i = nav.ModalStack.Count - 1;
                page = nav.ModalStack[i];
            }

            if (page == null && nav != null && nav.NavigationStack.Count > 0)
            {
                var i = nav.NavigationStack.Count - 1;
                page = nav.NavigationStack[i];
            }

            if (page == null)
            {
                page = Xamarin.Forms.Application.Current.MainPage;
            }

            return page;
        }

        // get ui context
        public static IDSUIContext GetUIContext(VisualElement ui)
        {
            // The three checks are not exclusive and a later match overwrites an earlier one. The
            // IDSUIContext test runs last, so its result is returned whenever ui implements that
            // interface; null is returned when no test matches.
            IDSUIContext contx = null;

            if (ui != null && ui is DSPage)
            {
                contx = ((DSPage)ui).GetDSUIContext();
            }

            if (ui != null && ui is DSControl)
            {
                contx = ((DSControl)ui).GetDSUIContext();
            }

            if (ui != null && ui is IDSUIContext)
            {
                contx = ((IDSUIContext)ui).GetDSUIContext();
            }

            return contx;
        }

        // get navigation
        public static INavigation GetNavigation(IDSUIContext contx)
        {
            // Each test requires nav to be still null, so the first matching type wins. A
            // DSApplication context uses its MainPage's navigation, and any other context,
            // including null, ends on Application.Current.MainPage.Navigation.
            INavigation nav = null;

            if (nav == null && contx != null && contx is DSPage)
            {
                nav = ((DSPage)contx).Navigation;
            }

            if (nav == null && contx != null && contx is DSApplication)
            {
                nav = ((DSApplication)contx).MainPage.Navigation;
            }

            if (nav == null && contx != null && contx is DSControl)
            {
                nav = ((DSControl)contx).Navigation;
            }

            if (nav == null)
            {
                nav = Xamarin.Forms.Application.Current.MainPage.Navigation;
            }

            return nav;
        }

        // get navigation
        public static INavigation GetNavigation(VisualElement ui)
        {
            // The element's UI context is tried first, as DSPage, DSControl, then DSApplication.
            // Only when that gives nothing is the element itself tested as DSPage or DSControl,
            // with MainPage's navigation as the last fallback.
            INavigation nav = null;

            var contx = GetUIContext(ui);

            if (nav == null && contx != null && contx is DSPage)
            {
                nav = ((DSPage)contx).Navigation;
            }

            if (nav == null && contx != null && contx is DSControl)
            {
                nav = ((DSControl)contx).Navigation;
            }

            if (nav == null && contx != null && contx is DSApplication)
            {
                nav = ((DSApplication)contx).MainPage.Navigation;
            }

            if (nav == null && ui != null && ui is DSPage)
            {
                nav = ((DSPage)ui).Navigation;
            }

            if (nav == null && ui != null && ui is DSControl)
            {
                nav = ((DSControl)ui).Navigation;
            }

            if (nav == null)
            {
                nav = Xamarin.Forms.Application.Current.MainPage.Navigation;
            }

            return nav;
        }

        /// <summary>
        /// Returns the text unchanged; the context argument is not used.
        /// </summary>
        public static string GetI18nText(IDSContext contx, string s)
        {
            return s;
        }

        /// <summary>
        /// The method contains no await, so SetProgressBar runs synchronously and the returned Task
        /// is already complete when the caller receives it.
        /// </summary>
        public static async Task SetProgressBar2(IDSUIContext contx, bool global, bool enable, bool disable_ui = true, int i = -1, int total = -1) // set progressbar visible
        {
            // Only DSPage or DSControl contexts are turned into an element. Any other context
            // passes null on, and SetProgressBar then does nothing because GetDSMasterParent
            // returns null for a null element.
            VisualElement v_master_uie = null;

            if (v_master_uie == null && contx != null && contx is DSPage)
            {
                v_master_uie = (DSPage)contx;
            }

            if (v_master_uie == null && contx != null && contx is DSControl)
            {
                v_master_uie = (DSControl)contx;
            }

            SetProgressBar(v_master_uie, global, enable, disable_ui, i, total);
        }

        /// <summary>
        /// Same synchronous wrapper as SetProgressBar2, for callers that already hold an element
        /// rather than a context.
        /// </summary>
        public static async Task SetProgressBar1(VisualElement uie, bool global, bool enable, bool disable_ui = true, int i = -1, int total = -1) // set progressbar visible
        {
            SetProgressBar(uie, global, enable, disable_ui, i, total);
        }

        /// <summary>
        /// A DSPage passed directly is used itself; otherwise the search starts at the element's
        /// parent. DSView ancestors are accepted here because
        /// isViewEnable is true. The value -1 for i and total is passed through unchanged.
        /// </summary>
        public static void SetProgressBar(VisualElement uie, bool global, bool enable, bool disable_ui = true, int i = -1, int total = -1) // set progressbar visible
        {
            VisualElement v_uie = (uie is DSPage) ? uie : GetDSMasterParent(uie, true);

            if (v_uie != null)
            {
                // Every non-null element reaching here is a DSPage, DSView or DSDialogPage, since
                // the element is either a DSPage itself or comes from GetDSMasterParent, which
                // returns only those types.
                if (v_uie is DSPage)
                {
                    ((DSPage)v_uie).SetProgressBar(global, enable, disable_ui, i, total);
                }
                else if (v_uie is DSView)
                {
                    ((DSView)v_uie).SetProgressBar(global, enable, disable_ui, i, total);
                }
                else if (v_uie is DSDialogPage)
                {
                    ((DSDialogPage)v_uie).SetProgressBar(global, enable, disable_ui, i, total);
                }

                return;
            }
        }

        /// <summary>
        /// The search starts at the parent, never the element itself, and climbs until it meets a
        /// DSPage or DSDialogPage, or a DSView when isViewEnable is true. It returns null when it
        /// reaches an element with no parent, a parent that is not a VisualElement, or any other
        /// Page, so the climb never passes a plain Page.
        /// </summary>
        public static VisualElement GetDSMasterParent(VisualElement uie, bool isViewEnable = false)
        {
            VisualElement v_uie = null;

            if (((uie == null)) || ((uie != null) && (uie?.Parent == null)))
            {
                return null;
            }

            if ((uie != null) && (uie?.Parent != null) && (uie.Parent is VisualElement))
            {
                v_uie = (VisualElement)uie.Parent;
            }
            else
            {
                return null;
            }

            if (v_uie == null)
            {
                return null;
            }

            if (v_uie is DSPage)
            {
                return v_uie;
            }

            if (v_uie is DSDialogPage)
            {
                return v_uie;
            }

            if (isViewEnable && v_uie is DSView)
            {
                return v_uie;
            }

            if (v_uie is Page)
            {
                return null;
            }

            // The recursive call leaves isViewEnable at its default of false, so a DSView is
            // matched only when it is the direct parent of the element first passed in.
            return GetDSMasterParent(v_uie);
        }

        // get inner layout panel
        public static Layout<View> GetUIPanel(VisualElement uie, int create_if_not_present = 0)
        {
            // Wrappers are unwrapped in a fixed sequence: ContentView, ScrollView, ContentView,
            // ContentView, then Frame. Each step applies only if the current element is of that
            // type, and the final element is returned when it is a Layout<View>. For example, a
            // ContentView holding a ScrollView that holds a StackLayout returns that StackLayout.
            if (uie == null)
            {
                return null;
            }

            if (uie is ContentView)
            {
                // An empty wrapper with a positive create_if_not_present gets a new layout as its
                // content: a StackLayout, RelativeLayout or AbsoluteLayout for the matching
                // UILayoutType values, and a Grid for any other positive value. Zero or a negative
                // value creates nothing.
                if (((ContentView)uie).Content == null && create_if_not_present > 0)
                {
                    Layout<View> l = null;
                    if (create_if_not_present == (int)UILayoutType.StackLayout)
                    {
                        l = new StackLayout();
                    }
                    else if (create_if_not_present == (int)UILayoutType.RelativeLayout)
                    {
                        l = new RelativeLayout();
                    }
                    else if (create_if_not_present == (int)UILayoutType.AbsoluteLayout)
                    {
                        l = new AbsoluteLayout();
                    }
                    else
                    {
                        l = new Grid();
                    }

                    ((ContentView)uie).Content = l;
                }

                if (((ContentView)uie).Content is Layout<View>)
                {
                    uie = ((ContentView)uie).Content;
                }
                else
                {
                    uie = ((ContentView)uie).Content;
                }
            }

            // Each null check ends the walk when a wrapper had no content and none was created.
            if (uie == null)
            {
                return null;
            }

            // A ScrollView, whether passed in directly or reached through the first ContentView,
            // is unwrapped here under the same creation rule.
            if (uie is ScrollView)
            {
                if (((ScrollView)uie).Content == null && create_if_not_present > 0)
                {
                    Layout<View> l = null;
                    if (create_if_not_present == (int)UILayoutType.StackLayout)
                    {
                        l = new StackLayout();
                    }
                    else if (create_if_not_present == (int)UILayoutType.RelativeLayout)
                    {
                        l = new RelativeLayout();
                    }
                    else if (create_if_not_present == (int)UILayoutType.AbsoluteLayout)
                    {
                        l = new AbsoluteLayout();
                    }
                    else
                    {
                        l = new Grid();
                    }

                    ((ScrollView)uie).Content = l;
                }

                if (((ScrollView)uie).Content is Layout<View>)
                {
                    uie = ((ScrollView)uie).Content;
                }
                else
                {
                    uie = ((ScrollView)uie).Content;
                }
            }

            if (uie == null)
            {
                return null;
            }

            // A further ContentView level is unwrapped the same way, which lets nested ContentView
            // wrappers around the ScrollView still reach their layout.
            if (uie is ContentView)
            {
                if (((ContentView)uie).Content == null && create_if_not_present > 0)
                {
                    Layout<View> l = null;
                    if (create_if_not_present == (int)UILayoutType.StackLayout)
                    {
                        l = new StackLayout();
                    }
                    else if (create_if_not_present == (int)UILayoutType.RelativeLayout)
                    {
                        l = new RelativeLayout();
                    }
                    else if (create_if_not_present == (int)UILayoutType.AbsoluteLayout)
                    {
                        l = new AbsoluteLayout();
                    }
                    else
                    {
                        l = new Grid();
                    }

                    ((ContentView)uie).Content = l;
                }

                if (((ContentView)uie).Content is Layout<View>)
                {
                    uie = ((ContentView)uie).Content;
                }
                else
                {
                    uie = ((ContentView)uie).Content;
                }
            }

            if (uie == null)
            {
                return null;
            }

            if (uie is ContentView)
            {
                if (((ContentView)uie).Content == null && create_if_not_present > 0)
                {
                    Layout<View> l = null;
                    if (create_if_not_present == (int)UILayoutType.StackLayout)
                    {
                        l = new StackLayout();
                    }
                    else if (create_if_not_present == (int)UILayoutType.RelativeLayout)
                    {
                        l = new RelativeLayout();
                    }
                    else if (create_if_not_present == (int)UILayoutType.AbsoluteLayout)
                    {
                        l = new AbsoluteLayout();
                    }
                    else
                    {
                        l = new Grid();
                    }

                    ((ContentView)uie).Content = l;
                }

                if (((ContentView)uie).Content is Layout<View>)
                {
                    uie = ((ContentView)uie).Content;
                }
                else
                {
                    uie = ((ContentView)uie).Content;
                }
            }

            if (uie == null)
            {
                return null;
            }

            // A Frame's content is unwrapped last, creating a layout under the same rule when it
            // is empty.
            if (uie is Frame)
            {
                if (((Frame)uie).Content == null && create_if_not_present > 0)
                {
                    Layout<View> l = null;
                    if (create_if_not_present == (int)UILayoutType.StackLayout)
                    {
                        l = new StackLayout();
                    }
                    else if (create_if_not_present == (int)UILayoutType.RelativeLayout)
                    {
                        l = new RelativeLayout();
                    }
                    else if (create_if_not_present == (int)UILayoutType.AbsoluteLayout)
                    {
                        l = new AbsoluteLayout();
                    }
                    else
                    {
                        l = new Grid();
                    }

                    ((Frame)uie).Content = l;
                }

                if (((Frame)uie).Content is Layout<View>)
                {
                    uie = ((Frame)uie).Content;
                }
                else
                {
                    uie = ((Frame)uie).Content;
                }
            }

            if (uie == null)
            {
                return null;
            }

            // Only a Layout<View> is returned; a wrapper whose content is a single non-layout
            // view, such as a Label, yields null.
            if (uie is Layout<View>)
            {
                return (Layout<View>)uie;
            }

            return null;
        }

        // FindChild<T>()
        public static T FindChild<T>(Element depObj, string childName) where T : Element
        {
            // This is a depth-first search. An element of type T matches when its ClassId equals
            // childName; failing that, its name scope is asked via FindByName. Only then are its
            // visual children searched in order, and the first hit is returned. Elements that are
            // not T go straight to their children.
            if (depObj == null) return null;

            if ((depObj is T))
            {
                if (depObj.ClassId == childName)
                {
                    return depObj as T;
                }

                T found = null;
                // Any exception from FindByName is swallowed, so the search carries on with the
                // children instead of failing.
                try
                {
                    found = ((T)depObj).FindByName<T>(childName);
                }
                catch (Exception)
                {
                }

                if (found != null)
                {
                    return found;
                }
            }

            // Children come from GetVisualChildren, so only Layout children and single Content
            // properties are followed; a branch ends at any other container.
            var v_children = GetVisualChildren(depObj);
            for (int i = 0; v_children != null && i < v_children.Count; i++)
            {
                T childReturn = FindChild<T>(v_children[i], childName);
                if (childReturn != null)
                    return childReturn;
            }

            return null;
        }

        // get parent
        public static T TryFindParent<T>(Element child) where T : Element
        {
            // Climbs Parent links and returns the nearest ancestor assignable to T, or null. The
            // starting element itself is never returned, even if it is a T.
            Element parent = GetParentObject(child);

            if (parent == null)
            {
                return null;
            }

            var typed = parent as T;
            return typed ?? TryFindParent<T>(parent);
        }

        // get parent object
        public static Element GetParentObject(Element child)
        {
            // Only a VisualElement yields its Parent; any other Element returns null, which ends
            // TryFindParent's climb at the first non-visual element in the chain.
            if (child == null)
            {
                return null;
            }

            var frameworkElement = child as VisualElement;
            if (frameworkElement != null)
            {
                var parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            return null;
        }

        // get all visual children
        public static IList<View> GetAllVisualChildren(Xamarin.Forms.Element item)
        {
            // The Children list is copied first so that appending descendants below changes only
            // the copy, not the layout's own collection.
            IList<View> childrens = GetVisualChildren(item);

            if (childrens != null)
            {
                childrens = new List<View>(childrens);
            }

            if (childrens != null && childrens.Count > 0)
            {
                // max is fixed at the number of direct children, so appended descendants are not
                // revisited by this loop; each child's whole subtree comes from the recursive
                // call. For A with children B and C, where B holds D and D holds E, the result is
                // B, C, D, E.
                for (int i = 0, max = childrens.Count; i < max; i++)
                {
                    IList<View> childrens2 = GetAllVisualChildren(childrens[i]);
                    if (childrens2 != null && childrens2.Count > 0)
                    {
                        for (int j = 0; j < childrens2.Count; j++)
                        {
                            childrens.Add(childrens2[j]);
                        }
                    }
                }
            }

            return childrens;
        }

        // get visual children
        public static IList<View> GetVisualChildren(Xamarin.Forms.Element item)
        {
            // Several tests can match, but a Layout's Children take precedence over any single
            // Content. A lone Content is wrapped in a new one-item list, and null is returned
            // rather than an empty list when there is neither.
            Xamarin.Forms.View v1 = null;
            IList<View> v2 = null;

            if ((item is Layout<Xamarin.Forms.View>))
            {
                v2 = ((Layout<Xamarin.Forms.View>)item).Children;
            }
            if ((item is ContentView))
            {
                v1 = ((ContentView)item).Content;
            }
            if ((item is ScrollView))
            {
                v1 = ((ScrollView)item).Content;
            }
            if ((item is ContentPage))
            {
                v1 = ((ContentPage)item).Content;
            }
            if ((item is ContentPresenter))
            {
                v1 = ((ContentPresenter)item).Content;
            }

            if (v2 != null)
            {
                return v2;
            }

            if (v1 != null)
            {
                v2 = new List<View>();
                v2.Add(v1);
                return v2;
            }

            return null;
        }

        /// <summary>
        /// This walk uses reflection. An element with a Children property is iterated, one with
        /// only a Content property is descended into, and anything else ends the branch. Each
        /// item's descendants are collected before the item itself is added, so deeper matches
        /// appear earlier in the list.
        /// </summary>
        public static List<T> FindVisualChildren<T>(this VisualElement parentElement, VisualElement whereSearch, string containsStringName = null, List<T> result = null)
        {
            // A caller-supplied list is appended to and returned, which lets every recursive call
            // share one accumulator.
            result = result ?? new List<T>();

            try
            {
                var props = whereSearch.GetType().GetRuntimeProperties();

                PropertyInfo contentProperty = props.FirstOrDefault(w => w.Name == "Content");
                PropertyInfo childrenProperty = props.FirstOrDefault(w => w.Name == "Children");

                if (childrenProperty == null)
                {
                    if (contentProperty != null)
                    {
                        var content = contentProperty.GetValue(whereSearch) as VisualElement;
                        if (content != null)
                            FindVisualChildren<T>(parentElement, content, containsStringName, result);
                    }

                    return result;
                }

                //aggregates all children inside the current visual element
                foreach (var item in childrenProperty.GetValue(whereSearch) as System.Collections.IEnumerable)
                {
                    if (item is VisualElement)
                        FindVisualChildren<T>(parentElement, item as VisualElement, containsStringName, result);

                    if (item is T)
                    {
                        // With containsStringName set, an item is kept only if some field of
                        // parentElement, whose name contains that text ignoring case, refers to
                        // the very same object. For "btn", a field named _btnSave holding the item
                        // lets it through.
                        if (!string.IsNullOrEmpty(containsStringName))
                        {
                            bool isMatched = false;

                            foreach (var field in parentElement.GetType().GetRuntimeFields().Where(w => w.Name.ToLower().Contains(containsStringName.ToLower())).ToList())
                            {
                                var value = field.GetValue(parentElement);

                                if (value is T && value == item)
                                {
                                    isMatched = true;
                                    break;
                                }
                            }
                            if (!isMatched)
                                continue;
                        }

                        var obj = (T)item;
                        result.Add(obj);
                    }
                }

                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// GALRALIX-derived containers are torn down only when IsDestroyOnUnload is 1. Any other
        /// value leaves the whole subtree untouched. Errors are swallowed so that unloading never
        /// throws.
        /// </summary>
        public static void DisposeChildrens(Element parent, bool disposing)
        {
            if (parent == null)
            {
                return;
            }

            try
            {
                if ((parent is DSControl) && (((DSControl)parent).IsDestroyOnUnload != 1))
                {
                    return;
                }

                if ((parent is DSView) && (((DSView)parent).IsDestroyOnUnload != 1))
                {
                    return;
                }

                if ((parent is DSPage) && (((DSPage)parent).IsDestroyOnUnload != 1))
                {
                    return;
                }

                if ((parent is DSDialogPage) && (((DSDialogPage)parent).IsDestroyOnUnload != 1))
                {
                    return;
                }

                // The whole subtree is flattened into one list. Because DisposeChildren on a
                // container recurses into its own subtree, elements deeper in this list can be
                // reached again after their container's own teardown.
                IEnumerable<Element> childrens = null;

                try
                {
                    childrens = GetAllVisualChildren(parent);
                }
                catch (Exception)
                {
                    // If listing the descendants fails, nothing is disposed and any Content is
                    // left attached.
                    return;
                }

                if (childrens != null)
                {
                    foreach (var child in childrens)
                    {
                        // Descendant DSControl or DSPage objects whose IsDestroyOnUnload is not 1
                        // are skipped, together with everything beneath them. Other elements in
                        // the list are still passed on.
                        if (IsUnderKeptControl(child, parent))
                        {
                            continue;
                        }

                        if ((child is DSControl) && (((DSControl)child).IsDestroyOnUnload != 1))
                        {
                            continue;
                        }

                        if ((child is DSPage) && (((DSPage)child).IsDestroyOnUnload != 1))
                        {
                            continue;
                        }

                        DisposeChildren(child, disposing);
                    }
                }

                // Only one branch runs, with ContentView tested before ContentPage, ScrollView and
                // ContentPresenter. The content is detached before it is disposed, so it is torn
                // down while no longer attached to the parent.
                if (parent is ContentView && ((ContentView)parent).Content != null && ((ContentView)parent).Content != null)
                {
                    var c = ((ContentView)parent).Content;
                    ((ContentView)parent).Content = null;
                    DisposeChildren(c, disposing);
                }
                else if (parent is ContentPage && ((ContentPage)parent).Content != null && ((ContentPage)parent).Content != null)
                {
                    var c = ((ContentPage)parent).Content;
                    ((ContentPage)parent).Content = null;
                    DisposeChildren(c, disposing);
                }
                else if (parent is ScrollView && ((ScrollView)parent).Content != null && ((ScrollView)parent).Content != null)
                {
                    var c = ((ScrollView)parent).Content;
                    ((ScrollView)parent).Content = null;
                    DisposeChildren(c, disposing);
                }
                else if (parent is ContentPresenter && ((ContentPresenter)parent).Content != null && ((ContentPresenter)parent).Content != null)
                {
                    var c = ((ContentPresenter)parent).Content;
                    ((ContentPresenter)parent).Content = null;
                    DisposeChildren(c, disposing);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks from the child's parent up to, but not including, the disposal root, and returns
        /// true when any element in between is a DSControl or DSPage whose IsDestroyOnUnload is not
        /// 1. DSView and DSDialogPage are not tested here. For a root R holding control K with flag
        /// 0 that holds label L, the walk from L meets K and returns true.
        /// </summary>
        private static bool IsUnderKeptControl(Element child, Element parent)
        {
            for (var p = child?.Parent; p != null && p != parent; p = p.Parent)
            {
                if ((p is DSControl) && (((DSControl)p).IsDestroyOnUnload != 1)) return true;
                if ((p is DSPage) && (((DSPage)p).IsDestroyOnUnload != 1)) return true;
            }
            return false;
        }

        /// <summary>
        /// Tears down a single element under the same IsDestroyOnUnload rule. For GALRALIX
        /// containers, the descendants are disposed first, then the container, then its content is
        /// detached and disposed. Framework containers are emptied after their descendants.
        /// Exceptions are swallowed.
        /// </summary>
        public static void DisposeChildren(Element item, bool disposing)
        {
            if (item == null)
            {
                return;
            }

            // These are the same four IsDestroyOnUnload guards as in DisposeChildrens, so a kept
            // element is left untouched even when it is reached directly rather than from its
            // parent.
            if ((item is DSControl) && (((DSControl)item).IsDestroyOnUnload != 1))
            {
                return;
            }

            if ((item is DSView) && (((DSView)item).IsDestroyOnUnload != 1))
            {
                return;
            }

            if ((item is DSPage) && (((DSPage)item).IsDestroyOnUnload != 1))
            {
                return;
            }

            if ((item is DSDialogPage) && (((DSDialogPage)item).IsDestroyOnUnload != 1))
            {
                return;
            }

            try
            {
                // The order matters: DSView, DSPanel and DSPage are tested before the generic
                // Layout, ContentView and ContentPage branches. A GALRALIX container therefore
                // gets its own Dispose rather than the generic clearing.
                if (item is DSView)
                {
                    DisposeChildrens(item, disposing);

                    ((DSView)item).Dispose();

                    // Content is read after Dispose and detached before its own teardown. If
                    // DisposeChildrens has already cleared it, ce is null and this step is
                    // skipped.
                    var ce = ((DSView)item).Content;
                    ((DSView)item).Content = null;
                    if (ce != null)
                    {
                        DisposeChildren(ce, disposing);
                    }
                }
                else if (item is DSPanel)
                {
                    DisposeChildrens(item, disposing);

                    ((DSPanel)item).Dispose();

                    var ce = ((DSPanel)item).Content;
                    ((DSPanel)item).Content = null;
                    if (ce != null)
                    {
                        DisposeChildren(ce, disposing);
                    }
                }
                else if (item is DSPage)
                {
                    DisposeChildrens(item, disposing);

                    ((DSPage)item).Dispose();

                    var ce = ((DSPage)item).Content;
                    ((DSPage)item).Content = null;
                    if (ce != null)
                    {
                        DisposeChildren(ce, disposing);
                    }
                }
                else if (item is DSControl)
                {
                    ((DSControl)item).Dispose();
                }
                else if (item is DSButton)
                {
                    ((DSButton)item).Dispose();
                }
                else if (item is DSLabel)
                {
                    ((DSLabel)item).Dispose();
                }
                else if (item is Layout<Xamarin.Forms.View>)
                {
                    // A framework layout itself is not disposed; its descendants are torn down
                    // first and then its child list is emptied.
                    DisposeChildrens(item, disposing);
                    ((Layout<Xamarin.Forms.View>)item).Children.Clear();
                }
                else if (item is ContentView)
                {
                    DisposeChildrens(item, disposing);
                    ((ContentView)item).Content = null;
                }
                else if (item is ScrollView)
                {
                    DisposeChildrens(item, disposing);
                    ((ScrollView)item).Content = null;
                }
                else if (item is ContentPage)
                {
                    DisposeChildrens(item, disposing);
                    ((ContentPage)item).Content = null;
                }
                else if (item is ContentPresenter)
                {
                    DisposeChildrens(item, disposing);
                    ((ContentPresenter)item).Content = null;
                }
                else if (item is IDisposable)
                {
                    ((IDisposable)item).Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        // get key
        public static object GetSelectorItemKey(object o)
        {
            // The loop makes one pass only. Strings and ints are their own keys, DSValueWithKey
            // gives its Key, DSValueWithIndex gives its Index and DictionaryEntry gives its Key.
            // Any other object falls through to GetUITextContent, so its ToString text, or "" when
            // that is null, becomes its key.
            for (var i = 0; i < 1; i++)
            {
                if (o == null)
                {
                    return null;
                }

                if (o is string)
                {
                    return o;
                }

                if (o is int)
                {
                    return o;
                }

                if (o is DSValueWithKey)
                {
                    return ((DSValueWithKey)o).Key;
                }

                if (o is DSValueWithIndex)
                {
                    return ((DSValueWithIndex)o).Index;
                }

                if (o is DictionaryEntry)
                {
                    return ((DictionaryEntry)o).Key;
                }

                o = GetUITextContent(o);
            }

            return o;
        }

        // get text
        public static string GetUITextContent(object o)
        {
            // Strings and ints give their ToString; DSValueWithKey, DSValueWithIndex and
            // DictionaryEntry give their Value's text, or "" when the Value is null. Null input
            // returns null, and any other object returns its ToString or "".
            for (var i = 0; i < 1; i++)
            {
                if (o == null)
                {
                    return null;
                }

                if (o is string)
                {
                    return o.ToString() ?? "";
                }

                if (o is int)
                {
                    return o.ToString() ?? "";
                }

                if (o is DSValueWithKey)
                {
                    return ((DSValueWithKey)o).Value?.ToString() ?? "";
                }

                if (o is DSValueWithIndex)
                {
                    return ((DSValueWithIndex)o).Value?.ToString() ?? "";
                }

                if (o is DictionaryEntry)
                {
                    return ((DictionaryEntry)o).Value?.ToString() ?? "";
                }
            }

            return o?.ToString() ?? "";
        }

        // find by text and select
        public static int SelectItemByKey(this IDSSelectorControl cc, object s)
        {
            // Returns the index it selected, or -1 without touching SelectedIndex when cc or s is
            // null or no item matches; the first matching item in list order wins.
            if (cc == null || s == null)
            {
                return -1;
            }

            var list = cc.ItemsList;

            for (var i = 0; list != null && i < list.Count; i++)
            {
                // Both operands are object, so == here is reference equality. Boxed numbers and
                // separately built strings do not match at this step even when equal in value; the
                // key comparisons below handle those cases.
                if (s == list[i])
                {
                    cc.SelectedIndex = i;
                    return i;
                }

                object v = GetSelectorItemKey(list[i]);

                if (v != null)
                {
                    if (s == v)
                    {
                        cc.SelectedIndex = i;
                        return i;
                    }
                    else if ((s is string) && DSConvert.GetString(s) == DSConvert.GetString(v))
                    {
                        cc.SelectedIndex = i;
                        return i;
                    }
                    else if ((s is int) && DSConvert.GetString(s) == DSConvert.GetString(v))
                    {
                        cc.SelectedIndex = i;
                        return i;
                    }
                    else if ((s is long) && DSConvert.GetString(s) == DSConvert.GetString(v))
                    {
                        cc.SelectedIndex = i;
                        return i;
                    }
                    else if ((s is double) && DSConvert.GetString(s) == DSConvert.GetString(v))
                    {
                        cc.SelectedIndex = i;
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
