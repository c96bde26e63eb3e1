/*
 * Describes an ellipse inside the visual's rectangle, optionally rotated by Angle. Paint maps Rect
 * to client coordinates and calls PaintFixed. PaintFixed picks the rotated or the plain drawing
 * overload, then fill, outline or both from the figure flags and whichever pen and brush exist.
 * Angle is the only value this class adds to the hashtable.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing.Visual
{
  public class DSVisualEllipse : DSVisual
  {
    private double angle = 0;

    #region Constructors
    public DSVisualEllipse(IDSContext context) : base(context)
    {
    }

    public DSVisualEllipse()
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

      // A zero angle uses the rectangle overload. Any other value passes the rectangle's X, Y,
      // Width and Height separately, plus the angle.
      if (angle != 0)
      {
        // Fill and outline together need both flags and both pen and brush. Failing that, fill
        // alone is tried, then outline alone; otherwise nothing is drawn.
        if (FillFigure && (null != _brush) && BorderFigure && (null != _pen))
          g.DrawEllipse(_pen, _brush, rt.X, rt.Y, rt.Width, rt.Height, angle);
        else if ((FillFigure) && (null != _brush))
          g.DrawEllipse(null, _brush, rt.X, rt.Y, rt.Width, rt.Height, angle);
        else if ((BorderFigure) && (null != _pen))
          g.DrawEllipse(_pen, null, rt.X, rt.Y, rt.Width, rt.Height, angle);
      }
      else
      {
        // The same three-way choice as the rotated branch applies, here with the rectangle passed
        // whole.
        if (FillFigure && (null != _brush) && BorderFigure && (null != _pen))
          g.DrawEllipse(_pen, _brush, rt);
        else if ((FillFigure) && (null != _brush))
          g.DrawEllipse(null, _brush, rt);
        else if ((BorderFigure) && (null != _pen))
          g.DrawEllipse(_pen, null, rt);
      }
    }

    public double Angle {
      get { return angle; }
      set { angle = value; }
    }

    #region Serialization
    public override DSHashtable ToHashtable()
    {
      DSHashtable ht = base.ToHashtable();
      ht["ClassType"] = this.GetType().ToString();

      ht["Angle"] = this.Angle;

      return ht;
    }

    public override void FromHashtable(IDSHashtable ht)
    {
      base.FromHashtable(ht);
      if (ht == null) return;

      // When the key is missing, the current angle is kept.
      if (ht.ContainsKey("Angle"))
        Angle = DSConvert.ToDouble(ht["Angle"], 0);
    }
    #endregion
  }
}
