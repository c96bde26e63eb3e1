/*
 * Describes an open curve through an array of points with a tension value. Paint maps the points
 * to client coordinates with TransformPoints and passes them to PaintFixed, which draws them with
 * the pen and the tension. Serialization writes the tension and each point in its serial form.
 * Reading accepts either a list of those forms or a ready DSPoint array.
 */
using System.ComponentModel;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing.Visual
{
  public class DSVisualCurve : DSVisual
  {
    private DSPoint[] points;
    /// <summary>
    /// Starts at 0 unless it is set or loaded.
    /// </summary>
    private double tension;

    public DSVisualCurve(IDSContext context) : base(context)
    {
    }

    public DSVisualCurve()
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

      // Only the pen and the tension reach DrawCurve. The FillFigure and BorderFigure flags are
      // not consulted for this shape.
      g.DrawCurve(_pen, pts, tension);
    }

    #region Properties
    [Bindable(false)]
    public DSPoint[] Points {
      get { return points; }
      set { points = value; }
    }

    public double Tension {
      get { return tension; }
      set { tension = value; }
    }

    #endregion

    #region Serialization
    public override DSHashtable ToHashtable()
    {
      DSHashtable ht = base.ToHashtable();
      ht["ClassType"] = this.GetType().ToString();

      ht["Tension"] = this.Tension;

      if (this.Points != null)
      {
        DSArrayList pts = new DSArrayList();
        for (int i = 0; i < Points.Length; i++)
        {
          object _foo = null;
          // Unset points are kept as null entries, so positions in the list match the array.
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

      // Tension is overwritten only when the key is present.
      if (ht.ContainsKey("Tension"))
        Tension = DSConvert.ToDouble(ht["Tension"], 0);

      if (ht.ContainsKey("Points"))
      {
        // Three cases apply. A list is rebuilt entry by entry, a DSPoint array is taken as is, and
        // anything else sets Points to null. If the key is missing, Points stays as it was.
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
