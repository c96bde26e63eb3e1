/*
 * Extends a stimulus step with a trigger condition (two type codes, a threshold, an inverse flag,
 * a parameter code and parameters) and a second set of action, image, sound, video and photic
 * settings. All of these are stored alongside the step's own keys. Writing and reading follow the
 * same pattern as DTnTestStep, calling the base first and then adding the trigger keys.
 */
using System.Text;

using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc.Neuro
{
    public class DTnTestTrigerStep : DTnTestStep
    {
        /// <summary>
        /// Defaults to 1 but is written only when positive, so 0 is not stored and reads back as 1
        /// on a new object. For example, TrigerType = 0 saved and reloaded through FromObject gives
        /// 1. TrigerType2 behaves the same way.
        /// </summary>
        public int TrigerType = 1;

        public double TrigerThreshold;

        public int TrigerType2 = 1;

        /// <summary>
        /// 0- Higher
        /// 1- Lower orEqual
        /// </summary>
        public int TrigerInverse;

        public string TrigerParameterCode;
        public string TrigerParams;

        public string TrActionCode;

        public string TrImage;

        public string TrSound;

        public string TrVideo;
        public double TrPhoticFrequency;

        #region Serialization

        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            // Replaces the "TS" tag set by DTnTestStep with the full type name, which FromObject
            // maps back to this class. Without it, a trigger step would reload as a plain
            // DTnTestStep and its trigger keys would be ignored.
            ht["CT"] = this.GetType().ToString();
            if (TrigerType > 0)
            {
                ht["TrigerType"] = TrigerType;
            }
            if (TrigerType2 > 0)
            {
                ht["TrigerType2"] = TrigerType2;
            }
            // Any nonzero threshold is stored, negatives included; 0 is left out and reads back as
            // 0.
            if (TrigerThreshold != 0)
            {
                ht["TrigerThreshold"] = TrigerThreshold;
            }
            if (TrigerInverse > 0)
            {
                ht["TrigerInverse"] = TrigerInverse;
            }
            // String settings are written only when non-null, so after reloading into a new object
            // a null stays null.
            if (TrigerParameterCode != null)
            {
                ht["TrigerParameterCode"] = TrigerParameterCode;
            }
            if (TrigerParams != null)
            {
                ht["TrigerParams"] = TrigerParams;
            }
            if (TrActionCode != null)
            {
                ht["TrActionCode"] = TrActionCode;
            }
            if (TrImage != null)
            {
                ht["TrImage"] = TrImage;
            }
            if (TrSound != null)
            {
                ht["TrSound"] = TrSound;
            }
            if (TrVideo != null)
            {
                ht["TrVideo"] = TrVideo;
            }
            if (TrPhoticFrequency != 0)
            {
                ht["TrPhoticFrequency"] = TrPhoticFrequency;
            }
            return ht;
        }

        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null) return;
            if (ht.ContainsKey("TrigerType"))
            {
                // 0 is passed as the ToInt fallback here, not the field default of 1.
                TrigerType = DSConvert.ToInt(ht["TrigerType"], 0);
            }
            if (ht.ContainsKey("TrigerType2"))
            {
                TrigerType2 = DSConvert.ToInt(ht["TrigerType2"], 0);
            }
            if (ht.ContainsKey("TrigerThreshold"))
            {
                TrigerThreshold = DSConvert.ToDouble(ht["TrigerThreshold"], 0);
            }
            if (ht.ContainsKey("TrigerInverse"))
            {
                TrigerInverse = DSConvert.ToInt(ht["TrigerInverse"], 0);
            }
            if (ht.ContainsKey("TrigerParameterCode"))
            {
                TrigerParameterCode = DSConvert.GetString(ht["TrigerParameterCode"]);
            }
            if (ht.ContainsKey("TrigerParams"))
            {
                TrigerParams = DSConvert.GetString(ht["TrigerParams"]);
            }
            if (ht.ContainsKey("TrActionCode"))
            {
                TrActionCode = DSConvert.GetString(ht["TrActionCode"]);
            }
            if (ht.ContainsKey("TrImage"))
            {
                TrImage = DSConvert.GetString(ht["TrImage"]);
            }
            if (ht.ContainsKey("TrSound"))
            {
                TrSound = DSConvert.GetString(ht["TrSound"]);
            }
            if (ht.ContainsKey("TrVideo"))
            {
                TrVideo = DSConvert.GetString(ht["TrVideo"]);
            }
            if (ht.ContainsKey("TrPhoticFrequency"))
            {
                TrPhoticFrequency = DSConvert.ToDouble(ht["TrPhoticFrequency"], 0);
            }
        }
        #endregion
    }
}
