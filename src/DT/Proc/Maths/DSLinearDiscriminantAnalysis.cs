/*
 * Derives from Accord's LinearDiscriminantAnalysis, adding only a parameterless constructor and no
 * other behavior.
 */
using GALRALIX.Lib.Utils;
using Accord.Statistics.Analysis;
using Accord.Math;
using Accord.Statistics;

namespace GALRALIX.DT.Proc.Maths
{
    public  class DSLinearDiscriminantAnalysis : Accord.Statistics.Analysis.LinearDiscriminantAnalysis

    {
        public DSLinearDiscriminantAnalysis()
        { }

    }
}
