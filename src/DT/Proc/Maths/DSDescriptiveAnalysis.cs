/*
 * Thin subclass of Accord's DescriptiveAnalysis that adds only pass-through constructors to the
 * base, either with no arguments or with column names for the analysed variables.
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
    public class DSDescriptiveAnalysis: Accord.Statistics.Analysis.DescriptiveAnalysis{
        
        public DSDescriptiveAnalysis():base() { 
          
        }

        public DSDescriptiveAnalysis(string[] columnNames) : base(columnNames) { 

        }
    }
}
