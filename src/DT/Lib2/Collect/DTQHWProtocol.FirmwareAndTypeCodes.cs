/*
 * Decides from a device's family and version strings whether its firmware is below a listed
 * threshold, builds the request that downloads firmware for a device, and converts the protocol's
 * frequency, sample-width and channel-layout codes to and from plain values. All members are
 * static and share no state. The only outside inputs are the global property store, the service
 * and certification mode checks, and the web reader. The paired conversions are not strict
 * inverses, because an unmatched input falls back to a default rather than failing.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    public partial class DTQHWProtocol
    {
        /// <summary>
        /// Returns true when di.verSW, compared through GetVersionNumber, is below the threshold
        /// listed for the first family rule that matches; each rule finds its family by substring
        /// anywhere in Family. Order matters, because later broad patterns such as "HW9" also match
        /// the specific families tested before them.
        /// </summary>
        public static bool IsNewDeviceFirmware(DTQHWDeviceInfo di, int mode)
        {
            // These two exits apply only when mode is 2; any other mode goes straight to the
            // family rules.
            if (mode == 2 && DTUtilsStatic.IsServiceMode() > 0) return false;
            if (mode == 2 && DTUtilsStatic.IsCertificationMode() > 0) return false;

            // A null or empty Family ends the check here, before any LastIndexOf call on it.
            if (string.IsNullOrEmpty(di.Family)) return false;

            // Example: Family "HW6T" with verSW "1.0.9" is below the 1.1.3 threshold and returns
            // true, while "1.1.3" falls through to the remaining rules.
            if ((di.Family.LastIndexOf("HW6D") >= 0 || di.Family.LastIndexOf("HW6T") >= 0) && GetVersionNumber(di.verSW) < GetVersionNumber("1.1.3")) return true;
            if (di.Family.LastIndexOf("HW7") >= 0 && GetVersionNumber(di.verSW) < GetVersionNumber("1.1.3")) return true;
            if (di.Family.LastIndexOf("HW4") >= 0 && GetVersionNumber(di.verSW) < GetVersionNumber("3.1.2")) return true;
            if ((di.Family.LastIndexOf("HW10C") >= 0 || di.Family.LastIndexOf("HW10D") >= 0 || di.Family.LastIndexOf("HW10V") >= 0) && GetVersionNumber(di.verSW) < GetVersionNumber("1.0.8")) return true;
            // This is the catch-all for the HW10 family; the three excluded variants already had
            // their own 1.0.8 threshold just above.
            if ((di.Family.LastIndexOf("HW10") >= 0 || di.Family.LastIndexOf("HW10A") >= 0) && di.Family.LastIndexOf("HW10C") < 0 && di.Family.LastIndexOf("HW10D") < 0 && di.Family.LastIndexOf("HW10V") < 0 && GetVersionNumber(di.verSW) < GetVersionNumber("2.6.6")) return true;

            // HW9N is split by the first character of the hardware version; verHW?.IndexOf gives
            // null when verHW is null, which never equals 0, so a missing version skips this rule
            // and is handled by the next one.
            if (di.Family.LastIndexOf("HW9N") >= 0 && di.verHW?.IndexOf("3") == 0 && GetVersionNumber(di.verSW) < GetVersionNumber("3.1.2")) return true;
            // A hardware version that is empty, "Unknown" or starts with "2" uses the lower 1.3.5
            // threshold.
            if (di.Family.LastIndexOf("HW9N") >= 0 && (string.IsNullOrEmpty(di.verHW) || di.verHW == "Unknown" || di.verHW.IndexOf("2") == 0) && GetVersionNumber(di.verSW) < GetVersionNumber("1.3.5")) return true;
            if (di.Family.LastIndexOf("HW9A") >= 0 && GetVersionNumber(di.verSW) < GetVersionNumber("4.1.5")) return true;
            if (di.Family.LastIndexOf("HW9S3") >= 0 && GetVersionNumber(di.verSW) < GetVersionNumber("1.0.4")) return true;
            if (di.Family.LastIndexOf("HW9E") >= 0 && GetVersionNumber(di.verSW) < GetVersionNumber("1.0.4")) return true;
            // The broad HW9 rule needs "HW9" after the first character and no "QHW9", and skips a
            // software version of "Unknown". Families matched above can still reach it: for
            // example "XHW9N" with verHW "3.0" and verSW "3.2.0" fails the 3.1.2 rule but is below
            // 3.5.4 here, so the result is true.
            if (di.Family.LastIndexOf("HW9") > 0 && di.Family.LastIndexOf("QHW9") < 0 && GetVersionNumber(di.verSW) < GetVersionNumber("3.5.4") && di.verSW != "Unknown") return true;
            // Families that match no rule, such as one with "HW9" only at position 0, report
            // false.
            return false;
        }
        public static async ValueTask<int> UpdateDeviceFirmware(byte dID = 1, DTHWConnectionType connectionType = DTHWConnectionType.USB_FTDI, int usbDeviceID = 0, int comPort = 0)
        {
            return -1;
        }
        /// <summary>
        /// Builds a GET query from the device description and returns whatever bytes the web reader
        /// gives for it.
        /// </summary>
        public static async ValueTask<byte[]> GetLatestFirmware(DTQHWDeviceInfo di)
        {
            // The base address comes from the WEB_ADDRESS_UPDATE setting, with a built-in default;
            // the trailing "?" starts the query string that the appends below extend.
            string url = MivoNexContext.Global.GetPropString("VAL", "", "WEB_ADDRESS_UPDATE", "https://updates.example/on_update.dhtml") + "?";
            url += "pcode=2&content_type=2";
            // The software version is sent twice, as ver and as fw_version, and the hardware
            // version twice, as ver1 and hw_version.
            url += "&ver=" + DSConvert.UrlEncode(di.verSW);
            url += "&ver1=" + DSConvert.UrlEncode(di.verHW);
            // ver2 is always sent empty.
            url += "&ver2=" + DSConvert.UrlEncode("");
            url += "&fw_version=" + DSConvert.UrlEncode(di.verSW);
            url += "&hw_version=" + DSConvert.UrlEncode(di.verHW);
            url += "&hw_sn=" + DSConvert.UrlEncode(di.SN);
            url += "&hw_family=" + DSConvert.UrlEncode(di.Family);
            // Both license codes come from settings whose default is null.
            url += "&license_code1=" + DSConvert.UrlEncode(MivoNexContext.Global.GetPropString("VAL", "", "LICENSE_CODE1", null));
            url += "&license_code2=" + DSConvert.UrlEncode(MivoNexContext.Global.GetPropString("VAL", "", "LICENSE_CODE2", null));

            // The zero and nulls are passed straight to DSWeb.ReadURLDataAsync; the bytes are
            // returned as received, without being checked here.
            return await DSWeb.ReadURLDataAsync(url, null, null, 0);
        }
        /// <summary>
        /// Maps a frequency code to its numeric rate, for example F0_Min gives 1/60, about 0.01667.
        /// </summary>
        public static double GetFrequencyValueFromType(DTQHWFrequencyType type)
        {
            // Any code not listed below, including Uncnown, leaves this at 0.
            double freq = 0;
            if (type == DTQHWFrequencyType.F100) freq = 100;
            else if (type == DTQHWFrequencyType.F200) freq = 200;
            else if (type == DTQHWFrequencyType.F400) freq = 400;
            else if (type == DTQHWFrequencyType.F800) freq = 800;

            else if (type == DTQHWFrequencyType.F250) freq = 250;
            else if (type == DTQHWFrequencyType.F500) freq = 500;
            else if (type == DTQHWFrequencyType.F1000) freq = 1000;

            else if (type == DTQHWFrequencyType.F180) freq = 180;
            else if (type == DTQHWFrequencyType.F300) freq = 300;
            else if (type == DTQHWFrequencyType.F360) freq = 360;
            else if (type == DTQHWFrequencyType.F600) freq = 600;
            else if (type == DTQHWFrequencyType.F720) freq = 720;

            else if (type == DTQHWFrequencyType.F1) freq = 1;
            else if (type == DTQHWFrequencyType.F10) freq = 10;
            else if (type == DTQHWFrequencyType.F25) freq = 25;
            else if (type == DTQHWFrequencyType.F50) freq = 50;

            else if (type == DTQHWFrequencyType.F30) freq = 30;
            else if (type == DTQHWFrequencyType.F60) freq = 60;
            else if (type == DTQHWFrequencyType.F120) freq = 120;

            else if (type == DTQHWFrequencyType.F0) freq = 200;
            else if (type == DTQHWFrequencyType.F0_125) freq = 0.125;
            else if (type == DTQHWFrequencyType.F0_25) freq = 0.25;
            else if (type == DTQHWFrequencyType.F0_5) freq = 0.5;

            else if (type == DTQHWFrequencyType.F0_Min) freq = 1.0 / 60.0;
            else if (type == DTQHWFrequencyType.F0_1) freq = 0.1;
            else if (type == DTQHWFrequencyType.F0_05) freq = 0.05;

            return freq;
        }
        /// <summary>
        /// Gives the bit width of one sample for a width code and, through data_type, the matching
        /// DSDataType.
        /// </summary>
        public static int GetBitsValueFromType(DTQHWBitsType type, out DSDataType data_type)
        {
            // An unlisted code returns 16 bits with data_type still Unknown, so callers that need
            // a type should test data_type rather than the width.
            data_type = DSDataType.Unknown;
            int bits = 16;
            if (type == DTQHWBitsType.U8)
            {
                bits = 8;
                data_type = DSDataType.Byte;
            }
            else if (type == DTQHWBitsType.U10)
            {
                bits = 10;
                data_type = DSDataType.UInt10;
            }
            else if (type == DTQHWBitsType.U12)
            {
                bits = 12;
                data_type = DSDataType.UInt12;
            }
            else if (type == DTQHWBitsType.U16)
            {
                bits = 16;
                data_type = DSDataType.UInt16;
            }
            else if (type == DTQHWBitsType.U24)
            {
                bits = 24;
                data_type = DSDataType.UInt24;
            }
            else if (type == DTQHWBitsType.I32)
            {
                bits = 32;
                data_type = DSDataType.Int32;
            }
            else if (type == DTQHWBitsType.I64)
            {
                bits = 64;
                data_type = DSDataType.Int64;
            }
            else if (type == DTQHWBitsType.F32)
            {
                bits = 32;
                data_type = DSDataType.Float32;
            }
            else if (type == DTQHWBitsType.F64)
            {
                bits = 64;
                data_type = DSDataType.Double64;
            }
            else if (type == DTQHWBitsType.I16)
            {
                bits = 16;
                data_type = DSDataType.Int16;
            }
            else if (type == DTQHWBitsType.ByteArray)
            {
                // Byte arrays have no fixed width, so 0 bits is returned; Custom takes the same
                // path and also reports ByteArray.
                bits = 0;
                data_type = DSDataType.ByteArray;
            }
            else if (type == DTQHWBitsType.Custom)
            {
                bits = 0;
                data_type = DSDataType.ByteArray;
            }

            return bits;
        }
        /// <summary>
        /// Keeps only the return value of the three-argument overload, which is the type code
        /// itself, and drops the channel count.
        /// </summary>
        public static int GetChannelValueFromType(int type)
        {
            byte nb_channels = 0;
            return GetChannelValueFromType(type, out nb_channels);
        }
        /// <summary>
        /// Returns the channel count for a layout code, or 0 for a code not in the table.
        /// </summary>
        public static int GetNbChannelFromType(int type)
        {
            byte nb_channels = 0;
            GetChannelValueFromType(type, out nb_channels);

            return nb_channels;
        }
        /// <summary>
        /// Looks up the channel count for a layout code. Example: 27 sets nb_channels to 11 and
        /// returns 27.
        /// </summary>
        public static int GetChannelValueFromType(int type, out byte nb_channels)
        {
            // Codes outside the table leave the count at 0; nothing is thrown.
            nb_channels = 0;

            if (type == 1) nb_channels = 1; // 1 channel
            else if (type == 4) nb_channels = 2; // 2 channels
            else if (type == 2) nb_channels = 1; // 1 channel
            else if (type == 32) nb_channels = 1; // 1 channel
            else if (type == 6) nb_channels = 3; // 3 channels    1+2
            else if (type == 7) nb_channels = 2; // 2 channels    1+1
            else if (type == 8) nb_channels = 4; // 4 channels 1+1+2
            else if (type == 16) nb_channels = 1; // 1 channel    0+0+0+1
            else if (type == 17) nb_channels = 2; // 2 channels    0+0+1+1
            else if (type == 18) nb_channels = 3; // 3 channels    0+1+1+1
            else if (type == 19) nb_channels = 4; // 4 channels    1+1+1+1
            else if (type == 20) nb_channels = 8; // 8 channels    0+0+4+4
            else if (type == 21) nb_channels = 3; // 3 channels    0+1+2
            else if (type == 22) nb_channels = 4; // 4 channels    1+1+2
            else if (type == 23) nb_channels = 5; // 5 channels    0+0+1+2+2
            else if (type == 24) nb_channels = 9; // 9 channels    0+0+4+5
            else if (type == 25) nb_channels = 4; // 4 channels    2+2
            else if (type == 26) nb_channels = 5; // 5 channels    0+0+1+2+2
            else if (type == 27) nb_channels = 11; // 11 channels    1+2+4+4
            else if (type == 28) nb_channels = 5; // 5 channels    1+2+2
            else if (type == 29) nb_channels = 8; // 8 channels    0+0+4+4
            else if (type == 30) nb_channels = 9; // 9 channels    0+0+4+5
            else if (type == 58) nb_channels = 2; // 2 channels 

            else if (type == 33) nb_channels = 4; // 4 channels
            else if (type == 34) nb_channels = 7; // 7 channels
            else if (type == 35) nb_channels = 5; // 5 channels
            else if (type == 36) nb_channels = 14;// 14 channels
            else if (type == 37) nb_channels = 7; // 7 channels

            else if (type == 96) nb_channels = 5; // 5 channels
            else if (type == 97) nb_channels = 7; // 7 channels

            else if (type == 80) nb_channels = 1; // 1 channels
            else if (type == 112) nb_channels = 6; // 6 channels
            else if (type == 113) nb_channels = 3; // 3 channels
            else if (type == 114) nb_channels = 29; // 29 channels
            else if (type == 115) nb_channels = 13; // 13 channels
            else if (type == 116) nb_channels = 44; // 44 channels
            else if (type == 117) nb_channels = 76; // 76 channels
            else if (type == 124) nb_channels = 5; // 5 channels

            // The result is the input code unchanged; callers get the count only through
            // nb_channels.
            return type;
        }
        /// <summary>
        /// Reverse of GetFrequencyValueFromType for the listed rates. A value of 0 maps to F0,
        /// while F0 maps forward to 200, so the pair does not return the starting value for that
        /// code.
        /// </summary>
        public static DTQHWFrequencyType GetFrequencyTypeFromValue(double value)
        {
            DTQHWFrequencyType type = DTQHWFrequencyType.Uncnown;
            // Comparisons are exact on doubles, so a value such as 99.9 matches nothing and falls
            // back to F200. The one-per-minute rate also accepts common rounded forms of 1/60
            // (0.016 to 0.01667), because those may arrive already rounded.
            if (value == 100) type = DTQHWFrequencyType.F100;
            else if (value == 200) type = DTQHWFrequencyType.F200;
            else if (value == 400) type = DTQHWFrequencyType.F400;
            else if (value == 800) type = DTQHWFrequencyType.F800;

            else if (value == 250) type = DTQHWFrequencyType.F250;
            else if (value == 500) type = DTQHWFrequencyType.F500;
            else if (value == 1000) type = DTQHWFrequencyType.F1000;

            else if (value == 180) type = DTQHWFrequencyType.F180;
            else if (value == 300) type = DTQHWFrequencyType.F300;
            else if (value == 360) type = DTQHWFrequencyType.F360;
            else if (value == 600) type = DTQHWFrequencyType.F600;
            else if (value == 720) type = DTQHWFrequencyType.F720;

            else if (value == 1) type = DTQHWFrequencyType.F1;
            else if (value == 10) type = DTQHWFrequencyType.F10;
            else if (value == 25) type = DTQHWFrequencyType.F25;
            else if (value == 50) type = DTQHWFrequencyType.F50;

            else if (value == 30) type = DTQHWFrequencyType.F30;
            else if (value == 60) type = DTQHWFrequencyType.F60;
            else if (value == 120) type = DTQHWFrequencyType.F120;

            else if (value == 0) type = DTQHWFrequencyType.F0;
            else if (value == 0.125) type = DTQHWFrequencyType.F0_125;
            else if (value == 0.25) type = DTQHWFrequencyType.F0_25;
            else if (value == 0.5) type = DTQHWFrequencyType.F0_5;

            else if (value == 1.0 / 60.0 || value == 0.016 || value == 0.017 || value == 0.0166 || value == 0.0167 || value == 0.01666 || value == 0.01667) type = DTQHWFrequencyType.F0_Min;
            else if (value == 0.1) type = DTQHWFrequencyType.F0_1;
            else if (value == 0.05) type = DTQHWFrequencyType.F0_05;
            else
                type = DTQHWFrequencyType.F200;

            return type;
        }
        /// <summary>
        /// Reverse of GetBitsValueFromType, from a data type back to a width code.
        /// </summary>
        public static DTQHWBitsType GetBitsTypeFromValue(DSDataType data_type)
        {
            // Unlisted data types end as U16 through the final else.
            DTQHWBitsType type = DTQHWBitsType.U16;
            if (data_type == DSDataType.Byte)
            {
                type = DTQHWBitsType.U8;
            }
            else if (data_type == DSDataType.UInt10)
            {
                type = DTQHWBitsType.U10;
            }
            else if (data_type == DSDataType.UInt12)
            {
                type = DTQHWBitsType.U12;
            }
            else if (data_type == DSDataType.UInt16)
            {
                type = DTQHWBitsType.U16;
            }
            else if (data_type == DSDataType.Int16)
            {
                type = DTQHWBitsType.I16;
            }
            else if (data_type == DSDataType.UInt24)
            {
                type = DTQHWBitsType.U24;
            }
            else if (data_type == DSDataType.Float32)
            {
                type = DTQHWBitsType.F32;
            }
            else if (data_type == DSDataType.Int32)
            {
                type = DTQHWBitsType.I32;
            }
            else if (data_type == DSDataType.Int64)
            {
                type = DTQHWBitsType.I64;
            }
            else if (data_type == DSDataType.UInt32)
            {
                // UInt32 has no code of its own and is sent as I64, whose signed 64-bit range
                // holds every 32-bit unsigned value.
                type = DTQHWBitsType.I64;
            }
            else if (data_type == DSDataType.Double64)
            {
                type = DTQHWBitsType.F64;
            }
            else if (data_type == DSDataType.ByteArray)
            {
                type = DTQHWBitsType.ByteArray;
            }
            else
            {
                // Custom is never produced here, so a Custom width that went forward to ByteArray
                // comes back as ByteArray.
                type = DTQHWBitsType.U16;
            }
            return type;
        }
    }
}
