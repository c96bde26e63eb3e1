/*
 * Base drawable element that keeps an item rectangle, pens, brushes and alignment and size modes,
 * and turns its coordinates into drawing coordinates. The Paint overloads all narrow to one that
 * runs TransformRectangle and passes the result to PaintFixed, which is empty here and is where
 * subclasses draw. Placement runs in three steps: GetRectangle maps percent values onto the client
 * area or the model view and then aligns against the parent panel, GetClientRectangle maps model
 * values into the client area, and FixRectangle applies the transform's mode, scale and padding.
 * GetRectangle and GetPoint also write the parent's LastRelativePoint, so the order in which
 * siblings are placed changes where bound-aligned ones land. Pens and brushes can come from the
 * parent's indexed set, and CopyTo, ToHashtable and FromHashtable move the settings to another
 * object or into a hashtable.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Value;
using System;
using System.Threading.Tasks;

namespace GALRALIX.Lib.Drawing.Visual
{
    /*
     * Объектно-ориентированный визуальный элемент
     */
    public class DSVisual : IDSHashtableSerializable, IDSVisual
    {
        /**
         * Тип обьекта
         */
        public DSVisualStatus status;
        /// <summary>
        /// Kind of drawing item; ToHashtable writes it only when it is greater than
        /// DSDrawingItemType.Standard, so the default value is not stored.
        /// </summary>
        public long drawingType = DSDrawingItemType.Standard;
        /// <summary>
        /// Page number, starting at 1; unlike most settings it is written to the hashtable on every
        /// save.
        /// </summary>
        long page = 1;

        /*
         * Тип данных
         */

        private DSVisualType type;
        /// <summary>
        /// Item rectangle in the element's own coordinates, starting empty at the origin. Size and
        /// Location read and write this same object, and every Paint call starts its placement from
        /// it through Rect.
        /// </summary>
        DSRectangle rect = new DSRectangle(0, 0, 0, 0);
        /// <summary>
        /// Margin.X and Margin.Y are added in front of a bound-aligned element, and Margin.X1 and
        /// Margin.Y1 are added after its far edge when the next chain point is written for the
        /// parent. Its parts are read with ?. and then cast to double, so a null Margin makes those
        /// casts throw.
        /// </summary>
        public DSThickness Margin = new DSThickness(0, 0, 0, 0);
        /// <summary>
        /// Padding is only copied and serialized here; the placement code reads the transform's
        /// Padding instead.
        /// </summary>
        public DSThickness Padding = new DSThickness(0, 0, 0, 0);

        /// <summary>
        /// Fixed pen, used when no palette index applies; set to DSPen.Black by InitComponent in
        /// default mode.
        /// </summary>
        private DSPen pen;
        /// <summary>
        /// Second pen; unlike Pen it is never looked up through the parent's pen set, and
        /// InitComponent resets it to null.
        /// </summary>
        private DSPen pen1;
        /// <summary>
        /// Index into the parent's pen set; any negative value keeps GetPen on the fixed Pen, and
        /// negative values are left out of the hashtable.
        /// </summary>
        private long penIndex = -1;

        /// <summary>
        /// Fixed brush and the fallback of GetBrush; DSBrush.Black after a default InitComponent.
        /// </summary>
        private DSBrush brush;
        private DSBrush brush1;
        /// <summary>
        /// Index into the parent's brush set, with the same rule as penIndex: negative means the
        /// fixed Brush is used.
        /// </summary>
        private long brushIndex = -1;

        /// <summary>
        /// Both flags start true and are written to the hashtable on every save.
        /// </summary>
        private bool fillFigure = true;
        private bool borderFigure = true;

        /// <summary>
        /// Alignment inside the parent, read by GetRectangle and GetPoint: the ByParent values
        /// align within the parent panel, and the ByBound values chain the element after the
        /// previously placed sibling.
        /// </summary>
        public int HorizontalAlignment = DSVisualAlignmentType.Center;
        public int VerticalAlignment = DSVisualAlignmentType.Center;
        public int DeepAlignment = DSVisualAlignmentType.Center;

        /// <summary>
        /// WidthMode or HeightMode set to DSVisualSizeMode.ByParent makes GetRectangle take the
        /// parent's width or height; DeepMode is only copied and serialized here.
        /// </summary>
        public int WidthMode;
        public int HeightMode;
        public int DeepMode;

        /// <summary>
        /// Coordinate system per axis: CoordinatesItem uses values as given, CoordinatesScreen
        /// reads them as percent of the client area, and CoordinatesModel as percent of the view.
        /// ZSizeMode is only copied and serialized here.
        /// </summary>
        public int XSizeMode;
        public int YSizeMode;
        public int ZSizeMode;

        /// <summary>
        /// Owning panel, set only through SetParent and used for alignment, the chain point and
        /// palette lookups. While it is null, every parent-based step is skipped.
        /// </summary>
        protected IDSVisualPanel parent;

        public DSVisualTransform LocalTransform;

        public DSVisual(IDSContext context)
        {
            InitComponent();
        }

        public DSVisual()
        {
            InitComponent();
        }

        /// <summary>
        /// With a mode other than DSInitMode.Default, InitComponent leaves pen and brush at null.
        /// </summary>
        public DSVisual(int mode)
        {
            InitComponent(mode);
        }

        /// <summary>
        /// Does nothing here; subclasses that hold resources override it, and DSVisualList.Clear
        /// reaches it through Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

        }

        public virtual void Dispose()
        {
            Dispose(true);
        }

        /**
         * Нарисуем плоскость
         */
        public virtual void Paint(DSGraphicsBase g)
        {
            // The graphics clip rectangle serves as the client area; a null clip falls back to a 1
            // by 1 area at the origin, so the later percent and view mappings still have a client
            // rectangle to read.
            DSRectangle rect = g.ClipRectangle;
            if (rect == null) rect = new DSRectangle(0, 0, 1, 1);
            Paint(g, rect);
        }

        public virtual void Paint(DSGraphicsBase g, DSRectangle clientRect)
        {
            // The cast picks the DSRectangle overload, since a bare null would fit both the
            // DSRectangle and the DSCube parameter.
            Paint(g, clientRect, (DSRectangle)null, null);
        }

        public virtual void Paint(DSGraphicsBase g, DSRectangle clientRect, DSRectangle viewRect, DSVisualTransform transform)
        {
            DSCube view = null;
            if (viewRect != null)
            {
                // The mapping steps in this class read only the view's X, XSize, Y and YSize; the
                // last two arguments, 0 and 1000, are fixed.
                view = new DSCube(viewRect.X, viewRect.Width, viewRect.Y, viewRect.Height, 0, 1000);
            }
            Paint(g, clientRect, view, transform);
        }

        public virtual void Paint(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            // Every synchronous overload ends here: placement is computed once and the final
            // rectangle is passed on, so PaintFixed overrides draw without further mapping. Each
            // call also moves the parent's chain point through GetRectangle.
            DSRectangle rect = TransformRectangle(Rect, clientRect, view, transform);
            PaintFixed(g, clientRect, rect, transform);
        }

        /// <summary>
        /// Empty in the base class; rect is already in final drawing coordinates and clientRect is
        /// the area being drawn into.
        /// </summary>
        public virtual void PaintFixed(DSGraphicsBase g, DSRectangle clientRect, DSRectangle rect, DSVisualTransform transform)
        {

        }

        /// <summary>
        /// Returns false here; subclasses whose drawing must be awaited override it together with
        /// PaintFixedAsync.
        /// </summary>
        public virtual bool IsPaintAsyncRequire(DSGraphicsBase g)
        {
            return false;
        }

        public virtual async ValueTask PaintAsync(DSGraphicsBase g, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            // Same placement as the synchronous Paint, so both paths produce the same rectangle.
            DSRectangle rect = TransformRectangle(Rect, clientRect, view, transform);
            await PaintFixedAsync(g, clientRect, rect, transform);
        }

        /// <summary>
        /// By default this runs PaintFixed synchronously, so the returned ValueTask is already
        /// complete.
        /// </summary>
        public virtual async ValueTask PaintFixedAsync(DSGraphicsBase g, DSRectangle clientRect, DSRectangle rect, DSVisualTransform transform)
        {
            PaintFixed(g, clientRect, rect, transform);
        }

        /// <summary>
        /// Maps a model coordinate into the client area by linear scaling: x 30 with view origin 20
        /// and view size 40, into a client starting at 0 with width 800, gives (30 - 20) / 40 * 800
        /// = 200. A view size of 0 gives infinity or NaN, since this is double division.
        /// </summary>
        public double GetX(double x, double xC, double xCWidth, double viewX, double viewXSize)
        {
            return xC + (x - viewX) / viewXSize * xCWidth;
        }

        public double GetY(double y, double yC, double yCHeight, double viewY, double viewYSize)
        {
            // The client origin is added, as in GetX and GetZ; y 50, view 0..100, height 400,
            // yC 10 gives 10 + 200 = 210.
            return yC + (y - viewY) / viewYSize * yCHeight;
        }

        public double GetZ(double z, double zC, double zCDeep, double viewZ, double viewZSize)
        {
            // Same linear mapping on the third axis, with zC and zCDeep as the client origin and
            // depth.
            return zC + (z - viewZ) / viewZSize * zCDeep;
        }

        public double GetWidth(double x, double xC, double xCWidth, double viewX, double viewXSize)
        {
            // Sizes are scaled without any origin shift: a width of 10 in a view of size 40 drawn
            // 800 wide becomes 10 / 40 * 800 = 200.
            return (x) / viewXSize * xCWidth;
        }

        public double GetHeight(double y, double yC, double yCHeight, double viewY, double viewYSize)
        {
            return (y) / viewYSize * yCHeight;
        }

        public double GetDeep(double z, double zC, double zCDeep, double viewZ, double viewZSize)
        {
            return (z) / viewZSize * zCDeep;
        }

        public DSRectangle TransformRectangle(DSRectangle rect, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            // The steps must run in this order: percent mapping and parent alignment first, then
            // model-to-client mapping, then the transform, which works on client values such as
            // clientRect.Height. Because GetRectangle writes the parent's chain point, calling
            // this twice for one element shifts the chain for its later siblings.
            return FixRectangle(GetClientRectangle(GetRectangle(rect, clientRect, view, transform), clientRect, view), clientRect, transform);
        }

        public DSPoint TransformPoint(DSPoint point, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            // Point form of the same three-step pipeline, for shapes given by points instead of a
            // rectangle.
            return FixPoint(GetClientPoint(GetPoint(point, clientRect, view, transform), clientRect, view), clientRect, transform);
        }

        public DSPoint[] TransformPoints(DSPoint[] points, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            return FixPoints(GetClientPoints(GetPoints(points, clientRect, view, transform), clientRect, view), clientRect, transform);
        }

        /// <summary>
        /// Считаем координаты в системе координат области отрисовки с учетом размеров и привязок всех родительских элементов
        /// </summary>
        public DSRectangle GetRectangle(DSRectangle rect, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            // With both axes in item coordinates the rectangle is returned as it is, skipping
            // parent alignment and leaving the parent's chain point untouched.
            if (XSizeMode == DSSystemSizeMode.CoordinatesItem && YSizeMode == DSSystemSizeMode.CoordinatesItem)
            {
                return rect;
            }

            // Screen mode reads values as percent of the client area: with client (10, 20, 400,
            // 200), X 25 and Width 50 become 10 + 25 * 4 = 110 and 50 * 4 = 200. Nothing changes
            // when clientRect is null.
            if (XSizeMode == DSSystemSizeMode.CoordinatesScreen || YSizeMode == DSSystemSizeMode.CoordinatesScreen)
            {
                if (clientRect != null)
                {
                    double x = clientRect.X;
                    double y = clientRect.Y;
                    double wx = clientRect.Width / 100;
                    // An axis not in screen mode gets factor 1 and offset 0, so it passes through
                    // unchanged and can be handled by the model step below.
                    if (XSizeMode != DSSystemSizeMode.CoordinatesScreen)
                    {
                        wx = 1;
                        x = 0;
                    }
                    double wy = clientRect.Height / 100;
                    if (YSizeMode != DSSystemSizeMode.CoordinatesScreen)
                    {
                        wy = 1;
                        y = 0;
                    }
                    rect = new DSRectangle(x + rect.X * wx, y + rect.Y * wy, rect.Width * wx, rect.Height * wy);
                    if (XSizeMode == DSSystemSizeMode.CoordinatesScreen && YSizeMode == DSSystemSizeMode.CoordinatesScreen)
                    {
                        // Both axes on screen: the rectangle is returned here, so neither parent
                        // alignment nor the chain point applies.
                        return rect;
                    }
                    // When only one axis is screen-mapped, the other axis still goes through the
                    // model-percent step below.
                }
            }
            // Model mode reads values as percent of the view: view X 1000 and XSize 500 turn X 10
            // into 1000 + 10 * 5 = 1050. Without a view the values stay as they are, and
            // GetClientRectangle then leaves them unchanged as well.
            if (XSizeMode == DSSystemSizeMode.CoordinatesModel || YSizeMode == DSSystemSizeMode.CoordinatesModel)
            {
                if (view != null)
                {
                    double x = view.X;
                    double y = view.Y;
                    double wx = view.XSize / 100;
                    if (XSizeMode != DSSystemSizeMode.CoordinatesModel)
                    {
                        wx = 1;
                        x = 0;
                    }
                    double wy = view.YSize / 100;
                    if (YSizeMode != DSSystemSizeMode.CoordinatesModel)
                    {
                        wy = 1;
                        y = 0;
                    }
                    rect = new DSRectangle(x + rect.X * wx, y + rect.Y * wy, rect.Width * wx, rect.Height * wy);
                }
            }

            DSRectangle result = rect;
            IDSVisualPanel parent = GetParent();
            DSRectangle parentRect = null;

            // The parent rectangle comes only from a DSVisualPanel parent, through its
            // GetRectangle with no client area and no view; for any other panel type parentRect
            // stays null and the panel alignment block is skipped.
            if (parent != null && parent is DSVisualPanel)
            {
                DSVisualPanel p = (DSVisualPanel)parent;
                parentRect = p.GetRectangle(p.Rect, null, null, transform);
            }

            // Set once the element has been chained after a sibling; it then skips vertical
            // chaining and the whole panel block, including the shift by the parent's location.
            bool byBound = false;

            /*
             * Обработка выравнивания по горизонтали
             */
            if (HorizontalAlignment == DSVisualAlignmentType.RightByBound || HorizontalAlignment == DSVisualAlignmentType.LeftByBound)
            {
                // Chaining needs a chain point, which exists only after an earlier GetRectangle or
                // GetPoint call by a child of the same parent. X becomes that point plus Margin.X:
                // a previous sibling ending at 120 with Margin.X1 of 5 leaves the point at 125,
                // and a Margin.X of 3 puts this element at 128. Y keeps its own value.
                if (parent != null && parent.LastRelativePoint != null)
                {
                    result = new DSRectangle((double)(parent.LastRelativePoint.X + Margin?.X), result.Y, result.Width, result.Height);
                    if (HorizontalAlignment == DSVisualAlignmentType.LeftByBound)
                    {
                        if (parent != null && parentRect != null)
                        {
                            // For LeftByBound, when the chain point lies right of the new X and
                            // the element would pass the parent's right edge, X is set to the
                            // parent's X.
                            if (parent.LastRelativePoint.X > result.X && result.X + result.Width > parentRect.X + parentRect.Width)
                            {
                                result.X = parentRect.X;
                            }
                        }
                    }
                    byBound = true;
                }
            }

            /*
             * Обработка выравнивания по вертикали
             */
            if (!byBound && (VerticalAlignment == DSVisualAlignmentType.RightByBound || VerticalAlignment == DSVisualAlignmentType.LeftByBound))
            {
                if (parent != null && parent.LastRelativePoint != null)
                {
                    result = new DSRectangle(result.X, (double)(parent.LastRelativePoint.Y + Margin?.Y), result.Width, result.Height);
                    if (VerticalAlignment == DSVisualAlignmentType.LeftByBound)
                    {
                        if (parent != null && parentRect != null && parent.LastRelativePoint.Y > result.Y && result.Y + result.Height > parentRect.Y + parentRect.Height)
                        {
                            result.Y = parentRect.Y;
                        }
                    }
                    byBound = true;
                }
            }


            /*
             * Обработка выравнивания элемента по панели
             */
            if (!byBound && parent != null && parentRect != null)
            {
                /*
                 * Обработка выравнивания по всей ширине
                 */
                if (HorizontalAlignment == DSVisualAlignmentType.RightByParent)
                {
                    // X counts back from the parent's right edge: parent width 300, X 10 and width
                    // 50 give 300 - 10 - 50 = 240.
                    result = new DSRectangle(parentRect.Width - result.X - result.Width, result.Y, result.Width, result.Height);
                }
                else if (HorizontalAlignment == DSVisualAlignmentType.CenterByParent)
                {
                    // X is an offset from the parent's centre: width 300, X 0 and width 50 give
                    // 150 + 0 - 25 = 125.
                    result = new DSRectangle(parentRect.Width / 2 + result.X - result.Width / 2, result.Y, result.Width, result.Height);
                }

                /*
                 * Обработка выравнивания по всей вертикали
                 */
                if (VerticalAlignment == DSVisualAlignmentType.TopByParent)
                {
                    // Y counts back from the parent's far Y edge: height 200, Y 10 and height 30
                    // give 200 - 10 - 30 = 160.
                    result = new DSRectangle(result.X, parentRect.Height - result.Y - result.Height, result.Width, result.Height);
                }
                else if (VerticalAlignment == DSVisualAlignmentType.CenterByParent)
                {
                    result = new DSRectangle(result.X, parentRect.Height / 2 + result.Y - result.Height / 2, result.Width, result.Height);
                }

                /*
                 * Обработка на полную ширину
                 */
                if (WidthMode == DSVisualSizeMode.ByParent)
                {
                    // The size is replaced after the alignment above, so RightByParent and
                    // CenterByParent used the element's own width and height, not the parent's.
                    result = new DSRectangle(result.X, result.Y, parentRect.Width, result.Height);
                }

                /*
                 * Обработка на полную высоту
                 */
                if (HeightMode == DSVisualSizeMode.ByParent)
                {
                    result = new DSRectangle(result.X, result.Y, result.Width, parentRect.Height);
                }

                // Moves the parent-relative result into the parent's coordinates: a parent at X 40
                // turns X 240 into 280.
                result = new DSRectangle(parentRect.Location.X + result.X, parentRect.Location.Y + result.Y, result.Width, result.Height);

                /*
                 * Обработка выравнивания элемента по панели
                 */
                if (HorizontalAlignment == DSVisualAlignmentType.RightByBound || HorizontalAlignment == DSVisualAlignmentType.LeftByBound)
                {
                    // Bound-aligned elements reach this block only when the parent had no chain
                    // point yet, as for the first element of a chain; Margin.X is then added after
                    // the shift by the parent's location.
                    result = new DSRectangle((double)(result.X + Margin?.X), result.Y, result.Width, result.Height);
                }
                if (VerticalAlignment == DSVisualAlignmentType.RightByBound || VerticalAlignment == DSVisualAlignmentType.LeftByBound)
                {
                    result = new DSRectangle(result.X, (double)(result.Y + Margin?.Y), result.Width, result.Height);
                }
            }

            if (parent != null)
            {
                // Stores the far corner plus the trailing margin as the next chain point. Every
                // child placed with a parent writes it, bound-aligned or not, so it follows the
                // element placed last: X 128 and width 60 with Margin.X1 5 give 193.
                parent.LastRelativePoint = new DSPoint((double)(result.X + result.Width + Margin?.X1), (double)(result.Y + result.Height + Margin?.Y1));
            }

            return result;
        }

        public DSPoint GetPoint(DSPoint point, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            // Same steps as GetRectangle for a single point that has no size.
            if (XSizeMode == DSSystemSizeMode.CoordinatesItem && YSizeMode == DSSystemSizeMode.CoordinatesItem)
            {
                return point;
            }

            if (XSizeMode == DSSystemSizeMode.CoordinatesScreen || YSizeMode == DSSystemSizeMode.CoordinatesScreen)
            {
                if (clientRect != null)
                {
                    double x = clientRect.X;
                    double y = clientRect.Y;
                    double wx = clientRect.Width / 100;
                    if (XSizeMode != DSSystemSizeMode.CoordinatesScreen)
                    {
                        wx = 1;
                        x = 0;
                    }
                    double wy = clientRect.Height / 100;
                    if (YSizeMode != DSSystemSizeMode.CoordinatesScreen)
                    {
                        wy = 1;
                        y = 0;
                    }
                    point = new DSPoint(x + point.X * wx, y + point.Y * wy);
                }
            }
            if (XSizeMode == DSSystemSizeMode.CoordinatesScreen && YSizeMode == DSSystemSizeMode.CoordinatesScreen)
            {
                return point;
            }
            // With one axis on screen and the other in item coordinates, the point is already
            // final and returns before alignment and the chain point; GetRectangle in the same
            // case goes on to both.
            if (XSizeMode == DSSystemSizeMode.CoordinatesItem && YSizeMode == DSSystemSizeMode.CoordinatesScreen)
            {
                return point;
            }
            if (XSizeMode == DSSystemSizeMode.CoordinatesScreen && YSizeMode == DSSystemSizeMode.CoordinatesItem)
            {
                return point;
            }
            if (XSizeMode == DSSystemSizeMode.CoordinatesModel || YSizeMode == DSSystemSizeMode.CoordinatesModel)
            {
                if (view != null)
                {
                    double x = view.X;
                    double y = view.Y;
                    double wx = view.XSize / 100;
                    if (XSizeMode != DSSystemSizeMode.CoordinatesModel)
                    {
                        wx = 1;
                        x = 0;
                    }
                    double wy = view.YSize / 100;
                    if (YSizeMode != DSSystemSizeMode.CoordinatesModel)
                    {
                        wy = 1;
                        y = 0;
                    }
                    point = new DSPoint(x + point.X * wx, y + point.Y * wy);
                }
            }

            DSPoint result = point;
            IDSVisualPanel parent = GetParent();
            DSRectangle parentRect = null;

            if (parent != null && parent is DSVisualPanel)
            {
                DSVisualPanel p = (DSVisualPanel)parent;
                parentRect = p.GetRectangle(p.Rect, null, null, transform);
            }

            bool byBound = false;

            /*
             * Обработка выравнивания по горизонтали
             */
            if (HorizontalAlignment == DSVisualAlignmentType.RightByBound || HorizontalAlignment == DSVisualAlignmentType.LeftByBound)
            {
                if (parent != null && parent.LastRelativePoint != null)
                {
                    // Chaining works as in GetRectangle, without the LeftByBound move to the
                    // parent's X.
                    result = new DSPoint((double)(parent.LastRelativePoint.X + Margin?.X), result.Y);
                    byBound = true;
                }
            }

            /*
             * Обработка выравнивания по вертикали
             */
            if (!byBound && (VerticalAlignment == DSVisualAlignmentType.RightByBound || VerticalAlignment == DSVisualAlignmentType.LeftByBound))
            {
                if (parent != null && parent.LastRelativePoint != null)
                {
                    result = new DSPoint(result.X, (double)(parent.LastRelativePoint.Y + Margin?.Y));
                    byBound = true;
                }
            }


            /*
             * Обработка выравнивания элемента по панели
             */
            if (!byBound && parent != null && parentRect != null)
            {
                /*
                 * Обработка выравнивания по всей ширине
                 */
                if (HorizontalAlignment == DSVisualAlignmentType.RightByParent)
                {
                    // With no width to subtract, a point counts back from the parent's right edge
                    // by X alone: width 300 and X 10 give 290.
                    result = new DSPoint(parentRect.Width - result.X, result.Y);
                }
                else if (HorizontalAlignment == DSVisualAlignmentType.CenterByParent)
                {
                    result = new DSPoint(parentRect.Width / 2 + result.X, result.Y);
                }

                /*
                 * Обработка выравнивания по всей вертикали
                 */
                if (VerticalAlignment == DSVisualAlignmentType.TopByParent)
                {
                    result = new DSPoint(result.X, parentRect.Height - result.Y);
                }
                else if (VerticalAlignment == DSVisualAlignmentType.CenterByParent)
                {
                    result = new DSPoint(result.X, parentRect.Height / 2 + result.Y);
                }

                result = new DSPoint(parentRect.Location.X + result.X, parentRect.Location.Y + result.Y);

                /*
                 * Обработка выравнивания элемента по панели
                 */
                if (HorizontalAlignment == DSVisualAlignmentType.RightByBound || HorizontalAlignment == DSVisualAlignmentType.LeftByBound)
                {
                    result = new DSPoint((double)(result.X + Margin?.X), result.Y);
                }
                if (VerticalAlignment == DSVisualAlignmentType.RightByBound || VerticalAlignment == DSVisualAlignmentType.LeftByBound)
                {
                    result = new DSPoint(result.X, (double)(result.Y + Margin?.Y));
                }
            }

            if (parent != null)
            {
                // The chain point is the point itself plus the trailing margin, since a point has
                // no extent.
                parent.LastRelativePoint = new DSPoint((double)(result.X + Margin?.X1), (double)(result.Y + Margin?.Y1));
            }

            return result;
        }

        /// <summary>
        /// Считаем координаты в системе координат области отрисовки с учетом размеров и привязок всех родительских элементов
        /// </summary>
        public DSPoint[] GetPoints(DSPoint[] points, DSRectangle clientRect, DSCube view, DSVisualTransform transform)
        {
            // With a null view, points still go through screen mapping and parent alignment.
            if (XSizeMode == DSSystemSizeMode.CoordinatesItem && YSizeMode == DSSystemSizeMode.CoordinatesItem)
            {
                // The same array instance is returned, not a new one, so later changes to either
                // are visible in both.
                return points;
            }
            DSPoint[] result = new DSPoint[points.Length];
            for (int n = 0; n < points.Length; n++)
            {
                // Points go through GetPoint one after another, so each writes the parent's chain
                // point, and a bound-aligned point is placed after the one before it in the same
                // array.
                result[n] = GetPoint(points[n], clientRect, view, transform);
            }
            return result;
        }

        /// <summary>
        /// Пересчет координат в системе координат области отрисовки
        /// </summary>
        public DSRectangle GetClientRectangle(DSRectangle rect, DSRectangle clientRect, DSCube view)
        {
            // Without a view there is nothing to map from. Otherwise clientRect must not be null,
            // because its fields are read for both axes.
            if (view == null) return rect;
            // Screen values are already client values and item values are used as given, so
            // neither is mapped again.
            if ((XSizeMode == DSSystemSizeMode.CoordinatesScreen && YSizeMode == DSSystemSizeMode.CoordinatesScreen)
                || (XSizeMode == DSSystemSizeMode.CoordinatesItem && YSizeMode == DSSystemSizeMode.CoordinatesItem))
            {
                return rect;
            }
            // Positions go through GetX and GetY with the client origin; sizes go through GetWidth
            // and GetHeight without it.
            return new DSRectangle(GetX(rect.X, clientRect.X, clientRect.Width, view.X, view.XSize),
                GetY(rect.Y, clientRect.Y, clientRect.Height, view.Y, view.YSize),
                GetWidth(rect.Width, clientRect.X, clientRect.Width, view.X, view.XSize),
                GetHeight(rect.Height, clientRect.Y, clientRect.Height, view.Y, view.YSize));
        }

        /// <summary>
        /// Пересчет координат в системе координат области отрисовки
        /// </summary>
        public DSPoint GetClientPoint(DSPoint point, DSRectangle clientRect, DSCube view)
        {
            if (view == null) return point;
            if ((XSizeMode == DSSystemSizeMode.CoordinatesScreen && YSizeMode == DSSystemSizeMode.CoordinatesScreen)
                || (XSizeMode == DSSystemSizeMode.CoordinatesItem && YSizeMode == DSSystemSizeMode.CoordinatesItem))
            {
                return point;
            }
            return new DSPoint(GetX(point.X, clientRect.X, clientRect.Width, view.X, view.XSize),
                GetY(point.Y, clientRect.Y, clientRect.Height, view.Y, view.YSize));
        }

        /// <summary>
        /// Пересчет координат в системе координат области отрисовки
        /// </summary>
        public DSPoint[] GetClientPoints(DSPoint[] points, DSRectangle clientRect, DSCube view)
        {
            if (view == null) return points;
            // The both-screen case is not checked here; each point still comes back unchanged from
            // GetClientPoint, but inside a new array.
            if (XSizeMode == DSSystemSizeMode.CoordinatesItem && YSizeMode == DSSystemSizeMode.CoordinatesItem)
            {
                return points;
            }
            DSPoint[] result = new DSPoint[points.Length];
            for (int n = 0; n < points.Length; n++)
            {
                result[n] = GetClientPoint(points[n], clientRect, view);
            }
            return result;
        }

        /// <summary>
        /// Корректировка координат под режим отображения
        /// </summary>
        public DSRectangle FixRectangle(DSRectangle rect, DSRectangle clientRect, DSVisualTransform transform)
        {
            // No transform or BySelf keeps the rectangle; for the other modes a missing Padding
            // becomes a new DSThickness and a missing Scale becomes 1 by 1.
            if (transform == null || transform.SizeType == DSTransformSizeType.BySelf)
            {
                return rect;
            }

            DSThickness padding = transform.Padding;
            if (padding == null)
            {
                padding = new DSThickness();
            }

            DSSize scale = transform.Scale;
            if (scale == null)
            {
                scale = new DSSize(1, 1);
            }

            if (transform.SizeType == DSTransformSizeType.ByWindowBottomLeft)
            {
                // ByWindowBottomLeft flips Y against the client height: height 600, Y 100, height
                // 50, scale 1 and padding Y 0 give 600 - 100 - 50 = 450.
                return new DSRectangle(rect.X * scale.Width + padding.X,
                    (clientRect.Height - rect.Y * scale.Height) - rect.Height * scale.Height - padding.Y,
                    rect.Width * scale.Width, rect.Height * scale.Height);
            }
            if (transform.SizeType == DSTransformSizeType.ByWindowTopRight)
            {
                // ByWindowTopRight keeps the scaled position and stretches the size to the far
                // client edges: client width 800, X 100, width 200, scale 1 and padding X1 0 give
                // width 800 - 200 - 100 = 500.
                return new DSRectangle(rect.X * scale.Width + padding.X, rect.Y * scale.Height + padding.Y,
                    (clientRect.Width - rect.Width * scale.Width - rect.X * scale.Width) - padding.X1,
                    (clientRect.Height - rect.Height * scale.Height - rect.Y * scale.Height) - padding.Y1);
            }
            if (transform.SizeType == DSTransformSizeType.ByWindowTopLeft)
            {
                // ByWindowTopLeft mirrors both axes: client width 800, X 100 and width 200 give X
                // 800 - 100 - 200 = 500, less padding X.
                return new DSRectangle((clientRect.Width - rect.X * scale.Width - rect.Width * scale.Width) - padding.X,
                    (clientRect.Height - rect.Y * scale.Height - rect.Height * scale.Height) - padding.Y,
                    rect.Width * scale.Width, rect.Height * scale.Height);
            }
            if (transform.SizeType == DSTransformSizeType.ByWindowBottomRight || transform.SizeType == DSTransformSizeType.BySelfXY)
            {
                // These two modes only scale and shift by padding: X 100 with scale 2 and padding
                // X 10 gives 210.
                return new DSRectangle(rect.X * scale.Width + padding.X, rect.Y * scale.Height + padding.Y, rect.Width * scale.Width, rect.Height * scale.Height);
            }
            // Any other SizeType returns the rectangle unchanged.
            return rect;
        }

        /// <summary>
        /// Корректировка координат под режим отображения
        /// </summary>
        public DSPoint FixPoint(DSPoint point, DSRectangle clientRect, DSVisualTransform transform)
        {
            if (transform == null || transform.SizeType == DSTransformSizeType.BySelf)
            {
                return point;
            }

            DSThickness padding = transform.Padding;
            if (padding == null)
            {
                padding = new DSThickness();
            }

            DSSize scale = transform.Scale;
            if (scale == null)
            {
                scale = new DSSize(1, 1);
            }

            if (transform.SizeType == DSTransformSizeType.ByWindowBottomLeft)
            {
                // Points flip Y against the client height without subtracting a height: height 600
                // and Y 100 give 500, less padding Y.
                return new DSPoint(point.X * scale.Width + padding.X, (clientRect.Height - point.Y * scale.Height) - padding.Y);
            }
            if (transform.SizeType == DSTransformSizeType.ByWindowTopLeft)
            {
                return new DSPoint((clientRect.Width - point.X * scale.Width) - padding.X, (clientRect.Height - point.Y * scale.Height) - padding.Y);
            }
            if (transform.SizeType == DSTransformSizeType.ByWindowBottomRight || transform.SizeType == DSTransformSizeType.BySelfXY)
            {
                return new DSPoint(point.X * scale.Width + padding.X, point.Y * scale.Height + padding.Y);
            }
            // ByWindowTopRight has no point case, so it lands here with every other unhandled
            // SizeType and the point is returned unchanged.
            return point;
        }

        /// <summary>
        /// Корректировка координат под режим отображения
        /// </summary>
        public DSPoint[] FixPoints(DSPoint[] points, DSRectangle clientRect, DSVisualTransform transform)
        {
            if (transform == null || transform.SizeType == DSTransformSizeType.BySelf)
            {
                // Returns the same array instance when no transform applies.
                return points;
            }
            DSPoint[] result = new DSPoint[points.Length];
            for (int n = 0; n < points.Length; n++)
            {
                result[n] = FixPoint(points[n], clientRect, transform);
            }
            return result;
        }

        public virtual IDSVisualPanel GetParent()
        {
            return parent;
        }

        public virtual void SetParent(IDSVisualPanel p)
        {
            // A null panel is ignored, so the parent cannot be cleared through this method;
            // setting the current parent again changes nothing.
            if (p == null)
            {
                return;
            }
            if (p == parent)
            {
                return;
            }
            parent = p;
        }

        public DSPen GetPen()
        {
            return GetPen(GetParent());
        }

        public DSPen GetPen1()
        {
            return Pen1;
        }

        public DSPen GetPen(IDSVisualPanel md)
        {
            // Pen is the fallback; the parent's pen at PenIndex is used only when md is a
            // DSGVModelDataVisual and PenIndex is zero or more. GetPen() passes the element's own
            // parent as md.
            DSPen result = Pen;
            if (md != null && md is DSGVModelDataVisual && PenIndex >= 0)
            {
                result = ((DSGVModelDataVisual)md).GetPen(PenIndex);
            }
            return result;
        }

        public DSBrush GetBrush()
        {
            return GetBrush(GetParent());
        }

        public DSBrush GetBrush1()
        {
            return Brush1;
        }

        public DSBrush GetBrush(IDSVisualPanel md)
        {
            // Same rule as GetPen(md), with Brush and BrushIndex.
            DSBrush result = Brush;
            if (md != null && md is DSGVModelDataVisual && BrushIndex >= 0)
            {
                result = ((DSGVModelDataVisual)md).GetBrush(BrushIndex);
            }
            return result;
        }

        /// <summary>
        /// Virtual and called from each constructor shown, so an override runs before a derived
        /// constructor's body. Type and Status are always reset, pen and brush are set to black
        /// only in default mode, and pen1 and brush1 are always cleared.
        /// </summary>
        public virtual void InitComponent(int mode = DSInitMode.Default)
        {
            type = DSVisualType.Standart;
            status = DSVisualStatus.Normal;
            if (mode == DSInitMode.Default)
            {
                pen = DSPen.Black;
            }
            if (mode == DSInitMode.Default)
            {
                brush = DSBrush.Black;
            }
            pen1 = null;
            brush1 = null;
        }

        /*
         * Тип объекта
         */

        public DSVisualType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public DSVisualStatus Status 
        { 
            get 
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        public long DrawingType
        {
            get
            {
                return drawingType;
            }
            set
            {
                drawingType = value;
            }
        }

        public DSPen Pen
        {
            get
            {
                return pen;
            }
            set
            {
                pen = value;
            }
        }

        public DSPen Pen1
        {
            get
            {
                return pen1;
            }
            set
            {
                pen1 = value;
            }
        }

        public long PenIndex
        {
            get
            {
                return penIndex;
            }
            set
            {
                penIndex = value;
            }
        }

        public DSBrush Brush
        {
            get
            {
                return brush;
            }
            set
            {
                brush = value;
            }
        }

        public DSBrush Brush1
        {
            get
            {
                return brush1;
            }
            set
            {
                brush1 = value;
            }
        }

        public long BrushIndex
        {
            get
            {
                return brushIndex;
            }
            set
            {
                brushIndex = value;
            }
        }

        public bool FillFigure
        {
            get
            {
                return fillFigure;
            }
            set
            {
                fillFigure = value;
            }
        }
        
        public bool BorderFigure
        {
            get
            {
                return borderFigure;
            }
            set
            {
                borderFigure = value;
            }
        }

        public virtual DSSize Size
        {
            get
            {
                return rect.Size;
            }
            set
            {
                // Changes the size of the rectangle held in rect instead of replacing rect.
                rect.Size = value;
            }
        }

        public virtual DSPoint Location
        {
            get
            {
                return rect.Location;
            }
            set
            {
                // Moves the rectangle held in rect instead of replacing it.
                rect.Location = value;
            }
        }

        public virtual DSRectangle Rect
        {
            get
            {
                return rect;
            }
            set
            {
                // Replaces the whole rectangle; Size and Location then work on the new one.
                rect = value;
            }
        }

        public long Page { get => page; set => page = value; }


        public virtual DSVisual Copy()
        {
            // Always creates a plain DSVisual, so a subclass needs its own Copy to keep its type.
            DSVisual result = new DSVisual();
            result = (DSVisual)CopyTo(result);
            return result;
        }

        public virtual DSVisual CopyTo(DSVisual g1)
        {
            // Copies the drawing settings, modes, rectangle, margins and page onto g1; parent and
            // LocalTransform are not assigned, so g1 keeps its own.
            DSVisual g = this;

            ((DSVisual)g1).Type = g.Type;
            ((DSVisual)g1).Status = g.Status;
            ((DSVisual)g1).DrawingType = g.DrawingType;

            ((DSVisual)g1).Pen = g.Pen;
            ((DSVisual)g1).Pen1 = g.Pen1;
            ((DSVisual)g1).PenIndex = g.PenIndex;

            ((DSVisual)g1).Brush = g.Brush;
            ((DSVisual)g1).Brush1 = g.Brush1;
            ((DSVisual)g1).BrushIndex = g.BrushIndex;

            ((DSVisual)g1).HorizontalAlignment = g.HorizontalAlignment;
            ((DSVisual)g1).VerticalAlignment = g.VerticalAlignment;
            ((DSVisual)g1).DeepAlignment = g.DeepAlignment;

            ((DSVisual)g1).WidthMode = g.WidthMode;
            ((DSVisual)g1).HeightMode = g.HeightMode;
            ((DSVisual)g1).DeepMode = g.DeepMode;

            ((DSVisual)g1).XSizeMode = g.XSizeMode;
            ((DSVisual)g1).YSizeMode = g.YSizeMode;
            ((DSVisual)g1).ZSizeMode = g.ZSizeMode;

            ((DSVisual)g1).FillFigure = g.FillFigure;
            ((DSVisual)g1).BorderFigure = g.BorderFigure;

            ((DSVisual)g1).Rect = g.Rect;
            ((DSVisual)g1).Margin = g.Margin;
            ((DSVisual)g1).Padding = g.Padding;
            ((DSVisual)g1).Page = g.Page;

            return (DSVisual)g1;
        }

        public virtual DSHashtable ToHashtable()
        {
            DSHashtable result = new DSHashtable();

            // The runtime type name is stored, so a derived class is recorded under its own name.
            result["ClassType"] = GetType().ToString();

            // Type, Status and DrawingType are written only when they differ from their defaults,
            // and the indexes only when zero or more.
            if (Type != DSVisualType.Standart)
            {
                result["Type"] = (int)Type;
            }
            if (Status != DSVisualStatus.Normal)
            {
                result["Status"] = (int)Status;
            }
            if (DrawingType > DSDrawingItemType.Standard)
            {
                result["DrawingType"] = DrawingType;
            }
            // Pens and brushes are always written, as an explicit null when missing, so
            // FromHashtable clears them on the target instead of keeping its values.
            if (Pen != null)
            {
                result["Pen"] = (Pen).ToSerialObject();
            }
            else
            {
                result["Pen"] = null;
            }
            if (Pen1 != null)
            {
                result["Pen1"] = (Pen1).ToSerialObject();
            }
            else
            {
                result["Pen1"] = null;
            }
            if (PenIndex >= 0)
            {
                result["PenIndex"] = PenIndex;
            }
            if (Brush != null)
            {
                result["Brush"] = (Brush).ToSerialObject();
            }
            else
            {
                result["Brush"] = null;
            }
            if (Brush1 != null)
            {
                result["Brush1"] = (Brush1).ToSerialObject();
            }
            else
            {
                result["Brush1"] = null;
            }
            if (BrushIndex >= 0)
            {
                result["BrushIndex"] = BrushIndex;
            }
            // Alignment and mode values of 1 or less are not written; on reading, a missing key
            // leaves the target's current value.
            if (HorizontalAlignment > 1)
            {
                result["HorizontalAlignment"] = HorizontalAlignment;
            }
            if (VerticalAlignment > 1)
            {
                result["VerticalAlignment"] = VerticalAlignment;
            }
            if (DeepAlignment > 1)
            {
                result["DeepAlignment"] = DeepAlignment;
            }
            if (WidthMode > 1)
            {
                result["WidthMode"] = WidthMode;
            }
            if (HeightMode > 1)
            {
                result["HeightMode"] = HeightMode;
            }
            if (DeepMode > 1)
            {
                result["DeepMode"] = DeepMode;
            }
            if (XSizeMode > 1)
            {
                result["XSizeMode"] = XSizeMode;
            }
            if (YSizeMode > 1)
            {
                result["YSizeMode"] = YSizeMode;
            }
            if (ZSizeMode > 1)
            {
                result["ZSizeMode"] = ZSizeMode;
            }
            // These two flags and Page are written on every save.
            result["FillFigure"] = FillFigure;
            result["BorderFigure"] = BorderFigure;

            // Rect, Margin and Padding are left out when null.
            if (Rect != null)
            {
                result["Rect"] = (Rect).ToSerialObject(); ;
            }
            if (Margin != null)
            {
                result["Margin"] = (Margin).ToSerialObject(); ;
            }
            if (Padding != null)
            {
                result["Padding"] = (Padding).ToSerialObject(); ;
            }

            result["Page"] = Page;

            return result;
        }

        public virtual void FromHashtable(IDSHashtable ht)
        {
            // A null table changes nothing.
            if (ht == null)
            {
                return;
            }
            // Only keys that are present are applied, so loading into an existing object merges: a
            // PenIndex of -1 is not saved, and a target with PenIndex 5 keeps 5.
            if (ht.ContainsKey("Type"))
            {
                Type = (DSVisualType)DSConvert.ToInt(ht["Type"], 0);
            }
            if (ht.ContainsKey("Status"))
            {
                Status = (DSVisualStatus)DSConvert.ToInt(ht["Status"], 0);
            }
            if (ht.ContainsKey("DrawingType"))
            {
                DrawingType = DSConvert.ToInt(ht["DrawingType"]);
            }
            if (ht.ContainsKey("Pen"))
            {
                // A key holding null clears the pen, matching the explicit null written by
                // ToHashtable.
                if (ht["Pen"] != null)
                {
                    Pen = DSPen.FromObject(ht["Pen"]);
                }
                else
                {
                    Pen = null;
                }
            }
            if (ht.ContainsKey("Pen1"))
            {
                if (ht["Pen1"] != null)
                {
                    Pen1 = DSPen.FromObject(ht["Pen1"]);
                }
                else
                {
                    Pen1 = null;
                }
            }
            if (ht.ContainsKey("PenIndex"))
            {
                PenIndex = DSConvert.ToInt(ht["PenIndex"]);
            }
            if (ht.ContainsKey("Brush"))
            {
                if (ht["Brush"] != null)
                {
                    Brush = DSBrush.FromObject(ht["Brush"]);
                }
                else
                {
                    Brush = null;
                }
            }
            if (ht.ContainsKey("Brush1"))
            {
                if (ht["Brush1"] != null)
                {
                    Brush1 = DSBrush.FromObject(ht["Brush1"]);
                }
                else
                {
                    Brush1 = null;
                }
            }
            if (ht.ContainsKey("BrushIndex"))
            {
                BrushIndex = DSConvert.ToInt(ht["BrushIndex"]);
            }
            if (ht.ContainsKey("HorizontalAlignment"))
            {
                HorizontalAlignment = DSConvert.ToInt(ht["HorizontalAlignment"], 0);
            }
            if (ht.ContainsKey("VerticalAlignment"))
            {
                VerticalAlignment = DSConvert.ToInt(ht["VerticalAlignment"], 0);
            }
            if (ht.ContainsKey("DeepAlignment"))
            {
                DeepAlignment = DSConvert.ToInt(ht["DeepAlignment"], 0);
            }
            if (ht.ContainsKey("WidthMode"))
            {
                WidthMode = DSConvert.ToInt(ht["WidthMode"], 0);
            }
            if (ht.ContainsKey("HeightMode"))
            {
                HeightMode = DSConvert.ToInt(ht["HeightMode"], 0);
            }
            if (ht.ContainsKey("DeepMode"))
            {
                DeepMode = DSConvert.ToInt(ht["DeepMode"], 0);
            }

            if (ht.ContainsKey("XSizeMode"))
            {
                XSizeMode = DSConvert.ToInt(ht["XSizeMode"], 0);
            }
            if (ht.ContainsKey("YSizeMode"))
            {
                YSizeMode = DSConvert.ToInt(ht["YSizeMode"], 0);
            }
            if (ht.ContainsKey("ZSizeMode"))
            {
                ZSizeMode = DSConvert.ToInt(ht["ZSizeMode"], 0);
            }

            if (ht.ContainsKey("FillFigure"))
            {
                FillFigure = DSConvert.ToBool(ht["FillFigure"]);
            }
            if (ht.ContainsKey("BorderFigure"))
            {
                BorderFigure = DSConvert.ToBool(ht["BorderFigure"]);
            }

            if (ht.ContainsKey("Rect"))
            {
                // Rect, Margin and Padding are replaced by whatever FromObject builds from the
                // stored value.
                Rect = DSRectangle.FromObject(ht["Rect"]);
            }
            if (ht.ContainsKey("Margin"))
            {
                Margin = DSThickness.FromObject(ht["Margin"]);
            }
            if (ht.ContainsKey("Padding"))
            {
                Padding = DSThickness.FromObject(ht["Padding"]);
            }

            if (ht.ContainsKey("Page"))
            {
                Page = DSConvert.ToInt(ht["Page"]);
            }
        }
    }
}
