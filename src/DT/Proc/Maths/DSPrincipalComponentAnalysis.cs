/*
 * Extends Accord's PrincipalComponentAnalysis so that the regression returned by learning is kept
 * in Demix and reused. Learn fills Demix. Transform then maps data through Demix, and Revert maps
 * it through Demix's Inverse(). While Demix is unset or the data is null, both fall back to the
 * base class. The T variants pass their input through DSMatrix.T before delegating and pass a
 * non-null result through DSMatrix.T again.
 */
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
    public class DSPrincipalComponentAnalysis : Accord.Statistics.Analysis.PrincipalComponentAnalysis
    {
        /// <summary>
        /// Gets the multivariate regression object that converts data points
        ///   from the whitened space into the feature space (demixing data).
        /// </summary>
        /// 
        public MultivariateLinearRegression Demix { get; set; }

        public DSPrincipalComponentAnalysis(PrincipalComponentMethod method = PrincipalComponentMethod.Center, bool whiten = false, int numberOfOutputs = 0)
            : base(method, whiten, numberOfOutputs)
        {
        }

        /// <summary>
        /// Falls back to the base PCA when no Demix is set or the data is null.
        /// </summary>
        public override double[][] Transform(double[][] data)
        {
            if (this.Demix == null || data == null)
                return base.Transform(data);

            return this.Demix.Transform(data);
        }
        /// <summary>
        /// Without Demix this defers to base.Revert. Otherwise Demix.Inverse() is rebuilt on every
        /// call.
        /// </summary>
        public override double[][] Revert(double[][] data)
        {
            if (this.Demix == null || data == null)
                return base.Revert(data);

            return this.Demix.Inverse().Transform(data);
        }



        /// <summary>
        /// Must run before Transform and Revert use Demix; until then they behave as the base PCA.
        /// Calling it again replaces Demix.
        /// </summary>
        public virtual MultivariateLinearRegression Learn(double[][] data, double[] weights = null)
        {
            this.Demix = base.Learn(data, weights);
            return this.Demix;
        }




        public virtual double[][] TransformT(double[][] data)
        {
            //	从当前项中取出当前所有特征数据
            double[][] src = data != null ? DSMatrix.T(data) : null;

            double[][] matrix = this.Transform(src);

            // A null result is returned as null without the second DSMatrix.T pass.
            return matrix != null ? DSMatrix.T(matrix) : null;
        }
        public virtual double[][] RevertT(double[][] data)
        {
            //	从当前项中取出当前所有特征数据
            double[][] src = data != null ? DSMatrix.T(data) : null;

            double[][] matrix = this.Revert(src);

            return matrix != null ? DSMatrix.T(matrix) : null;
        }

        public virtual MultivariateLinearRegression LearnT(double[][] data, double[] weights = null)
        {
            //	从当前项中取出当前所有特征数据
            double[][] pmatrix = data != null ? DSMatrix.T(data) : null;

            return this.Learn(pmatrix, weights);
        }



    }
}
