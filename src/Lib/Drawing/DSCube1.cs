/*
 * Models a box on six axes (X, Y, Z, T, F, V), each described by a start coordinate, a signed
 * extent and an allowed min–max range, with change notification and hashtable serialization. Every
 * property setter that actually changes a value calls OnChanged, which first runs DoValueCheck and
 * then raises Changed. So when ValueCheck is on, the box is clamped into its ranges before any
 * handler sees it. DoValueCheck writes fields directly, so its corrections raise no further
 * events, and constructors and CopyTo also write fields directly and neither clamp nor notify.
 * ToHashtable and FromHashtable convert to and from a DSHashtable keyed by property name, and
 * loading goes through the setters, so each loaded key can notify and clamp.
 */
using System;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Drawing {
    /// <summary>
    /// Представляет параллелепипед в дискретном пространстве
    /// начальная ось - ось Х
    /// </summary>
    public class DSCube1 :
        IDSHashtableSerializable {
        #region Пременные

        /// <summary>
        /// Backing delegate for the Changed event; it stays null until a handler subscribes, which
        /// is why OnChanged checks it before invoking.
        /// </summary>
        private EventHandler onChanged;

        /// <summary>
        /// Start coordinate on each of the six axes, zero by default.
        /// </summary>
        private double x = 0;
        private double y = 0;
        private double z = 0;
        private double t = 0;
        private double f = 0;
        private double v = 0;
        /// <summary>
        /// Signed extent on each axis: the box covers start to start + scale, so a negative scale
        /// reaches toward smaller values. Each defaults to 1, so an empty box is one unit on every
        /// axis.
        /// </summary>
        private double xScale = 1;
        private double yScale = 1;
        private double zScale = 1;
        private double tScale = 1;
        private double fScale = 1;
        private double vScale = 1;
        /// <summary>
        /// When false, DoValueCheck inspects nothing and returns false. Off by default; besides the
        /// ValueCheck property, only CopyTo and FromHashtable set it.
        /// </summary>
        private bool valueCheck = false;
        /// <summary>
        /// Allowed range per axis, read only by DoValueCheck. All bounds default to 0, so turning
        /// ValueCheck on without setting them collapses every axis: each nonzero scale becomes zero
        /// and each coordinate is pulled to 0 at the next check.
        /// </summary>
        private double xMin = 0;
        private double xMax = 0;
        private double yMin = 0;
        private double yMax = 0;
        private double zMin = 0;
        private double zMax = 0;
        private double tMin = 0;
        private double tMax = 0;
        private double fMin = 0;
        private double fMax = 0;
        private double vMin = 0;
        private double vMax = 0;

        #endregion
        #region Конструктор
        /// <summary>
        /// Конструктор пустого параллелепипеда
        /// </summary>
        public DSCube1() { ;}
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="x1">Координата левого верхнего угла прямоугольника по оси Х в дискретном пространстве</param>
        /// <param name="xScale1">Ширина прямоугольника в дискретном пространстве</param>
        /// <param name="y1">Координата левого верхнего угла прямоугольника по оси Y в дискретном пространстве</param>
        /// <param name="yScale1">Высота прямоугольника в дискретном пространстве</param>
        public DSCube1(double x1, double xScale1,
                       double y1, double yScale1) {
            // Only X and Y come from the arguments; the other four axes get start 0 and scale 1,
            // and the bounds stay 0. Fields are written directly, so no Changed event fires and no
            // clamping runs.
            this.x = x1;
            this.y = y1;
            this.z = 0;
            this.t = 0;
            this.f = 0;
            this.v = 0;
            this.xScale = xScale1;
            this.yScale = yScale1;
            this.zScale = 1;
            this.tScale = 1;
            this.fScale = 1;
            this.vScale = 1;
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="re">Целочисленный прямоугольник</param>
        public DSCube1(DSRectangle re) {
            // Position and size come from the rectangle's X, Y, Width and Height; Z, T, F and V
            // get start 0 and scale 1, as in the four-argument constructor.
            this.x = re.X;
            this.y = re.Y;
            this.z = 0;
            this.t = 0;
            this.f = 0;
            this.v = 0;
            this.xScale = re.Width;
            this.yScale = re.Height;
            this.zScale = 1;
            this.tScale = 1;
            this.fScale = 1;
            this.vScale = 1;
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="x1">Координата левого дальнего угла прямоугольника по оси Х в дискретном пространстве</param>
        /// <param name="xScale1">Ширина прямоугольника в дискретном пространстве</param>
        /// <param name="y1">Координата левого дальнего угла прямоугольника по оси Y в дискретном пространстве</param>
        /// <param name="yScale1">Высота прямоугольника в дискретном пространстве</param>
        /// <param name="z1">Координата левого дальнего угла прямоугольника по оси Z в дискретном пространстве</param>
        /// <param name="zScale1">Длина прямоугольника в дискретном пространстве</param>
        public DSCube1(double x1, double xScale1,
                      double y1, double yScale1,
                      double z1, double zScale1) {
            // Sets the X, Y and Z axes from the arguments; T, F and V get start 0 and scale 1, and
            // the bounds stay 0.
            this.x = x1;
            this.y = y1;
            this.z = z1;
            this.t = 0;
            this.f = 0;
            this.v = 0;
            this.xScale = xScale1;
            this.yScale = yScale1;
            this.zScale = zScale1;
            this.tScale = 1;
            this.fScale = 1;
            this.vScale = 1;
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="x1">Координата левого дальнего угла прямоугольника по оси Х в дискретном пространстве</param>
        /// <param name="xScale1">Ширина прямоугольника в дискретном пространстве</param>
        /// <param name="y1">Координата левого дальнего угла прямоугольника по оси Y в дискретном пространстве</param>
        /// <param name="yScale1">Высота прямоугольника в дискретном пространстве</param>
        /// <param name="z1">Координата левого дальнего угла прямоугольника по оси Z в дискретном пространстве</param>
        /// <param name="zScale1">Длина прямоугольника в дискретном пространстве</param>
        /// <param name="t1">Координата левого дальнего угла прямоугольника по оси T в дискретном пространстве</param>
        /// <param name="tScale1">Длина прямоугольника по оси T в дискретном пространстве</param>
        /// <param name="v1">Координата левого дальнего угла прямоугольника по оси V в дискретном пространстве</param>
        /// <param name="vScale1">Длина прямоугольника по оси V в дискретном пространстве</param>
        public DSCube1(double x1, double xScale1,
                      double y1, double yScale1,
                      double z1, double zScale1,
                      double t1, double tScale1, double v1, double vScale1) {
            // Takes T and V from the arguments; f and fScale are not assigned here, so they keep
            // their field initial values, 0 and 1. Bounds stay 0 and no event fires.
            this.x = x1;
            this.y = y1;
            this.z = z1;
            this.t = t1;
            this.v = v1;
            this.xScale = xScale1;
            this.yScale = yScale1;
            this.zScale = zScale1;
            this.tScale = tScale1;
            this.vScale = vScale1;
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="cu"></param>
        public DSCube1(DSCube cu) {
            // Copies start and scale on all six axes from a DSCube through its public properties,
            // writing the fields of this box directly.
            this.x = cu.X;
            this.y = cu.Y;
            this.z = cu.Z;
            this.t = cu.T;
            this.f = cu.F;
            this.v = cu.V;
            this.xScale = cu.XScale;
            this.yScale = cu.YScale;
            this.zScale = cu.ZScale;
            this.tScale = cu.TScale;
            this.fScale = cu.FScale;
            this.vScale = cu.VScale;

            // Bounds are copied as well, but ValueCheck is not, so the new box starts with
            // checking off and its copied values stay unclamped until checking is turned on and
            // something triggers DoValueCheck.
            this.xMin = cu.XMin;
            this.yMin = cu.YMin;
            this.zMin = cu.ZMin;
            this.tMin = cu.TMin;
            this.fMin = cu.FMin;
            this.vMin = cu.VMin;
            this.xMax = cu.XMax;
            this.yMax = cu.YMax;
            this.zMax = cu.ZMax;
            this.tMax = cu.TMax;
            this.fMax = cu.FMax;
            this.vMax = cu.VMax;
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="cu"></param>
        public DSCube1(DSCube1 cu) {
            // Same field-by-field copy as the DSCube overload, reading the source's properties; a
            // null source throws on its first property read.
            this.x = cu.X;
            this.y = cu.Y;
            this.z = cu.Z;
            this.t = cu.T;
            this.f = cu.F;
            this.v = cu.V;
            this.xScale = cu.XScale;
            this.yScale = cu.YScale;
            this.zScale = cu.ZScale;
            this.tScale = cu.TScale;
            this.fScale = cu.FScale;
            this.vScale = cu.VScale;

            // As above, ValueCheck is not copied; CopyTo is the path that carries the flag over.
            this.xMin = cu.XMin;
            this.yMin = cu.YMin;
            this.zMin = cu.ZMin;
            this.tMin = cu.TMin;
            this.fMin = cu.FMin;
            this.vMin = cu.VMin;
            this.xMax = cu.XMax;
            this.yMax = cu.YMax;
            this.zMax = cu.ZMax;
            this.tMax = cu.TMax;
            this.fMax = cu.FMax;
            this.vMax = cu.VMax;
        }
        #endregion
        #region Методы
        /// <summary>
        /// Builds an empty box and fills it through CopyTo, so the copy carries the bounds and
        /// ValueCheck, which the copy constructors leave out.
        /// </summary>
        public virtual DSCube1 Copy() {
            return CopyTo(new DSCube1());
        }
        /// <summary>
        /// Overwrites every field of cu1 with this box's values and returns cu1, or returns null
        /// without copying when cu1 is null. Because fields are assigned directly, cu1 raises no
        /// Changed event and is not clamped, even when ValueCheck ends up true.
        /// </summary>
        public virtual DSCube1 CopyTo(DSCube1 cu1) {
            DSCube1 cu = this;
            if (cu == null)
                return null;
            if (cu1 == null)
                return null;
            cu1.x = cu.X;
            cu1.y = cu.Y;
            cu1.z = cu.Z;
            cu1.t = cu.T;
            cu1.f = cu.F;
            cu1.v = cu.V;
            cu1.xScale = cu.XScale;
            cu1.yScale = cu.YScale;
            cu1.zScale = cu.ZScale;
            cu1.tScale = cu.TScale;
            cu1.fScale = cu.FScale;
            cu1.vScale = cu.VScale;
            // ValueCheck is set through its property, whose setter only stores the flag, so this
            // assignment raises nothing either.
            cu1.ValueCheck = cu.ValueCheck;
            cu1.xMin = cu.XMin;
            cu1.yMin = cu.YMin;
            cu1.zMin = cu.ZMin;
            cu1.tMin = cu.TMin;
            cu1.fMin = cu.FMin;
            cu1.vMin = cu.VMin;
            cu1.xMax = cu.XMax;
            cu1.yMax = cu.YMax;
            cu1.zMax = cu.ZMax;
            cu1.tMax = cu.TMax;
            cu1.fMax = cu.FMax;
            cu1.vMax = cu.VMax;
            return cu1;
        }
        /// <summary>
        /// Clamps each axis in turn (X, Y, Z, T, F, V) into its range and returns true if any value
        /// had to change. It reads and writes fields only, so it fires no events and can run from
        /// OnChanged without recursion. Full trace for X with xMin 0, xMax 10, xScale 15 and x 3:
        /// the scale shrinks to 10, x stays 3, the end 13 exceeds 10, so x becomes 0, and the
        /// result is true.
        /// </summary>
        public bool DoValueCheck() {
            bool error = false;
            // With checking off, nothing is inspected and the result is false.
            if (valueCheck) {
                #region xMax < xMin
                // Step 1 makes the range non-empty, so later steps see a width xMax - xMin of zero
                // or more. When the max lies below the min, the max is raised to the min; the min
                // itself is never moved.
                if (xMax < xMin) {
                    xMax = xMin;
                    error = true;
                }
                // Step 2 shrinks the extent to fit the range while keeping its sign:
                // Math.Abs(xScale) / xScale is +1 or -1, and the xScale != 0 guard avoids dividing
                // zero by zero. Example: xMin 0, xMax 10, xScale -15 gives xScale = 10 * -1 = -10.
                if ((xScale !=0 ) && (Math.Abs(xScale) > (xMax - xMin))) {
                    xScale = (xMax - xMin) * (Math.Abs(xScale) / xScale);
                    error = true;
                }
                // Step 3 clamps the start into the range; this block and the next together keep x
                // between xMin and xMax.
                if (x < xMin) {
                    x = xMin;
                    error = true;
                }
                if (x > xMax) {
                    x = xMax;
                    error = true;
                }
                // Step 4 slides the start back so the far end stays inside. Because step 2 left
                // the extent no wider than the range, the shifted start stays at or above xMin.
                // Example: xMin 0, xMax 10, xScale 4, x 8 gives end 12, so x becomes 6.
                if (((x + xScale) > xMax) && (xScale > 0)) {
                    x = xMax - xScale;
                    error = true;
                }
                // Mirror case for a negative extent, whose far end lies below the start. Example:
                // xMin 0, xMax 10, xScale -4, x 2 gives end -2, so x becomes 0 - (-4) = 4 and the
                // box covers 0 to 4.
                if (((x + xScale) < xMin) && (xScale < 0)) {
                    x = xMin - xScale;
                    error = true;
                }
                #endregion
                #region yMax < yMin
                // Y repeats X's four steps on its own fields, as do the Z, T, F and V blocks
                // below; each block reads only its own axis, so a correction on one axis never
                // changes another.
                if (yMax < yMin) {
                    yMax = yMin;
                    error = true;
                }
                if ((yScale != 0) && (Math.Abs(yScale) > (yMax - yMin))) {
                    yScale = (yMax - yMin) * (Math.Abs(yScale) / yScale);
                    error = true;
                }
                if (y < yMin) {
                    y = yMin;
                    error = true;
                }
                if (y > yMax) {
                    y = yMax;
                    error = true;
                }
                if (((y + yScale) > yMax) && (yScale > 0)) {
                    y = yMax - yScale;
                    error = true;
                }
                if (((y + yScale) < yMin) && (yScale < 0)) {
                    y = yMin - yScale;
                    error = true;
                }
                #endregion
                #region zMax < zMin
                if (zMax < zMin) {
                    zMax = zMin;
                    error = true;
                }
                if ((zScale != 0) && (Math.Abs(zScale) > (zMax - zMin))) {
                    zScale = (zMax - zMin) * (Math.Abs(zScale) / zScale);
                    error = true;
                }
                if (z < zMin) {
                    z = zMin;
                    error = true;
                }
                if (z > zMax) {
                    z = zMax;
                    error = true;
                }
                if (((z + zScale) > zMax) && (zScale > 0)) {
                    z = zMax - zScale;
                    error = true;
                }
                if (((z + zScale) < zMin) && (zScale < 0)) {
                    z = zMin - zScale;
                    error = true;
                }
                #endregion
                #region tMax < tMin
                if (tMax < tMin) {
                    tMax = tMin;
                    error = true;
                }
                if ((tScale != 0) && (Math.Abs(tScale) > (tMax - tMin))) {
                    tScale = (tMax - tMin) * (Math.Abs(tScale) / tScale);
                    error = true;
                }
                if (t < tMin) {
                    t = tMin;
                    error = true;
                }
                if (t > tMax) {
                    t = tMax;
                    error = true;
                }
                if (((t + tScale) > tMax) && (tScale > 0)) {
                    t = tMax - tScale;
                    error = true;
                }
                if (((t + tScale) < tMin) && (tScale < 0)) {
                    t = tMin - tScale;
                    error = true;
                }
                #endregion
                #region fMax < fMin
                if (fMax < fMin) {
                    fMax = fMin;
                    error = true;
                }
                if ((fScale != 0) && (Math.Abs(fScale) > (fMax - fMin))) {
                    fScale = (fMax - fMin) * (Math.Abs(fScale) / fScale);
                    error = true;
                }
                if (f < fMin) {
                    f = fMin;
                    error = true;
                }
                if (f > fMax) {
                    f = fMax;
                    error = true;
                }
                if (((f + fScale) > fMax) && (fScale > 0)) {
                    f = fMax - fScale;
                    error = true;
                }
                if (((f + fScale) < fMin) && (fScale < 0)) {
                    f = fMin - fScale;
                    error = true;
                }
                #endregion
                #region vMax < vMin
                if (vMax < vMin) {
                    vMax = vMin;
                    error = true;
                }
                if ((vScale != 0) && (Math.Abs(vScale) > (vMax - vMin))) {
                    vScale = (vMax - vMin) * (Math.Abs(vScale) / vScale);
                    error = true;
                }
                if (v < vMin) {
                    v = vMin;
                    error = true;
                }
                if (v > vMax) {
                    v = vMax;
                    error = true;
                }
                if (((v + vScale) > vMax) && (vScale > 0)) {
                    v = vMax - vScale;
                    error = true;
                }
                if (((v + vScale) < vMin) && (vScale < 0)) {
                    v = vMin - vScale;
                    error = true;
                }
                #endregion
            }
            // True means at least one field was corrected; the corrected values are already
            // stored, so callers need not apply anything.
            return error;
        }
        /// <summary>
        /// Compares the six starts and six scales for exact double equality and returns false at
        /// the first mismatch; bounds and ValueCheck take no part. A null argument throws on the
        /// first property read.
        /// </summary>
        public virtual bool CompareTo(DSCube cu) {
            if (this.x != cu.X) return false;
            if (this.y != cu.Y) return false;
            if (this.z != cu.Z) return false;
            if (this.t != cu.T) return false;
            if (this.f != cu.F) return false;
            if (this.v != cu.V) return false;
            if (this.xScale != cu.XScale) return false;
            if (this.yScale != cu.YScale) return false;
            if (this.zScale != cu.ZScale) return false;
            if (this.tScale != cu.TScale) return false;
            if (this.fScale != cu.FScale) return false;
            if (this.vScale != cu.VScale) return false;
            return true;
        }
        /// <summary>
        /// Same comparison against another DSCube1, so two boxes with different ranges or check
        /// flags still compare equal when their starts and extents match.
        /// </summary>
        public virtual bool CompareTo(DSCube1 cu) {
            if (this.x != cu.X) return false;
            if (this.y != cu.Y) return false;
            if (this.z != cu.Z) return false;
            if (this.t != cu.T) return false;
            if (this.f != cu.F) return false;
            if (this.v != cu.V) return false;
            if (this.xScale != cu.XScale) return false;
            if (this.yScale != cu.YScale) return false;
            if (this.zScale != cu.ZScale) return false;
            if (this.tScale != cu.TScale) return false;
            if (this.fScale != cu.FScale) return false;
            if (this.vScale != cu.VScale) return false;
            return true;
        }
        #endregion
        #region События
        /// <summary>
        /// Событие изменения состояния объекта
        /// </summary>
        public event EventHandler Changed {
            // Subscriptions are combined into the private onChanged delegate, which OnChanged
            // invokes.
            add {
                onChanged += value;
            }
            remove {
                onChanged -= value;
            }
        }
        /// <summary>
        /// Обработчик события изменения состояния объекта
        /// </summary>
        public virtual void OnChanged(EventArgs e) {
            // Clamping runs before handlers are called, so they observe corrected values, while
            // the event args still carry the value from before the assignment. DoValueCheck's true
            // or false result is not passed on to handlers.
            DoValueCheck();
            // Skipped when no handler is attached; the clamp above has already happened either
            // way.
            if (onChanged != null)
                this.onChanged(this, e);
        }
        #endregion
        #region Свойства
        /// <summary>
        /// Абсцисса объекта в дискретном пространстве
        /// </summary>
        public double X {
            get {
                return x;
            }
            // Each setter follows this pattern: an equal value does nothing; otherwise the field
            // is stored and OnChanged receives the property name with the previous value. Because
            // a NaN never equals itself, assigning NaN always notifies.
            set {
                if (x != value) {
                    double old_val = x;
                    x = value;
                    // With ValueCheck on, x may end up different from value: setting X to 15 with
                    // XMin 0, XMax 10 and XScale 2 first clamps x to 10, then shifts it to 8 so
                    // the end stays at 10.
                    OnChanged(DSCubeChangeEventArgs.Create("X", old_val));
                }
            }
        }
        /// <summary>
        /// Ширина объекта в дискретном пространстве
        /// </summary>
        public double XScale {
            get {
                return xScale;
            }
            set {
                if (xScale != value) {
                    double old_val = xScale;
                    xScale = value;
                    // Widening the extent can move the start: with range 0 to 10, x 5 and checking
                    // on, setting XScale to 8 gives end 13, so x shifts to 2 and the box ends at
                    // 10.
                    OnChanged(DSCubeChangeEventArgs.Create("XScale", old_val));
                }
            }
        }
        /// <summary>
        /// Ордината объекта в дискретном пространстве
        /// </summary>
        public double Y {
            get {
                return y;
            }
            set {
                if (y != value) {
                    double old_val = y;
                    y = value;
                    OnChanged(DSCubeChangeEventArgs.Create("Y", old_val));
                }
            }
        }
        /// <summary>
        /// Высота объекта в дискретном пространстве
        /// </summary>
        public double YScale {
            get {
                return yScale;
            }
            set {
                if (yScale != value) {
                    double old_val = yScale;
                    yScale = value;
                    OnChanged(DSCubeChangeEventArgs.Create("YScale", old_val));
                }
            }
        }
        /// <summary>
        /// Аппликата объекта в дискретном пространстве
        /// </summary>
        public double Z {
            get {
                return z;
            }
            set {
                if (z != value) {
                    double old_val = z;
                    z = value;
                    OnChanged(DSCubeChangeEventArgs.Create("Z", old_val));
                }
            }
        }
        /// <summary>
        /// Длина объекта в дискретном пространстве
        /// </summary>
        public double ZScale {
            get {
                return zScale;
            }
            set {
                if (zScale != value) {
                    double old_val = zScale;
                    zScale = value;
                    OnChanged(DSCubeChangeEventArgs.Create("ZScale", old_val));
                }
            }
        }
        /// <summary>
        /// Координота объекта по оси Т
        /// </summary>
        public double T {
            // T, F and V behave like X, Y and Z: the same notify-on-change setter and the same
            // clamping in DoValueCheck, with their own bounds.
            get { return t; }
            set {
                if (t != value) {
                    double old_val = t;
                    t = value;
                    OnChanged(DSCubeChangeEventArgs.Create("T", old_val));
                }
            }
        }
        /// <summary>
        /// Длина объекта по оси Т в дискретном пространстве
        /// </summary>
        public double TScale {
            get { return tScale; }
            set {
                if (tScale != value) {
                    double old_val = tScale;
                    tScale = value;
                    OnChanged(DSCubeChangeEventArgs.Create("TScale", old_val));
                }
            }
        }
        /// <summary>
        /// Координота объекта по оси F
        /// </summary>
        public double F {
            get { return f; }
            set {
                if (f != value) {
                    double old_val = f;
                    f = value;
                    OnChanged(DSCubeChangeEventArgs.Create("F", old_val));
                }
            }
        }
        /// <summary>
        /// Длина объекта по оси F в дискретном пространстве
        /// </summary>
        public double FScale {
            get { return fScale; }
            set {
                if (fScale != value) {
                    double old_val = fScale;
                    fScale = value;
                    OnChanged(DSCubeChangeEventArgs.Create("FScale", old_val));
                }
            }
        }
        /// <summary>
        /// Координота объекта по оси V
        /// </summary>
        public double V {
            get { return v; }
            set {
                if (v != value) {
                    double old_val = v;
                    v = value;
                    OnChanged(DSCubeChangeEventArgs.Create("V", old_val));
                }
            }
        }
        /// <summary>
        /// Длина объекта по оси V в дискретном пространстве
        /// </summary>
        public double VScale {
            get { return vScale; }
            set {
                if (vScale != value) {
                    double old_val = vScale;
                    vScale = value;
                    OnChanged(DSCubeChangeEventArgs.Create("VScale", old_val));
                }
            }
        }
        /// <summary>
        /// Минимально допустимое значение оси Х
        /// </summary>
        public double XMin {
            get { return xMin; }
            set {
                if (xMin != value) {
                    double old_val = xMin;
                    xMin = value;
                    // Moving a bound re-clamps at once when checking is on. Raising XMin to 12
                    // while XMax is 10 makes DoValueCheck lift XMax to 12, so the range has zero
                    // width, XScale becomes 0 and x becomes 12.
                    OnChanged(DSCubeChangeEventArgs.Create("XMin", old_val));
                }
            }
        }
        /// <summary>
        /// Максимально допустимое значение оси Х
        /// </summary>
        public double XMax {
            get { return xMax; }
            set {
                if (xMax != value) {
                    double old_val = xMax;
                    xMax = value;
                    // Lowering XMax from 10 to 5 with x 3, XScale 4 and checking on gives end 7,
                    // so x moves to 1 and the box spans 1 to 5.
                    OnChanged(DSCubeChangeEventArgs.Create("XMax", old_val));
                }
            }
        }
        /// <summary>
        /// Минимально допустимое значение оси Y
        /// </summary>
        public double YMin {
            get { return yMin; }
            set {
                if (yMin != value) {
                    double old_val = yMin;
                    yMin = value;
                    OnChanged(DSCubeChangeEventArgs.Create("YMin", old_val));
                }
            }
        }
        /// <summary>
        /// Максимально допустимое значение оси Y
        /// </summary>
        public double YMax {
            get { return yMax; }
            set {
                if (yMax != value) {
                    double old_val = yMax;
                    yMax = value;
                    OnChanged(DSCubeChangeEventArgs.Create("YMax", old_val));
                }
            }
        }
        /// <summary>
        /// Минимально допустимое значение оси Z
        /// </summary>
        public double ZMin {
            get { return zMin; }
            set {
                if (zMin != value) {
                    double old_val = zMin;
                    zMin = value;
                    OnChanged(DSCubeChangeEventArgs.Create("ZMin", old_val));
                }
            }
        }
        /// <summary>
        /// Максимально допустимое значение оси Z
        /// </summary>
        public double ZMax {
            get { return zMax; }
            set {
                if (zMax != value) {
                    double old_val = zMax;
                    zMax = value;
                    OnChanged(DSCubeChangeEventArgs.Create("ZMax", old_val));
                }
            }
        }
        /// <summary>
        /// Минимально допустимое значение оси Т
        /// </summary>
        public double TMin {
            get { return tMin; }
            set {
                if (tMin != value) {
                    double old_val = tMin;
                    tMin = value;
                    OnChanged(DSCubeChangeEventArgs.Create("TMin", old_val));
                }
            }
        }
        /// <summary>
        /// Максимально допустимое значение оси Т
        /// </summary>
        public double TMax {
            get { return tMax; }
            set {
                if (tMax != value) {
                    double old_val = tMax;
                    tMax = value;
                    OnChanged(DSCubeChangeEventArgs.Create("TMax", old_val));
                }
            }
        }
        /// <summary>
        /// Минимально допустимое значение оси F
        /// </summary>
        public double FMin {
            get { return fMin; }
            set {
                if (fMin != value) {
                    double old_val = fMin;
                    fMin = value;
                    OnChanged(DSCubeChangeEventArgs.Create("FMin", old_val));
                }
            }
        }
        /// <summary>
        /// Максимально допустимое значение оси F
        /// </summary>
        public double FMax {
            get { return fMax; }
            set {
                if (fMax != value) {
                    double old_val = fMax;
                    fMax = value;
                    OnChanged(DSCubeChangeEventArgs.Create("FMax", old_val));
                }
            }
        }
        /// <summary>
        /// Минимально допустимое значение оси V
        /// </summary>
        public double VMin {
            get { return vMin; }
            set {
                if (vMin != value) {
                    double old_val = vMin;
                    vMin = value;
                    OnChanged(DSCubeChangeEventArgs.Create("VMin", old_val));
                }
            }
        }
        /// <summary>
        /// Максимально допустимое значение оси V
        /// </summary>
        public double VMax {
            get { return vMax; }
            set {
                if (vMax != value) {
                    double old_val = vMax;
                    vMax = value;
                    OnChanged(DSCubeChangeEventArgs.Create("VMax", old_val));
                }
            }
        }
        /// <summary>
        /// Флаг указывает включен ли режим проверки корректности значения параметров
        /// </summary>
        public bool ValueCheck {
            // Reading or setting the flag raises no event, and switching it on does not clamp
            // immediately; clamping waits for the next value change or an explicit DoValueCheck
            // call.
            get { return valueCheck; }
            set { valueCheck = value; }
        }
        #endregion
        #region Object
        public override string ToString() {
            // Lists X, Y, Z and V with their scales, separated by semicolons; T, F, their scales,
            // the bounds and ValueCheck are left out. Numbers use the parameterless
            // double.ToString, so the decimal separator follows the current culture.
            return 
                "X=" + X.ToString() +
                ";Y=" + Y.ToString() +
                ";Z=" + Z.ToString() +
                ";V=" + V.ToString() +
                ";XScale=" + XScale.ToString() +
                ";YScale=" + YScale.ToString() +
                ";ZScale=" + ZScale.ToString() +
                ";VScale=" + VScale.ToString();
        }
        #endregion
        #region IDSHashtableSerializable Members
        /// <summary>
        /// Writes only nonzero numeric values, so a missing key means that value was zero when
        /// written. ClassType holds the runtime type name from GetType, so a subclass records its
        /// own type rather than DSCube1.
        /// </summary>
        public virtual DSHashtable ToHashtable() {
            DSHashtable ht = new DSHashtable();
            ht["ClassType"] = this.GetType().ToString();
            if (this.X != 0)
                ht["X"] = this.X;
            if (this.XScale != 0)
                ht["XScale"] = this.XScale;
            if (this.XMin != 0)
                ht["XMin"] = this.XMin;
            if (this.XMax != 0)
                ht["XMax"] = this.XMax;
            if (this.Y != 0)
                ht["Y"] = this.Y;
            if (this.YScale != 0)
                ht["YScale"] = this.YScale;
            if (this.YMin != 0)
                ht["YMin"] = this.YMin;
            if (this.YMax != 0)
                ht["YMax"] = this.YMax;
            if (this.Z != 0)
                ht["Z"] = this.Z;
            if (this.ZScale != 0)
                ht["ZScale"] = this.ZScale;
            if (this.ZMin != 0)
                ht["ZMin"] = this.ZMin;
            if (this.ZMax != 0)
                ht["ZMax"] = this.ZMax;
            if (this.T != 0)
                ht["T"] = this.T;
            if (this.TScale != 0)
                ht["TScale"] = this.TScale;
            if (this.TMin != 0)
                ht["TMin"] = this.TMin;
            if (this.TMax != 0)
                ht["TMax"] = this.TMax;
            if (this.F != 0)
                ht["F"] = this.F;
            if (this.FScale != 0)
                ht["FScale"] = this.FScale;
            if (this.FMin != 0)
                ht["FMin"] = this.FMin;
            if (this.FMax != 0)
                ht["FMax"] = this.FMax;
            if (this.V != 0)
                ht["V"] = this.V;
            if (this.VScale != 0)
                ht["VScale"] = this.VScale;
            if (this.VMin != 0)
                ht["VMin"] = this.VMin;
            if (this.VMax != 0)
                ht["VMax"] = this.VMax;
            // Written even when false, unlike the numeric entries above.
            ht["ValueCheck"] = this.ValueCheck;
            return ht;
        }
        /// <summary>
        /// Restores values through the public setters, so each present key whose value differs
        /// raises Changed and, with checking on, clamps. A null table is ignored, and absent keys
        /// leave the current value in place; a fresh box, for example, keeps XScale 1 when the
        /// table has no XScale key.
        /// </summary>
        public virtual void FromHashtable(IDSHashtable ht) {
            if (ht == null)
                return;
            // Keys are read in the order X, XScale, XMin, XMax and so on per axis, with ValueCheck
            // last. A target whose checking is already on clamps after each key using bounds that
            // may not be loaded yet, e.g. X is read before XMax and can be pulled down by the old
            // XMax; with checking off, everything loads unclamped.
            if (ht.ContainsKey("X"))
                this.X = DSConvert.ToDouble(ht["X"], 0);
            if (ht.ContainsKey("XScale"))
                this.XScale = DSConvert.ToDouble(ht["XScale"], 0);
            if (ht.ContainsKey("XMin"))
                this.XMin = DSConvert.ToDouble(ht["XMin"], 0);
            if (ht.ContainsKey("XMax"))
                this.XMax = DSConvert.ToDouble(ht["XMax"], 0);
            if (ht.ContainsKey("Y"))
                this.Y = DSConvert.ToDouble(ht["Y"], 0);
            if (ht.ContainsKey("YScale"))
                this.YScale = DSConvert.ToDouble(ht["YScale"], 0);
            if (ht.ContainsKey("YMin"))
                this.YMin = DSConvert.ToDouble(ht["YMin"], 0);
            if (ht.ContainsKey("YMax"))
                this.YMax = DSConvert.ToDouble(ht["YMax"], 0);
            if (ht.ContainsKey("Z"))
                this.Z = DSConvert.ToDouble(ht["Z"], 0);
            if (ht.ContainsKey("ZScale"))
                this.ZScale = DSConvert.ToDouble(ht["ZScale"], 0);
            if (ht.ContainsKey("ZMin"))
                this.ZMin = DSConvert.ToDouble(ht["ZMin"], 0);
            if (ht.ContainsKey("ZMax"))
                this.ZMax = DSConvert.ToDouble(ht["ZMax"], 0);
            if (ht.ContainsKey("T"))
                this.T = DSConvert.ToDouble(ht["T"], 0);
            if (ht.ContainsKey("TScale"))
                this.TScale = DSConvert.ToDouble(ht["TScale"], 0);
            if (ht.ContainsKey("TMin"))
                this.TMin = DSConvert.ToDouble(ht["TMin"], 0);
            if (ht.ContainsKey("TMax"))
                this.TMax = DSConvert.ToDouble(ht["TMax"], 0);
            if (ht.ContainsKey("F"))
                this.F = DSConvert.ToDouble(ht["F"], 0);
            if (ht.ContainsKey("FScale"))
                this.FScale = DSConvert.ToDouble(ht["FScale"], 0);
            if (ht.ContainsKey("FMin"))
                this.FMin = DSConvert.ToDouble(ht["FMin"], 0);
            if (ht.ContainsKey("FMax"))
                this.FMax = DSConvert.ToDouble(ht["FMax"], 0);
            if (ht.ContainsKey("V"))
                this.V = DSConvert.ToDouble(ht["V"], 0);
            if (ht.ContainsKey("VScale"))
                this.VScale = DSConvert.ToDouble(ht["VScale"], 0);
            if (ht.ContainsKey("VMin"))
                this.VMin = DSConvert.ToDouble(ht["VMin"], 0);
            if (ht.ContainsKey("VMax"))
                this.VMax = DSConvert.ToDouble(ht["VMax"], 0);
            // Applied last, and its setter does not clamp, so turning checking on here leaves the
            // loaded values as read until the next change or DoValueCheck call.
            if (ht.ContainsKey("ValueCheck"))
                this.ValueCheck = DSConvert.ToBool(ht["ValueCheck"]);
        }
        #endregion
    }
}
