/*
 * Event data carrying a whole set of DTSPData, one element per signal, as raised for InChanged and
 * OutChanged, plus a free object slot O for extra payload.
 */
using GALRALIX.DT.Lib2.SP.Value;
using System;

namespace GALRALIX.DT.Lib2.SP
{
  public class DTSPEvent1Args : EventArgs
  {
    protected DTSPData[] dataArray = null;
    protected object o = null;
    public DTSPEvent1Args()
    {
    }

    public DTSPEvent1Args(DTSPData[] d)
    {
      this.DataArray = d;
    }

    [System.ComponentModel.Bindable(false)]
    public DTSPData[] DataArray
    {
      get
      {
        return this.dataArray;
      }
      set
      {
        this.dataArray = value;
      }
    }

    public object O
    {
      get
      {
        return this.o;
      }
      set
      {
        this.o = value;
      }
    }
  }
}
