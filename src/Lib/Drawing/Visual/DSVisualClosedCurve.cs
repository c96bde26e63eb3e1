/*
 * Describes a closed curve through an array of points that can be filled, outlined, or both. Paint
 * maps the stored points into client coordinates with TransformPoints and hands them to
 * PaintFixed. PaintFixed chooses pen and brush from the FillFigure and BorderFigure flags.
 * ToHashtable stores the points as a list of serialized entries. FromHashtable rebuilds the array
 * from that list or accepts a ready DSPoint array.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing.Visual
{
  public class DSVisualClosedCurve : DSVisual
  {
    DSPoint[] points;

    public DSVisualClosedCurve(IDSContext context) : base(context)
    {
    }

    public DSVisualClosedCurve()
    {
    }

    public override void Paint(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
    {
      DSPoint[] pts;

      pts = TransformPoints(points, clientRect, view, transform);

      PaintFixed(g, clientRect, pts, transform);
    }

    public virtual void PaintFixed(DSGraphicsBase g, DSRectangle clientRect, DSPoint[] points, DSVisualTransform transform)
    {
      DSPoint[] pts = points;

      DSPen _pen = this.GetPen();
      DSBrush _brush = this.GetBrush();

      // Fill and outline are drawn together only when both flags are set and both pen and brush
      // exist. Otherwise fill alone is tried, then outline alone, and nothing is drawn if neither
      // fits. For example, FillFigure true with no brush and BorderFigure true with a pen gives an
      // outline only.
      if (this.FillFigure && _brush != null && BorderFigure && _pen != null)
        g.DrawClosedCurve(_pen, _brush, pts);
      else if ((this.FillFigure) && (_brush != null))
        g.DrawClosedCurve(null, _brush, pts);
      else if ((this.BorderFigure) && (_pen != null))
        g.DrawClosedCurve(_pen, null, pts);
    }

    public DSPoint[] Points {
      get { return points; }
      set { points = value; }
    }

    #region Serialization
    public override DSHashtable ToHashtable()
    {
      DSHashtable ht = base.ToHashtable();
      ht["ClassType"] = this.GetType().ToString();

      if (this.Points != null)
      {
        DSArrayList pts = new DSArrayList();
        for (int i = 0; i < Points.Length; i++)
        {
          object _foo = null;
          // Null points stay as null items, so the list keeps the array's length and positions.
          if (Points[i] != null)
            _foo = Points[i].ToSerialObject();

          pts.Add(_foo);
        }
        ht["Points"] = pts;
      }
      else ht["Points"] = null;

      return ht;
    }

    public override void FromHashtable(IDSHashtable ht)
    {
      base.FromHashtable(ht);
      if (ht == null) return;

      if (ht.ContainsKey("Points"))
      {
        // A list is rebuilt point by point with DSPoint.FromObject, and a DSPoint array is
        // assigned as is. Any other value, including null, sets Points to null. If the key is
        // missing, Points is left unchanged.
        if ((ht["Points"] != null) && (ht["Points"] is DSArrayList))
        {
          DSArrayList pts = (DSArrayList)ht["Points"];

          DSPoint[] pt = new DSPoint[pts.Count];
          for (int i = 0; i < pts.Count; i++)
          {
            DSPoint foo = DSPoint.FromObject(pts[i]);
            pt[i] = foo;
          }

          Points = pt;
        }
        else if ((ht["Points"] != null) && (ht["Points"] is DSPoint[]))
          Points = (DSPoint[])ht["Points"];
        else Points = null;
      }
    }
    #endregion
  }

}
