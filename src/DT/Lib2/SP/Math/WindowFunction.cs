/*
 * Builds tapering window coefficient arrays; a type code, set by number or name, selects the
 * formula generate fills in.
 */
using System;

namespace GALRALIX.DT.Lib2.SP.Math
{
	public class WindowFunction
	{
		public const int RECTANGULAR = 0;
		public const int BARTLETT    = 1;
		public const int HANNING     = 2;
		public const int HAMMING     = 3;
		public const int BLACKMAN    = 4;
		public const int KAISER      = 5;    //not implemented yet

		private int windowType;

		public WindowFunction()
		{

		}

		public void SetWindowType(int wt) { windowType = wt; }
		/// <summary>
		/// Names matching none of the five cases, including any Kaiser name, leave the current type
		/// unchanged.
		/// </summary>
		public void SetWindowType(string w)
		{
			if (w.CompareTo("Rectangular") == 0) { windowType = WindowFunction.RECTANGULAR; }
			if (w.CompareTo("Bartlett") == 0) { windowType = WindowFunction.BARTLETT; }
			if (w.CompareTo("Hanning") == 0) { windowType = WindowFunction.HANNING; }
			if (w.CompareTo("Hamming") == 0) { windowType = WindowFunction.HAMMING; }
			if (w.CompareTo("Blackman") == 0) { windowType = WindowFunction.BLACKMAN; }
		}

		public int GetWindowType() { return windowType; }

		public double[] generate(int nSamples)
	    {
			double[] w = new double[nSamples];
			int half = nSamples/2;
			double pi = System.Math.PI;
			double incr;
			switch (windowType)
			{
				 case BARTLETT:
						 for ( int i=0; i < nSamples; i++ )
						 {
							 // Linear ramp: for nSamples 4, half is 2, giving 0, 0.5, 1, 0.5.
							 w[i] = 1 - ( System.Math.Abs(i-half) / (double)half );	
						 }
						 break;
				 case HANNING:
						 // Dividing by half+1 keeps the ends above zero: for nSamples 4, incr is
						 // pi/3, giving 0.25, 0.75, 1, 0.75.
						 incr = pi/(half+1);
						 for ( int i=-half; i < half; i++ )
						 {	
							 w[half+i] = 0.5+0.5*System.Math.Cos(i*incr);
						 }					
						 break;
				 case HAMMING:
						 // Here incr is pi/half, so the first sample sits at cos(-pi) and equals
						 // 0.08.
						 incr = pi/(half);
						 for ( int i=-half; i < half; i++ )
						 {	
							 w[half+i] = 0.54f + 0.46f*System.Math.Cos(i*incr);
						 } 
						 break;
				 case BLACKMAN:
						 incr = pi/(half);
						 for ( int i=-half; i < half; i++ )
						 {	
									w[half+i] = 0.42f + 0.5f*System.Math.Cos(i*incr) + 0.08f*System.Math.Cos(2*i*incr);
						 }							 
						 break;
				 // KAISER and any unknown type code also fall here, giving all ones.
				 default: // like RECTANGULAR
						 for ( int i=0; i < nSamples; i++ )
						 {
							 w[i] = 1;	
						 } 
						 break;
			}
			return w;
	    }

	}
}
