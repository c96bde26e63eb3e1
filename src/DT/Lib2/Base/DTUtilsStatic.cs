/*
 * Static helpers for the app's diagnostic-test code: mode flags, QRS settings, language codes,
 * version strings and error reporting. The mode checks (service, certification, local settings)
 * read a registry-style property first and fall back to product or prop data. Each check caches
 * its answer in a static int where -1 means not yet computed. Later calls return the cached value
 * without reading settings again. Error reporting builds one text block from the messages and
 * exception chain, logs it, and posts it through DTOnline.G() as app stat 9.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.DO;
using System.Reflection;
using Xamarin.Forms;
using GALRALIX.DT.Lib.DO;
using GALRALIX.DT.Lib2.Utils;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Base
{
    public class DTUtilsStatic : DTObjectStaticBase
    {
        /// <summary>
        /// Cache for IsServiceMode; -1 means not yet computed, and any value of 0 or more is
        /// returned as is on later calls.
        /// </summary>
        protected static int isServiceMode = -1;
        /// <summary>
        /// Cache for IsLocalSettingsMode with the same -1 convention.
        /// </summary>
        protected static int isLocalSettingsMode = -1;

        public static DTTestType GetTestType(int db_test, int db_test1)
        {
            // The enum value is taken straight from db_test.
            return (DTTestType)db_test;

        }
        public static DTTestType GetDBTestType(DTTestType test, int test1)
        {
            return test;
        }
        public static int GetChannelType(DTChCatType ch_cattype, long ch_type1)
        {
            int ch_type = 0;
            // GetChannelName fills ch_type through its out parameter; a result of 0 or less means
            // no usable type was found.
            DTDefinitions.G(null).GetChannelName(ch_cattype, ch_type1, out ch_type, 0);
            // Fallback encoding packs category and raw type into one int, e.g. category 3 with
            // ch_type1 = 7 gives 300007. It applies only when the category is positive; otherwise
            // the lookup result, possibly 0, is returned.
            if(ch_type <= 0 && (int)ch_cattype > 0)
            {
                ch_type = (int)((int)ch_cattype*100000 + ch_type1);
            }
            return ch_type;
        }
        public static int IsServiceMode()
        {
            if (isServiceMode >= 0) return isServiceMode;

            // A non-empty SERVICE_MODE property overrides everything below; a value that does not
            // convert gives 0. If it converts to a negative number, the cache test above fails, so
            // the check runs again on the next call.
            if ((GetPropString("REGKEY", "", "SERVICE_MODE", "") ?? "") != "")
            {
                isServiceMode = DSConvert.ToInt(GetPropString("REGKEY", "", "SERVICE_MODE", "0"), 0);
                return isServiceMode;
            }

            // Without the property, service mode is on only for product code 1 with OPT_LOG of at
            // least 1 or the listed client code.
            if (DTUtilsStatic.GetAppSettingInt("PRODUCT_CODE") == 1)
            {
                if (DTUtilsStatic.GetDTPropDataInt("OPT_LOG") >= 1 || DTUtilsStatic.GetDTPropDataStr("CLIENT_CODE") == "1234557899")
                {
                    isServiceMode = 1;
                    return isServiceMode;
                }
            }

            isServiceMode = 0;
            return 0;
        }

        public static int IsCertificationMode()
        {
            // The cache lives in DTPropDataBase.isCertificationMode, so it is shared with that
            // class and any value it already set there wins.
            if (DTPropDataBase.isCertificationMode >= 0) return DTPropDataBase.isCertificationMode;
            // Only a positive CERTIFICATION_MODE is kept; zero, negative or non-numeric values all
            // end as 0.
            if (DSConvert.ToInt((GetPropString("REGKEY", "", "CERTIFICATION_MODE", "0")), 0) > 0)
            {
                DTPropDataBase.isCertificationMode = DSConvert.ToInt((GetPropString("REGKEY", "", "CERTIFICATION_MODE", "0")), 0);
                return DTPropDataBase.isCertificationMode;
            }

            DTPropDataBase.isCertificationMode = 0;
            return 0;
        }


        public static int IsLocalSettingsMode()
        {
            if (isLocalSettingsMode >= 0) return isLocalSettingsMode;

            // Same precedence as IsServiceMode: a non-empty property wins, and a negative
            // converted value is not treated as cached on later calls.
            if ((GetPropString("REGKEY", "", "LOCAL_USER_SETTINGS_MODE", "") ?? "") != "")
            {
                isLocalSettingsMode = DSConvert.ToInt(GetPropString("REGKEY", "", "LOCAL_USER_SETTINGS_MODE", "0"), 0);
                return isLocalSettingsMode;
            }

            // The prop value is used when it is 0 or more; a negative prop value falls through to
            // the default 0.
            if (DTUtilsStatic.GetDTPropDataInt("OPT_LOCAL_USER_SETTINGS") >= 0)
            {
                isLocalSettingsMode = (int)DTUtilsStatic.GetDTPropDataInt("OPT_LOCAL_USER_SETTINGS");
                return isLocalSettingsMode;
            }
            isLocalSettingsMode = 0;
            return 0;
        }

        public static DTQRSSettings GetQRSSettings(int mode, DTPatientInfo patientinfo = null, int p_type = 1)
        {
            DTQRSSettings rv = new DTQRSSettings();
            // RRExtendedLimits is passed to Init together with mode and p_type, so it shapes the
            // default RR limits before any patient overrides.
            int rr_limits = (int)DTUtilsStatic.GetPropInt("REGKEY", "", "RRExtendedLimits", 0);
            rv.Init(mode, p_type, rr_limits);

            if(patientinfo != null && patientinfo.analysis_settings != null)
            {
                // analysis_settings is parsed as key=value pairs joined by '&', e.g.
                // "qrs_rr_min_stat=400&qrs_rr_max_stat=1500" overrides both limits.
                DSHashtable ht = DSHashtable.FromString(patientinfo?.analysis_settings, "&", "=");
                // Only values that convert to more than 0 replace the Init defaults; the two
                // limits are checked separately, so one can be overridden alone.
                if (DSConvert.ToInt(ht["qrs_rr_min_stat"]) > 0)
                {
                    rv.rr_min_stat = DSConvert.ToInt(ht["qrs_rr_min_stat"]);
                }
                if (DSConvert.ToInt(ht["qrs_rr_max_stat"]) > 0)
                {
                    rv.rr_max_stat = DSConvert.ToInt(ht["qrs_rr_max_stat"]);
                }
            }
            return rv;
        }

        public static DTQRSSettings GetQRSSettings(DTTestType test, DTPatientInfo patientinfo = null, int p_type = 1)
        {
            DTQRSSettings rv = null;
            // Maps the test type to a settings mode: PhysicalActivity 2, Sleep 3, ECG 4, VitalSign
            // and RemoteSessionTest 5, all other types 1.
            if (test == DTTestType.PhysicalActivity) rv = GetQRSSettings(2, patientinfo, p_type);
            else if (test == DTTestType.Sleep) rv = GetQRSSettings(3, patientinfo, p_type);
            else if (test == DTTestType.ECG) rv = GetQRSSettings(4, patientinfo, p_type);
            else if (test == DTTestType.VitalSign || test == DTTestType.RemoteSessionTest) rv = GetQRSSettings(5, patientinfo, p_type);
            else rv = GetQRSSettings(1, patientinfo, p_type);
            return rv;
        }

        public static int GetMeasurementID(DTMeasurement measurement)
        {
            int measurementId = 0;
            // Returns 0 when the measurement, its info or its DBID is null or empty; otherwise the
            // DBID string is converted to an int.
            if (measurement != null && measurement.measurementinfo != null)
            {
                if (measurement.measurementinfo.DBID != null && measurement.measurementinfo.DBID != "")
                {
                    measurementId = DSConvert.ToInt(measurement.measurementinfo.DBID);
                }
            }

            return measurementId;
        }

        public static int GetWebViewMode()
        {
            int webViewMode = 9;

            // Tablets and desktops get mode 2; phones and every other idiom keep mode 9.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                webViewMode = 2;
            }

            return webViewMode;
        }

        public static bool SendExceptionError(string ss, string ss1, Exception e, int mode = 1)
        {
            try
            {
                // Runs the async reporter through DSAsyncHelper.RunSyncNewThread. The result is
                // true whenever that call returns without throwing, whatever bool
                // SendExceptionErrorA returned.
                DSAsyncHelper.RunSyncNewThread<bool>(async () =>
                {
                    return await SendExceptionErrorA(ss, ss1, e, mode);
                });
            }
            catch
            {
                return false;
            }
            return true;
        }
        public static bool SendExceptionError2(string ss, string ss1, Exception e, int mode = 1)
        {
            try
            {
                    // Runs synchronously on the caller's thread; SendExceptionErrorA2 catches its
                    // own exceptions, so the catch here sees only what escapes it.
                    SendExceptionErrorA2(ss, ss1, e, mode);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public async static Task<bool> SendExceptionErrorA(string ss, string ss1, Exception e, int mode = 1)
        {
            try
            {
                if ((DTPropDataBase.GetStringProperty("MSAppCenterAppID") ?? "") != "")
                {
                    var dataDictionary = new Dictionary<string, string>();
                    dataDictionary.Add("msg", ss);
                    dataDictionary.Add("msg2", ss1);
                    if (e != null)
                    {
                        dataDictionary.Add("exception", "Exception.Message: " + e.Message + "\nException.StackTrace: " + e.StackTrace + "\n");
                    }
                }

                // The text built below has the lines ss, ss1, the exception message and stack
                // trace, then up to two nested InnerException levels, each set off by a " \n"
                // line; deeper inner exceptions are left out.
                DSLog.Log(2, ss, ss1, e);
                string errorMsg = "";
                errorMsg += ss + "\n";
                errorMsg += ss1 + "\n";
                if (e != null)
                {
                    errorMsg += "Exception.Message: " + e.Message + "\n";
                    errorMsg += "Exception.StackTrace: " + e.StackTrace + "\n";

                    if (e.InnerException != null)
                    {
                        errorMsg += " \n";
                        errorMsg += "InnerException.Message: " + e.InnerException.Message + "\n";
                        errorMsg += "InnerException.StackTrace: " + e.InnerException.StackTrace + "\n";
                        if (e.InnerException.InnerException != null)
                        {
                            errorMsg += " \n";
                            errorMsg += "InnerException.InnerException.Message: " + e.InnerException.InnerException.Message + "\n";
                            errorMsg += "InnerException.InnerException.StackTrace: " + e.InnerException.InnerException.StackTrace + "\n";
                        }
                    }
                }
                // The upload goes through RunSyncNewThread rather than being awaited here. The
                // whole text is URL-encoded into one "&param=" value.
                DSAsyncHelper.RunSyncNewThread<Task>(async () =>
                {
                    await DTOnline.G().SendAppStat(9, "&param=" + DSConvert.UrlEncode(errorMsg)); //Send to GALRALIX Online
                });
            }
            catch
            {
                return false;
            }
            return true;
        }
        public static bool SendExceptionErrorA2(string ss, string ss1, Exception e, int mode = 1)
        {
            string errorMsg = "";
            try
            {
                // Unlike SendExceptionErrorA, this also writes to the error log first and uploads
                // with SendAppStatSync on the current thread.
                DSLog.ErrorLog(ss, ss1, e);
                if ((DTPropDataBase.GetStringProperty("MSAppCenterAppID") ?? "") != "")
                {
                    var dataDictionary = new Dictionary<string, string>();
                    dataDictionary.Add("msg", ss);
                    dataDictionary.Add("msg2", ss1);
                    if (e != null)
                    {
                        dataDictionary.Add("exception", "Exception.Message: " + e.Message + "\nException.StackTrace: " + e.StackTrace + "\n");
                    }
                }


                DSLog.Log(2, ss, ss1, e);
                errorMsg += ss + "\n";
                errorMsg += ss1 + "\n";
                if (e != null)
                {
                    errorMsg += "Exception.Message: " + e.Message + "\n";
                    errorMsg += "Exception.StackTrace: " + e.StackTrace + "\n";

                    if (e.InnerException != null)
                    {
                        errorMsg += " \n";
                        errorMsg += "InnerException.Message: " + e.InnerException.Message + "\n";
                        errorMsg += "InnerException.StackTrace: " + e.InnerException.StackTrace + "\n";
                        if (e.InnerException.InnerException != null)
                        {
                            errorMsg += " \n";
                            errorMsg += "InnerException.InnerException.Message: " + e.InnerException.InnerException.Message + "\n";
                            errorMsg += "InnerException.InnerException.StackTrace: " + e.InnerException.InnerException.StackTrace + "\n";
                        }
                    }
                }

                DTOnline.G().SendAppStatSync(9, "&param=" + DSConvert.UrlEncode(errorMsg)); //Send to GALRALIX Online
            }
            catch (Exception e1)
            {
                // A failure while reporting is written to the error log under this method's name,
                // and false is returned to the caller.
                DSLog.ErrorLog("DTUtilsStatic.SendExceptionErrorA2", "", e1);
                return false;
            }
            return true;
        }


        public static string GetSWVersion()
        {
            try
            {
                // The null-conditional returns null if no current version instance exists; any
                // exception from the plugin gives an empty string instead.
                return global::Version.Plugin.CrossVersion.Current?.Version;
            }
            catch
            {
                return "";
            }
        }
        public static string GetSWVersionDate()
        {
            try
            {
                // Reads the version of the assembly containing DTUtils and uses only its Build
                // component.
                System.Version nFourthPart = typeof(DTUtils).GetTypeInfo().Assembly.GetName().Version;
                DSDateTime destinationDate = new DSDateTime(2000, 1, 1);
                // Build is taken as a day count from the fixed base date, e.g. Build 10 gives the
                // base date plus ten days. System.Version reports -1 for an undefined build, which
                // would step back one day.
                return destinationDate.AddDays(nFourthPart.Build).ToShortDateString();
            }
            catch
            {
                return "";
            }
        }

        public static IWebProxy GetProxy()
        {
            // Always null, so callers receive no proxy.
            return null;
        }

        public static string GetLanguageCode(int language, int mode=1)
        {
            // Ids with no match keep "en". In mode 2 an unmatched id therefore becomes "en_en" and
            // in mode 3 "en-EN", since the default is not id 1.
            string ss_language = "en";
            if (language == 1) ss_language = "en";
            if (language == 4) ss_language = "de";
            if (language == 5) ss_language = "sp";
            if (language == 3) ss_language = "fr";
            if (language == 16) ss_language = "nl";
            if (language == 37) ss_language = "ru";
            if (language == 11) ss_language = "cn";
            if (language == 29) ss_language = "jp";
            if (language == 28) ss_language = "it";
            if (language == 12) ss_language = "tw";
            if (language == 35) ss_language = "pt";
            if (language == 30) ss_language = "kr";
            if (language == 39) ss_language = "sk";
            if (language == 44) ss_language = "tr";
            if (language == 14) ss_language = "cz";
            // Mode 2 gives underscore pairs: five ids have explicit forms, the rest repeat their
            // code, e.g. 4 gives "de_de" and 12 gives "tw_tw".
            if (mode == 2)
            {
                if (language == 1) ss_language = "en_us";
                else if (language == 5) ss_language = "es_es";
                else if (language == 11) ss_language = "zh_cn";
                else if (language == 29) ss_language = "ja_jp";
                else if (language == 30) ss_language = "ko_kr";
                else ss_language = ss_language + "_" + ss_language;
            }
            // Mode 3 gives hyphen forms with an upper-case second part, e.g. 16 gives "nl-NL" and
            // 37 gives "ru-RU"; any other mode value returns the short code.
            if (mode == 3)
            {
                if (language == 1) ss_language = "en-US";
                else if (language == 5) ss_language = "es-ES";
                else if (language == 11) ss_language = "zh-CN";
                else if (language == 29) ss_language = "ja-JP";
                else if (language == 30) ss_language = "ko-KR";
                else ss_language = ss_language + "-" + ss_language.ToUpper();
            }
            return ss_language;
        }

        public static int GetLanguageId(string lang)
        {
            // Lower-casing and turning '-' into '_' let hyphen codes match, e.g. "de-AT" becomes
            // "de_at" and maps to 4. A null lang stays null and matches no case below.
            lang = lang?.ToLower()?.Replace("-", "_");
            // Starting from the numeric conversion lets an id passed as text, e.g. "16", come back
            // unchanged when no code below matches.
            int language = DSConvert.ToInt(lang);
            // Every string GetLanguageCode produces in modes 1, 2 or 3 maps back to its id here,
            // or to 1 for the "en" default forms.
            if (lang == "en" || lang == "en_en" || lang == "en_uk" || lang == "en_us" || lang == "en_au" || lang == "en_ca" || lang == "en_in" || lang == "en_nz" || lang == "en_za" || lang == "en_ie" || lang == "en_gb"
                || lang == "us" || lang == "uk" || lang == "au" || lang == "nz" || lang == "za" || lang == "gb") language = 1;
            if (lang == "de" || lang == "de_de" || lang == "de_at" || lang == "de_ch") language = 4;
            if (lang == "sp" || lang == "sp_sp" || lang == "es" || lang == "es_es" || lang == "es_sp" || lang == "es_ar" || lang == "es_bo" || lang == "es_cl" || lang == "es_co" || lang == "es_pe"
                || lang == "es_mx" || lang == "es_us" || lang == "es_ve") language = 5;
            if (lang == "fr" || lang == "fr_fr" || lang == "fr_ca" || lang == "fr_be" || lang == "fr_ch") language = 3;
            if (lang == "nl" || lang == "nl_nl") language = 16;
            if (lang == "ru" || lang == "ru_ru") language = 37;
            if (lang == "cn" || lang == "cn_cn" || lang == "zh" || lang == "zh_zh" || lang == "zh_cn") language = 11;
            if (lang == "jp" || lang == "jp_jp" || lang == "ja" || lang == "ja_ja" || lang == "ja_jp") language = 29;
            if (lang == "it" || lang == "it_it") language = 28;
            if (lang == "tw" || lang == "tw_tw" || lang == "zh_tw") language = 12;
            if (lang == "pt" || lang == "pt_pt" || lang == "br" || lang == "pt_br") language = 35;
            if (lang == "kr" || lang == "kr_kr" || lang == "ko" || lang == "ko_ko" || lang == "ko_kr") language = 30;
            if (lang == "sk" || lang == "sk_sk") language = 39;
            // Czech matches both "cs" and "cz"; GetLanguageCode produces only the "cz" forms, so
            // "cs" works here in one direction only.
            if (lang == "cs" || lang == "cs_cz" || lang == "cz_cz" || lang == "cz") language = 14;
            if (lang == "tr" || lang == "tr_tr") language = 44;
            return language;
        }
    }
}
