/*
 * Base transform node that marks itself with the Transform type on construction and exposes one
 * DTSPData through the read-only, non-bindable OutData property.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib2.SP.Value;

namespace GALRALIX.DT.Lib2.SP
{
  public class DTSPTransform : DTSPObject
  {
    private DTSPData outData = null;

    public DTSPTransform(IDSContext context):
      base(context)
    {
      SPType = DTSPObjectType.Transform;
    }

    public DTSPTransform()
      : base()
    {
      SPType = DTSPObjectType.Transform;
    }
    [System.ComponentModel.Bindable(false)]
    public DTSPData OutData
    {
      get
      {
        return outData;
      }
    }
  }
}
