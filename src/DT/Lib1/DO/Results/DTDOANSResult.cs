/*
 * Serializes a result made of up to four optional sub-results into an XML string, and releases
 * those sub-results on disposal. ToXML writes the base content first, then each sub-result that is
 * present, in a fixed order: resting, deep breathing, Valsalva, standing. For the last three it
 * also appends five items read from that sub-result's xLFa, xHFa, xHR, xBPSys and xSpO2 fields,
 * under the same section code as the sub-result. Dispose releases every present sub-result before
 * the base.
 */
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.Lib.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils;
using System.Linq.Expressions;

namespace GALRALIX.DT.Lib1.DO.Results
{
    /// <summary>
    /// 自律神經測試結果
    /// </summary>
    public class DTDOANSResult : DTDOBaseResult
    {
        /// <summary>
        /// 深呼吸評測結果
        /// </summary>
        public DTDOANSDeepBreathingResult DeepBreathingResult;
        /// <summary>
        /// 物里瓦氏評測結果
        /// </summary>
        public DTDOANSValsalvaResult ValsalvaResult;
        /// <summary>
        /// 躺立評測結果
        /// </summary>
        public DTDOANSRestingResult RestingResult;
        /// <summary>
        /// 直立評測結果
        /// </summary>
        public DTDOANSStandingResult StandingResult;
        /// <summary>
        /// 初始化類別 DTDOANSResult 的新執行個體。
        /// </summary>
        public DTDOANSResult()
        {
            // The type tag is set in the constructor, so every instance carries it before any
            // serialization happens.
            this.type = DTDOResultType.DTDOANSResult;
        }
        /// <summary>
        /// 轉成XML字串
        /// </summary>
        /// <param name="testCode"></param>
        /// <param name="patientinfo"></param>
        /// <param name="measurementinfo"></param>
        /// <returns></returns>
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder strb = "";

            // An empty or null code falls back to "AB". This code is passed only to the base
            // serialization; each sub-section below uses its own fixed code.
            if (testCode == "" || testCode == null)
                testCode = "AB";

            var data = this;


            if (data != null)
            {
                // The base content goes first, so its items come before all sub-sections in the
                // output.
                strb += base.ToXML(testCode, output_mode);

                // The resting section is written under "ST" with no extra items, unlike the other
                // three sections.
                if (data.RestingResult != null)
                    strb += data.RestingResult.ToXML("ST", output_mode);

                if (data.DeepBreathingResult != null)
                {
                    strb += data.DeepBreathingResult.ToXML("BREATH", output_mode);
                    // AddItem returns the builder with one item added, so its result must be
                    // assigned back to strb. Each numeric field becomes text through concatenation
                    // with "", and the last argument is left empty.
                    strb = DTDOResultXML.AddItem(output_mode, strb, "BREATH", "xLFA", 1, "xLFa Power", step, data.DeepBreathingResult.xLFa + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "BREATH", "xHFA", 1, "xHFa Power", step, data.DeepBreathingResult.xHFa + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "BREATH", "xHR", 1, "xHR", step, data.DeepBreathingResult.xHR + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "BREATH", "xBPSys", 1, "xBPSys", step, data.DeepBreathingResult.xBPSys + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "BREATH", "xSpO2", 1, "xSpO2", step, data.DeepBreathingResult.xSpO2 + "", "");
                }

                if (data.ValsalvaResult != null)
                {
                    // The Valsalva block follows the same pattern as the breathing block, with the
                    // section code "VALSALVA".
                    strb += data.ValsalvaResult.ToXML("VALSALVA", output_mode);
                    strb = DTDOResultXML.AddItem(output_mode, strb, "VALSALVA", "xLFA", 1, "xLFa Power", step, data.ValsalvaResult.xLFa + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "VALSALVA", "xHFA", 1, "xHFa Power", step, data.ValsalvaResult.xHFa + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "VALSALVA", "xHR", 1, "xHR", step, data.ValsalvaResult.xHR + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "VALSALVA", "xBPSys", 1, "xBPSys", step, data.ValsalvaResult.xBPSys + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "VALSALVA", "xSpO2", 1, "xSpO2", step, data.ValsalvaResult.xSpO2 + "", "");
                }

                if (data.StandingResult != null)
                {
                    // The standing block repeats the pattern with "STANDING" and is always the
                    // last section written.
                    strb += data.StandingResult.ToXML("STANDING", output_mode);
                    strb = DTDOResultXML.AddItem(output_mode, strb, "STANDING", "xLFA", 1, "xLFa Power", step, data.StandingResult.xLFa + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "STANDING", "xHFA", 1, "xHFa Power", step, data.StandingResult.xHFa + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "STANDING", "xHR", 1, "xHR", step, data.StandingResult.xHR + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "STANDING", "xBPSys", 1, "xBPSys", step, data.StandingResult.xBPSys + "", "");
                    strb = DTDOResultXML.AddItem(output_mode, strb, "STANDING", "xSpO2", 1, "xSpO2", step, data.StandingResult.xSpO2 + "", "");
                }
            }

            // The builder becomes the returned string. If every sub-result is null, the output
            // holds only the base content.
            return strb;
        }
        /// <summary>
        /// 釋放資源
        /// </summary>
        public override void Dispose()
        {
            // Each child is disposed only if it is present and is then set to null. Calling
            // Dispose a second time therefore skips the children and goes straight to the base.
            if (this.DeepBreathingResult != null)
                this.DeepBreathingResult.Dispose();
            this.DeepBreathingResult = null;
            if (this.ValsalvaResult != null)
                this.ValsalvaResult.Dispose();
            this.ValsalvaResult = null;
            if (this.RestingResult != null)
                this.RestingResult.Dispose();
            this.RestingResult = null;
            if (this.StandingResult != null)
                this.StandingResult.Dispose();
            this.StandingResult = null;

            // The base resources are released last, after all the children.
            base.Dispose();
        }
    }
}
