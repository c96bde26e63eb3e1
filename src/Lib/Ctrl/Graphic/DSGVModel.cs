using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Iface;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    /// <summary>
    /// One series of a graph (DSGV.ModelList): its data, the pens, brushes and fonts it is drawn
    /// with, its titles, and the mapping from view coordinates to the client rectangle. The
    /// subclasses paint the data in their own ways.
    /// </summary>
    public class DSGVModel : DSComponent, IDSHashtableSerializable
    {
        public DSGVModel(IDSContext context) : base(context)
        {
        }

        public DSGVModel() : base()
        {
        }

        /// <summary>
        /// The data the model paints (1D, 2D, 3D or figures); set by InitComponent of each subclass.
        /// </summary>
        public DSGVModelData Data { get; set; }

        /// <summary>
        /// The channel the model shows, when it shows one.
        /// </summary>
        public IDSChannel ch;

        public DSGVModelStatus Status = DSGVModelStatus.Normal;

        protected int paintCacheMode = DSGVModelPaintCacheMode.None;

        /// <summary>
        /// A DSGVModelPaintCacheMode value.
        /// </summary>
        public int PaintCacheMode
        {
            get { return paintCacheMode; }
            set { paintCacheMode = value; }
        }

        public string Text;
        public string Text2;
        public DSFont TitleFont;
        public DSFont Title2Font;
        public DSColor TitleColor;
        public DSColor Title2Color;
        /// <summary>
        /// Value (in data units) at which the title is written.
        /// </summary>
        public double TitleYPosition;
        public int ShowTitleMode;

        public DSPen GPen;
        public DSPen GPen1;
        public DSPen GPen2;
        public DSBrush GBrush;
        public DSBrush GBrush1;
        public DSBrush GBrush2;
        /// <summary>
        /// Pens and brushes by the code a sample carries in Data1; GetPen/GetBrush pick them.
        /// </summary>
        public DSPenList GPens;
        public DSBrushList GBrushes;
        public DSFont GFont;

        /// <summary>
        /// Size in pixels of the marks (points, rectangles, circles) a sample is drawn with.
        /// </summary>
        public DSSize GraphSize;
        public bool Graph3D;
        /// <summary>
        /// Oblique offset (in view units) of the 3D drawing.
        /// </summary>
        public DSSize Graph3DSize;
        /// <summary>
        /// Share of the client height kept for the 3D depth.
        /// </summary>
        public double Graph3DDepth;
        /// <summary>
        /// Value the bars start from.
        /// </summary>
        public double BaseLineOffset;

        public override void InitComponent()
        {
            base.InitComponent();
            Text = "";
            Text2 = "";
            TitleColor = DSColor.Black;
            Title2Color = DSColor.DarkGray;
            GPen = DSPen.GatPen(DSColor.DarkBlue, 1);
            GPen1 = DSPen.GatPen(DSColor.Black, 1);
            GPen2 = DSPen.GatPen(DSColor.DarkGray, 1);
            GBrush = DSBrush.GatBrush(DSColor.SkyBlue);
            GBrush1 = DSBrush.GatBrush(DSColor.LightGray);
            GBrush2 = DSBrush.GatBrush(DSColor.Gray);
            GraphSize = new DSSize(3, 3);
            Graph3DSize = new DSSize(0, 0);
        }

        /// <summary>
        /// Paints the model into reClient for the view window; kF scales fonts. The base paints nothing.
        /// </summary>
        public virtual async System.Threading.Tasks.ValueTask Paint(DSRectangle reClient, DSCube view, DSGraphicsBase g, double kF, bool is_preview = false)
        {
        }

        #region Pens and brushes by code

        /// <summary>
        /// The pen for a sample code, or null when GPens has none for it.
        /// </summary>
        public virtual DSPen GetPen(long code)
        {
            if (GPens == null || code < 0 || code >= GPens.Count) return null;
            return GPens[(int)code];
        }

        public virtual DSBrush GetBrush(long code)
        {
            if (GBrushes == null || code < 0 || code >= GBrushes.Count) return null;
            return GBrushes[(int)code];
        }

        #endregion

        #region View to client mapping

        /// <summary>
        /// Maps v of the window [v0, v0 + vSize) onto [start, start + length).
        /// </summary>
        public static double GetX(double v, double start, double length, double v0, double vSize)
        {
            if (vSize == 0) return start;
            return start + (v - v0) * length / vSize;
        }

        public static double GetY(double v, double start, double length, double v0, double vSize)
        {
            return GetX(v, start, length, v0, vSize);
        }

        public static double GetZ(double v, double start, double length, double v0, double vSize)
        {
            return GetX(v, start, length, v0, vSize);
        }

        /// <summary>
        /// The point of the client rectangle for view coordinates p. Y grows upward as in the
        /// data, so painters flip it against the client height.
        /// </summary>
        public virtual DSPoint GetPoint(DSPoint p, DSRectangle re, DSCube view)
        {
            return new DSPoint(GetX(p.X, re.X, re.Width, view.X, view.XSize), GetY(p.Y, re.Y, re.Height, view.Y, view.YSize), p.Z);
        }

        public virtual DSRectangle GetRectangle(DSRectangle r, DSRectangle re, DSCube view)
        {
            DSPoint p = GetPoint(new DSPoint(r.X, r.Y), re, view);
            return new DSRectangle(p.X, p.Y, GetX(r.Width, 0, re.Width, 0, view.XSize), GetY(r.Height, 0, re.Height, 0, view.YSize));
        }

        #endregion

        #region Clone

        public virtual DSGVModel Copy()
        {
            return CopyTo(new DSGVModel());
        }

        /// <summary>
        /// Copies the settings and a copy of the data into g2.
        /// </summary>
        public virtual DSGVModel CopyTo(DSGVModel g2)
        {
            if (g2 == null) return null;
            g2.Data = Data?.Copy();
            g2.ch = ch;
            g2.Status = Status;
            g2.PaintCacheMode = PaintCacheMode;
            g2.Text = Text;
            g2.Text2 = Text2;
            g2.TitleFont = TitleFont;
            g2.Title2Font = Title2Font;
            g2.TitleColor = TitleColor;
            g2.Title2Color = Title2Color;
            g2.TitleYPosition = TitleYPosition;
            g2.ShowTitleMode = ShowTitleMode;
            g2.GPen = GPen;
            g2.GPen1 = GPen1;
            g2.GPen2 = GPen2;
            g2.GBrush = GBrush;
            g2.GBrush1 = GBrush1;
            g2.GBrush2 = GBrush2;
            g2.GPens = GPens;
            g2.GBrushes = GBrushes;
            g2.GFont = GFont;
            g2.GraphSize = GraphSize;
            g2.Graph3D = Graph3D;
            g2.Graph3DSize = Graph3DSize;
            g2.Graph3DDepth = Graph3DDepth;
            g2.BaseLineOffset = BaseLineOffset;
            return g2;
        }

        #endregion

        #region Get/set data

        public virtual DSHashtable ToHashtable()
        {
            DSHashtable ht = new DSHashtable();
            ht["ClassType"] = GetType().ToString();
            ht["Text"] = Text;
            ht["Text2"] = Text2;
            ht["Status"] = (int)Status;
            ht["PaintCacheMode"] = PaintCacheMode;
            ht["ShowTitleMode"] = ShowTitleMode;
            ht["TitleYPosition"] = TitleYPosition;
            if (TitleColor != null) ht["TitleColor"] = TitleColor.ToSerialObject();
            if (Title2Color != null) ht["Title2Color"] = Title2Color.ToSerialObject();
            if (TitleFont != null) ht["TitleFont"] = TitleFont.ToSerialObject();
            if (Title2Font != null) ht["Title2Font"] = Title2Font.ToSerialObject();
            if (GFont != null) ht["GFont"] = GFont.ToSerialObject();
            if (GPen != null) ht["GPen"] = GPen.ToSerialObject();
            if (GPen1 != null) ht["GPen1"] = GPen1.ToSerialObject();
            if (GPen2 != null) ht["GPen2"] = GPen2.ToSerialObject();
            if (GBrush != null) ht["GBrush"] = GBrush.ToSerialObject();
            if (GBrush1 != null) ht["GBrush1"] = GBrush1.ToSerialObject();
            if (GBrush2 != null) ht["GBrush2"] = GBrush2.ToSerialObject();
            if (GraphSize != null) ht["GraphSize"] = GraphSize.ToSerialObject();
            ht["Graph3D"] = Graph3D;
            if (Graph3DSize != null) ht["Graph3DSize"] = Graph3DSize.ToSerialObject();
            ht["Graph3DDepth"] = Graph3DDepth;
            ht["BaseLineOffset"] = BaseLineOffset;
            if (Data != null) ht["Data"] = Data.ToHashtable();
            return ht;
        }

        /// <summary>
        /// Keys that are absent leave the settings as they are.
        /// </summary>
        public virtual void FromHashtable(IDSHashtable ht)
        {
            if (ht == null) return;
            if (ht.ContainsKey("Text")) Text = DSConvert.GetString(ht["Text"]);
            if (ht.ContainsKey("Text2")) Text2 = DSConvert.GetString(ht["Text2"]);
            if (ht.ContainsKey("Status")) Status = (DSGVModelStatus)DSConvert.ToInt(ht["Status"], 0);
            if (ht.ContainsKey("PaintCacheMode")) PaintCacheMode = DSConvert.ToInt(ht["PaintCacheMode"], 0);
            if (ht.ContainsKey("ShowTitleMode")) ShowTitleMode = DSConvert.ToInt(ht["ShowTitleMode"], 0);
            if (ht.ContainsKey("TitleYPosition")) TitleYPosition = DSConvert.ToDouble(ht["TitleYPosition"], 0);
            if (ht.ContainsKey("TitleColor")) TitleColor = DSColor.FromObject(ht["TitleColor"]);
            if (ht.ContainsKey("Title2Color")) Title2Color = DSColor.FromObject(ht["Title2Color"]);
            if (ht.ContainsKey("TitleFont")) TitleFont = DSFont.FromObject(ht["TitleFont"]);
            if (ht.ContainsKey("Title2Font")) Title2Font = DSFont.FromObject(ht["Title2Font"]);
            if (ht.ContainsKey("GFont")) GFont = DSFont.FromObject(ht["GFont"]);
            if (ht.ContainsKey("GPen")) GPen = DSPen.FromObject(ht["GPen"]);
            if (ht.ContainsKey("GPen1")) GPen1 = DSPen.FromObject(ht["GPen1"]);
            if (ht.ContainsKey("GPen2")) GPen2 = DSPen.FromObject(ht["GPen2"]);
            if (ht.ContainsKey("GBrush")) GBrush = DSBrush.FromObject(ht["GBrush"]);
            if (ht.ContainsKey("GBrush1")) GBrush1 = DSBrush.FromObject(ht["GBrush1"]);
            if (ht.ContainsKey("GBrush2")) GBrush2 = DSBrush.FromObject(ht["GBrush2"]);
            if (ht.ContainsKey("GraphSize")) GraphSize = DSSize.FromObject(ht["GraphSize"]);
            if (ht.ContainsKey("Graph3D")) Graph3D = DSConvert.ToBool(ht["Graph3D"]);
            if (ht.ContainsKey("Graph3DSize")) Graph3DSize = DSSize.FromObject(ht["Graph3DSize"]);
            if (ht.ContainsKey("Graph3DDepth")) Graph3DDepth = DSConvert.ToDouble(ht["Graph3DDepth"], 0);
            if (ht.ContainsKey("BaseLineOffset")) BaseLineOffset = DSConvert.ToDouble(ht["BaseLineOffset"], 0);
            if (ht.ContainsKey("Data") && Data != null) Data.FromHashtable(ht["Data"] as IDSHashtable);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            Data?.Dispose();
            Data = null;
            ch = null;
            base.Dispose(disposing);
        }
    }

    public enum DSGVDrawingMode
    {
        Standart = 0,
        DSImage = 1,
    }

    /// <summary>
    /// Values are not ordered by kind, for example EEGLine is 14 while BarLine is 9, so match modes
    /// by name.
    /// </summary>
    public enum DSGVModelDrawingMode1D
    {
        GraphLine = 0,

        Bars = 1,
        Graph = 2,
        VerticalLines = 3,
        Rectangles = 4,
        Circuits = 5,
        VerticalLines1 = 6,
        GraphLine1 = 7,
        ECGLine = 8,
        EEGLine = 14,
        BarLine = 9,

        /// <summary>
        /// The Trend variants draw the same line modes for trend data.
        /// </summary>
        GraphLineTrend = 10,
        GraphLine1Trend = 11,
        GraphLine1OrTrend = 12,

        VideoImage = 15,

        Video = 16,
    }

    public enum DSGVModelDrawingModeFigure
    {
        Standart = 0,
    }

    public enum DSGVModelDrawingMode2D
    {
        Image = 0,
        ImageCircuits = 1,

        Bars3D = 2,
        Bars3D1 = 3,

        Line3D = 4,

        /// <summary>
        /// The three-dimensional variants are listed next to their flat forms.
        /// </summary>
        ContinuesLine = 5,
        ContinuesLine3D = 6,
    }

    public enum DSGVModelDrawingMode3D
    {
        Image = 0,
    }

    /// <summary>
    /// Invisible models are kept but are not drawn.
    /// </summary>
    public enum DSGVModelStatus
    {
        Normal = 0,

        Invisible = 1,
    }

    /// <summary>
    /// Caching of a model's painted picture (DSGVModel.PaintCacheMode): None paints every time,
    /// Draw2D keeps a flat picture of a 3D model, CacheOnMemory keeps the picture in memory.
    /// </summary>
    public static class DSGVModelPaintCacheMode
    {
        public const int None = 0;
        public const int Draw2D = 1;
        public const int CacheOnMemory = 2;
    }

    /// <summary>
    /// Caching of a whole graph's picture (DSGV.PaintCacheMode); NoPaintAll skips repainting the
    /// models that have not changed.
    /// </summary>
    public static class DSGVPaintCacheMode
    {
        public const int None = 0;
        public const int NONE = 0;
        public const int NoPaintAll = 3;
    }
}
