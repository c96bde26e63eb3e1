/*
 * Holds a single health risk value and writes it as one item named "HR" through
 * DTDOResultXML.AddItem.
 */
using GALRALIX.Lib.Utils;
namespace GALRALIX.DT.Lib1.DO.Results;

public class DTDOHealthRiskResult : DTDOBaseResult
{
	public double HealthR;

	public DTDOHealthRiskResult()
	{
		this.type = DTDOResultType.DTDOHealthRiskResult;
	}
	
	public override string ToXML(string? testCode, int output_mode, GALRALIX.DT.Lib1.DO.Signal.DTPatientInfo? patientinfo = null, GALRALIX.DT.Lib1.DO.Signal.DTMeasurementInfo? measurementinfo = null)
	{
		DSStringBuilder dssb = "";
		DTDOHealthRiskResult? o = this;
		// The "HR" fallback is assigned, but the single item below passes an empty test code, so
		// the fallback never reaches the output.
		if (testCode == "" || testCode == null) 
		{
			testCode = "HR";
		}
		if (o != null) 
		{
			dssb = DTDOResultXML.AddItem(output_mode, dssb, "", "HR", 1, "Health Risk", step, o.HealthR.ToString() ?? "");
		}
		return dssb;
	}
}
