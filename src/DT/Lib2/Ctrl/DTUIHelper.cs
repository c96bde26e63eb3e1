/*
 * Shared UI helpers for this layer: a bool-to-color converter, color palettes, icon choice per
 * test type, device and orientation checks, and the code that turns a DTDONavItem into a shown
 * page, view or data collection. OpenNavItem creates the item's class by reflection and branches
 * on the result. A Page is shown or pushed. A DTViewBase gets its parameter string and is shown
 * modally, as a master-detail Detail, or by itself. A DTCollectManager starts a collection using
 * the session's collect options. GetNavItemPage repeats the parameter handling but only builds the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.UI;
using GALRALIX.DT.Lib2.UI.Measurement;
using GALRALIX.DT.Lib2.UI.Collect;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib1.DO.Signal;



namespace GALRALIX.DT.Lib2.Ctrl
{    
    /// <summary>
    /// Passes the converter parameter through when the bound value is true and returns Transparent
    /// when it is false. For example, a bool binding with a color as ConverterParameter shows that
    /// color only while the value is true.
    /// </summary>
    public class DTUseColorIfConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed as bool, so a null or non-bool binding value throws instead of
            // falling back to Transparent.
            bool i = (bool)value;
            if (i == false) return Color.Transparent;
            else return parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion works in one direction only; a binding that writes back throws here.
            throw new NotSupportedException();
        }
    }
    

    public static class DTUIHelper
    {
        /// <summary>
        /// Both palettes hold nine entries, and GetStockColor relies on that through its modulo 9.
        /// Shrinking either array would put some indexes out of range.
        /// </summary>
        public static string[] CategoriesColors = { "#2943c2", "#2d4ef5", "#4866fc", "#5b6ab3", "#6f84ea", "#8c9fff", "#4d75a5", "#509acb", "#5abaeb" };
        public static string[] CategoriesColors2 = { "#c01e5c", "#ab1958", "#861350", "#473957", "#554666", "#5a5586", "#4d75a5", "#509acb", "#5abaeb" };

        

        /// <summary>
        /// Maps a test type to an icon, using HeartO for any type not matched.
        /// </summary>
        public static DSIconFA4Icon GetIconFromTestType(DTTestType db_test, int db_test1=0)
        {
            DSIconFA4Icon icon = DSIconFA4Icon.HeartO;
            // Checks run top to bottom and stop at the first match, so the questionnaire types
            // named individually keep their own icons. The DTDefinitions questionnaire test is
            // only asked for types not matched above it. BioImpedance, NeuroReaction, EEG and
            // Sleep are reached only when that test returns false.
            if (db_test == DTTestType.HRVStressTest) icon = DSIconFA4Icon.Heartbeat;
            else if (db_test == DTTestType.VitalityTest) icon = DSIconFA4Icon.Heartbeat;
            else if (db_test == DTTestType.ECG_PPG_Correlation) icon = DSIconFA4Icon.Gg;
            else if (db_test == DTTestType.HRVHealthRisk) icon = DSIconFA4Icon.UniversalAccess;
            else if (db_test == DTTestType.HRVBiofeedback) icon = DSIconFA4Icon.Leaf;
            else if (db_test == DTTestType.NeuroFeedback) icon = DSIconFA4Icon.RedditAlien;
            else if (db_test == DTTestType.ANS) icon = DSIconFA4Icon.Gratipay;
            else if (db_test == DTTestType.PWV) icon = DSIconFA4Icon.CodeFork;
            else if (db_test == DTTestType.ArterialVascular) icon = DSIconFA4Icon.CodeFork;
            else if (db_test == DTTestType.DopplerVascular) icon = DSIconFA4Icon.CodeFork;
            else if (db_test == DTTestType.PhysicalActivity) icon = DSIconFA4Icon.MapMarker;
            else if (db_test == DTTestType.HRVCustomTest) icon = DSIconFA4Icon.BarChart;
            else if (db_test == DTTestType.VitalSign) icon = DSIconFA4Icon.Podcast;
            else if (db_test == DTTestType.RemoteSessionTest) icon = DSIconFA4Icon.Eye;
            else if (db_test == DTTestType.TrainingAssessment) icon = DSIconFA4Icon.Odnoklassniki;            
            else if (db_test == DTTestType.Metabolic) icon = DSIconFA4Icon.Male;
            else if (db_test == DTTestType.ExerciseReserve) icon = DSIconFA4Icon.Bicycle;
            else if (db_test == DTTestType.BodyComposition) icon = DSIconFA4Icon.Male;
            else if (db_test == DTTestType.ECG || db_test == DTTestType.ECG1) icon = DSIconFA4Icon.Heartbeat;
            else if (db_test == DTTestType.QEyeTest) icon = DSIconFA4Icon.EyeSlash;
            else if (db_test == DTTestType.QEarTest) icon = DSIconFA4Icon.Deaf;
            else if (db_test == DTTestType.QBloodPressure) icon = DSIconFA4Icon.CodeFork;
            else if (db_test == DTTestType.QBloodTest) icon = DSIconFA4Icon.Tint;
            else if (db_test == DTTestType.QECGQuestionnaire) icon = DSIconFA4Icon.Heartbeat;
            else if (DTDefinitions.G(null).IsTestQuestionnaire(db_test)) icon = DSIconFA4Icon.FileTextO;
            else if (db_test == DTTestType.BioImpedance) icon = DSIconFA4Icon.Male;
            else if (db_test == DTTestType.NeuroReaction) icon = DSIconFA4Icon.RedditAlien;
            else if (db_test == DTTestType.EEG) icon = DSIconFA4Icon.RedditAlien;
            else if (db_test == DTTestType.Sleep) icon = DSIconFA4Icon.Bed;
            else icon = DSIconFA4Icon.HeartO;

            return icon;
        }
        
   

        /// <summary>
        /// Picks a palette color by cycling the index through nine slots. Type 2 selects the second
        /// palette; any other type selects the first.
        /// </summary>
        public static DSColor GetStockColor(int k, int type=1)
        {
            // The C# remainder keeps the sign: k = 11 gives slot 2, while k = -4 gives -4, which
            // the next check resets to slot 0.
            k = k % 9;
            if (k < 0 || k >= 9) k = 0;
            if (type == 2) return DSColor.GetColorFromHexa(CategoriesColors2[k]);
            else return DSColor.GetColorFromHexa(CategoriesColors[k]);
        }


        
        public static bool IsTablet()
        {
            // A desktop idiom also counts as a tablet here.
            return (Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet || Xamarin.Forms.Device.Idiom == TargetIdiom.Desktop);
        }

        public static bool IsLandscape(VisualElement ui=null)
        {
            // Falls back to the main page when no element is given or the element has no positive
            // size yet. The negated comparisons also catch NaN sizes.
            if (ui == null || ui == null || !(ui.Height > 0) || ui == null || !(ui.Width > 0)) ui = (Xamarin.Forms.Application.Current?.MainPage);
            
            if (ui == null)
            {
                 return false;
            }
            // The fallback page is not size-checked, so a page whose width is not greater than its
            // height, such as an unmeasured -1 by -1, reports false.
            return ui.Height < ui.Width;
        }


        public static double GetPixelSize(VisualElement ui, int graph_mode = 1)
        {
            // The result is 3.5 / 1.5, about 2.33, whatever element or mode is passed.
            double d = 3.5;
            if (d > 1.5) return d / 1.5;
            else return 1;
        }
        

        
        /// <summary>
        /// Returns 1 when something was shown and -1 when nothing could be created or handled.
        /// Returns -2 when a modal view closes without OK or Yes, and otherwise the collection
        /// result.
        /// </summary>
        public static async Task<int> OpenNavItem(IDSUIContext UIC, DTDONavItem navItem)
        {
            if (navItem == null || navItem.NavPageClassType == null) return -1;

            INavigation ini = GALRALIX.Lib.Ctrl.DSUIHelper.GetNavigation(UIC);

            // Activator.CreateInstance needs a public parameterless constructor and throws if
            // there is none, so an unusable NavPageClassType surfaces as an exception rather than
            // -1.
            Object oo = Activator.CreateInstance(navItem.NavPageClassType);
            if (oo == null) return -1;

            if (oo != null && oo is Page)
            {
                // A DTPage receives the parameters before its own Show is awaited with the item's
                // Name. Any other Page is pushed onto the navigation found for UIC.
                if (oo is DTPage)
                {
                    ((DTPage)oo).ParamsString = navItem.ParamsString;                    
                    await ((DTPage)oo).Show(UIC, navItem.Name);
                }
                else
                {
                    await ini.PushAsync((Page)oo);
                }
                return 1;
            }

            if (oo != null && oo is DTViewBase)
            {
                DTViewBase frame = (DTViewBase)oo;
                if (frame is DTFrWebView)
                {
                    // The item's Name becomes the web view title only when it is non-empty. With a
                    // NavSubPage the view gets UrlPage plus UrlParams; otherwise it only gets
                    // ParamsString.
                    if ((navItem.Name ?? "") != "") ((DTFrWebView)frame).Title = navItem.Name;

                    if ((navItem.NavSubPage ?? "") != "")
                    {
                        ((DTFrWebView)frame).UrlPage = navItem.NavSubPage;
                        ((DTFrWebView)frame).UrlParams = navItem.ParamsString;
                    }
                    else ((DTFrWebView)frame).ParamsString = navItem.ParamsString;
                }
                else if (frame is DTReportView)
                {
                    // Report views take a single string with extras appended: ParamsString "id=5",
                    // NavSubPage "week" and Name "Sleep" give "id=5&SubPage=week&Title=Sleep".
                    String s = navItem.ParamsString;
                    if ((navItem.NavSubPage ?? "") != "") s = s + "&SubPage=" + navItem.NavSubPage;
                    if ((navItem.Name ?? "") != "") s = s + "&Title=" + navItem.Name;
                    ((DTReportView)frame).ParamsString = s;
                }
                else if (frame is DTReportTabView)
                {
                    String s = navItem.ParamsString;
                    if ((navItem.NavSubPage ?? "") != "") s = s + "&SubPage=" + navItem.NavSubPage;
                    if ((navItem.Name ?? "") != "") s = s + "&Title=" + navItem.Name;
                    ((DTReportTabView)frame).ParamsString = s;
                }
                else if(frame != null)
                {
                    frame.ParamsString = navItem.ParamsString;
                }

                // NavigationType 4 shows the view modally and disposes it after it closes. OK or
                // Yes maps to 1 and every other result to -2.
                if (navItem.NavigationType == 4)
                {
                    DSDialogBoxResult res = await frame.ShowModalAsync(UIC, null, null, true, false, true);
                    if (frame != null) frame.Dispose();

                    if (res == DSDialogBoxResult.OK || res == DSDialogBoxResult.Yes) return 1;
                    else return -2;
                }
                else if (navItem.NavigationType == 5 && UIC is Element)
                {
                    // NavigationType 5 climbs the parent chain from UIC to the nearest
                    // DTMasterDetailPage and replaces its Detail. When none is found nothing is
                    // shown, yet 1 is still returned.
                    Element ele = (Element)UIC;
                    while(ele!=null && !(ele is DTMasterDetailPage)) ele = ele.Parent;

                    if (ele != null && ele is DTMasterDetailPage)
                    {
                        // A master-detail bar type of -1 leaves the frame's own setting in place.
                        if (((DTMasterDetailPage)ele).NavigationBarType != -1) 
                            frame.NavigationBarType = ((DTMasterDetailPage)ele).NavigationBarType;

                        DTPageBase ppp = DTPageBase.Create(frame);                        
                        ((DTMasterDetailPage)ele).Detail = new DTNavigationPage(ppp);
                        // Any bar type other than 1 hides the navigation bar on the new page.
                        if (ppp.NavigationBarType != 1)
                            NavigationPage.SetHasNavigationBar(ppp, (ppp.NavigationBarType == 1));                           

                        // The master pane is closed after navigating, except on a tablet or
                        // desktop in landscape, where it stays as it was.
                        if (!IsTablet() || !DTUIHelper.IsLandscape((DTMasterDetailPage)ele))
                        {
                            ((DTMasterDetailPage)ele).IsPresented = false;
                        }
                        
                    }
                }
                else
                {
                    // All other navigation types let the view show itself relative to UIC.
                    await frame.Show(UIC);
                }
                return 1;
            }

            if ((oo != null && oo is DTCollectManager) || navItem.NavPageClassType == typeof(DTCollectManager))
            {
                    // A collect entry needs the session's "DTDOCollectOpt" object; without it the
                    // method returns -1 before anything starts.
                    DTDOCollectOptBase collectOpt = (DTDOCollectOptBase)MivoNexContext.G(UIC).GetSessionAttribute("DTDOCollectOpt");
                    if (collectOpt == null)
                    {
                        return -1;
                    }

                    // ParamsString is read as key=value pairs joined by &, for example
                    // "TestType=3&TestType1=2". Each key read below is passed to DSConvert.ToInt
                    // with a default of 0.
                    DSHashtable ht = DSHashtable.FromString(navItem.ParamsString, "&", "=");                                
                    DTCollectManager dtCollect = DTCollectManager.G(UIC);
                    // The shared collect manager's Settings are cleared before every run.
                    dtCollect.Settings = null;

                    // A DTPatientInfo patient is used as is, and a DTDBPatient is copied into a
                    // new DTPatientInfo. For any other or null patient, the manager keeps its
                    // previous patientinfo.
                    IDTPatient dtp = await MivoNexContext.G(UIC).GetPatientContext().GetPatientObj();
                    if (dtp != null && dtp is GALRALIX.DT.Lib1.DO.Signal.DTPatientInfo) dtCollect.patientinfo = (GALRALIX.DT.Lib1.DO.Signal.DTPatientInfo)dtp;
                    else if (dtp != null && dtp is GALRALIX.DT.Lib2.DB.DTDBPatient) dtCollect.patientinfo = ((GALRALIX.DT.Lib2.DB.DTDBPatient)dtp).DoCopyTo(new DTPatientInfo());


                    // A positive TestType starts that specific test, passing TestType1 and
                    // TestType2 along. This path returns directly and never reaches the generic
                    // collect below.
                    if (ht != null && GALRALIX.Lib.Utils.DSConvert.ToInt(ht["TestType"], 0) > 0)
                    {                        
                        int ress = -1;

                        try
                        {
                            ress = await dtCollect.DoCollect((DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(ht["TestType"], 0), GALRALIX.Lib.Utils.DSConvert.ToInt(ht["TestType1"], 0), GALRALIX.Lib.Utils.DSConvert.ToInt(ht["TestType2"], 0), null);
                        }catch(Exception)
                        {
                        }                       
                        // Any exception from DoCollect is swallowed, leaving the result at -1.
                        return ress;
                    }
                    else if (ht != null && GALRALIX.Lib.Utils.DSConvert.ToInt(ht["DataTransferType"], 0) > 0)
                    {
                        // A positive DataTransferType without a TestType is written into the
                        // collect options, which are stored back in the session before the generic
                        // collect runs.
                        collectOpt.DataTransferType = GALRALIX.Lib.Utils.DSConvert.ToInt(ht["DataTransferType"], 0);
                        MivoNexContext.G(UIC).SetSessionAttribute("DTDOCollectOpt", collectOpt);
                    }
                             
                    return await dtCollect.DoCollect();                                
            }

            // Reached for created objects that are neither a Page, a DTViewBase nor a
            // DTCollectManager.
            return -1;
        }
        
        /// <summary>
        /// Builds the page for a nav item without showing it. A Page comes back as created, and a
        /// DTViewBase is configured as in OpenNavItem and wrapped by DTPageBase.Create. Anything
        /// else, including a collect manager, gives null.
        /// </summary>
        public static async Task<Page> GetNavItemPage(DTDONavItem navItem, VisualElement ui)
        {
            if (navItem == null || navItem.NavPageClassType == null) return null;

            INavigation ini = DSUIHelper.GetNavigation(ui);

            Object oo = Activator.CreateInstance(navItem.NavPageClassType);
            if (oo == null) return null;

            if (oo != null && oo is Page)
            {
                if (oo is DTPage)
                {
                    ((DTPage)oo).ParamsString = navItem.ParamsString;
                    return (Page)oo;
                }
                else
                {
                    return (Page)oo;                    
                }                
            }

            if (oo != null && oo is DTViewBase)
            {
                DTViewBase frame = (DTViewBase)oo;
                // The bar type is inherited from a master-detail or tabbed host unless that host's
                // value is -1.
                if (ui is DTMasterDetailPage)
                {
                    if (((DTMasterDetailPage)ui).NavigationBarType != -1)
                        frame.NavigationBarType = ((DTMasterDetailPage)ui).NavigationBarType;
                }
                else if (ui is DTTabbedPage && ((DTTabbedPage)ui).NavigationBarType != -1)
                {
                    frame.NavigationBarType = ((DTTabbedPage)ui).NavigationBarType;
                }

                // Unlike OpenNavItem, UrlPage and UrlParams are set even when NavSubPage is empty,
                // and ParamsString is not assigned.
                if (frame is DTFrWebView)
                {
                    if ((navItem.Name ?? "") != "") ((DTFrWebView)frame).Title = navItem.Name;
                    ((DTFrWebView)frame).UrlPage = navItem.NavSubPage;
                    ((DTFrWebView)frame).UrlParams = navItem.ParamsString;
                }
                else if (frame is DTReportView)
                {
                    String s = navItem.ParamsString;
                    if ((navItem.NavSubPage ?? "") != "") s = s + "&SubPage=" + navItem.NavSubPage;
                    if ((navItem.Name ?? "") != "") s = s + "&Title=" + navItem.Name;
                    ((DTReportView)frame).ParamsString = s;
                }
                else if (frame is DTReportTabView)
                {
                    String s = navItem.ParamsString;
                    if ((navItem.NavSubPage ?? "") != "") s = s + "&SubPage=" + navItem.NavSubPage;
                    if ((navItem.Name ?? "") != "") s = s + "&Title=" + navItem.Name;
                    ((DTReportTabView)frame).ParamsString = s;
                }
                else if(frame != null)
                {
                    frame.ParamsString = navItem.ParamsString;
                }

                DTPageBase ppp = DTPageBase.Create(frame);                
                return ppp;
            }

            return null;            
        }

        /// <summary>
        /// Resolves a code such as "v12" or "p12". The prefix picks which measurement-parameter
        /// lookup runs and the rest is the parameter number; the looked-up vt text is then passed
        /// through GetText.
        /// </summary>
        public static async Task<object> BuildDynamicValue(string s, VisualElement ui, VisualElement parent=null)
        {
            String rets = "";
            // Strings of length 0 or 1, and any other first letter, return "" without a lookup.
            if (s != null && s.Length > 1)
            {
                char c = s[0];
                if (c == 'v' || c =='p')
                {
                    String ks = s.Substring(1, s.Length - 1);
                    if (c == 'v')
                    {
                        DTDBResultValue di = await MivoNexContext.G().GetPatientContext().GetMeasurementParameter(0, DSConvert.ToInt(ks));
                        if(di != null)
                        {
                            // The lookup only counts when the returned parameter prints exactly as
                            // the requested digits. Otherwise s keeps the raw code, and GetText
                            // receives "v12" itself.
                            if ((di.parameter.ToString() ?? "") == ks)
                            {
                                s = di.vt;
                            }
                        }
                    }
                    else if (c == 'p')
                    {
                        DTDBResultValue1 di = await MivoNexContext.G().GetPatientContext().GetMeasurementParameter1(0, DSConvert.ToInt(ks));
                        if (di != null)
                        {
                            if ((di.parameter.ToString() ?? "") == ks)
                            {
                                s = di.vt;
                            }
                        }
                    }

                    rets = MivoNexContext.Global.GetText(s);
                }
            }
            
            return rets;
        }

        /// <summary>
        /// Selects the first item matching v and returns its index, or -1 for a null control, no
        /// items or no match. Each item is tried as a DTListItem id, then as a selector key
        /// converted to double, then as its display text.
        /// </summary>
        public static int SelectItemByValue(this IDSSelectorControl cc, double v)
        {
            if (cc == null) return -1;

            IList<object> items = cc.ItemsList;
            int count = (items != null) ? items.Count : 0;
            for (int i = 0; i < count; i++)
            {
                object item = items[i];
                // Null entries are skipped but still count toward the index.
                if (item == null) continue;

                if (item is DTListItem && ((DTListItem)item).id == v)
                {
                    cc.SelectedIndex = i;
                    return i;
                }

                object key = DSUIHelper.GetSelectorItemKey(item);
                if (key != null && DSConvert.ToDouble(key, 0) == v)
                {
                    cc.SelectedIndex = i;
                    return i;
                }

                // The text test compares against v.ToString(), which uses the current culture: 2.5
                // matches "2.5" or "2,5" depending on it, and 3 matches "3".
                string text = DSUIHelper.GetUITextContent(item);
                if (text != null && text == (v.ToString() ?? ""))
                {
                    cc.SelectedIndex = i;
                    return i;
                }
            }
            return -1;
        }
    }
    
        
	/// <summary>
	/// List entry with a display name plus either a numeric id or a string code. The public fields
	/// and the properties share storage, and ToString returns the name, so string conversion shows
	/// it.
	/// </summary>
	public class DTListItem: IDisposable
	{
		public String name = "";
		public double id;
        public string code;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public double ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string Code
        {
            get
            {
                return code;
            }
            set
            {
                code = value;
            }
        }

        /// <summary>
        /// Free slot for an attached object; Dispose only clears this reference.
        /// </summary>
        public object o = null;

        

        /// <summary>
        /// The name-and-id constructor leaves code null; the code and name-only constructors leave
        /// id at 0.
        /// </summary>
        public DTListItem(string name1, double id1)
		{
			id = id1;
            code = null;
			name = name1;
		}

        public DTListItem(string name1, string code1)
        {
            id = 0;
            code = code1;
            name = name1;
        }

        public DTListItem(string name1)
        {
            id = 0;
            code = null;
            name = name1;
        }

        public override string ToString()
		{
			return name;
		}

        public void Dispose()
        {
            o = null;
        }
	}
}
