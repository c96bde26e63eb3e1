/*
 * Computes a continuous wavelet transform of a real signal, one frequency per call. InitCWT must
 * run first: it fixes the signal length N, the wavelet type, the parameter w0 and the sampling
 * rate. It also allocates the kernel buffers pReal and pImag, each of length 2N-1, and the
 * spectrum buffer of length N. Each public CwtTrans call turns the frequency into a scale with
 * HzToScale and samples the wavelet at that scale into the kernel buffers. It then calls the
 * private CwtTrans overload once per output position, which convolves the data with the kernel and
 * extends the signal past both ends by mirroring or by constant padding. After CloseCWT drops the
 * buffers, InitCWT must run again before any transform.
 */
using System;
using System.Collections.Generic;


namespace GALRALIX.DT.Proc.Maths
{
    public class DSCWT
    {
        DSCWTScaleType ScaleType;
        DSCWTWavelet Wavelet;
        /// <summary>
        /// Sampling rate read by HzToScale; InitCWT replaces it only when given a nonzero rate, so
        /// passing 0 keeps the previous value (0 on a fresh instance).
        /// </summary>
        double SR;
        double MinFreq;
        double MaxFreq;
        double FreqInterval;
        /// <summary>
        /// Wavelet parameter from InitCWT; MORLFULL uses it for its carrier and its offset term,
        /// and HzToScale uses it for that wavelet's scale.
        /// </summary>
        double w0;

        /// <summary>
        /// N: the number of data samples each transform reads and the number of spectrum values it
        /// writes.
        /// </summary>
        int SignalSize;
        IList<Double> pData;
        /// <summary>
        /// Output buffer of N values; the public CwtTrans returns this same list, so the next call
        /// overwrites what an earlier caller is holding.
        /// </summary>
        IList<Double> pCwtSpectrum;
        /// <summary>
        /// Sampled wavelet for offsets -(N-1)..N-1, stored at index N-1+offset, so index N-1 is
        /// offset 0. pImag uses the same layout and is only read for MORLPOW and MORLFULL.
        /// </summary>
        IList<Double> pReal;
        IList<Double> pImag;

        /// <summary>
        /// Set when the kernel was cut short because its values fell below 1e-7; PrecisionSize then
        /// holds the cut-off offset, and otherwise it holds N.
        /// </summary>
        bool IsPrecision;
        int PrecisionSize;
        /// <summary>
        /// Boundary settings from the last public CwtTrans call, read by the private overload for
        /// positions outside 0..N-1.
        /// </summary>
        bool IsPeriodicBoundary;
        double LeftVal;
        double RightVal;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GALRALIX.DT.Proc.Maths.DSCWT"/> class.
        /// </summary>
        public DSCWT()    
        {
            ScaleType = DSCWTScaleType.LINEAR_SCALE;
            pCwtSpectrum = null;
            pReal = null;
            pImag = null;
        }

        /// <summary>
        /// Drops the buffer references in the same way as CloseCWT.
        /// </summary>
        ~DSCWT()     
        {
            if (pReal != null)
            {
                pReal = null;
            }

            if (pImag != null)
            {
                pImag = null;
            }

            if (pCwtSpectrum != null)
            {
                pCwtSpectrum = null;
            }
            
        }

        //-----------------------------------------------------------------
        //! Инициализация необходимой памяти для проведения вейвлет-преобразования
        public void InitCWT(Int32 size, DSCWTWavelet wavelet, Double w, Double sampling_rate)   
        {
            SignalSize = size;
            //Wavelet characteristic frequency. Only for wavelets 'Morlet (complex)' (MORLPOW) and 'Full Morlet (complex)' (MORLFULL) must be >=5
            if (sampling_rate != 0) {
                SR = sampling_rate;
            }
            w0 = w;

            // 2N-1 slots cover every offset between two positions of an N-sample signal; for N=4
            // that is 7 slots, with offsets -3..3 at indices 0..6.
            pReal = new Double[2 * SignalSize - 1];
            pImag = new Double[2 * SignalSize - 1];
            pCwtSpectrum = new Double[SignalSize];

            Wavelet = wavelet;

            for (int i = 0; i < 2 * SignalSize - 1; i++)
            {
                pReal[i] = 0;
                pImag[i] = 0;
            }

        }

        //-----------------------------------------------------------------
        //! Освовобождение памяти
        public void CloseCWT()     
        {
            if (pReal != null)
            {
                pReal = null;
            }

            if (pImag != null)
            {
                pImag = null;
            }

            if (pCwtSpectrum != null)
            {
                pCwtSpectrum = null;
            }
        }

        /// <summary>
        /// The scale is a per-wavelet coefficient times the sampling rate, divided by the
        /// frequency. For MHAT at sr=250 and f=10 this gives 0.22222*250/10 ≈ 5.56. MORL and
        /// MORLPOW use a coefficient of 1, MORLFULL's coefficient grows with w, and any unlisted
        /// wavelet gives 0.
        /// </summary>
        public double HzToScale(double f, double sr, DSCWTWavelet wavelet, double w)      
        {
            double scale;
            switch (wavelet)
            {
                case DSCWTWavelet.MHAT:
                    scale = 0.22222 * sr;
                    break;
                case DSCWTWavelet.INV:
                    scale = 0.15833 * sr;
                    break;
                case DSCWTWavelet.MORL:
                case DSCWTWavelet.MORLPOW:
                    scale = (Double)sr;
                    break;
                case DSCWTWavelet.MORLFULL:
                    scale = sr * w * 0.1589;
                    break;
                case DSCWTWavelet.GAUS:
                    scale = 0.2 * sr;
                    break;
                case DSCWTWavelet.GAUS1:
                    scale = 0.16 * sr;
                    break;
                case DSCWTWavelet.GAUS2:
                    scale = 0.224 * sr;
                    break;
                case DSCWTWavelet.GAUS3:
                    scale = 0.272 * sr;
                    break;
                case DSCWTWavelet.GAUS4:
                    scale = 0.316 * sr;
                    break;
                case DSCWTWavelet.GAUS5:
                    scale = 0.354 * sr;
                    break;
                case DSCWTWavelet.GAUS6:
                    scale = 0.388 * sr;
                    break;
                case DSCWTWavelet.GAUS7:
                    scale = 0.42 * sr;
                    break;
                default:
                    scale = 0;
        	        break;
            }

            return scale / f;
        }

        //-----------------------------------------------------------------
        //! Непрерывное вейвлет-преоборазование для определенной частоты 
        public IList<double> CwtTrans(IList<double> data, double freq, bool periodicboundary = true, double lval = 0, double rval = 0) {
            // periodicboundary true mirrors the data at both ends. False pads with lval on the
            // left and rval on the right; a pad value of exactly 0 means the first or last sample
            // is used instead.
            IsPeriodicBoundary = periodicboundary;
            LeftVal = lval;
            RightVal = rval;
            // The truncation state is reset on every call because it depends on the scale.
            IsPrecision = false;
            PrecisionSize = 0;

            double _x, _sinw=0, _cosw=0;
            Double scale = HzToScale(freq, SR, Wavelet, w0);

            // Samples the non-negative half of the kernel, with offset x evaluated at _x =
            // x/scale; scale 5 puts offset 10 at _x = 2.
            for (int x=0; x<SignalSize; x++) {
                _x = x/scale;
                // Wavelets placed strictly between MHAT and MORLFULL in the enum use a carrier
                // with the fixed 6.28 factor, and MORLFULL uses w0 instead; every other wavelet
                // ignores _sinw and _cosw.
                if ((Wavelet > DSCWTWavelet.MHAT) && (Wavelet < DSCWTWavelet.MORLFULL)) {
                    _sinw = Math.Sin(6.28*_x);
       	 	        _cosw = Math.Cos(6.28*_x);
       	 	    }
                if (Wavelet == DSCWTWavelet.MORLFULL)  {
                    _sinw = Math.Sin(w0*_x);
                    _cosw = Math.Cos(w0*_x);
                }

                switch (Wavelet)
                {
                    case DSCWTWavelet.MHAT:
                        pReal[SignalSize-1+x] = Math.Exp(-_x*_x/2)*(-_x*_x+1);
                        break;
                    case DSCWTWavelet.INV:
                        pReal[SignalSize - 1 + x] = _x * Math.Exp(-_x* _x / 2);
                        break;
                    case DSCWTWavelet.MORL:
                        pReal[SignalSize-1+x] = Math.Exp(-_x*_x/2)*(_cosw-_sinw);
                        break;
                    case DSCWTWavelet.MORLPOW:
                        pReal[SignalSize-1+x] = Math.Exp(-_x*_x/2)* _cosw;
        	 	        pImag[SignalSize-1+x] = Math.Exp(-_x*_x/2)* _sinw;
                        break;
                    case DSCWTWavelet.MORLFULL:
                        pReal[SignalSize-1+x] = Math.Exp(-_x*_x/2)*(_cosw - Math.Exp(-w0*w0/2));
        	 	        pImag[SignalSize-1+x] = Math.Exp(-_x*_x/2)*(_sinw - Math.Exp(-w0*w0/2)); 
                        break;
                    case DSCWTWavelet.GAUS:
                        pReal[SignalSize - 1 + x] = Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS1:
                        pReal[SignalSize - 1 + x] = -_x * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS2:
                        pReal[SignalSize - 1 + x] = (_x * _x - 1) * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS3:
                        pReal[SignalSize - 1 + x] = (2 * _x + _x - _x * _x * _x) * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS4:
                        pReal[SignalSize - 1 + x] = (3 - 6 * _x * _x + _x * _x * _x * _x) * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS5:
                        pReal[SignalSize - 1 + x] = (-15 * _x + 10 * _x * _x * _x - _x * _x * _x * _x * _x) * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS6:
                        pReal[SignalSize - 1 + x] = (-15 + 45 * _x * _x - 15 * _x * _x * _x * _x + _x * _x * _x * _x * _x * _x) * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS7:
                        pReal[SignalSize - 1 + x] = (105 * _x - 105 * _x * _x * _x + 21 * _x * _x * _x * _x * _x - _x * _x * _x * _x * _x * _x * _x) * Math.Exp(-_x * _x / 2);
                        break;
                }

                // Counts samples whose magnitude is under 1e-7. The count is never reset, so
                // near-zero values at zero crossings close to the centre count as well as the
                // decayed tail.
                if (Math.Abs(pReal[SignalSize-1+x]) < 0.0000001) {
                    PrecisionSize++;
                }

                // Once more than 15 such samples have been seen, PrecisionSize becomes the current
                // offset and the remaining offsets are not written. If the 16th small sample falls
                // at x=40, offsets 0..40 are written and PrecisionSize is 40.
                if (PrecisionSize > 15) {
                    PrecisionSize = x;
                    IsPrecision = true;
                    break;
                }
            }

            // Without truncation, the kernel reaches the full offset N-1.
            if (!IsPrecision) {
                PrecisionSize = SignalSize;
            }

            // Fills the negative offsets -(PrecisionSize-1)..-1 with the same formulas, so the
            // kernel reaches equally far on both sides of the centre.
            for (int x=-(PrecisionSize-1); x<0; x++) {
                _x = x/scale;
                if ((Wavelet > DSCWTWavelet.MHAT) && (Wavelet < DSCWTWavelet.MORLFULL)) {
                    _sinw = Math.Sin(6.28*_x);
        	    	_cosw = Math.Cos(6.28*_x);
        	    }

                if (Wavelet == DSCWTWavelet.MORLFULL)  {
                    _sinw = Math.Sin(w0*_x);
                    _cosw = Math.Cos(w0*_x);
                }

                switch (Wavelet)
                {
                    case DSCWTWavelet.MHAT:
                        pReal[SignalSize - 1 + x] = Math.Exp(-_x * _x / 2) * (-_x * _x + 1);
                        break;
                    case DSCWTWavelet.INV:
                        pReal[SignalSize - 1 + x] = _x * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.MORL:
                        pReal[SignalSize - 1 + x] = Math.Exp(-_x * _x / 2) * (_cosw - _sinw);
                        break;
                    case DSCWTWavelet.MORLPOW:
                        pReal[SignalSize - 1 + x] = Math.Exp(-_x*_x/2)* _cosw;
        		        pImag[SignalSize-1+x] = Math.Exp(-_x*_x/2)* _sinw;
                        break;
                    case DSCWTWavelet.MORLFULL:
                        pReal[SignalSize-1+x] = Math.Exp(-_x*_x/2)*(_cosw - Math.Exp(-w0*w0/2));
                    	pImag[SignalSize-1+x] = Math.Exp(-_x*_x/2)*(_sinw - Math.Exp(-w0*w0/2));
                        break;
                    case DSCWTWavelet.GAUS:
                        pReal[SignalSize - 1 + x] = Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS1:
                        pReal[SignalSize - 1 + x] = -_x * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS2:
                        pReal[SignalSize - 1 + x] = (_x * _x - 1) * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS3:
                        pReal[SignalSize - 1 + x] = (2 * _x + _x - _x * _x * _x) * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS4:
                        pReal[SignalSize - 1 + x] = (3 - 6 * _x * _x + _x * _x * _x * _x) * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS5:
                        pReal[SignalSize - 1 + x] = (-15 * _x + 10 * _x * _x * _x - _x * _x * _x * _x * _x) * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS6:
                        pReal[SignalSize - 1 + x] = (-15 + 45 * _x * _x - 15 * _x * _x * _x * _x + _x * _x * _x * _x * _x * _x) * Math.Exp(-_x * _x / 2);
                        break;
                    case DSCWTWavelet.GAUS7:
                        pReal[SignalSize - 1 + x] = (105 * _x - 105 * _x * _x * _x + 21 * _x * _x * _x * _x * _x - _x * _x * _x * _x * _x * _x * _x) * Math.Exp(-_x * _x / 2);
                        break;
                    }
            }

            // data must hold at least N values, because the overload reads data[0..N-1] for every
            // position.
            pData = data;
            for (int x=0; x<SignalSize; x++) {
                pCwtSpectrum[x] = CwtTrans(x, scale);
            }
            return pCwtSpectrum;
        }

        //-----------------------------------------------------------------
        double CwtTrans(int x, double scale) {
            double sum_re = 0;
            double sum_im = 0;
            // Data index i pairs with kernel index N-1-x+i, which is offset i-x. When the kernel
            // is truncated, i runs only from x-(PrecisionSize-1) up to x+PrecisionSize-1; for x=50
            // and PrecisionSize=20 that is i from 31 to 69.
            for (int i=0; i<SignalSize; i++) {
                if (IsPrecision)
                {
                    if (i < x - (PrecisionSize - 1)) i = x - (PrecisionSize - 1);
                    if (i >= PrecisionSize + x) break;
                }
                sum_re += pReal[SignalSize-1-x+i] * pData[i];

                if ((Wavelet == DSCWTWavelet.MORLPOW) || (Wavelet == DSCWTWavelet.MORLFULL)) 
                    sum_im += pImag[SignalSize-1-x+i] * pData[i];
            }

            // Left extension: kernel indices N-PrecisionSize..N-2-x are offsets that land on
            // positions p = x+offset below 0. In mirror mode position p reads data[-p]; with N=10,
            // x=0 and no truncation, indices 0..8 read data[9] down to data[1]. Otherwise LeftVal
            // is used, or data[0] when LeftVal is 0.
            for (int i=SignalSize-PrecisionSize; i<SignalSize-1-x; i++) {				 
                if (IsPeriodicBoundary) {
                    sum_re += pReal[i] * pData[SignalSize-1-i-x];
                } else {
                    if (LeftVal != 0) {
                        sum_re += pReal[i] * LeftVal;
                    } else {
                        sum_re += pReal[i] * pData[0];
                    }
                }

                if ((Wavelet == DSCWTWavelet.MORLPOW) || (Wavelet == DSCWTWavelet.MORLFULL))  {
                    if (IsPeriodicBoundary) {
                        sum_im += pImag[i] * pData[SignalSize-1-i-x];
                    } else {
                        if (LeftVal != 0) {
                            sum_im += pImag[i] * LeftVal;
                        } else {
                            sum_im += pImag[i] * pData[0];
                        }
                    }
                }
            }

            // Right extension: kernel indices from 2N-1-x up to N+PrecisionSize-2 land on
            // positions p from N up to x+PrecisionSize-1. Mirror mode reads data[2N-2-p] through
            // ni, so p=N reads data[N-2] and p=N+1 reads data[N-3]. Otherwise RightVal is used, or
            // data[N-1] when RightVal is 0.
            int ni=0;							 // Рассчёт сворачивания для положительных значений массива.
            for (int i=2*SignalSize - (x+1); i<SignalSize+PrecisionSize-1; i++) {
                if (IsPeriodicBoundary) {
                    sum_re += pReal[i] * pData[SignalSize-2-ni];
                } else {
                    if (RightVal != 0) {
                        sum_re += pReal[i] * RightVal; 
                    } else {
                        sum_re += pReal[i] * pData[SignalSize-1];
                    }
                }

                if ((Wavelet == DSCWTWavelet.MORLPOW) || (Wavelet==DSCWTWavelet.MORLFULL))  {
                    if (IsPeriodicBoundary) {
                        sum_im += pImag[i]*pData[SignalSize-2-ni];
                    } else {
                        if (RightVal != 0) {
                            sum_im += pImag[i]*RightVal;
                        } else {
                            sum_im += pImag[i]*pData[SignalSize-1];
                        }
                    }
                }
                ni++;
            }
    
            // MORL scales the real sum, MORLPOW and MORLFULL take the modulus sqrt(re²+im²) times
            // their own constant, and every other wavelet returns the real sum unchanged.
            double cwt_p=0;
            switch(Wavelet)
            {
                case DSCWTWavelet.MORL: 
                    cwt_p = 1/(Math.Sqrt(6.28)); 
                    cwt_p *= sum_re; 
                    break; 
                case DSCWTWavelet.MORLPOW: 
                    cwt_p = Math.Sqrt(sum_re*sum_re + sum_im*sum_im); 
                    cwt_p *= 1/Math.Sqrt(6.28); 
                    break; 
                case DSCWTWavelet.MORLFULL: 
                    cwt_p = Math.Sqrt(sum_re*sum_re + sum_im*sum_im); 
                    cwt_p *= 1/Math.Pow(3.14,0.25); 
                    break;
                default : 
                    cwt_p = sum_re;
            	    break;
            }

            // Applies the 1/sqrt(scale) factor; at scale 4 the result is halved.
            cwt_p = (1/Math.Sqrt(scale))*cwt_p;
            return cwt_p;
        }

        //-----------------------------------------------------------------
        public int GetFreqRange()
        {
            // Returns the number of frequency steps from MinFreq to MaxFreq inclusive, truncated
            // to an integer: linear with Min 1, Max 10 and interval 0.5 gives (10+0.5-1)/0.5 = 19.
            // The log form does the same on natural logarithms, so FreqInterval is then a step in
            // ln(frequency). Any other scale type gives 0.
            if (ScaleType == DSCWTScaleType.LINEAR_SCALE)
            {
                return (int)((MaxFreq + FreqInterval - MinFreq) / FreqInterval);
            }
            if (ScaleType == DSCWTScaleType.LOG_SCALE)
            {
                return (int)((Math.Log(MaxFreq) + FreqInterval - Math.Log(MinFreq)) / FreqInterval);
            }
            return 0;
        }

        //-----------------------------------------------------------------
        public double GetMinFreq()
        {
            return MinFreq;
        }
        //-----------------------------------------------------------------
        public double GetMaxFreq()
        {
            return MaxFreq;
        }
        //-----------------------------------------------------------------
        public double GetFreqInterva()
        {
            return FreqInterval;
        }


    }
}
