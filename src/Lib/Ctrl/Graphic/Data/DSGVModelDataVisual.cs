/*
 * Extends graph-model data with an ordered list of visual figures so it can act as an
 * IDSVisualPanel. The list is created in InitComponent and can be replaced through FigureList.
 * Pens and brushes are looked up through the optional gvModel and are null while it is unset.
 * Copying deep-copies image figures and shares all other figures by reference. ToHashtable and
 * FromHashtable round-trip the list, recording each figure's runtime type name under "ClassType"
 * so the right subclass can be rebuilt.
 */
using System;
using System.Collections.Generic;

using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

using GALRALIX.Lib.Drawing.Visual;

namespace GALRALIX.Lib.Ctrl.Graphic.Data
{
    public class DSGVModelDataVisual : DSGVModelData, IDSVisualPanel
    {
        /// <summary>
        /// CopyTo copies this value, but ToHashtable here does not write it.
        /// </summary>
        public DSPoint LastRelativePoint { get; set; }

        #region data
        private DSVisualList visualList;
        #endregion data

        #region cons
        public DSGVModelDataVisual(IDSContext context) : base(context)
        {
        }

        public DSGVModelDataVisual() : base()
        {
        }

        #endregion  cons

        #region Initial
        /// <summary>
        /// Disposes the image figures still in the list, which each model owns, before dropping the
        /// list; other figures can be shared with copies and are not disposed here. Then lets the base
        /// class release its own resources. Null entries are skipped, and a second call finds the
        /// list already null and only reaches the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (visualList != null)
            {
                for (int i = 0; i < visualList.Count; i++)
                {
                    if (visualList[i] != null)
                    {
                        if (visualList[i] is DSVisualImage)
                        {
                            visualList[i].Dispose();
                        }
                    }
                }
                visualList = null;
            }
            base.Dispose(disposing);
        }

        public override void InitComponent()
        {
            base.InitComponent();

            // Until this runs the list is null, which Dispose, CopyTo and ToHashtable all
            // tolerate.
            visualList = new DSVisualList();
        }
        #endregion  Initial

        /// <summary>
        /// Optional source for GetPen and GetBrush. Both return null while this is unset, so
        /// callers must handle a missing pen or brush.
        /// </summary>
        public DSGVModel gvModel = null;
        public DSPen GetPen(long k)
        {
            DSPen p = null;
            if (gvModel != null)
            {
                p = gvModel.GetPen(k);
            }
            return p;
        }

        public DSBrush GetBrush(long k)
        {
            DSBrush p = null;
            if (gvModel != null)
            {
                p = gvModel.GetBrush(k);
            }
            return p;
        }

        #region Implement IDSVisualPanel

        public DSVisualList FigureList
        {
            get { return visualList; }
            set { visualList = value; }
        }

        #endregion Implement IDSVisualPanel

        #region copy

        /// <summary>
        /// Creates an empty instance and fills it through CopyTo; the cast assumes base.CopyTo
        /// returns the same object it was given.
        /// </summary>
        public override DSGVModelData Copy()
        {
            DSGVModelDataVisual g2 = new DSGVModelDataVisual();

            g2 = (DSGVModelDataVisual)this.CopyTo(g2);

            return g2;
        }

        public override DSGVModelData CopyTo(DSGVModelData g2)
        {
            DSGVModelDataVisual g1 = this;
            // Base fields are copied first. The figure part runs only when the target really is
            // this type; otherwise the base copy is returned as it is.
            g2 = base.CopyTo(g2);
            if (g2 is DSGVModelDataVisual)
            {
                DSGVModelDataVisual h2 = (DSGVModelDataVisual)g2;

                h2.LastRelativePoint = g1.LastRelativePoint;

                // The target's old figures are removed without being disposed.
                if (h2.FigureList != null)
                {
                    h2.FigureList.Clear();
                }

                // Comparing with a null Count is false, so a source without a list copies nothing
                // and leaves the target's list cleared or null. The target list is created only
                // once there is an entry to add. Example: source [line, image, null] gives target
                // [the same line object, a new copy of the image, null].
                for (int i = 0; i < g1.FigureList?.Count; i++)
                {
                    if (h2.FigureList == null)
                        h2.FigureList = new DSVisualList();

                    if (g1.FigureList[i] is DSVisualImage)
                    {
                        h2.FigureList.Add(g1.FigureList[i]?.Copy());
                    }
                    else
                    {
                        h2.FigureList.Add(g1.FigureList[i]);
                    }
                }

                g2 = h2;
            }
            return g2;
        }

        #endregion copy

        #region Implement IDSSerializable

        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();

            // Records the full runtime type name, as FromHashtable reads for each figure, so a
            // reader can pick the matching class.
            ht["ClassType"] = this.GetType().ToString();

            if (FigureList != null)
            {
                DSArrayList arrHash = new DSArrayList();

                for (int i = 0; i < FigureList.Count; i++)
                {
                    // Null figures are written as null entries, so the array keeps the list's
                    // length and indices.
                    DSHashtable htLine = null;
                    if (FigureList[i] != null)
                    {
                        if (FigureList[i] != null)
                        {
                            htLine = FigureList[i].ToHashtable();
                        }
                    }
                    arrHash.Add(htLine);
                }
                ht["FigureList"] = arrHash;
            }
            else
            {
                // A null list is written as an explicit null, which FromHashtable turns back into
                // a null FigureList.
                ht["FigureList"] = null;
            }

            return ht;
        }

        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);

            if (ht == null)
            {
                return;
            }

            // If the key is absent, the current list is left unchanged. If it is present but null
            // or not a DSArrayList, the list becomes null.
            if (ht.ContainsKey("FigureList"))
            {
                if (ht["FigureList"] != null
                    && ht["FigureList"] is DSArrayList)
                {
                    DSArrayList arrHash = (DSArrayList)ht["FigureList"];

                    DSVisualList figureList = new DSVisualList();
                    for (int i = 0; i < arrHash.Count; i++)
                    {
                        DSVisual visual = null;
                        // Entries that are already a DSVisual are reused as they are. Null entries
                        // and entries of any other type are dropped, so the rebuilt list can be
                        // shorter than the array. Example: [line table, null, image table] yields
                        // two figures.
                        if (arrHash[i] != null && arrHash[i] is DSVisual)
                        {
                            visual = (DSVisual)arrHash[i];
                        }
                        else if (arrHash[i] != null && arrHash[i] is IDSHashtable)
                        {
                            IDSHashtable htJson = (IDSHashtable)arrHash[i];
                            // A missing or null ClassType becomes "", which falls through to a
                            // plain DSVisual below.
                            string cType = htJson["ClassType"]?.ToString() ?? "";

                            if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisual")
                            {
                                visual = new DSVisual();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualArc")
                            {
                                visual = new DSVisualArc();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualBezier")
                            {
                                visual = new DSVisualBezier();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualClosedCurve")
                            {
                                visual = new DSVisualClosedCurve();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualCurve")
                            {
                                visual = new DSVisualCurve();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualEllipse")
                            {
                                visual = new DSVisualEllipse();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualImage")
                            {
                                visual = new DSVisualImage();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualLine")
                            {
                                visual = new DSVisualLine();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualPie")
                            {
                                visual = new DSVisualPie();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualPolygon")
                            {
                                visual = new DSVisualPolygon();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualRectangle")
                            {
                                visual = new DSVisualRectangle();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualLabel")
                            {
                                visual = new DSVisualLabel();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualPanel")
                            {
                                visual = new DSVisualPanel();
                            }
                            else if (cType == "GALRALIX.Lib.Drawing.Visual.DSVisualRectangleText")
                            {
                                visual = new DSVisualRectangleText();
                            }
                            else if (cType == "")
                            {
                                visual = new DSVisual();
                            }
                            else
                            {
                                // Any other name is resolved by reflection. Type.GetType with a
                                // name that is not assembly-qualified searches only the calling
                                // assembly and the core library, so types defined elsewhere
                                // resolve to null and fall back to DSVisual.
                                try
                                {
                                    Type visualType = Type.GetType(cType);
                                    // Only concrete DSVisual subclasses are created.
                                    // Activator.CreateInstance needs a public parameterless
                                    // constructor, and any exception is caught and also yields a
                                    // plain DSVisual.
                                    if (visualType != null
                                        && !visualType.IsAbstract
                                        && typeof(DSVisual).IsAssignableFrom(visualType))
                                    {
                                        visual = (DSVisual)Activator.CreateInstance(visualType);
                                    }
                                    else
                                    {
                                        visual = new DSVisual();
                                    }
                                }
                                catch
                                {
                                    visual = new DSVisual();
                                }
                            }
                            // Every branch above assigns visual, so it is set here, and the new
                            // object loads its own fields from the table.
                            visual.FromHashtable(htJson);
                        }

                        if (visual != null)
                        {
                            figureList.Add(visual);
                        }
                    }
                    // The whole list is replaced rather than merged, and the old figures are not
                    // disposed.
                    FigureList = figureList;
                }
                else
                {
                    FigureList = null;
                }
            }
        }

        #endregion Implement IDSSerializable
    }
}
