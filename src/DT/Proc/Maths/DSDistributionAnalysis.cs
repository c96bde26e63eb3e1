/*
 * Derives from Accord's DistributionAnalysis, adding only a parameterless constructor and no other
 * behavior.
 */
using GALRALIX.Lib.Utils;
using Accord.Statistics.Analysis;
using Accord.Math;
using Accord.Statistics;

namespace GALRALIX.DT.Proc.Maths
{
    public class DSDistributionAnalysis : Accord.Statistics.Analysis.DistributionAnalysis
    {
        public DSDistributionAnalysis()
        { }



    }
}
