/*
 * Subclass of Accord's MultipleLinearRegressionAnalysis whose only constructor forwards the
 * intercept flag, which defaults to no intercept term, so callers must pass true to fit one.
 */
using Accord.Math;
using Accord.Statistics;
using Accord.Math.Decompositions;


using Accord.Statistics.Analysis;
using Accord.Statistics.Testing;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Models.Regression.Fitting;

namespace GALRALIX.DT.Proc.Maths
{
    public class DSLinearRegressionAnalysis: Accord.Statistics.Analysis.MultipleLinearRegressionAnalysis
    {

        public DSLinearRegressionAnalysis(bool intercept = false) : base(intercept)
        {
        }
    }


}
