/*
 * Computes short-time spectra of one input signal. Samples go into a ring of Period slots. Every
 * Refres samples, the newest Period values (fewer during warm-up) are optionally mean-corrected
 * and handed to MakeSpectrum1. Process emits four signals with one element per computed spectrum:
 * the amplitude array, the dataPhr and dataPhi arrays, and the frequency of the strongest
 * three-bin peak inside BandLow..BandHigh. Init must run first to allocate the ring. Ring position
 * and sample count carry across calls, so spectra keep their spacing across input blocks.
 */
using System;
using System.Runtime;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.SP.Value;

namespace GALRALIX.DT.Lib2.SP
{
  /// <summary>
  /// Spectrum
  /// </summary>
  public class DTSPTransformSpectrum : DTSPTransform
  {
    protected DTSPTransformSpectrumType type = DTSPTransformSpectrumType.FFTr2tb;
    protected DTSPTransformSpectrumType1 type1 = DTSPTransformSpectrumType1.NORNAL;
    protected int period = 64;
    protected int refres = 64;
    protected double rate = 1000;
    protected double bandLow = 2;
    protected double bandHigh = 40;

    protected int removeMeanValue = 0;
    protected int windowType = 0;

    /// <summary>
    /// Samples seen since Init. This count drives both the warm-up window length and the Refres
    /// spacing.
    /// </summary>
    protected int processPos = 0;
    protected int bufferPos = 0;
    protected double[] buffer;

    /// <summary>
    /// Creator
    /// </summary>
    public DTSPTransformSpectrum(GALRALIX.Lib.Ctrl.IDSContext context) 
      : base(context)
    {
      NBInSignals = 1;
      nbOutSignals = 4;
    }

    /// <summary>
    /// Creator
    /// </summary>
    public DTSPTransformSpectrum()
    {
      NBInSignals = 1;
      nbOutSignals = 4;
    }

    /// <summary>
    /// Initialize the transformation
    /// </summary>
    /// <returns></returns>
    public override int Init()
    {
      processPos = 0;
      bufferPos = 0;
      // The ring length equals Period, so changing Period needs another Init.
      buffer = new double[period];
      return 1;
    }

    /// <summary>
    /// Calculate the transformation.
    /// </summary>
    /// <returns></returns>
    public override int Process(DTSPData[] dataArray)
    {
      int res = ProcessStart(dataArray);
      if (res <= 0) return res;

      DTSPData data = dataArray[0];
      // Capacity for the most spectra one call can produce. Example: 200 samples with Refres 64
      // allow 200/64+1 = 4. SetSize later trims to the actual count.
      DTSPData dataAMP = new DTSPData(data.GetSize() / refres + 1);
      DTSPData dataPHR = new DTSPData(data.GetSize() / refres + 1);
      DTSPData dataPHI = new DTSPData(data.GetSize() / refres + 1);
      DTSPData dataFreq = new DTSPData(data.GetSize() / refres + 1);

      double max = 0;
      int bufPos = 0;
      int per = period;
      int ind = 0;
      for (int i = 0; i < data.GetSize(); i++)
      {
        buffer[bufferPos] = data.GetDoubleVal(i);
        // During warm-up only processPos+1 samples exist, so the window shrinks to them. Example:
        // processPos 9 gives per 10.
        if (processPos < period)
          per = processPos + 1;
        else
          per = period;
        // The test runs after the new sample is stored but before processPos advances. With Refres
        // 64, the first spectrum comes on the 65th sample and then every 64 samples. processPos 0
        // never triggers a spectrum.
        if ((processPos > 0) && ((processPos % refres) == 0))
        {
          double mean = 0;
          // The mean is removed only when RemoveMeanValue is exactly 1, and only over the per
          // samples actually used.
          if ((removeMeanValue == 1)&&(type1 != DTSPTransformSpectrumType1.REVERT))
          {
            for (int j = 0; j < per; j++)
            {
              bufPos = (buffer.Length * 4 + bufferPos - j) % buffer.Length;
              mean += buffer[bufPos];
            }
            mean /= per;
          }
          // Work arrays are sized to Period even when per is smaller. Only the first per slots of
          // dataPer are written here.
          DTChannelData dataPer = new DTChannelData(period);
          DTChannelData dataImagay = new DTChannelData(period);
          DTChannelData dataAmp = new DTChannelData(period);
          DTChannelData dataPhr = new DTChannelData(period);
          DTChannelData dataPhi = new DTChannelData(period);
          // Each spectrum type maps to an integer code for MakeSpectrum1. A type not listed keeps
          // 17.
          int fType = 17;
          if (type == DTSPTransformSpectrumType.FFTr2tb)
            fType = 0;
          else if (type == DTSPTransformSpectrumType.FFTr2fb)
            fType = 1;
          else if (type == DTSPTransformSpectrumType.FFTr4tb)
            fType = 2;
          else if (type == DTSPTransformSpectrumType.FFTr4td)
            fType = 3;
          else if (type == DTSPTransformSpectrumType.FFTr4fb)
            fType = 4;
          else if (type == DTSPTransformSpectrumType.FFTr4fd)
            fType = 5;
          else if (type == DTSPTransformSpectrumType.FFTReal)
            fType = 6;
          else if (type == DTSPTransformSpectrumType.FFTRealI)
            fType = 14;
          else if (type == DTSPTransformSpectrumType.FFT_DHTI)
            fType = 7;
          else if (type == DTSPTransformSpectrumType.FFTGoertzel)
            fType = 8;
          else if (type == DTSPTransformSpectrumType.FFTA_ComplexFFT)
            fType = 9;
          else if (type == DTSPTransformSpectrumType.FFTA_ComplexFFT1)
            fType = 10;
          else if (type == DTSPTransformSpectrumType.FFTA_Real)
            fType = 11;
          else if (type == DTSPTransformSpectrumType.FFT_Hartley)
            fType = 12;
          else if (type == DTSPTransformSpectrumType.FFT_HartleyI)
            fType = 15;
          else if (type == DTSPTransformSpectrumType.FFT_FFT)
            fType = 13;
          int sizeOut = 0;
          // With Type1 REVERT no spectrum is built, so ind stays 0 and all four outputs come out
          // empty.
          if(type1!=DTSPTransformSpectrumType1.REVERT)
          {
            for (int j = 0; j < per; j++)
            {
              // j=0 is the newest sample, so dataPer holds the window newest-first.
              bufPos = (buffer.Length * 4 + bufferPos - j) % buffer.Length;
              dataPer[j] = buffer[bufPos] - mean;
            }
            sizeOut = GALRALIX.DT.Proc.DTMainMath.MakeSpectrum1(dataPer, dataImagay, 0, period, fType, windowType, false, dataAmp, dataPhr, dataPhi);

            double[] arrAmp = new double[sizeOut];
            double[] arrPhr = new double[sizeOut];
            double[] arrPhi = new double[sizeOut];
            double freqVal = 0;
            max = 0;
            // Band edges become fractional indices as frequency*sizeOut/rate, clamped to
            // 0..sizeOut. Example: rate 1000, sizeOut 64 and band 2..40 give 0.128..2.56, so only
            // bins 1 and 2 are searched.
            double iMin = bandLow * sizeOut / rate;
            double iMax = bandHigh * sizeOut / rate;
            if (iMin < 0)
              iMin = 0;
            if (iMax > sizeOut)
              iMax = sizeOut;
            for (int j = 0; j < sizeOut; j++)
            {
              arrAmp[j] = dataAmp[j];
              arrPhr[j] = dataPhr[j];
              arrPhi[j] = dataPhi[j];
              // j>0 and j<sizeOut-1 keep the neighbours j-1 and j+1 in range. The peak is the
              // largest sum of three adjacent amplitudes, reported as j*rate/sizeOut. In the
              // example above, bin 2 gives 31.25. If no sum exceeds 0, the frequency stays 0.
              if ((j >= iMin) && (j < iMax) && (j > 0) && (j < sizeOut - 1))
              {
                if (max < (arrAmp[j - 1] + arrAmp[j] + arrAmp[j + 1]))
                {
                  max = arrAmp[j - 1] + arrAmp[j] + arrAmp[j + 1];
                  freqVal = j * rate / sizeOut;
                }
              }
            }
            dataAMP.SetDoubleArrayVal(ind, arrAmp);
            dataPHR.SetDoubleArrayVal(ind, arrPhr);
            dataPHI.SetDoubleArrayVal(ind, arrPhi);
            dataFreq.SetDoubleVal(ind, freqVal);
            ind++;
          }
        }
        processPos++;
        bufferPos++;
        if (bufferPos >= buffer.Length)
          bufferPos = 0;
      }
      // Trims each output to the number of spectra computed in this call.
      dataAMP.SetSize(ind);
      dataPHR.SetSize(ind);
      dataPHI.SetSize(ind);
      dataFreq.SetSize(ind);
      DTSPData[] dataOutArray = new DTSPData[4];
      dataOutArray[0] = dataAMP;
      dataOutArray[1] = dataPHR;
      dataOutArray[2] = dataPHI;
      dataOutArray[3] = dataFreq;
      res = ProcessEnd(dataOutArray);
      if (res <= 0) return res;

      return 1;
    }

    /// <summary>
    /// Type of spectrum calculation.
    /// </summary>
    [System.ComponentModel.DefaultValue(DTSPTransformSpectrumType.FFTr2tb)]
    public DTSPTransformSpectrumType Type
    {
      get
      {
        return type;
      }
      set
      {
        type = value;
      }
    }

    /// <summary>
    /// Type of presetation for spectrum calculation.
    /// </summary>
    [System.ComponentModel.DefaultValue(DTSPTransformSpectrumType1.NORNAL)]
    public DTSPTransformSpectrumType1 Type1
    {
      get
      {
        return type1;
      }
      set
      {
        type1 = value;
      }
    }

    /// <summary>
    /// Spectrum period.
    /// </summary>
    [System.ComponentModel.DefaultValue(64)]
    public int Period
    {
      get
      {
        return period;
      }
      set
      {
        // Takes effect on the ring length only at the next Init.
        period = value;
      }
    }

    /// <summary>
    /// Spectrum range low.
    /// </summary>
    [System.ComponentModel.DefaultValue(2)]
    public double BandLow
    {
      get
      {
        return bandLow;
      }
      set
      {
        bandLow = value;
      }
    }

    /// <summary>
    /// Spectrum range high.
    /// </summary>
    [System.ComponentModel.DefaultValue(40)]
    public double BandHigh
    {
      get
      {
        return bandHigh;
      }
      set
      {
        bandHigh = value;
      }
    }

    /// <summary>
    /// Sample rate.
    /// </summary>
    [System.ComponentModel.DefaultValue(1000)]
    public double Rate
    {
      get
      {
        return rate;
      }
      set
      {
        rate = value;
      }
    }

    /// <summary>
    /// Remove mean value.
    /// </summary>
    [System.ComponentModel.DefaultValue(0)]
    public int RemoveMeanValue
    {
      get
      {
        return removeMeanValue;
      }
      set
      {
        removeMeanValue = value;
      }
    }

    /// <summary>
    /// Window type.
    /// </summary>
    [System.ComponentModel.DefaultValue(0)]
    public int WindowType
    {
      get
      {                                                           
        return windowType;
      }
      set
      {
        windowType = value;
      }
    }

    /// <summary>
    /// Refresh shift, value 1..Period.
    /// </summary>
    [System.ComponentModel.DefaultValue(64)]
    public int Refres
    {
      get
      {
        return refres;
      }
      set
      {
        // Process divides by this value and uses it as the spacing between spectra, so it must be
        // at least 1.
        refres = value;
      }
    }
  }
}
