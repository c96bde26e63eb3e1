/*
 * Paints a list of visual figures through one shared transform measured in millimetres. This
 * happens when Data is a DSGVModelDataVisual and DrawingMode is Standart. Figures are painted in
 * list order, one at a time. Each figure without a parent is attached to the data object only
 * while it paints. DrawingMode travels through CopyTo and the hashtable methods, and every
 * assignment raises DrawingModeChanged.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic;

public class DSGVModelFigure : DSGVModel
{
    public DSGVModelFigure(IDSContext context) : base(context)
    {
    }

    public DSGVModelFigure()
    {
    }

    public override async ValueTask Paint(DSRectangle clientRect, DSCube view, DSGraphicsBase g, double fontScale, bool is_preview = false)
    {
        DSVisualTransform trans = new DSVisualTransform();
        trans.SizeType = GALRALIX.Lib.Drawing.Visual.DSVisualTransform.DSVTSizeType.Millimeters;
        // FontScale is set only for values other than 0 and 1, so those two leave the transform's
        // own scale in place.
        if ((fontScale != 0f) && (fontScale != 1f))
        {
            if (trans == null)
                trans = new DSVisualTransform();
            trans.FontScale = fontScale;
        }

        // Both patterns bind the same Data object, so data and gm2 refer to one instance.
        if (Data is DSGVModelDataVisual data
            && DrawingMode == DSGVModelDrawingModeFigure.Standart
            && Data is DSGVModelDataVisual gm2)
        {

            // LastRelativePoint is reset so each paint starts without a carried-over point.
            gm2.LastRelativePoint = null;
            for (int i = 0; i < gm2.FigureList.Count; i++)
            {
                DSVisual gvf2 = gm2.FigureList[i];
                if (gvf2 != null && gvf2.Status != DSVisualStatus.Invisible)
                {
                    bool del = false;
                    // A figure that had no parent is detached again after painting. Figures that
                    // already had a parent are reparented to data and left there.
                    if (gvf2.GetParent() == null)
                        del = true;

                    gvf2.SetParent(data);
                    // Each figure decides for itself whether it needs the async path for this
                    // graphics target. Awaiting inside the loop keeps the painting order.
                    if (gvf2.IsPaintAsyncRequire(g))
                        await gvf2.PaintAsync(g, clientRect, view, trans);
                    else
                        gvf2.Paint(g, clientRect, view, trans);
                        
                    if (del)
                        gvf2.SetParent(null);
                }
            }
        }
            
    }
    public override void InitComponent()
    {
        base.InitComponent();
        Data = new DSGVModelDataVisual();
        // Assigning the field skips DrawingModeChanged during initialisation.
        drawingMode = DSGVModelDrawingModeFigure.Standart;
    }

    public event EventHandler DrawingModeChanged
    {
        add
        {
            onDrawingModeChanged += value;
        }
        remove
        {
            onDrawingModeChanged -= value;
        }
    }

    protected virtual void OnDrawingModeChanged(EventArgs e)
    {
        if (onDrawingModeChanged != null)
            onDrawingModeChanged(this, e);
    }

    public DSGVModelDrawingModeFigure DrawingMode
    {
        get
        {
            return drawingMode;
        }
        set
        {
            drawingMode = value;
            OnDrawingModeChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Gives null when Data is null, and throws when Data holds a type other than
    /// DSGVModelDataVisual.
    /// </summary>
    public virtual DSVisualList FigureList => ((DSGVModelDataVisual)Data)?.FigureList;

    private DSGVModelDrawingModeFigure drawingMode;
    private EventHandler onDrawingModeChanged;

    #region Clone
    public override DSGVModel Copy()
    {
        DSGVModelFigure gm = new DSGVModelFigure();
        gm = (DSGVModelFigure)CopyTo(gm);
        return gm;
    }

    public override DSGVModel CopyTo(DSGVModel g2)
    {
        DSGVModelFigure gm = this;
        // A target that is not a DSGVModelFigure gets only the base copy.
        g2 = base.CopyTo(g2);
        if (!(g2 is DSGVModelFigure))
        {
            return g2;
        }
        DSGVModelFigure gm2 = (DSGVModelFigure)g2;
        var gm3 = gm2;
        DSGVModelDrawingModeFigure drawingMode = gm.DrawingMode;
        // The property setter raises the target's DrawingModeChanged.
        gm3.DrawingMode = drawingMode;
        return gm2;
    }
    #endregion

    #region Get/set data
    public override DSHashtable ToHashtable()
    {
        DSHashtable ht = base.ToHashtable();
        ht["ClassType"] = GetType().ToString();
        ht["DrawingMode"] = (int)DrawingMode;
        return ht;
    }

    public override void FromHashtable(IDSHashtable ht)
    {
        // Base state loads first, and DrawingMode changes only when its key is present.
        base.FromHashtable(ht);
        if (ht == null)
            return;
        if (ht.ContainsKey("DrawingMode"))
        {
            DrawingMode = (DSGVModelDrawingModeFigure)DSConvert.ToInt(ht["DrawingMode"], 0);
        }
    }
    #endregion
}
