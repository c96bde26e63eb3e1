/*
 * Registers this installation with a licence server and keeps per-type test counters. The
 * GetLicenseUrl overloads build a query string from app settings, props, caller input and machine
 * data, encrypt it whole and attach it as one data parameter; GetLicense downloads that URL.
 * DoRegister decodes the reply through DTRegSysUtils.GetRegData, stores it and writes the customer
 * and register codes under both DATAKEY and REGKEY. Counters are kept twice, encrypted under two
 * keys, and GetNBC cross-checks the copies. Every dongle method here reports failure, so each
 * USB_KEY_REG branch falls through to the prop-store path.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;
using System;
using System.Net;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Utils.Registration
{
    public class DTRegUtils : DTObjectBase
	{
		// Keys of the test counters (nb_<key>) and licensed maxima (ex_<key>), as the licence
		// and DTRegNBTests name them.
		public const string REG_TEST_TYPE_HRV_STRESSTEST = "hrv_stresstest";
		public const string REG_TEST_TYPE_HRV_CUSTOM_TEST = "hrv_custom_test";
		public const string REG_TEST_TYPE_NEURO = "neuro";
		public const string REG_TEST_TYPE_VITALITYTEST = "vitalitytest";
		public const string REG_TEST_TYPE_ANS = "ans";
		public const string REG_TEST_TYPE_VASCULAR = "vascular";
		public const string REG_TEST_TYPE_PHYSICAL_ACTIVITY = "physical_activity";
		public const string REG_TEST_TYPE_TRAINING_ASSESSMENT = "training_assessment";
		public const string REG_TEST_TYPE_HRV_BIOFEEDBACK = "hrv_biofeedback";
		public const string REG_TEST_TYPE_VITALSIGN = "vitalsign";
		public const string REG_TEST_TYPE_ECG = "ecg";
		public const string REG_TEST_TYPE_SLEEP = "sleep";
		public const string REG_TEST_TYPE_BIOIMPEDANCE = "bioimpedance";

		/// <summary>
		/// Gives the base the session context derived from c, or null when c is null, so a null
		/// context does not fail here.
		/// </summary>
		public DTRegUtils(IDSContext c)
            : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null)
		{
		}

        /// <summary>
        /// Creates a new instance on each call; nothing is cached.
        /// </summary>
        public static DTRegUtils G(IDSContext c)
        {
            return new DTRegUtils(c);
        }

        /// <summary>
        /// Parses decimal text and keeps the low 8 bits through the byte cast. Unparsable or
        /// overflowing text is caught and gives 0. For example, "300" becomes 44 (300 - 256) and
        /// "-1" becomes 255.
        /// </summary>
        public static byte sti(string s)
        {
            int n = 0;

            try
            {
                n = Convert.ToInt32(s);
            }
            catch
            {
            }

            return (byte)n;
        }

        /// <summary>
        /// Left-pads with zeros to three digits: 7 gives "007", 42 gives "042", and 123 or more is
        /// unchanged.
        /// </summary>
        public static string its(int i)
        {
            string s = "";

            if (i < 10)
                s = "00" + i.ToString();
            else if (i < 100)
                s = "0" + i.ToString();
            else
                s = i.ToString();


            return s;
        }

        public bool Check_SecureDongle()
        {
            return false;
        }

        /// <summary>
        /// Always false with dcode 0, so the GetLicenseUrl overloads send an empty dcode.
        /// </summary>
        public bool Get_Dongle_Code(out int dcode)
        {
            dcode = 0;

            return false;
        }

        /// <summary>
        /// Returns an empty counter set and false, so callers read their counters from the stored
        /// props instead.
        /// </summary>
        public bool Get_SecureDongle_Tests(out DTRegNBTests nbTests)
        {
            nbTests = new DTRegNBTests(0);
            return false;
        }


        public bool Set_SecureDongle_Tests(DTRegNBTests nbTests)
        {
            return false;
        }

        public bool Get_SecureDongle_Code(out int dcode)
        {
            dcode = 0;

            return false;
        }

        /// <summary>
        /// Returns -1 with default outputs (DateTime.MinValue, empty codes, zero counts).
        /// GetRegData treats any result not above 0 as having no dongle data.
        /// </summary>
        public int Get_SecureDongle_RegData(out System.DateTime exp_date, out string ccode, out string rcode, out int dcode, out DTRegNBTests nbTests)
        {
            nbTests = new DTRegNBTests(0);
            ccode = "";
            rcode = "";
            dcode = 0;
            exp_date = new DateTime();

            return -1;
        }

        /// <summary>
        /// The -1 makes DoRegister skip its dongle branch and register through DTRegSysUtils.
        /// </summary>
        public int Set_SecureDongle_RegData(System.DateTime exp_date, string ccode, string rcode, DTRegNBTests nbTests)
        {
            return -1;
        }

        /// <summary>
        /// Builds the request for regmode 3 (username, password and voucher). Each value is
        /// URL-encoded into a plain query string. That string is then AES-encrypted with no key
        /// given and URL-encoded again as the single data parameter.
        /// </summary>
        public async Task<string> GetLicenseUrl(string username, string pass, int voucher_type, string license_code1, string license_code2, string ws_data, string ws_data1)
        {
            string purl = "";

            // The dongle code is looked up when USB_KEY_REG is 1, or when USB_KEY_CHECK is "Y",
            // which is also its default when unset. A failed lookup leaves dcode empty.
            if (this.GetDTPropDataInt("USB_KEY_REG") == 1 || this.GetPropString("VAL", "", "USB_KEY_CHECK", "Y") == "Y")
            {
                int dcode;

                if (this.Get_Dongle_Code(out dcode))
                    purl = dcode.ToString();
            }

            string ss = "";

            // Product codes come from app settings. Mode and versions come from VAL props, with
            // "N" as the default mode and empty defaults for the versions.
            ss = ss + "pcode=" + DSConvert.UrlEncode(this.GetAppSettingInt("PRODUCT_CODE").ToString());
            ss = ss + "&product_type=" + DSConvert.UrlEncode(this.GetAppSettingInt("PRODUCT_TYPE").ToString());
            ss = ss + "&pcode2=" + DSConvert.UrlEncode(this.GetAppSettingInt("PRODUCT_CODE2").ToString());
            ss = ss + "&mode=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N"));
            ss = ss + "&ver=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "DT_VER", ""));
            ss = ss + "&ver1=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "DT_VER1", ""));
            ss = ss + "&ver2=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "DT_VER2", ""));
            ss = ss + "&ver3=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "DT_VER3", ""));


            ss = ss + "&username=" + DSConvert.UrlEncode(username);
            ss = ss + "&password=" + DSConvert.UrlEncode(pass);
            // regmode and voucher_type are integers, so they are appended without encoding.
            ss = ss + "&regmode=" + 3;
            ss = ss + "&voucher_type=" + voucher_type;
            ss = ss + "&license_code1=" + DSConvert.UrlEncode(license_code1);
            ss = ss + "&license_code2=" + DSConvert.UrlEncode(license_code2);
            ss = ss + "&ws_data=" + DSConvert.UrlEncode(ws_data);
            ss = ss + "&ws_data1=" + DSConvert.UrlEncode(ws_data1);
            // The "u" format writes local time in the sortable pattern with a trailing Z and does
            // no conversion to UTC. For example, 14:05 local time is sent as "yyyy-MM-dd
            // 14:05:00Z".
            ss = ss + "&date=" + DSConvert.UrlEncode(System.DateTime.Now.ToString("u"));
            // Both encrypted counter strings and the codes from both the DATAKEY and REGKEY groups
            // are sent exactly as stored.
            ss = ss + "&nbc=" + DSConvert.UrlEncode(this.GetNBCString());
            ss = ss + "&nbc1=" + DSConvert.UrlEncode(this.GetNBCString1());
            ss = ss + "&ccode1=" + DSConvert.UrlEncode(this.GetPropString("DATAKEY", "", "CCODE", ""));
            ss = ss + "&rcode1=" + DSConvert.UrlEncode(this.GetPropString("DATAKEY", "", "RCODE", ""));
            ss = ss + "&ccode1a=" + DSConvert.UrlEncode(this.GetPropString("REGKEY", "", "CCODE", ""));
            ss = ss + "&rcode1a=" + DSConvert.UrlEncode(this.GetPropString("REGKEY", "", "RCODE", ""));
            ss = ss + "&user=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "LOGIN_USERNAME", ""));
            ss = ss + "&dcode=" + DSConvert.UrlEncode(purl);

            // A "?" is always appended, so the stored WEB_ADDRESS_REGISTER value must not already
            // carry a query string.
            string purl1 = this.GetPropString("VAL", "", "WEB_ADDRESS_REGISTER", "https://register.example/on_register.dhtml") + "?";

            purl1 = purl1 + "data=" + DSConvert.UrlEncode(DSConvert.EncryptStringAES(ss, null));

            return purl1;
        }

        /// <summary>
        /// Fetches the regmode 3 licence through the given proxy. When ReadURLDataAsync returns
        /// null, the localized "Internet Connection Error" text is returned as bytes, so the result
        /// is either the server's reply or that text.
        /// </summary>
        public async Task<byte[]> GetLicense(string username, string pass, int voucher_type, string license_code1, string license_code2, string ws_data, string ws_data1)
        {
            string s1 = this.GetAppContext().GetText("Internet Connection Error");

            // Each char is narrowed to its low byte. Characters up to U+00FF keep their value, and
            // higher characters keep only their low 8 bits.
            byte[] d1 = new byte[s1.Length];
            for (int i = 0; i < s1.Length; i++)
                d1[i] = (byte)s1.ToCharArray()[i];

            string purl1 = await this.GetLicenseUrl(username, pass, voucher_type, license_code1, license_code2, ws_data, ws_data1);

            IWebProxy proxy1 = this.GetAppContext().GlobalProxy;


            byte[] d = await DSWeb.ReadURLDataAsync(purl1, proxy1, null, 0);

            if (d != null)
                return d;

            return d1;


        }

        /// <summary>
        /// Builds the request for regmodes 1, 2 and 5 together with contact details. The regmode
        /// branch decides which credentials are sent. Encryption and the target address work as in
        /// the regmode 3 overload.
        /// </summary>
        public async Task<String> GetLicenseUrl(int regmode, string license_code1, string license_code2, string ccode, string username, string pass, string ws_data, string ws_data1, string fname, string lname, string email, string phone, string organisation, string address, string note, string other)
        {
            string purl = "";

            if (this.GetDTPropDataInt("USB_KEY_REG") == 1 || this.GetPropString("VAL", "", "USB_KEY_CHECK", "Y") == "Y")
            {
                int dcode = 0;

                if (this.Get_Dongle_Code(out dcode))
                    purl = dcode.ToString();
            }

            string ss = "";

            ss = ss + "pcode=" + DSConvert.UrlEncode(this.GetAppSettingInt("PRODUCT_CODE").ToString());
            ss = ss + "&product_type=" + DSConvert.UrlEncode(this.GetAppSettingInt("PRODUCT_TYPE").ToString());
            ss = ss + "&pcode2=" + DSConvert.UrlEncode(this.GetAppSettingInt("PRODUCT_CODE2").ToString());
            ss = ss + "&mode=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N"));
            ss = ss + "&ver=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "DT_VER", ""));
            ss = ss + "&ver1=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "DT_VER1", ""));
            ss = ss + "&ver2=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "DT_VER2", ""));
            ss = ss + "&ver3=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "DT_VER3", ""));

            // regmode 5 sends no credentials. regmode 2 sends username and password only when the
            // username is non-empty. Any other case, including 2 with a null or empty username,
            // sends licence codes and customer code as regmode 1.
            if (regmode == 5)
                ss = ss + "&regmode=" + 5;
            else if ((username ?? "") != "" && regmode == 2)
            {
                ss = ss + "&username=" + DSConvert.UrlEncode(username);
                ss = ss + "&password=" + DSConvert.UrlEncode(pass);
                ss = ss + "&regmode=" + 2;
            }
            else
            {
                ss = ss + "&license_code1=" + DSConvert.UrlEncode(license_code1);
                ss = ss + "&license_code2=" + DSConvert.UrlEncode(license_code2);
                ss = ss + "&ccode=" + DSConvert.UrlEncode(ccode);
                ss = ss + "&regmode=" + 1;
            }

            // Unlike the regmode 3 request, this one sends no voucher_type; contact fields follow
            // the credentials.
            ss = ss + "&dcode=" + DSConvert.UrlEncode(purl);
            ss = ss + "&fname=" + DSConvert.UrlEncode(fname);
            ss = ss + "&lname=" + DSConvert.UrlEncode(lname);
            ss = ss + "&organisation=" + DSConvert.UrlEncode(organisation);
            ss = ss + "&address=" + DSConvert.UrlEncode(address);
            ss = ss + "&note=" + DSConvert.UrlEncode(note);
            ss = ss + "&other=" + DSConvert.UrlEncode(other);
            ss = ss + "&ws_data=" + DSConvert.UrlEncode(ws_data);
            ss = ss + "&ws_data1=" + DSConvert.UrlEncode(ws_data1);
            ss = ss + "&email=" + DSConvert.UrlEncode(email);
            ss = ss + "&phone=" + DSConvert.UrlEncode(phone);
            ss = ss + "&date=" + DSConvert.UrlEncode(System.DateTime.Now.ToString("u"));
            ss = ss + "&nbc=" + DSConvert.UrlEncode(this.GetNBCString());
            ss = ss + "&nbc1=" + DSConvert.UrlEncode(this.GetNBCString1());
            ss = ss + "&ccode1=" + DSConvert.UrlEncode(this.GetPropString("DATAKEY", "", "CCODE", ""));
            ss = ss + "&rcode1=" + DSConvert.UrlEncode(this.GetPropString("DATAKEY", "", "RCODE", ""));
            ss = ss + "&ccode1a=" + DSConvert.UrlEncode(this.GetPropString("REGKEY", "", "CCODE", ""));
            ss = ss + "&rcode1a=" + DSConvert.UrlEncode(this.GetPropString("REGKEY", "", "RCODE", ""));
            ss = ss + "&user=" + DSConvert.UrlEncode(this.GetPropString("VAL", "", "LOGIN_USERNAME", ""));


            string purl1 = this.GetPropString("VAL", "", "WEB_ADDRESS_REGISTER", "https://register.example/on_register.dhtml") + "?";

            purl1 = purl1 + "data=" + DSConvert.UrlEncode(DSConvert.EncryptStringAES(ss, null));

            return purl1;
        }

        public async Task<byte[]> GetLicense(int regmode, string license_code1, string license_code2, string ccode, string username, string pass, string ws_data, string ws_data1, string fname, string lname, string email, string phone, string organisation, string address, string note, string other)
        {
            GetText("Internet Connection Error");

            string purl1 = await GetLicenseUrl(regmode, license_code1, license_code2, ccode, username, pass, ws_data, ws_data1, fname, lname, email, phone, organisation, address, note, other);

            // A null URL gives the USB-cable prompt as ASCII bytes for regmode 5 and null for any
            // other mode. Callers can therefore receive licence bytes, text bytes or null.
            if (regmode == 5 && purl1 == null)
            {
                return DSConvert.StringToASCIIByteArray(GetText("Please connect your device with USB cable to get started."));
            }


            if (purl1 == null)
                return null;


            IWebProxy proxy1 = GetAppContext().GlobalProxy;

            // A failed download gives the localized error text as ASCII bytes rather than null.
            byte[] d1 = await DSWeb.ReadURLDataAsync(purl1, proxy1, null, 0);

            if (d1 != null)
                return d1;

            return DSConvert.StringToASCIIByteArray(GetText("Internet Connection Error"));
        }



        /// <summary>
        /// Installs a licence blob. It must decode through DTRegSysUtils.GetRegData to a record
        /// with a non-empty license_code1, otherwise the method returns -1. On success it returns
        /// 1; when a step returns 0 or less, that value is returned and later steps do not run.
        /// </summary>
        public async Task<int> DoRegister(byte[] license, int rtype)
        {
            DTRegData rd = GALRALIX.DT.Lib2.Utils.Registration.DTRegSysUtils.GetRegData(license);

            int n = 0;

            if (rd == null || rd.license_code1 == null || rd.license_code1 == "")
                return -1;

            // Dongle path: expiry and per-type maxima are written to the dongle. Only a positive
            // write result leads to the prop update and a return of 1; otherwise execution
            // continues with the regular path below.
            if (this.GetDTPropDataInt("USB_KEY_REG") == 1)
            {
                // The licence must carry a valid expiry here. For example, ExpireDay 0 or
                // ExpireMonth 13 makes this constructor throw ArgumentOutOfRangeException.
                DateTime expDate1 = new DateTime(rd.ExpireYear, rd.ExpireMonth, rd.ExpireDay);

                DTRegNBTests nbtests1 = new DTRegNBTests(0);

                // Twelve keys are copied from the licence maxima: "tests" and "other" plus ten of
                // the type constants; "ecg", "sleep" and "bioimpedance" are not among them.
                nbtests1.SetNbOfTest("tests", rd.GetMaxNbOfTest("tests"));
                nbtests1.SetNbOfTest("hrv_stresstest", rd.GetMaxNbOfTest("hrv_stresstest"));
                nbtests1.SetNbOfTest("hrv_custom_test", rd.GetMaxNbOfTest("hrv_custom_test"));
                nbtests1.SetNbOfTest("neuro", rd.GetMaxNbOfTest("neuro"));
                nbtests1.SetNbOfTest("vitalitytest", rd.GetMaxNbOfTest("vitalitytest"));
                nbtests1.SetNbOfTest("ans", rd.GetMaxNbOfTest("ans"));
                nbtests1.SetNbOfTest("vascular", rd.GetMaxNbOfTest("vascular"));
                nbtests1.SetNbOfTest("physical_activity", rd.GetMaxNbOfTest("physical_activity"));
                nbtests1.SetNbOfTest("other", rd.GetMaxNbOfTest("other"));
                nbtests1.SetNbOfTest("training_assessment", rd.GetMaxNbOfTest("training_assessment"));
                nbtests1.SetNbOfTest("hrv_biofeedback", rd.GetMaxNbOfTest("hrv_biofeedback"));
                nbtests1.SetNbOfTest("vitalsign", rd.GetMaxNbOfTest("vitalsign"));

                n = this.Set_SecureDongle_RegData(expDate1, rd.ccode, rd.rcode, nbtests1);

                if (n > 0)
                {
                    // UpdatePropData stores the licence record. A result of 0 or less is returned
                    // at once and the codes are not written.
                    n = await DT.Lib2.DO.DTPropData.G(this.DSC).UpdatePropData(rd);

                    if (n <= 0)
                        return n;

                    // The trimmed codes go to both groups, so the ccode1/ccode1a and
                    // rcode1/rcode1a pairs sent by GetLicenseUrl match. A null code stays null
                    // through ?.
                    this.GetAppContext().SetPropString("DATAKEY", "", "CCODE", rd.ccode?.Trim(), -1);
                    this.GetAppContext().SetPropString("DATAKEY", "", "RCODE", rd.rcode?.Trim(), -1);
                    this.GetAppContext().SetPropString("REGKEY", "", "CCODE", rd.ccode?.Trim(), -1);
                    this.GetAppContext().SetPropString("REGKEY", "", "RCODE", rd.rcode?.Trim(), -1);
                    // Counters restart from an empty set. Both encrypted copies then hold the same
                    // data, so GetNBC finds no mismatch.
                    SetNBC(new DTRegNBTests(0));

                    return 1;
                }

            }

            // Regular path: DTRegSysUtils.DoRegister must report a positive result before anything
            // is logged or stored.
            n = await DTRegSysUtils.DoRegister(license);

            if (n <= 0)
                return n;

            // The log line is written before the prop update, so it is present even if
            // UpdatePropData then fails.
            await GetDTUtils().SaveToLog("DTUpdateLog.txt", "Register;" + "Date:" + (System.DateTime.Now.ToString()) + ";\n", 1);

            n = await DT.Lib2.DO.DTPropData.G(this.DSC).UpdatePropData(rd);

            if (n <= 0)
                return n;

            this.GetAppContext().SetPropString("DATAKEY", "", "CCODE", rd.ccode?.Trim(), -1);
            this.GetAppContext().SetPropString("DATAKEY", "", "RCODE", rd.rcode?.Trim(), -1);
            this.GetAppContext().SetPropString("REGKEY", "", "CCODE", rd.ccode?.Trim(), -1);
            this.GetAppContext().SetPropString("REGKEY", "", "RCODE", rd.rcode?.Trim(), -1);
            SetNBC(new DTRegNBTests(0));

            return 1;
        }

        /// <summary>
        /// Requests a fresh licence using the stored record's mode and details, then installs it.
        /// Returns -1 when there is no record, -2 when no usable reply arrives, otherwise 1. Modes
        /// other than 1, 2 and 5 send no request and end in -2.
        /// </summary>
        public async Task<int> DoReRegister()
        {
            DTRegData rd = GetRegData();

            if (rd == null)
                return -1;

            byte[] data1 = null;

            // Only regmode 2 passes the stored username and password; modes 1 and 5 send empty
            // credentials.
            if (rd.RegistrationMode == 2)
                data1 = await GetLicense(2, rd.license_code1, rd.license_code2, rd.ccode, rd.Username, rd.Password, DTRegSysUtils.GetWSData(), DTRegSysUtils.GetWSData1(), rd.FirstName, rd.LastName, rd.Email, rd.Phone, rd.Organization, rd.Address, rd.Note, "");
            else if (rd.RegistrationMode == 1)
                data1 = await GetLicense(1, rd.license_code1, rd.license_code2, rd.ccode, "", "", DTRegSysUtils.GetWSData(), DTRegSysUtils.GetWSData1(), rd.FirstName, rd.LastName, rd.Email, rd.Phone, rd.Organization, rd.Address, rd.Note, "");
            else if (rd.RegistrationMode == 5)
                data1 = await GetLicense(5, rd.license_code1, rd.license_code2, rd.ccode, "", "", DTRegSysUtils.GetWSData(), DTRegSysUtils.GetWSData1(), rd.FirstName, rd.LastName, rd.Email, rd.Phone, rd.Organization, rd.Address, rd.Note, "");

            // Only replies longer than 128 bytes go on to DoRegister; shorter ones, such as a
            // short error text from GetLicense, end in -2. After installing, the static cache is
            // updated before the registered status is refreshed.
            if (data1 != null && data1.Length > 128)
            {
                await DoRegister(data1, 2);

                await GetAppContext().GetOnlineDataAccess().UpdateDBStaticCache();

                this.GetAppContext().RefreshRegisteredStatus();

                return 1;
            }

            return -2;
        }

        /// <summary>
        /// Value sent as nbc. It comes from the dongle when USB_KEY_REG is 1 and the dongle
        /// answers; otherwise it is the encrypted REGKEY/NBC prop, or empty when unset.
        /// </summary>
        public string GetNBCString()
        {
            if (this.GetDTPropDataInt("USB_KEY_REG") == 1)
            {
                DTRegNBTests nbTests = new DTRegNBTests();

                if (Get_SecureDongle_Tests(out nbTests))
                    return EncryptNBC(nbTests);
            }

            string sn = this.GetPropString("REGKEY", "", "NBC", "");

            return sn;
        }

        /// <summary>
        /// Value sent as nbc1. It follows the same rules as GetNBCString, using EncryptNBC1 and the
        /// DATAKEY/NBC prop.
        /// </summary>
        public string GetNBCString1()
        {
            if (this.GetDTPropDataInt("USB_KEY_REG") == 1)
            {
                DTRegNBTests nbTests = new DTRegNBTests();

                if (Get_SecureDongle_Tests(out nbTests))
                    return EncryptNBC1(nbTests);
            }

            string sn = this.GetPropString("DATAKEY", "", "NBC", "");

            return sn;
        }

        /// <summary>
        /// A successful dongle write replaces the prop writes. Otherwise both copies are stored,
        /// each encrypted with its own key in its own group, and GetNBC later compares them.
        /// </summary>
        public void SetNBC(DTRegNBTests nbTests)
        {
            if (this.GetDTPropDataInt("USB_KEY_REG") == 1)
            {
                if (Set_SecureDongle_Tests(nbTests))
                    return;
            }

            this.GetAppContext().SetPropString("REGKEY", "", "NBC", EncryptNBC(nbTests), -1);
            this.GetAppContext().SetPropString("DATAKEY", "", "NBC", EncryptNBC1(nbTests), -1);
        }

        /// <summary>
        /// Serializes the counter table to JSON and encrypts it with the REGKEY copy's key;
        /// DecryptNBC must use the same key. Returns null when the set or its table is missing.
        /// </summary>
        public string EncryptNBC(DTRegNBTests nbTests)
        {
            if (nbTests == null || nbTests.GetData() == null)
                return null;

            return DSConvert.EncryptStringAES(nbTests.GetData().ToJson(), "NBC_AES_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// Same as EncryptNBC but with the second key, for the DATAKEY copy that DecryptNBC1 reads.
        /// </summary>
        public string EncryptNBC1(DTRegNBTests nbTests)
        {
            if (nbTests == null || nbTests.GetData() == null)
                return null;

            return DSConvert.EncryptStringAES(nbTests.GetData().ToJson(), "NBC1_AES_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// Reads both stored copies and compares them key by key; any key whose counts differ is
        /// set to 30000 in the returned set. For example, neuro=4 in the REGKEY copy and neuro=5 in
        /// the DATAKEY copy return neuro=30000, while keys that match keep their value.
        /// </summary>
        public DTRegNBTests GetNBC()
        {
            DTRegNBTests nbTests = null;

            // A dongle answer is returned as is, without the cross-check.
            if (this.GetDTPropDataInt("USB_KEY_REG") == 1 && Get_SecureDongle_Tests(out nbTests))
                return nbTests;

            string nbc = GetNBCString();
            string nbc1 = GetNBCString1();

            // An empty or undecodable copy becomes an empty set before the comparison.
            nbTests = DecryptNBC(nbc);

            if (nbTests == null)
                nbTests = new DTRegNBTests();

            DTRegNBTests nbTests1 = DecryptNBC1(nbc1);

            if (nbTests1 == null)
                nbTests1 = new DTRegNBTests();


            // The cross-check covers the keys listed here, starting with "test"; keys that are not
            // listed keep the REGKEY copy's value.
            if (nbTests.Nb("test") != nbTests1.Nb("test"))
                nbTests.SetNbOfTest("test", 30000);

            if (nbTests.Nb("hrv_stresstest") != nbTests1.Nb("hrv_stresstest"))
                nbTests.SetNbOfTest("hrv_stresstest", 30000);

            if (nbTests.Nb("vitalitytest") != nbTests1.Nb("vitalitytest"))
                nbTests.SetNbOfTest("vitalitytest", 30000);

            if (nbTests.Nb("training_assessment") != nbTests1.Nb("training_assessment"))
                nbTests.SetNbOfTest("training_assessment", 30000);

            if (nbTests.Nb("hrv_custom_test") != nbTests1.Nb("hrv_custom_test"))
                nbTests.SetNbOfTest("hrv_custom_test", 30000);

            if (nbTests.Nb("neuro") != nbTests1.Nb("neuro"))
                nbTests.SetNbOfTest("neuro", 30000);

            if (nbTests.Nb("ans") != nbTests1.Nb("ans"))
                nbTests.SetNbOfTest("ans", 30000);

            if (nbTests.Nb("vascular") != nbTests1.Nb("vascular"))
                nbTests.SetNbOfTest("vascular", 30000);

            if (nbTests.Nb("other") != nbTests1.Nb("other"))
                nbTests.SetNbOfTest("other", 30000);

            if (nbTests.Nb("physical_activity") != nbTests1.Nb("physical_activity"))
                nbTests.SetNbOfTest("physical_activity", 30000);

            if (nbTests.Nb("hrv_biofeedback") != nbTests1.Nb("hrv_biofeedback"))
                nbTests.SetNbOfTest("hrv_biofeedback", 30000);

            if (nbTests.Nb("vitalsign") != nbTests1.Nb("vitalsign"))
                nbTests.SetNbOfTest("vitalsign", 30000);

            return nbTests;
        }

        /// <summary>
        /// Inverse of EncryptNBC. Empty input, an empty decryption result or JSON that is not an
        /// object all give an empty set rather than null. Exceptions from DecryptStringAES or
        /// FromJsonString reach the caller.
        /// </summary>
        public DTRegNBTests DecryptNBC(string s)
        {
            DTRegNBTests nbTests = new DTRegNBTests();

            if (s == null || s == "")
                return nbTests;

            s = DSConvert.DecryptStringAES(s, "NBC_AES_KEY_PLACEHOLDER");

            if (s == null || s == "")
                return nbTests;

            object o = DSJson.FromJsonString(s);

            if (o == null || !(o is IDSHashtable))
                return nbTests;

            nbTests.SetData((IDSHashtable)o);

            return nbTests;
        }

        /// <summary>
        /// Inverse of EncryptNBC1, with the same empty-set results; exceptions are not caught here
        /// either.
        /// </summary>
        public DTRegNBTests DecryptNBC1(string s)
        {
            DTRegNBTests nbTests = new DTRegNBTests();

            if (s == null || s == "")
                return nbTests;

            s = DSConvert.DecryptStringAES(s, "NBC1_AES_KEY_PLACEHOLDER");

            if (s == null || s == "")
                return nbTests;

            object o = DSJson.FromJsonString(s);

            if (o == null || !(o is IDSHashtable))
                return nbTests;

            nbTests.SetData((IDSHashtable)o);

            return nbTests;
        }

        /// <summary>
        /// With USB_KEY_REG 1 and dongle data, a record is built from the dongle values, the
        /// licence-code props and the product props. Otherwise the record comes from the
        /// parameterless DTRegSysUtils.GetRegData.
        /// </summary>
        public DTRegData GetRegData()
        {
            DTRegData rd = new DTRegData();

            if (this.GetDTPropDataInt("USB_KEY_REG") == 1)
            {
                System.DateTime exp_date;
                string ccode = "", rcode = "";
                int dcode = 0;
                DTRegNBTests nbTests = new DTRegNBTests(0);

                if (this.Get_SecureDongle_RegData(out exp_date, out ccode, out rcode, out dcode, out nbTests) > 0)
                {
                    // re-create RegData:

                    IDSHashtable h = rd.GetData();

                    if (h == null)
                        h = new DSHashtable();

                    h["rcode"] = rcode;
                    h["license_code1"] = this.GetPropString("VAL", "", "LICENSE_CODE1", null);
                    h["license_code2"] = this.GetPropString("VAL", "", "LICENSE_CODE2", null);
                    h["ccode"] = ccode;
                    h["dcode"] = dcode;
                    h["ucode"] = "";
                    h["pcode"] = this.GetDTPropDataStr("PRODUCT_CODE");
                    h["product_type"] = this.GetDTPropDataStr("PRODUCT_TYPE");
                    h["pcode2"] = this.GetDTPropDataStr("PRODUCT_CODE2");

                    // The expiry is split into day, month and year entries. The registration date
                    // fields take today's date, because the dongle call returns no registration
                    // date, and RegistrationType is "1".
                    h["ExpireDay"] = exp_date.Day;
                    h["ExpireMonth"] = exp_date.Month;
                    h["ExpireYear"] = exp_date.Year;
                    h["ws_data"] = DTRegSysUtils.GetWSData();
                    h["ws_data1"] = DTRegSysUtils.GetWSData1();
                    h["RegistrationDay"] = DSDateTime.Now.Day;
                    h["RegistrationMonth"] = DSDateTime.Now.Month;
                    h["RegistrationYear"] = DSDateTime.Now.Year;
                    h["RegistrationType"] = "1";

                    // Dongle counts become the record's per-type maxima, the reverse of the copy
                    // DoRegister makes into the dongle.
                    rd.SetMaxNbOfTest("tests", nbTests.Nb("tests"));
                    rd.SetMaxNbOfTest("hrv_stresstest", nbTests.Nb("hrv_stresstest"));
                    rd.SetMaxNbOfTest("hrv_custom_test", nbTests.Nb("hrv_custom_test"));
                    rd.SetMaxNbOfTest("neuro", nbTests.Nb("neuro"));
                    rd.SetMaxNbOfTest("vitalitytest", nbTests.Nb("vitalitytest"));
                    rd.SetMaxNbOfTest("ans", nbTests.Nb("ans"));
                    rd.SetMaxNbOfTest("vascular", nbTests.Nb("vascular"));
                    rd.SetMaxNbOfTest("physical_activity", nbTests.Nb("physical_activity"));
                    rd.SetMaxNbOfTest("other", nbTests.Nb("other"));
                    rd.SetMaxNbOfTest("training_assessment", nbTests.Nb("training_assessment"));
                    rd.SetMaxNbOfTest("hrv_biofeedback", nbTests.Nb("hrv_biofeedback"));
                    rd.SetMaxNbOfTest("vitalsign", nbTests.Nb("vitalsign"));

                    return rd;
                }
            }

            return (DTRegSysUtils.GetRegData());
        }

        /// <summary>
        /// Returns an empty string when no record is found, where DTRegSysUtils.GetCustomerCode
        /// returns null; a record that is found may still hold a null ccode.
        /// </summary>
        public string GetCustomerCode()
        {
            DTRegData rd = GetRegData();
            if (rd == null)
                return "";
            return rd.ccode;
        }

        /// <summary>
        /// Returns an empty string when no record is found, otherwise the record's rcode, which may
        /// itself be null.
        /// </summary>
        public string GetRegisterCode()
        {
            DTRegData rd = GetRegData();
            if (rd == null)
                return "";
            return rd.rcode;
        }
    }
}
