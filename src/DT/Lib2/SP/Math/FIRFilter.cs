using System;

namespace GALRALIX.DT.Lib2.SP.Math
{
	/// <summary>
	/// Windowed-sinc FIR filter design: order + 1 taps (the order is expected even), the ideal
	/// low-pass, high-pass, band-pass or band-stop response between Freq1 and Freq2 (Hz, at Rate)
	/// shaped by a window of WindowFunction.
	/// </summary>
	public class FIRFilter
	{
		public const int LP = 1;
		public const int HP = 2;
		public const int BP = 3;
		public const int BS = 4;

		public const int RECTANGULAR = 4;
		public const int HANNING = 5;
		public const int HAMMING = 6;
		public const int BLACKMAN = 7;

		private int filterType = LP;
		private int windowType = RECTANGULAR;
		private int order = 2;
		private double rate = 1000;
		private double freq1 = 0;
		private double freq2 = 0;
		private int freqPoints = 250;
		private double[] coeff = new double[1];

		public FIRFilter()
		{
		}

		public void SetFilterType(int ft) { filterType = ft; }
		public void SetWindowType(int wt) { windowType = wt; }
		public void SetOrder(int n) { order = n; }
		public void SetRate(double r) { rate = r; }
		public void SetFreq1(double f) { freq1 = f; }
		public void SetFreq2(double f) { freq2 = f; }
		public void SetFreqPoints(int n) { freqPoints = n; }

		public double GetCoeff(int i)
		{
			return i >= 0 && i < coeff.Length ? coeff[i] : 0;
		}

		public void design()
		{
			int m = order / 2;
			coeff = new double[order + 1];

			WindowFunction wf = new WindowFunction();
			if (windowType == HANNING) wf.SetWindowType(WindowFunction.HANNING);
			else if (windowType == HAMMING) wf.SetWindowType(WindowFunction.HAMMING);
			else if (windowType == BLACKMAN) wf.SetWindowType(WindowFunction.BLACKMAN);
			else wf.SetWindowType(WindowFunction.RECTANGULAR);
			double[] w = wf.generate(order + 1);
			// generate fills one side short of the end; the window is symmetric about m.
			w[order] = w[0];

			double f1 = freq1 / rate;
			double f2 = freq2 / rate;
			for (int n = 0; n <= order; n++)
			{
				double h;
				if (filterType == HP) h = Delta(n, m) - LowPass(n - m, f1);
				else if (filterType == BP) h = LowPass(n - m, f2) - LowPass(n - m, f1);
				else if (filterType == BS) h = Delta(n, m) - (LowPass(n - m, f2) - LowPass(n - m, f1));
				else h = LowPass(n - m, f2);
				coeff[n] = h * w[n];
			}
		}

		/// <summary>
		/// Magnitude of the response at FreqPoints + 1 frequencies from 0 to Rate/2.
		/// </summary>
		public double[] filterGain()
		{
			double[] g = new double[freqPoints + 1];
			for (int i = 0; i <= freqPoints; i++)
			{
				double wn = System.Math.PI * i / freqPoints;
				double re = 0, im = 0;
				for (int n = 0; n < coeff.Length; n++)
				{
					re += coeff[n] * System.Math.Cos(wn * n);
					im -= coeff[n] * System.Math.Sin(wn * n);
				}
				g[i] = System.Math.Sqrt(re * re + im * im);
			}
			return g;
		}

		private static double Delta(int n, int m)
		{
			return n == m ? 1 : 0;
		}

		// Ideal low-pass with cutoff fc (a fraction of the rate), sample k from the centre.
		private static double LowPass(int k, double fc)
		{
			if (k == 0) return 2 * fc;
			return System.Math.Sin(2 * System.Math.PI * fc * k) / (System.Math.PI * k);
		}
	}
}
