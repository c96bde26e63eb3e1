using System;
using System.Numerics;

namespace GALRALIX.DT.Lib2.SP.Math
{
	/// <summary>
	/// IIR filter design from an analog prototype (Butterworth or Chebyshev type I) by the
	/// bilinear transform with pre-warped edges. Low-pass uses Freq2 as its edge, high-pass Freq1,
	/// band-pass and band-stop the band Freq1..Freq2 (for these the prototype has order/2 poles).
	/// The result is y[n] = sum A[j] x[n-j] - sum(j>=1) B[j] y[n-j], with B[0] = 1.
	/// </summary>
	public class IIRFilter
	{
		public const int LP = 1;
		public const int HP = 2;
		public const int BP = 3;
		public const int BS = 4;

		public const int BUTTERWORTH = 4;
		public const int CHEBYSHEV = 5;

		private int filterType = LP;
		private int prototype = BUTTERWORTH;
		private int order = 2;
		private double rate = 1000;
		private double freq1 = 0;
		private double freq2 = 0;
		private double ripple = 1;
		private int freqPoints = 250;
		private double[] aCoeff = new double[] { 1 };
		private double[] bCoeff = new double[] { 1 };

		public IIRFilter()
		{
		}

		public void SetFilterType(int ft) { filterType = ft; }
		public void SetPrototype(int p) { prototype = p; }
		public void SetOrder(int n) { order = n; }
		public void SetRate(double r) { rate = r; }
		public void SetFreq1(double f) { freq1 = f; }
		public void SetFreq2(double f) { freq2 = f; }
		/// <summary>
		/// Pass-band ripple of the Chebyshev prototype, in dB.
		/// </summary>
		public void SetRipple(double r) { ripple = r; }
		public void SetFreqPoints(int n) { freqPoints = n; }

		public double GetACoeff(int i)
		{
			return i >= 0 && i < aCoeff.Length ? aCoeff[i] : 0;
		}

		public double GetBCoeff(int i)
		{
			return i >= 0 && i < bCoeff.Length ? bCoeff[i] : 0;
		}

		public void design()
		{
			bool band = filterType == BP || filterType == BS;
			int n = band ? order / 2 : order;
			aCoeff = new double[order + 1];
			bCoeff = new double[order + 1];
			aCoeff[0] = 1;
			bCoeff[0] = 1;
			if (n <= 0) return;

			// analog low-pass prototype with a cut-off of 1 rad/s
			double eps = 0;
			Complex[] proto = new Complex[n];
			if (prototype == CHEBYSHEV)
			{
				eps = System.Math.Sqrt(System.Math.Pow(10, ripple / 10) - 1);
				double mu = Asinh(1 / eps) / n;
				for (int k = 0; k < n; k++)
				{
					double th = System.Math.PI * (2 * k + 1) / (2 * n);
					proto[k] = new Complex(-System.Math.Sinh(mu) * System.Math.Sin(th), System.Math.Cosh(mu) * System.Math.Cos(th));
				}
			}
			else
			{
				for (int k = 0; k < n; k++)
				{
					double th = System.Math.PI * (2 * k + n + 1) / (2 * n);
					proto[k] = new Complex(System.Math.Cos(th), System.Math.Sin(th));
				}
			}

			double fs2 = 2 * rate;
			double w1 = fs2 * System.Math.Tan(System.Math.PI * freq1 / rate);
			double w2 = fs2 * System.Math.Tan(System.Math.PI * freq2 / rate);
			double w0 = System.Math.Sqrt(w1 * w2);
			double bw = w2 - w1;

			// analog poles and zeros of the wanted shape, then their places in z
			var poles = new System.Collections.Generic.List<Complex>();
			var zeros = new System.Collections.Generic.List<Complex>();
			foreach (Complex p in proto)
			{
				if (filterType == HP)
				{
					poles.Add(Bilinear(w1 / p, fs2));
					zeros.Add(Complex.One);
				}
				else if (filterType == BP)
				{
					Complex h = p * bw / 2;
					Complex d = Complex.Sqrt(h * h - w0 * w0);
					poles.Add(Bilinear(h + d, fs2));
					poles.Add(Bilinear(h - d, fs2));
					zeros.Add(Complex.One);
					zeros.Add(-Complex.One);
				}
				else if (filterType == BS)
				{
					Complex h = bw / (2 * p);
					Complex d = Complex.Sqrt(h * h - w0 * w0);
					poles.Add(Bilinear(h + d, fs2));
					poles.Add(Bilinear(h - d, fs2));
					zeros.Add(Bilinear(new Complex(0, w0), fs2));
					zeros.Add(Bilinear(new Complex(0, -w0), fs2));
				}
				else
				{
					poles.Add(Bilinear(w2 * p, fs2));
					zeros.Add(-Complex.One);
				}
			}

			double[] a = Expand(zeros);
			double[] b = Expand(poles);

			// unit gain where the pass band is: DC, Nyquist, or the band centre
			double wr = 0;
			if (filterType == HP) wr = System.Math.PI;
			else if (filterType == BP) wr = 2 * System.Math.Atan(w0 / fs2);
			double g = Magnitude(a, b, wr);
			// an even-order Chebyshev starts at the bottom of its ripple
			if (prototype == CHEBYSHEV && n % 2 == 0) g *= System.Math.Sqrt(1 + eps * eps);
			for (int i = 0; i < a.Length && i <= order; i++) aCoeff[i] = g != 0 ? a[i] / g : a[i];
			for (int i = 0; i < b.Length && i <= order; i++) bCoeff[i] = b[i];
		}

		/// <summary>
		/// Magnitude of the response at FreqPoints + 1 frequencies from 0 to Rate/2.
		/// </summary>
		public double[] filterGain()
		{
			double[] g = new double[freqPoints + 1];
			for (int i = 0; i <= freqPoints; i++)
			{
				g[i] = Magnitude(aCoeff, bCoeff, System.Math.PI * i / freqPoints);
			}
			return g;
		}

		private static Complex Bilinear(Complex s, double fs2)
		{
			return (fs2 + s) / (fs2 - s);
		}

		// Coefficients of prod(1 - r z^-1), real parts (the roots come in conjugate pairs).
		private static double[] Expand(System.Collections.Generic.List<Complex> roots)
		{
			Complex[] c = new Complex[roots.Count + 1];
			c[0] = Complex.One;
			for (int i = 1; i < c.Length; i++) c[i] = Complex.Zero;
			for (int k = 0; k < roots.Count; k++)
			{
				for (int i = k + 1; i >= 1; i--) c[i] -= roots[k] * c[i - 1];
			}
			double[] r = new double[c.Length];
			for (int i = 0; i < c.Length; i++) r[i] = c[i].Real;
			return r;
		}

		private static double Magnitude(double[] a, double[] b, double w)
		{
			Complex num = Complex.Zero, den = Complex.Zero;
			for (int i = 0; i < a.Length; i++) num += a[i] * Complex.Exp(new Complex(0, -w * i));
			for (int i = 0; i < b.Length; i++) den += b[i] * Complex.Exp(new Complex(0, -w * i));
			return den.Magnitude == 0 ? 0 : num.Magnitude / den.Magnitude;
		}

		private static double Asinh(double x)
		{
			return System.Math.Log(x + System.Math.Sqrt(x * x + 1));
		}
	}
}
