/*
 * Holds biofeedback results: three coherence values, tachogram and spectrum arrays, and a
 * 1000-slot curve of relax records. ToXML writes the base class output first, then the three
 * coherence items, and then (in output mode 0 only) the curve as one comma-joined item. Dispose
 * drops the arrays before calling the base dispose.
 */
using GALRALIX.Lib.Utils;
namespace GALRALIX.DT.Lib1.DO.Results;

public class DTDOHRVBiofeedbackResult : DTDOHRVBiofeedbackResultBase
{
	public int RelaxCurveSize = 0;
	public double RelaxCoherence1 = 0;
	public double RelaxCoherence2 = 0;
	public double RelaxCoherence3 = 0;
	public int[]? tacho = null;
	public double[]? spectar = null;
	/// <summary>
	/// This array is allocated with 1000 empty slots. Its Length, not RelaxCurveSize, sets how many
	/// entries ToXML writes.
	/// </summary>
	public DTDOHRVBiofeedbackResultBase[]? RelaxCurve = new DTDOHRVBiofeedbackResultBase[1000];

	public DTDOHRVBiofeedbackResult()
	{
		this.type = DTDOResultType.DTDOHRVBiofeedbackResult;
	}

	public override string ToXML(string? testCode, int output_mode, GALRALIX.DT.Lib1.DO.Signal.DTPatientInfo? patientinfo = null, GALRALIX.DT.Lib1.DO.Signal.DTMeasurementInfo? measurementinfo = null)
	{
		DSStringBuilder dssb = "";
		DTDOHRVBiofeedbackResult? o = this;
		// When the test code is null or empty, the items are tagged with "RE".
		if (testCode == "" || testCode == null)
		{
			testCode = "RE";
		}
		if (o != null)
		{
			dssb += base.ToXML(testCode, output_mode);
			// The coherence values are formatted with the current culture, while the curve entries
			// below use the invariant culture.
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "COH1", 1, "Coaching Coherence1", step, o.RelaxCoherence1.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "COH2", 1, "Coaching Coherence2", step, o.RelaxCoherence2.ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "COH3", 1, "Coaching Coherence3", step, o.RelaxCoherence3.ToString() ?? "");
			// The curve is written only in output mode 0. After Dispose has set RelaxCurve to
			// null, it is skipped.
			if (output_mode == 0 && o.RelaxCurve != null)
			{
				string curve = "";
				for (int i = 0; i < o.RelaxCurve.Length; i++)
				{
					if (i == 0)
					{
						// Invariant culture keeps a decimal point in each value, so the comma only
						// separates entries. Null slots add nothing.
						curve += o.RelaxCurve?[i]?.RelaxIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
					else
					{
						// For example, if only the first two slots hold RelaxIndex 0.5 and 1.25,
						// the result is "0.5,1.25" followed by 998 commas with nothing between
						// them.
						curve = curve + "," + o.RelaxCurve?[i]?.RelaxIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				// The count passed here is the array length, which is 1000 unless the array was
				// replaced.
				dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "CURVE", 4, "RelaxCurve", step, curve ?? "", "", "", o.RelaxCurve.Length, null);
			}
		}
		return dssb;
	}

	public override void Dispose()
	{
		tacho = null;
		spectar = null;
		RelaxCurve = null;
		base.Dispose();
	}
}
