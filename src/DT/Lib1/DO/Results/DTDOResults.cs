/*
 * Holds the result objects for several kinds of measurement: bioimpedance, pulse wave, arterial
 * vascular, Doppler, autonomic tests, physical activity, HRV activity steps and neuro reaction.
 * They are mostly public-field containers built on shared base result classes. Each constructor
 * sets the inherited `type` tag to its own DTDOResultType value, so code holding a base reference
 * can tell which concrete result it has. Most ToXML overrides put in a default test code when
 * given null or empty, append the base class's XML, and then pass the builder to a DTDOResultXML
 * helper whose return value replaces it. Dispose overrides drop references to arrays, tables and
 * child results, disposing some owned child results first, and then chain to the base Dispose.
 */
using System;
using System.Linq;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Results
{
    /// <summary>
    /// Per-measurement bioimpedance values, also used as the element type of its own ResultCurve,
    /// so one instance can carry a list of sub-results of the same shape.
    /// </summary>
    public class DTDOBioImpedanceResultBase : DTDOBaseResult
    {
        /// <summary>
        /// These two start at 1 and 100 instead of the field default of 0; they keep those values
        /// until assigned.
        /// </summary>
        public double ElectrodeDistance = 1;
        public double SamplingFrequency = 100;

        public double Resistance;
        public double Reactance;
		public double Impedance;
		public double PhaseAngle;
		public double Conductance;
		public double Conductivity;
		public double Current;
		public double Voltage;
		public double Frequency;
		public double Diffusion;
		public double Polarisation;
		public double Time;
		public int Segment;
		public int SegmentMode;
		public int TestType;
		public double StartTime;
		public double PTime;
		public double rrCurrentSec;
		/// <summary>
		/// Null until assigned; Dispose only drops this reference and does not dispose the listed
		/// sub-results.
		/// </summary>
		public DSArrayList<DTDOBioImpedanceResultBase> ResultCurve;

		public DTDOBioImpedanceResultBase()
        {
            // C# runs this constructor before any derived constructor body, so derived classes
            // overwrite this tag; the last assignment in the chain decides the reported type.
            type = DTDOResultType.DTDOBioImpedanceResultBase;
        }
		public override void Dispose()
		{
			ResultCurve = null;
			base.Dispose();
		}
    }

	/// <summary>
	/// Adds subject data, an options string, two keyed tables of sub-results and many computed
	/// score fields to the bioimpedance base; the score fields are filled by code outside this
	/// class.
	/// </summary>
	public class DTDOBioImpedanceResult : DTDOBioImpedanceResultBase
	{
		public double height;
		public double weight;
		public int age;
		public int sex;

		public string collectoptions;

		/// <summary>
		/// CurrentVoltages holds base-type entries while PathwayFrequencies holds full results, so
		/// each pathway entry can itself carry its own tables and scores.
		/// </summary>
		public DSHashtable<DTDOBioImpedanceResultBase> CurrentVoltages;
		public DSHashtable<DTDOBioImpedanceResult> PathwayFrequencies;
		/// <summary>
		/// The explicit zero initialisers equal the default for double fields; every score stays 0
		/// until a calculation assigns it, so a written 0 does not by itself show that a value was
		/// computed.
		/// </summary>
		public double SCAHandsBEC = 0;
		public double SCAHandsdBEC = 0;
		public double SCAHandsAsymmetry = 0;
		public double SCAFeetBEC = 0;
		public double SCAFeetdBEC = 0;
		public double SCAFeetAsymmetry = 0;
		public double SCA_dBEC = 0;
		public double SCA_BEC = 0;
		public double SCA_Asymmetry = 0;
		public double SCA_ANS = 0;
		public double SSRHands = 0;
		public double SSRHandsAsymmetry = 0;
		public double SSRFeet = 0;
		public double SSRFeetAsymmetry = 0;
		public double SSR = 0;
		public double QSARTHandsLeft = 0;
		public double QSARTHandsLeft_Latency = 0;
		public double QSARTHandsLeft_Baseline = 0;
		public double QSARTHandsLeft_Start = 0;
		public double QSARTHandsLeft_End = 0;
		public double QSARTHandsLeft_Avarage = 0;
		public double QSARTHandsRight = 0;
		public double QSARTHandsRight_Latency = 0;
		public double QSARTHandsRight_Baseline = 0;
		public double QSARTHandsRight_Start = 0;
		public double QSARTHandsRight_End = 0;
		public double QSARTHandsRight_Avarage = 0;
		public double QSARTHands = 0;
		public double QSARTHandsAsymmetry = 0;
		public double QSARTFeetLeft = 0;
		public double QSARTFeetLeft_Latency = 0;
		public double QSARTFeetLeft_Baseline = 0;
		public double QSARTFeetLeft_Start = 0;
		public double QSARTFeetLeft_End = 0;
		public double QSARTFeetLeft_Avarage = 0;
		public double QSARTFeetRight = 0;
		public double QSARTFeetRight_Latency = 0;
		public double QSARTFeetRight_Baseline = 0;
		public double QSARTFeetRight_Start = 0;
		public double QSARTFeetRight_End = 0;
		public double QSARTFeetRight_Avarage = 0;
		public double QSARTFeet = 0;
		public double QSARTFeetAsymmetry = 0;
		public double QSART = 0;
		public double EISAConductivity = 0;
		public double EISADiffusion = 0;
		public double EISCConductivity = 0;
		public double EISCDiffusion = 0;
		public double EISDispersion = 0;
		
		public double EIS50KReactance = 0;
		public double EIS50KResistance = 0;
		public double EIS50KPhaseAngle = 0;
		public double EISPolarization = 0;
		public double EISTotalScore = 0;

		public double ECW;
		public double ICW;
		public double BCM;
		public double ECM;
		public double FFM;
		public double FM;

		public double TBW; // total body water
		public double BSA; // body surface area
		public double BMI;
		public double IdealBodyWeight;
		public double BMR;//base metabolic rate
		public double TDEE;// total daily energy expenditure
		public double RealBodyWeight;
		public double FFMI;
		public double FMI;
		public double PA50 = 0;
		public double R50 = 0;
		public double Xc50 = 0;
		public double Z50 = 0;
		public double PA5 = 0;
		public double R5 = 0;
		public double Xc5 = 0;
		public double Z5 = 0;
		public double PA100 = 0;
		public double R100 = 0;
		public double Xc100 = 0;
		public double Z100 = 0;

		public DTDOBioImpedanceResult() 
		{
            type = DTDOResultType.DTDOBioImpedanceResult;
		}

		/// <summary>
		/// Defaults the test code to "BioImpedance" when it is null or empty. It writes the base
		/// XML first and then lets ToXMLBioImpedanceResult extend it, passing patient and
		/// measurement info only to that helper.
		/// </summary>
		public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
		{
			// The string literal is converted to the builder type, so building starts from an
			// empty builder.
			DSStringBuilder result = "";
			if (testCode == "" || testCode == null)
				testCode = "BioImpedance";
			DTDOBioImpedanceResult tmpResult = this;
			if (tmpResult != null)
			{
				// The base part is written without patient or measurement info, so it uses that
				// method's defaults for both.
				result += base.ToXML(testCode, output_mode);
				// The helper's return value replaces the builder, so the base XML appended above
				// survives only if the helper carries forward the builder it receives.
				result = DTDOResultXML.ToXMLBioImpedanceResult(testCode, output_mode, tmpResult, this.step, result, patientinfo, measurementinfo);
			}

			return result;
		}
        public override void Dispose()
        {
			// Both tables are released without disposing their entries; base Dispose then clears
			// ResultCurve.
			CurrentVoltages = null;
			PathwayFrequencies = null;
			base.Dispose();
        }
    }

	/// <summary>
	/// Pulse wave result with a per-instance 1000-sample PPG buffer, timing points with paired
	/// values, derived indices and hemodynamic values, and a child result array.
	/// </summary>
	public class DTDOPWVResult : DTDOBaseResult
	{
		/// <summary>
		/// The array length is fixed at 1000 whatever the number of valid samples; ppgSize is a
		/// separate field, and nothing in this class keeps the two in step.
		/// </summary>
		public double[] PPG = new double[1000];
		public double bpSys { get; set; } // in ios use carefully!!!!!!!!
		public int pu;
		public int X;
		public int rrnb;
		public int time;
		public int puMin;
		public int puMax;
		/// <summary>
		/// XStep and VStep start at 1, not 0, so they are non-zero before any assignment.
		/// </summary>
		public double XStep = 1;
		public double VStep = 1;
		public int ST; // start time
		public int ST1; // start time 1
		public int PT; // pointer to top
		public int TT; // topT to 0 
		public int TT1; // pointer to 0
		public int CT; // start time 
		public int DT;
		public int aT;
		public int bT;
		public int cT;
		public int dT;
		public int eT;
		public double SV; // value on StartBase
		public double SV1; // value on StartBase(1)
		public double PV; // Top Value
		public double TV; // value when point is on TopT
		public double TV1; // value when point is on TopT(1)
		public double CV; // C2 value
		public double DV; // Duration-Sloap value
		public double aV;
		public double bV;
		public double cV;
		public double dV;
		public double eV;

		public double height;
		public double weight;
		public int age;
		public int sex;
		public int PH;
		public double b_a;
		public double c_a;
		public double d_a;
		public double e_a;
		public double bcde_a;
		public double RI;
		public double SI;
		public double AI;
		public double SPTI;
		public double DPTI;
		public double C1;
		public double C2;

		public int APGType;
		public double EEI;
		public double DEI;
		public double DDI;

		public double bpSys1;
		public double bpDia;
		public double SpO2;

		public int ppgSize;

		public double bpCASP;
		public double PulseTransitTime;
		public double PWV;

		public double EF;
		public double Etc;
		public double SDPWV;
		public double SVolume;
		public double PP;
		public double SVI;
		public double Q;
		public double CI;
		public double BSA;
		public double PPV;
		public double SPV;
		public double SVR;
		public double MAP;
		public double BV;

		public double SBPmax;
		public double SBPmin;

		public double PPmax;
		public double PPmin;

		/// <summary>
		/// Child results share this type, so each element can hold its own PPG buffer and curve;
		/// Dispose only drops the array reference.
		/// </summary>
		public DTDOPWVResult[] ResultCurve;

		//for internal use in IOS
		public long rrNext;
		public long rrPrev;
		public long rrCurrent;
		public long rrCurrent1;

		public DTDOPWVResult()
		{
			type = DTDOResultType.DTDOPWVResult;
		}

		/// <summary>
		/// Defaults the test code to "PTG". Unlike most overrides here it does not call base.ToXML,
		/// so the output is only what ToXMLPWVResult builds from an empty builder, and patientinfo
		/// and measurementinfo are ignored.
		/// </summary>
		public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder result = "";
			DTDOPWVResult tmpResult = this;

			if (testCode == "" || testCode == null)
				testCode = "PTG";
			if (tmpResult != null)
				result = DTDOResultXML.ToXMLPWVResult(testCode, output_mode, tmpResult, this.step, result);

			return result;
		}

        public override void Dispose()
        {
			// Releasing the 1000-element buffer and the child array lets them be collected once
			// nothing else refers to them.
			PPG = null;
			ResultCurve = null;
			base.Dispose();
		}
    }

	/// <summary>
	/// Reuses every PWV field, ToXML and Dispose unchanged; only the type tag differs, so its XML
	/// test code also defaults to "PTG".
	/// </summary>
	public class DTDOPVRResult : DTDOPWVResult
	{
		/// <summary>
		/// The PWV constructor runs first and sets DTDOPWVResult; this line replaces it with the
		/// PVR tag.
		/// </summary>
		public DTDOPVRResult()
		{
			type = DTDOResultType.DTDOPVRResult;
		}
	}

	/// <summary>
	/// Arterial vascular result built from eight beat-to-beat sub-results, one per test phase, plus
	/// a start time and duration-like integers for each phase.
	/// </summary>
	public class DTDOArterialVascularResult : DTDOBeatToBeatResultBase
	{
		public DTDOBeatToBeatResultBase RestingLeft;
		public DTDOBeatToBeatResultBase RestingRight;
		public DTDOBeatToBeatResultBase Standing;
		public DTDOBeatToBeatResultBase Respiratory;
		public DTDOBeatToBeatResultBase PAT_Baseline;
		public DTDOBeatToBeatResultBase PAT_Reaction;
		public DTDOBeatToBeatResultBase Exercise;
		public DTDOBeatToBeatResultBase Exercise_Reaction;

		public double PAT;
		public double CRR;

		public int RestingLeft_StartTime;
		public int RestingLeft_PTime;
		public int RestingRight_StartTime;
		public int RestingRight_PTime;
		public int Standing_StartTime;
		public int Standing_PTime;
		public int Respiratory_StartTime;
		public int Respiratory_PTime;
		public int PAT_StartTime;
		public int PAT_PTime1;
		public int PAT_PTime2;
		/// <summary>
		/// Only these phase timings have non-zero defaults (180, 30, 180, 15, 180); every other
		/// start and P time begins at 0. This code does not fix their unit.
		/// </summary>
		public int PAT_PTime3 = 180;
		public int Exercise_StartTime;
		public int Exercise_PreparationTime = 30;
		public int Exercise_PTime = 180;
		public int Exercise_Reaction_StartTime;
		public int Exercise_Reaction_PreparationTime = 15;
		public int Exercise_Reaction_PTime = 180;

		public DTDOArterialVascularResult()
		{
			type = DTDOResultType.DTDOArterialVascularResult;
		}

		/// <summary>
		/// Defaults the test code to "ArterialVascular", then appends the base XML and hands the
		/// builder, with patient and measurement info, to ToXMLArterialVascularResult, whose return
		/// value replaces it.
		/// </summary>
		public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder result = "";
			if (testCode == "" || testCode == null)
				testCode = "ArterialVascular";
			DTDOArterialVascularResult tmpResult = this;
			if (tmpResult != null)
			{
				result += base.ToXML(testCode, output_mode);
				result = DTDOResultXML.ToXMLArterialVascularResult(testCode, output_mode, tmpResult, this.step, result, patientinfo, measurementinfo);
			}
			return result;
		}
        /// <summary>
        /// Each phase result is disposed and then nulled, and null checks let a partly filled
        /// result be disposed. Any phase object also referenced elsewhere is disposed here too, so
        /// this result must own the objects assigned to its phases.
        /// </summary>
        public override void Dispose()
        {
			if (RestingLeft != null)
				RestingLeft.Dispose();
			RestingLeft = null;
			if (RestingRight != null)
				RestingRight.Dispose();
			RestingRight = null;
			if (Standing != null)
				Standing.Dispose();
			Standing = null;
			if (Respiratory != null)
				Respiratory.Dispose();
			Respiratory = null;
			if (PAT_Baseline != null)
				PAT_Baseline.Dispose();
			PAT_Baseline = null;
			if (PAT_Reaction != null)
				PAT_Reaction.Dispose();
			PAT_Reaction = null;
			if (Exercise != null)
				Exercise.Dispose();
			Exercise = null;
			if (Exercise_Reaction != null)
				Exercise_Reaction.Dispose();
			Exercise_Reaction = null;
			base.Dispose();
        }
    }

    /// <summary>
    /// Doppler waveform result shaped like the PWV result, with an extra notch point (KT, KV), a
    /// 1000-sample wave buffer, a two-dimensional data array and named waveform indices.
    /// </summary>
    public class DTDODopplerWaveResult : DTDOBaseResult
    {
        public double[] DopplerWave = new double[1000];
        public double PulseTransitTime;
        public double bpSys, bpDia;
        /// <summary>
        /// Not allocated here, so it is null until a caller assigns it, unlike the preallocated
        /// DopplerWave.
        /// </summary>
        public double[,] DopplerData;
        public int DopplerWaveSize;
        public int pu;
        public int X;
        public int rrnb;
        public int time;
        public double XStep = 1;
        public double VStep = 1;
        public int ST;	// start time
        public int ST1;  // start time 1
        public int PT;	// pointer to top
        public int TT;	// topT to 0 
        public int KT;  //notch
        public int CT;  // start time 
        public int DT;
        public int aT;
        public int bT;
        public int cT;
        public int dT;
        public int eT;
        public double SV;	// value on StartBase
        public double SV1;	// value on StartBase(1)
        public double PV;	// Top Value
        public double TV;	// value when point is on TopT
        public double KV;  //notch value
        public double CV;	// C2 value
        public double DV;	// Duration-Sloap value
        public double aV;
        public double bV;
        public double cV;
        public double dV;
        public double eV;

        public int Tp;   //TransitionTime Systolic
        public double Vp; //SystolicMaximumFrequency
        public int Td; //TransitionTime Diastolic
        public double Vd; //DiastolicMaximumFrequency
        public double Vm; //PhasicMeanSystolicFrequency
        public int Ti; //TransitionTime Modulation
        public double Vi; //MaximumFrequencyModulation
        public int Tss; //SystolicPlateauTime
        public double Vss; //SystolicPlateauMaximumFrequency
        public int Tdd; //DiastolicPlateauTime
        public double Vdd; //DiastoliccPlateauMaximumFrequency
        public double PI; //PulsatilityIndex
        public double SD;//SystolicDiastolicRatio
        public double RI;//ResistanceIndex

        public DTDODopplerWaveResult[] ResultCurve;

        //for internal use in IOS
        public long rrNext;
        public long rrPrev;
        public long rrCurrent;
        public long rrCurrent1;

        public double height;
        public double weight;
        public int age;
        public int sex;

        public DTDODopplerWaveResult()
        {
            type = DTDOResultType.DTDODopplerWaveResult;
        }

        /// <summary>
        /// Passes the test code through unchanged with no default and uses no DTDOResultXML helper,
        /// so this override adds none of the fields declared in this class to the output.
        /// </summary>
        public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";
            if (this != null)
            {
                result += (DSStringBuilder)base.ToXML(testCode, output_mode);
            }
            return result;
        }
        public override void Dispose()
        {
            // All three references are dropped without clearing contents; base Dispose runs last.
            DopplerWave = null;
            DopplerData = null;
			ResultCurve = null;
			base.Dispose();
		}
    }

	/// <summary>
	/// Doppler trend result with one added resting sub-result.
	/// </summary>
	public class DTDODopplerResult : DTDOBeatToBeatTrendResult
	{
		public DTDOBeatToBeatResultBase Resting;
		public DTDODopplerResult()
		{
			type = DTDOResultType.DTDODopplerResult;
		}

		/// <summary>
		/// Defaults the test code to "Doppler" and returns only the base XML; the Resting
		/// sub-result is not written by this override.
		/// </summary>
		public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder result = "";
			if (testCode == "" || testCode == null)
				testCode = "Doppler";
			if (this != null)
			{
				result += (DSStringBuilder)base.ToXML(testCode, output_mode);
			}
			return result;
		}

		public override void Dispose()
		{
			// Resting is disposed before the base cleanup so the sub-result is released even
			// though it is not part of the base class.
			if (Resting != null)
				Resting.Dispose();
			Resting = null;
			base.Dispose();
		}
	}

	/// <summary>
	/// Resting autonomic result that adds only procedure_mode to the HRV base; its XML defaults to
	/// test code "ST".
	/// </summary>
	public class DTDOANSRestingResult : DTDOHRVPlusResultBase
	{

		public int procedure_mode;
		public DTDOANSRestingResult()
		{
			type = DTDOResultType.DTDOANSRestingResult;
		}


		/// <summary>
		/// procedure_mode is not written here; the output is only the base XML under the chosen
		/// code.
		/// </summary>
		public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder result = "";
			if (testCode == "" || testCode == null)
				testCode = "ST";
			if (this != null)
			{
				result += (DSStringBuilder)base.ToXML(testCode, output_mode);
			}
			return result;
		}
	}

    /// <summary>
    /// Deep breathing result that adds an E/I ratio and several x-prefixed values to the HRV base.
    /// </summary>
    public class DTDOANSDeepBreathingResult : DTDOHRVPlusResultBase
    {
		public Double RatioEI;
		public double xLFa;
		public double xHFa;
		public double xHR;
		public double xBPSys;
		public double xSpO2;

		public int procedure_mode;
		public DTDOANSDeepBreathingResult()
        {
            type = DTDOResultType.DTDOANSDeepBreathingResult;
        }

		/// <summary>
		/// Defaults the test code to "BREATH", appends the base XML and then one extra item for the
		/// ratio; the x-prefixed fields and procedure_mode are not written.
		/// </summary>
		public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder result = "";
			if (testCode == "" || testCode == null)
				testCode = "BREATH";
			DTDOANSDeepBreathingResult tmpResult = this;
			if (tmpResult != null)
			{
				result += (DSStringBuilder)base.ToXML(testCode, output_mode);
				// double.ToString() with no format uses the current thread culture, so the decimal
				// separator in the written ratio can vary between machines, for example "1.25" or
				// "1,25".
				result = DTDOResultXML.AddItem(output_mode, result, testCode, "EIRATIO", 1, "E/I Ratio", this.step, tmpResult.RatioEI.ToString(), "");
			}
			return result;
		}
	}

	/// <summary>
	/// Valsalva result with the same layout as the deep breathing result, but holding a Valsalva
	/// ratio.
	/// </summary>
	public class DTDOANSValsalvaResult : DTDOHRVPlusResultBase 
    {
		public Double ValsalvaRatio;
		public double xLFa;
		public double xHFa;
		public double xHR;
		public double xBPSys;
		public double xSpO2;

		public int procedure_mode;
		public DTDOANSValsalvaResult()
        {
            type = DTDOResultType.DTDOANSValsalvaResult;
        }

		public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder result = "";
			if (testCode == "" || testCode == null)
				testCode = "VALSALVA";
			DTDOANSValsalvaResult tmpResult = this;
			if (tmpResult != null)
			{
				result += (DSStringBuilder)base.ToXML(testCode, output_mode);
				// The item code "RATIO" and index 1 sit alongside the base output; as above, the
				// value is formatted with the current culture.
				result = DTDOResultXML.AddItem(output_mode, result, testCode, "RATIO", 1, "Valsalva Ratio", this.step, tmpResult.ValsalvaRatio.ToString(), "");
			}
			return result;
		}
	}

	/// <summary>
	/// Standing result with a 30:15 ratio and two stage sub-results. This class adds no Dispose
	/// override, so Stage1 and Stage2 are not disposed or cleared by it.
	/// </summary>
	public class DTDOANSStandingResult : DTDOHRVPlusResultBase
	{
		public double Ratio3015;
		public double xLFa;
		public double xHFa;
		public double xHR;
		public double xBPSys;
		public double xSpO2;

		public int procedure_mode;

		public DTDOHRVPlusResultBase Stage1;
		public DTDOHRVPlusResultBase Stage2;

		public DTDOANSStandingResult()
		{
			type = DTDOResultType.DTDOANSStandingResult;
		}

		public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder result = "";
			if (testCode == "" || testCode == null)
				testCode = "STANDING";
			DTDOANSStandingResult tmpResult = this;
			if (tmpResult != null)
			{
				result += (DSStringBuilder)base.ToXML(testCode, output_mode); 
				// Only Ratio3015 is added after the base XML; Stage1, Stage2 and the x-prefixed
				// fields are not written by this override.
				result = DTDOResultXML.AddItem(output_mode, result, testCode, "3015RATIO", 1, "30:15 Ratio", this.step, tmpResult.Ratio3015.ToString(), "");
			}
			return result;
		}
	}

	//Physical Activity
	public class DTDOPhysicalActivityResult : DTDOHRVResultBase1
    {
		//Variable for calculation
		public Double height, weight;
		public Int32 traininglevel;
		/// <summary>
		/// Inputs and outputs of the physical activity calculation; every value starts at 0 and
		/// every array at null until the calculation fills them.
		/// </summary>
		public Double EPOC_Max, EPOC_Level, EPOC_Level_Coeff, EPOC_Last;
		public Double Training_Slow, Training_Fast, Training_VO2Max, Training_Recovery;
		public Double Energy_Total, Energy_Level, Energy_Level_Coeff, Energy_Min, Energy_Max, Energy_Average, Energy_Fats, Energy_Carbohydrates;
		public Double Energy_Intake, Energy_Exercise, Energy_DailyActivity;
		public Double Activity_Stress, Activity_Recovery, Activity_Physical, Activity_PhysicalLight;
		public Double VO2Max, VO2Max_0_30, VO2Max_30_50, VO2Max_50_75, VO2Max_75_100, VO2Max_40_50, VO2Max_50_62, VO2Max_63_75, VO2Max_75_87, VO2Max_88_100;
		public Double VO2Max_Min, VO2Max_Max, VO2Max_Average, VO2Max_Max_15min, VO2Max_Max_60min, MET_Max, Distance, SpeedMin, SpeedAvg, SpeedMax, AltitudeMin, AltitudeMax;
		public Double HRmax, HRrest, HRR;
		public Int32 VO2Max_Max_15min_time, VO2Max_Max_60min_time;
		/// <summary>
		/// Series arrays are null until assigned; Dispose drops every one of them before the base
		/// cleanup.
		/// </summary>
		public int[] data_training, data_activity;
		public Double[] data_hr,data_vo2max,data_energy, data_weight,data_epoc;
		public Double[] data_sdnn, data_vlf, data_lf, data_hf, data_tp, data_rmsSD;


		public DTDOPhysicalActivityResult()
        {
            type = DTDOResultType.DTDOPhysicalActivityResult;
        }

        /// <summary>
        /// Defaults the test code to "PACTIVITY". For that code the base part is written under "ST"
        /// and the helper under "PACTIVITY"; for example, a null code yields base items tagged "ST"
        /// followed by activity items tagged "PACTIVITY", while any other code is used for both
        /// parts.
        /// </summary>
        public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";
			DTDOPhysicalActivityResult tmpResult = this;
			if (testCode == "" || testCode == null)
				testCode = "PACTIVITY";
			if (tmpResult != null)
			{
				if (testCode== "PACTIVITY") 
					result += (DSStringBuilder)base.ToXML("ST", output_mode);
				else
					result += (DSStringBuilder)base.ToXML(testCode, output_mode);

				result = DTDOResultXML.ToXMLPhysicalActivityResult(testCode, output_mode, tmpResult, this.step, result);
			}

			return result;
        }
        public override void Dispose()
        {
			data_hr = null;
			data_vo2max = null;
			data_energy = null;
			data_weight = null;
			data_epoc = null;
			data_training = null;
			data_activity = null;
			data_sdnn = null;
			data_vlf = null;
			data_lf = null;
			data_hf = null;
			data_tp = null;
			data_rmsSD = null;
			base.Dispose();
		}
    }

	/// <summary>
	/// Plain description of one step in an activity procedure, not derived from the result base, so
	/// it has no type tag, XML output or Dispose; stepObjs lets a step hold nested steps.
	/// </summary>
	public class DTDOHRVActivityStep
	{
		public int id;
		public string name;
		public String code; //step code (see 'DTStepCode')
		public String title; //step title: Baseline, Step1,Step2,Step3,Step4
		public String text; //step text: Please stay calm
		public String text2; //step text2: Please count your steps
		public String descr; //step description: insert your tablet...
		public Int32 type; // see 'DTStepType' type description
		public Int32 type1; // see 'DTStepType' type1 description
		public Int32 status; //step status from 'DTStepState'
		public Double start_time;
		public Double duration;
		public Double delay;
		public Double delay2;
		public Int32 order;
		public Int32 view_order;
		public String params0;
		public String params1;
		public Int32 alert_type; //alert type from 'DTAlertType'
		public Int32 procedure_type;
		public Int32 stimulation_type;
		public Int32 bp_measurement;
		public Int32 action; //command action after step execution. ex: start,stop,upload, etc.
		public String action_params;

		//UI Properties
		public String text_color;
		public String text2_color;
		public String graph_color;
		public String bg_color;
		public String sound;
		public String video;
		public String image;

		/// <summary>
		/// Nested steps form a tree; DTDOHRVActivityResult.Dispose clears this array on the step it
		/// references.
		/// </summary>
		public DTDOHRVActivityStep[] stepObjs;

	}

    /// <summary>
    /// HRV activity result that can hold per-step child results of its own type, the step
    /// definition it belongs to and a test procedure reference.
    /// </summary>
    public class DTDOHRVActivityResult : DTDOHRVResultBase1
	{
        public int id;

		public DTDOHRVActivityResult[] stepsResult;
		public DTDOHRVActivityStep stepObj;

		public int size;

		public Double[] data_hr;
		public Double[] data_sdnn, data_vlf, data_lf, data_hf, data_tp, data_rmsSD;

		public DTDOHRVActivityResult()
        {
            type = DTDOResultType.DTDOHRVActivityResult;
        }

		public IDTTestProcedure TestProcedure;

        /// <summary>
        /// Defaults the test code to "HRVTREND", writing the base part under "ST" for that code. In
        /// output mode 0 it then appends each non-null step result's XML using the same code, so
        /// child results repeat this logic and recurse into their own steps.
        /// </summary>
        public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";
			DTDOHRVActivityResult tmpResult = this;
			if (testCode == "" || testCode == null)
				testCode = "HRVTREND";
			if (tmpResult != null)
			{
				if (testCode == "HRVTREND") 
					result += (DSStringBuilder)base.ToXML("ST", output_mode);
				else
					result += (DSStringBuilder)base.ToXML(testCode, output_mode);

				result = DTDOResultXML.ToXMLHRVTrendResult(testCode, output_mode, tmpResult, this.step, result);

				// Step results are written only in mode 0; any other mode gives only this result's
				// own base and trend XML.
				if (output_mode == 0) 
				{
					if(stepsResult!=null)
                       for (int i = 0; i < stepsResult.Length; i++) 
					   {
						  // Null slots are skipped, so a partly filled stepsResult array is
						  // allowed.
						  if(stepsResult[i] != null)
                            result += (DSStringBuilder)stepsResult[i].ToXML(testCode, output_mode);
					   }
				}
			}

			return result;
        }
        /// <summary>
        /// Step results are dropped without being disposed. Clearing stepObj.stepObjs changes the
        /// step object itself, so any other holder of that step also loses its nested steps.
        /// </summary>
        public override void Dispose()
        {
			data_hr = null;
			data_sdnn = null;
			data_vlf = null;
			data_lf = null;
			data_hf = null;
			data_tp = null;
			data_rmsSD = null;
			stepsResult = null;
			if(stepObj != null)
			  stepObj.stepObjs = null;
			stepObj = null;
			TestProcedure = null;
			base.Dispose();
		}
    }

	/// <summary>
	/// Neuro reaction result that keeps the cleaned channel list used by its calculation.
	/// </summary>
	public class DTDONeuroReactionResult : DTDOBaseResult
    {
        //Variable for calculation
        public Signal.DTChannelList channels_clean;
        public DTDONeuroReactionResult()
        {
            type = DTDOResultType.DTDONeuroReactionResult;
        }

        /// <summary>
        /// Defaults the test code to "NeuroReaction", appends the base XML, then passes patient and
        /// measurement info to ToXMLNeuroReactionResult, whose return value becomes the result.
        /// </summary>
        public override string ToXML(string testCode, int output_mode, Signal.DTPatientInfo patientinfo = null, Signal.DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";
            if (testCode == "" || testCode == null)
                testCode = "NeuroReaction";
            DTDONeuroReactionResult tmpResult = this;
            if (tmpResult != null)
            {
                result += (DSStringBuilder)base.ToXML(testCode, output_mode);
                result = DTDOResultXML.ToXMLNeuroReactionResult(testCode, output_mode, tmpResult, this.step, result, patientinfo, measurementinfo);
            }

            return result;
        }
        public override void Dispose()
        {
			// Only the reference to the channel list is dropped; the channels themselves are not
			// disposed here.
			channels_clean = null;
			base.Dispose();
		}
    }
}
