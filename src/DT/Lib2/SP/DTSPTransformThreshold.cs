/*
 * Judges each sample of one input signal against one or two target levels. It emits three signals:
 * the value that passed (0 on fail), a pass/fail flag, and a running pass percentage. In MANUAL
 * mode the targets are absolute, and when Period exceeds 1 a running average is compared instead
 * of the raw sample. In AUTO mode the targets are percentages of the min-max range of the last
 * Period samples, held in a ring buffer. Init resets the running state, and the first Process call
 * after it seeds the average and range from its first sample.
 */
using System;
using System.Runtime;
using GALRALIX.DT.Lib2.SP.Value;

namespace GALRALIX.DT.Lib2.SP
{
  /// <summary>
  /// Threshold
  /// </summary>
  public class DTSPTransformThreshold : DTSPTransform
  {
    protected DTSPTransformThresholdType type = DTSPTransformThresholdType.MANUAL;
    protected int period;
    protected double target1 = 20;
    protected double target2 = 80;
    protected bool invert = false;
    protected bool doubleTargets = false;
    /// <summary>
    /// Last per-sample results, kept across calls and exposed through properties.
    /// </summary>
    protected bool currentOutPassFail;
    protected double currentOutPassPercent;
    protected double currentOutVal;
    protected double currentInVal;
    protected double currentAverage;
    protected double currentMin;
    protected double currentMax;

    protected int processPos = 0;

    protected double[] buffer;
    protected int bufferPos = 0;

    /// <summary>
    /// Creator
    /// </summary>
    public DTSPTransformThreshold(GALRALIX.Lib.Ctrl.IDSContext context)
      : base(context)
    {
      NBInSignals = 1;
      nbOutSignals = 1;
    }

    /// <summary>
    /// Creator
    /// </summary>
    public DTSPTransformThreshold()
    {
      NBInSignals = 1;
      nbOutSignals = 1;
    }

    /// <summary>
    /// Initialize the transformation
    /// </summary>
    /// <returns></returns>
    public override int Init()
    {
      processPos = 0;
      if (type == DTSPTransformThresholdType.AUTO)
      {
        bufferPos = 0;
        // The ring exists only in AUTO mode and has Period slots, so AUTO needs a Period of at
        // least 1 when Init runs.
        buffer = new double[period];
      }
      currentInVal = 0;
      currentOutVal = 0;
      currentOutPassFail = false;
      currentOutPassPercent = 0;
      currentAverage = 0;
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
      DTSPData dataO = data.Copy();
      DTSPData dataPORes = data.Copy();
      DTSPData dataPOPerc = data.Copy();

      if (processPos <= 0)
      {
        // On the first call after Init, the running values start from the first sample rather than
        // from zero.
        currentAverage = data.GetDoubleVal(0);
        currentMin = data.GetDoubleVal(0);
        currentMax = data.GetDoubleVal(0);

        currentInVal = data.GetDoubleVal(0);
        currentOutVal = 0;
        currentOutPassPercent = 0;
        currentOutPassFail = false;
      }

      double curValO = 0;
      double curValIn = 0;
      double curOutPassPercent = 0;
      bool passed = false;
      double v1 = target1, v2 = target2;
      int curPer = 0;
      for (int i = 0; i < data.GetSize(); i++)
      {
        curValIn = data.GetDoubleVal(i);
        curValO = 0;
        passed = false;
        curOutPassPercent = currentOutPassPercent;
        if (type == DTSPTransformThresholdType.AUTO)
        {
          buffer[bufferPos] = data.GetDoubleVal(i);
          // curPer counts the samples available, capped at Period.
          if (processPos < period)
            curPer = processPos+1;
          else
            curPer = period;
          // Recursive average in which the old average weighs (curPer-1)/curPer. During warm-up
          // this is the exact mean. After warm-up each new sample has a fixed weight of 1/Period.
          currentAverage = (currentAverage * (curPer - 1) + curValIn) / curPer;
          currentMin = curValIn;
          currentMax = curValIn;
          for (int j = 0; j < curPer; j++)
          {
            int curBufPos = (buffer.Length * 4 + bufferPos - j) % buffer.Length;
            double curVal =buffer[curBufPos];
            if (curVal < currentMin)
              currentMin = curVal;
            if (curVal > currentMax)
              currentMax = curVal;
          }
          // Targets become positions within the current range, and the raw sample is compared
          // against them. Example: min 10, max 30, target1 20 and target2 80 give v1 14 and v2 26.
          v1 = currentMin + (currentMax - currentMin) * (target1 / 100);
          v2 = currentMin + (currentMax - currentMin) * (target2 / 100);
          bufferPos++;
          if (bufferPos >= buffer.Length)
            bufferPos = 0;
        }
        else
        {
          // MANUAL keeps fixed targets. A Period of 0 or 1 leaves curPer at 1, so the raw sample
          // is compared and the pass fraction reflects only the current sample.
          if (processPos < period)
            curPer = processPos + 1;
          else
            curPer = System.Math.Max(period, 1);
          if (period > 1)
            currentAverage = (currentAverage * (curPer - 1) + curValIn) / curPer;
          v1 = target1;
          v2 = target2;
          if (curPer > 1)
            curValIn = currentAverage;
        }
        if (doubleTargets)
        {
          // Both bounds are strict, so a value equal to v1 or v2 fails.
          if ((curValIn > v1) && (curValIn < v2))
            passed = true;
        }
        else
        {
          if (curValIn > v1)
            passed = true;
        }
        // Invert flips the decision after comparison, so it also flips what is output and counted.
        if (invert)
          passed = !passed;
        // Example: with curPer 4 and a previous fraction of 0.5, a pass gives (1.5+1)/4 = 0.625
        // and a fail gives 0.375.
        if (passed)
        {
          curValO = curValIn;
          // A passing sample raises the pass fraction with the same running weighting. A failing
          // sample lowers it with the same weighting.
          curOutPassPercent = (currentOutPassPercent * (curPer - 1) + 1) / curPer;
        }
        else
          curOutPassPercent = (currentOutPassPercent * (curPer - 1)) / curPer;
        // currentInVal keeps the raw input even when the average was compared.
        currentInVal = data.GetDoubleVal(i);
        currentOutVal = curValO;
        currentOutPassFail = passed;
        currentOutPassPercent = curOutPassPercent;
        dataO.SetDoubleVal1(i, currentOutVal);
        dataPORes.SetBoolVal1(i, currentOutPassFail);
        // The pass fraction is kept as 0..1 and emitted scaled to percent.
        dataPOPerc.SetDoubleVal1(i, currentOutPassPercent*100);
        processPos++;
      }

      // Three outputs are built: the passed value, the pass flag and the pass percentage.
      DTSPData[] dataOutArray = new DTSPData[3];
      dataOutArray[0] = dataO;
      dataOutArray[1] = dataPORes;
      dataOutArray[2] = dataPOPerc;
      res = ProcessEnd(dataOutArray);
      if (res <= 0) return res;

      return 1;
    }

    /// <summary>
    /// Threshold target1/target2 type  .
    /// DTSPTransformThresholdType.MANUAL,AUTO.
    /// </summary>
    [System.ComponentModel.DefaultValue(DTSPTransformThresholdType.MANUAL)]
    public DTSPTransformThresholdType Type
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
    /// Number of data for averaging.
    /// For DTSPTransformThresholdType.AUTO, target1 and target2 values are
    /// relative percents of the range of the last Period values:
    /// min(Xi)+(max(Xi)-min(Xi))*target/100.
    /// </summary>
    public int Period
    {
      get
      {
        return period;
      }
      set
      {
        // Read by Init for the ring length and by Process for the averaging window, so Init must
        // run again after a change in AUTO mode.
        period = value;
      }
    }

    /// <summary>
    /// Repropery for current input value.
    /// </summary>
    public double CurrentInVal
    {
      get
      {
        return currentInVal;
      }
      set
      {
        currentInVal = value;
      }
    }
    /// <summary>
    /// Repropery for current output value.
    /// </summary>
    public double CurrentOutVal
    {
      get
      {
        return currentOutVal;
      }
      set
      {
        currentOutVal = value;
      }
    }
    /// <summary>
    /// Invert all output signals.
    /// </summary>
    public bool Invert
    {
      get
      {
        return invert;
      }
      set
      {
        invert = value;
      }
    }
    
    /// <summary>
    /// Using of two targete values. 
    /// DoobleTargetes=true: target1..target2 is working area.
    /// DoobleTargetes=false: values bigger then target1 is working area
    /// values small then target1 is warnin area.
    /// </summary>
    public bool DoubleTargets
    {
      get
      {
        return doubleTargets;
      }
      set
      {
        doubleTargets = value;
      }
    }

    /// <summary>
    /// Target level 1.
    /// </summary>
    public double Target1
    {
      get
      {
        return target1;
      }
      set
      {
        target1 = value;
      }
    }

    /// <summary>
    /// Target level 2.
    /// </summary>
    public double Target2
    {
      get
      {
        return target2;
      }
      set
      {
        target2 = value;
      }
    }

    /// <summary>
    /// Current PassFail state.
    /// </summary>
    public bool CurrentOutPassFail
    {
      get
      {
        return currentOutPassFail;
      }
      set
      {
        currentOutPassFail = value;
      }
    }

    /// <summary>
    /// Current PassFail percent.
    /// </summary>
    public double CurrentOutPassPercent
    {
      get
      {
        return currentOutPassPercent;
      }
      set
      {
        // Stored as a 0..1 fraction, unlike the percent output signal.
        currentOutPassPercent = value;
      }
    }


  }
}
