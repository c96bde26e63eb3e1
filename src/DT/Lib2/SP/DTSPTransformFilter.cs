/*
 * Runs one input signal through a digital IIR or FIR filter built from the configured shape, band
 * edges, sample rate and order. It emits two signals: the filtered value, and its peak-to-peak
 * range over the most recent order+1 outputs. Init must run first. It builds the filter object,
 * reads its gain curve and sizes two ring buffers, one for recent inputs and one for recent
 * outputs. Process then walks each sample and writes into both rings at positions that advance
 * together and wrap. Filter state therefore carries across successive calls until Init runs again.
 */
using System;
using System.Runtime;
using GALRALIX.DT.Lib2.SP.Value;

namespace GALRALIX.DT.Lib2.SP
{
  /// <summary>
  /// Filter
  /// </summary>
  public class DTSPTransformFilter : DTSPTransform
  {
    protected DTSPTransformFilterType type = DTSPTransformFilterType.IIR;
    protected DTSPTransformFilterShape shape = DTSPTransformFilterShape.BandPass;
    protected double bandLow = 2;
    protected double bandHigh = 40;
    protected double rate = 1000;
    protected int order = 6;
    protected int freqPoints = 250;
    /// <summary>
    /// Gain curve of the designed filter, replaced on every Init.
    /// </summary>
    protected double[] gain;
    protected bool removeMean = true;

    /// <summary>
    /// Samples processed since Init. A value of zero marks the first call, which seeds currentMin
    /// and currentMax from the first input.
    /// </summary>
    protected int processPos = 0;

    /// <summary>
    /// Ring of the last order+1 input samples. bufferPos is the slot the next sample is written to.
    /// </summary>
    protected double[] buffer;
    protected int bufferPos = 0;
    /// <summary>
    /// Ring of the last order+1 filter outputs. It feeds the IIR feedback terms, the range window
    /// and the FIR mean window.
    /// </summary>
    protected double[] buffer1;
    protected int bufferPos1 = 0;

    protected DTSPTransformFilterFIRWin firWin = DTSPTransformFilterFIRWin.Blackman;
    protected GALRALIX.DT.Lib2.SP.Math.FIRFilter firFilter;

    protected DTSPTransformFilterIIRKind iirKind = DTSPTransformFilterIIRKind.Butterworth;
    protected GALRALIX.DT.Lib2.SP.Math.IIRFilter iirFilter;
    protected double ripple = 100;
    protected double attenuation = -50;

    /// <summary>
    /// Min and max over the output window. Process recomputes them from scratch for every sample.
    /// </summary>
    protected double currentMin;
    protected double currentMax;

    /// <summary>
    /// Creator
    /// </summary>
    public DTSPTransformFilter(GALRALIX.Lib.Ctrl.IDSContext context)
      : base(context)
    {
      NBInSignals = 1;
      nbOutSignals = 2;
    }

    /// <summary>
    /// Creator
    /// </summary>
    public DTSPTransformFilter()
    {
      NBInSignals = 1;
      nbOutSignals = 2;
    }

    /// <summary>
    /// Initialize the transformation
    /// </summary>
    /// <returns></returns>
    public override int Init()
    {
      processPos = 0;
      if (type == DTSPTransformFilterType.IIR)
      {
        bufferPos = 0;
        // The rings hold order+1 values, which is exactly the taps x[n]..x[n-order] that the
        // difference equation reads.
        buffer = new double[order + 1];
        bufferPos1 = 0;
        buffer1 = new double[order + 1];
        iirFilter = new GALRALIX.DT.Lib2.SP.Math.IIRFilter();
        // Shape and prototype reach the IIR designer as integer codes. A shape or kind not matched
        // here is not passed on.
        if (shape == DTSPTransformFilterShape.LowPass)
          iirFilter.SetFilterType(1);
        else if (shape == DTSPTransformFilterShape.BandPass)
          iirFilter.SetFilterType(3);
        else if (shape == DTSPTransformFilterShape.HighPass)
          iirFilter.SetFilterType(2);
        else if (shape == DTSPTransformFilterShape.BandStop)
          iirFilter.SetFilterType(4);
        if (iirKind == DTSPTransformFilterIIRKind.Butterworth)
          iirFilter.SetPrototype(4);
        else if (iirKind == DTSPTransformFilterIIRKind.Chebyshev)
          iirFilter.SetPrototype(5);
        iirFilter.SetRate(rate);
        iirFilter.SetOrder(order);
        iirFilter.SetFreq1(bandLow);
        iirFilter.SetFreq2(bandHigh);
        // Ripple is passed only for the Chebyshev prototype.
        if (iirKind == DTSPTransformFilterIIRKind.Chebyshev)
          iirFilter.SetRipple(ripple);
        iirFilter.design();
        gain = new double[freqPoints + 1]; //index 0..freqPoints
        // The point count is set after design, and the gain curve is read last.
        iirFilter.SetFreqPoints(freqPoints);
        gain = iirFilter.filterGain();
      }
      else if (type == DTSPTransformFilterType.FIR)
      {
        bufferPos = 0;
        buffer = new double[order + 1];
        bufferPos1 = 0;
        buffer1 = new double[order + 1];
        firFilter = new GALRALIX.DT.Lib2.SP.Math.FIRFilter();
        if (firWin == DTSPTransformFilterFIRWin.Rectangular)
          firFilter.SetWindowType(4);
        else if (firWin == DTSPTransformFilterFIRWin.Hanning)
          firFilter.SetWindowType(5);
        else if (firWin == DTSPTransformFilterFIRWin.Hamming)
          firFilter.SetWindowType(6);
        else if (firWin == DTSPTransformFilterFIRWin.Blackman)
          firFilter.SetWindowType(7);
        if (shape == DTSPTransformFilterShape.LowPass)
          firFilter.SetFilterType(1);
        else if (shape == DTSPTransformFilterShape.BandPass)
          firFilter.SetFilterType(3);
        else if (shape == DTSPTransformFilterShape.HighPass)
          firFilter.SetFilterType(2);
        else if (shape == DTSPTransformFilterShape.BandStop)
          firFilter.SetFilterType(4);
        firFilter.SetRate(rate);
        // The FIR order is forced to be even, which gives an odd number of taps. The change is
        // written back to the field, so Order reports the adjusted value. The ring buffers are
        // sized again below with the adjusted order. Example: order 7 becomes 8, and the buffers
        // get length 9.
        if ((order % 2) != 0)
          order++;
        buffer = new double[order + 1];
        buffer1 = new double[order + 1];
        firFilter.SetOrder(order);
        firFilter.SetFreq1(bandLow);
        firFilter.SetFreq2(bandHigh);
        firFilter.design();
        gain = new double[freqPoints + 1]; //index 0..freqPoints
        firFilter.SetFreqPoints(freqPoints);
        gain = firFilter.filterGain();
      }
      // The range is cleared, and processPos 0 makes the next Process call seed it from its first
      // input.
      currentMin = 0;
      currentMax = 0;
      return 1;
    }

    /// <summary>
    /// Calculate the transformation.
    /// </summary>
    /// <returns></returns>
    public override int Process(DTSPData[] dataArray)
    {
      // A nonpositive result from the base start step is returned unchanged, and no output is
      // produced.
      int res = ProcessStart(dataArray);
      if (res <= 0) return res;

      double rez;

      DTSPData data = dataArray[0];
      // Both outputs start as copies of the input, and each sample is then overwritten in place,
      // so they match the input length.
      DTSPData dataD = data.Copy();
      DTSPData dataD1 = data.Copy();

      if (processPos <= 0)
      {
        currentMin = data.GetDoubleVal(0);
        currentMax = data.GetDoubleVal(0);
      }
      if (type == DTSPTransformFilterType.IIR)
      {
        // Each sample evaluates y[n] = sum over j=0..order of A[j]*x[n-j] minus sum over
        // j=1..order of B[j]*y[n-j]. Past x values come from buffer and past y values from
        // buffer1.
        int k = 0;
        double curMin = 0;
        for (int i = 0; i < data.GetSize(); i++)
        {
          buffer[bufferPos] = data.GetDoubleVal(i);
          rez = 0;
          for (int j = 0; j <= order; j++)
          {
            // Adding four buffer lengths keeps the dividend nonnegative before the modulo, since j
            // never exceeds Length-1. Example: Length 7, bufferPos 2 and j 5 give (28+2-5)%7 = 4,
            // the slot five samples back.
            k = (buffer.Length * 4 + bufferPos - j) % buffer.Length;
            rez += (iirFilter.GetACoeff(j) * buffer[k]);
          }
          for (int j = 1; j <= order; j++)
          {
            k = (buffer1.Length * 4 + bufferPos1 - j) % buffer1.Length;
            rez -= (iirFilter.GetBCoeff(j) * buffer1[k]);
          }
          // The new output is stored before the window scan so the range includes it. Example with
          // order 2: last outputs 1, -3, 2 give currentMin -3, currentMax 2 and a second output of
          // 5.
          buffer1[bufferPos1] = rez;
          currentMin = rez;
          currentMax = rez;
          curMin = 0;
          for (int j = 0; j <= order; j++)
          {
            k = (buffer1.Length * 4 + bufferPos1 - j) % buffer1.Length;
            if (buffer1[k] < currentMin)
              currentMin = buffer1[k];
            if (buffer1[k] > currentMax)
              currentMax = buffer1[k];
          }
          // curMin stays 0 in this branch, so the first output is the raw IIR result.
          dataD.SetDoubleVal1(i, rez - curMin);
          dataD1.SetDoubleVal1(i, currentMax - currentMin);

          // Both ring positions advance together, so the slot just written is read as j=1 on the
          // next sample.
          processPos++;
          bufferPos++;
          if (bufferPos >= buffer.Length)
            bufferPos = 0;
          bufferPos1++;
          if (bufferPos1 >= buffer1.Length)
            bufferPos1 = 0;
        }
      }
      else if (type == DTSPTransformFilterType.FIR)
      {

        // The FIR output is a plain weighted sum of the last order+1 inputs with the designed
        // coefficients. No feedback ring is read.
        int k = 0;
        double curMin = 0;
        for (int i = 0; i < data.GetSize(); i++)
        {
          buffer[bufferPos] = data.GetDoubleVal(i);
          rez = 0;
          for (int j = 0; j <= order; j++)
          {
            k = (buffer.Length * 4 + bufferPos - j) % buffer.Length;
            rez += (firFilter.GetCoeff(j) * buffer[k]);
          }
          buffer1[bufferPos1] = rez;
          currentMin = rez;
          currentMax = rez;
          curMin = 0;
          for (int j = 0; j <= order; j++)
          {
            k = (buffer1.Length * 4 + bufferPos1 - j) % buffer1.Length;
            if (buffer1[k] < currentMin)
              currentMin = buffer1[k];
            if (buffer1[k] > currentMax)
              currentMax = buffer1[k];
            // With RemoveMean, curMin sums the same order+1 outputs and becomes their average,
            // which is subtracted from the current output. Example with order 2: outputs 3, 4, 5
            // give mean 4 and a first output of 1. Right after Init the ring still holds zeros,
            // and those count toward the average.
            if (RemoveMean)
              curMin += buffer1[k];
          }
          if (RemoveMean)
            curMin /= (order + 1);
          dataD.SetDoubleVal1(i, rez - curMin);
          dataD1.SetDoubleVal1(i, currentMax - currentMin);

          processPos++;
          bufferPos++;
          if (bufferPos >= buffer.Length)
            bufferPos = 0;
          bufferPos1++;
          if (bufferPos1 >= buffer1.Length)
            bufferPos1 = 0;
        }
      }
      // Output 0 is the filtered signal and output 1 the windowed range. A nonpositive result from
      // the base end step is passed back.
      DTSPData[] dataOutArray = new DTSPData[2];
      dataOutArray[0] = dataD;
      dataOutArray[1] = dataD1;
      res = ProcessEnd(dataOutArray);
      if (res <= 0) return res;

      return 1;
    }

    /// <summary>
    /// Filter type. IIR or FIR.
    /// </summary>
    [System.ComponentModel.DefaultValue(DTSPTransformFilterType.IIR)]
    public DTSPTransformFilterType Type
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
    /// Filter shape LP, BP, BS.
    /// </summary>
    [System.ComponentModel.DefaultValue(DTSPTransformFilterShape.BandPass)]
    public DTSPTransformFilterShape Shape
    {
      get
      {
        return shape;
      }
      set
      {
        shape = value;
      }
    }

    /// <summary>
    /// Cutt off frequency low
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
    /// Cutt off frequency high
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
    /// Filter order.
    /// </summary>
    [System.ComponentModel.DefaultValue(6)]
    public int Order
    {
      get
      {
        return order;
      }
      // Init sizes the rings from this value and Process loops up to it, so Init must run again
      // after a change. For FIR, Init may raise it by one.
      set
      {
        order = value;
      }
    }
    /// <summary>
    /// Window type for FIR.
    /// </summary>
    [System.ComponentModel.Bindable(false)]
    public DTSPTransformFilterFIRWin FIRWin
    {
      get
      {
        return firWin;
      }
      set
      {
        firWin = value;
      }
    }

    /// <summary>
    /// Number of points to for filter characteristic Gain.
    /// </summary>
    [System.ComponentModel.DefaultValue(250)]
    public int FreqPoints
    {
      get
      {
        return freqPoints;
      }
      // Read by Init when it requests the gain curve.
      set
      {
        freqPoints = value;
      }
    }

    /// <summary>
    /// Filter characteristic Gain. Gain.length=FreqPoints+1.
    /// </summary>
    public double[] Gain
    {
      get
      {
        // Null before the first Init.
        return gain;
      }
    }

    /// <summary>
    /// Access to Software Scope Controller FIR filter object.
    /// </summary>
    [System.ComponentModel.Bindable(false)]
    public GALRALIX.DT.Lib2.SP.Math.FIRFilter FIRFilter
    {
      get
      {
        // Null until Init runs with the FIR type.
        return firFilter;
      }
    }

    /// <summary>
    /// IIR filter approximation function Butterworth/Chebyshev.
    /// </summary>
    [System.ComponentModel.Bindable(false)]
    public DTSPTransformFilterIIRKind IIRKind
    {
      get
      {
        return iirKind;
      }
      set
      {
        iirKind = value;
      }
    }

    /// <summary>
    /// Ripple for Chebyshev filter.
    /// </summary>
    [System.ComponentModel.DefaultValue(100.0)]
    public double Ripple
    {
      get
      {
        return ripple;
      }
      set
      {
        ripple = value;
      }
    }

    /// <summary>
    /// Attenuation for Chebyshev filter.
    /// </summary>
    [System.ComponentModel.DefaultValue(-50.0)]
    public double Attenuation
    {
      get
      {
        return attenuation;
      }
      set
      {
        attenuation = value;
      }
    }

    /// <summary>
    /// Access to Software Scope Controller IIR filter object.
    /// </summary>
    public GALRALIX.DT.Lib2.SP.Math.IIRFilter IIRFilter
    {
      get
      {
        // Null until Init runs with the IIR type.
        return iirFilter;
      }
    }

    /// <summary>
    /// Remove Mean for FIR FIRfilter_Remove Mean .
    /// </summary>
    [System.ComponentModel.DefaultValue(true)]
    public bool RemoveMean
    {
      get
      {
        return removeMean;
      }
      set
      {
        // Read per sample only in the FIR branch of Process, so a change applies from the next
        // sample without Init.
        removeMean = value;
      }
    }

  }
}
