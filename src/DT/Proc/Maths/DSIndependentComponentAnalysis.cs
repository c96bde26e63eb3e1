using System.Linq;



using GALRALIX.Lib.Utils;


using Accord.MachineLearning;
using Accord.Math;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Accord.Statistics.Analysis.ContrastFunctions;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Distributions.Fitting;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Models.Regression;




namespace GALRALIX.DT.Proc.Maths
{
    public class DSIndependentComponentAnalysis : Accord.Statistics.Analysis.IndependentComponentAnalysis
    {
        /// <summary>
        /// Gets the multivariate regression object that converts data points
        ///   from the whitened space into the feature space (demixing data).
        /// </summary>
        /// 
        public MultivariateLinearRegression Demix { get; set; }


        //
        // Summary:
        //     Initializes a new instance of the DSIndependentComponentAnalysis class.
        //
        // Parameters:
        //   method:
        //     The analysis method used to prepare the data.
        //
        //   algorithm:
        //     The algorithm for performing independent component analysis.
        public DSIndependentComponentAnalysis(AnalysisMethod method = AnalysisMethod.Center, IndependentComponentAlgorithm algorithm = IndependentComponentAlgorithm.Deflation)
            : base(method, algorithm)
        {
            // Logcosh is set as the contrast function instead of the base default.
            this.Contrast = new Logcosh();
        }


        public override double[][] Transform(double[][] data)
        {
            // Falls back to the base transform when there is no learned Demix or no data.
            if (this.Demix == null || data == null)
                return base.Transform(data);
            return this.Demix.Transform(data);
        }
        /// <summary>
        /// Returns null when there is no learned Demix or no data.
        /// </summary>
        public  virtual double[][] Revert(double[][] data)
        {
            if (this.Demix == null || data == null)
                return null;

            // A new inverse of Demix is computed on every call.
            return this.Demix.Inverse().Transform(data);
        }



        public virtual MultivariateLinearRegression Learn(double[][] data, double[] weights = null)
        {
            // The learned demixing is stored so Transform and Revert use it.
            this.Demix = base.Learn(data, weights);
            return this.Demix;
        }

        /// <summary>
        /// This is the same as Learn.
        /// </summary>
        public virtual MultivariateLinearRegression Learn1(double[][] data, double[] weights = null)
        {
          
            this.Demix = base.Learn(data, weights);
            return this.Demix;
        }





        /// <summary>
        /// TransformT expects data with features in rows and samples in columns. It transposes on
        /// the way in and on the way out.
        /// </summary>
        public virtual double[][] TransformT(double[][] data)
        {
            //	从当前项中取出当前所有特征数据
            double[][] src = data != null ? DSMatrix.T(data) : null;

            double[][] matrix = this.Transform(src);

            return matrix != null ? DSMatrix.T(matrix) : null;
        }
        public virtual double[][] RevertT(double[][] data)
        {
            //	从当前项中取出当前所有特征数据
            double[][] src = data != null ? DSMatrix.T(data) : null;

            double[][] matrix = this.Revert(src);

            return matrix != null ? DSMatrix.T(matrix) : null;
        }

        /// <summary>
        /// The input is transposed so each sample becomes a row before learning.
        /// </summary>
        public virtual MultivariateLinearRegression LearnT(double[][] data, double[] weights = null)
        {
            //	从当前项中取出当前所有特征数据
            double[][] pmatrix = data != null ? DSMatrix.T(data) : null;

            return this.Learn(pmatrix, weights);
        }



    }
}
