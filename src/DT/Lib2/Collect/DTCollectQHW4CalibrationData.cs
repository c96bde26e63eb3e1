using GALRALIX.Lib.Utils;
using System;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Bioimpedance calibration of one device (by serial number): one DTCollectQHW4CalibrationParams
    /// per segment, frequency, segment mode, amplification and type. Kept as text in the app's data
    /// folder, file "QHW4Calibration_" + hwSN + ".txt": a first line "date|hwSN", then one line a
    /// step, "segment&amp;frequency&amp;mode&amp;amplification&amp;type=" + DTCollectQHW4CalibrationParams.ToString().
    /// </summary>
    public class DTCollectQHW4CalibrationData
    {
        public DSDateTime Date = null;
        public string HWSN = "";
        public DSHashtable<DTCollectQHW4CalibrationParams> Params = new DSHashtable<DTCollectQHW4CalibrationParams>();

        public void SetHeader(DSDateTime date, string hwSN)
        {
            Date = date;
            HWSN = hwSN ?? "";
        }

        static string GetKey(int segment, int frequency, int segmentMode, int amplification, int type)
        {
            return segment.ToString() + "&" + frequency.ToString() + "&" + segmentMode.ToString() + "&" + amplification.ToString() + "&" + type.ToString();
        }

        public void SetCalibrationParams(int segment, int frequency, int segmentMode, int amplification, int type, DTCollectQHW4CalibrationParams cp)
        {
            Params[GetKey(segment, frequency, segmentMode, amplification, type)] = cp;
        }

        /// <summary>
        /// A copy of the stored values, or null when the step was not calibrated: the caller adds
        /// its own offsets to the copy.
        /// </summary>
        public DTCollectQHW4CalibrationParams GetCalibrationParams(int segment, int frequency, int segmentMode, int amplification, int type)
        {
            DTCollectQHW4CalibrationParams cp = Params[GetKey(segment, frequency, segmentMode, amplification, type)];
            if (cp == null)
                return null;
            return DTCollectQHW4CalibrationParams.FromString(cp.ToString());
        }

        static string GetFileName(string hwSN)
        {
            return "QHW4Calibration_" + hwSN + ".txt";
        }

        /// <summary>
        /// Null when the serial number is empty, the file is missing, or it holds no step.
        /// </summary>
        public static async Task<DTCollectQHW4CalibrationData> Load(string hwSN)
        {
            if (DSConvert.IsEmpty(hwSN))
                return null;
            try
            {
                IDSStorageFile file = await DSStorageUtils.GetApplicationDataFile(GetFileName(hwSN));
                if (file == null || !await DSStorageUtils.IsFileExists(file))
                    return null;
                string text = await file.ReadAllTextAsync();
                if (DSConvert.IsEmpty(text))
                    return null;

                DTCollectQHW4CalibrationData cd = new DTCollectQHW4CalibrationData();
                string[] lines = text.Replace("\r", "").Split('\n');
                string[] header = lines[0].Split('|');
                cd.SetHeader(DSDateTime.FromString(header[0]), header.Length > 1 ? header[1] : hwSN);
                for (int i = 1; i < lines.Length; i++)
                {
                    int k = lines[i].IndexOf('=');
                    if (k <= 0)
                        continue;
                    DTCollectQHW4CalibrationParams cp = DTCollectQHW4CalibrationParams.FromString(lines[i].Substring(k + 1));
                    if (cp != null)
                        cd.Params[lines[i].Substring(0, k)] = cp;
                }
                if (cd.Params.Count <= 0)
                    return null;
                return cd;
            }
            catch (Exception ex)
            {
                DSLog.Log(1, "DTCollectQHW4CalibrationData", "Load", ex);
                return null;
            }
        }

        /// <summary>
        /// True when the device's calibration loads and was made for that serial number.
        /// </summary>
        public static async Task<bool> CheckCalibrationData(string hwSN)
        {
            DTCollectQHW4CalibrationData cd = await Load(hwSN);
            return cd != null && cd.HWSN == hwSN;
        }
    }
}
