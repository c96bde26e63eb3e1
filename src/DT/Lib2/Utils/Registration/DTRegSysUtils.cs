/*
 * Static helpers for licence data and for two small binary files in the application data folder.
 * GetRegData(byte[]) turns a licence blob into a DTRegData record by reading it as ASCII text,
 * AES-decrypting it and parsing the JSON object; every failure gives null rather than an
 * exception. The code getters go through the parameterless GetRegData, so they return null. Each
 * Set/Get pair writes or reads a whole file in one call, reporting 1/-1 or the bytes/null.
 * GetWSData and GetWSData1 gather machine details that DTRegUtils sends with licence requests.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System.IO;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Utils.Registration
{
    public class DTRegSysUtils
    {
        public static async Task<int> IsRegistered(string license_code1, string license_code2, DTRegNBTests nbTests, bool doUnRegist)
        {
            return -1;
        }

        public static int BlockApp()
        {
            return -1;
        }

        [System.Diagnostics.DebuggerHidden]
        public static DTRegData GetRegData()
        {
            return null;
        }

        /// <summary>
        /// Any null or empty intermediate result, and any exception from conversion, decryption or
        /// parsing, ends in null, so callers such as DTRegUtils.DoRegister only need a null check.
        /// </summary>
        public static DTRegData GetRegData(byte[] license)
        {
            if (license == null)
                return null;

            try
            {
                // The licence bytes hold the encrypted string as ASCII text, which
                // DecryptStringAES turns back into JSON text.
                string s = DSConvert.GetASCIIString(license, false);

                if (s == null || s == "")
                    return null;

                s = DSConvert.DecryptStringAES(s, "LICENSE_AES_KEY_PLACEHOLDER");

                if (s == null || s == "")
                    return null;

                object o = DSJson.FromJsonString(s);

                // Only a JSON object is accepted; an array or a scalar value makes the method
                // return null.
                if (o == null || !(o is IDSHashtable))
                    return null;

                DTRegData rd = new DTRegData();
                // The parsed table becomes the record's data as is; no key is checked here.
                rd.SetData((IDSHashtable)o);

                return rd;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Null when GetRegData finds no record, otherwise the record's rcode.
        /// </summary>
        public static string GetRegisterCode()
        {
            string res = null;


            DTRegData rd = GetRegData();

            if (rd != null)
            {
                res = rd.rcode;
            }


            return res;
        }

        /// <summary>
        /// Null when GetRegData finds no record, otherwise the record's ccode.
        /// </summary>
        public static string GetCustomerCode()
        {
            string res = null;


            DTRegData rd = GetRegData();

            if (rd != null)
            {
                res = rd.ccode;
            }

            return res;
        }

        /// <summary>
        /// Returns -1 for any input; DTRegUtils.DoRegister treats a result of 0 or less as failure
        /// and passes it back unchanged.
        /// </summary>
        public static async Task<int> DoRegister(byte[] license)
        {
            return -1;
        }

        /// <summary>
        /// Writes the whole buffer to msdtms.dat and returns 1. Any exception gives -1, including
        /// the NullReferenceException from data.Length when data is null.
        /// </summary>
        public static int SetSettingData(byte[] data)
        {
            int res = -1;

            try
            {
                System.IO.Stream s = DSStorageUtils.OpenFileSync(DSStorageUtils.GetApplicationDataFilePath("msdtms.dat", null), System.IO.FileAccess.Write, DSOpenMode.READWRITE);

                s.Write(data, 0, data.Length);

                s.Close();
                s.Dispose();

                res = 1;
            }
            catch
            {
                res = -1;
            }

            return res;
        }

        [System.Diagnostics.DebuggerHidden]
        public static byte[] GetSettingData()
        {
            byte[] res = null;

            Stream f = null;

            try
            {
                f = DSStorageUtils.OpenFileSync(DSStorageUtils.GetApplicationDataFilePath("msdtms.dat", null), System.IO.FileAccess.Read, DSOpenMode.READWRITE);

                if (f != null)
                {
                    res = new byte[f.Length];

                    f.Read(res, 0, res.Length);

                    f.Close();

                    f.Dispose();
                }

                f = null;
            }
            catch
            {
                res = null;
            }

            return res;
        }

        /// <summary>
        /// Same contract as SetSettingData but for winprdata.dat. Nothing is awaited, so the
        /// returned task has already completed.
        /// </summary>
        public static async Task<int> SetPropData(byte[] data)
        {
            int res = -1;

            try
            {
                Stream s = DSStorageUtils.OpenFileSync(DSStorageUtils.GetApplicationDataFilePath("winprdata.dat", null), System.IO.FileAccess.Write, DSOpenMode.READWRITE);

                s.Write(data, 0, data.Length);

                s.Close();
                s.Dispose();

                res = 1;
            }
            catch
            {
                res = -1;
            }

            return res;
        }

        [System.Diagnostics.DebuggerHidden]
        public static byte[] GetPropData()
        {
            byte[] res = null;

            Stream f = null;

            try
            {
                f = DSStorageUtils.OpenFileSync(DSStorageUtils.GetApplicationDataFilePath("winprdata.dat", null), System.IO.FileAccess.Read, DSOpenMode.READWRITE);

                if (f != null)
                {
                    res = new byte[f.Length];

                    f.Read(res, 0, res.Length);

                    f.Close();

                    f.Dispose();
                }

                f = null;
            }
            catch
            {
                res = null;
            }

            return res;
        }

        public static string GetWSData()
        {
            string s = "";

            // ProcessorId and SerialNumber are WMI properties of the named classes. A null from
            // either lookup contributes nothing to the concatenation.
            s = GALRALIX.Lib.Utils.DSUtils.GetSysInfo("Win32_Processor", "", "ProcessorId") + ":" + GALRALIX.Lib.Utils.DSUtils.GetSysInfo("Win32_BIOS", "", "SerialNumber");

            // Caps the value at 48 characters. For example, a 20-character id, the colon and a
            // 30-character serial make 51 characters, cut to the first 48.
            if (s.Length > 48)
                s = s.Substring(0, 48);

            return s;
        }

        public static string GetWSData1()
        {
            string s = "";

            // Returned without trimming; DTRegUtils sends it as ws_data1 next to GetWSData's
            // value.
            s = GALRALIX.Lib.Utils.DSUtils.GetSysInfo("CurrentDevice", "", "DeviceName");


            return s;
        }
    }
}
