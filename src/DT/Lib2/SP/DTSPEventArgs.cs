using GALRALIX.DT.Lib2.SP.Value;
using System;

namespace GALRALIX.DT.Lib2.SP
{
  /// <summary>
  /// Carries one signal of a step and its index.
  /// </summary>
  public class DTSPEventArgs : EventArgs
  {
    public DTSPEventArgs(DTSPData d, int signal)
    {
      this.Data = d;
      this.Signal = signal;
    }

    [System.ComponentModel.Bindable(false)]
    public DTSPData Data { get; set; }

    public int Signal { get; set; }
  }
}
