/*
 * Holds fitness-test outputs: cardiac, vascular and training coefficients, indexes and age-related
 * values, six integer arrays, a training curve matrix and three age tables of 20 by 3. ToXML
 * writes the index items in every mode, the coefficient and age-related items only in output mode
 * 0, then the first element of each of the six arrays, then the base class output, and, in mode 0,
 * row 0 of the training matrix as a comma-joined curve. Dispose sets every array to null before
 * the base dispose.
 */
using GALRALIX.Lib.Utils;
using SystemMath = System.Math;



namespace GALRALIX.DT.Lib1.DO.Results;

public class DTDOVitalityResult : DTDOHRVResultBase1
{
	public double Cardiac = 0;
	public double Cardiac1 = 0;
	public double Vascular = 0;
	public double Teaning = 0;
	public double TeaningI = 0;
	public double TeaningCA = 0;
	public double CardiacI = 0;
	public double VascularI = 0;
	public double CardiacCA = 0;
	public double VascularCA = 0;
	public int nbCurves = 0;
	public double[,]? training = null;
	public int[]? l1 = null;
	public int[]? l2 = null;
	public int[]? a1 = null;
	public int[]? a2 = null;
	public int[]? b1 = null;
	public int[]? b2 = null;
	public double[,] CardiacAgeC = new double[20, 3];
	public double[,] VascularAgeC = new double[20, 3];
	public double[,] TeaningAgeC = new double[20, 3];
	
	public DTDOVitalityResult()
	{
		this.type = DTDOResultType.DTDOVitalityResult;
	}

	public override string ToXML(string? testCode, int output_mode, GALRALIX.DT.Lib1.DO.Signal.DTPatientInfo? patientinfo = null, GALRALIX.DT.Lib1.DO.Signal.DTMeasurementInfo? measurementinfo = null)
	{
		DSStringBuilder dssb = "";
		DTDOVitalityResult? o = this;
		if (testCode == "" || testCode == null) 
		{
			// When the test code is null or empty, the items are tagged with "FT".
			testCode = "FT";
		}
		if (o != null)
		{
			// The three index items are written with 6 added to the stored value, so a CardiacI of
			// -2 appears as 4. The coefficients and age-related values are written unchanged.
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "CI", 1, "Cardiac Index", step, (o.CardiacI + 6).ToString() ?? "");
			if (output_mode == 0)
			{
				dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "CCA", 1, "Cardiac Age Related", step, o.CardiacCA.ToString() ?? "");
			}
			if (output_mode == 0)
			{
				dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "CC", 1, "Cardiac Coefficient", step, o.Cardiac.ToString() ?? "");
			}
			if (output_mode == 0)
			{
				dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "CC1", 1, "Cardiac1 Coefficient", step, o.Cardiac1.ToString() ?? "");
			}
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "VI", 1, "Vascular Index", step, (o.VascularI + 6).ToString() ?? "");
			if (output_mode == 0)
			{
				dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "VCA", 1, "Vascular Age Related", step, o.VascularCA.ToString() ?? "");
			}
			if (output_mode == 0)
			{
				dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "VC", 1, "Vascular Coefficient", step, o.Vascular.ToString() ?? "");
			}
			if (output_mode == 0)
			{
				dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "TC", 1, "Training(Fitness) Coefficient", step, o.Teaning.ToString() ?? "");
			}
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "TI", 1, "Training(Fitness) Index", step, (o.TeaningI + 6).ToString() ?? "");
			if (output_mode == 0)
			{
				dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "TCA", 1, "Training(Fitness) Age Related", step, o.TeaningCA.ToString() ?? "");
			}
			// The six arrays must all be set and hold at least one element before ToXML runs. A
			// null or empty array throws here, and so does every call made after Dispose.
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "A1", 1, "A1", step, o.a1![0].ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "A2", 1, "A2", step, o.a2![0].ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "B1", 1, "B1", step, o.b1![0].ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "B2", 1, "B2", step, o.b2![0].ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "L1", 1, "L1", step, o.l1![0].ToString() ?? "");
			dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "L2", 1, "L2", step, o.l2![0].ToString() ?? "");
			dssb += base.ToXML(testCode, output_mode);
			// Length counts all the elements of the matrix, so a matrix with zero columns or zero
			// rows skips the curve.
			if (output_mode == 0 && o.training != null && o.training.Length > 0)
			{
				string curve = "";
				// Only row 0 is read, across all its columns. For example, a 2 by 3 matrix whose
				// first row is 1.5, 2, 3 gives "1.5,2,3" with a count of 3.
				for (int i = 0; i < o.training.GetLength(1); i++)
				{
					if (i == 0)
					{
						// Invariant culture keeps a decimal point in each value, so the comma only
						// separates entries.
						curve += o.training[0, i].ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
					else
					{
						curve = curve + "," + o.training[0, i].ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				dssb = DTDOResultXML.AddItem(output_mode, dssb, testCode, "CURVE", 4, "FitnessCurve", step, curve ?? "", "", "", o.training.GetLength(1), null);
			}
		}
		return dssb;
	}

	public override void Dispose()
	{
		training = null;
		l1 = null;
		l2 = null;
		a1 = null;
		a2 = null;
		b1 = null;
		b2 = null;
		CardiacAgeC = null;
		VascularAgeC = null;
		TeaningAgeC = null;
		base.Dispose();
	}
}
