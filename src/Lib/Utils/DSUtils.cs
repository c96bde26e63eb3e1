/*
 * Maps WMI-style key and property names to values from the cross-platform DeviceInfo plugin. group
 * is ignored, and unmatched pairs or any exception give null.
 */
using System;

namespace GALRALIX.Lib.Utils {
	public static class DSUtils {
        [System.Diagnostics.DebuggerHidden]
        public static string GetSysInfo(string key, string group, string property) {
            string answer = null;

            if (key == "CurrentUser" && property == "Username") {
                try {
                    return null;
                }
                catch {
                    return null;
                }
            }

            // The device name is the model and the version joined by a colon.
            if (key == "CurrentDevice" && property == "DeviceName") {
                try {
                    return Plugin.DeviceInfo.CrossDeviceInfo.Current.Model + ":"+ Plugin.DeviceInfo.CrossDeviceInfo.Current.Version;
                }
                catch {
                    return null;
                }
            }

            // The Win32 keys are answered from device info: the BIOS serial from the device Id and
            // the processor id from the model.
            try {

                if (key == "Win32_BIOS" && property == "SerialNumber") {
                    answer = Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;
                    return answer;
                }
                if (key == "Win32_Processor" && property == "ProcessorId") {
                    return Plugin.DeviceInfo.CrossDeviceInfo.Current.Model;
                }

            }
            catch {

            }
            return answer;
        }
    }
}
