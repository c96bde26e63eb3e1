using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    /// <summary>
    /// A graph view: the models of ModelList painted into the graph area for the View window, with
    /// a grid, axis labels on the left and at the bottom, titles, a border and the cursor.
    /// </summary>
    public class DSGV : DSGraphicControl
    {
        public DSGV(IDSContext context) : base(context)
        {
        }

        public DSGV() : base()
        {
        }

        public DSGV(DSCtrlManager cm) : base(cm)
        {
        }

        public override void InitComponent()
        {
            base.InitComponent();
            view = new DSCube(0, 1, 0, 1, 0, 1);
            ModelList = new DSGVModelCollection();
            GVCursor = new DSGVCursor();
            LabelSize = new DSSize(40, 20);
            BorderSize = new DSThickness();
            GridSize = new DSSize(0, 0);
            Grid1Size = new DSSize(0, 0);
            GridPen = DSPen.GatPen(DSColor.LightGray, 1);
            Grid1Pen = DSPen.GatPen(DSColor.Gray, 1);
            if (Font == null) Font = DSFont.GetFont(9);
        }

        /// <summary>
        /// The graph itself, for code written against IDSGVCtrl.
        /// </summary>
        public DSGV GV
        {
            get { return this; }
        }

        private DSCube view;
        private EventHandler onXYZChanged;
        private EventHandler onDataChanged;

        /// <summary>
        /// The window of data coordinates shown; changes to it raise XYZChanged.
        /// </summary>
        public DSCube View
        {
            get { return view; }
            set
            {
                if (view != null) view.Changed -= View_Changed;
                view = value;
                if (view != null) view.Changed += View_Changed;
                OnXYZChanged(EventArgs.Empty);
            }
        }

        private void View_Changed(object sender, EventArgs e)
        {
            OnXYZChanged(e);
        }

        public event EventHandler XYZChanged
        {
            add { onXYZChanged += value; }
            remove { onXYZChanged -= value; }
        }

        protected virtual void OnXYZChanged(EventArgs e)
        {
            onXYZChanged?.Invoke(this, e);
        }

        public event EventHandler DataChanged
        {
            add { onDataChanged += value; }
            remove { onDataChanged -= value; }
        }

        /// <summary>
        /// Raised when the cursor has edited the data.
        /// </summary>
        public virtual void OnDataChanged(EventArgs e)
        {
            onDataChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Loads the graph's models from a hashtable (as DTGVCtrl reads its JsonData): each entry of
        /// "Models" is a model's hashtable, made from its ClassType and added to ModelList.
        /// </summary>
        public virtual void FromHashtable(IDSHashtable ht)
        {
            if (ht == null || !(ht["Models"] is System.Collections.IList list)) return;
            if (ModelList == null) ModelList = new DSGVModelCollection();
            foreach (object o in list)
            {
                if (o is IDSHashtable mh && Type.GetType(DSConvert.GetString(mh["ClassType"])) is Type t
                    && typeof(DSGVModel).IsAssignableFrom(t) && Activator.CreateInstance(t) is DSGVModel m)
                {
                    m.FromHashtable(mh);
                    ModelList.Add(m);
                }
            }
        }

        public DSGVModelCollection ModelList { get; set; }
        public DSGVCursor GVCursor { get; set; }

        /// <summary>
        /// Index in ModelList of the model the cursor edits and the labels are read from.
        /// </summary>
        public long GraphModelIndex = 0;

        /// <summary>
        /// Number of rows the graph is split into (the cursor draws one per row).
        /// </summary>
        public int MultiLines = 1;

        /// <summary>
        /// The channel, signal and view filter the graph shows, set by the screens that fill it.
        /// </summary>
        public IDSChannel ch;
        public object signal;
        public object filter;
        /// <summary>
        /// Number of models that show channels, and the value span between them.
        /// </summary>
        public int nbChModels;
        public double vdif;

        public virtual string Text2 { get; set; }
        public int ShowTitleMode { get; set; }
        public DSFont TitleFont;
        public DSFont Title2Font;
        public DSColor Title2Color;

        /// <summary>
        /// Width of the label band on the left and height of the one at the bottom.
        /// </summary>
        public DSSize LabelSize { get; set; }
        public DSThickness BorderSize { get; set; }
        public DSColor BorderColor { get; set; }
        public DSColor BorderColorFocus { get; set; }

        /// <summary>
        /// Grid steps in view units (0 draws no lines) and their pens; Grid1 is the coarser grid.
        /// </summary>
        public DSSize GridSize;
        public DSPen GridPen;
        public DSSize Grid1Size;
        public DSPen Grid1Pen;

        /// <summary>
        /// Label styles (DSGVModelLabel1Mode, DSGVModelPaintLabelsMode) and how many labels each
        /// axis gets; XLabelRound is the number of decimals of the X labels.
        /// </summary>
        public int XLabelType;
        public int YLabelType;
        public int XLabelNumber = 5;
        public int YLabelNumber = 5;
        public int XLabelRound = 0;
        public int PaintLabelsMode;

        /// <summary>
        /// A DSGVPaintCacheMode value.
        /// </summary>
        public int PaintCacheMode;

        /// <summary>
        /// The value scale of the model at GraphModelIndex, or null.
        /// </summary>
        public DSScaleCube GetPrimaryRScale()
        {
            if (ModelList == null || GraphModelIndex < 0 || GraphModelIndex >= ModelList.Count) return null;
            return ModelList[(int)GraphModelIndex]?.Data?.RScale;
        }

        /// <summary>
        /// The graph area in control coordinates: the client rectangle less the border and the
        /// label bands (left and bottom).
        /// </summary>
        public virtual DSRectangle GetGVRectangle()
        {
            DSRectangle r = ClientRectangle;
            DSThickness b = BorderSize ?? new DSThickness();
            DSSize l = LabelSize ?? new DSSize();
            double x = r.X + b.X + l.Width, y = r.Y + b.Y;
            double w = r.Width - b.X - b.X1 - l.Width, h = r.Height - b.Y - b.Y1 - l.Height;
            return new DSRectangle(x, y, Math.Max(w, 0), Math.Max(h, 0));
        }

        /// <summary>
        /// A point of the control as view coordinates relative to the View origin (Y up).
        /// </summary>
        public virtual DSPoint GetRPoint(DSPoint p)
        {
            DSRectangle re = GetGVRectangle();
            if (p == null || re.Width <= 0 || re.Height <= 0 || View == null) return new DSPoint(0, 0);
            return new DSPoint((p.X - re.X) * View.XSize / re.Width, (re.Y + re.Height - p.Y) * View.YSize / re.Height);
        }

        /// <summary>
        /// Repaints after the cursor moved from r1 to r2 (both in view units); the whole graph is
        /// painted again.
        /// </summary>
        public virtual void InvalidateOtnos(DSRectangle r1, DSRectangle r2 = null)
        {
            Invalidate();
        }

        public override async ValueTask OnPaint(DSPaintEventArgs e)
        {
            await base.OnPaint(e);
            DSGraphicsBase g = e?.G;
            if (g == null) return;
            DSRectangle rc = ClientRectangle;
            DSRectangle re = GetGVRectangle();
            DSCube v = View;

            if (BackColor != null && !BackColor.IsEmpty)
                g.DrawRectangle(null, DSBrush.GatBrush(BackColor), rc);

            if (v != null && re.Width > 0 && re.Height > 0)
            {
                PaintGrid(g, re, v, Grid1Size, Grid1Pen);
                PaintGrid(g, re, v, GridSize, GridPen);

                for (int i = 0; ModelList != null && i < ModelList.Count; i++)
                {
                    DSGVModel m = ModelList[i];
                    if (m == null || m.Status == DSGVModelStatus.Invisible) continue;
                    await m.Paint(re, v, g, 1);
                }

                if (GVCursor != null)
                    await GVCursor.Paint(this, re, v, g);

                PaintLabels(g, re, v);
            }

            DSBrush tb = DSBrush.GatBrush(ForeColor != null && !ForeColor.IsEmpty ? ForeColor : DSColor.Black);
            if (!string.IsNullOrEmpty(Text) && (TitleFont ?? Font) != null)
                g.DrawString(Text, TitleFont ?? Font, tb, re.X + 2, re.Y + 2);
            if (!string.IsNullOrEmpty(Text2) && (Title2Font ?? Font) != null)
                g.DrawString(Text2, Title2Font ?? Font, DSBrush.GatBrush(Title2Color ?? DSColor.DarkGray), re.X + 2, re.Y + re.Height / 2);

            DSColor bc = IsFocused && BorderColorFocus != null ? BorderColorFocus : BorderColor;
            if (bc != null && !bc.IsEmpty)
                g.DrawRectangle(DSPen.GatPen(bc, 1), null, rc);
        }

        /// <summary>
        /// Lines every step of view units across the graph area.
        /// </summary>
        protected virtual void PaintGrid(DSGraphicsBase g, DSRectangle re, DSCube v, DSSize step, DSPen pen)
        {
            if (pen == null || step == null) return;
            if (step.Width > 0 && v.XSize > 0)
            {
                for (double x = Math.Ceiling(v.X / step.Width) * step.Width; x <= v.X + v.XSize; x += step.Width)
                {
                    double px = DSGVModel.GetX(x, re.X, re.Width, v.X, v.XSize);
                    g.DrawLine(pen, px, re.Y, px, re.Y + re.Height);
                }
            }
            if (step.Height > 0 && v.YSize > 0)
            {
                for (double y = Math.Ceiling(v.Y / step.Height) * step.Height; y <= v.Y + v.YSize; y += step.Height)
                {
                    double py = re.Y + re.Height - DSGVModel.GetY(y, 0, re.Height, v.Y, v.YSize);
                    g.DrawLine(pen, re.X, py, re.X + re.Width, py);
                }
            }
        }

        /// <summary>
        /// YLabelNumber values of the primary model's scale in the left band and XLabelNumber in
        /// the bottom band.
        /// </summary>
        protected virtual void PaintLabels(DSGraphicsBase g, DSRectangle re, DSCube v)
        {
            DSFont f = Font;
            if (f == null || LabelSize == null) return;
            DSBrush b = DSBrush.GatBrush(ForeColor != null && !ForeColor.IsEmpty ? ForeColor : DSColor.Black);
            DSScaleCube rs = GetPrimaryRScale();
            double vs = rs != null && rs.VScale != 0 ? rs.VScale : 1, v0 = rs != null ? rs.V : 0;
            if (LabelSize.Width > 0 && YLabelNumber > 0)
            {
                for (int i = 0; i <= YLabelNumber; i++)
                {
                    double y = v.Y + v.YSize * i / YLabelNumber;
                    double py = re.Y + re.Height - re.Height * i / YLabelNumber;
                    g.DrawString(Math.Round((y - v0) / vs, 2).ToString(), f, b, re.X - LabelSize.Width + 2, py);
                }
            }
            if (LabelSize.Height > 0 && XLabelNumber > 0)
            {
                for (int i = 0; i <= XLabelNumber; i++)
                {
                    double x = v.X + v.XSize * i / XLabelNumber;
                    double px = re.X + re.Width * i / XLabelNumber;
                    string s = XLabelType == (int)DSGVModelLabel1Mode.X_HMS ? TimeSpan.FromSeconds(Math.Round(x)).ToString() : Math.Round(x, Math.Max(XLabelRound, 0)).ToString();
                    g.DrawString(s, f, b, px, re.Y + re.Height + 2);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (view != null) view.Changed -= View_Changed;
            ModelList?.Clear();
            GVCursor?.Dispose();
            ch = null;
            signal = null;
            filter = null;
            onXYZChanged = null;
            onDataChanged = null;
            base.Dispose(disposing);
        }
    }
}
