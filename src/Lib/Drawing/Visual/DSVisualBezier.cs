/*
 * Holds four points, PT1 to PT4, and converts them to and from a hashtable on top of the base
 * visual's fields. Each property reads and writes its own backing field directly.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing.Visual
{
  public class DSVisualBezier : DSVisual
  {
    /// <summary>
    /// All four points start as null until they are set or loaded.
    /// </summary>
    private DSPoint pt1, pt2, pt3, pt4;

    #region Constructors
    public DSVisualBezier(IDSContext context) : base(context)
    {
    }

    public DSVisualBezier()
    {
    }
    #endregion

    public override void Paint(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
    {
      DSPen _pen;

      _pen = this.GetPen();
    }
    public DSPoint PT1 {
      get { return pt1; }
      set { pt1 = value; }
    }
    public DSPoint PT2 {
      get { return pt2; }
      set { pt2 = value; }
    }
    public DSPoint PT3 {
      get { return pt3; }
      set { pt3 = value; }
    }
    public DSPoint PT4 {
      get { return pt4; }
      set { pt4 = value; }
    }

    #region Serialization
    public override DSHashtable ToHashtable()
    {
      DSHashtable ht = base.ToHashtable();
      ht["ClassType"] = this.GetType().ToString();

      // A set point is written in its serial form. An unset point gets an explicit null entry, so
      // all four keys are always present in the output.
      if (this.PT1 != null)
        ht["PT1"] = this.PT1.ToSerialObject();
      else
        ht["PT1"] = null;

      if (this.PT2 != null)
        ht["PT2"] = this.PT2.ToSerialObject();
      else
        ht["PT2"] = null;

      if (this.PT3 != null)
        ht["PT3"] = this.PT3.ToSerialObject();
      else
        ht["PT3"] = null;

      if (this.PT4 != null)
        ht["PT4"] = this.PT4.ToSerialObject();
      else
        ht["PT4"] = null;

      return ht;
    }

    public override void FromHashtable(IDSHashtable ht)
    {
      base.FromHashtable(ht);
      if (ht == null) return;

      // Each key is read only if it is present. An absent key leaves that point as it was, and a
      // present one is rebuilt with DSPoint.FromObject.
      if (ht.ContainsKey("PT1"))
        PT1 = DSPoint.FromObject(ht["PT1"]);

      if (ht.ContainsKey("PT2"))
        PT2 = DSPoint.FromObject(ht["PT2"]);

      if (ht.ContainsKey("PT3"))
        PT3 = DSPoint.FromObject(ht["PT3"]);

      if (ht.ContainsKey("PT4"))
        PT4 = DSPoint.FromObject(ht["PT4"]);
    }
    #endregion
  }
}
