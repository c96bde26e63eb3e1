/*
 * Keeps a cursor over a DSGV graph view as a cube of view-relative coordinates (Value), paints it,
 * and turns pointer, wheel and pinch input into changes of either that cube or the view itself.
 * OnPointerPressed sets mouseEventStatus and captures the pointer, OnPointerMoved acts on that
 * status, and OnPointerReleased clears it, so the three must arrive in that order for a drag.
 * checkCursorData is the shared clamp used by press, move, SetX and SetY before any value is
 * written back. Changes leave through OnChanged, which also fires when the attached cube raises
 * its own Changed event. ToHashtable and FromHashtable save and restore the settings.
 */
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using System;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    /// <summary>
    /// 在DSGV上操作标识对象
    /// </summary>
    public class DSGVCursor : DSComponent, IDSHashtableSerializable
    {
        //DSGVCursor设计为能准确表示一个矩形区域或者一个点，如果不想作为区域或者点可选光标模式：
        //DrawingMode= DSGVCursorDrawingMode.Rectangle:画矩形，不画光标线;
        //DrawingMode= DSGVCursorDrawingMode.Circuits:画椭圆矩形
        //DrawingMode= DSGVCursorDrawingMode.Lines:画光标线;

        //光标SIZE是点击控件产生光标的默认大小。测量范围，对无法通过点击产生光标的方式决定光标大小的，也可通过该属性决定光标大小。

        #region  -----  构造函数 -----

        public DSGVCursor(IDSContext context)
            : base(context)
        {

        }
        public DSGVCursor() : base()
        {
        }

        public DSGVCursor(DSCtrlManager cm)
            : base(cm)
        {
            
        }

        /// <summary>
        /// The Changed handler is removed from the cube first, so the cube no longer refers back to
        /// this cursor. Then the event delegates and owned objects are dropped before the base
        /// class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (value != null)
            {
                value.Changed -= value_Changed;
            }
            onDrawingModeChanged = null;
            onChanged = null;
            value = null;
            cursorSize = null;
            cursorPen = null;
            cursorBrush = null;
            mouseRect = null;
            prevMouseRPoint = null;
            base.Dispose(disposing);
        }

        #endregion

        #region  -----  成员变量 -----

        /// <summary>
        /// Lines is the default here and again in InitComponent. Paint treats each of the three
        /// modes differently, and InvalidateOtnos chooses how much to repaint from it.
        /// </summary>
        private DSGVCursorDrawingMode drawingMode = DSGVCursorDrawingMode.Lines;  //画图模式
                
        /// <summary>
        /// The cube created by this initializer is not hooked to value_Changed; only the Value
        /// setter hooks it, which InitComponent does. Until then, edits made inside the cube do not
        /// raise Changed.
        /// </summary>
        private DSCube value = new DSCube();  //光标数据
        /// <summary>
        /// Backing delegates for the custom event accessors further down; Dispose sets both to
        /// null.
        /// </summary>
        private EventHandler onDrawingModeChanged;
        private EventHandler onChanged;


        /// <summary>
        /// Paint keeps Value.Y only in Cursor2D and Value.Z only in Cursor3D. Any other mode draws
        /// the full view extent on those axes. Cursor1D also hides the horizontal cursor lines.
        /// </summary>
        private DSGVCursorMode mode = DSGVCursorMode.Cursor1D; //光标类型
        /// <summary>
        /// When false, pointer presses and moves are ignored. The wheel handler's else branch still
        /// runs in that case.
        /// </summary>
        private bool enable = true; //光标有效
        /// <summary>
        /// Chooses what a MouseKey 1 drag does: resize the cursor when true, pan the view
        /// otherwise. It also gates the wheel and pinch paths that change the cursor.
        /// </summary>
        private bool selectable = true; //可选择、移动
        /// <summary>
        /// Only when true does a MouseKey 2 press start status 2, which writes pointer positions
        /// into the 1D model data.
        /// </summary>
        private bool editable=false;//可编辑
        /// <summary>
        /// Passed to checkCursorData, which then truncates position and size toward zero.
        /// </summary>
        private bool integerType = true;  //数据量是否用整数类型来保存
        /// <summary>
        /// Selects whether wheel and pinch input changes gv.View or the cursor itself, and whether
        /// a non-selectable drag may pan.
        /// </summary>
        private bool enableViewChange = true; //允许视图改变
        /// <summary>
        /// Pixel padding that Paint applies around a cursor with zero X or Y size, so that a point
        /// cursor stays visible.
        /// </summary>
        private DSSize cursorSize = new DSSize(4, 4); //光标鼠标点击时的大小
        /// <summary>
        /// Used both for the rectangle outline and for the full-length cursor lines.
        /// </summary>
        private DSPen cursorPen = DSPen.GatPen(DSColor.DarkBlue, 1); //光标线画笔
        /// <summary>
        /// Translucent fill, alpha 80 of 255, so the graph stays visible under the cursor.
        /// </summary>
        private DSBrush cursorBrush = DSBrush.GatBrush(DSColor.FromArgb(80, 0, 0, 200)); //光标十字线内底色


        /// <summary>
        /// Read by Alt+wheel and vertical pinch. 1 and 2 change the view's Y range, and 2 also
        /// keeps its centre. 3 and 4 rescale every 1D model's OScale, and 4 also shifts the offset.
        /// Any other value makes Alt+wheel do nothing.
        /// </summary>
        public int ZoomYMode = 1;
        /// <summary>
        /// Chooses the axis of an unmodified wheel: 2 is Y, 3 is Z, and any other value is X.
        /// </summary>
        public int PrimaryWheelAxis = 1;
        public int PrimaryKeyZoomAxis = 1;
        /// <summary>
        /// OnKeyDown returns at once unless this is above zero.
        /// </summary>
        public int KeyboardMode = 0;

        /// <summary>
        /// 当点击坐标时，坐标的大小，如果设置得太小了不利于用户修改，设置过大也不利于用户修改。
        /// </summary>
        private double defaultView;

        /// <summary>
        /// 0 means idle. 1 is a MouseKey 1 drag that either resizes the cursor or pans the view. 2
        /// is a MouseKey 2 edit that writes data. Only OnPointerReleased sets it back to 0; a
        /// second pointer cancels only status 1.
        /// </summary>
        private long mouseEventStatus = 0;

        /// <summary>
        /// Stores the cursor rectangle as it stands after a MouseKey 1 press has repositioned it.
        /// </summary>
        private DSRectangle mouseRect;
        /// <summary>
        /// Pointer position from the previous status-2 event. The next move fills every integer X
        /// between it and the new position.
        /// </summary>
        private DSPoint prevMouseRPoint;

        /// <summary>
        /// 0-X长度限制 1-Y长度限制 2-X与Y长度均限制
        /// </summary>
        public int KeyUpDownMode = 1;

        /// <summary>
        /// 记录移动或缩放过程中视图的数据
        /// </summary>
        private DSCube tempValue = new DSCube();
        #endregion

        #region  -----  public非虚过程 -----

        /// <summary>
        /// Works on a copy of Value: it maps the cursor from view units to client pixels, flips it
        /// vertically, and then draws according to DrawingMode. The axis overrides below never
        /// touch the stored cursor.
        /// </summary>
        public virtual async System.Threading.Tasks.ValueTask Paint(DSGV gv, DSRectangle reClient, DSCube view, DSGraphicsBase g)
        {
            // The copy absorbs the per-mode Y and Z overrides made below.
            DSCube cvalue = new DSCube(this.Value);
            // MultiLines is the number of rows the graph's X range is wrapped into. Without a gv,
            // a single row is assumed.
            int m = 1;
            if (gv != null)
            {
                m = gv.MultiLines;
            }

            // Outside Cursor3D the cursor spans the whole Z extent. Outside Cursor2D it spans the
            // whole Y extent, so Cursor3D loses its own Y as well.
            if (this.Mode != DSGVCursorMode.Cursor3D)
            {
                cvalue.Z = 0;
                cvalue.ZSize = view.ZSize;
            }
            if (this.Mode != DSGVCursorMode.Cursor2D)
            {
                cvalue.Y = 0;
                cvalue.YSize = view.YSize;
            }
			 
			#region 计算绘图矩形 原始位置/坐标变换/归一化
			// Rectangle in view units relative to the view origin. GetX and GetY add no view
			// offset.
			DSRectangle r = new DSRectangle(cvalue.X, cvalue.Y, cvalue.XSize, cvalue.YSize);

            // Wrapped layout. With view.XSize 300, m 3 and X 250, ri is 2. The client band becomes
            // the third row, Height/3 tall. X becomes 250-200 = 50. Width is multiplied by m
            // because GetX still divides by the full 300: 50/300·3W gives W/2, the middle of the
            // row.
            if (m > 1)
            {
                int ri = (int)(cvalue.X / (view.XSize / m));
                // A cursor at or beyond the last row's end, or left of 0, is kept on the last or
                // first row.
                if (ri >= m) ri = m - 1;
                if (ri < 0) ri = 0;
                reClient = new DSRectangle(reClient.X, reClient.Y + ri * (reClient.Height / m), reClient.Width * m, reClient.Height / m);
                r = new DSRectangle(cvalue.X - ri * (view.XSize / m), cvalue.Y, cvalue.XSize, cvalue.YSize);
            }

            // Converts view units to client pixels; sizes keep their sign.
            DSRectangle r3 = this.GetRectangle(r, reClient, view);

            // Flips Y inside reClient so data Y grows upward. With reClient.Y 0, Height 200,
            // scaled Y 20 and height 50, the new Y is 200-20-50 = 130, so the rectangle covers
            // pixels 130 to 180, near the bottom.
            DSRectangle r4 = new DSRectangle(r3.X, reClient.Y * 2 + (reClient.Height - r3.Y - r3.Height), r3.Width, r3.Height);

            // Widths and heights can be negative after a leftward or downward drag, so the
            // rectangle passes through normaliseRectangle before it is drawn.
            DSRectangle r5 = DSDrawingUtils.normaliseRectangle(r4);

			#endregion 
            if (this.DrawingMode == DSGVCursorDrawingMode.Lines)
            {
				#region  -----  x轴或y轴无大小时，增加光标绘制区域范围 -----
				// A zero size would give an invisible rectangle, so it is widened by CursorSize in
				// pixels around the line. With CursorSize 4×4 and XSize 0, X moves left by 2 and
				// the width becomes 4. A zero ZSize alone only recomputes r5.
				if (cvalue.XSize == 0 || cvalue.YSize == 0 || cvalue.ZSize == 0)
                {
                    if (cvalue.XSize == 0)
                    {
                        r4 = new DSRectangle(r4.X - this.cursorSize.Width / 2, r4.Y, r4.Width + this.cursorSize.Width, r4.Height);
                    }
                    if (cvalue.YSize == 0)
                    {
                        r4 = new DSRectangle(r4.X, r4.Y - this.cursorSize.Height / 2, r4.Width, r4.Height + this.cursorSize.Height);
                    }
                    r5 = DSDrawingUtils.normaliseRectangle(r4);
                }
				#endregion 

				#region  ----- 画矩形 -----
				// Either the pen or the brush may be null; one of them is enough to draw.
				if(this.CursorBrush!=null||this.CursorPen!=null)
                {
                    g.DrawRectangle(this.CursorPen, this.CursorBrush, r5);
                }
				#endregion

				#region  ----- 画光标线 -----
				// Edge lines cross the whole client band, not just the rectangle. off stays 0, so
				// the lines sit exactly on the rectangle edges.
				if (this.CursorPen != null)
                {
                    double off = 0;
                    // Horizontal lines are skipped in Cursor1D, where Y already spans the full
                    // height. An edge at pixel coordinate 0 is also skipped.
                    if (r5.Y != 0 && this.Mode != DSGVCursorMode.Cursor1D)
                    {
                        g.DrawLine(this.CursorPen, reClient.X, r5.Y + off, reClient.X + reClient.Width, r5.Y + off);
                    }
                    if (r5.Height != 0 && this.Mode != DSGVCursorMode.Cursor1D)
                    {
                        g.DrawLine(this.CursorPen, reClient.X, r5.Y + r5.Height - off, reClient.X + reClient.Width, r5.Y + r5.Height - off);
                    }
                    // Vertical lines at the left and right edges. The right line is drawn only for
                    // a nonzero width, and the left one is skipped at pixel X 0.
                    if (r5.X != 0)
                    {
                        g.DrawLine(this.CursorPen, r5.X + off, reClient.Y, r5.X + off, reClient.Y + reClient.Height);
                    }
                    if (r5.Width != 0)
                    {
                        g.DrawLine(this.CursorPen, r5.X + r5.Width - off, reClient.Y, r5.X + r5.Width - off, reClient.Y + reClient.Height);
                    }
                }
				#endregion 
            }
            else if (this.DrawingMode == DSGVCursorDrawingMode.Rectangle)
            {
				#region  -----  x轴或y轴无大小时，增加光标绘制区域范围 -----
				// Same zero-size padding as Lines mode, but only the rectangle is drawn, with no
				// full-length lines.
				if (cvalue.XSize == 0 || cvalue.YSize == 0 || cvalue.ZSize == 0)
                {
                    if (cvalue.XSize == 0)
                    {
                        r4 = new DSRectangle(r4.X - this.cursorSize.Width / 2, r4.Y, r4.Width + this.cursorSize.Width, r4.Height);
                    }
                    if (cvalue.YSize == 0)
                    {
                        r4 = new DSRectangle(r4.X, r4.Y - this.cursorSize.Height / 2, r4.Width, r4.Height + this.cursorSize.Height);
                    }
                    r5 = DSDrawingUtils.normaliseRectangle(r4);
                }
				#endregion 

				#region  ----- 画矩形 -----
				if (this.CursorBrush != null || this.CursorPen != null)
                {
                    g.DrawRectangle(this.CursorPen, this.CursorBrush, r5);
                }
				#endregion 
            }
            else if (this.DrawingMode == DSGVCursorDrawingMode.Circuits)
            {
				#region  -----  x轴或y轴无大小时，增加光标绘制区域范围 -----
				// An ellipse is drawn only when a size was zero and has been padded. A cursor with
				// real extent on all axes falls to the rectangle below.
				if (cvalue.XSize == 0 || cvalue.YSize == 0 || cvalue.ZSize == 0)
                {
                    if (cvalue.XSize == 0)
                    {
                        r4 = new DSRectangle(r4.X - this.cursorSize.Width / 2, r4.Y, r4.Width + this.cursorSize.Width, r4.Height);
                    }
                    if (cvalue.YSize == 0)
                    {
                        r4 = new DSRectangle(r4.X, r4.Y - this.cursorSize.Height / 2, r4.Width, r4.Height + this.cursorSize.Height);
                    }
                    r5 = DSDrawingUtils.normaliseRectangle(r4);
                    if (this.CursorPen != null || this.CursorBrush != null)
                    {
                        g.DrawEllipse(this.cursorPen, this.cursorBrush, r5);
                    }
                }
				#endregion 
				else
				{
					if (this.CursorPen != null || this.CursorBrush != null)
					{
						g.DrawRectangle(this.cursorPen, this.cursorBrush, r5);
					}
				}
            }
        }
        #endregion

        #region  -----  公有虚过程 -----


        /// <summary>
        /// 计算数据点在Rectangle用户控件上的位置
        /// </summary>
        /// <param name="x"></param>
        /// <param name="xC"></param>
        /// <param name="xCWidth"></param>
        /// <param name="viewX"></param>
        /// <param name="viewXSize"></param>
        /// <returns></returns>
        public double GetX(double x, double xC, double xCWidth, double viewX, double viewXSize)
        {
            // Linear map from view units to pixels; viewX is not used. With x 50, viewXSize 200,
            // xC 10 and xCWidth 400, the result is 10 + 50/200·400 = 110. A viewXSize of 0 yields
            // infinity or NaN in double arithmetic rather than an exception.
            return xC + (x / viewXSize * xCWidth);
        }
        /// <summary>
        /// 计算数据点在Rectangle用户控件上的位置
        /// </summary>
        /// <param name="y"></param>
        /// <param name="yC"></param>
        /// <param name="yCHeight"></param>
        /// <param name="viewY"></param>
        /// <param name="viewYSize"></param>
        /// <returns></returns>
        public double GetY(double y, double yC, double yCHeight, double viewY, double viewYSize)
        {
            // Same mapping as GetX, with no flip. Paint flips the result afterwards.
            return yC + (y / viewYSize * yCHeight);
        }
        /// <summary>
        /// 计算数据点在Rectangle用户控件上的位置
        /// </summary>
        /// <param name="z"></param>
        /// <param name="zC"></param>
        /// <param name="zCDeep"></param>
        /// <param name="viewZ"></param>
        /// <param name="viewZSize"></param>
        /// <returns></returns>
        public double GetZ(double z, double zC, double zCDeep, double viewZ, double viewZSize)
        {
            // Same mapping for depth; Paint does not call it.
            return zC + (z / viewZSize * zCDeep);
        }
        /// <summary>
        /// 计算数据点在Rectangle用户控件上的坐标
        /// </summary>
        /// <param name="x"></param>
        /// <param name="xC"></param>
        /// <param name="xCWidth"></param>
        /// <param name="viewX"></param>
        /// <param name="viewXSize"></param>
        /// <returns></returns>
        public double GetWidth(double x, double xC, double xCWidth, double viewX, double viewXSize)
        {
            // Scales a length only, with no origin added, so a negative size stays negative.
            return (x / viewXSize * xCWidth);
        }
        /// <summary>
        /// 计算数据点在Rectangle用户控件上的坐标
        /// </summary>
        /// <param name="y"></param>
        /// <param name="yC"></param>
        /// <param name="yCHeight"></param>
        /// <param name="viewY"></param>
        /// <param name="viewYSize"></param>
        /// <returns></returns>
        public double GetHeight(double y, double yC, double yCHeight, double viewY, double viewYSize)
        {
            // Height counterpart of GetWidth.
            return (y / viewYSize * yCHeight);
        }
        /// <summary>
        /// 计算数据点在Rectangle用户控件上的坐标
        /// </summary>
        /// <param name="z"></param>
        /// <param name="zC"></param>
        /// <param name="zCDeep"></param>
        /// <param name="viewZ"></param>
        /// <param name="viewZSize"></param>
        /// <returns></returns>
        public double GetDeep(double z, double zC, double zCDeep, double viewZ, double viewZSize)
        {
            // Depth counterpart of GetWidth.
            return (z / viewZSize * zCDeep);
        }
        /// <summary>
        /// 计算数据矩形在Rectangle用户控件上的位置
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="reClient"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public DSRectangle GetRectangle(DSRectangle rect, DSRectangle reClient, DSCube view)
        {
            // Converts position and size per axis with the helpers above, so the result is in
            // reClient pixels, not yet flipped.
            return new DSRectangle(
                this.GetX(rect.X, reClient.X, reClient.Width, view.X, view.XSize),
                 this.GetY(rect.Y, reClient.Y, reClient.Height, view.Y, view.YSize),
                 this.GetWidth(rect.Width, reClient.X, reClient.Width, view.X, view.XSize),
                 this.GetHeight(rect.Height, reClient.Y, reClient.Height, view.Y, view.YSize));
        }
        /// <summary>
        /// 计算点在Rectangle用户控件上的位置
        /// </summary>
        /// <param name="point"></param>
        /// <param name="reClient"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public DSPoint GetPoint(DSPoint point, DSRectangle reClient, DSCube view)
        {
            // Point version of GetRectangle, using X and Y only.
            return new DSPoint(
                this.GetX(point.X, reClient.X, reClient.Width, view.X, view.XSize),
                 this.GetY(point.Y, reClient.Y, reClient.Height, view.Y, view.YSize));
        }
        /// <summary>
        /// 刷新显示两个矩形区域中不重合的区域
        /// </summary>
        public void InvalidateOtnos(DSRectangle r1, DSRectangle r2, DSGV gv)
        {

            // In 2D or 3D Lines mode the horizontal and vertical lines span the whole client area,
            // so the whole view is repainted.
            if (this.Mode == DSGVCursorMode.Cursor2D || this.Mode == DSGVCursorMode.Cursor3D)
            {
                if (this.DrawingMode == DSGVCursorDrawingMode.Lines)
                {
                    gv.Invalidate();//因为二维下画成光标线时会有边缘划不干净的问题
                    return;
                }
            }
            // In Cursor1D Lines mode the cursor is drawn over the full view height whatever its Y,
            // so both rectangles are stretched to cover Y from 0 to View.YSize before the changed
            // region is repainted.
            if (this.Mode == DSGVCursorMode.Cursor1D && this.DrawingMode == DSGVCursorDrawingMode.Lines)
            {
                r1 = new DSRectangle(r1.X, 0, r1.Width, gv.View.YSize);
                r2 = new DSRectangle(r2.X, 0, r2.Width, gv.View.YSize);
                gv.InvalidateOtnos(r1, r2);
                return;
            }
            // Other modes repaint only when the two rectangles compare unequal.
            if (r1 != r2)
            {
                gv.InvalidateOtnos(r1, r2);
            }
        }
        #endregion
        #region  -----  公有虚过程 -----

        /// <summary>
        /// The base initialisation runs first, then the fields are reset to a new zero cube, Lines
        /// drawing and Cursor1D.
        /// </summary>
        public override void InitComponent()
        {
            base.InitComponent();
            this.value = new DSCube();
            // Assigning through the property hooks value_Changed and raises Changed once. The
            // setter first unhooks the same object, so it is never subscribed twice.
            this.Value = this.value;
            this.drawingMode = DSGVCursorDrawingMode.Lines;
            this.mode = DSGVCursorMode.Cursor1D;
        }
        public override void InitComponentEnx()
        {

        }
        public override object GetControlTemplate()
        {
            return null;
        }
        /// <summary>
        /// 限制光标的数值
        /// </summary>
        public DSRectangle checkCursorData(DSRectangle r, double viewX, double viewY, bool intType)
        {
			#region  -----  点的限制 -----

			// Clamps the anchor to [0, viewX-1] and [0, viewY-1]. With viewX 100 and X 120, X
			// becomes 99.
			if (r.X<0)
            {
                r.X = 0;
            }
            if (r.X>=viewX-1)
            {
                r.X = viewX-1;
            }
            if(r.Y<0)
            {
                r.Y = 0;
            }
            if(r.Y>=viewY-1)
            {
                r.Y = viewY -1;
            }
			#endregion 
			#region  -----  宽高的限制 -----

			// Limits the size so the far edge stays inside the view. A positive width may reach
			// viewX: X 99 with width 30 gives width 1. A negative width may reach 0: X 10 with
			// width -25 gives -10.
			if (r.Width>=0)
            {
                if(r.Width>viewX-r.X)
                {
                    r.Width = viewX - r.X;
                }
            }
            else
            {
                if(-r.Width>r.X)
                {
                    r.Width =- r.X;
                }
            }
            if(r.Height>=0)
            {
                if(r.Height>viewY-r.Y)
                {
                    r.Height = viewY - r.Y;
                }
            }
            else
            {
                if(-r.Height>r.Y)
                {
                    r.Height =- r.Y;
                }
            }
			#endregion 

			// The cast truncates toward zero, so a width of -3.7 becomes -3, not -4.
			if (intType==true)
            {
                r.X =  (int)r.X;
                r.Y =  (int)r.Y;
                r.Width =  (int)r.Width;
                r.Height =  (int)r.Height;
            }
            // r is returned with the clamped values. The caller decides what to copy back.
            return r;
        }
        /// <summary>
        /// Clamps the live cursor in place. Each of X, Y, XSize and YSize is written to Value only
        /// when it differs; Z and ZSize are untouched.
        /// </summary>
        public DSRectangle checkCursorData(double viewX, double viewY, bool intType)
        {
             DSRectangle r = new DSRectangle(this.Value.X, this.Value.Y, this.Value.XSize, this.Value.YSize);
            r = this.checkCursorData(r, viewX, viewY, intType);

            if (Value.X != r.X)
            {
                Value.X = r.X;
            }
            if (Value.Y != r.Y)
            {
                Value.Y = r.Y;
            }
            if (Value.XSize != r.Width)
            {
                Value.XSize = r.Width;
            }
            if (Value.YSize != r.Height)
            {
                Value.YSize = r.Height;
            }
            return r;
        }

        public virtual void OnKeyDown(DSGV gv, DSResponderEventArgs e)
        {
            // Keyboard handling applies only with a positive KeyboardMode, and only if the cursor
            // may move or the view may change.
            if (this.Enable == true && this.KeyboardMode > 0)
            {
                if (this.EnableViewChange == true || this.Selectable == true)
                {
                    long keyMode = 0;
                    DSRectangle curr = new DSRectangle(Value.X, Value.Y, Value.XSize, Value.YSize);

                    // Step sizes are one sixteenth of the current view extent, as in
                    // OnPointerWheelChanged.
                    double xw = gv.View.XSize / 16;
                    double xh = gv.View.YSize / 16;
                    double xd = gv.View.YSize / 16;
                    double yw = gv.View.XSize / 16;
                    double yh = gv.View.YSize / 16;
                    double yd = gv.View.YSize / 16;



                    // Working copy of the cursor bounded to [0, View.XSize] and [0, View.YSize],
                    // with ValueCheck enabled.
                    DSCube tmp = new DSCube(Value);
                    tmp.XMin = 0;
                    tmp.XMax = gv.View.XSize;
                    tmp.YMin = 0;
                    tmp.YMax = gv.View.YSize;
                    tmp.ValueCheck = true;

                    DSCube v = new DSCube(gv.View);
                    v.ValueCheck = true;

                    // Only keyMode 1 raises Changed and repaints.
                    if (keyMode == 1)
                    {
                        this.OnChanged(EventArgs.Empty);
                        gv.Invalidate();
                    }

                }
            }
        }
        public virtual void OnPointerMoved(DSGV gv,DSResponderEventArgs e1)
        {
            // A second pointer means a pinch, which OnPointerZoom handles, so drags ignore it.
            if (e1.Pointer1 !=null)
            {
                return;
            }

            DSPoint p;
            if (this.Enable == true)
            {
                if (this.mouseEventStatus > 0)
                {
                    if (this.mouseEventStatus >= 1)
                    {
                        p = e1.Pointer0;
                        DSRectangle rec = gv.GetGVRectangle();
                        if (this.mouseEventStatus == 1)
                        {

                            // p1 is in view-relative units, the same as Value: the code below
                            // subtracts Value.X from it directly.
                            DSPoint p1 = gv.GetRPoint(p);

                            #region ---------如能选择---------
                            // The anchor stays where the press put it, and the pointer sets the
                            // opposite corner. Anchor X 40 with the pointer at 25 gives width -15;
                            // checkCursorData keeps that inside the view.
                            if (this.Selectable == true)
                            {
                                DSRectangle r1 = new DSRectangle(Value.X, Value.Y, Value.XSize, Value.YSize);
                                DSRectangle r2 = this.checkCursorData(new DSRectangle(Value.X, Value.Y, p1.X - Value.X, p1.Y - Value.Y),
                                    gv.View.XSize, gv.View.YSize, this.IntegerType);

                                if (Value.X != r2.X)
                                {
                                    Value.X = r2.X;
                                }
                                if (Value.Y != r2.Y)
                                {
                                    Value.Y = r2.Y;
                                }
                                if (Value.XSize != r2.Width)
                                {
                                    Value.XSize = r2.Width;
                                }
                                if (Value.YSize != r2.Height)
                                {
                                    Value.YSize = r2.Height;
                                }

                                // The old and new rectangles are both passed in, so
                                // InvalidateOtnos can repaint the area the cursor left as well as
                                // the one it entered.
                                this.OnChanged(EventArgs.Empty);
                                DSRectangle r4 = new DSRectangle(Value.X, Value.Y, Value.XSize, Value.YSize);
                                this.InvalidateOtnos(r1, r4, gv);
                            }
                            #endregion
                            #region ---------如允许缩放视图---------
                            else
                            {
                                if (this.EnableViewChange == true)
                                {

                                    DSCube v = new DSCube(gv.View);
                                    v.ValueCheck = true;
                                    v.X = v.X - (p1.X - this.tempValue.X);
                                    v.Y = v.Y - (p1.Y - this.tempValue.Y);
                                    // DoValueCheck runs on the copy before anything is written
                                    // back, so gv.View only receives checked values.
                                    v.DoValueCheck();
                                    if (gv.View.X != v.X)
                                    {
                                        gv.View.X = v.X;
                                    }
                                    if (gv.View.Y != v.Y)
                                    {
                                        gv.View.Y = v.Y;
                                    }
                                    // Moves the cursor's position to the pointer without resizing
                                    // it.
                                    DSRectangle r2 = this.checkCursorData(new DSRectangle(p1.X, p1.Y, this.defaultView, this.defaultView),
                                    gv.View.XSize, gv.View.YSize, this.IntegerType);

                                    if (Value.X != r2.X)
                                    {
                                        Value.X = r2.X;
                                    }
                                    if (Value.Y != r2.Y)
                                    {
                                        Value.Y = r2.Y;
                                    }
                                    // tempValue is refreshed without integer truncation, so
                                    // repeated small moves do not lose fractions when IntegerType
                                    // is on.
                                    r2 = this.checkCursorData(new DSRectangle(p1.X, p1.Y, this.defaultView, this.defaultView),
                                    gv.View.XSize, gv.View.YSize, false);

                                    if (this.tempValue.X != r2.X)
                                    {
                                        this.tempValue.X = r2.X;
                                    }
                                    if (this.tempValue.Y != r2.Y)
                                    {
                                        this.tempValue.Y = r2.Y;
                                    }
                                }
                            }
                            #endregion
                        }
                        else if (this.mouseEventStatus == 2)
                        {
                            //----从鼠标位置取得Graphic Panel上的真实位置----------------------------------

                            DSPoint p1 = gv.GetRPoint(p);
                            // Editing applies only to the model at GraphModelIndex, and only when
                            // its data is DSGVModelData1D.
                            DSGVModel model;
                            model = gv.ModelList[(int)gv.GraphModelIndex];
                            if (model != null)
                            {
                                if (model.Data is DSGVModelData1D)
                                {
                                    DSGVModelData1D data = ((DSGVModelData1D)model.Data);
                                    double x1 = p1.X;
                                    double x2 = this.prevMouseRPoint.X;
                                    // The pointer's Y is converted to a data value through the
                                    // model's output scale, after the view offset is added back.
                                    double yt = (p1.Y + gv.View.Y) * data.OScale.VScale + data.OScale.V;//转换为数据值
                                    // The ends are ordered so the loop always ascends, whichever
                                    // way the pointer moved.
                                    if (x1 > x2)
                                    {
                                        double tmp = x1;
                                        x1 = x2;
                                        x2 = tmp;
                                    }

                                    // Every integer X in between is set, so fast moves leave no
                                    // gaps. From 10 to 13.5 the loop writes X = 10, 11, 12 and 13,
                                    // all with the same yt.
                                    for (double x = x1; x <= x2; x++)
                                    {
                                        double xt = (x + gv.View.X) * data.OScale.XScale + data.OScale.X;//转换为数据值

                                        data.SetData(xt, yt);
                                    }
                                    // The current point becomes the start of the next segment, and
                                    // listeners are told the data changed.
                                    prevMouseRPoint = p1;
                                    gv.OnDataChanged(EventArgs.Empty);
                                    DSRectangle r2 = new DSRectangle(x1, this.Value.Y, x1 + 1, this.Value.YSize);
                                    gv.InvalidateOtnos(r2, r2);
                                }
                            }
                            //------------------------------------------------------------------------------
                        }
                    }
                }
            }
        }
        public virtual void OnPointerPressed(DSGV gv,DSResponderEventArgs e1)
        {
            // A second pointer cancels a status-1 drag so the pinch is not also read as a drag. A
            // status-2 edit is left active. The press is then ignored.
            if(e1.Pointer0 != null&&e1.Pointer1 != null)
            {
                if(this.mouseEventStatus==1)
                {
                    this.mouseEventStatus = 0;
                }
                return;
            }

            if (this.Enable == true)
            {
                DSPoint p;
                p = e1.Pointer0;
                DSPoint p0 = p;
                DSRectangle rec = gv.GetGVRectangle();
                // Presses outside the graph rectangle are ignored.
                if (rec.Contains(p) == true)
                {
                    DSPoint p1 = gv.GetRPoint(p);

                    //计算正在操作光标线情况：在图象区域中，且需检查光标线是否可转换。
                    if (e1.MouseKey == 1)
                    {


                        // Every MouseKey 1 press inside the graph moves the cursor to the press
                        // point with DefaultView as both its width and height. This happens before
                        // the selectable or pan choice, and even when neither is allowed.
                        DSRectangle r1 = new DSRectangle(Value.X, Value.Y, Value.XSize, Value.YSize);
                        DSRectangle r2 = this.checkCursorData(new DSRectangle(p1.X, p1.Y, this.defaultView, this.defaultView),
                            gv.View.XSize, gv.View.YSize, this.IntegerType);

                        if (Value.X != r2.X)
                        {
                            Value.X = r2.X;
                        }
                        if (Value.Y != r2.Y)
                        {
                            Value.Y = r2.Y;
                        }
                        if (Value.XSize != r2.Width)
                        {
                            Value.XSize = r2.Width;
                        }
                        if (Value.YSize != r2.Height)
                        {
                            Value.YSize = r2.Height;
                        }


                        #region ---------如能选择---------
                        // A drag after this press resizes the cursor from its new anchor, as
                        // OnPointerMoved handles under status 1.
                        if (this.Selectable == true)
                        {
                            this.mouseEventStatus = 1;
                            
                            gv.SetCapture(true,p0);
                        }
                        #endregion
                        #region ---------如允许缩放视图---------
                        else
                        {
                            // tempValue records the press point as the reference for the pan
                            // offsets computed in OnPointerMoved.
                            if (this.EnableViewChange == true)
                            {
                                this.mouseEventStatus = 1;
                                gv.SetCapture(true, p0);
                                this.tempValue = new DSCube(Value);
                            }
                        }
                        #endregion

                        // Changed and the repaint happen for any MouseKey 1 press, because the
                        // cursor was relocated above.
                        this.OnChanged(EventArgs.Empty);
                        DSRectangle r4 = new DSRectangle(this.Value.X, this.Value.Y, this.Value.XSize, this.Value.YSize);
                        this.mouseRect = r4;
                        this.InvalidateOtnos(r1, r4, gv);
                    }
                    // MouseKey 2 on an editable cursor starts data editing. prevMouseRPoint seeds
                    // the first filled range.
                    if (e1.MouseKey == 2 && this.Editable == true)
                    {
                        #region ---------光标允许重设数值---------
                        this.mouseEventStatus = 2;
                        this.prevMouseRPoint = p1;
                        gv.SetCapture(true, p0);
                        #endregion
                    }
                }
            }
        }
        public virtual void OnPointerReleased(DSGV gv, DSResponderEventArgs e1)
        {
            // Status and capture are cleared unconditionally, whatever button or pointer is
            // released.
            this.mouseEventStatus = 0;
            gv.SetCapture(false,null);
        }
        public virtual void OnPointerWheel(DSGV gv, DSResponderEventArgs e1)
        {
            // The modifier flags are copied from the event and handed to OnPointerWheelChanged
            // with the raw delta.
            bool keyAlt = false;
            bool keyShift = false;
            bool keyControl = false;
            if(e1.KeyboardAltKey==true)
            {
                keyAlt = true; //键盘上的ALT键是否也按下
            }
            if(e1.KeyboardShiftKey == true)
            {
                keyShift = true;//键盘上的SHIFT键是否也按下
            }
            if(e1.KeyboardCtrlKey == true)
            {
                keyControl = true;//键盘上的CONTROL键是否也按下
            }
            double delta = e1.MouseWheelDelta;
            this.OnPointerWheelChanged(gv, delta, keyAlt, keyShift, keyControl);
        }

        /// <summary>
        /// Only the sign of Delta matters; one event moves by 1/16 of the view extent. Control
        /// takes priority over Alt, then Shift, then the primary axis. The first branch changes the
        /// view. The else branch, taken when Enable is false or view change is off, moves the
        /// cursor if Selectable.
        /// </summary>
        public virtual void OnPointerWheelChanged(DSGV gv, double Delta, bool keyAlt = false, bool keyShift = false, bool keyControl = false)
        {
            // With View.XSize 320, xw is 20. The Z step yd is also derived from YSize.
            double xw = gv.View.XSize / 16;
            double xh = gv.View.YSize / 16;
            double xd = gv.View.YSize / 16;
            double yw = gv.View.XSize / 16;
            double yh = gv.View.YSize / 16;
            double yd = gv.View.YSize / 16;

            if (this.Enable == true && this.EnableViewChange != false)
            {
                DSCube v = new DSCube(gv.View);
                v.ValueCheck = true;
                if (keyControl == true)
                {
                    #region --------------------
                    if (Delta != 0)
                    {
                        if (Delta > 0)
                        {
                            // A positive delta narrows the view by xw, which zooms in: 320 becomes
                            // 300. A negative delta widens it to 340.
                            v.XSize = v.XSize - xw;
                        }
                        else
                        {
                            v.XSize = v.XSize + xw;
                        }
                    }
                    v.DoValueCheck();
                    if (gv.View.XSize != v.XSize)
                    {
                        gv.View.XSize = v.XSize;
                    }
                    #endregion
                }
                else if (keyAlt == true)
                {
                    // Modes 1 and 2 change the view's Y extent. In mode 2, Y moves by half the
                    // step so the centre holds: YSize 160 and Y 0 become 150 and 5, keeping the
                    // centre at 80. SetYs applies Y and YSize together.
                    if (this.ZoomYMode == 1 || this.ZoomYMode == 2)
                    {
                        #region ------ 绘图模式 ------
                        if (Delta != 0)
                        {
                            if (Delta > 0)
                            {
                                v.YSize = v.YSize - xh;
                                if (this.ZoomYMode == 2)
                                {
                                    v.Y = v.Y + xh / 2;
                                }
                            }
                            else
                            {
                                v.YSize = v.YSize + xh;
                                if (this.ZoomYMode == 2)
                                {
                                    v.Y = v.Y - xh / 2;
                                }
                            }
                        }
                        v.DoValueCheck();
                        if (gv.View.YSize != v.YSize || gv.View.Y != v.Y)
                        {
                            gv.View.SetYs(v.Y, v.YSize);
                        }
                        #endregion
                    }
                    else if (this.ZoomYMode == 3 || ZoomYMode == 4)
                    {
                        #region ------ 数据模式 ------
                        if (gv != null)
                        {
                            if (gv.ModelList != null)
                            {
                                int modelCount = gv.ModelList.Count;
                                if (modelCount > 0 && gv.ModelList[modelCount - 1] is DSGVModelFigure)
                                {
                                    modelCount--;
                                }

                                for (int i = 0; i < gv.ModelList.Count; i++)
                                {
                                    if (gv.ModelList?[i] != null)
                                    {
                                        if (gv.ModelList[i] is DSGVModel1D)
                                        {
                                            DSGVModelData data = gv.ModelList[i]?.Data;
                                            if (data != null)
                                            {
                                                // r00 is the raw coordinate that RScale maps to
                                                // zero.
                                                double r00 = (0 - data.RScale.V) / data.RScale.VScale;

                                                if (Delta != 0)
                                                {
                                                    if (Delta > 0)
                                                    {
                                                        if (ZoomYMode == 4)
                                                        {
                                                            // V is shifted using VScale before it changes, so V
                                                            // + r00·VScale keeps its value. After the change,
                                                            // r00·VScale·1.05 + V - r00·VScale·0.05 equals the
                                                            // old result, so zooming pivots on r00.
                                                            data.OScale.V = data.OScale.V - r00 * data.OScale.VScale * 0.05;
                                                        }
                                                        data.OScale.VScale = data.OScale.VScale * 1.05;
                                                    }
                                                    else
                                                    {
                                                        if (ZoomYMode == 4)
                                                        {
                                                            data.OScale.V = data.OScale.V + r00 * data.OScale.VScale * 0.05;
                                                        }
                                                        data.OScale.VScale = data.OScale.VScale * 0.95;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Only after a nonzero delta is the view re-applied through SetYs with
                            // its unchanged Y range and the extra true argument.
                            if (Delta != 0)
                            {
                                gv.View.SetYs(v.Y, v.YSize, true);
                            }
                        }
                        #endregion
                    }
                }
                else if (keyShift == true)
                {
                    #region ------ 上下移动 ------
                    // Shift pans the view vertically by YSize/16, opposite to the sign of the
                    // delta.
                    if (Delta != 0)
                    {
                        if (Delta > 0)
                        {
                            v.Y = v.Y - yh;
                        }
                        else
                        {
                            v.Y = v.Y + yh;
                        }
                    }
                    v.DoValueCheck();
                    if (gv.View.Y != v.Y)
                    {
                        gv.View.Y = v.Y;
                    }
                    #endregion
                }
                else
                {
                    if (this.PrimaryWheelAxis == 2)
                    {
                        #region ---- 绘图模式时，主滚动轴头y轴 ----
                        if (Delta != 0)
                        {
                            if (Delta > 0)
                            {
                                v.Y = v.Y - yh;
                            }
                            else
                            {
                                v.Y = v.Y + yh;
                            }
                        }
                        v.DoValueCheck();
                        if (gv.View.Y != v.Y)
                        {
                            gv.View.Y = v.Y;
                        }
                        #endregion
                    }
                    else if (this.PrimaryWheelAxis == 3)
                    {
                        if (Delta != 0)
                        {
                            if (Delta > 0)
                            {
                                v.Z = v.Z - yd;
                            }
                            else
                            {
                                v.Z = v.Z + yd;
                            }
                        }
                        v.DoValueCheck();
                        if (gv.View.Z != v.Z)
                        {
                            gv.View.Z = v.Z;
                        }
                    }
                    else
                    {
                        #region ---- 手动测量时x轴可直接左右移动 ----
                        // When the view already spans its whole X range there is nothing to pan.
                        // In that case a selectable cursor is moved along X instead, within [0,
                        // View.XSize], and the method returns after raising Changed and
                        // repainting.
                        if (gv.View.XMax - gv.View.XMin == gv.View.XSize
                            && this.Selectable != false)
                        {
                            DSRectangle curr = new DSRectangle(Value.X, Value.Y, Value.XSize, Value.YSize);
                            DSCube tmp = new DSCube(Value);

                            tmp.XMin = 0;
                            tmp.XMax = gv.View.XSize;
                            tmp.YMin = 0;
                            tmp.YMax = gv.View.YSize;
                            tmp.ValueCheck = true;
                            if (Delta != 0)
                            {
                                if (Delta > 0)
                                {
                                    tmp.X = tmp.X - xw;
                                }
                                else
                                {
                                    tmp.X = tmp.X + xw;
                                }
                            }
                            tmp.DoValueCheck();
                            if (Value.X != tmp.X)
                            {
                                Value.X = tmp.X;
                            }
                            this.OnChanged(EventArgs.Empty);
                            gv.Invalidate();
                            return;
                        }
                        #endregion
                        #region ---- 否则左右移动视图 ----
                        else
                        {
                            // Otherwise an unmodified wheel pans the view along X by xw.
                            if (Delta != 0)
                            {
                                if (Delta > 0)
                                {
                                    v.X = v.X - xw;
                                }
                                else
                                {
                                    v.X = v.X + xw;
                                }
                            }
                            v.DoValueCheck();
                            if (gv.View.X != v.X)
                            {
                                gv.View.X = v.X;
                            }
                        }
                        #endregion
                    }
                }
            }
            else
            {
                // Here the wheel edits the cursor instead of the view. The same modifier order
                // applies, and each result is limited by tmp's bounds of [0, View.XSize] and [0,
                // View.YSize] before it is copied into Value.
                if (this.Selectable != false)
                {
                    DSCube tmp = new DSCube(Value);

                    tmp.XMin = 0;
                    tmp.XMax = gv.View.XSize;
                    tmp.YMin = 0;
                    tmp.YMax = gv.View.YSize;
                    tmp.ValueCheck = true;
                    if (keyControl == true)
                    {
                        if (Delta != 0)
                        {
                            if (Delta > 0)
                            {
                                tmp.XSize = tmp.XSize - xw;
                            }
                            else
                            {
                                tmp.XSize = tmp.XSize + xw;
                            }
                        }
                        tmp.DoValueCheck();
                        if (Value.XSize != tmp.XSize)
                        {
                            Value.XSize = tmp.XSize;
                        }
                    }
                    else if (keyAlt == true)
                    {
                        if (Delta != 0)
                        {
                            if (Delta > 0)
                            {
                                tmp.YSize = tmp.YSize - xh;
                            }
                            else
                            {
                                tmp.YSize = tmp.YSize + xh;
                            }
                        }
                        tmp.DoValueCheck();
                        if (Value.YSize != tmp.YSize)
                        {
                            Value.YSize = tmp.YSize;
                        }
                    }
                    else if (keyShift == true)
                    {
                        if (Delta != 0)
                        {
                            if (Delta > 0)
                            {
                                tmp.Y = tmp.Y - yh;
                            }
                            else
                            {
                                tmp.Y = tmp.Y + yh;
                            }
                        }
                        tmp.DoValueCheck();
                        if (Value.Y != tmp.Y)
                        {
                            Value.Y = tmp.Y;
                        }
                    }
                    else
                    {
                        if (this.PrimaryWheelAxis == 2)
                        {
                            if (Delta != 0)
                            {
                                if (Delta > 0)
                                {
                                    tmp.Y = tmp.Y - yh;
                                }
                                else
                                {
                                    tmp.Y = tmp.Y + yh;
                                }
                            }
                            tmp.DoValueCheck();
                            if (Value.Y != tmp.Y)
                            {
                                Value.Y = tmp.Y;
                            }
                        }
                        else if (this.PrimaryWheelAxis == 3)
                        {
                            if (Delta != 0)
                            {
                                if (Delta > 0)
                                {
                                    tmp.Z = tmp.Z - yd;
                                }
                                else
                                {
                                    tmp.Z = tmp.Z + yd;
                                }
                            }
                            tmp.DoValueCheck();
                            if (Value.Z != tmp.Z)
                            {
                                Value.Z = tmp.Z;
                            }
                        }
                        else
                        {
                            if (Delta != 0)
                            {
                                if (Delta > 0)
                                {
                                    tmp.X = tmp.X - xw;
                                }
                                else
                                {
                                    tmp.X = tmp.X + xw;
                                }
                            }
                            tmp.DoValueCheck();
                            if (Value.X != tmp.X)
                            {
                                Value.X = tmp.X;
                            }
                        }
                    }
                    // Changed and a full repaint follow every selectable wheel event, even when
                    // the value did not move.
                    this.OnChanged(EventArgs.Empty);
                    gv.Invalidate();
                }
            }
            return;
        }
        /// <summary>
        /// 伸缩
        /// </summary>
        /// <param name="gv"></param>
        /// <param name="e1"></param>
        public virtual void OnPointerZoom(DSGV gv, DSResponderEventArgs e1)
        {
            // Needs two pointers and their delta; single-pointer events do nothing here.
            if (e1.Pointer0 == null || e1.Pointer1 == null || e1.PointerDelta == null)
            {
                return;
            }
            double expansionDelta = e1.MouseExpansionDelta;//手指距离的差值从上次到这次
            double w = e1.PointerDelta.Width;//横向相对偏移
            double h = e1.PointerDelta.Height;//纵向相对偏移
            double w1 = 0, h1 = 0, w2 = 0, h2 = 0;//横向，纵向移动及缩放
            // The dominant axis of the pointer translation decides the axis. If the spread change
            // is smaller than the translation on that axis, the gesture pans; otherwise it zooms.
            // Example: w 12, h 2, spread 5 pans X; w 6, h 2, spread 10 zooms X. Equal |w| and |h|
            // do nothing.
            if (Math.Abs(w) > Math.Abs(h) && Math.Abs(expansionDelta) < Math.Abs(w)) {
                w1 = w;
            }
            else if (Math.Abs(w) < Math.Abs(h) && Math.Abs(expansionDelta) < Math.Abs(h))
            {
                h1 = h;
            }
            else if (Math.Abs(w) > Math.Abs(h))
            {
                w2 = expansionDelta;
            }
            else if (Math.Abs(w) < Math.Abs(h))
            {
                h2 = expansionDelta;
            }
            #region ------ 滚轮比例 ------

            DSRectangle rec = gv.GetGVRectangle();
            #endregion
            #region ------ 允许视图改变 ----
            // Components of 3 or less are ignored below, so small finger wobble changes nothing.
            if (this.EnableViewChange != false)
            {
                DSCube v = new DSCube(gv.View);
                v.ValueCheck = true;
                if (Math.Abs(w2) > 3)
                {
                    #region --------------------
                    // Spread in pixels becomes a share of the view. With XSize 1000, rec.Width 500
                    // and w2 50, XSize drops by 100 to 900.
                    v.XSize = v.XSize - w2 * v.XSize / rec.Width;
                    v.DoValueCheck();
                    if (gv.View.XSize != v.XSize)
                    {
                        gv.View.XSize = v.XSize;
                    }
                    #endregion
                }
                if (Math.Abs(h2) > 3)
                {
                    #region ------ 绘图模式 ------
                    // Unlike the wheel path, ZoomYMode 2 here does not re-centre Y.
                    if (ZoomYMode == 1 || ZoomYMode == 2)
                    {
                        v.YSize = v.YSize - h2 * v.YSize / rec.Height;
                    }
                    else if (ZoomYMode == 3 || ZoomYMode == 4)
                    {
                        #region ------ 数据模式 ------
                        // modelCount excludes a trailing DSGVModelFigure and sets the pivot point
                        // for mode 4.
                        double scroll= h2;                        
                        if (gv != null)
                        {
                            if (gv.ModelList != null)
                            {
                                int modelCount = gv.ModelList.Count;
                                if (modelCount > 0 && gv.ModelList[modelCount - 1] is DSGVModelFigure)
                                {
                                    modelCount--;
                                }

                                for (int i = 0; i < gv.ModelList.Count; i++)
                                {
                                    if (gv.ModelList?[i] != null)
                                    {
                                        if (gv.ModelList[i] is DSGVModel1D)
                                        {
                                            DSGVModelData data = gv.ModelList[i]?.Data;
                                            if (data != null)
                                            {

                                                if (scroll != 0)
                                                {
                                                    if (scroll > 0)
                                                    {
                                                        if (ZoomYMode == 4)
                                                        {
                                                            // With a growing scale, V moves first using the old
                                                            // VScale, so the value at YSize/(2·modelCount) stays
                                                            // fixed.
                                                            data.OScale.V = data.OScale.V - v.YSize / (modelCount * 2) * data.OScale.VScale * 0.05;
                                                        }
                                                        data.OScale.VScale = data.OScale.VScale * 1.05;
                                                    }
                                                    else
                                                    {
                                                        // With a shrinking scale, VScale is reduced before V
                                                        // shifts, so the shift uses the new scale.
                                                        data.OScale.VScale = data.OScale.VScale * 0.95;
                                                        if (ZoomYMode == 4)
                                                        {
                                                            data.OScale.V = data.OScale.V + v.YSize / (modelCount * 2) * data.OScale.VScale * 0.05;
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }

                                if (scroll != 0)
                                {
                                    gv.Invalidate();
                                }
                            }
                        }
                        #endregion
                    }
                    // In modes 3 and 4, v.YSize is unchanged, so only the check runs.
                    v.DoValueCheck();
                    if (gv.View.YSize != v.YSize)
                    {
                        gv.View.YSize = v.YSize;
                    }
                    #endregion
                }
                if (Math.Abs(w1) > 3)
                {
                    #region ------ 左右移动 ------
                    // Pixel pan becomes view units. With XSize 1000, rec.Width 500 and w1 20, X
                    // falls by 40, moving the content with the fingers.
                    v.X = v.X - w1 * v.XSize / rec.Width;

                    v.DoValueCheck();
                    if (gv.View.X != v.X)
                    {
                        gv.View.X = v.X;
                    }
                    #endregion
                }
                if (Math.Abs(h1) > 3)
                {
                    #region ------ 上下移动 ------

                    // The sign is added here, the reverse of the X pan; Paint draws Y from the
                    // bottom up.
                    v.Y = v.Y + h1 * v.YSize / rec.Height;
                    v.DoValueCheck();
                    if (gv.View.Y != v.Y)
                    {
                        gv.View.Y = v.Y;
                    }
                    return;
                    #endregion
                }
            }
            #endregion
            #region ---- 允许缩放数值 ----
            else
            {
                // With view change off, a pinch resizes a selectable cursor instead. Spreading
                // along X widens it, and spreading along Y shrinks its YSize.
                if (this.Selectable != false)
                {
                    DSCube tmp = new DSCube(Value);

                    tmp.XMin = 0;
                    tmp.XMax = gv.View.XSize;
                    tmp.YMin = 0;
                    tmp.YMax = gv.View.YSize;
                    tmp.ValueCheck = true;
                    if (Math.Abs(w2) > 3)
                    {
                        tmp.XSize = tmp.XSize + w2 * gv.View.XSize / rec.Width;
                        tmp.DoValueCheck();
                        if (Value.XSize != tmp.XSize)
                        {
                            Value.XSize = tmp.XSize;
                        }
                    }
                    if (Math.Abs(h2) > 3)
                    {
                        tmp.YSize = tmp.YSize - h2 * gv.View.YSize / rec.Height;
                        tmp.DoValueCheck();
                        if (Value.YSize != tmp.YSize)
                        {
                            Value.YSize = tmp.YSize;
                        }
                    }
                    this.OnChanged(EventArgs.Empty);
                    gv.Invalidate();
                }

            }
            #endregion
        }
        /// <summary>
        /// Sets the cursor's X and XSize, where view is the width, clamped by checkCursorData. Y
        /// and YSize are not written back. Changed and a repaint of the old and new areas happen
        /// only if a field changed.
        /// </summary>
        public virtual void SetX(double value, double view, DSGV gv)
        {
            DSRectangle r2 = new DSRectangle(Value.X, Value.Y, Value.XSize, Value.YSize);

            DSRectangle r3 = this.checkCursorData(new DSRectangle(value, Value.Y, view, Value.YSize),
                gv.View.XSize, gv.View.YSize, this.IntegerType);

            int Mark = 0;
            if (Value.X != r3.X)
            {
                Value.X = r3.X;
                Mark = 1;
            }
            if (Value.XSize != r3.Width)
            {
                Value.XSize = r3.Width;
                Mark = 1;
            }
            if (Mark >= 1)
            {
                this.OnChanged(EventArgs.Empty);
                DSRectangle r4 = new DSRectangle(Value.X, Value.Y, Value.XSize, Value.YSize);
                this.InvalidateOtnos(r2, r4, gv);
            }

        }
                   
        /// <summary>
        /// Y counterpart of SetX; X and XSize are not written back.
        /// </summary>
        public virtual void SetY(double value, double view, DSGV gv)
        {
            DSRectangle r2 = new DSRectangle(Value.X, Value.Y, Value.XSize, Value.YSize);

            DSRectangle r3 = this.checkCursorData(new DSRectangle(Value.X, value, Value.XSize, view),
                gv.View.XSize, gv.View.YSize, this.IntegerType);
            int Mark = 0;
            if (Value.Y != r3.Y)
            {
                Value.Y = r3.Y;
                Mark = 1;
            }
            if (Value.YSize != r3.Height)
            {
                Value.YSize = r3.Height;
                Mark = 1;
            }
            if (Mark >= 1)
            {
                this.OnChanged(EventArgs.Empty);
                DSRectangle r4 = new DSRectangle(Value.X, Value.Y, Value.XSize, Value.YSize);
                this.InvalidateOtnos(r2, r4, gv);
            }
        }
        #endregion

        #region  -----  事件方法 -----

        /// <summary>
        /// Forwards the attached cube's Changed event as this cursor's Changed, passing the same
        /// event arguments.
        /// </summary>
        async void value_Changed(object sender, EventArgs e)
        {
            OnChanged(e);
        }
        /// <summary>
        /// 绘图模式改变时触发的事件
        /// </summary>
        public event EventHandler DrawingModeChanged
        {
            add { this.onDrawingModeChanged += value; }
            remove { this.onDrawingModeChanged -= value; }
        }
        protected virtual void OnDrawingModeChanged(EventArgs e)
        {
            // The delegate is checked for null first, so raising without subscribers does nothing.
            if (onDrawingModeChanged != null)
            {
                onDrawingModeChanged(this, e);
            }
        }
        /// <summary>
        /// 光标改变时触发的事件
        /// </summary>
        public event EventHandler Changed
        {
            add { this.onChanged += value; }
            remove { this.onChanged -= value; }
        }

        /// <summary>
        /// Public, so input handlers and SetX or SetY can announce changes they wrote straight into
        /// the cube.
        /// </summary>
        public virtual void OnChanged(EventArgs e)
        {
            if (onChanged != null)
            {
                onChanged(this, e);
            }
        }
        #endregion

        #region  -----  属性 -----
        public DSGVCursorDrawingMode DrawingMode
        {
            get
            {
                return drawingMode;
            }
            set
            {

                // Raises DrawingModeChanged on every assignment, even when the value is the same.
                this.drawingMode = value;
                this.OnDrawingModeChanged(EventArgs.Empty);
            }
        }
        public DSCube Value
        {
            get
            {
                return value;
            }
            set
            {
                // The event handler moves from the old cube to the new one. Null is accepted and
                // stops forwarding; Paint and the input handlers read Value without checking, so a
                // cube must be set before they run.
                if (this.value != null)
                {
                    this.value.Changed -= value_Changed;
                }
                this.value = value;
                if (this.value != null)
                {
                    this.value.Changed += value_Changed;
                }
                // Changed is raised for every assignment, including null.
                this.OnChanged(EventArgs.Empty);
            }
        }
        public DSGVCursorMode Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.mode = value;
            }
        }
        public bool Selectable
        {
            get
            {
                return this.selectable;
            }
            set
            {
                this.selectable = value;
            }
        }
        public bool Editable
        {
            get
            {
                return this.editable;
            }
            set
            {
                this.editable = value;
            }
        }

        public bool EnableViewChange
        {
            get
            {
                return this.enableViewChange;
            }
            set
            {
                this.enableViewChange = value;
            }
        }
        public bool Enable
        {
            get
            {
                return this.enable;
            }
            set
            {
                this.enable = value;
            }
        }
        public DSPen CursorPen
        {
            get
            {
                return this.cursorPen;
            }
            set
            {
                this.cursorPen = value;
            }
        }
        public DSBrush CursorBrush
        {
            get
            {
                return this.cursorBrush;
            }
            set
            {
                this.cursorBrush = value;
            }
        }
        public bool IntegerType
        {
            get
            {
                return this.integerType;
            }
            set
            {
                this.integerType = value;
            }
        }
        public double DefaultView
        {
            get
            {
                return this.defaultView;
            }
            set
            {
                this.defaultView = value;
            }
        }
        /// <summary>
        /// 光标鼠标点击时的默认宽度：限制在用户界面上的宽度与高度
        /// </summary>
        public DSSize CursorSize
        {
            get
            {
                return this.cursorSize;
            }
            set
            {
                // Paint reads Width and Height from this size when padding a zero-size cursor.
                this.cursorSize = value;
            }
        }
        #endregion

        #region  -----  Convert -----

        /// <summary>
        /// Enums are stored as ints. Pen, brush, cube and size are stored as nested objects, or as
        /// explicit nulls so FromHashtable can tell null from absent. KeyboardMode,
        /// PrimaryKeyZoomAxis and KeyUpDownMode are not saved.
        /// </summary>
        public virtual DSHashtable ToHashtable()
        {
            DSHashtable ht = new DSHashtable();
            ht["ClassType"] = this.GetType().ToString();
            ht["DrawingMode"] = (int)this.DrawingMode;
            if (this.Value != null)
            {
                ht["Value"] = this.Value.ToHashtable();
            }
            else
            {
                ht["Value"] = null;
            }
            ht["Mode"] = (int)this.Mode;
            ht["ZoomYMode"] = this.ZoomYMode;
            ht["PrimaryWheelAxis"] = this.PrimaryWheelAxis;
            ht["Selectable"] = this.Selectable;
            ht["Editable"] = this.Editable;
            ht["EnableViewChange"] =this. EnableViewChange;
            ht["Enable"] = this.Enable;
            if (this.CursorPen != null)
            {
                ht["CursorPen"] = this.CursorPen.ToSerialObject();
            }
            else
            {
                ht["CursorPen"] = null;
            }
            if (this.CursorBrush != null)
            {
                ht["CursorBrush"] = this.CursorBrush.ToSerialObject();
            }
            else
            {
                ht["CursorBrush"] = null;
            }
            ht["IntegerType"] = this.IntegerType;
            ht["DefaultView"] = this.DefaultView;
            if (this.CursorSize != null)
            {
                ht["CursorSize"] = this.CursorSize.ToSerialObject();
            }
            else
            {
                ht["CursorSize"] = null;
            }
            return ht;
        }
        /// <summary>
        /// Only keys that are present are applied; others keep their current values. ClassType is
        /// not read. Setting DrawingMode and Value through their properties raises
        /// DrawingModeChanged and Changed during loading.
        /// </summary>
        public virtual void FromHashtable(IDSHashtable ht)
        {
            if (ht == null)
            {
                return;
            }

            if (ht.ContainsKey("DrawingMode"))
            {
                this.DrawingMode = (DSGVCursorDrawingMode)DSConvert.ToInt(ht["DrawingMode"], 0);
            }

            if (ht.ContainsKey("Value"))
            {
                // A Value entry that is not a hashtable clears the cursor to null. Otherwise a new
                // cube is attached through the setter and then filled.
                if (ht["Value"] != null && ht["Value"] is IDSHashtable)
                {
                    this.Value = new DSCube();
                    this.Value.FromHashtable((IDSHashtable)ht["Value"]);
                }
                else
                    this.Value = null;

            }
            if (ht.ContainsKey("Mode"))
            {
                this.Mode = (DSGVCursorMode)DSConvert.ToInt(ht["Mode"], 0);
            }

            if (ht.ContainsKey("ZoomYMode"))
            {
                // Integers that do not convert become 0. A ZoomYMode of 0 matches none of modes 1
                // to 4, so Alt+wheel and vertical pinch then do nothing.
                this.ZoomYMode = DSConvert.ToInt(ht["ZoomYMode"], 0);
            }

            if (ht.ContainsKey("PrimaryWheelAxis"))
            {
                this.PrimaryWheelAxis = DSConvert.ToInt(ht["PrimaryWheelAxis"], 0);
            }

            if (ht.ContainsKey("Selectable"))
            {
                this.Selectable = DSConvert.ToBool(ht["Selectable"]);
            }

            if (ht.ContainsKey("Editable"))
            {
                this.Editable = DSConvert.ToBool(ht["Editable"]);
            }

            if (ht.ContainsKey("EnableViewChange"))
            {
                this.EnableViewChange = DSConvert.ToBool(ht["EnableViewChange"]);
            }
            if (ht.ContainsKey("Enable"))
            {
                this.Enable = DSConvert.ToBool(ht["Enable"]);
            }
            if (ht.ContainsKey("CursorPen"))
            {
                if (ht["CursorPen"] != null)
                {
                    this.CursorPen = DSPen.FromObject(ht["CursorPen"]);
                }
                else
                {
                    CursorPen = null;
                }
            }
            if (ht.ContainsKey("CursorBrush"))
            {
                if (ht["CursorBrush"] != null)
                {
                    this.CursorBrush = DSBrush.FromObject(ht["CursorBrush"]);
                }
                else
                {
                    CursorBrush = null;
                }
            }
            if (ht.ContainsKey("IntegerType"))
            {
                this.IntegerType = DSConvert.ToBool(ht["IntegerType"]);
            }

            if (ht.ContainsKey("DefaultView"))
            {
                this.DefaultView = DSConvert.ToDouble(ht["DefaultView"], 0);
            }
            // A stored null gives an empty DSSize instead of null, unlike CursorPen and
            // CursorBrush, which become null.
            if (ht.ContainsKey("CursorSize"))
            {
                if (ht["CursorSize"] != null)
                {
                    this.CursorSize = DSSize.FromObject(ht["CursorSize"]);
                }
                else
                {
                    CursorSize = new DSSize();
                }
            }
        }
        #endregion
    }
}
