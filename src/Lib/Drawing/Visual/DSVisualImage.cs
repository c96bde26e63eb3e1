/*
 * Draws an image into the visual's rectangle, optionally cropped to a source rectangle, and tracks
 * whether the visual owns the image object. Paint and PaintAsync both map Rect into client
 * coordinates and defer to their PaintFixed counterpart. That method picks a drawing overload by
 * whether the target and source rectangles have a positive size. Dispose, Copy and CopyTo follow
 * DisposeImage: an owned image is disposed with the visual and duplicated on copy, a shared one is
 * neither. Serialization stores the flag, the source rectangle and the image.
 */
using System;
using System.Collections.Generic;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.Lib.Drawing.Visual
{
  public class DSVisualImage : DSVisual
  {
    private DSImage image;
    /// <summary>
    /// A source rectangle with zero width or height means the whole image is drawn.
    /// </summary>
    private DSRectangle srcRect = new DSRectangle(0, 0, 0, 0);
    /// <summary>
    /// When true, disposing this visual also disposes the image; copies then get their own
    /// image, while with false they share the same image object.
    /// </summary>
    public bool DisposeImage = true;

    #region Constructors
    public DSVisualImage(IDSContext context) : base(context)
    {
    }

    public DSVisualImage()
    {
    }

    protected override void Dispose(bool disposing)
    {
      // The reference is cleared even when the image is not disposed. The base cleanup runs last.
      if (image != null)
      {
        if (DisposeImage) image.Dispose();
        image = null;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Pen and brush are cleared, and the rectangle gets zero size, so PaintFixed takes its
    /// point-based branch at p.
    /// </summary>
    public DSVisualImage(DSImage i, DSPoint p) : this()
    {
      this.Brush = null;
      this.Pen = null;
      this.Rect = new DSRectangle(p.X, p.Y, 0, 0);
      this.Image = i;
    }

    /// <summary>
    /// Pen and brush are cleared. When r has a positive width and height, the image is drawn into
    /// r.
    /// </summary>
    public DSVisualImage(DSImage i, DSRectangle r) : this()
    {
      this.Brush = null;
      this.Pen = null;
      this.Rect = r;
      this.Image = i;
    }

    #endregion

    #region Paint Methods

    public override bool IsPaintAsyncRequire(DSGraphicsBase g)
    {
      return false;
    }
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

      if (image != null)
      {
        // A target with zero or negative width or height falls back to drawing at rt's top-left
        // corner. A positive SrcRect size then selects the overload that also takes SrcRect.
        if ((rt.Width <= 0) || (rt.Height <= 0))
        {
          if ((srcRect.Width <= 0) || (srcRect.Height <= 0))
            g.DrawImage(this.image, new DSPoint(rt.X, rt.Y));
          else
            g.DrawImage(this.image, new DSPoint(rt.X, rt.Y), srcRect);
        }
        else
        {
          // With a positive target size, the image goes into rt. When SrcRect has a positive size,
          // that overload is also given SrcRect.
          if ((srcRect.Width <= 0) || (srcRect.Height <= 0))
            g.DrawImage(this.image, rt);
          else
            g.DrawImage(this.image, rt, srcRect);
        }
      }
    }

    public override async System.Threading.Tasks.ValueTask PaintAsync(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
    {
      DSRectangle rt;
      rt = TransformRectangle(Rect, clientRect, view, transform);
      await PaintFixedAsync(g, clientRect, rt, transform);
    }

    public override async System.Threading.Tasks.ValueTask PaintFixedAsync(DSGraphicsBase g, DSRectangle clientRect, DSRectangle rect, DSVisualTransform transform)
    {
      DSRectangle rt = rect;

      DSPen _pen = this.GetPen();
      DSBrush _brush = this.GetBrush();

      if (image != null)
      {
        // With no target size and a positive SrcRect, this path builds a target at rt's corner
        // with SrcRect's width and height. For example, rt at (5,5) with SrcRect 20 by 10 gives
        // the target (5,5,20,10).
        if ((rt.Width <= 0) || (rt.Height <= 0))
        {
          if ((srcRect.Width <= 0) || (srcRect.Height <= 0))
            await g.DrawImageAsync(image, new DSPoint(rt.X, rt.Y));
          else
            await g.DrawImageAsync(image, new DSRectangle(rt.X, rt.Y, srcRect.Width, srcRect.Height), srcRect);
        }
        else
        {
          if ((srcRect.Width <= 0) || (srcRect.Height <= 0))
            await g.DrawImageAsync(image, rt);
          else
            await g.DrawImageAsync(image, rt, srcRect);
        }
      }
    }
    #endregion

    public override void InitComponent(int mode)
    {
      base.InitComponent(mode);
    }

    #region Properties
    public DSImage Image {
      get { return image; }
      set { image = value; }
    }

    public DSRectangle SrcRect {
      get { return srcRect; }
      set { srcRect = value; }
    }

    #endregion

    #region Copy
    /// <summary>
    /// Builds a plain instance and fills it through CopyTo, so all copy rules live in CopyTo.
    /// </summary>
    public override DSVisual Copy()
    {
      DSVisualImage g2 = new DSVisualImage();
      g2 = (DSVisualImage)CopyTo(g2);

      return g2;
    }

    public override DSVisual CopyTo(DSVisual g2)
    {
      g2 = base.CopyTo(g2);

      // If the base returns something other than a DSVisualImage, it is returned without the image
      // fields.
      if (!(g2 is DSVisualImage)) return g2;

      DSVisualImage g3 = (DSVisualImage)g2;

      g3.DisposeImage = this.DisposeImage;

      g3.SrcRect = this.SrcRect;
      // An owned image is duplicated so each visual disposes only its own: the copy keeps the
      // source and the picture, and gets its own bitmap. Otherwise the image is shared.
      g3.Image = this.Image;
      if (this.DisposeImage && this.Image != null)
      {
        // The new image is built from the source image's hashtable form, then the next two fields
        // are assigned separately. The second gets an ARGB 8888 mutable bitmap copy, or null when
        // the source has none.
        g3.Image = DSImage.FromObject(this.Image.ToHashtable());
        g3.Image.o1 = this.Image.o1;
        g3.Image.o = this.Image.o?.Copy(Android.Graphics.Bitmap.Config.Argb8888, true);
      }

      return g3;
    }

    #endregion

    #region Serialization
    public override DSHashtable ToHashtable()
    {
      DSHashtable ht = base.ToHashtable();
      ht["ClassType"] = this.GetType().ToString();

      // The flag is written first, so a loaded copy decides ownership the same way.
      ht["DisposeImage"] = this.DisposeImage;

      // SrcRect and Image are written in serial form, or as explicit null entries when unset.
      if (this.SrcRect != null)
        ht["SrcRect"] = this.SrcRect.ToSerialObject();
      else
        ht["SrcRect"] = null;

      if (this.Image != null)
        ht["Image"] = this.Image.ToSerialObject();
      else
        ht["Image"] = null;

      return ht;
    }

    public override void FromHashtable(IDSHashtable ht)
    {
      base.FromHashtable(ht);
      if (ht == null) return;

      // DisposeImage and SrcRect keep their current values when their key is missing or null.
      if (ht.ContainsKey("DisposeImage") && (ht["DisposeImage"] != null))
        DisposeImage = DSConvert.ToBool(ht["DisposeImage"]);

      if (ht.ContainsKey("SrcRect") && (ht["SrcRect"] != null))
        SrcRect = DSRectangle.FromObject(ht["SrcRect"]);

      // A missing or null Image entry sets Image to null.
      if (ht.ContainsKey("Image") && (ht["Image"] != null))
        Image = DSImage.FromObject(ht["Image"]);
      else
        Image = null;
    }
    #endregion
  }
}
