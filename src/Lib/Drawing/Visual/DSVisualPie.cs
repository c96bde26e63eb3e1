/*
 * Describes a pie shape inside the visual's rectangle, defined by a start angle and a sweep angle.
 * Paint maps Rect into client coordinates and calls PaintFixed. PaintFixed picks fill, outline or
 * both from FillFigure, BorderFigure and whether a brush and pen exist. Both angles are saved and
 * loaded through the hashtable.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing.Visual
{
  public class DSVisualPie : DSVisual
  {
    private double startAngle = 0;
    private double sweepAngle = 0;

    #region Constructors
    public DSVisualPie(IDSContext context) : base(context)
    {
    }

    public DSVisualPie()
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

      // Fill and outline together need both flags and both pen and brush. Otherwise fill alone is
      // tried, then outline alone, and with neither nothing is drawn. For example, BorderFigure
      // false and FillFigure true with a brush draws the fill without an outline.
      if (FillFigure && (null != _brush) && BorderFigure && (null != _pen))
        g.DrawPie(_pen, _brush, rt, startAngle, sweepAngle);
      else if ((FillFigure) && (null != _brush))
        g.DrawPie(null, _brush, rt, startAngle, sweepAngle);
      else if ((BorderFigure) && (null != _pen))
        g.DrawPie(_pen, null, rt, startAngle, sweepAngle);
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

      // Absent keys keep the current angles.
      if (ht.ContainsKey("StartAngle"))
        this.StartAngle = DSConvert.ToDouble(ht["StartAngle"], 0);

      if (ht.ContainsKey("SweepAngle"))
        this.SweepAngle = DSConvert.ToDouble(ht["SweepAngle"], 0);
    }
    #endregion
  }
}
