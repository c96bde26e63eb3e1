/*
 * Describes a rectangle, optionally with rounded corners, drawn in the visual's bounds. Paint maps
 * Rect into client coordinates and calls PaintFixed. PaintFixed passes the rectangle through
 * DSDrawingUtils.normaliseRectangle, then picks the rounded or plain overload and fill, outline or
 * both. Only a non-zero corner radius is added to the hashtable.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing.Visual
{
  public class DSVisualRectangle : DSVisual
  {
    double cornerRadius = 0;

    #region Constructors
    public DSVisualRectangle(IDSContext context) : base(context)
    {
    }

    public DSVisualRectangle()
    {
    }

    /// <summary>
    /// Sets pen, brush and bounds in one step on top of the parameterless constructor.
    /// </summary>
    public DSVisualRectangle(DSPen pen, DSBrush brush, DSRectangle r) : this()
    {
      this.Brush = brush;
      this.Pen = pen;
      this.Rect = r;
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
      DSRectangle rt = DSDrawingUtils.normaliseRectangle(rect);

      DSPen _pen = this.GetPen();
      DSBrush _brush = this.GetBrush();

      // A zero radius uses the plain overloads. Any other value is passed on as the corner radius.
      if (cornerRadius != 0)
      {
        // Fill and outline together need both flags and both pen and brush. Failing that, fill
        // alone is tried, then outline alone; otherwise nothing is drawn.
        if (FillFigure && (null != _brush) && BorderFigure && (null != _pen))
          g.DrawRectangle(_pen, _brush, rt, cornerRadius);
        else if ((FillFigure) && (null != _brush))
          g.DrawRectangle(null, _brush, rt, cornerRadius);
        else if ((BorderFigure) && (null != _pen))
          g.DrawRectangle(_pen, null, rt, cornerRadius);
      }
      else
      {
        if (FillFigure && (null != _brush) && BorderFigure && (null != _pen))
          g.DrawRectangle(_pen, _brush, rt);
        else if ((FillFigure) && (null != _brush))
          g.DrawRectangle(null, _brush, rt);
        else if ((BorderFigure) && (null != _pen))
          g.DrawRectangle(_pen, null, rt);
      }
    }

    public double CornerRadius {
      get { return cornerRadius; }
      set { cornerRadius = value; }
    }

    #region Serialization
    public override DSHashtable ToHashtable()
    {
      DSHashtable ht = base.ToHashtable();
      ht["ClassType"] = this.GetType().ToString();

      // A zero radius is left out of the hashtable.
      if (cornerRadius != 0)
        ht["CornerRadius"] = cornerRadius;

      return ht;
    }

    public override void FromHashtable(IDSHashtable ht)
    {
      base.FromHashtable(ht);

      // A missing key keeps the current radius, which is 0 on a new instance, so a saved zero
      // radius loads back as 0.
      if (ht.ContainsKey("CornerRadius"))
        CornerRadius = DSConvert.ToDouble(ht["CornerRadius"], 0);
    }
    #endregion
  }
}
