using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.Base;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Utils.ORM;

namespace GALRALIX.DT.Lib1.DO.Results
	{
	public class DTDOCorrelationResult : DTDOBaseResult
	{
		public double CorrelationIndex = 0;
		public double Significance = 0;
		public double RegressionA = 0;
		public double RegressionB = 0;
		public long spectarSize = 0;
		public double spectarStep = 0;
		public double MaxTP = 0;
		public double MaxTPHz = 0;
		public double TP = 0;
		public double VLF = 0;
		public double LF = 0;
		public double HF = 0;
		public double MaxVLF = 0;
		public double MaxVLFHz = 0;
		public double MaxLF = 0; 
		public double MaxLFHz = 0;
		public double MaxHF = 0;
		public double MaxHFHz = 0;
		public DTDOCorrelationResult()
		{
			this.type=DTDOResultType.DTDOCorrelationResult;
		}
		
		public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder sb= (DSStringBuilder)"";
			DTDOCorrelationResult cr = this;
			
			// An empty or null code falls back to "CR", so every item always carries a test code.
			if (testCode == "" || testCode == null)
				testCode = "CR";
			
			if (cr != null)
			{
				// General
				sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "R", 1, "Correlation Index (r)", this.step, cr.CorrelationIndex.ToString(), "");
				sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "T", 1, "Significance (t)", this.step, cr.Significance.ToString(), "");
				sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "RA", 1, "Regression a", this.step, cr.RegressionA.ToString(), "");
				sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "RB", 1, "Regression b", this.step, cr.RegressionB.ToString(), "");
				sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "VLF", 1, "VLF Power", this.step, cr.VLF.ToString(), "");
				sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "LF", 1, "LF Power", this.step, cr.LF.ToString(), "");
				sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "HF", 1, "HF Power", this.step, cr.HF.ToString(), "");
				// The maximum values and their frequencies are exported only when output_mode is
				// 0. Every other mode gets only the general items, the band powers, the total
				// power and LF/HF.
				if (output_mode == 0)
					sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "VLFM", 1, "VLF Max Power", this.step, cr.MaxVLF.ToString(), "");
				if (output_mode == 0)
					sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "VLFMHZ", 1, "VLF Max Power Hz", this.step, (cr.MaxVLFHz * cr.spectarStep).ToString(), "");
				if (output_mode == 0)
					sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "LFM", 1, "LF Max Power", this.step, cr.MaxLF.ToString(), "");
				if (output_mode == 0)
					sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "LFMHZ", 1, "LF Max Power Hz", this.step, (cr.MaxLFHz * cr.spectarStep).ToString(), "");
				if (output_mode == 0)
					sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "HFM", 1, "HF Max Power", this.step, cr.MaxHF.ToString(), "");
				if (output_mode == 0)
					sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "HFMHZ", 1, "HF Max Power Hz", this.step, (cr.MaxHFHz * cr.spectarStep).ToString(), "");
				if (output_mode == 0)
					sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "PM", 1, "Max Power", this.step, cr.MaxTP.ToString(), "");
				if (output_mode == 0)
					sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "PMHZ", 1, "Max Power Hz", this.step, (cr.MaxTPHz * cr.spectarStep).ToString(), "");
				sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "TCP", 1, "Total Correlation Power", this.step, cr.TP.ToString(), "");
				// Computed with no guard. HF of 0 gives Infinity, or NaN when LF is also 0, and
				// that text is written into the item as it stands.
				sb = DTDOResultXML.AddItem(output_mode, sb, testCode, "LF/HF", 1, "LF/HF", this.step, (cr.LF / cr.HF).ToString(), "");

			}
			
			return (string)sb;
		}
	}
	public class DTDOTrendResult : DTDOBaseResult
	{
		public double StartTime = 0;
		public double Duration = 0;
		public double Duration_BadData = 0;
		public DSDateTime MeasurementDate;
		public int MeasurementDateTimeMode = 1;
		public int RRCount = 0;
		public double DataArray_Step = 5;
		public DSHashtable<DTDOTrendParamType, IList<double>> DataArray = new DSHashtable<DTDOTrendParamType, IList<double>>();
		public DSHashtable<DTAnnotationType, DTDOTrendSummaryEvent> EventsSummary;
		public DSHashtable<DTAnnotationType, DTDOTrendSummaryEvent> SegmentsSummary;
		public IList<DTDOTrendEvent> Events;
		public DTDOTrendSummaryEvent EntirePeriod;
		public DTDOTrendResult()
		{
			this.type=DTDOResultType.DTDOTrendResult;
		}
		
		public DTDOTrendSummaryEvent GetTrendEventSummary(DTAnnotationType annotation_type, int channel_type)
		{
			if (EventsSummary == null)
				return (DTDOTrendSummaryEvent)null;
			// Keys are "e_" plus the numeric annotation type, "_", and the channel type.
			// Annotation 5 on channel 1096 gives "e_5_1096". The setter must build the same
			// string, or stored summaries cannot be found.
			return EventsSummary?["e_" + ((int) annotation_type).ToString() + "_" + channel_type.ToString()];
		}
		public DTDOTrendSummaryEvent GetTrendSegmentSummary(DTAnnotationType annotation_type, int channel_type)
		{
			if (SegmentsSummary == null)
				return (DTDOTrendSummaryEvent)null;
			// Segment keys use the "s_" prefix. Segments and events are kept in separate tables,
			// so the same annotation and channel can have both.
			return SegmentsSummary?["s_" + ((int) annotation_type).ToString() + "_" + channel_type.ToString()];
		}
		public void SetTrendEventSummary(DTAnnotationType annotation_type, int channel_type, DTDOTrendSummaryEvent v)
		{
			// The table is created on the first write, so a result that never had a summary set
			// keeps it null and the getter returns null.
			if (EventsSummary == null)
				EventsSummary = new DSHashtable<DTAnnotationType, DTDOTrendSummaryEvent>();
			EventsSummary["e_" + ((int) annotation_type).ToString() + "_" + channel_type.ToString()] = v;
		}
		public void SetTrendSegmentSummary(DTAnnotationType annotation_type, int channel_type, DTDOTrendSummaryEvent v)
		{
			if (SegmentsSummary == null)
				SegmentsSummary = new DSHashtable<DTAnnotationType, DTDOTrendSummaryEvent>();
			SegmentsSummary["s_" + ((int) annotation_type).ToString() + "_" + channel_type.ToString()] = v;
		}
		
		
		
		public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder sb= (DSStringBuilder)"";
			DTDOTrendResult tr = this;
			
			if (testCode == "" || testCode == null)
				testCode = "Trend";
			
			// No items are written for a trend result: the method returns an empty string whatever
			// the code or mode.
			return  (string)sb;
		}
		public override void Dispose()
		{
			// References are dropped and counters are reset before the base class disposes its own
			// state.
			DataArray=null;
			Events=null;
			EventsSummary=null;
			SegmentsSummary=null;
			EntirePeriod=null;
			RRCount=default(int);
			StartTime=default(double);
			Duration=default(double);
			Duration_BadData=default(double);
			base.Dispose();
		}
		
		
		public IList<double> GetDataArray(DTDOTrendParamType o)
		{
			// The key is the enum's name string, not its numeric value. Renaming an enum member
			// therefore orphans any arrays stored under the old name.
			return DataArray?[o.ToString()];
		}
		
		public void SetDataArray(DTDOTrendParamType o, IList<double> v)
		{
			if (DataArray == null)
				DataArray = new DSHashtable<DTDOTrendParamType, IList<double>>();
			DataArray[o.ToString()] = v;
		}
		
	}
	
	/// <summary>
	/// Min_Time and Max_Time record when the extreme occurred. Average, Total and Count are filled
	/// in by the caller and are not recomputed here.
	/// </summary>
	public class DTDOTrendSummaryParam
	{
		public DTDOTrendParamType ParamType;
		public double Min = 0;
		public double Min_Time = 0;
		public double Max = 0;
		public double Max_Time = 0;
		public double Average = 0;
		public double Total = 0;
		public double Count = 0;
		public string Units = null;
		public DTDOTrendSummaryParam() { }
	}
	
	/// <summary>
	/// The Param_* accessors read from the single Param slot. They return 0, or Unknown for the
	/// type, while Param is null, and a setter creates Param on first use. Reading back zero
	/// therefore cannot tell "not set" from a real zero.
	/// </summary>
	public class DTDOTrendSummaryEvent
	{
		public double Param_Average
		{
			get
			{ return (Param != null ? Param.Average : 0).To<double>(); }
			set 
			{ if (Param == null)
					Param = new DTDOTrendSummaryParam();
				Param.Average = value;
			}
		}
		public double Param_Min
		{
			get
			{return (Param != null ? Param.Min : 0).To<double>(); }
			set 
			{ if (Param == null)
					Param = new DTDOTrendSummaryParam();
				Param.Min = value;
			}
		}
		public double Param_Max
		{
			get
			{return (Param != null ? Param.Max : 0).To<double>(); }
			set 
			{ if (Param == null)
					Param = new DTDOTrendSummaryParam();
				Param.Max = value;
			}
		}
		public double Param_Total
		{
			get
			{return (Param != null ? Param.Total : 0).To<double>(); }
			set 
			{ if (Param == null)
					Param = new DTDOTrendSummaryParam();
				Param.Total = value;
			}
		}
		public DTDOTrendParamType Param_ParamType
		{
			get
			{return Param != null ? Param.ParamType : DTDOTrendParamType.Unknown; }
			set 
			{ if (Param == null)
					Param = new DTDOTrendSummaryParam();
				Param.ParamType = value;
			}
		}
		
		public int EventCount = 0;
		public DTAnnotationType AnnotationType;
		public int ChannelType = 0;
		public double Duration_Longest = 0;
		public double Duration_Longest_Time = 0;
		public double Duration_Shortest = 0;
		public double Duration_Shortest_Time = 0;
		public double Duration_Average = 0;
		public double Duration_Total = 0;
		public DTDOTrendSummaryParam Param;
		public DSHashtable<DTDOTrendParamType, DTDOTrendSummaryParam> Params ;
		public double Latency = 0;
		public DTDOTrendSummaryParam GetParam(DTDOTrendParamType o)
		{
			// The Params table is checked first. Only when it has no entry does the single Param
			// slot answer, and then only if its ParamType matches the requested type.
			return Params?[o.ToString()] ?? ((Param?.ParamType == o) ? Param : null);
		}
		
		public void SetParam(DTDOTrendParamType o, DTDOTrendSummaryParam v)
		{
			if (Params == null)
				Params = new DSHashtable<DTDOTrendParamType, DTDOTrendSummaryParam>();
			// Entries are keyed by the enum name, as in the trend result. Writing the same type
			// twice replaces the earlier entry.
			Params[o.ToString()] = v;
		}
	}
	
	/// <summary>
	/// Per-event values are kept only in the Params table, with no fallback slot like the summary's
	/// Param.
	/// </summary>
	public class DTDOTrendEvent: DTEvent
	{
		public DTDOTrendParamType ParamType;
		public double ParamValue = 0;
		public DSHashtable<DTDOTrendParamType, DTDOTrendSummaryParam> Params;
		public DTDOTrendSummaryParam GetParam(DTDOTrendParamType o)
		{
			return Params?[o.ToString()];
		}
		
		public void SetParam(DTDOTrendParamType o, DTDOTrendSummaryParam v)
		{
			if (Params == null)
				Params = new DSHashtable<DTDOTrendParamType, DTDOTrendSummaryParam>();
			Params[o.ToString()] = v;
		}
	}
	public class DTDOVitalSignResult: DTDOTrendResult
	{
		public DTDOVitalSignResult()
		{
			this.type=DTDOResultType.DTDOVitalSignResult;
		}
		
		
		public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder sb= (DSStringBuilder)"";
			
			if (testCode == "" || testCode == null)
				testCode = "VitalSignTest";
			
			// base.ToXML writes nothing, so this always returns an empty string. The test code
			// chosen here is passed on only as a name.
			if (this != null)
			{
				
				sb += base.ToXML(testCode, output_mode, null, null);
			}
			
			return (string)sb;
		}
		public override void Dispose()
		{
			base.Dispose();
		}
	}
	
	/// <summary>
	/// The r* fields hold horizontal positions and the v* fields hold vertical values for the same
	/// wave landmarks. XStep and VStep scale them.
	/// </summary>
	public class DTDOQRSResult
	{
		public DTAnnotationType AnnotationType;
		public DTAnnotationType AnnotationType2;
		public DTAnnotationType AnnotationType3;
		public int Status = 0;
		
		// X - horyzontal axis - to time
		// time = ((rQs - rPs) + (rPe - rPs) + (rQe - rQs) + (rQ - rQs) + (rR - rQs) + (rSs -rR) + (rS -rR) + (rSe - rR) + (rsT - rR) + (rT - rR) + (rTe - rR))/12 = x_Time
		public double XStep = 0;
		// Y - verticality ax -shift to 1300 ... 1900?
		public double VStep = 0;
		
		
		// X Start of P
		public double rPs = 0;
		// X Top of P
		public double rP = 0;
		// X End of P
		public double rPe = 0;
		// X Start of Q
		public double rQs = 0;
		// X Bottom of Q
		public double rQ = 0;
		// X End of Q
		public double rQe = 0;
		// X Top if R
		public double rR = 0;
		// X Start of S
		public double rSs = 0;
		// X Bottom if S
		public double rS = 0;
		// X Bottom2 if S (J-Point) !!! phisicaly (1/250)*7 < rS2-rS
		public double rS2 = 0;
		// X End of S
		public double rSe = 0;
		// X Start of T
		public double rTs = 0;
		// X Peak of T
		public double rT = 0;
		// X End of T
		public double rTe = 0;
		
		
		// Y Start of P
		public double vPs = 0;
		// Y Peak of P
		public double vP = 0;
		// Y End of P
		public double vPe = 0;
		// Y Start of Q
		public double vQs = 0;
		// Y Bottom of Q
		public double vQ = 0;
		// Y End of Q
		public double vQe = 0;
		// Y Top if R
		public double vR = 0;
		// Y Start of S
		public double vSs = 0;
		// Y Bottom if S
		public double vS = 0;
		// Y Bottom2 if S (J-Point)
		public double vS2 = 0;
		// Y End of S
		public double vSe = 0;
		// Y Start of T
		public double vTs = 0;
		// Y Peak of T
		public double vT = 0;
		// Y End of T
		public double vTe = 0;
		
		// Warnings
		
		public double vBaseLine = 0;
		/// <summary>
		/// Warnings about P wave (Atrium Depolarisation):
		/// Critical (3-star, red) when the amplitude of the P wave (P) is greater than 280 uV
		/// Non-critical (yellow warning, 2 stars) in the case of the following changes:
		/// P wave amplitude is in the range from 180 to 280 uV (P) 
		/// Width of the P wave is greater than 110 ms or more in 33% of cases
		/// Continuation PR segment (PR) is longer than 220 ms or more in 33% of cases
		/// </summary>
		public double wP = 0;
		/// <summary>
		/// Warnings about QRS Complex (Ventricular Depolarisation):
		/// Noncritical (yellow, 2-star), when the width of the QRS complex (QRS) is larger than 100 ms for children over 28 days of life, larger than 80 ms for children under 28 days of life
		/// </summary>
		public double wQ = 0;
		/// <summary>
		/// Warnings about R wave:
		/// Noncritical (yellow, 2-star) when R wave (R) above the limit depending on the age, 
		/// The sum of the amplitudes of R wave in lead I, II, III and the S wave in V1 or V2, if the individual value of at least one of the components are above the limit values depending on the age     
		/// </summary>
		public double wR = 0;
		/// <summary>
		/// Warnings about S wave:
		/// Electrocardiogram adult:
		/// Noncritical (yellow, 2-star) when the sum of the amplitudes of the R wave in lead I, II, III and the S wave in V1 or V2, if the individual value of at least one of the components are above the limit values 
		/// </summary>
		public double wS = 0;
		/// <summary>
		/// Warnings about ST segment or T wave:
		/// Noncritical (yellow, 2-star) when the absolute value of ST segment is greater than 200 uV mV, 
		/// Elevation / depression ST segment (ST) deviation of the isolinia is greater than 200 μV for children and more than 100 mV for adults
		/// </summary>
		public double wT = 0;
		/// <summary>
		/// These interval and segment values are stored as filled in by the beat analysis; no code
		/// here derives them from the landmark fields.
		/// </summary>
		public double QRS = 0;
		public double QT = 0;
		public double QTc = 0;
		public double STint = 0;
		public double STseg = 0;
		public double PRint = 0;
		public double PRseg = 0;
		
		// sQ = (rQ - rQs) * Qx;		
		public double Qx = 0;
		// sS = (rS - rSs) * Sx;
		public double Sx = 0;
		//sQRS = (rS - rQs) * QRSx;
		public double QRSx = 0;
		
		//sV = (vQ - vR) * Vx;
		public double Vx = 0;
		// sST = (vS - vBaseline) * Vx;
		public double vST = 0;
		// sSTx = (vS2 - vBaseline) * Vx;
		public double vSTx = 0;
		
		
		public double X_Avarage = 0; 
		public double SDNN = 0; 
		public double rmsSD = 0; 
		
		/// <summary>
		/// The previous, current and next RR spacings around this beat, kept as whole numbers.
		/// </summary>
		public long rrNext = 0;
		public long rrPrev = 0;
		public long rrCurrent = 0;
		
		public DTDOQRSResult() { }
	}
	
	/// <summary>
	/// Heart-rate and ECG values are stored through the inherited Params table, keyed by the
	/// parameter type.
	/// </summary>
	public class DTDOECGSummaryEvent: DTDOTrendSummaryEvent
	{
		public DTDOTrendSummaryParam HR
		{
			get { return GetParam(DTDOTrendParamType.HR_HeartRate); }
			set { SetParam(DTDOTrendParamType.HR_HeartRate, value); }
		}
		public double HR_Average
		{
			get { return (HR != null ? HR.Average : 0).To<double>(); }
			// A missing HR entry is created on first write with the HR type and "bpm" units, so
			// reading it later finds it through GetParam.
			set { if (HR == null) HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" };
				HR.Average = value;
			}
		}
		public double HR_Min
		{
			get { return (HR != null ? HR.Min : 0).To<double>(); }
			set { if (HR == null) HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" };
				HR.Min = value;
			}
		}
		public double HR_Max
		{
			get { return (HR != null ? HR.Max : 0).To<double>();}
			set { if (HR == null) HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" };
				HR.Max = value;
			}
		}
		public DTDOTrendSummaryParam HR_60
		{
			get { return GetParam(DTDOTrendParamType.HR_HeartRate_60); }
			set { SetParam(DTDOTrendParamType.HR_HeartRate_60, value); }
		}
		public DTDOTrendSummaryParam QT_interval
		{
			get { return GetParam(DTDOTrendParamType.ECG_QTcInterval); }
			set { SetParam(DTDOTrendParamType.ECG_QTcInterval, value); }
		}
		public DTDOTrendSummaryParam SDNN
		{
			get { return GetParam(DTDOTrendParamType.HRV_SDNN); }
			set { SetParam(DTDOTrendParamType.HRV_SDNN, value); }
		}
		public DTDOTrendSummaryParam ST_elevation
		{
			get { return GetParam(DTDOTrendParamType.ECG_STElevation); }
			set { SetParam(DTDOTrendParamType.ECG_STElevation, value); }
		}
	}
	public class DTDOECGSummarySegment: DTDOECGSummaryEvent
	{
	}
	/// <summary>
	/// An ECG event carries its own beat morphology in QRS and keeps heart rate in the Params
	/// table, like the summary.
	/// </summary>
	public class DTDOECGEvent: DTDOTrendEvent
	{
		public DTDOQRSResult QRS;
		public DTDOTrendSummaryParam HR
		{
			get { return GetParam(DTDOTrendParamType.HR_HeartRate); }
			set { SetParam(DTDOTrendParamType.HR_HeartRate, value); }
		}
		public double HR_Average
		{
			get { return (HR != null ? HR.Average : 0).To<double>(); }
			set { if (HR == null) HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" };
				HR.Average = value;
			}
		}
		public double HR_Min
		{
			get { return (HR != null ? HR.Min : 0).To<double>(); }
			set { if (HR == null) HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" };
				HR.Min = value;
			}
		}
		public double HR_Max
		{
			get { return (HR != null ? HR.Max : 0).To<double>();}
			set { if (HR == null) HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" };
				HR.Max = value;
			}
		}
		public DTDOECGEvent() 
		{ 
			this.ChCatType = DTChCatType.ECG;
		}
	}
	
	public class DTDOECGResult: DTDOTrendResult
	{
		public DSHashtableInt EventsCount;
		public int Artifacts;
		public double HR_Average;
		
		// PVC amount in 1 min =((AP15 * 5) / (AP1 + AP15 * 10 + AP150 * 50 +AP500 * 250 + AP300 * 150)) * 60000)
		public int VentricularExtrasystole = 0;
		// SVT = SVT_peaks.Count/SUM positive
		public int AtrialExtrasystole = 0;
		public DTDOQRSResult QRS;
		public IList<DTDOQRSResult> ResultCurve;
		public double Filters_High_Pass = 0;
		public DTDOECGSummaryEvent AllPeriod
		{ get { return (DTDOECGSummaryEvent) this.EntirePeriod; } set { this.EntirePeriod = value; }}
		
		public DTDOECGResult()
		{
			this.type=DTDOResultType.DTDOECGResult;
			// A segment subclass is used so that the cast in AllPeriod succeeds from the start.
			AllPeriod = new DTDOECGSummarySegment();
		}
		
		
		public DTDOECGSummaryEvent GetECGEventSummary(DTAnnotationType annotation_type)
		{
			// All ECG summaries are filed under channel type 1096, and the event counts below use
			// the same number. If these differ, the lookups miss each other.
			int channel_type = 1096;
			return (DTDOECGSummaryEvent) GetTrendEventSummary(annotation_type, channel_type);
		}
		public void SetECGEventSummary(DTAnnotationType annotation_type, DTDOECGSummaryEvent v)
		{
			int channel_type = 1096;
			SetTrendEventSummary(annotation_type, channel_type, v);
		}
		
		/// <summary>
		/// A stored summary's EventCount takes priority. The separate count table answers only when
		/// no summary exists, and gives 0 when that table was never created.
		/// </summary>
		public int GetEventsCount(DTAnnotationType annotation_type)
		{
			int channel_type = 1096;
			var es = GetECGEventSummary(annotation_type);
			if (es == null)
			{
				if (EventsCount == null)
					return 0;
				return EventsCount["e_" + ((int) annotation_type).ToString() + "_" + channel_type.ToString()];
			}
			return es.EventCount;
		}
		public void SetEventsCount(DTAnnotationType annotation_type, int v)
		{
			int channel_type = 1096;
			var es = GetECGEventSummary(annotation_type);
			// The value is written to both the summary, if any, and the count table, so both read
			// paths stay consistent.
			if (es != null)
				es.EventCount = v;
			if (EventsCount == null)
				EventsCount = new DSHashtableInt();
			EventsCount["e_" + ((int) annotation_type).ToString() + "_" + channel_type.ToString()] = v;
			
		}
		
		
		
		public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
		{
			DSStringBuilder sb= (DSStringBuilder)"";
			DTDOECGResult ecg = this;
			
			if (testCode == "" || testCode == null)
				testCode = "ECG";
			
			if (ecg != null)
			{
				// The whole ECG export is built by the shared XML helper, which gets this result
				// and its step value.
				sb = DTDOResultXML.ToXMLECGResult(testCode, output_mode, ecg, step, sb);
			}
			
			return  (string)sb;
		}
		public override void Dispose()
		{
			// ECG-only references are cleared first. base.Dispose then clears the trend fields
			// again along with its own.
			EventsCount=null;
			ResultCurve=null;
			QRS=null;
			RRCount=default(int);
			StartTime=default(double);
			Duration=default(double);
			Duration_BadData=default(double);
			base.Dispose();
		}
	}
	
	/// <summary>
	/// Each vital sign lazily creates its entry on the first setter call, with its type and units:
	/// "bpm", "mmHg", "%" or "r/min". Getters return 0 until then.
	/// </summary>
	public class DTDOSleepSummaryEvent: DTDOTrendSummaryEvent
	{
		public DTDOTrendSummaryParam HR
		{
			get { return GetParam(DTDOTrendParamType.HR_HeartRate); }
			set { SetParam(DTDOTrendParamType.HR_HeartRate, value); }
		}
		public double HR_Average
		{
			get { return (HR != null ? HR.Average : 0).To<double>(); }
			set { if (HR == null) HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" };
				HR.Average = value;
			}
		}
		public double HR_Min
		{
			get { return (HR != null ? HR.Min : 0).To<double>(); }
			set { if (HR == null) HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" };
				HR.Min = value;
			}
		}
		public double HR_Max
		{
			get { return (HR != null ? HR.Max : 0).To<double>();}
			set { if (HR == null) HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" };
				HR.Max = value;
			}
		}
		public DTDOTrendSummaryParam BPSys
		{
			get { return GetParam(DTDOTrendParamType.BP_Sys); }
			set { SetParam(DTDOTrendParamType.BP_Sys, value); }
		}
		
		public double BPSys_Average
		{
			get { return (BPSys != null ? BPSys.Average : 0).To<double>(); }
			set { if (BPSys == null) BPSys = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.BP_Sys, Units = "mmHg" };
				BPSys.Average = value;
			}
		}
		public double BPSys_Min
		{
			get { return (BPSys != null ? BPSys.Min : 0).To<double>(); }
			set { if (BPSys == null) BPSys = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.BP_Sys, Units = "mmHg" };
				BPSys.Min = value;
			}
		}
		public double BPSys_Max
		{
			get { return (BPSys != null ? BPSys.Max : 0).To<double>();}
			set { if (BPSys == null) BPSys = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.BP_Sys, Units = "mmHg" };
				BPSys.Max = value;
			}
		}
		public DTDOTrendSummaryParam SpO2
		{
			get { return GetParam(DTDOTrendParamType.SpO2); }
			set { SetParam(DTDOTrendParamType.SpO2, value); }
		}
		public double SpO2_Average
		{
			get { return (SpO2 != null ? SpO2.Average : 0).To<double>(); }
			set { if (SpO2 == null) SpO2 = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.SpO2, Units = "%" };
				SpO2.Average = value;
			}
		}
		public double SpO2_Min
		{
			get { return (SpO2 != null ? SpO2.Min : 0).To<double>(); }
			set { if (SpO2 == null) SpO2 = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.SpO2, Units = "%" };
				SpO2.Min = value;
			}
		}
		public double SpO2_Max
		{
			get { return (SpO2 != null ? SpO2.Max : 0).To<double>();}
			set { if (SpO2 == null) SpO2 = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.SpO2, Units = "%" };
				SpO2.Max = value;
			}
		}
		public DTDOTrendSummaryParam RespRate
		{
			get { return GetParam(DTDOTrendParamType.Resp_Rate); }
			set { SetParam(DTDOTrendParamType.Resp_Rate, value); }
		}
		public double RespRate_Average
		{
			get { return (RespRate != null ? RespRate.Average : 0).To<double>(); }
			set { if (RespRate == null) RespRate = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.Resp_Rate, Units = "r/min" };
				RespRate.Average = value;
			}
		}
		public double RespRate_Min
		{
			get { return (RespRate != null ? RespRate.Min : 0).To<double>(); }
			set { if (RespRate == null) RespRate = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.Resp_Rate, Units = "r/min" };
				RespRate.Min = value;
			}
		}
		public double RespRate_Max
		{
			get { return (RespRate != null ? RespRate.Max : 0).To<double>();}
			set { if (RespRate == null) RespRate = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.Resp_Rate, Units = "r/min" };
				RespRate.Max = value;
			}
		}
		
	}
	public class DTDOSleepSummarySegment: DTDOSleepSummaryEvent
	{
		
	}
}
