/*
 * Lays out and paints a list of child visuals inside a panel's rectangle, and saves and restores
 * that list as nested hashtables. During painting, each visible child receives the panel as its
 * parent and a view built from the panel's rectangle. Children that size themselves shift the
 * panel's LastRelativePoint, and a Dynamic panel then takes its width or height from that point.
 * The panel then passes its own change in size on to its parent in the same way. PaintAsync
 * follows the same steps but awaits the children that report needing asynchronous painting, and
 * FromHashtable rebuilds each child as the class named in its ClassType entry.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using System;
using System.Threading.Tasks;

namespace GALRALIX.Lib.Drawing.Visual
{
    public class DSVisualPanel : DSVisual, IDSVisualPanel
    {
        /// <summary>
        /// Running end position that children move as they grow; Paint resets it to null before the
        /// children draw, and children only move it when it is already non-null.
        /// </summary>
        public DSPoint LastRelativePoint { get; set; }
        #region members
        DSVisualList children = new DSVisualList();
        #endregion
        #region constructors etc.
        /// <summary>
        /// Constructor
        /// </summary>
        public DSVisualPanel(IDSContext context) : base(context)
        {
        }
        public DSVisualPanel() { }
        #endregion
        /// <summary>
        /// view must not be null, because its Z and T extents are read to build the child view.
        /// </summary>
        public override void Paint(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            IDSVisualPanel parentVisual = GetParent();
            DSRectangle clientRect1 = TransformRectangle(this.Rect, clientRect, view, transform);
            
            DSRectangle rect1 = GetRectangle(Rect, clientRect, view, transform);
            // Children see a view whose X and Y extents are the panel's own rectangle, while the
            // parent's Z and T extents pass through unchanged.
            DSCube view1 = new DSCube(rect1.X, rect1.Width, rect1.Y, rect1.Height, view.Z, view.ZSize, view.T, view.TSize);
            
            LastRelativePoint = null;
            if (children != null)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    DSVisual visual = children[i];
                    // Null children and invisible children are skipped and do not move
                    // LastRelativePoint.
                    if (visual != null && visual.Status != DSVisualStatus.Invisible)
                    {
                        //Due to LastRelativePoint / LastRelativePoint is null children in Parent Panels
                        bool setParentNull = false;
                        // A child with no parent gets this panel only while it paints and is set
                        // back to null afterwards. A child that already had a parent is left with
                        // this panel as its parent.
                        if (visual.GetParent() == null)
                        {
                            setParentNull = true;
                        }
                        visual.SetParent(this);
                        visual.Paint(g, clientRect1, view1, transform);
                        if (setParentNull)
                        {
                            visual.SetParent(null);
                        }
                    }
                }
            }
            // The new width reaches from the panel's X to the point's X. For example, Rect.X 10
            // and LastRelativePoint.X 110 give a width of 100, and if the old width was 80 the
            // parent's point moves 20 to the right.
            if (LastRelativePoint != null && this.WidthMode == DSSizeMode.Dynamic)
            {
                double w = Rect.Width;
                Rect.Width = LastRelativePoint.X - Rect.X;
                if (parentVisual != null && parentVisual.LastRelativePoint != null)
                {
                    parentVisual.LastRelativePoint = new DSPoint(parentVisual.LastRelativePoint.X + (Rect.Width - w), parentVisual.LastRelativePoint.Y);
                }
            }
            // The height follows the same rule on Y, and the two dimensions are checked and passed
            // on separately.
            if (LastRelativePoint != null && this.HeightMode == DSSizeMode.Dynamic)
            {
                double h = Rect.Height;
                Rect.Height = LastRelativePoint.Y - Rect.Y;
                if (parentVisual != null && parentVisual.LastRelativePoint != null)
                {
                    parentVisual.LastRelativePoint = new DSPoint(parentVisual.LastRelativePoint.X, parentVisual.LastRelativePoint.Y + (Rect.Height - h));
                }
            }
        }
        /// <summary>
        /// Children are painted one after another, each finished before the next starts, so
        /// LastRelativePoint changes in the same order as in Paint.
        /// </summary>
        public override async ValueTask PaintAsync(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            IDSVisualPanel parentVisual = GetParent();
            DSRectangle clientRect1 = TransformRectangle(Rect, clientRect, view, transform);
            
            DSRectangle rect1 = GetRectangle(Rect, clientRect, view, transform);
            DSCube view1 = new DSCube(rect1.X, rect1.Width, rect1.Y, rect1.Height, view.Z, view.ZSize, view.T, view.TSize);
            
            LastRelativePoint = null;
            if (children != null)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    DSVisual visual = children[i];
                    if (visual != null && visual.Status != DSVisualStatus.Invisible)
                    {
                        //Due to LastRelativePoint / LastRelativePoint is null children in Parent Panels
                        bool setParentNull = false;
                        if (visual.GetParent() == null)
                        {
                            setParentNull = true;
                        }
                        visual.SetParent(this);
                        // Only children that report needing asynchronous painting are awaited; the
                        // rest paint synchronously.
                        if (visual.IsPaintAsyncRequire(g))
                        {
                            await visual.PaintAsync(g, clientRect1, view1, transform);
                        }
                        else
                        {
                            visual.Paint(g, clientRect1, view1, transform);
                        }
                        if (setParentNull)
                        {
                            visual.SetParent(null);
                        }
                    }
                }
            }
            if (LastRelativePoint != null && this.WidthMode == DSSizeMode.Dynamic)
            {
                double w = this.Rect.Width;
                Rect.Width = LastRelativePoint.X - Rect.X;
                if (parentVisual != null && parentVisual.LastRelativePoint != null)
                {
                    parentVisual.LastRelativePoint = new DSPoint(parentVisual.LastRelativePoint.X + (this.Rect.Width - w), parentVisual.LastRelativePoint.Y);
                }
            }
            if (LastRelativePoint != null && this.HeightMode == DSSizeMode.Dynamic)
            {
                double h = this.Rect.Height;
                Rect.Height = LastRelativePoint.Y - Rect.Y;
                if (parentVisual != null && parentVisual.LastRelativePoint != null)
                {
                    parentVisual.LastRelativePoint = new DSPoint(parentVisual.LastRelativePoint.X, parentVisual.LastRelativePoint.Y + (Rect.Height - h));
                }
            }
        }
        /// <summary>
        /// True as soon as any non-null child needs asynchronous painting; nested panels ask their
        /// own children in turn, so the check goes all the way down the tree. A null list or an
        /// empty list gives false.
        /// </summary>
        public override bool IsPaintAsyncRequire(DSGraphicsBase g)
        {
            if (children == null)
            {
                return false;
            }
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i]?.IsPaintAsyncRequire(g) == true)
                {
                    return true;
                }
            }
            return false;
        }

        #region properties
        /// <summary>
        /// visual elements
        /// </summary>
        public DSVisualList Children
        {
            get { return children; }
            set { children = value; }
        }
        #endregion
        #region common
        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            ht["ClassType"] = GetType().ToString();
            if (Children != null)
            {
                // Null children are stored as null entries so the positions of the other children
                // are kept.
                DSArrayList l = new DSArrayList();
                for (int i = 0; i < Children.Count; i++)
                {
                    IDSHashtable vhi = null;
                    if (Children[i] != null && Children[i] != null)
                    {
                        vhi = Children[i].ToHashtable();
                    }
                    l.Add(vhi);
                }
                ht["Children"] = l;
            }
            else
            {
                ht["Children"] = null;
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
            // A missing Children key leaves the current list in place; a key whose value is not a
            // DSArrayList sets Children to null.
            if (ht.ContainsKey("Children"))
            {
                if (ht["Children"] != null && ht["Children"] is DSArrayList)
                {
                    DSArrayList l = (DSArrayList)ht["Children"];
                    DSVisualList vl = new DSVisualList();
                    for (int i = 0; i < l.Count; i++)
                    {
                        DSVisual v = null;
                        // An entry that is already a DSVisual object is used as it is; an entry
                        // that is neither a visual nor a hashtable becomes a null child.
                        if (l[i] != null && l[i] is DSVisual)
                        {
                            v = (DSVisual)l[i];
                        }
                        else if (l[i] != null && l[i] is IDSHashtable)
                        {
                            IDSHashtable vhi = (IDSHashtable)l[i];
                            // A missing ClassType entry and an empty one both give a plain
                            // DSVisual.
                            string s = vhi["ClassType"]?.ToString() ?? "";
                            if (s == "GALRALIX.Lib.Drawing.Visual.DSVisual")
                            {
                                v = new DSVisual();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualArc")
                            {
                                v = new DSVisualArc();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualBezier")
                            {
                                v = new DSVisualBezier();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualClosedCurve")
                            {
                                v = new DSVisualClosedCurve();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualCurve")
                            {
                                v = new DSVisualCurve();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualEllipse")
                            {
                                v = new DSVisualEllipse();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualImage")
                            {
                                v = new DSVisualImage();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualLine")
                            {
                                v = new DSVisualLine();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualPie")
                            {
                                v = new DSVisualPie();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualPolygon")
                            {
                                v = new DSVisualPolygon();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualRectangle")
                            {
                                v = new DSVisualRectangle();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualLabel")
                            {
                                v = new DSVisualLabel();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualPanel")
                            {
                                v = new DSVisualPanel();
                            }
                            else if (s == "GALRALIX.Lib.Drawing.Visual.DSVisualRectangleText")
                            {
                                v = new DSVisualRectangleText();
                            }
                            else if (s == "")
                            {
                                v = new DSVisual();
                            }
                            else
                            {
                                // A name not in the list is resolved by reflection, and only a
                                // concrete subclass of DSVisual is created. Type.GetType finds a
                                // name without an assembly qualifier only in the calling assembly
                                // and the core library. A name that cannot be resolved, a type
                                // that is not a visual, or an error while creating it all fall
                                // back to a plain DSVisual.
                                try
                                {
                                    Type t = System.Type.GetType(s);
                                    if (t != null && !t.IsAbstract && typeof(DSVisual).IsAssignableFrom(t))
                                    {
                                        v = (DSVisual)Activator.CreateInstance(t);
                                    }
                                    else
                                    {
                                        v = new DSVisual();
                                    }
                                }
                                catch
                                {
                                    v = new DSVisual();
                                }
                            }
                            // Each new visual restores its own fields, and nested panels and their
                            // children are rebuilt recursively.
                            v.FromHashtable(vhi);
                        }
                        vl.Add(v);
                    }
                    // The whole list is replaced at once, so the old children are dropped.
                    Children = vl;
                }
                else
                {
                    Children = null;
                }
            }
        }
        #endregion
    }
}
