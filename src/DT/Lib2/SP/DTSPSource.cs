/*
 * Source nodes that do no computation of their own and push values straight to their outputs.
 * DTSPSource sets itself up as a one-input node of type Source and skips the input half of
 * processing. DTSPSourceDouble wraps raw doubles in DTSPData and sends them through the usual
 * Process chain.
 */
using System;
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib2.SP.Value;

namespace GALRALIX.DT.Lib2.SP
{
  public class DTSPSource : DTSPObject
  {
    protected  double rate = 1.0;

    protected EventHandler onRateChanged;

    public DTSPSource(IDSContext context):
      base(context)
            {
                NBInSignals = 1;
                SPType = DTSPObjectType.Source;
        }

    public DTSPSource()
      : base()
            {
                NBInSignals = 1;
                SPType = DTSPObjectType.Source;
        }

    /// <summary>
    /// Only the output half runs: no input checks, held inputs or input events; ProcessEnd clears
    /// inProcess again on every return path.
    /// </summary>
    public override int Process(Value.DTSPData[] dataArray)
    {
      if (this.SkipData && this.inProcess)//忽略数据但是上次数据还未处理完成则取消处理
      {
        return -2;
      }
      this.inProcess = true;
      int ret = ProcessEnd(dataArray);
      if (ret <= 0)
      {
        return ret;
      }
      return 1;
    }

    public virtual int Process(int  nb)
    
    {
      return 1;
    }


    /// <summary>
    /// 输出采样率变化的通知
    /// </summary>
    public event EventHandler RateChanged
    {
      add
      {
        this.onRateChanged += value;
      }
      remove
      {
        this.onRateChanged -= value;
      }
    }

    public virtual void OnRateChanged(EventArgs e)
    {
      if (this.onRateChanged != null)
      {
        this.onRateChanged(this, e);
      }
    }

    [System.ComponentModel.DefaultValue(1.0)]
    public double Rate
    {
      get
      {
        return this.rate;
      }
      set
      {
        // RateChanged fires only when the value really changes.
        if (this.rate != value)
        {
          this.rate = value;
          this.OnRateChanged(EventArgs.Empty);
        }
      }
    }

  }

  public class DTSPSourceDouble : DTSPSource
  {
     public DTSPSourceDouble(IDSContext context):
      base(context)
     {
     }

     public DTSPSourceDouble()
      : base()
     {
     }

      public virtual  int Process(double [] values)
     {
       // The cast makes the call bind to the DTSPObject Process(DTSPData) overload; virtual
       // dispatch then goes through Process(data, 0) to the Process(DTSPData[]) override above.
       return ((DTSPObject)this).Process(new DTSPData(values));
     }

     public virtual int Process(double d)
     {
       double[] values = new double[1];
       values[0] = d;
       return this.Process(values);
     }

     public override int Process(int nb)
     {
       // Emits nb zeros, since a new double array is filled with zeros.
       double[] values = new double[nb];
       return ((DTSPObject)this).Process(new DTSPData(values));
     }
  }
}
