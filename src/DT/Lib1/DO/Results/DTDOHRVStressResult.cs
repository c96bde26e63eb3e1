using GALRALIX.Lib.Utils;
using SystemMath = System.Math;



namespace GALRALIX.DT.Lib1.DO.Results;

public class DTDOHRVStressResult : DTDOHRVResultBase1
{
	public double variability = 0;
	public int FunctAge = 0;
	public double HealthR = 0;
	public double FunctionalIndex = 0;
	public double MentalSI = 0;
	public double MentalSC = 0;
	public double MentalSCA = 0;
	public double PhysicalSI = 0;
	public double PhysicalSC = 0;
	public double PhysicalSCA = 0;
	public double OverallSI = 0;
	public double OverallSC = 0;
	public double OverallSCA = 0;
	public string? FunctAgeC = "";
	public double[,] MSAgeC = new double[20,3];
	public double[,] PSAgeC = new double[20,3];
	
	public DTDOHRVStressResult()
	{
		this.type = DTDOResultType.DTDOHRVStressResult;
	}

	public override string ToXML(string? testCode, int output_mode, GALRALIX.DT.Lib1.DO.Signal.DTPatientInfo? patientinfo = null, GALRALIX.DT.Lib1.DO.Signal.DTMeasurementInfo? measurementinfo = null)
	{
		DSStringBuilder dssb = "";
		DTDOHRVStressResult? o = this;
		// When the test code is null or empty, it falls back to "ST". The items below that pass an
		// empty string do not use it.
		if (testCode == "" || testCode == null) 
		{
			testCode = "ST";
		}
		if (o != null) 
		{
			// Each item's value comes from a plain ToString of the field, so the number format
			// follows the current culture.
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "PSC", 1, "Physical Stress Coefficient", step, o.PhysicalSC.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "PSCA", 1, "Physical Stress Coefficient Age Related", step, o.PhysicalSCA.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "PSI", 1, "Physical Stress Index", step, o.PhysicalSI.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "MSC", 1, "Mental Stress Coefficient", step, o.MentalSC.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "MSA", 1, "Mental Stress Coefficient Age Related", step, o.MentalSCA.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "MSI", 1, "Mental Stress Index", step, o.MentalSI.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "OSC", 1, "Overall Stress Coefficient", step, o.OverallSC.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "OSI", 1, "Overall Stress Index", step, o.OverallSI.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "FA", 2, "Functional Age", step, o.FunctAge.ToString() ?? "");
			// The difference is an integer. For example, FunctAge 45 with an inherited age of 40
			// gives 5, and a younger functional age gives a negative value.
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "FAD", 2, "Functional Age Difference", step, (o.FunctAge - o.age).ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "HealthRisk", 1, "Health Risk Factor", step, o.HealthR.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "TDI", 1, "Time Domain Index", step, o.variability.ToString() ?? "");
			// The inherited time value is divided by 1000 and rounded to two decimals, so 123456
			// becomes 123.46.
			dssb = DTDOResultXML.AddItem(output_mode, dssb, "", "TIME", 1, "Duration", step, SystemMath.Round(o.time / 1000d, 2).ToString() ?? "");
			// The pulse values are rounded to two decimals, so 72.456 is written as 72.46.
			dssb = DTDOResultXML.AddItem(output_mode, dssb, "", "PULSE", 1, "Pulse", step, SystemMath.Round(o.pu, 2).ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, "", "PULSEMIN", 1, "Pulse Min", step, SystemMath.Round(o.puMin, 2).ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, "", "PULSEMAX", 1, "Pulse Max", step, SystemMath.Round(o.puMax, 2).ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, "", "X", 1, "X", step, SystemMath.Round(o.X, 2).ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, "", "NRR", 2, "Number RR", step, o.rrnb.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, "", "ARTIFACTS", 2, "Artifacts", step, o.Artifacts.ToString() ?? "");
			// The base class output is inserted here, between the pulse and count block and the
			// frequency-domain item, so changing this line changes the output order.
			dssb += base.ToXML(testCode, output_mode);
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "FDI", 1, "Frequency Domain Index", step, o.TP.ToString() ?? "");
			if (output_mode == 0)
			{
				// Extrasystoles appear only in output mode 0. Other modes leave them out.
				dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "EX", 2, "Extrasystoles", step, o.extrasis.ToString() ?? "");
			}
		}
		return dssb;
	}

	public override void Dispose()
	{
		// After Dispose, both tables are null, and any later code that indexes them will throw.
		MSAgeC = null;
		PSAgeC = null;
		base.Dispose();
	}
}
