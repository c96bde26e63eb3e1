/*
 * Holds up to three 3-D value grids: a main slot and slots 1 and 2. Each slot is stored as a byte,
 * int or double array, chosen by that slot's type field, and the class reads, writes, resizes,
 * copies and serializes them. The raw accessors take array indices. The GetData and GetRData
 * overloads first turn world coordinates into indices through the OScale or RScale offsets and
 * scales, then map the stored value back out the same way. In every slot the X index is multiplied
 * by that slot's X scale factor, so the physical first dimension is the logical X size times that
 * factor; resizing, reading and writing all depend on this. The slot types must be set before
 * sizes or values, because each method touches only the array of the slot's current type.
 */
using System;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic.Data
{
    public class DSGVModelData3D : DSGVModelData
    {
        /// <summary>
        /// Logical Y extent of the main slot, kept next to the X size held by the base class. The
        /// resize methods treat a Y size of zero or less as "nothing allocated yet" and skip
        /// copying old contents.
        /// </summary>
        protected long dataYSize = 0;
        protected long data1YSize = 0;
        protected long data2YSize = 0;
        /// <summary>
        /// Logical Z extents of the three slots. They are stored unscaled, and the sizing code does
        /// not test them when deciding whether old data must be copied.
        /// </summary>
        protected long dataZSize = 0;
        protected long data1ZSize = 0;
        protected long data2ZSize = 0;
        /// <summary>
        /// Each slot has one array per element type, but only the one that matches the slot's type
        /// field is read or written. They start as 1x1x1 so they are non-null from construction.
        /// </summary>
        protected byte[,,] dataB = new byte[1,1,1];
        protected byte[,,] dataB1 = new byte[1,1,1];
        protected byte[,,] dataB2 = new byte[1,1,1];
        protected int[,,] dataI = new int[1,1,1];
        protected int[,,] dataI1 = new int[1,1,1];
        protected int[,,] dataI2 = new int[1,1,1];
        /// <summary>
        /// Double grids. GetData hands these back by reference, unlike the byte and int grids,
        /// which are converted into new arrays.
        /// </summary>
        protected double[,,] dataD = new double[1,1,1];
        protected double[,,] dataD1 = new double[1,1,1];
        protected double[,,] dataD2 = new double[1,1,1];



        /// <summary>
        /// Each constructor sets Mode to 3, marking the model as three-dimensional for the base
        /// class.
        /// </summary>
        public DSGVModelData3D(IDSContext context)
            : base(context)
        {
            this.Mode = 3;
        }

        public DSGVModelData3D()
            : base()
        {
            this.Mode = 3;
        }

        /// <summary>
        /// Fixes the element type of each slot up front. The parameterless base constructor runs
        /// implicitly, so no context is attached.
        /// </summary>
        public DSGVModelData3D(DSDataType dataT, DSDataType data1T, DSDataType data2T)
        {
            this.Mode = 3;
            dataType = dataT;
            data1Type = data1T;
            data2Type = data2T;
        }

        /// <summary>
        /// The arrays are replaced by 1x1x1 placeholders rather than nulled, so later reads index a
        /// small array instead of null and the emptiness checks keep reporting false. The size
        /// fields are left unchanged.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            dataB = new byte[1,1,1];
            dataB1 = new byte[1,1,1];
            dataB2 = new byte[1,1,1];
            dataI = new int[1,1,1];
            dataI1 = new int[1,1,1];
            dataI2 = new int[1,1,1];
            dataD = new double[1,1,1];
            dataD1 = new double[1,1,1];
            dataD2 = new double[1,1,1];
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only changes which array each slot reads; nothing is converted or reallocated. After a
        /// switch, the slot shows whatever the newly selected array already held.
        /// </summary>
        public virtual void SetDataType(DSDataType dataT, DSDataType data1T, DSDataType data2T)
        {
            dataType = dataT;
            data1Type = data1T;
            data2Type = data2T;
        }


        /// <summary>
        /// The fourth index exists to match the base signature and is ignored. Reads and writes go
        /// to the main slot through the raw accessors, using array indices, not world coordinates.
        /// </summary>
        public override double this[long index0, long index1 = 0, long index2 = 0, long index3 = 0]
        {
            get
            {
                return GetRawValue(index0, index1, index2);
            }
            set
            {
                SetRawValue(value, index0, index1, index2);
            }
        }

        /// <summary>
        /// Only the X index is range-checked, against the logical X size, and an out-of-range X
        /// returns 0. The checked index is then scaled to the physical row: with dataXSize 100 and
        /// dataXScale 0.5, i = 10 passes and reads row 5. The Y and Z indices go straight to the
        /// array.
        /// </summary>
        public virtual double GetRawValue(long i, long i1 = 0, long i2 = 0)
        {
            if (i < 0 || i >= dataXSize)
            {
                return 0;
            }

            // The product is truncated toward zero, so with scale 0.5 the logical indices 10 and
            // 11 both land on physical row 5.
            if (dataXScale != 1)
            {
                i = (int)(i * dataXScale);
            }

            if (dataType == DSDataType.Byte)
            {
                // The stored value is widened to double.
                return dataB[i, i1, i2];
            }
            else if (dataType == DSDataType.Int32)
            {
                return dataI[i, i1, i2];
            }
            else if (dataType == DSDataType.Double64)
            {
                return dataD[i, i1, i2];
            }
            else
            {
                // A type outside the three handled ones reads as 0.
                return 0;
            }
        }

        /// <summary>
        /// Mirrors GetRawValue: an out-of-range X is ignored silently, the X index is scaled the
        /// same way, and the double is narrowed to the slot's element type.
        /// </summary>
        public virtual void SetRawValue(double v, long i, long i1 = 0, long i2 = 0)
        {
            if (i < 0 || i >= dataXSize)
            {
                return;
            }

            if (dataXScale != 1)
            {
                i = (int)(i * dataXScale);
            }

            if (dataType == DSDataType.Byte)
            {
                // The cast drops any fractional part, so 3.9 is stored as 3.
                dataB[i, i1, i2] = (byte)v;
            }
            else if (dataType == DSDataType.Int32)
            {
                dataI[i, i1, i2] = (int)v;
            }
            else if (dataType == DSDataType.Double64)
            {
                dataD[i, i1, i2] = v;
            }
        }

        /// <summary>
        /// Same as GetRawValue, applied to slot 1 with data1XSize, data1XScale and data1Type.
        /// </summary>
        public virtual double GetRawValue1(long i, long i1 = 0, long i2 = 0)
        {
            if (i < 0 || i >= data1XSize)
            {
                return 0;
            }

            // Logical-to-physical X mapping for slot 1. It must match the scaling SetData1Size
            // used when the array was allocated.
            if (data1XScale != 1)
            {
                i = (int)(i * data1XScale);
            }

            if (data1Type == DSDataType.Byte)
            {
                return dataB1[i, i1, i2];
            }
            else if (data1Type == DSDataType.Int32)
            {
                return dataI1[i, i1, i2];
            }
            else if (data1Type == DSDataType.Double64)
            {
                return dataD1[i, i1, i2];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Writes to slot 1 under the same rules as SetRawValue. A write outside the logical X
        /// range is dropped.
        /// </summary>
        public virtual void SetRawValue1(double v, long i, long i1 = 0, long i2 = 0)
        {
            if (i < 0 || i >= data1XSize)
            {
                return;
            }

            if (data1XScale != 1)
            {
                i = (int)(i * data1XScale);
            }

            if (data1Type == DSDataType.Byte)
            {
                dataB1[i, i1, i2] = (byte)v;
            }
            else if (data1Type == DSDataType.Int32)
            {
                dataI1[i, i1, i2] = (int)v;
            }
            else if (data1Type == DSDataType.Double64)
            {
                dataD1[i, i1, i2] = v;
            }
        }

        /// <summary>
        /// Same as GetRawValue, applied to slot 2 with data2XSize, data2XScale and data2Type.
        /// </summary>
        public virtual double GetRawValue2(long i, long i1 = 0, long i2 = 0)
        {
            if (i < 0 || i >= data2XSize)
            {
                return 0;
            }

            if (data2XScale != 1)
            {
                i = (int)(i * data2XScale);
            }

            if (data2Type == DSDataType.Byte)
            {
                return dataB2[i, i1, i2];
            }
            else if (data2Type == DSDataType.Int32)
            {
                return dataI2[i, i1, i2];
            }
            else if (data2Type == DSDataType.Double64)
            {
                return dataD2[i, i1, i2];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Writes to slot 2 under the same rules as SetRawValue.
        /// </summary>
        public virtual void SetRawValue2(double v, long i, long i1 = 0, long i2 = 0)
        {
            if (i < 0 || i >= data2XSize)
            {
                return;
            }

            if (data2XScale != 1)
            {
                i = (int)(i * data2XScale);
            }

            if (data2Type == DSDataType.Byte)
            {
                dataB2[i, i1, i2] = (byte)v;
            }
            else if (data2Type == DSDataType.Int32)
            {
                dataI2[i, i1, i2] = (int)v;
            }
            else if (data2Type == DSDataType.Double64)
            {
                dataD2[i, i1, i2] = v;
            }
        }

        /// <summary>
        /// Returns the main slot as doubles. Byte and int grids are widened into a new array, so
        /// edits to the result do not reach the model. The double grid is returned as is, so edits
        /// to it do.
        /// </summary>
        public virtual double[,,] GetData()
        {
            if (dataType == DSDataType.Byte)
            {
                return ConvertByteToDoubleArray(dataB);
            }
            else if (dataType == DSDataType.Int32)
            {
                return ConvertIntToDoubleArray(dataI);
            }
            else if (dataType == DSDataType.Double64)
            {
                return dataD;
            }
            else
            {
                // A type outside the three handled ones yields null, so callers must check before
                // indexing.
                return null;
            }
        }

        /// <summary>
        /// Slot 1 version of GetData, with the same copy-or-share rule per type.
        /// </summary>
        public virtual double[,,] GetData1()
        {
            if (data1Type == DSDataType.Byte)
            {
                return ConvertByteToDoubleArray(dataB1);
            }
            else if (data1Type == DSDataType.Int32)
            {
                return ConvertIntToDoubleArray(dataI1);
            }
            else if (data1Type == DSDataType.Double64)
            {
                return dataD1;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Slot 2 version of GetData, with the same copy-or-share rule per type.
        /// </summary>
        public virtual double[,,] GetData2()
        {
            if (data2Type == DSDataType.Byte)
            {
                return ConvertByteToDoubleArray(dataB2);
            }
            else if (data2Type == DSDataType.Int32)
            {
                return ConvertIntToDoubleArray(dataI2);
            }
            else if (data2Type == DSDataType.Double64)
            {
                return dataD2;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Widens element by element into a new array with exactly the input's three lengths. The
        /// first dimension is therefore the physical X length, not the logical X size.
        /// </summary>
        private double[,,] ConvertIntToDoubleArray(int[,,] val)
        {
            double[,,] rval = new double[val.GetLength(0), val.GetLength(1), val.GetLength(2)];
            for (int i = 0; i < val.GetLength(0); i++)
            {
                for (int j = 0; j < val.GetLength(1); j++)
                {
                    for (int k = 0; k < val.GetLength(2); k++)
                        rval[i, j, k] = val[i, j, k];
                }
            }
            return rval;
        }

        /// <summary>
        /// Byte counterpart of the int conversion, producing values from 0 to 255 as doubles.
        /// </summary>
        private double[,,] ConvertByteToDoubleArray(byte[,,] val)
        {
            double[,,] rval = new double[val.GetLength(0), val.GetLength(1), val.GetLength(2)];
            for (int i = 0; i < val.GetLength(0); i++)
            {
                for (int j = 0; j < val.GetLength(1); j++)
                {
                    for (int k = 0; k < val.GetLength(2); k++)
                        rval[i, j, k] = val[i, j, k];
                }
            }
            return rval;
        }

        /// <summary>
        /// Stores the caller's array itself and takes all three sizes from its lengths. The X size
        /// is the first length as is, with no dataXScale applied, and dataType is left unchanged,
        /// so the values are read back only when the slot's type is Double64.
        /// </summary>
        public virtual void SetData(double[,,] dd)
        {
            dataD = dd;
            dataXSize = dataD.GetLength(0);
            dataYSize = dataD.GetLength(1);
            dataZSize = dataD.GetLength(2);
        }

        /// <summary>
        /// Slot 1 version of SetData. It stores the reference and derives all three slot 1 sizes
        /// from its lengths.
        /// </summary>
        public virtual void SetData1(double[,,] dd)
        {
            dataD1 = dd;
            data1XSize = dataD1.GetLength(0);
            data1YSize = dataD1.GetLength(1);
            data1ZSize = dataD1.GetLength(2);
        }

        /// <summary>
        /// Slot 2 version of SetData. It stores the reference and derives all three slot 2 sizes
        /// from its lengths.
        /// </summary>
        public virtual void SetData2(double[,,] dd)
        {
            dataD2 = dd;
            data2XSize = dataD2.GetLength(0);
            data2YSize = dataD2.GetLength(1);
            data2ZSize = dataD2.GetLength(2);
        }


        /// <summary>
        /// Reports emptiness by checking whether the array of the current type is null. Within this
        /// file only FromHashtable sets an array to null. A type outside the three counts as empty.
        /// </summary>
        public override bool IsDataEmpty()
        {
            if (dataType == DSDataType.Byte)
            {
                return (dataB == null);
            }
            else if (dataType == DSDataType.Int32)
            {
                return (dataI == null);
            }
            else if (dataType == DSDataType.Double64)
            {
                return (this.dataD == null);
            }
            else
            {
                return (true);
            }
        }

        /// <summary>
        /// Slot 1 emptiness test, under the same rules as IsDataEmpty.
        /// </summary>
        public override bool IsData1Empty()
        {
            if (data1Type == DSDataType.Byte)
            {
                return (dataB1 == null);
            }
            else if (data1Type == DSDataType.Int32)
            {
                return (dataI1 == null);
            }
            else if (data1Type == DSDataType.Double64)
            {
                return (dataD1 == null);
            }
            else
            {
                return (true);
            }
        }

        /// <summary>
        /// Slot 2 emptiness test, under the same rules as IsDataEmpty.
        /// </summary>
        public override bool IsData2Empty()
        {
            if (data2Type == DSDataType.Byte)
            {
                return (dataB2 == null);
            }
            else if (data2Type == DSDataType.Int32)
            {
                return (dataI2 == null);
            }
            else if (data2Type == DSDataType.Double64)
            {
                return (this.dataD2 == null);
            }
            else
            {
                return (true);
            }
        }

        /// <summary>
        /// The single-coordinate form reads at y = 0 and z = 0 in world units. Those are mapped
        /// through OScale too, so they become array index 0 only when the Y and Z offsets are 0.
        /// </summary>
        public override double GetData(double x)
        {
            return GetData(x, 0, 0);
        }

        /// <summary>
        /// World coordinates become indices by removing the OScale offset and dividing by its
        /// scale: with OScale.X = 10 and XScale = 2, x = 30 gives index 10. The X index is then
        /// multiplied by dataXScale and truncated. The bounds are tested on the fractional values
        /// against the physical array lengths, and Y and Z are truncated only when indexing, so y =
        /// 2.7 in a grid 3 deep reads row 2, while y = -0.5 is rejected.
        /// </summary>
        public virtual double GetData(double x, double y, double z = 0)
        {
            x = (x - OScale.X) / OScale.XScale;
            y = (y - OScale.Y) / OScale.YScale;
            z = (z - OScale.Z) / OScale.ZScale;

            if (dataXScale != 1)
            {
                x = (int)(x * dataXScale);
            }

            // v starts as InvalidValue, so an out-of-range point or an unknown type falls into the
            // invalid branch below.
            double v = InvalidValue;
            if (dataType == DSDataType.Byte)
            {
                // Both the null check and the range check run against the array's real lengths
                // rather than the logical size fields, so a point outside the physical array never
                // throws.
                if(dataB == null || dataB.GetLength(0) <= x || dataB.GetLength(1) <= y || dataB.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataB[(int)x, (int)y, (int)z];
                }
            }
            else if (dataType == DSDataType.Int32)
            {
                if (dataI == null || dataI.GetLength(0) <= x || dataI.GetLength(1) <= y || dataI.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataI[(int)x, (int)y, (int)z];
                }
            }
            else if (dataType == DSDataType.Double64)
            {
                if (dataD == null || dataD.GetLength(0) <= x || dataD.GetLength(1) <= y || dataD.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataD[(int)x, (int)y, (int)z];
                }
            }

            // When the base class's test flags v as invalid, a v equal to zero comes back as 0 and
            // any other value becomes NaN.
            if (IsInvalidValue(v))
            {
                if (v == 0)
                {
                    return 0;
                }
                return (double.NaN);
            }
            else
            {
                // Valid raw values are mapped out through the value scale and offset: raw 5 with
                // VScale 0.1 and V = -1 gives -0.5.
                return (v * OScale.VScale + OScale.V);
            }
        }

        /// <summary>
        /// Slot 1 single-coordinate read at y = 0 and z = 0 in world units.
        /// </summary>
        public override double GetData1(double x)
        {
            return GetData1(x, 0, 0);
        }

        /// <summary>
        /// Same coordinate mapping, bounds rule and invalid handling as GetData(x, y, z), applied
        /// to slot 1 with data1XScale and data1Type. OScale is shared by all three slots.
        /// </summary>
        public virtual double GetData1(double x, double y = 0, double z = 0)
        {
            x = (x - OScale.X) / OScale.XScale;
            y = (y - OScale.Y) / OScale.YScale;
            z = (z - OScale.Z) / OScale.ZScale;

            if (data1XScale != 1)
            {
                x = (int)(x * data1XScale);
            }

            double v = InvalidValue;
            if (data1Type == DSDataType.Byte)
            {
                if (dataB1 == null || dataB1.GetLength(0) <= x || dataB1.GetLength(1) <= y || dataB1.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataB1[(int)x, (int)y, (int)z];
                }
            }
            else if (data1Type == DSDataType.Int32)
            {
                if (dataI1 == null || dataI1.GetLength(0) <= x || dataI1.GetLength(1) <= y || dataI1.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataI1[(int)x, (int)y, (int)z];
                }
            }
            else if (data1Type == DSDataType.Double64)
            {
                if (dataD1 == null || dataD1.GetLength(0) <= x || dataD1.GetLength(1) <= y || dataD1.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataD1[(int)x, (int)y, (int)z];
                }
            }

            if (IsInvalidValue(v))
            {
                if (v == 0)
                {
                    return 0;
                }
                return (double.NaN);
            }
            else
            {
                return (v * OScale.VScale + OScale.V);
            }
        }

        /// <summary>
        /// Slot 2 single-coordinate read at y = 0 and z = 0 in world units.
        /// </summary>
        public override double GetData2(double x)
        {
            return GetData2(x, 0, 0);
        }

        /// <summary>
        /// Same lookup as GetData(x, y, z), applied to slot 2 with data2XScale and data2Type, still
        /// through OScale.
        /// </summary>
        public virtual double GetData2(double x, double y = 0, double z = 0)
        {
            x = (x - OScale.X) / OScale.XScale;
            y = (y - OScale.Y) / OScale.YScale;
            z = (z - OScale.Z) / OScale.ZScale;

            if (data2XScale != 1)
            {
                x = (int)(x * data2XScale);
            }

            double v = InvalidValue;
            if (data2Type == DSDataType.Byte)
            {
                if (dataB2 == null || dataB2.GetLength(0) <= x || dataB2.GetLength(1) <= y || dataB2.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataB2[(int)x, (int)y, (int)z];
                }
            }
            else if (data2Type == DSDataType.Int32)
            {
                if (dataI2 == null || dataI2.GetLength(0) <= x || dataI2.GetLength(1) <= y || dataI2.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataI2[(int)x, (int)y, (int)z];
                }
            }
            else if (data2Type == DSDataType.Double64)
            {
                if (dataD2 == null || dataD2.GetLength(0) <= x || dataD2.GetLength(1) <= y || dataD2.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataD2[(int)x, (int)y, (int)z];
                }
            }

            if (IsInvalidValue(v))
            {
                if (v == 0)
                {
                    return 0;
                }
                return (double.NaN);
            }
            else
            {
                return (v * OScale.VScale + OScale.V);
            }
        }

        /// <summary>
        /// Same lookup as GetData(x, y, z) on the main slot, except that both the coordinate
        /// mapping in and the value mapping out use RScale instead of OScale. This lets the same
        /// grid be read in a second coordinate system.
        /// </summary>
        public virtual double GetRData(double x, double y = 0, double z = 0)
        {
            x = (x - RScale.X) / RScale.XScale;
            y = (y - RScale.Y) / RScale.YScale;
            z = (z - RScale.Z) / RScale.ZScale;

            if (dataXScale != 1)
            {
                x = (int)(x * dataXScale);
            }

            double v = InvalidValue;
            if (dataType == DSDataType.Byte)
            {
                if (dataB == null || dataB.GetLength(0) <= x || dataB.GetLength(1) <= y || dataB.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataB[(int)x, (int)y, (int)z];
                }
            }
            else if (dataType == DSDataType.Int32)
            {
                if (dataI == null || dataI.GetLength(0) <= x || dataI.GetLength(1) <= y || dataI.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataI[(int)x, (int)y, (int)z];
                }
            }
            else if (dataType == DSDataType.Double64)
            {
                if (dataD == null || dataD.GetLength(0) <= x || dataD.GetLength(1) <= y || dataD.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataD[(int)x, (int)y, (int)z];
                }
            }

            if (IsInvalidValue(v))
            {
                if (v == 0)
                {
                    return 0;
                }
                return (double.NaN);
            }
            else
            {
                // Output mapping through RScale, e.g. raw 4 with RScale.VScale 2 and RScale.V 1
                // gives 9.
                return (v * RScale.VScale + RScale.V);
            }
        }

        /// <summary>
        /// RScale-based read of slot 1, otherwise identical to GetData1(x, y, z).
        /// </summary>
        public virtual double GetRData1(double x, double y = 0, double z = 0)
        {
            x = (x - RScale.X) / RScale.XScale;
            y = (y - RScale.Y) / RScale.YScale;
            z = (z - RScale.Z) / RScale.ZScale;

            if (data1XScale != 1)
            {
                x = (int)(x * data1XScale);
            }

            double v = InvalidValue;
            if (data1Type == DSDataType.Byte)
            {
                if (dataB1 == null || dataB1.GetLength(0) <= x || dataB1.GetLength(1) <= y || dataB1.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataB1[(int)x, (int)y, (int)z];
                }
            }
            else if (data1Type == DSDataType.Int32)
            {
                if (dataI1 == null || dataI1.GetLength(0) <= x || dataI1.GetLength(1) <= y || dataI1.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataI1[(int)x, (int)y, (int)z];
                }
            }
            else if (data1Type == DSDataType.Double64)
            {
                if (dataD1 == null || dataD1.GetLength(0) <= x || dataD1.GetLength(1) <= y || dataD1.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataD1[(int)x, (int)y, (int)z];
                }
            }

            if (IsInvalidValue(v))
            {
                if (v == 0)
                {
                    return 0;
                }
                return (double.NaN);
            }
            else
            {
                return (v * RScale.VScale + RScale.V);
            }
        }

        /// <summary>
        /// RScale-based read of slot 2, otherwise identical to GetData2(x, y, z).
        /// </summary>
        public virtual double GetRData2(double x, double y = 0, double z = 0)
        {
            x = (x - RScale.X) / RScale.XScale;
            y = (y - RScale.Y) / RScale.YScale;
            z = (z - RScale.Z) / RScale.ZScale;

            if (data2XScale != 1)
            {
                x = (int)(x * data2XScale);
            }

            double v = InvalidValue;
            if (data2Type == DSDataType.Byte)
            {
                if (dataB2 == null || dataB2.GetLength(0) <= x || dataB2.GetLength(1) <= y || dataB2.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataB2[(int)x, (int)y, (int)z];
                }
            }
            else if (data2Type == DSDataType.Int32)
            {
                if (dataI2 == null || dataI2.GetLength(0) <= x || dataI2.GetLength(1) <= y || dataI2.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataI2[(int)x, (int)y, (int)z];
                }
            }
            else if (data2Type == DSDataType.Double64)
            {
                if (dataD2 == null || dataD2.GetLength(0) <= x || dataD2.GetLength(1) <= y || dataD2.GetLength(2) <= z || x < 0 || y < 0 || z < 0)
                {
                    v = InvalidValue;
                }
                else
                {
                    v = dataD2[(int)x, (int)y, (int)z];
                }
            }

            if (IsInvalidValue(v))
            {
                if (v == 0)
                {
                    return 0;
                }
                return (double.NaN);
            }
            else
            {
                return (v * RScale.VScale + RScale.V);
            }
        }


        /// <summary>
        /// Resizes the main slot to a logical X size of x1. Only the array of the current type is
        /// reallocated, with a physical X length of x1 times dataXScale, truncated: x1 = 100 with
        /// scale 0.5 allocates 50 rows. The sizes are updated only inside a type branch, so an
        /// unknown type changes nothing.
        /// </summary>
        public virtual void SetDataSize(int x1, int y = 1, int z = 1)
        {
            int xx = x1;
            if (dataXScale != 1)
            {
                xx = (int)(xx * dataXScale);
            }

            if (dataType == DSDataType.Byte)
            {
                // The new array is zero-filled by the runtime, so any cells the copy below does
                // not reach read as 0.
                byte[,,] d = new byte[xx, y, z];
                // A logical X or Y size of zero or less means nothing has been stored yet, so the
                // fresh array is taken without copying. The Z size is not part of this test.
                if (dataXSize <= 0 || dataYSize <= 0)
                {
                    dataB = d;
                    dataXSize = x1;
                    dataYSize = y;
                    dataZSize = z;
                    return;
                }
                // Copies the overlap of the old and new arrays in every dimension, leaving new
                // cells at zero and dropping cells past the new bounds. Going from physical 4x3x1
                // to 6x2x1 copies 4x2x1.
                long v = xx; if (v > dataB.GetLength(0)) v = dataB.GetLength(0);
                long v1 = y; if (v1 > dataB.GetLength(1)) v1 = dataB.GetLength(1);
                long v2 = z; if (v2 > dataB.GetLength(2)) v2 = dataB.GetLength(2);
                for (int i = 0; i < v; i++)
                {
                    for (int j = 0; j < v1; j++)
                    {
                        for (int k = 0; k < v2; k++)
                        {
                            d[i, j, k] = dataB[i, j, k];
                        }
                    }
                }
                // The logical sizes are stored unscaled, so the range checks in the raw accessors
                // compare against x1, not against the physical length.
                dataB = d;
                dataXSize = x1;
                dataYSize = y;
                dataZSize = z;
            }
            else if (dataType == DSDataType.Int32)
            {
                // Int branch, following the same allocate, first-use and overlap-copy steps as the
                // byte branch.
                int[,,] d = new int[xx, y, z];
                if (dataXSize <= 0 || dataYSize <= 0)
                {
                    dataI = d;
                    dataXSize = x1;
                    dataYSize = y;
                    dataZSize = z;
                    return;
                }
                long v = xx; if (v > dataI.GetLength(0)) v = dataI.GetLength(0);
                long v1 = y; if (v1 > dataI.GetLength(1)) v1 = dataI.GetLength(1);
                long v2 = z; if (v2 > dataI.GetLength(2)) v2 = dataI.GetLength(2);
                for (int i = 0; i < v; i++)
                {
                    for (int j = 0; j < v1; j++)
                    {
                        for (int k = 0; k < v2; k++)
                        {
                            d[i, j, k] = dataI[i, j, k];
                        }
                    }
                }
                dataI = d;
                dataXSize = x1;
                dataYSize = y;
                dataZSize = z;
            }
            else if (dataType == DSDataType.Double64)
            {
                // Double branch, following the same steps. Any array given earlier through SetData
                // is dropped here in favour of the new copy.
                double[,,] d = new double[xx, y, z];
                if (dataXSize <= 0 || dataYSize <= 0)
                {
                    dataD = d;
                    dataXSize = x1;
                    dataYSize = y;
                    dataZSize = z;
                    return;
                }
                long v = xx; if (v > dataD.GetLength(0)) v = dataD.GetLength(0);
                long v1 = y; if (v1 > dataD.GetLength(1)) v1 = dataD.GetLength(1);
                long v2 = z; if (v2 > dataD.GetLength(2)) v2 = dataD.GetLength(2);
                for (int i = 0; i < v; i++)
                {
                    for (int j = 0; j < v1; j++)
                    {
                        for (int k = 0; k < v2; k++)
                        {
                            d[i, j, k] = dataD[i, j, k];
                        }
                    }
                }
                dataD = d;
                dataXSize = x1;
                dataYSize = y;
                dataZSize = z;
            }
        }

        /// <summary>
        /// Slot 1 resize, under the same rules as SetDataSize but driven by data1XScale, data1Type
        /// and the slot 1 sizes.
        /// </summary>
        public virtual void SetData1Size(int x1, int y = 1, int z = 1)
        {
            int xx = x1;
            if (data1XScale != 1)
            {
                xx = (int)(xx * data1XScale);
            }

            if (data1Type == DSDataType.Byte)
            {
                byte[,,] d = new byte[xx, y, z];
                // No copy on first sizing of slot 1, detected through its X or Y size being zero
                // or less.
                if (data1XSize <= 0 || data1YSize <= 0)
                {
                    dataB1 = d;
                    data1XSize = x1;
                    data1YSize = y;
                    data1ZSize = z;
                    return;
                }
                // The copy of slot 1 is bounded by the smaller of the old and new lengths in each
                // dimension.
                long v = xx; if (v > dataB1.GetLength(0)) v = dataB1.GetLength(0);
                long v1 = y; if (v1 > dataB1.GetLength(1)) v1 = dataB1.GetLength(1);
                long v2 = z; if (v2 > dataB1.GetLength(2)) v2 = dataB1.GetLength(2);
                for (int i = 0; i < v; i++)
                {
                    for (int j = 0; j < v1; j++)
                    {
                        for (int k = 0; k < v2; k++)
                        {
                            d[i, j, k] = dataB1[i, j, k];
                        }
                    }
                }
                dataB1 = d;
                data1XSize = x1;
                data1YSize = y;
                data1ZSize = z;
            }
            else if (data1Type == DSDataType.Int32)
            {
                int[,,] d = new int[xx, y, z];
                if (data1XSize <= 0 || data1YSize <= 0)
                {
                    dataI1 = d;
                    data1XSize = x1;
                    data1YSize = y;
                    data1ZSize = z;
                    return;
                }
                long v = xx; if (v > dataI1.GetLength(0)) v = dataI1.GetLength(0);
                long v1 = y; if (v1 > dataI1.GetLength(1)) v1 = dataI1.GetLength(1);
                long v2 = z; if (v2 > dataI1.GetLength(2)) v2 = dataI1.GetLength(2);
                for (int i = 0; i < v; i++)
                {
                    for (int j = 0; j < v1; j++)
                    {
                        for (int k = 0; k < v2; k++)
                        {
                            d[i, j, k] = dataI1[i, j, k];
                        }
                    }
                }
                dataI1 = d;
                data1XSize = x1;
                data1YSize = y;
                data1ZSize = z;
            }
            else if (data1Type == DSDataType.Double64)
            {
                double[,,] d = new double[xx, y, z];
                if (data1XSize <= 0 || data1YSize <= 0)
                {
                    dataD1 = d;
                    data1XSize = x1;
                    data1YSize = y;
                    data1ZSize = z;
                    return;
                }
                long v = xx; if (v > dataD1.GetLength(0)) v = dataD1.GetLength(0);
                long v1 = y; if (v1 > dataD1.GetLength(1)) v1 = dataD1.GetLength(1);
                long v2 = z; if (v2 > dataD1.GetLength(2)) v2 = dataD1.GetLength(2);
                for (int i = 0; i < v; i++)
                {
                    for (int j = 0; j < v1; j++)
                    {
                        for (int k = 0; k < v2; k++)
                        {
                            d[i, j, k] = dataD1[i, j, k];
                        }
                    }
                }
                dataD1 = d;
                data1XSize = x1;
                data1YSize = y;
                data1ZSize = z;
            }
        }

        /// <summary>
        /// Slot 2 resize, under the same rules as SetDataSize but driven by data2XScale, data2Type
        /// and the slot 2 sizes.
        /// </summary>
        public virtual void SetData2Size(int x1, int y = 1, int z = 1)
        {
            int xx = x1;
            if (data2XScale != 1)
            {
                xx = (int)(xx * data2XScale);
            }

            if (data2Type == DSDataType.Byte)
            {
                byte[,,] d = new byte[xx, y, z];
                // No copy on first sizing of slot 2.
                if (data2XSize <= 0 || data2YSize <= 0)
                {
                    dataB2 = d;
                    data2XSize = x1;
                    data2YSize = y;
                    data2ZSize = z;
                    return;
                }
                long v = xx; if (v > dataB2.GetLength(0)) v = dataB2.GetLength(0);
                long v1 = y; if (v1 > dataB2.GetLength(1)) v1 = dataB2.GetLength(1);
                long v2 = z; if (v2 > dataB2.GetLength(2)) v2 = dataB2.GetLength(2);
                for (int i = 0; i < v; i++)
                {
                    for (int j = 0; j < v1; j++)
                    {
                        for (int k = 0; k < v2; k++)
                        {
                            d[i, j, k] = dataB2[i, j, k];
                        }
                    }
                }
                dataB2 = d;
                data2XSize = x1;
                data2YSize = y;
                data2ZSize = z;
            }
            else if (data2Type == DSDataType.Int32)
            {
                int[,,] d = new int[xx, y, z];
                if (data2XSize <= 0 || data2YSize <= 0)
                {
                    dataI2 = d;
                    data2XSize = x1;
                    data2YSize = y;
                    data2ZSize = z;
                    return;
                }
                long v = xx; if (v > dataI2.GetLength(0)) v = dataI2.GetLength(0);
                long v1 = y; if (v1 > dataI2.GetLength(1)) v1 = dataI2.GetLength(1);
                long v2 = z; if (v2 > dataI2.GetLength(2)) v2 = dataI2.GetLength(2);
                for (int i = 0; i < v; i++)
                {
                    for (int j = 0; j < v1; j++)
                    {
                        for (int k = 0; k < v2; k++)
                        {
                            d[i, j, k] = dataI2[i, j, k];
                        }
                    }
                }
                dataI2 = d;
                data2XSize = x1;
                data2YSize = y;
                data2ZSize = z;
            }
            else if (data2Type == DSDataType.Double64)
            {
                double[,,] d = new double[xx, y, z];
                if (data2XSize <= 0 || data2YSize <= 0)
                {
                    dataD2 = d;
                    data2XSize = x1;
                    data2YSize = y;
                    data2ZSize = z;
                    return;
                }
                long v = xx; if (v > dataD2.GetLength(0)) v = dataD2.GetLength(0);
                long v1 = y; if (v1 > dataD2.GetLength(1)) v1 = dataD2.GetLength(1);
                long v2 = z; if (v2 > dataD2.GetLength(2)) v2 = dataD2.GetLength(2);
                for (int i = 0; i < v; i++)
                {
                    for (int j = 0; j < v1; j++)
                    {
                        for (int k = 0; k < v2; k++)
                        {
                            d[i, j, k] = dataD2[i, j, k];
                        }
                    }
                }
                dataD2 = d;
                data2XSize = x1;
                data2YSize = y;
                data2ZSize = z;
            }
        }

        /// <summary>
        /// Adds nothing to the base initialization.
        /// </summary>
        public override void InitComponent()
        {
            base.InitComponent();
        }


        /// <summary>
        /// Each size setter truncates the new value to int and calls the slot's resize method with
        /// its other two current sizes. The array is reallocated and the old data kept where it
        /// overlaps, and the field is then set to the same value.
        /// </summary>
        public override long DataXSize {
            get => dataXSize;
            set
            {
                SetDataSize((int)value, (int)dataYSize, (int)dataZSize);
                dataXSize = value;
            }
        }

        /// <summary>
        /// Changing Y keeps the current X and Z, and data within the smaller Y range survives.
        /// </summary>
        public virtual long DataYSize {
            get => dataYSize;
            set
            {
                SetDataSize((int)dataXSize, (int)value, (int)dataZSize);
                dataYSize = value;
            }
        }

        /// <summary>
        /// Changing Z keeps the current X and Y.
        /// </summary>
        public virtual long DataZSize {
            get => dataZSize;
            set
            {
                SetDataSize((int)dataXSize, (int)dataYSize, (int)value);
                dataZSize = value;
            }
        }

        /// <summary>
        /// Slot 1 X size, applied through SetData1Size so the physical length follows data1XScale.
        /// </summary>
        public override long Data1XSize {
            get => data1XSize;
            set
            {
                SetData1Size((int)value, (int)data1YSize, (int)data1ZSize);
                data1XSize = value;
            }
        }

        /// <summary>
        /// Slot 1 Y size, resizing with the current slot 1 X and Z.
        /// </summary>
        public virtual long Data1YSize 
        {
            get => data1YSize;
            set
            {
                SetData1Size((int)data1XSize, (int)value, (int)data1ZSize);
                data1YSize = value;
            }
        }

        /// <summary>
        /// Slot 1 Z size, resizing with the current slot 1 X and Y.
        /// </summary>
        public virtual long Data1ZSize 
        {
            get => data1ZSize;
            set
            {
                SetData1Size((int)data1XSize, (int)data1YSize, (int)value);
                data1ZSize = value;
            }
        }

        /// <summary>
        /// Slot 2 X size, applied through SetData2Size so the physical length follows data2XScale.
        /// </summary>
        public override long Data2XSize {
            get => data2XSize;
            set
            {
                SetData2Size((int)value, (int)data2YSize, (int)data2ZSize);
                data2XSize = value;
            }
        }

        /// <summary>
        /// Slot 2 Y size, resizing with the current slot 2 X and Z.
        /// </summary>
        public virtual long Data2YSize {
            get => data2YSize;
            set
            {
                SetData2Size((int)data2XSize, (int)value, (int)data2ZSize);
                data2YSize = value;
            }
        }

        /// <summary>
        /// Slot 2 Z size, resizing with the current slot 2 X and Y.
        /// </summary>
        public virtual long Data2ZSize {
            get => data2ZSize;
            set
            {
                SetData2Size((int)data2XSize, (int)data2YSize, (int)value);
                data2ZSize = value;
            }
        }

        /// <summary>
        /// Builds a fresh 3-D model through the parameterless constructor, so no context is
        /// attached, and fills it with CopyTo. The cast relies on CopyTo handing back a
        /// DSGVModelData3D.
        /// </summary>
        public override DSGVModelData Copy()
        {
            DSGVModelData3D g = new DSGVModelData3D();
            g = (DSGVModelData3D)CopyTo(g);
            return g;
        }

        /// <summary>
        /// The base class copies its own state first, and a target that is not a DSGVModelData3D
        /// receives only that. The Y and Z sizes go through the property setters, which reallocate
        /// the target's arrays for its current types. Those arrays are then replaced by the
        /// source's array references, so the source and the copy share the same grids and a write
        /// through either is seen by both.
        /// </summary>
        public override DSGVModelData CopyTo(DSGVModelData g2)
        {
            DSGVModelData3D g = this;

            g2 = base.CopyTo(g2);

            if (!(g2 is DSGVModelData3D))
            {
                return g2;
            }

            // g is the source and g1 is the same target object seen as this class.
            DSGVModelData3D g1 = ((DSGVModelData3D)g2);

            // Each of these six assignments reallocates a target array. The results are discarded
            // once the array references below are assigned.
            g1.DataYSize = g.DataYSize;
            g1.Data1YSize = g.Data1YSize;
            g1.Data2YSize = g.Data2YSize;
            g1.DataZSize = g.DataZSize;
            g1.Data1ZSize = g.Data1ZSize;
            g1.Data2ZSize = g.Data2ZSize;

            // All nine references are copied regardless of type, so switching the copy's type
            // later still finds the source's other arrays.
            g1.dataB = g.dataB;
            g1.dataI = g.dataI;
            g1.dataD = g.dataD;

            g1.dataB1 = g.dataB1;
            g1.dataI1 = g.dataI1;
            g1.dataD1 = g.dataD1;

            g1.dataB2 = g.dataB2;
            g1.dataI2 = g.dataI2;
            g1.dataD2 = g.dataD2;

            return g1;
        }


        /// <summary>
        /// Extends the base table with the runtime class name, the six Y and Z sizes, and, for each
        /// slot, only the array of its current type. That array is encoded by DSConvert and stored
        /// as Base64 text under a key naming the type and slot, such as DataI1. A null array is
        /// stored as a null entry so FromHashtable can restore it as null.
        /// </summary>
        public override DSHashtable ToHashtable()
        {
            DSHashtable rval = base.ToHashtable();

            // Stores the full name of the runtime type, so a subclass instance records its own
            // class.
            rval["ClassType"] = this.GetType().ToString();
            rval["DataYSize"] = this.DataYSize;
            rval["Data1YSize"] = this.Data1YSize;
            rval["Data2YSize"] = this.Data2YSize;
            rval["DataZSize"] = this.DataZSize;
            rval["Data1ZSize"] = this.Data1ZSize;
            rval["Data2ZSize"] = this.Data2ZSize;

            // serialize arrays
            if (dataType == DSDataType.Byte)
            {
                if(dataB != null)
                {
                    // The encoder receives the logical X, Y and Z sizes rather than the array's
                    // physical lengths.
                    rval["DataB"] = Convert.ToBase64String(DSConvert.EncodeArray3Byte(dataB, dataType, 1, (int)this.DataXSize, (int)this.DataYSize, (int)this.DataZSize));
                }
                else
                {
                    rval["DataB"] = null;
                }
            }
            else if (dataType == DSDataType.Int32)
            {
                if (dataI != null)
                {
                    rval["DataI"] = Convert.ToBase64String(DSConvert.EncodeArray3Int(dataI, dataType, 1, (int)this.DataXSize, (int)this.DataYSize, (int)this.DataZSize));
                }
                else
                {
                    rval["DataI"] = null;
                }
            }
            else if (dataType == DSDataType.Double64)
            {
                if (dataD != null)
                {
                    rval["DataD"] = Convert.ToBase64String(DSConvert.EncodeArray3Double(dataD, dataType, 1, (int)this.DataXSize, (int)this.DataYSize, (int)this.DataZSize));
                }
                else
                {
                    rval["DataD"] = null;
                }
            }

            // Slot 1 is encoded with slot 1's own sizes under a key chosen by data1Type.
            if (data1Type == DSDataType.Byte)
            {
                if (dataB1 != null)
                {
                    rval["DataB1"] = Convert.ToBase64String(DSConvert.EncodeArray3Byte(dataB1, dataType, 1, (int)this.Data1XSize, (int)this.Data1YSize, (int)this.Data1ZSize));
                }
                else
                {
                    rval["DataB1"] = null;
                }
            }
            else if (data1Type == DSDataType.Int32)
            {
                if (dataI1 != null)
                {
                    rval["DataI1"] = Convert.ToBase64String(DSConvert.EncodeArray3Int(dataI1, dataType, 1, (int)this.Data1XSize, (int)this.Data1YSize, (int)this.Data1ZSize));
                }
                else
                {
                    rval["DataI1"] = null;
                }
            }
            else if (data1Type == DSDataType.Double64)
            {
                if (dataD1 != null)
                {
                    rval["DataD1"] = Convert.ToBase64String(DSConvert.EncodeArray3Double(dataD1, dataType, 1, (int)this.Data1XSize, (int)this.Data1YSize, (int)this.Data1ZSize));
                }
                else
                {
                    rval["DataD1"] = null;
                }
            }

            // Slot 2 is encoded with slot 2's own sizes under a key chosen by data2Type.
            if (data2Type == DSDataType.Byte)
            {
                if (dataB2 != null)
                {
                    rval["DataB2"] = Convert.ToBase64String(DSConvert.EncodeArray3Byte(dataB2, dataType, 1, (int)this.Data2XSize, (int)this.Data2YSize, (int)this.Data2ZSize));
                }
                else
                {
                    rval["DataB2"] = null;
                }
            }
            else if (data2Type == DSDataType.Int32)
            {
                if (dataI2 != null)
                {
                    rval["DataI2"] = Convert.ToBase64String(DSConvert.EncodeArray3Int(dataI2, dataType, 1, (int)this.Data2XSize, (int)this.Data2YSize, (int)this.Data2ZSize));
                }
                else
                {
                    rval["DataI2"] = null;
                }
            }
            else if (data2Type == DSDataType.Double64)
            {
                if (dataD2 != null)
                {
                    rval["DataD2"] = Convert.ToBase64String(DSConvert.EncodeArray3Double(dataD2, dataType, 1, (int)this.Data2XSize, (int)this.Data2YSize, (int)this.Data2ZSize));
                }
                else
                {
                    rval["DataD2"] = null;
                }
            }

            return rval;
        }

        /// <summary>
        /// Restores state written by ToHashtable: the base fields first, then the Y and Z sizes,
        /// then the arrays. Each size assignment runs its property setter and reallocates the array
        /// of that slot's type, which a decoded array then replaces. Because only the key of the
        /// current type is read, the slot types must already be correct when the arrays are
        /// decoded.
        /// </summary>
        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);

            // A null table is still passed to the base first, and nothing more is done here.
            if (ht == null)
            {
                return;
            }

            // The size keys are optional. Each one present is converted to a long and applied
            // through its property, which reallocates the matching array.
            if (ht.ContainsKey("DataYSize"))
            {
                this.DataYSize = DSConvert.ToInt64(ht["DataYSize"], 0);
            }

            if (ht.ContainsKey("Data1YSize"))
            {
                this.Data1YSize = DSConvert.ToInt64(ht["Data1YSize"], 0);
            }

            if (ht.ContainsKey("Data2YSize"))
            {
                this.Data2YSize = DSConvert.ToInt64(ht["Data2YSize"], 0);
            }

            if (ht.ContainsKey("DataZSize"))
            {
                this.DataZSize = DSConvert.ToInt64(ht["DataZSize"], 0);
            }

            if (ht.ContainsKey("Data1ZSize"))
            {
                this.Data1ZSize = DSConvert.ToInt64(ht["Data1ZSize"], 0);
            }

            if (ht.ContainsKey("Data2ZSize"))
            {
                this.Data2ZSize = DSConvert.ToInt64(ht["Data2ZSize"], 0);
            }

            // deserialize arrays
            if (dataType == DSDataType.Byte)
            {
                // A missing key leaves the array produced by the resizing above.
                if (ht.ContainsKey("DataB"))
                {
                    if (ht["DataB"] != null)
                    {
                        // A decode failure is swallowed, and the array keeps whatever the resizing
                        // above left in it.
                        try
                        {
                            // Spaces are turned back into '+' before Base64 decoding, since Base64
                            // text never contains spaces, while '+' can become a space when text
                            // passes through URL-style encoding. The sizes given to the decoder
                            // are the ones just restored.
                            dataB = DSConvert.DecodeArray3Byte(Convert.FromBase64String(DSConvert.GetString(ht["DataB"]).Replace(" ", "+")), dataType, 1, (int)this.DataXSize, (int)this.DataYSize, (int)this.DataZSize);
                        }
                        catch { }
                    }
                    else
                    {
                        // A null entry leaves the slot with a null array, which IsDataEmpty then
                        // reports as empty.
                        dataB = null;
                    }
                }
            }
            else if (dataType == DSDataType.Int32)
            {
                if (ht.ContainsKey("DataI"))
                {
                    if (ht["DataI"] != null)
                    {
                        try
                        {
                            dataI = DSConvert.DecodeArray3Int(Convert.FromBase64String(DSConvert.GetString(ht["DataI"]).Replace(" ", "+")), dataType, 1, (int)this.DataXSize, (int)this.DataYSize, (int)this.DataZSize);
                        }
                        catch { }
                    }
                    else
                    {
                        dataI = null;
                    }
                }
            }
            else if (dataType == DSDataType.Double64)
            {
                if (ht.ContainsKey("DataD"))
                {
                    if (ht["DataD"] != null)
                    {
                        try
                        {
                            dataD = DSConvert.DecodeArray3Double(Convert.FromBase64String(DSConvert.GetString(ht["DataD"]).Replace(" ", "+")), dataType, 1, (int)this.DataXSize, (int)this.DataYSize, (int)this.DataZSize);
                        }
                        catch { }
                    }
                    else
                    {
                        dataD = null;
                    }
                }
            }

            // Slot 1 decoding, using the slot 1 sizes and a key chosen by data1Type.
            if (data1Type == DSDataType.Byte)
            {
                if (ht.ContainsKey("DataB1"))
                {
                    if (ht["DataB1"] != null)
                    {
                        try
                        {
                            dataB1 = DSConvert.DecodeArray3Byte(Convert.FromBase64String(DSConvert.GetString(ht["DataB1"]).Replace(" ", "+")), dataType, 1, (int)this.Data1XSize, (int)this.Data1YSize, (int)this.Data1ZSize);
                        }
                        catch { }
                    }
                    else
                    {
                        dataB1 = null;
                    }
                }
            }
            else if (data1Type == DSDataType.Int32)
            {
                if (ht.ContainsKey("DataI1"))
                {
                    if (ht["DataI1"] != null)
                    {
                        try
                        {
                            dataI1 = DSConvert.DecodeArray3Int(Convert.FromBase64String(DSConvert.GetString(ht["DataI1"]).Replace(" ", "+")), dataType, 1, (int)this.Data1XSize, (int)this.Data1YSize, (int)this.Data1ZSize);
                        }
                        catch { }
                    }
                    else
                    {
                        dataI1 = null;
                    }
                }
            }
            else if (data1Type == DSDataType.Double64)
            {
                if (ht.ContainsKey("DataD1"))
                {
                    if (ht["DataD1"] != null)
                    {
                        try
                        {
                            dataD1 = DSConvert.DecodeArray3Double(Convert.FromBase64String(DSConvert.GetString(ht["DataD1"]).Replace(" ", "+")), dataType, 1, (int)this.Data1XSize, (int)this.Data1YSize, (int)this.Data1ZSize);
                        }
                        catch { }
                    }
                    else
                    {
                        dataD1 = null;
                    }
                }
            }

            // Slot 2 decoding, using the slot 2 sizes and a key chosen by data2Type.
            if (data2Type == DSDataType.Byte)
            {
                if (ht.ContainsKey("DataB2"))
                {
                    if (ht["DataB2"] != null)
                    {
                        try
                        {
                            dataB2 = DSConvert.DecodeArray3Byte(Convert.FromBase64String(DSConvert.GetString(ht["DataB2"]).Replace(" ", "+")), dataType, 1, (int)this.Data2XSize, (int)this.Data2YSize, (int)this.Data2ZSize);
                        }
                        catch { }
                    }
                    else
                    {
                        dataB2 = null;
                    }
                }
            }
            else if (data2Type == DSDataType.Int32)
            {
                if (ht.ContainsKey("DataI2"))
                {
                    if (ht["DataI2"] != null)
                    {
                        try
                        {
                            dataI2 = DSConvert.DecodeArray3Int(Convert.FromBase64String(DSConvert.GetString(ht["DataI2"]).Replace(" ", "+")), dataType, 1, (int)this.Data2XSize, (int)this.Data2YSize, (int)this.Data2ZSize);
                        }
                        catch { }
                    }
                    else
                    {
                        dataI2 = null;
                        // Returning here ends the method, as nothing follows the slot 2 block.
                        return;
                    }
                }
            }
            else if (data2Type == DSDataType.Double64)
            {
                if (ht.ContainsKey("DataD2"))
                {
                    if (ht["DataD2"] != null)
                    {
                        try
                        {
                            dataD2 = DSConvert.DecodeArray3Double(Convert.FromBase64String(DSConvert.GetString(ht["DataD2"]).Replace(" ", "+")), dataType, 1, (int)this.Data2XSize, (int)this.Data2YSize, (int)this.Data2ZSize);
                        }
                        catch { }
                    }
                    else
                    {
                        dataD2 = null;
                        return;
                    }
                }
            }
        }
    }
}
