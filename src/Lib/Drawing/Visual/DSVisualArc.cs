/*
 * Describes an arc shape bounded by the visual's rectangle and defined by a start angle and a
 * sweep angle. Paint maps Rect into client coordinates with TransformRectangle, then PaintFixed
 * draws the result. ToHashtable and FromHashtable save and load both angles on top of the base
 * visual's fields.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing.Visual
{
  public class DSVisualArc : DSVisual
  {
    private double startAngle = 0;
    private double sweepAngle = 0;

    #region Constructors
    public DSVisualArc(IDSContext context) : base(context)
    {
    }

    public DSVisualArc()
    {
    }
    #endregion

    public override void Paint(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
    {
      DSRectangle rt;
      rt = TransformRectangle(Rect, clientRect, view, transform);
      PaintFixed(g, clientRect, rt, transform);
    }

    public override void PaintFixed(DSGraphicsBase g, DSRectangle clientRect, DSRectangle rect, DSVisualTransform transform)
    {
      DSRectangle rt = rect;

      DSPen _pen = this.GetPen();
      DSBrush _brush = this.GetBrush();

      // Pen and brush go to DrawArc exactly as GetPen and GetBrush return them, null or not,
      // together with both angles.
      g.DrawArc(_pen, _brush, rt, startAngle, sweepAngle);
    }

    public double StartAngle {
      get { return startAngle; }
      set { startAngle = value; }
    }

    public double SweepAngle {
      get { return sweepAngle; }
      set { sweepAngle = value; }
    }
    #region Serialization
    public override DSHashtable ToHashtable()
    {
      DSHashtable ht = base.ToHashtable();
      // Stores the full name of the runtime type, replacing any value the base stored under this
      // key.
      ht["ClassType"] = this.GetType().ToString();

      ht["StartAngle"] = this.StartAngle;
      ht["SweepAngle"] = this.SweepAngle;

      return ht;
    }

    public override void FromHashtable(IDSHashtable ht)
    {
      base.FromHashtable(ht);
      if (ht == null) return;

      // A missing key keeps the current angle. A present key is converted to a double.
      if (ht.ContainsKey("StartAngle"))
        this.StartAngle = DSConvert.ToDouble(ht["StartAngle"], 0);

      if (ht.ContainsKey("SweepAngle"))
        this.SweepAngle = DSConvert.ToDouble(ht["SweepAngle"], 0);
    }
    #endregion
  }
}
