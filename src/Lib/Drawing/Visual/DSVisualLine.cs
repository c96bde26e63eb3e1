/*
 * Describes a straight line between two points whose position and size stay in step with the base
 * visual's rectangle. Setting PT1, PT2, Size or Rect updates points and base values together, with
 * PT1 as the rectangle's corner and PT2 as corner plus size. Location moves the start point and
 * the base location. Paint transforms each point into client coordinates, and PaintFixed draws the
 * segment with the pen. Beyond the base fields, only the two points are serialized.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing.Visual
{
  public class DSVisualLine : DSVisual
  {
    private DSPoint pt1, pt2;

    #region Constructors
    public DSVisualLine(IDSContext context) : base(context)
    {
    }

    public DSVisualLine()
    {
    }

    public DSVisualLine(int mode) : base(mode)
    {
    }

    public DSVisualLine(DSPen pen, DSPoint p, DSPoint p1) : this(pen, p.X, p.Y, p1.X, p1.Y)
    {
    }

    /// <summary>
    /// PT1 must be assigned before PT2, because PT2's setter measures the size from pt1. The brush
    /// is cleared, since a line is drawn with the pen only.
    /// </summary>
    public DSVisualLine(DSPen pen, double x, double y, double x1, double y1) : this()
    {
      this.Brush = null;
      this.Pen = pen;
      this.PT1 = new DSPoint(x, y);
      this.PT2 = new DSPoint(x1, y1);
    }
    #endregion

    public override void Paint(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
    {
      DSPoint p1, p2;
      p1 = TransformPoint(pt1, clientRect, view, transform);
      p2 = TransformPoint(pt2, clientRect, view, transform);
      PaintFixed(g, clientRect, p1, p2, transform);
    }

    /// <summary>
    /// Draws with the pen alone, from the already transformed points.
    /// </summary>
    public virtual void PaintFixed(DSGraphicsBase g, DSRectangle clientRect, DSPoint p1, DSPoint p2, DSVisualTransform transform)
    {
      DSPen _pen = this.GetPen();
      g.DrawLine(_pen, p1.X, p1.Y, p2.X, p2.Y);
    }

    public DSPoint PT1 {
      get { return pt1; }
      set {
        pt1 = value;
        // Keeps the base location equal to the first point.
        base.Location = value;
      }
    }
    public DSPoint PT2 {
      get { return pt2; }
      set {
        // The size is the difference from the current pt1, so it may be negative. For example, PT1
        // (10,20) and PT2 (40,15) give a size of 30 by -5.
        base.Size = new DSSize((value.X - pt1.X), (value.Y - pt1.Y));
        pt2 = value;
      }
    }
    #region Resolver base properties
    public override DSSize Size {
      get { return Rect.Size; }
      set {
        // Moves the end point so it stays at pt1 plus the new size. For example, pt1 (10,20) with
        // size 30 by 5 puts pt2 at (40,25).
        pt2 = new DSPoint(pt1.X + value.Width, pt1.Y + value.Height);
        base.Size = value;
      }
    }

    public override DSPoint Location {
      get { return Rect.Location; }
      set {
        // Only the start point moves; pt2 is left where it was.
        pt1 = value;
        base.Location = value;
      }
    }

    public override DSRectangle Rect {
      get { return base.Rect; }
      set {
        // The points are taken from the new rectangle before it is stored in the base.
        pt1 = value.Location;
        // For example, Rect (10,20,30,5) sets pt1 to (10,20) and pt2 to (40,25).
        pt2 = new DSPoint(pt1.X + value.Width, pt1.Y + value.Height);
        base.Rect = value;
      }
    }
    #endregion

    #region Serialization
    public override DSHashtable ToHashtable()
    {
      DSHashtable ht = base.ToHashtable();
      ht["ClassType"] = this.GetType().ToString();

      if (this.PT1 != null)
        ht["PT1"] = this.PT1.ToSerialObject();
      else
        ht["PT1"] = null;

      if (this.PT2 != null)
        ht["PT2"] = this.PT2.ToSerialObject();
      else
        ht["PT2"] = null;

      return ht;
    }

    public override void FromHashtable(IDSHashtable ht)
    {
      base.FromHashtable(ht);
      if (ht == null) return;

      if (ht.ContainsKey("PT1"))
        PT1 = DSPoint.FromObject(ht["PT1"]);

      // Read after PT1, so PT2's setter measures the size from the loaded start point.
      if (ht.ContainsKey("PT2"))
        PT2 = DSPoint.FromObject(ht["PT2"]);
    }
    #endregion
  }
}
