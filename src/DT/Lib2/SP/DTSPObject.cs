/*
 * Base signal-processing node that takes sets of DTSPData, one slot per input signal, and reports
 * results through events. Each run has two halves. ProcessStart checks an input set, records it,
 * holds the last value of each signal and raises InChanged and InSignalChanged; ProcessEnd does
 * the same for an output set and raises OutChanged and OutSignalChanged. Subclasses such as
 * DTSPTransformExpression compute between the halves. The inProcess flag is set by the first half
 * and cleared by the second, which lets SkipData drop a set that arrives while one is still
 * running. Single-signal calls are gathered into a full set according to ProcessType.
 */
using GALRALIX.DT.Lib2.SP.Value;
using GALRALIX.Lib.Ctrl;
using System;

namespace GALRALIX.DT.Lib2.SP
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class DTSPObject : DSComponent
  {

    /// <summary>
    /// Held values per signal: each slot keeps the latest single value of that input and is written
    /// by ProcessStart.
    /// </summary>
    protected DTSPData[] currentInDataArray = null;
    /// <summary>
    /// Partial input set that Process(data, signal) fills one slot at a time before handing it to
    /// Process(dataArray).
    /// </summary>
    protected DTSPData[] processingInDataArray = null;
    /// <summary>
    /// Held values per output signal, written by ProcessEnd in the same way as the input ones.
    /// </summary>
    protected DTSPData[] currentOutDataArray = null;

    /// <summary>
    /// The whole arrays last accepted by ProcessStart and ProcessEnd, kept as given; InDataN and
    /// OutDataN read from these.
    /// </summary>
    protected DTSPData[] lastInDataArray = null;
    protected DTSPData[] lastOutDataArray = null;
    /// <summary>
    /// True from a successful ProcessStart until ProcessEnd returns; together with SkipData it
    /// rejects overlapping sets.
    /// </summary>
    protected bool inProcess = false;

    protected EventHandler onSPStatusChanged;
    protected EventHandler onSPTypeChanged;
    protected EventHandler onOutChanged;
    protected EventHandler onInChanged;
    protected EventHandler onOutSignalChanged;
    protected EventHandler onInSignalChanged;

    protected string name = "";
    protected string description = "";

    /// <summary>
    /// Slot counts: they size the held arrays when these are first created and set the minimum
    /// array length that ProcessStart and ProcessEnd accept.
    /// </summary>
    protected int nbInSignals = 1;
    protected int nbOutSignals = 1;

    protected DTSPProcessType processType = DTSPProcessType.Entire;
    protected bool skipData = true;
    protected DTSPObjectStatus spStatus = DTSPObjectStatus.Normal;
    protected DTSPObjectType spType = DTSPObjectType.Transform;

    public DTSPObject(IDSContext context)
      : base(context)
    {
    }

    public DTSPObject()
      : base()
    {
    }

    #region IDisposable Members

    /// <summary>
    /// Drops every held array and every subscriber, so a disposed node keeps no data or handlers
    /// alive, then disposes the base component.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      this.currentInDataArray = null;
      this.processingInDataArray = null;
      this.currentOutDataArray = null;
      this.lastInDataArray = null;
      this.lastOutDataArray = null;
      this.onSPStatusChanged = null;
      this.onSPTypeChanged = null;
      this.onOutChanged = null;
      this.onInChanged = null;
      this.onOutSignalChanged = null;
      this.onInSignalChanged = null;
      base.Dispose(disposing);
    }

    #endregion

    /// <summary>
    /// Base setup hook that does nothing and reports success; subclasses override it.
    /// </summary>
    public virtual int Init()
    {
      return 1;
    }

    /// <summary>
    /// 处理一组输入数据 
    /// </summary>
    /// <param name="dataArray"></param>
    /// <returns></returns>
    public virtual int ProcessStart(DTSPData[] dataArray)
    {
      // Returns -1 when the array is missing, is shorter than NBInSignals, or has a null slot 0;
      // slots after 0 may be null and are then skipped.
      if (dataArray == null || dataArray.Length < this.NBInSignals || dataArray[0] == null)
      {
        return -1;
      }
      // With one input signal an empty data object is also rejected; with several signals, empty
      // slots pass and only produce no InSignalChanged event.
      if (this.NBInSignals == 1)
      {
        //如果单信号输入但是数据为空则返回
        if (dataArray[0] == null || dataArray[0].GetSize() <= 0)
        {
          return -1;
        }
      }
      // -2 means the set was dropped because an earlier set has not reached ProcessEnd; held
      // values and events are left untouched.
      if (this.SkipData && this.inProcess)//忽略数据但是上次数据还未处理完成则取消处理
      {
        return -2;
      }
     
      // Marked busy before the events below fire, so with SkipData a handler that calls back into
      // this node is dropped too.
      this.inProcess = true;

      this.lastInDataArray = dataArray;

      // Created on first use with NBInSignals slots and keeps that length afterwards; the loop
      // below walks its length, not the input's.
      if (currentInDataArray == null)
      {
        this.currentInDataArray = new DTSPData[this.nbInSignals];
      }

      for (int i = 0; i < this.currentInDataArray.Length; i++)
      {
        if (dataArray[i] != null)
        {
          // A value of size 0 or 1 is stored as given; a longer one is reduced to a new
          // one-element DTSPData holding its last element, e.g. an input [a, b, c] leaves c as the
          // held value.
          if (dataArray[i].GetSize() <= 1)
          {
            this.currentInDataArray[i] = dataArray[i];
          }
          else//如果数据大于1，则取最后一个数据进行保持
          {
            this.currentInDataArray[i] = new DTSPData(1);
            this.currentInDataArray[i].SetValue(0, dataArray[i].GetValue(dataArray[i].GetSize() - 1));
          }
        }
      }

      // In Entire mode, clears the pending single-signal set so the next Process(data, signal) call
      // starts a new set.
      if (this.processType == DTSPProcessType.Entire)
      {
        this.processingInDataArray = null;
      }

      // InChanged receives the whole set first, then InSignalChanged fires once per non-empty slot
      // with its index, in slot order.
      this.OnInChanged(new DTSPEvent1Args(dataArray));
      for (int i = 0; i < dataArray.Length; i++)
      {
        if (dataArray[i] != null && dataArray[i].GetSize() > 0)
        {
          this.OnInSignalChanged(new DTSPEventArgs(dataArray[i], i));
        }
      }
      return 1;
    }

    /// <summary>
    /// 处理一组输出数据 
    /// </summary>
    /// <param name="dataArray"></param>
    /// <returns></returns>
    public virtual int ProcessEnd(DTSPData[] dataArray)
    {

      // Same checks as ProcessStart but against NBOutSignals; every failure path clears inProcess
      // so a rejected output does not leave the node busy.
      if (dataArray == null || dataArray.Length < this.NBOutSignals || dataArray[0] == null)
      {
        this.inProcess = false;
        return -1;
      }
      if (this.NBOutSignals == 1)
      {
        //如果单信号输出但是数据为空则返回
        if (dataArray[0] == null || dataArray[0].GetSize() <= 0)
        {
          this.inProcess = false;
          return -1;
        }
      }
      //保存处理数据结果
      this.lastOutDataArray = dataArray;
      if (currentOutDataArray == null)
      {
        this.currentOutDataArray = new DTSPData[this.nbOutSignals];
      }
      for (int i = 0; i < this.currentOutDataArray.Length; i++)
      {
        if (dataArray[i] != null)
        {
          // Unlike the input side, a size-0 output keeps the previously held value; size 1 is
          // stored as given and longer outputs keep only their last element.
          if (dataArray[i].GetSize() == 1)
          {
            this.currentOutDataArray[i] = dataArray[i];
          }
          else if (dataArray[i].GetSize() > 0)//如果数据大于1，则取最后一个数据进行保持
          {
            this.currentOutDataArray[i] = new DTSPData(1);
            this.currentOutDataArray[i].SetValue(0, dataArray[i].GetValue(dataArray[i].GetSize() - 1));
          }
        }
      }



      // Output events mirror the input ones: the whole set first, then one OutSignalChanged per
      // non-empty slot.
      this.OnOutChanged(new DTSPEvent1Args(dataArray));
      for (int i = 0; i < dataArray.Length; i++)
      {
        if (dataArray[i] != null && dataArray[i].GetSize() > 0)
        {
           this.OnOutSignalChanged(new DTSPEventArgs(dataArray[i], i));
        }
      }
      // Cleared only after all output handlers have run, so with SkipData those handlers cannot
      // start a new set on this node.
      this.inProcess = false;
      return 1;
    }

    /// <summary>
    /// 处理一组输入数据 
    /// </summary>
    /// <param name="dataArray"></param>
    /// <returns></returns>
    public virtual int Process(DTSPData[] dataArray)
    {
      // Runs both halves on the same array, so the base node passes its input set straight through
      // as output; results are 1 done, -1 rejected, -2 dropped as busy.
      int ret = ProcessStart(dataArray);
      if (ret <= 0)
      {
        return ret;
      }
      ret = ProcessEnd(dataArray);
      if (ret <= 0)
      {
        return ret;
      }
      return 1;
    }

    /// <summary>
    /// 处理单信号输入数据 
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public virtual int Process(DTSPData data)
    {
      return Process(data, 0);
    }

    /// <summary>
    /// 处理单信号输入数据 
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public virtual int Process(DTSPData data, int signal)
    {
      // An out-of-range signal index returns -1 and leaves the pending set untouched.
      if (signal >= this.nbInSignals || signal < 0)
      {
        return -1;
      }
      // Entire mode waits for a full set: each call fills one slot and returns 0 until no slot is
      // null, then processes the set; e.g. with two signals, Process(a, 0) returns 0 and
      // Process(b, 1) processes [a, b], and a repeat call for a slot before completion overwrites
      // it.
      if (this.processType == DTSPProcessType.Entire)
      {//如果为整体反应信号则生成
        if (this.processingInDataArray == null)
        {
          this.processingInDataArray = new DTSPData[this.nbInSignals];
        }
        this.processingInDataArray[signal] = data;
        //判断是否所有数据已被赋值
        int i = 0;
        for (int j = 0; j < this.processingInDataArray.Length; j++)
        {
          if (this.processingInDataArray[j] == null) { i++; }
        }
        if (i == 0)
        {
          return Process(this.processingInDataArray);
        }
        return 0;
      }
      else if (this.processType == DTSPProcessType.OnlyOne)
      {
        // OnlyOne builds a fresh set per call that holds only this signal, so values from earlier
        // calls are never reused and the other slots are null.
        this.processingInDataArray = new DTSPData[this.nbInSignals];
        this.processingInDataArray[signal] = data;
        return Process(this.processingInDataArray);
      }
      else
      {
        // Other modes keep the pending set between calls, so each call replaces one slot and
        // reruns with the latest known value of every other signal.
        if (this.processingInDataArray == null)
        {
          this.processingInDataArray = new DTSPData[this.nbInSignals];
        }
        this.processingInDataArray[signal] = data;
        return Process(this.processingInDataArray);
      }
    }

    public virtual int Process()
    {
      return Process(null, 0);
    }

    /// <summary>
    /// Has the EventHandler signature, so it can be subscribed to another node's OutSignalChanged
    /// to carry that node's output slot i into input slot i here; other EventArgs types are
    /// ignored.
    /// </summary>
    public void DoInSignalChanged(object sender, EventArgs e)
    {
      if (e != null && e is DTSPEventArgs)
      {
        this.Process(((DTSPEventArgs)e).Data, ((DTSPEventArgs)e).Signal);
      }
    }

    /// <summary>
    /// Counterpart for whole sets, fitting another node's OutChanged; the set then goes through the
    /// full Process run.
    /// </summary>
    public void DoInChanged(object sender, EventArgs e)
    {
      if (e != null && e is DTSPEvent1Args)
      {
        this.Process(((DTSPEvent1Args)e).DataArray);
      }
    }

    /// <summary>
    /// 输入结果监视
    /// </summary>
    public event EventHandler InSignalChanged
    {
      add
      {
        this.onInSignalChanged += value;
      }
      remove
      {
        this.onInSignalChanged -= value;
      }
    }

    public virtual void OnInSignalChanged(DTSPEventArgs e)
    {
      if (this.onInSignalChanged != null)
      {
        this.onInSignalChanged(this, e);
      }
    }

    /// <summary>
    /// 输入结果监视
    /// </summary>
    public event EventHandler InChanged
    {
      add
      {
        this.onInChanged += value;
      }
      remove
      {
        this.onInChanged -= value;
      }
    }

    public virtual void OnInChanged(DTSPEvent1Args e)
    {
      if (this.onInChanged != null)
      {
        this.onInChanged(this, e);
      }
    }

    /// <summary>
    /// 输出结果监视
    /// </summary>
    public event EventHandler OutSignalChanged
    {
      add
      {
        this.onOutSignalChanged += value;
      }
      remove
      {
        this.onOutSignalChanged -= value;
      }
    }

    public virtual void OnOutSignalChanged(DTSPEventArgs e)
    {
      if (this.onOutSignalChanged != null)
      {
        this.onOutSignalChanged(this, e);
      }
    }

    /// <summary>
    /// 输出结果监视
    /// </summary>
    public event EventHandler OutChanged
    {
      add
      {
        this.onOutChanged += value;
      }
      remove
      {
        this.onOutChanged -= value;
      }
    }

    public virtual void OnOutChanged(DTSPEvent1Args e)
    {
      if (this.onOutChanged != null)
      {
        this.onOutChanged(this, e);
      }
    }

    public event EventHandler SPTypeChanged
    {
      add
      {
        this.onSPTypeChanged += value;
      }
      remove
      {
        this.onSPTypeChanged -= value;
      }
    }

    protected virtual void OnSPTypeChanged(EventArgs e)
    {
      if (this.onSPTypeChanged != null)
      {
        this.onSPTypeChanged(this, e);
      }
    }

    public event EventHandler SPStatusChanged
    {
      add
      {
        this.onSPStatusChanged += value;
      }
      remove
      {
        this.onSPStatusChanged -= value;
      }
    }

    protected virtual void OnSPStatusChanged(EventArgs e)
    {
      if (this.onSPStatusChanged != null)
      {
        this.onSPStatusChanged(this, e);
      }
    }

    public DTSPObjectType SPType
    {
      get
      {
        return this.spType;
      }
      // Raises SPTypeChanged on every assignment, even when the value does not change.
      set
      {
        this.spType = value;
        OnSPTypeChanged(EventArgs.Empty);
      }
    }

    public DTSPObjectStatus SPStatus
    {
      get
      {
        return this.spStatus;
      }
      // Raises SPStatusChanged on every assignment, even when the value does not change.
      set
      {
        this.spStatus = value;
        OnSPStatusChanged(EventArgs.Empty);
      }
    }

    /// <summary>
    /// 对象名称
    /// </summary>
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;
      }
    }

    /// <summary>
    /// 对象描述
    /// </summary>
    public string Description
    {
      get
      {
        return this.description;
      }
      set
      {
        this.description = value;
      }
    }

    /// <summary>
    /// 输入数据通道数量
    /// </summary>
    public int NBInSignals
    {
      get
      {
        return this.nbInSignals;
      }
      // Only stores the count; held arrays that already exist keep their length.
      set
      {
        this.nbInSignals = value;
      }
    }

    /// <summary>
    /// 输出数据通道数量
    /// </summary>
    public int NBOutSignals
    {
      get
      {
        return this.nbOutSignals;
      }
      set
      {
         this.nbOutSignals = value;
      }
    }

    public DTSPProcessType ProcessType
    {
      get
      {
        return this.processType;
      }
      set
      {
        this.processType = value;
      }
    }

    [System.ComponentModel.Bindable(false)]
    public DTSPData[] CurrentInDataArray
    {
      get
      {
        return this.currentInDataArray;
      }
      set
      {
        // Replaces the held-value array itself; ProcessStart writes into whatever array is set
        // here and creates one only when it is null.
        this.currentInDataArray = value;
      }
    }

    [System.ComponentModel.Bindable(false)]
    public DTSPData[] CurrentOutDataArray
    {
      get
      {
        return this.currentOutDataArray;
      }
      set
      {
        this.currentOutDataArray = value;
      }
    }

    [System.ComponentModel.Bindable(false)]
    public DTSPData[] LastInDataArray
    {
      get
      {
        return this.lastInDataArray;
      }
      set
      {
        this.lastInDataArray = value;
      }
    }

    [System.ComponentModel.Bindable(false)]
    public DTSPData[] LastOutDataArray
    {
      get
      {
        return this.lastOutDataArray;
      }
      set
      {
        this.lastOutDataArray = value;
      }
    }

    /// <summary>
    /// 忽略数据 如果其值为真 则在处理一次数据还没处理完成是下一次的输入数据并忽略本次数据
    /// 适用于输入数据为流的情况，在B/S架构中可以通过此参数控制， 只对最近数据进行分析。
    /// 输入数据为非流形式的情况，建议设为false，确保每一次分析都能完成。
    /// </summary>
    public bool SkipData
    {
      get
      {
        return this.skipData;
      }
      set
      {
        this.skipData = value;
      }
    }

    public DTSPData InData0
    {
      get
      {
        if (this.LastInDataArray != null && this.LastInDataArray.Length > 0)
        {
          return lastInDataArray[0];
        }
        return null;
      }
      // The getter returns slot 0 of the last accepted input set rather than the held single
      // value, or null when there is none; the setter feeds the value in as signal 0 under the
      // current ProcessType rules.
      set
      {
        this.Process(value, 0);
      }
    }

    /// <summary>
    /// Same pattern for slot 1: read from the last input set, write through Process(value, 1).
    /// </summary>
    public DTSPData InData1
    {
      get
      {
        if (this.LastInDataArray != null && this.LastInDataArray.Length > 1)
        {
          return lastInDataArray[1];
        }
        return null;
      }
      set
      {
        this.Process(value, 1);
      }
    }

    public DTSPData InData2
    {
      get
      {
        if (this.LastInDataArray != null && this.LastInDataArray.Length > 2)
        {
          return lastInDataArray[2];
        }
        return null;
      }
      set
      {
        this.Process(value, 2);
      }
    }

    public DTSPData InData3
    {
      get
      {
        if (this.LastInDataArray != null && this.LastInDataArray.Length > 3)
        {
          return lastInDataArray[3];
        }
        return null;
      }
      set
      {
        this.Process(value, 3);
      }
    }

    public DTSPData InData4
    {
      get
      {
        if (this.LastInDataArray != null && this.LastInDataArray.Length > 4)
        {
          return lastInDataArray[4];
        }
        return null;
      }
      set
      {
        this.Process(value, 4);
      }
    }
    /// <summary>
    /// Read-only slot 0 of the last accepted output set; null when no set exists or it is too
    /// short.
    /// </summary>
    public DTSPData OutData0
    {
      get
      {
        if (this.LastOutDataArray != null && this.LastOutDataArray.Length > 0)
        {
          return lastOutDataArray[0];
        }
        return null;
      }
    }

    public DTSPData OutData1
    {
      get
      {
        if (this.LastOutDataArray != null && this.LastOutDataArray.Length > 1)
        {
          return lastOutDataArray[1];
        }
        return null;
      }
    }

    public DTSPData OutData2
    {
      get
      {
        if (this.LastOutDataArray != null && this.LastOutDataArray.Length > 2)
        {
          return lastOutDataArray[2];
        }
        return null;
      }
    }

    public DTSPData OutData3
    {
      get
      {
        if (this.LastOutDataArray != null && this.LastOutDataArray.Length > 3)
        {
          return lastOutDataArray[3];
        }
        return null;
      }
    }

    public DTSPData OutData4
    {
      get
      {
        if (this.LastOutDataArray != null && this.LastOutDataArray.Length > 4)
        {
          return lastOutDataArray[4];
        }
        return null;
      }
    }
  }
}
