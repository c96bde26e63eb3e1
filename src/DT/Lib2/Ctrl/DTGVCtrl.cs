/*
 * Chart control that fills its chart models from either a JSON string or an XML-like string of
 * "seria" nodes, then sets the visible window from the value range it collected. In the XML path,
 * each node becomes one model, and 1D models get drawing mode, pens, brushes, scales, labels and
 * data points. The control's public properties act as defaults that per-node parameters override,
 * and several parameters are resolved through DTUIHelper's dynamic-value evaluation. VMin, VMax
 * and XMax are shared across all nodes, so the window spans every series. Set XmlData or JsonData,
 * then await BuildContent.
 */
using Android.Widget;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Drawing;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Model;
using GALRALIX.Lib.Reporting;
using GALRALIX.Lib.Script;
using GALRALIX.Lib.Utils;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTGVCtrl : DSGVCtrl
	{

        /// <summary>
        /// Used as the drawing-mode name for any 1D series whose node gives no ChartType.
        /// </summary>
        public string ChartType { get; set; }
        public double XStart { get; set; }
        public double XStep { get; set; }
        public string XLabel { get; set; }
        public double XMin { get; set; }
        public double XMax { get; set; }
        public double YStart { get; set; }
        public double YStep { get; set; }
        public string YLabel { get; set; }
        public double YMin { get; set; }
        public double YMax { get; set; }
        public double VStart { get; set; }
        public double VStep { get; set; }
        public string VLabel { get; set; }
        public double VMin { get; set; }
        public double VMax { get; set; }
        /// <summary>
        /// Forwards to the inner GV's BackColor, so it stores no value of its own.
        /// </summary>
        public DSColor ChartBackground { get { return GV.BackColor; } set { GV.BackColor = value; } }

        /// <summary>
        /// Fallback data for 1D series that name no value source. It also lets BuildContent take
        /// the XML path when XmlData is empty.
        /// </summary>
        public string DynamicValue { get; set; }

        public string XmlData { get; set; }
        public string JsonData { get; set; }

        public DTGVCtrl()
        {
            InitializeComponent1();
        }

        public DTGVCtrl(IDSContext context) : base(context)
        {
            InitializeComponent1();
        }


        /// <summary>
        /// Both constructors call this, so every instance starts with a 9-point UI font and dark
        /// gray text.
        /// </summary>
        public void InitializeComponent1()
        {
            Font = DSFont.UIFont9;
            ForeColor = DSColor.DarkGray;
        }

        /// <summary>
        /// Rebuilds the chart from JsonData or XmlData and returns the control itself as the view
        /// to show. Whichever source is used is cleared afterwards, so a later call does not parse
        /// the same text again.
        /// </summary>
        public virtual async Task<View> BuildContent()
        {
            YLabelNumber = 3;
            XLabelNumber = 3;
            BackColor = DSColor.White;
            // Seeds VMin and VMax with opposite extremes so the first data point lowers the
            // minimum and raises the maximum. Example: with data 3 and 5, VMin ends at 3 and VMax
            // at 5.
            if (VMin == 0 && VMin == VMin)
            {
                VMin = 999999;
                VMax = -999999;
            }

            if (JsonData != null && JsonData != "")
            {
                object o = DSJson.FromJsonString(JsonData);
                if (o != null && o is DSHashtable)
                {
                    DSHashtable ht = (DSHashtable)o;
                    // The JSON path hands the whole table to FromHashtable and skips all
                    // per-series parsing below.
                    FromHashtable(ht);
                }
                JsonData = null;
            }
            else if ((XmlData != null && XmlData != "") || (DynamicValue != null && DynamicValue != ""))
            {
                string s = XmlData ?? "";
                // Unescapes &lt; and &gt; and turns single quotes into double quotes before
                // parsing. The text is padded with a space on each side.
                string sAux = " " + s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("'", "\"") + " ";
                int i = 0;

                // Old series are dropped, so each build shows only the nodes in the current
                // XmlData.
                ModelList.Clear();
                int xpAux;
                string sXML = DSXML.GetXMLNode("seria", ref sAux, i, 0, out xpAux);
                int xp = xpAux;
                while (sXML != null && sXML.Length > 0)
                {
                    DSGVModel model;

                    string ModelType = DSXML.GetXMLParam("ModelType", ref sXML, 0);
                    if (ModelType == "DSGVModel2D")
                    {
                        DSGVModel2D gModel = new DSGVModel2D();
                        model = gModel;
                    }
                    else if (ModelType == "DSGVModelFigure")
                    {
                        DSGVModelFigure gModelFigure = new DSGVModelFigure();
                        model = gModelFigure;
                    }
                    else
                    {
                        DSGVModel1D gModel1D = new DSGVModel1D();
                        model = gModel1D;

                        string sChartType = DSXML.GetXMLParam("ChartType", ref sXML, 0);
                        if (sChartType == null || sChartType == "")
                            sChartType = ChartType;

                        if (sChartType != null && sChartType != "")
                        {
                            if (sChartType == "Lines")
                                gModel1D.DrawingMode = DSGVModelDrawingMode1D.GraphLine1;
                            // "Areas" uses the same Bars drawing mode as "Bars". The two names are
                            // treated alike below as well.
                            if (sChartType == "Areas")
                                gModel1D.DrawingMode = DSGVModelDrawingMode1D.Bars;
                            if (sChartType == "Bars")
                                gModel1D.DrawingMode = DSGVModelDrawingMode1D.Bars;
                            if (sChartType == "VerticalLines")
                                gModel1D.DrawingMode = DSGVModelDrawingMode1D.VerticalLines;
                        }

                        // Only line-style series get an outline pen, red and 1 wide by default.
                        // Area and bar series draw with the brush alone.
                        if (sChartType != "Areas" && sChartType != "Bars")
                            gModel1D.GPen = new DSPen(DSColor.Red, 1);
                        else
                            gModel1D.GPen = null;

                        gModel1D.GBrush = new DSSolidBrush(DSColor.Blue);

                        string s1 = DSXML.GetXMLParam("Color", ref sXML, 0);
                        if (sChartType != "Areas" && sChartType != "Bars" && s1 != null && s1 != "")
                            gModel1D.GPen = new DSPen(DSColor.GetColorFromHexa(s1), 1);

                        if (s1 != null && s1 != "")
                            gModel1D.GBrush = new DSSolidBrush(DSColor.GetColorFromHexa(s1));

                        DSGVModelData1D gData1D = (DSGVModelData1D)gModel1D.Data;

                        // Each step and start value can come from a dynamic expression (the
                        // D-suffixed parameter) or a literal. The literal is read second, so it
                        // wins when both are given.
                        double xStep = XStep;
                        s1 = DSXML.GetXMLParam("XStepD", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            xStep = DSConvert.ToDouble(await BuildDynamicValue(s1), 0);
                        s1 = DSXML.GetXMLParam("XStep", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            xStep = DSConvert.ToDouble(s1, 0);
                        gData1D.RScale.XScale = xStep;


                        double xStart = XStart;
                        s1 = DSXML.GetXMLParam("XStartD", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            xStart = DSConvert.ToDouble(await BuildDynamicValue(s1), 0);
                        s1 = DSXML.GetXMLParam("XStart", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            xStart = DSConvert.ToDouble(s1, 0);
                        // The start is stored in step units. Example: XStart 10 and XStep 2 give
                        // RScale.X = 5. A zero step or zero start leaves X unchanged.
                        if (xStep != 0 && xStart != 0)
                            gData1D.RScale.X = xStart / xStep;

                        double vStep = VStep;
                        s1 = DSXML.GetXMLParam("VStepD", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            vStep = DSConvert.ToDouble(await BuildDynamicValue(s1), 0);
                        s1 = DSXML.GetXMLParam("VStep", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            vStep = DSConvert.ToDouble(s1, 0);
                        // VScale, read last, overrides both VStepD and VStep.
                        s1 = DSXML.GetXMLParam("VScale", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            vStep = DSConvert.ToDouble(s1, 0);
						gData1D.RScale.VScale = vStep;

						double vStart = VStart;
						s1 = DSXML.GetXMLParam("VStartD", ref sXML, 0);
						if (s1 != null && s1 != "")
							vStart = DSConvert.ToDouble(await BuildDynamicValue(s1), 0);
						s1 = DSXML.GetXMLParam("VStart", ref sXML, 0);
						if (s1 != null && s1 != "")
							vStart = DSConvert.ToDouble(s1, 0);
						if (vStep != 0 && vStart != 0)
							gData1D.RScale.V = vStart / vStep;

                        string sXLabel = XLabel;
                        s1 = DSXML.GetXMLParam("XLabel", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            sXLabel = s1;
                        gData1D.RScale.XLabel = sXLabel;

                        string sVLabel = VLabel;
                        s1 = DSXML.GetXMLParam("VLabel", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            sVLabel = s1;
                        gData1D.RScale.VLabel = sVLabel;

                        // Data source priority is ValueID, then DynamicValue, then ResultValueId,
                        // each evaluated through BuildDynamicValue. If none is present, the
                        // DynamicValue property text is used as-is without evaluation.
                        string sData = DynamicValue;
						s1 = DSXML.GetXMLParam("ValueID", ref sXML, 0);
                        if (s1 == null || s1 == "")
							s1 = DSXML.GetXMLParam("DynamicValue", ref sXML, 0);
                        if (s1 == null || s1 == "")
							s1 = DSXML.GetXMLParam("ResultValueId", ref sXML, 0);
                        if (s1 != null && s1 != "")
							sData = await BuildDynamicValue(s1);

                        if (sData != null && sData != "")
                        {
                            string[] ss = sData.Split(',');
                            int nDataSize = ss.Length;
                            // With AutoTrim above 0, trailing zero values are dropped from the
                            // count. Example: "3,5,0,0" keeps 2 points. All zeros gives a size of
                            // 0.
                            if (nDataSize > 0 && DSConvert.ToInt(DSXML.GetXMLParam("AutoTrim", ref sXML, 0), 0) > 0)
                            {
                                for (int i1 = ss.Length - 1; i1 >= 0; i1--)
                                {
                                    if (DSConvert.ToDouble(ss[i1]?.Trim(), 0) != 0)
                                        break;
                                    nDataSize--;
                                }
                            }
                            gData1D.DataSize = nDataSize;

                            // XMax only takes the point count while it is still 0. Once set, by
                            // the first data series or by an earlier node's XMax, later series
                            // leave it alone.
                            if (XMax == 0)
                                XMax = gData1D.DataSize;

                            for (int i1 = 0; i1 < nDataSize; i1++)
                            {
                                gData1D[i1] = DSConvert.ToDouble(ss[i1]?.Trim(), 0);

                                // The shared range grows with every point of every series.
                                if (VMin > gData1D[i1])
                                    VMin = gData1D[i1];
                                if (VMax < gData1D[i1])
                                    VMax = gData1D[i1];
                            }
                        }

						string sData1 = "";
						s1 = DSXML.GetXMLParam("SegmentColors", ref sXML, 0);
						if (s1 != null && s1 != "")
							sData1 = await BuildDynamicValue(s1);

						if (sData1 != null && sData1 != "")
						{
							// Each segment value is repeated scale times. Example: "1,2" with
							// SegmentColorsScale 3 gives Data1Size 6, with slots 0–2 set to 1 and
							// slots 3–5 set to 2.
							int scale = 1;
							s1 = DSXML.GetXMLParam("SegmentColorsScale", ref sXML, 0);
							if (s1 != null && s1 != "")
								scale = DSConvert.ToInt(s1, 0);
							string[] ss = sData1.Split(',');
							gData1D.Data1Size = ss.Length * scale;

							for (int i1 = 0; i1 < ss.Length; i1++)
								for (int i2 = 0; i2 < scale; i2++)
									gData1D.SetRawValue1(i1 * scale + i2, DSConvert.ToDouble(ss[i1]?.Trim(), 0));
						}

						string sDataColors = "";
						s1 = DSXML.GetXMLParam("SegmentColorList", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            sDataColors = s1;

                        // One pen and brush per listed hex colour, indexed by position. Empty
                        // entries leave their slot unassigned, and pens are only built for
                        // line-style series.
                        if (sDataColors != null && sDataColors != "")
                        {
                            string[] ss = sDataColors.Split(',');

                            if (sChartType != "Areas" && sChartType != "Bars" && s1 != null && s1 != "")
                                gModel1D.GPens = new DSPenList(ss.Length);
                            if (s1 != null && s1 != "")
                                gModel1D.GBrushes = new DSBrushList(ss.Length);
                            for (int i1 = 0; i1 < ss.Length; i1++)
                            {
                                String c = ss[i1]?.Trim();
                                if (c != null && c != "")
                                {
                                    if (sChartType != "Areas" && sChartType != "Bars")
                                        gModel1D.GPens[i1] = new DSPen(DSColor.GetColorFromHexa(c), 1);
                                    gModel1D.GBrushes[i1] = new DSSolidBrush(DSColor.GetColorFromHexa(c));
                                }
                            }

                        }

                        // Explicit XMin, XMax, VMin and VMax in the node overwrite the shared
                        // values, so they also carry over to later series.
                        s1 = DSXML.GetXMLParam("XMin", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            XMin = DSConvert.ToDouble(s1, 0);
                        s1 = DSXML.GetXMLParam("XMax", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            XMax = DSConvert.ToDouble(s1, 0);
                        s1 = DSXML.GetXMLParam("VMin", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            VMin = DSConvert.ToDouble(s1, 0);
                        s1 = DSXML.GetXMLParam("VMax", ref sXML, 0);
                        if (s1 != null && s1 != "")
                            VMax = DSConvert.ToDouble(s1, 0);

                        // Each series' scale gets the shared range as it stands after that series,
                        // including values from earlier series.
                        gData1D.RScale.XMin = XMin;
                        gData1D.RScale.XMax = XMax;
                        gData1D.RScale.VMin = VMin;
                        gData1D.RScale.VMax = VMax;
                    }

					ModelList.Add(model);

                    // Moves the search position past the node just read, so the next GetXMLNode
                    // call looks further along sAux. The loop ends when no more text is returned.
                    xp += sXML.Length;
                    sXML = DSXML.GetXMLNode("seria", ref sAux, xp, 0, out xpAux);
                    xp = xpAux;
                }

                View.XMax = XMax;
                View.XMin = XMin;
                View.X = View.XMin;
                View.XSize = View.XMax - View.XMin;
                // If no data point and no explicit VMin or VMax replaced the sentinels, the
                // vertical range collapses to 0..0 instead of the seed extremes.
                if (VMin == 999999 && VMax == -999999)
                {
                    VMin = 0;
                    VMax = 0;
                }
                View.YMax = VMax;
                View.YMin = VMin;
                View.Y = View.YMin;
                View.YSize = View.YMax - View.YMin;
                PaintLabelsMode = GVPaintLabelsMode.Float;
                GVCursor.Selectable = false;
                GVCursor.EnableViewChange = false;
                GVCursor.DefaultView = 0;

                // Reassigning View runs its setter again after the window fields above were
                // changed.
                View = View;

                XmlData = null;
            }
            Invalidate();

			return this;
        }

		/// <summary>
		/// Evaluates the expression through DTUIHelper with this control as the second argument,
		/// then converts the result to a string for the numeric parsing in BuildContent.
		/// </summary>
		public virtual async Task<string> BuildDynamicValue(string s)
		{
			return DSConvert.GetString(await DTUIHelper.BuildDynamicValue(s, this));
		}

	}
}
