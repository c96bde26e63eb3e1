/*
 * Defines the result objects that analysis code fills and later serialises: a base with a status,
 * a type tag and a step counter; a large beat-to-beat holder of per-signal sub-results, channel
 * numbers and measured values; a trend result built on that holder; and a metabolic result. Each
 * constructor here overwrites type, so for these classes the tag names the most derived class.
 * ToXML is virtual, so any result can be serialised through a base reference. Dispose cascades
 * from a beat-to-beat result into the sub-results it holds, and the base then resets status.
 */
using System.Collections.Generic;
using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib2.Base;

using GALRALIX.DT.Lib1.DO.Settings;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.Lib.XMLUtils;
using GALRALIX.Lib.LocalizeIt;
using System.Collections;

namespace GALRALIX.DT.Lib1.DO.Results
{
    /// <summary>
    /// Root of the result hierarchy; all fields are public and are set directly by the code that
    /// produces a result.
    /// </summary>
    public class DTDOBaseResult
    {
        public int status = 0;
        /// <summary>
        /// This is set by the initializer and again in the constructor; base constructors run
        /// first, so a derived constructor's assignment is the one that remains, e.g. a
        /// DTDOMetabolicResult ends with DTDOResultType.DTDOMetabolicResult.
        /// </summary>
        public DTDOResultType type = DTDOResultType.DTDOBaseResult;
        public DTDOBaseResult()
        {
            type = DTDOResultType.DTDOBaseResult;
        }
        public int step = 0;
        /// <summary>
        /// Base serialisation yields an empty string; testCode, output_mode and the optional
        /// patient and measurement info are ignored at this level.
        /// </summary>
        public virtual string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo=null, DTMeasurementInfo measurementinfo=null)
        {
            return "";
        }

        /// <summary>
        /// Resets status to 0 only; type and step keep their values, and the beat-to-beat override
        /// calls this last after releasing its own references.
        /// </summary>
        public virtual void Dispose()
        {
            status = 0;
        }
    }

    /// <summary>
    /// Aggregates per-signal sub-results (three PWV-type, four PVR, three ECG and three QRS, one
    /// Doppler wave, one HRV-plus) together with channel numbers, measured values, event data and
    /// up to four nested result objects.
    /// </summary>
    public class DTDOBeatToBeatResultBase : DTDOBaseResult
    {
        public DTDOPWVResult PPGResult = null;
        public DTDOPWVResult PPG2Result = null;
        public DTDOPWVResult PPG3Result = null;
        public DTDOPVRResult PVRResult = null;
        public DTDOPVRResult PVR2Result = null;
        public DTDOPVRResult PVR3Result = null;
        public DTDOPVRResult PVR4Result = null;
        public DTDODopplerWaveResult DopplerWaveResult = null;
        public DTDOQRSResult QRSResult = null;
        public DTDOECGResult ECGResult = null;
        public DTDOQRSResult QRS2Result = null;
        public DTDOECGResult ECG2Result = null;
        public DTDOQRSResult QRS3Result = null;
        public DTDOECGResult ECG3Result = null;
        public DTDOHRVPlusResultBase HRVPlusResult = null;

        /// <summary>
        /// Channel (ch) and p fields start at -1 and value (v) fields at 0, so a -1 still present
        /// means nothing has been assigned since construction.
        /// </summary>
        public int chPL = -1;
        public int chPL2 = -1;
        public int chPL3 = -1;
        public int chPLSpO2 = -1;
        public int chPL2SpO2 = -1;
        public int chPL3SpO2 = -1;
        public int chPVR = -1;
        public int chPVR2 = -1;
        public int chPVR3 = -1;
        public int chPVR4 = -1;
        public int chECG = -1;
        public int chECG2 = -1;
        public int chECG3 = -1;
        public int chBPSys = -1;
        public int chBPDia = -1;
        public int pBPCuff = -1;
        public int chBPCuff = -1;
        public double vBPCuff = 0;
        public int chBP2Sys = -1;
        public int chBP2Dia = -1;
        public int pBP2Cuff = -1;
        public int chBP2Cuff = -1;
        public double vBP2Cuff = 0;

        public int chBP3Sys = -1;
        public int chBP3Dia = -1;
        public int pBP3Cuff = -1;
        public int chBP3Cuff = -1;
        public double vBP3Cuff = 0;

        public int chBP4Sys = -1;
        public int chBP4Dia = -1;
        public int pBP4Cuff = -1;
        public int chBP4Cuff = -1;
        public double vBP4Cuff = 0;

        public int chDopplerWave = -1;
        public int chDopplerData = -1;
        public int pDopplerVs = -1;
        public int chDopplerVs = -1;
        public int pDopplerVm = -1;
        public int chDopplerVm = -1;
        public int pDopplerVd = -1;
        public int chDopplerVd = -1;

        public double vDopplerVs = 0;
        public double vDopplerVm = 0;
        public double vDopplerVd = 0;

        public int pHeartRate = -1;
        public int chHeartRate = -1;
        public int pRR = -1;
        public int chRR = -1;
        public int pRespiration = -1;
        public int chRespiration = -1;
        public int pRPM = -1;
        public int chRPM = -1;
        public int pSpeed = -1;
        public int chSpeed = -1;
        public int pPower = -1;
        public int chPower = -1;
        public int pForce = -1;
        public int chForce = -1;
        public int pTemperature = -1;
        public int chTemperature = -1;
        public int pAltitude = -1;
        public int chAltitude = -1;
        public int pLatitude = -1;
        public int chLatitude = -1;
        public int pLongitude = -1;
        public int chLongitude = -1;
        public int pAcceleration = -1;
        public int chAcceleration = -1;

        /// <summary>
        /// Created with the object and set to null by Dispose, so it must not be used after
        /// disposal.
        /// </summary>
        public DSHashtable Results = new DSHashtable();

        public double vPLBPSysMeasure = 0;
        public double vPLBPDiaMeasure = 0;
        public double vPLBPSysCalculate = 0;
        public double vPLBPDiaCalculate = 0;
        public double vPLBPSysCalculate1 = 0;
        public double vPLBPDiaCalculate1 = 0;
        public double vPLBPSysCorrecred = 0;
        public double vPLBPDiaCorrecred = 0;

        public double vPL2BPSysMeasure = 0;
        public double vPL2BPDiaMeasure = 0;
        public double vPL2BPSysCalculate = 0;
        public double vPL2BPDiaCalculate = 0;
        public double vPL2BPSysCalculate1 = 0;
        public double vPL2BPDiaCalculate1 = 0;
        public double vPL2BPSysCorrecred = 0;
        public double vPL2BPDiaCorrecred = 0;

        public double vPL3BPSysMeasure = 0;
        public double vPL3BPDiaMeasure = 0;
        public double vPL3BPSysCalculate = 0;
        public double vPL3BPDiaCalculate = 0;
        public double vPL3BPSysCalculate1 = 0;
        public double vPL3BPDiaCalculate1 = 0;
        public double vPL3BPSysCorrecred = 0;
        public double vPL3BPDiaCorrecred = 0;

        public double vPL4BPSysMeasure = 0;
        public double vPL4BPDiaMeasure = 0;

        public double vPLSpO2 = 0;
        /// <summary>
        /// Unlike the other p fields, these three start at 0 rather than -1.
        /// </summary>
        public int pPLSpO2 = 0;
        public double vPL2SpO2 = 0;
        public int pPL2SpO2 = 0;
        public double vPL3SpO2 = 0;
        public int pPL3SpO2 = 0;

        public double ftPulseTransitTime = 0;
        public double ftPWV = 0;

        public double baPulseTransitTime = 0;
        public double baPWV = 0;

        public double ftBPSysCalculate = 0;
        public double ftBPDiaCalculate = 0;

        public double ftBPSysCalculate1 = 0;
        public double ftBPDiaCalculate1 = 0;

        public double vHeartRate = 0;
        public int vRR = 0;
        public double vRespiration = 0;
        public double vRPM = 0;
        public double vSpeed = 0;
        public double vPower = 0;
        public double vForce = 0;
        public double vTemperature = 0;
        public double vAltitude = 0;
        /// <summary>
        /// Latitude and longitude are held as long, unlike the other values, which are double.
        /// </summary>
        public long vLatitude = 0;
        public long vLongitude = 0;
        public double vAcceleration = 0;

        public int eventType = 0;
        public int eventType1 = 0;
        public object eventObject = null;

        public DTDOBaseResult ResultObject = null;
        public DTDOBaseResult ResultObject2 = null;
        public DTDOBaseResult ResultObject3 = null;
        public DTDOBaseResult ResultObject4 = null;

        public DTDOHRVActivityStep stepObj = null;
        public double StartTime = 0;
        public double PTime = 0;

        /// <summary>
        /// The constructor does not create this list, so it is null until a producer assigns one;
        /// Dispose drops the reference without disposing the entries.
        /// </summary>
        public IList<DTDOBeatToBeatResultBase> ResultCurve;

        public double rrCurrentSec = 0;
  
        public DTDOBeatToBeatResultBase()
        {
            type = DTDOResultType.DTDOBeatToBeatResultBase;
        }

        /// <summary>
        /// Returns an empty DSStringBuilder through its conversion to string, so the trend subclass
        /// inherits empty output from this level.
        /// </summary>
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo=null, DTMeasurementInfo measurementinfo=null)
        {
            DSStringBuilder str = "";
            return str;
        }

        /// <summary>
        /// Each sub-result is disposed when present and then cleared. The null assignment after
        /// each if is a separate statement, so it runs whether or not the field was set. QRS
        /// results are only cleared, and stepObj only has its stepObjs cut, so those objects
        /// themselves are not disposed here. base.Dispose runs last to reset status.
        /// </summary>
        public override void Dispose()
        {
            if (PPGResult != null) PPGResult.Dispose(); PPGResult = null;
            if (PPG2Result != null) PPG2Result.Dispose(); PPG2Result = null;
            if (PPG3Result != null) PPG3Result.Dispose(); PPG3Result = null;
                             
            if (PVRResult != null) PVRResult.Dispose(); PVRResult = null;
            if (PVR2Result != null) PVR2Result.Dispose(); PVR2Result = null;
            if (PVR3Result != null) PVR3Result.Dispose(); PVR3Result = null;
            if (PVR4Result != null) PVR4Result.Dispose(); PVR4Result = null;
            
                             
            if (DopplerWaveResult != null) DopplerWaveResult.Dispose();
            DopplerWaveResult = null;
            QRSResult = null;
            if (ECGResult != null) ECGResult.Dispose(); ECGResult = null;

            QRS2Result = null;
            if (ECG2Result != null) ECG2Result.Dispose(); ECG2Result = null;
            QRS3Result = null;
            if (ECG3Result != null) ECG3Result.Dispose(); ECG3Result = null;
            if (HRVPlusResult != null) HRVPlusResult.Dispose(); HRVPlusResult = null;
            if (ResultObject != null) ResultObject.Dispose(); ResultObject = null;
            if (ResultObject2 != null) ResultObject2.Dispose(); ResultObject2 = null;
            if (ResultObject3 != null) ResultObject3.Dispose(); ResultObject3 = null;
            if (ResultObject4 != null) ResultObject4.Dispose(); ResultObject4 = null;
            if (stepObj != null) stepObj.stepObjs = null; stepObj = null;
            ResultCurve = null;
            Results = null;
            base.Dispose();
        }
    }

    /// <summary>
    /// Trend result that adds an id, a size, a list of per-step results and a test procedure
    /// reference to the beat-to-beat fields.
    /// </summary>
    public class DTDOBeatToBeatTrendResult : DTDOBeatToBeatResultBase
    {
        public int id = 0;
        public int size = 0;
        public IList<DTDOBeatToBeatResultBase> stepsResult;
        public DTDBTestProcedure TestProcedure = null;

        public DTDOBeatToBeatTrendResult()
        {
            type = DTDOResultType.DTDOBeatToBeatTrendResult;
        }

        /// <summary>
        /// An empty or null testCode becomes BEATTOBEATTREND before it is passed down. res is this,
        /// so it is never null. The base call receives testCode and output_mode but not the patient
        /// or measurement info, and because the base returns an empty builder, the output is an
        /// empty string.
        /// </summary>
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder str = "";
            DTDOBeatToBeatTrendResult res = this;
            if (testCode == "" || testCode == null) testCode = "BEATTOBEATTREND";
            if (res != null)
            {
                str += base.ToXML(testCode, output_mode);
            }
            return str;
        }

        /// <summary>
        /// Drops the step list and the procedure without disposing them, then lets the base release
        /// the shared sub-results and reset status.
        /// </summary>
        public override void Dispose()
        {
            stepsResult = null;
            TestProcedure = null;
            base.Dispose();
        }
    }

    /// <summary>
    /// Holds body metrics (BMI, ideal and real body weight, BMR, TDEE) as plain doubles that are
    /// not calculated here; Dispose is the base one, which only resets status.
    /// </summary>
    public class DTDOMetabolicResult : DTDOBaseResult
    {
        public DTDOMetabolicResult()
        {
            type = DTDOResultType.DTDOMetabolicResult;
        }
        public double BMI = 0;
        public double IdealBodyWeight = 0;
        public double BMR = 0;
        public double TDEE = 0;
        public double RealBodyWeight = 0;

        /// <summary>
        /// Returns an empty string; none of the metric fields are written out.
        /// </summary>
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder str = "";
            return str;
        }
    }
}
