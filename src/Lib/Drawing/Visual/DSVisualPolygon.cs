/*
 * Describes a polygon through an array of points, with a CloseCurve flag that is passed through to
 * the drawing call. Paint maps the points into client coordinates with TransformPoints, then
 * PaintFixed picks fill, outline or both. Serialization writes the points as a list of serial
 * forms plus the flag. Reading rebuilds the array from that list or accepts a DSPoint array
 * directly.
 */
using System.ComponentModel;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing.Visual
{
  public class DSVisualPolygon : DSVisual
  {
    private DSPoint[] points;
    /// <summary>
    /// Defaults to true and is passed unchanged to every DrawPolygon call below.
    /// </summary>
    private bool closeCurve = true;

    #region Constructors
    public DSVisualPolygon(IDSContext context) : base(context)
    {
    }

    public DSVisualPolygon()
    {
    }
    #endregion

    public override void Paint(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
    {
      DSPoint[] rt;
      rt = TransformPoints(points, clientRect, view, transform);
      PaintFixed(g, clientRect, rt, transform);
    }

    public virtual void PaintFixed(DSGraphicsBase g, DSRectangle clientRect, DSPoint[] points, DSVisualTransform transform)
    {
      DSPoint[] pts = points;

      DSPen _pen = this.GetPen();
      DSBrush _brush = this.GetBrush();

      // Fill and outline together need both flags and both pen and brush. Failing that, fill alone
      // is tried, then outline alone; otherwise nothing is drawn.
      if (FillFigure && (null != _brush) && BorderFigure && (null != _pen))
        g.DrawPolygon(_pen, _brush, pts, closeCurve);
      else if ((FillFigure) && (null != _brush))
        g.DrawPolygon(null, _brush, pts, closeCurve);
      else if ((BorderFigure) && (null != _pen))
        g.DrawPolygon(_pen, null, pts, closeCurve);
    }

    [Bindable(false)]
    public DSPoint[] Points {
      get { return points; }
      set { points = value; }
    }

    [Bindable(false)]
    public bool CloseCurve {
      get { return closeCurve; }
      set { closeCurve = value; }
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
          // Unset points become null entries, so the list keeps the array's length and positions.
          if (Points[i] != null)
            _foo = Points[i].ToSerialObject();

          pts.Add(_foo);
        }
        ht["Points"] = pts;
      }
      else ht["Points"] = null;

      // Always written, whether or not there are points.
      ht["CloseCurve"] = closeCurve;

      return ht;
    }

    public override void FromHashtable(IDSHashtable ht)
    {
      base.FromHashtable(ht);
      if (ht == null) return;

      if (ht.ContainsKey("Points"))
      {
        // A list is rebuilt entry by entry, and a DSPoint array is assigned as is. Any other
        // value, including null, sets Points to null. If the key is missing, Points is unchanged.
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

      // A missing key keeps the current flag, which is true on a freshly built polygon.
      if (ht.ContainsKey("CloseCurve"))
        CloseCurve = DSConvert.ToBool(ht["CloseCurve"]);
    }
    #endregion
  }
}
