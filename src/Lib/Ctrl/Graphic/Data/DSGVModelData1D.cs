/*
 * Stores up to four one-dimensional series (a main one plus series 1, 2 and 3) and lets callers
 * read and write them as doubles, whatever element type each series is held in. Each series keeps
 * one list per element type (byte, ushort, int, double, object), and the series' type field
 * decides which list every getter, setter, resize and serializer touches. Index-based accessors
 * check the index against the series' size field and then multiply it by the series' X scale.
 * Coordinate-based accessors first map the coordinate through OScale or RScale and then map the
 * stored value back out. ToHashtable and FromHashtable move the active list of each series to and
 * from base64 strings keyed by series and type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic.Data {


    /// <summary>
    /// The type fields dataType, data1Type, data2Type and data3Type act as selectors: a series only
    /// ever reads or writes the list that matches its current type, and the other lists of that
    /// series are left alone. Changing a type field without filling the matching list makes later
    /// reads use whatever that list holds, possibly null.
    /// </summary>
    public class DSGVModelData1D : DSGVModelData {
        /// <summary>
        /// The main series lists start as one-element arrays rather than null, so a main-series
        /// read at index 0 finds an element before any data has been assigned. Dispose restores
        /// this same one-element state.
        /// </summary>
        protected IList<byte> dataB = new byte[1];
        protected IList<ushort> dataW = new ushort[1];
        protected IList<int> dataI = new int[1];
        protected IList<double> dataD = new double[1];
        protected IList<object> dataO = new object[1];

        /// <summary>
        /// Series 1 to 3 start with no storage at all. Their lists must be supplied by a setter, a
        /// resize or FromHashtable before the raw getters index into them.
        /// </summary>
        protected IList<byte> dataB1 = null;
        protected IList<byte> dataB2 = null;
        protected IList<byte> dataB3 = null;

        protected IList<ushort> dataW1 = null;
        protected IList<ushort> dataW2 = null;
        protected IList<ushort> dataW3 = null;

        protected IList<int> dataI1 = null;
        protected IList<int> dataI2 = null;
        protected IList<int> dataI3 = null;

        protected IList<double> dataD1 = null;
        protected IList<double> dataD2 = null;
        protected IList<double> dataD3 = null;

        protected IList<object> dataO1 = null;
        protected IList<object> dataO2 = null;
        protected IList<object> dataO3 = null;

        /// <summary>
        /// Each constructor sets Mode to 1; the context overload also passes the context on to the
        /// base class.
        /// </summary>
        public DSGVModelData1D(IDSContext context):base(context) {
            Mode= 1;
        }
        public DSGVModelData1D() {
            Mode= 1;
        }
        /// <summary>
        /// Float32 has no backing list in this class; there is no float field. Each Float32 type is
        /// therefore promoted to Double64 before being stored, so a series declared as Float32 is
        /// held and read through its double list.
        /// </summary>
        public DSGVModelData1D(DSDataType dataT, DSDataType data1T, DSDataType data2T, DSDataType data3T) {
            Mode= 1;
            // For example, new DSGVModelData1D(Float32, Byte, Float32, Int32) stores the types
            // Double64, Byte, Double64 and Int32.
            if (dataT==DSDataType.Float32) {
                dataT = DSDataType.Double64;
            }
            if (data1T==DSDataType.Float32) {
                data1T = DSDataType.Double64;
            }
            if (data2T==DSDataType.Float32) {
                data2T = DSDataType.Double64;
            }
            if (data3T==DSDataType.Float32) {
                data3T = DSDataType.Double64;
            }
            dataType = dataT;
            data1Type = data1T;
            data2Type = data2T;
            data3Type = data3T;
        }
        /// <summary>
        /// Same promotion as the four-type constructor, but data3Type is not assigned and keeps the
        /// base class's value.
        /// </summary>
        public DSGVModelData1D(DSDataType dataT, DSDataType data1T, DSDataType data2T) {
            Mode= 1;
            if (dataT==DSDataType.Float32) {
                dataT = DSDataType.Double64;
            }
            if (data1T==DSDataType.Float32) {
                data1T = DSDataType.Double64;
            }
            if (data2T==DSDataType.Float32) {
                data2T = DSDataType.Double64;
            }
            dataType = dataT;
            data1Type = data1T;
            data2Type = data2T;
        }
        /// <summary>
        /// Drops every series' storage: the main byte, ushort, int and double lists go back to
        /// fresh one-element arrays, series 1 to 3 go to null, and then the base class disposes.
        /// After this, reads on series 1 to 3 that index their list directly will fail unless new
        /// data is assigned first.
        /// </summary>
        protected override void Dispose(bool disposing) {
            
            dataB = new byte[1];
            dataB1 = null;
            dataB2 = null;
            dataB3 = null;
            
            dataW = new ushort[1];
            dataW1 = null;
            dataW2 = null;
            dataW3 = null;
            
            dataI = new int[1];
            dataI1 = null;
            dataI2 = null;
            dataI3 = null;
            
            dataD = new double[1];
            dataD1 = null;
            dataD2 = null;
            dataD3 = null;
            
            // The base call comes last, so the lists are already released when the base class's
            // own cleanup runs.
            base.Dispose(disposing);
        }
        /// <summary>
        /// Unlike the constructors, this setter does not promote Float32 to Double64 and does not
        /// resize or convert any list. It only changes which list later calls select, so the
        /// matching list must already hold the data.
        /// </summary>
        public virtual void SetDataType(DSDataType dataT, DSDataType data1T, DSDataType data2T, DSDataType data3T) {
            dataType = dataT;
            data1Type = data1T;
            data2Type = data2T;
            data3Type = data3T;
        }
        /// <summary>
        /// Three-series form; data3Type is left unchanged.
        /// </summary>
        public virtual  void SetDataType(DSDataType dataT, DSDataType data1T, DSDataType data2T) {
            dataType = dataT;
            data1Type = data1T;
            data2Type = data2T;
        }
        /// <summary>
        /// Only index0 is used, so this indexer treats the model as one-dimensional. Any value
        /// passed for index1, index2 or index3 is ignored, and both get and set go through the main
        /// series' raw accessors.
        /// </summary>
        public override double this[long index0, long index1 = 0, long index2 = 0, long index3 = 0] {
            get {
                return GetRawValue(index0);
            }
            set {
                SetRawValue(value, index0);
            }
        }

        /// <summary>
        /// Reads one main-series element as a double. The range check uses the logical size
        /// dataXSize, not the list's Count. Only after the check is the index scaled by dataXScale
        /// to reach the physical list position. Types that match no branch read as 0.
        /// </summary>
        public override double GetRawValue(long l) {
            int i = (int)l;
            // The range check comes before scaling. With dataXSize 10 and dataXScale 0.5, an index
            // of 10 returns 0 here, while an index of 9 passes and becomes physical index (int)4.5
            // = 4.
            if (i < 0||i>=dataXSize) {
                return 0;
            }
            // The scaled index is truncated toward zero. For example, dataXScale 0.25 maps logical
            // indices 0 to 3 all onto physical element 0, so several logical indices can share one
            // stored value.
            if (dataXScale!=1) {
                i = (int)(i * dataXScale);
            }
            if (dataType==DSDataType.Byte) {
                return dataB[i];
            }
            else if (dataType==DSDataType.UInt16) {
                return dataW[i];
            }
            else if (dataType==DSDataType.Int32) {
                return dataI[i];
            }
            else if (dataType==DSDataType.Double64) {
                return dataD[i];
            }
            else if (dataType==DSDataType.Object || dataType==DSDataType.DSData) {
                return this.GetDoubleFromObj(dataO[i]);
            }
            else {
                return 0;
            }
        }
        /// <summary>
        /// Returns the stored object only for Object or DSData main series. Any other type, and any
        /// index outside 0..dataXSize-1, yields null. The index is scaled by dataXScale exactly as
        /// in GetRawValue.
        /// </summary>
        public virtual object  GetObjValue(long l) {
            int i = (int)l;
            if (i < 0||i>=dataXSize) {
                return null;
            }
            if (dataXScale!=1) {
                i = (int)(i * dataXScale);
            }
            if (dataType==DSDataType.Object || dataType==DSDataType.DSData) {
               return dataO[i];
            }
            else {
                return null;
            }
        }
        /// <summary>
        /// The argument order here is value first, then index. SetRawValue1, SetRawValue2 and
        /// SetRawValue3 take index first, so arguments swapped by mistake still compile when the
        /// index is passed as a double. An index outside 0..dataXSize-1 is dropped without effect.
        /// </summary>
        public virtual void SetRawValue(double v, long l) {
            int i = (int)l;
            if (i < 0||i>=dataXSize) {
                return;
            }
            if (dataXScale!=1) {
                i = (int)(i * dataXScale);
            }
            if (dataType==DSDataType.Byte) {
                // Narrowing casts truncate the fraction: writing 7.9 to a Byte series stores 7,
                // and writing 7.9 to an Int32 series stores 7.
                dataB[i] = (byte)v;
            }
            else if (dataType==DSDataType.UInt16) {
                dataW[i] = (ushort)v;
            }
            else if (dataType==DSDataType.Int32) {
                dataI[i] = (int)v;
            }
            else if (dataType==DSDataType.Double64) {
                dataD[i] = v;
            }
            else if (dataType==DSDataType.Object || dataType==DSDataType.DSData) {
                // For Object and DSData series the double is stored boxed, so a later GetObjValue
                // returns a boxed double rather than the original object type.
                dataO[i] = v;
            }
        }
        /// <summary>
        /// Writes an arbitrary object into the main series. The value is stored only when the
        /// series type is Object or DSData; otherwise the call does nothing. The same range check
        /// and index scaling as SetRawValue apply.
        /// </summary>
        public virtual void SetObjValue(object v, long l) {
            int i = (int)l;
            if (i < 0||i>=dataXSize) {
                return;
            }
            if (dataXScale!=1) {
                i = (int)(i * dataXScale);
            }
            if (dataType==DSDataType.Object || dataType==DSDataType.DSData) {
                dataO[i] = v;
            }
        }
        /// <summary>
        /// Same scheme as GetRawValue, applied to series 1. The range check uses data1XSize, the
        /// index is scaled by data1XScale, and the value is taken from the list that data1Type
        /// selects.
        /// </summary>
        public override double GetRawValue1(long l) {
            int i = (int)l;
            if (i < 0||i>=data1XSize) {
                return 0;
            }
            if (data1XScale!=1) {
                i = (int)(i * data1XScale);
            }
            if (data1Type==DSDataType.Byte) {
                return dataB1[i];
            }
            else if (data1Type==DSDataType.UInt16) {
                return dataW1[i];
            }
            else if (data1Type==DSDataType.Int32) {
                return dataI1[i];
            }
            else if (data1Type==DSDataType.Double64) {
                return dataD1[i];
            }
            else if (data1Type==DSDataType.Object || data1Type==DSDataType.DSData) {
                return this.GetDoubleFromObj(dataO1[i]);
            }
            else {
                return 0;
            }
        }
        public virtual object  GetObjValue1(long l) {
            int i = (int)l;
            if (i < 0||i>=data1XSize) {
                return 0;
            }
            if (data1XScale!=1) {
                i = (int)(i * data1XScale);
            }
            if (data1Type==DSDataType.Object || data1Type==DSDataType.DSData) {
                return dataO1[i];
            }
            else {
                return null;
            }
        }
        /// <summary>
        /// Writes one series-1 element from a double. It keeps the range check and scaling of the
        /// main-series setter, and additionally checks that the selected list exists and is long
        /// enough for the scaled index. A write that fails either check is dropped silently instead
        /// of throwing.
        /// </summary>
        public virtual void SetRawValue1(long l, double v) {
            int i = (int)l;
            if (i < 0||i>=data1XSize) {
                return;
            }
            if (data1XScale!=1) {
                i = (int)(i * data1XScale);
            }
            if (data1Type==DSDataType.Byte) {
                // The Count check runs on the scaled index. With data1XScale 2 and an
                // eight-element list, logical index 3 maps to 6 and is written, while logical
                // index 4 maps to 8 and is skipped.
                if (dataB1!=null && dataB1.Count>i) {
                    dataB1[i] = (byte)v;
                }
            }
            else if (data1Type==DSDataType.UInt16) {
                if (dataW1!=null && dataW1.Count>i) {
                    dataW1[i] = (ushort)v;
                }
            }
            else if (data1Type==DSDataType.Int32) {
                if (dataI1!=null && dataI1.Count>i) {
                    dataI1[i] = (int)v;
                }
            }
            else if (data1Type==DSDataType.Double64) {
                if (dataD1!=null && dataD1.Count>i) {
                    dataD1[i] = v;
                }
            }
            else if (data1Type==DSDataType.Object || data1Type==DSDataType.DSData) {
                if (dataO1!=null && dataO1.Count>i) {
                    dataO1[i] = v;
                }
            }
        }

        /// <summary>
        /// Series-2 counterpart of GetRawValue, bounded by data2XSize and scaled by data2XScale.
        /// </summary>
        public override double GetRawValue2(long l) {
            int i = (int)l;
            if (i < 0 || i >= data2XSize) {
                return 0;
            }
            if (data2XScale!=1) {
                i = (int)(i * data2XScale);
            }
            if (data2Type==DSDataType.Byte) {
                return dataB2[i];
            }
            else if (data2Type==DSDataType.UInt16) {
                return dataW2[i];
            }
            else if (data2Type==DSDataType.Int32) {
                return dataI2[i];
            }
            else if (data2Type==DSDataType.Double64) {
                return dataD2[i];
            }
            else if (data2Type==DSDataType.Object || data2Type==DSDataType.DSData) {
                return this.GetDoubleFromObj(dataO2[i]);
            }
            else {
                return 0;
            }
        }
        /// <summary>
        /// Returns the stored object only when data2Type is Object or DSData, after the same range
        /// check and scaling as GetRawValue2.
        /// </summary>
        public virtual object  GetObjValue2(long l) {
            int i = (int)l;
            if (i < 0 || i >= data2XSize) {
                return 0;
            }
            if (data2XScale!=1) {
                i = (int)(i * data2XScale);
            }
            if (data2Type==DSDataType.Object || data2Type==DSDataType.DSData) {
                return dataO2[i];
            }
            else {
                return null;
            }
        }
        /// <summary>
        /// Series-2 counterpart of SetRawValue1. A write is dropped when the index is out of range,
        /// the selected list is null, or the scaled index is beyond the list's end.
        /// </summary>
        public virtual void SetRawValue2(long l, double v) {
            int i = (int)l;
            if (i < 0 || i >= data2XSize) {
                return;
            }
            if (data2XScale!=1) {
                i = (int)(i * data2XScale);
            }
            if (data2Type==DSDataType.Byte) {
                if (dataB2!=null && dataB2.Count>i) {
                    dataB2[i] = (byte)v;
                }
            }
            else if (data2Type==DSDataType.UInt16) {
                if (dataW2!=null && dataW2.Count>i) {
                    dataW2[i] = (ushort)v;
                }
            }
            else if (data2Type==DSDataType.Int32) {
                if (dataI2!=null && dataI2.Count>i) {
                    dataI2[i] = (int)v;
                }
            }
            else if (data2Type==DSDataType.Double64) {
                if (dataD2!=null && dataD2.Count>i) {
                    dataD2[i] = v;
                }
            }
            else if (data2Type==DSDataType.Object || data2Type==DSDataType.DSData) {
                if (dataO2!=null && dataO2.Count>i) {
                    dataO2[i] = v;
                }
            }
        }
        /// <summary>
        /// Series-3 counterpart of GetRawValue, bounded by data3XSize and scaled by data3XScale.
        /// </summary>
        public override double GetRawValue3(long l) {
            int i = (int)l;
            if (i < 0 || i >= data3XSize) {
                return 0;
            }
            if (data3XScale!=1) {
                i = (int)(i * data3XScale);
            }
            if (data3Type==DSDataType.Byte) {
                return dataB3[i];
            }
            else if (data3Type==DSDataType.UInt16) {
                return dataW3[i];
            }
            else if (data3Type==DSDataType.Int32) {
                return dataI3[i];
            }
            else if (data3Type==DSDataType.Double64) {
                return dataD3[i];
            }
            else if (data3Type==DSDataType.Object || data3Type==DSDataType.DSData) {
                return this.GetDoubleFromObj(dataO3[i]);
            }
            else {
                return 0;
            }
        }
        /// <summary>
        /// Returns the stored object only when data3Type is Object or DSData, after the same range
        /// check and scaling as GetRawValue3.
        /// </summary>
        public virtual object  GetObjValue3(long l) {
            int i = (int)l;
            if (i < 0 || i >= data3XSize) {
                return 0;
            }
            if (data3XScale!=1) {
                i = (int)(i * data3XScale);
            }
            if (data3Type==DSDataType.Object || data3Type==DSDataType.DSData) {
                return dataO3[i];
            }
            else {
                return null;
            }
        }
        /// <summary>
        /// Series-3 counterpart of SetRawValue1, including the null and Count checks that make an
        /// unsuitable write do nothing.
        /// </summary>
        public virtual void SetRawValue3(long l, double v) {
            int i = (int)l;
            if (i < 0 || i >= data3XSize) {
                return;
            }
            if (data3XScale!=1) {
                i = (int)(i * data3XScale);
            }
            if (data3Type==DSDataType.Byte) {
                if (dataB3!=null && dataB3.Count>i) {
                    dataB3[i] = (byte)v;
                }
            }
            else if (data3Type==DSDataType.UInt16) {
                if (dataW3!=null && dataW3.Count>i) {
                    dataW3[i] = (ushort)v;
                }
            }
            else if (data3Type==DSDataType.Int32) {
                if (dataI3!=null && dataI3.Count>i) {
                    dataI3[i] = (int)v;
                }
            }
            else if (data3Type==DSDataType.Double64) {
                if (dataD3!=null && dataD3.Count>i) {
                    dataD3[i] = v;
                }
            }
            else if (data3Type==DSDataType.Object || data3Type==DSDataType.DSData) {
                if (dataO3!=null && dataO3.Count>i) {
                    dataO3[i] = v;
                }
            }
        }
        /// <summary>
        /// Returns the main series as doubles. Byte, UInt16 and Int32 data is converted into a new
        /// array, so changing the result does not touch the model. Object and any other type return
        /// null.
        /// </summary>
        public virtual IList<double> GetData() {
            if (dataType==DSDataType.Byte) {
                return dataB.Select(d => (double)d).ToArray();
            }
            if (dataType==DSDataType.UInt16) {
                return dataW.Select(d => (double)d).ToArray();
            }
            if (dataType==DSDataType.Int32) {
                return dataI.Select(d => (double)d).ToArray();
            }
            if (dataType==DSDataType.Double64) {
                // The Double64 case returns the stored list itself rather than a copy, so writes
                // through the result change the model and are seen by every later read.
                return dataD;
            }
            if (dataType==DSDataType.Object) {
                return null;
            }
            return null;
        }
        /// <summary>
        /// Returns series 1 as bytes, converting element by element with truncating casts. In the
        /// default unchecked context a UInt16 value of 300 becomes 44, since only the low eight
        /// bits are kept, and a double of 3.9 becomes 3. A Byte series returns its own list rather
        /// than a copy.
        /// </summary>
        public virtual IList<byte> GetData1Byte() {
            if (data1Type==DSDataType.Byte) {
                return dataB1;
            }
            if (data1Type==DSDataType.UInt16) {
                return dataW1.Select(d => (byte)d).ToArray();
            }
            if (data1Type==DSDataType.Int32) {
                return dataI1.Select(d => (byte)d).ToArray();
            }
            if (data1Type==DSDataType.Double64) {
                return dataD1.Select(d => (byte)d).ToArray();
            }
            if (data1Type==DSDataType.Object) {
                return null;
            }
            return null;
        }
        /// <summary>
        /// Series-1 form of GetData(). Conversions produce new arrays, while Double64 returns the
        /// live dataD1 list. The list is not null-checked here, so a null list of the selected type
        /// cannot be converted.
        /// </summary>
        public virtual IList<double> GetData1() {
            if (data1Type==DSDataType.Byte) {
                return dataB1.Select(d => (double)d).ToArray();
            }
            if (data1Type==DSDataType.UInt16) {
                return dataW1.Select(d => (double)d).ToArray();
            }
            if (data1Type==DSDataType.Int32) {
                return dataI1.Select(d => (double)d).ToArray();
            }
            if (data1Type==DSDataType.Double64) {
                return dataD1;
            }
            if (data1Type==DSDataType.Object) {
                return null;
            }
            return null;
        }
        /// <summary>
        /// Series-2 form of GetData(); the Double64 case returns the live dataD2 list.
        /// </summary>
        public virtual IList<double> GetData2() {
            if (data2Type==DSDataType.Byte) {
                return dataB2.Select(d => (double)d).ToArray();
            }
            if (data2Type==DSDataType.UInt16) {
                return dataW2.Select(d => (double)d).ToArray();
            }
            if (data2Type==DSDataType.Int32) {
                return dataI2.Select(d => (double)d).ToArray();
            }
            if (data2Type==DSDataType.Double64) {
                return dataD2;
            }
            if (data2Type==DSDataType.Object) {
                return null;
            }
            return null;
        }
        /// <summary>
        /// Series-3 form of GetData(); the Double64 case returns the live dataD3 list.
        /// </summary>
        public virtual IList<double> GetData3() {
            if (data3Type==DSDataType.Byte) {
                return dataB3.Select(d => (double)d).ToArray();
            }
            if (data3Type==DSDataType.UInt16) {
                return dataW3.Select(d => (double)d).ToArray();
            }
            if (data3Type==DSDataType.Int32) {
                return dataI3.Select(d => (double)d).ToArray();
            }
            if (data3Type==DSDataType.Double64) {
                return dataD3;
            }
            if (data3Type==DSDataType.Object) {
                return null;
            }
            return null;
        }
        /// <summary>
        /// Makes the given list the main series and switches dataType to Double64 so that reads
        /// select it. The list is kept by reference, not copied. dataXSize follows its Count, and
        /// null gives a size of 0, which makes every index-based read return 0.
        /// </summary>
        public virtual void SetData(IList<double> dd) {
            dataType = DSDataType.Double64;
            dataD = dd;
            if (dd!=null) {
                dataXSize = dd.Count;
            }
            else {
                dataXSize = 0;
            }
        }
        /// <summary>
        /// Byte form of SetData: it switches dataType to Byte, keeps the list by reference and sets
        /// dataXSize from its Count, or 0 for null.
        /// </summary>
        public virtual void SetDataByte(IList<byte> dd) {
            dataType = DSDataType.Byte;
            dataB = dd;
            if (dd!=null) {
                dataXSize = dd.Count;
            }
            else {
                dataXSize = 0;
            }
        }
        /// <summary>
        /// Int32 form of SetData: it switches dataType to Int32, keeps the list by reference and
        /// sets dataXSize from its Count, or 0 for null.
        /// </summary>
        public virtual void SetDataInt(IList<int> dd) {
            dataType = DSDataType.Int32;
            dataI = dd;
            if (dd!=null) {
                dataXSize = dd.Count;
            }
            else {
                dataXSize = 0;
            }
        }
        /// <summary>
        /// UInt16 form of SetData: it switches dataType to UInt16, keeps the list by reference and
        /// sets dataXSize from its Count, or 0 for null.
        /// </summary>
        public virtual void SetDataUInt16(IList<ushort> dd) {
            dataType = DSDataType.UInt16;
            dataW = dd;
            if (dd!=null) {
                dataXSize = dd.Count;
            }
            else {
                dataXSize = 0;
            }
        }
        /// <summary>
        /// Makes the list series 1, sets data1Type to Double64, and sets data1XSize from the Count
        /// (0 for null).
        /// </summary>
        public virtual void SetData1(IList<double> dd) {
            data1Type = DSDataType.Double64;
            dataD1 = dd;
            if (dd!=null) {
                data1XSize = dd.Count;
            }
            else {
                data1XSize = 0;
            }
        }
        /// <summary>
        /// Byte form for series 1: it sets data1Type to Byte, keeps the list, and sets data1XSize
        /// from the Count (0 for null).
        /// </summary>
        public virtual void SetData1Byte(IList<byte> dd) {
            data1Type = DSDataType.Byte;
            dataB1 = dd;
            if (dd!=null) {
                data1XSize = dd.Count;
            }
            else {
                data1XSize = 0;
            }
        }
        /// <summary>
        /// Stores the list as the series-2 double list and sets data2XSize from it, but leaves
        /// data2Type as it is. Reads reach this list only when data2Type is already Double64.
        /// </summary>
        public virtual void SetData2(IList<double> dd) {
            dataD2 = dd;
            if (dd!=null) {
                data2XSize = dd.Count;

            }
            else {
                data2XSize = 0;
            }
        }
        /// <summary>
        /// Stores the list as the series-3 double list and sets data3XSize, leaving data3Type
        /// unchanged. Readers use this list only while data3Type is Double64.
        /// </summary>
        public virtual void SetData3(IList<double> dd) {
            dataD3 = dd;
            if (dd!=null) {
                data3XSize = dd.Count;

            }
            else {
                data3XSize = 0;
            }
        }
        /// <summary>
        /// Checks only the list selected by dataType, so stale data in other lists does not count.
        /// A null or zero-length list counts as empty. The one-element array the main series starts
        /// with counts as not empty.
        /// </summary>
        public override bool IsDataEmpty() {
            if (dataType==DSDataType.Byte) {
                return (dataB==null || dataB.Count<=0) ? true : false;
            }
            if (dataType==DSDataType.UInt16) {
                return (dataW==null || dataW.Count<=0) ? true : false;
            }
            if (dataType==DSDataType.Int32) {
                return (dataI==null || dataI.Count<=0) ? true : false;
            }
            if (dataType==DSDataType.Double64) {
                return (dataD==null || dataD.Count<=0) ? true : false;
            }
            if (dataType==DSDataType.Object  || dataType==DSDataType.DSData) {
                return (dataO==null || dataO.Count<=0) ? true : false;
            }
            // A type that matches no branch has no list to read, so it reports empty.
            return true;
        }
        /// <summary>
        /// Series-1 form of IsDataEmpty: the list chosen by data1Type is empty when null or of
        /// Count 0, and unknown types report empty.
        /// </summary>
        public override bool IsData1Empty() {
            if (data1Type==DSDataType.Byte) {
                return (dataB1==null || dataB1.Count<=0) ? true : false;
            }
            if (data1Type==DSDataType.UInt16) {
                return (dataW1==null || dataW1.Count<=0) ? true : false;
            }
            if (data1Type==DSDataType.Int32) {
                return (dataI1==null || dataI1.Count<=0) ? true : false;
            }
            if (data1Type==DSDataType.Double64) {
                return (dataD1==null || dataD1.Count<=0) ? true : false;
            }
            if (data1Type==DSDataType.Object || data1Type==DSDataType.DSData) {
                return (dataO1==null || dataO1.Count<=0) ? true : false;
            }
            return true;
        }
        /// <summary>
        /// Series-2 form of IsDataEmpty, judged on the list that data2Type selects.
        /// </summary>
        public override bool IsData2Empty() {
            if (data2Type==DSDataType.Byte) {
                return (dataB2==null || dataB2.Count<=0) ? true : false;
            }
            if (data2Type==DSDataType.UInt16) {
                return (dataW2==null || dataW2.Count<=0) ? true : false;
            }
            if (data2Type==DSDataType.Int32) {
                return (dataI2==null || dataI2.Count<=0) ? true : false;
            }
            if (data2Type==DSDataType.Double64) {
                return (dataD2==null || dataD2.Count<=0) ? true : false;
            }
            if (data2Type==DSDataType.Object || data2Type==DSDataType.DSData) {
                return (dataO2==null || dataO2.Count<=0) ? true : false;
            }
            return true;
        }
        /// <summary>
        /// Series-3 form of IsDataEmpty, judged on the list that data3Type selects.
        /// </summary>
        public override bool IsData3Empty() {
            if (data3Type==DSDataType.Byte) {
                return (dataB3==null || dataB3.Count<=0) ? true : false;
            }
            if (data3Type==DSDataType.UInt16) {
                return (dataW3==null || dataW3.Count<=0) ? true : false;
            }
            if (data3Type==DSDataType.Int32) {
                return (dataI3==null || dataI3.Count<=0) ? true : false;
            }
            if (data3Type==DSDataType.Double64) {
                return (dataD3==null || dataD3.Count<=0) ? true : false;
            }
            if (data3Type==DSDataType.Object || data3Type==DSDataType.DSData) {
                return (dataO3==null || dataO3.Count<=0) ? true : false;
            }
            return true;
        }

        /// <summary>
        /// Reads the main series at a coordinate rather than an index. The coordinate is mapped to
        /// an index with OScale, bounds-checked against the list's actual Count, and the stored
        /// value is mapped back with OScale's VScale and V. Example: OScale.X = 10, XScale = 2 and
        /// x = 14 give index 2. If dataD[2] = 5, VScale = 3 and V = 1, the result is 5 * 3 + 1 =
        /// 16, provided IsInvalidValue accepts 5.
        /// </summary>
        public override double GetData(double x) {
            x = (x - OScale.X) / OScale.XScale;
            // With dataXScale equal to 1 the mapped coordinate is not truncated, and the bounds
            // checks below see the fractional value. With any other scale it is truncated toward
            // zero here. So x = -0.5 is rejected when the scale is 1, but with a scale of 0.5 it
            // becomes (int)(-0.25) = 0 and is accepted.
            if (dataXScale!=1) {
                x = (int)(x * dataXScale);
            }

            // vv starts as InvalidValue, so a type that matches no branch falls through to the
            // invalid handling below instead of reading a list.
            double vv = InvalidValue;

            if (dataType==DSDataType.Byte) {
                // Unlike GetRawValue, this checks the real list length, not dataXSize. It also
                // compares before the cast to int: with Count 3, x = 2.5 passes and reads element
                // 2, while x = 3 fails.
                if (dataB==null || dataB.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataB[(int)x];
                }
            }
            else if (dataType==DSDataType.UInt16) {
                if (dataW==null || dataW.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataW[(int)x];
                }
            }
            else if (dataType==DSDataType.Int32) {
                if (dataI==null || dataI.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataI[(int)x];
                }
            }
            else if (dataType==DSDataType.Double64) {
                if (dataD==null || dataD.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataD[(int)x];
                }
            }
            else if (dataType==DSDataType.Object || dataType==DSDataType.DSData) {
                if (dataO==null || dataO.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    // Object and DSData elements are converted to double by GetDoubleFromObj
                    // before the value mapping below.
                    vv = GetDoubleFromObj(dataO[(int)x]);
                }
            }
            // When IsInvalidValue flags vv, the scale is not applied. A flagged value of exactly 0
            // comes back as 0 and any other flagged value as NaN, which lets callers tell missing
            // points from real ones by testing for NaN.
            if (IsInvalidValue(vv)) {
                if (vv==0) {
                    return 0;
                }
                else {
                    return double.NaN;
                }
            }
            // Converts the stored value to the display value: stored 5 with VScale 3 and V 1 gives
            // 16. SetData inverts this mapping.
            return vv*OScale.VScale+OScale.V;
        }

        /// <summary>
        /// Series-1 form of GetData(x), using OScale, data1XScale, data1Type and the series-1
        /// lists. It has the same fractional-coordinate bounds behavior and the same invalid-value
        /// handling.
        /// </summary>
        public override double GetData1(double x) {
            x = (x - OScale.X) / OScale.XScale;
            if (data1XScale!=1) {
                x = (int)(x * data1XScale);
            }

            double vv = InvalidValue;

            if (data1Type==DSDataType.Byte) {
                if (dataB1==null || dataB1.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataB1[(int)x];
                }
            }
            else if (data1Type==DSDataType.UInt16) {
                if (dataW1==null || dataW1.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataW1[(int)x];
                }
            }
            else if (data1Type==DSDataType.Int32) {
                if (dataI1==null || dataI1.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataI1[(int)x];
                }
            }
            else if (data1Type==DSDataType.Double64) {
                if (dataD1==null || dataD1.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataD1[(int)x];
                }
            }
            else if (data1Type==DSDataType.Object || data1Type==DSDataType.DSData) {
                if (dataO1==null || dataO1.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = GetDoubleFromObj(dataO1[(int)x]);
                }
            }

            if (IsInvalidValue(vv)) {
                if (vv==0) {
                    return 0;
                }
                else {
                    return double.NaN;
                }
            }
            return vv*OScale.VScale+OScale.V;
        }

        /// <summary>
        /// Series-2 form of GetData(x), with data2XScale and data2Type choosing the index scaling
        /// and the list.
        /// </summary>
        public override double GetData2(double x) {
            x = (x - OScale.X) / OScale.XScale;
            if (data2XScale!=1) {
                x = (int)(x * data2XScale);
            }

            double vv = InvalidValue;
            if (data2Type==DSDataType.Byte) {
                if (dataB2==null || dataB2.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataB2[(int)x];
                }
            }
            else if (data2Type==DSDataType.UInt16) {
                if (dataW2==null || dataW2.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataW2[(int)x];
                }
            }
            else if (data2Type==DSDataType.Int32) {
                if (dataI2==null || dataI2.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataI2[(int)x];
                }
            }
            else if (data2Type==DSDataType.Double64) {
                if (dataD2==null || dataD2.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataD2[(int)x];
                }
            }
            else if (data2Type==DSDataType.Object || data2Type==DSDataType.DSData) {
                if (dataO2==null || dataO2.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = GetDoubleFromObj(dataO2[(int)x]);
                }
            }

            if (IsInvalidValue(vv)) {
                if (vv==0) {
                    return 0;
                }
                else {
                    return double.NaN;
                }
            }
            return vv*OScale.VScale+OScale.V;
        }

        /// <summary>
        /// Series-3 form of GetData(x), with data3XScale and data3Type choosing the index scaling
        /// and the list.
        /// </summary>
        public override double GetData3(double x) {
            x = (x - OScale.X) / OScale.XScale;
            if (data3XScale!=1) {
                x = (int)(x * data3XScale);
            }

            double vv = InvalidValue;
            if (data3Type==DSDataType.Byte) {
                if (dataB3==null || dataB3.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataB3[(int)x];
                }
            }
            else if (data3Type==DSDataType.UInt16) {
                if (dataW3==null || dataW3.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataW3[(int)x];
                }
            }
            else if (data3Type==DSDataType.Int32) {
                if (dataI3==null || dataI3.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataI3[(int)x];
                }
            }
            else if (data3Type==DSDataType.Double64) {
                if (dataD3==null || dataD3.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataD3[(int)x];
                }
            }
            else if (data3Type==DSDataType.Object || data3Type==DSDataType.DSData) {
                if (dataO3==null || dataO3.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = GetDoubleFromObj(dataO3[(int)x]);
                }
            }

            if (IsInvalidValue(vv)) {
                if (vv==0) {
                    return 0;
                }
                else {
                    return double.NaN;
                }
            }
            return vv*OScale.VScale+OScale.V;
        }

        /// <summary>
        /// Writes the main series at a coordinate by inverting GetData(x). The coordinate becomes
        /// an index through OScale and dataXScale, and the value becomes the stored value (v -
        /// OScale.V) / OScale.VScale. Example: OScale.V = 1 and VScale = 3 store 16 as 5, so
        /// GetData returns 16 again. Coordinates outside the actual list, or a null list, make the
        /// call do nothing.
        /// </summary>
        public virtual void SetData(double x, double v) {
            x = (x - OScale.X) / OScale.XScale;

            if (dataXScale!=1) {
                x = (int)(x * dataXScale);
            }

            // The inverse mapping runs before the type cast, so integer series store the truncated
            // result: with V = 0 and VScale = 2, writing 7 to an Int32 series stores (int)3.5 = 3,
            // which reads back as 6.
            double vv = (v - OScale.V) / OScale.VScale;

            if (v==double.MaxValue || double.IsNaN(v) || double.IsInfinity(v)) {
                v = invalid_value;
            }

            // Only the four numeric types have a branch. For an Object or DSData series, or any
            // other type, the call writes nothing.
            if (dataType==DSDataType.Byte) {
                if (dataB==null || dataB.Count<=x || x<0) {
                    return;
                }
                dataB[(int)x] = (byte)vv;
            }
            else if (dataType==DSDataType.UInt16) {
                if (dataW==null || dataW.Count<=x || x<0) {
                    return;
                }
                dataW[(int)x] = (ushort)vv;
            }
            else if (dataType==DSDataType.Int32) {
                if (dataI==null || dataI.Count<=x || x<0) {
                    return;
                }
                dataI[(int)x] = (int)vv;
            }
            else if (dataType==DSDataType.Double64) {
                if (dataD==null || dataD.Count<=x || x<0) {
                    return;
                }
                dataD[(int)x] = vv;
            }
        }
        /// <summary>
        /// Series-1 form of SetData(x, v), using OScale, data1XScale and the list that data1Type
        /// selects. Out-of-range coordinates and non-numeric types are ignored.
        /// </summary>
        public virtual void SetData1(double x, double v) {
            x = (x - OScale.X) / OScale.XScale;

            if (data1XScale!=1) {
                x = (int)(x * data1XScale);
            }

            double vv = (v - OScale.V) / OScale.VScale;

            if (v==double.MaxValue || double.IsNaN(v) || double.IsInfinity(v)) {
                v = invalid_value;
            }

            if (data1Type==DSDataType.Byte) {
                if (dataB1==null || dataB1.Count<=x || x<0) {
                    return;
                }
                dataB1[(int)x] = (byte)vv;
            }
            else if (data1Type==DSDataType.UInt16) {
                if (dataW1==null || dataW1.Count<=x || x<0) {
                    return;
                }
                dataW1[(int)x] = (ushort)vv;
            }
            else if (data1Type==DSDataType.Int32) {
                if (dataI1==null || dataI1.Count<=x || x<0) {
                    return;
                }
                dataI1[(int)x] = (int)vv;
            }
            else if (data1Type==DSDataType.Double64) {
                if (dataD1==null || dataD1.Count<=x || x<0) {
                    return;
                }
                dataD1[(int)x] = vv;
            }
        }
        /// <summary>
        /// Series-2 form of SetData(x, v); it writes only when data2Type is one of the four numeric
        /// types and the index lies inside the list.
        /// </summary>
        public virtual void SetData2(double x, double v) {
            x = (x - OScale.X) / OScale.XScale;

            if (data2XScale!=1) {
                x = (int)(x * data2XScale);
            }

            double vv = (v - OScale.V) / OScale.VScale;

            if (v==double.MaxValue || double.IsNaN(v) || double.IsInfinity(v)) {
                v = invalid_value;
            }

            if (data2Type==DSDataType.Byte) {
                if (dataB2==null || dataB2.Count<=x || x<0) {
                    return;
                }
                dataB2[(int)x] = (byte)vv;
            }
            else if (data2Type==DSDataType.UInt16) {
                if (dataW2==null || dataW2.Count<=x || x<0) {
                    return;
                }
                dataW2[(int)x] = (ushort)vv;
            }
            else if (data2Type==DSDataType.Int32) {
                if (dataI2==null || dataI2.Count<=x || x<0) {
                    return;
                }
                dataI2[(int)x] = (int)vv;
            }
            else if (data2Type==DSDataType.Double64) {
                if (dataD2==null || dataD2.Count<=x || x<0) {
                    return;
                }
                dataD2[(int)x] = vv;
            }
        }
        /// <summary>
        /// Series-3 form of SetData(x, v); it writes only when data3Type is numeric and the index
        /// lies inside the selected list.
        /// </summary>
        public virtual void SetData3(double x, double v) {
            x = (x - OScale.X) / OScale.XScale;

            if (data3XScale!=1) {
                x = (int)(x * data3XScale);
            }

            double vv = (v - OScale.V) / OScale.VScale;

            if (v==double.MaxValue || double.IsNaN(v) || double.IsInfinity(v)) {
                v = invalid_value;
            }

            if (data3Type==DSDataType.Byte) {
                if (dataB3==null || dataB3.Count<=x || x<0) {
                    return;
                }
                dataB3[(int)x] = (byte)vv;
            }
            else if (data3Type==DSDataType.UInt16) {
                if (dataW3==null || dataW3.Count<=x || x<0) {
                    return;
                }
                dataW3[(int)x] = (ushort)vv;
            }
            else if (data3Type==DSDataType.Int32) {
                if (dataI3==null || dataI3.Count<=x || x<0) {
                    return;
                }
                dataI3[(int)x] = (int)vv;
            }
            else if (data3Type==DSDataType.Double64) {
                if (dataD3==null || dataD3.Count<=x || x<0) {
                    return;
                }
                dataD3[(int)x] = vv;
            }
        }

        /// <summary>
        /// Same lookup as GetData(x), but mapped through RScale instead of OScale, so the same
        /// stored data can be read against a second coordinate and value mapping. The index
        /// scaling, bounds checks on the list's Count and invalid-value handling are identical.
        /// </summary>
        public virtual double GetRData(double x) {
            x = (x - RScale.X) / RScale.XScale;
            if (dataXScale!=1) {
                x = (int)(x * dataXScale);
            }

            double vv = InvalidValue;

            if (dataType==DSDataType.Byte) {
                if (dataB==null || dataB.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataB[(int)x];
                }
            }
            else if (dataType==DSDataType.UInt16) {
                if (dataW==null || dataW.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataW[(int)x];
                }
            }
            else if (dataType==DSDataType.Int32) {
                if (dataI==null || dataI.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataI[(int)x];
                }
            }
            else if (dataType==DSDataType.Double64) {
                if (dataD==null || dataD.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataD[(int)x];
                }
            }
            else if (dataType==DSDataType.Object || dataType==DSDataType.DSData) {
                if (dataO==null || dataO.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = GetDoubleFromObj(dataO[(int)x]);
                }
            }
            if (IsInvalidValue(vv)) {
                if (vv==0) {
                    return 0;
                }
                else {
                    return double.NaN;
                }
            }
            // Example: RScale.VScale = 0.5 and V = -2 turn a stored 8 into 2.
            return vv*RScale.VScale+RScale.V;
        }

        /// <summary>
        /// RScale counterpart of GetData1(x), reading series 1 through data1XScale and data1Type.
        /// </summary>
        public virtual double GetRData1(double x) {
            x = (x - RScale.X) / RScale.XScale;
            if (data1XScale!=1) {
                x = (int)(x * data1XScale);
            }

            double vv = InvalidValue;

            if (data1Type==DSDataType.Byte) {
                if (dataB1==null || dataB1.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataB1[(int)x];
                }
            }
            else if (data1Type==DSDataType.UInt16) {
                if (dataW1==null || dataW1.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataW1[(int)x];
                }
            }
            else if (data1Type==DSDataType.Int32) {
                if (dataI1==null || dataI1.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataI1[(int)x];
                }
            }
            else if (data1Type==DSDataType.Double64) {
                if (dataD1==null || dataD1.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataD1[(int)x];
                }
            }
            else if (data1Type==DSDataType.Object || data1Type==DSDataType.DSData) {
                if (dataO1==null || dataO1.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = GetDoubleFromObj(dataO1[(int)x]);
                }
            }

            if (IsInvalidValue(vv)) {
                if (vv==0) {
                    return 0;
                }
                else {
                    return double.NaN;
                }
            }
            return vv*RScale.VScale+RScale.V;
        }

        /// <summary>
        /// RScale counterpart of GetData2(x), reading series 2 through data2XScale and data2Type.
        /// </summary>
        public virtual double GetRData2(double x) {
            x = (x - RScale.X) / RScale.XScale;

            if (data2XScale!=1) {
                x = (int)(x * data2XScale);
            }


            double vv = InvalidValue;
            if (data2Type==DSDataType.Byte) {
                if (dataB2==null || dataB2.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataB2[(int)x];
                }
            }
            else if (data2Type==DSDataType.UInt16) {
                if (dataW2==null || dataW2.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataW2[(int)x];
                }
            }
            else if (data2Type==DSDataType.Int32) {
                if (dataI2==null || dataI2.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataI2[(int)x];
                }
            }
            else if (data2Type==DSDataType.Double64) {
                if (dataD2==null || dataD2.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataD2[(int)x];
                }
            }
            else if (data2Type==DSDataType.Object || data2Type==DSDataType.DSData) {
                if (dataO2==null || dataO2.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = GetDoubleFromObj(dataO2[(int)x]);
                }
            }

            if (IsInvalidValue(vv)) {
                if (vv==0) {
                    return 0;
                }
                else {
                    return double.NaN;
                }
            }
            return vv*RScale.VScale+RScale.V;
        }
        /// <summary>
        /// RScale counterpart of GetData3(x), reading series 3 through data3XScale and data3Type.
        /// </summary>
        public virtual double GetRData3(double x) {
            x = (x - RScale.X) / RScale.XScale;

            if (data3XScale!=1) {
                x = (int)(x * data3XScale);
            }

            double vv = InvalidValue;
            if (data3Type==DSDataType.Byte) {
                if (dataB3==null || dataB3.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataB3[(int)x];
                }
            }
            else if (data3Type==DSDataType.UInt16) {
                if (dataW3==null || dataW3.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataW3[(int)x];
                }
            }
            else if (data3Type==DSDataType.Int32) {
                if (dataI3==null || dataI3.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataI3[(int)x];
                }
            }
            else if (data3Type==DSDataType.Double64) {
                if (dataD3==null || dataD3.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = dataD3[(int)x];
                }
            }
            else if (data3Type==DSDataType.Object || data3Type==DSDataType.DSData) {
                if (dataO3==null || dataO3.Count<=x || x<0) {
                    vv = InvalidValue;
                }
                else {
                    vv = GetDoubleFromObj(dataO3[(int)x]);
                }
            }

            if (IsInvalidValue(vv)) {
                if (vv==0) {
                    return 0;
                }
                else {
                    return double.NaN;
                }
            }
            return vv*RScale.VScale+RScale.V;
        }

        /// <summary>
        /// Inverse of GetRData. It maps the coordinate and the value through RScale instead of
        /// OScale and then writes the truncated value into the numeric main-series list. Example:
        /// with RScale.V = -2 and VScale = 0.5, writing 2 stores (2 + 2) / 0.5 = 8, which GetRData
        /// turns back into 2.
        /// </summary>
        public virtual void SetRData(double x, double v) {
            x = (x - RScale.X) / RScale.XScale;

            if (dataXScale!=1) {
                x = (int)(x * dataXScale);
            }

            double vv = (v - RScale.V) / RScale.VScale;
            if (v==double.MaxValue || double.IsNaN(v) || double.IsInfinity(v)) {
                v = invalid_value;
            }

            if (dataType==DSDataType.Byte) {
                if (dataB==null || dataB.Count<=x || x<0) {
                    return;
                }
                dataB[(int)x] = (byte)vv;
            }
            else if (dataType==DSDataType.UInt16) {
                if (dataW==null || dataW.Count<=x || x<0) {
                    return;
                }
                dataW[(int)x] = (ushort)vv;
            }
            else if (dataType==DSDataType.Int32) {
                if (dataI==null || dataI.Count<=x || x<0) {
                    return;
                }
                dataI[(int)x] = (int)vv;
            }
            else if (dataType==DSDataType.Double64) {
                if (dataD==null || dataD.Count<=x || x<0) {
                    return;
                }
                dataD[(int)x] = vv;
            }
        }

        /// <summary>
        /// RScale counterpart of SetData1(x, v), writing into the series-1 list that data1Type
        /// selects.
        /// </summary>
        public virtual void SetRData1(double x, double v) {
            x = (x - RScale.X) / RScale.XScale;
            if (data1XScale!=1) {
                x = (int)(x * data1XScale);
            }

            double vv = (v - RScale.V) / RScale.VScale;

            if (v==double.MaxValue || double.IsNaN(v) || double.IsInfinity(v)) {
                v = invalid_value;
            }

            if (data1Type==DSDataType.Byte) {
                if (dataB1==null || dataB1.Count<=x || x<0) {
                    return;
                }
                dataB1[(int)x] = (byte)vv;
            }
            else if (data1Type==DSDataType.UInt16) {
                if (dataW1==null || dataW1.Count<=x || x<0) {
                    return;
                }
                dataW1[(int)x] = (ushort)vv;
            }
            else if (data1Type==DSDataType.Int32) {
                if (dataI1==null || dataI1.Count<=x || x<0) {
                    return;
                }
                dataI1[(int)x] = (int)vv;
            }
            else if (data1Type==DSDataType.Double64) {
                if (dataD1==null || dataD1.Count<=x || x<0) {
                    return;
                }
                dataD1[(int)x] = vv;
            }
        }

        /// <summary>
        /// RScale counterpart of SetData2(x, v); Object and DSData series are left unchanged.
        /// </summary>
        public virtual void SetRData2(double x, double v) {
            x = (x - RScale.X) / RScale.XScale;

            if (data2XScale!=1) {
                x = (int)(x * data2XScale);
            }
            double vv = (v - RScale.V) / RScale.VScale;

            if (v==double.MaxValue || double.IsNaN(v) || double.IsInfinity(v)) {
                v = invalid_value;
            }

            if (data2Type==DSDataType.Byte) {
                if (dataB2==null || dataB2.Count<=x || x<0) {
                    return;
                }
                dataB2[(int)x] = (byte)vv;
            }
            else if (data2Type==DSDataType.UInt16) {
                if (dataW2==null || dataW2.Count<=x || x<0) {
                    return;
                }
                dataW2[(int)x] = (ushort)vv;
            }
            else if (data2Type==DSDataType.Int32) {
                if (dataI2==null || dataI2.Count<=x || x<0) {
                    return;
                }
                dataI2[(int)x] = (int)vv;
            }
            else if (data2Type==DSDataType.Double64) {
                if (dataD2==null || dataD2.Count<=x || x<0) {
                    return;
                }
                dataD2[(int)x] = vv;
            }
        }

        /// <summary>
        /// RScale counterpart of SetData3(x, v); Object and DSData series are left unchanged.
        /// </summary>
        public virtual void SetRData3(double x, double v) {
            x = (x - RScale.X) / RScale.XScale;

            if (data3XScale!=1) {
                x = (int)(x * data3XScale);
            }
            double vv = (v - RScale.V) / RScale.VScale;

            if (v==double.MaxValue || double.IsNaN(v) || double.IsInfinity(v)) {
                v = invalid_value;
            }

            if (data3Type==DSDataType.Byte) {
                if (dataB3==null || dataB3.Count<=x || x<0) {
                    return;
                }
                dataB3[(int)x] = (byte)vv;
            }
            else if (data3Type==DSDataType.UInt16) {
                if (dataW3==null || dataW3.Count<=x || x<0) {
                    return;
                }
                dataW3[(int)x] = (ushort)vv;
            }
            else if (data3Type==DSDataType.Int32) {
                if (dataI3==null || dataI3.Count<=x || x<0) {
                    return;
                }
                dataI3[(int)x] = (int)vv;
            }
            else if (data3Type==DSDataType.Double64) {
                if (dataD3==null || dataD3.Count<=x || x<0) {
                    return;
                }
                dataD3[(int)x] = vv;
            }
        }

        /// <summary>
        /// Sets the logical main-series size and reallocates the active list to match. The physical
        /// length is the logical size times dataXScale, truncated. Elements up to the smaller of
        /// the old and new lengths are carried over, and any new tail is zero or null.
        /// </summary>
        public virtual  void SetDataSize(int x) {
            var l = dataXSize;
            dataXSize = x;
            // A negative request is stored as 0, so dataXSize never goes below zero through this
            // method.
            if (dataXSize<=0) {
                dataXSize = 0;
            }
            // Reallocation happens only when the logical size actually changes. Switching dataType
            // and then calling with the same size leaves the newly selected list at whatever
            // length it already had.
            if (l != dataXSize) {
                // Note that x, not the clamped dataXSize, is scaled here. Example: a logical size
                // of 10 with dataXScale 0.5 allocates (int)5.0 = 5 physical elements.
                if (dataXScale != 1) {
                    x = (int)(x * dataXScale);
                }
                if (dataType==DSDataType.Byte) {
                    byte[] dd = new byte[x];
                    if (dataB!=null) {
                        // n is the copy length: the new length, capped by the old Count so that
                        // shrinking copies only the part that still fits. Shrinking a five-element
                        // list to 3 keeps elements 0 to 2.
                        var n = x;
                        if (n>dataB.Count) {
                            n = dataB.Count;
                        }
                        // Array.Copy needs a real array. If the current list is another IList
                        // implementation, such as a List<byte> passed to SetDataByte, nothing is
                        // copied and the resized series starts at all zeros.
                        if (dataB is byte[]) {
                            Array.Copy((byte[])dataB, 0, dd, 0, n);
                        }
                    }
                    // The old list is replaced, not resized in place. Any caller still holding the
                    // list returned by GetData or passed to SetData no longer sees the model's
                    // data after a size change.
                    dataB = dd;
                }
                else if (dataType==DSDataType.UInt16) {
                    ushort[] dd = new ushort[x];
                    if (dataW!=null) {
                        var n = x;
                        if (n>dataW.Count) {
                            n = dataW.Count;
                        }
                        if (dataW is ushort[]) {
                            Array.Copy((ushort[])dataW, 0, dd, 0, n);
                        }
                    }
                    dataW = dd;
                }
                else if (dataType==DSDataType.Int32) {
                    int[] dd = new int[x];
                    if (dataI!=null) {
                        var n = x;
                        if (n>dataI.Count) {
                            n = dataI.Count;
                        }
                        if (dataI is int[]) {
                            Array.Copy((int[])dataI, 0, dd, 0, n);
                        }
                    }
                    dataI = dd;
                }
                else if (dataType==DSDataType.Double64) {
                    double[] dd = new double[x];
                    if (dataD!=null) {
                        var n = x;
                        if (n>dataD.Count) {
                            n = dataD.Count;
                        }
                        if (dataD is double[]) {
                            Array.Copy((double[])dataD, 0, dd, 0, n);
                        }
                    }
                    dataD = dd;
                }
                else if (dataType==DSDataType.Object || dataType==DSDataType.DSData) {
                    object[] dd = new object[x];
                    if (dataO!=null) {
                        var n = x;
                        if (n>dataO.Count) {
                            n = dataO.Count;
                        }
                        if (dataO is object[]) {
                            Array.Copy((object[])dataO, 0, dd, 0, n);
                        }
                    }
                    dataO = dd;
                }
            }
        }

        /// <summary>
        /// Series-1 form of SetDataSize: it reallocates the list that data1Type selects to the new
        /// size times data1XScale and keeps the overlapping prefix. Unlike the main series, the
        /// requested size is stored as given, with no clamp to zero.
        /// </summary>
        public virtual  void SetData1Size(int x) {
            var l = data1XSize;
            data1XSize = x;

            if (l != data1XSize) {
                if (data1XScale != 1) {
                    x = (int)(x * data1XScale);
                }
                if (data1Type==DSDataType.Byte) {
                    byte[] dd = new byte[x];
                    var n = x;

                    // A null series-1 list, as left by the field defaults or Dispose, simply
                    // yields a fresh zero-filled array of the new length.
                    if (dataB1!=null) {
                        if (n>dataB1.Count) {
                            n = dataB1.Count;
                        }
                        if (dataB1 is byte[]) {
                            Array.Copy((byte[])dataB1, 0, dd, 0, n);
                        }
                    }
                    dataB1 = dd;
                }
                else if (data1Type==DSDataType.UInt16) {
                    ushort[] dd = new ushort[x];
                    var n = x;
                    if (dataW1!=null) {
                        if (n>dataW1.Count) {
                            n = dataW1.Count;
                        }
                        if (dataW1 is ushort[]) {
                            Array.Copy((ushort[])dataW1, 0, dd, 0, n);
                        }
                    }
                    dataW1 = dd;
                }
                else if (data1Type==DSDataType.Int32) {
                    int[] dd = new int[x];
                    var n = x;
                    if (dataI1!=null) {
                        if (n>dataI1.Count) {
                            n = dataI1.Count;
                        }
                        if (dataI1 is int[]) {
                            Array.Copy((int[])dataI1, 0, dd, 0, n);
                        }
                    }
                    dataI1 = dd;
                }
                else if (data1Type==DSDataType.Double64) {
                    double[] dd = new double[x];
                    var n = x;
                    if (dataD1!=null) {
                        if (n>dataD1.Count) {
                            n = dataD1.Count;
                        }
                        if (dataD1 is double[]) {
                            Array.Copy((double[])dataD1, 0, dd, 0, n);
                        }
                    }
                    dataD1 = dd;
                }
                else if (data1Type==DSDataType.Object || data1Type==DSDataType.DSData) {
                    object[] dd = new object[x];
                    var n = x;
                    if (dataO1!=null) {
                        if (n>dataO1.Count) {
                            n = dataO1.Count;
                        }
                        if (dataO1 is object[]) {
                            Array.Copy((object[])dataO1, 0, dd, 0, n);
                        }
                    }
                    dataO1 = dd;
                }
            }
        }
        /// <summary>
        /// Series-2 form of SetDataSize: it allocates the new size times data2XScale for the list
        /// that data2Type selects, copies the overlapping prefix when the old list is an array, and
        /// does nothing when the size is unchanged.
        /// </summary>
        public virtual  void SetData2Size(int x) {
            var l = data2XSize;
            data2XSize = x;
            if (l != data2XSize) {
                if (data2XScale != 1) {
                    x = (int)(x * data2XScale);
                }
                if (data2Type==DSDataType.Byte) {

                    byte[] dd = new byte[x];
                    var n = x;
                    if (dataB2!=null) {
                        if (n>dataB2.Count) {
                            n = dataB2.Count;
                        }
                        if (dataB2 is byte[]) {
                            Array.Copy((byte[])dataB2, 0, dd, 0, n);
                        }
                    }
                    dataB2 = dd;
                }
                else if (data2Type==DSDataType.UInt16) {
                    ushort[] dd = new ushort[x];
                    var n = x;
                    if (dataW2!=null) {
                        if (n>dataW2.Count) {
                            n = dataW2.Count;
                        }
                        if (dataW2 is ushort[]) {
                            Array.Copy((ushort[])dataW2, 0, dd, 0, n);
                        }
                    }
                    dataW2 = dd;
                }
                else if (data2Type==DSDataType.Int32) {

                    int[] dd = new int[x];
                    var n = x;
                    if (dataI2!=null) {
                        if (n>dataI2.Count) {
                            n = dataI2.Count;
                        }
                        if (dataI2 is int[]) {
                            Array.Copy((int[])dataI2, 0, dd, 0, n);
                        }
                    }
                    dataI2 = dd;

                }
                else if (data2Type==DSDataType.Double64) {
                    double[] dd = new double[x];
                    var n = x;
                    if (dataD2!=null) {
                        if (n>dataD2.Count) {
                            n = dataD2.Count;
                        }
                        if (dataD2 is double[]) {
                            Array.Copy((double[])dataD2, 0, dd, 0, n);
                        }
                    }
                    dataD2 = dd;
                }
                else if (data2Type==DSDataType.Object || data2Type==DSDataType.DSData) {
                    object[] dd = new object[x];
                    var n = x;
                    if (dataO2!=null) {
                        if (n>dataO2.Count) {
                            n = dataO2.Count;
                        }
                        if (dataO2 is object[]) {
                            Array.Copy((object[])dataO2, 0, dd, 0, n);
                        }
                    }
                    dataO2 = dd;
                }
            }
        }
        /// <summary>
        /// Series-3 form of SetDataSize, with data3XScale and data3Type selecting the scaling and
        /// the list to reallocate.
        /// </summary>
        public virtual  void SetData3Size(int x) {
            var l = data3XSize;
            data3XSize = x;
            if (l != data3XSize) {
                if (data3XScale != 1) {
                    x = (int)(x * data3XScale);
                }
                if (data3Type==DSDataType.Byte) {
                    byte[] dd = new byte[x];
                    var n = x;
                    if (dataB3!=null) {
                        if (n>dataB3.Count) {
                            n = dataB3.Count;
                        }
                        if (dataB3 is byte[]) {
                            Array.Copy((byte[])dataB3, 0, dd, 0, n);
                        }
                    }
                    dataB3 = dd;
                }
                else if (data3Type==DSDataType.UInt16) {
                    ushort[] dd = new ushort[x];
                    var n = x;
                    if (dataW3!=null) {
                        if (n>dataW3.Count) {
                            n = dataW3.Count;
                        }
                        if (dataW3 is ushort[]) {
                            Array.Copy((ushort[])dataW3, 0, dd, 0, n);
                        }
                    }
                    dataW3 = dd;
                }
                else if (data3Type==DSDataType.Int32) {
                    int[] dd = new int[x];
                    var n = x;
                    if (dataI3!=null) {
                        if (n>dataI3.Count) {
                            n = dataI3.Count;
                        }
                        if (dataI3 is int[]) {
                            Array.Copy((int[])dataI3, 0, dd, 0, n);
                        }
                    }
                    dataI3 = dd;
                }
                else if (data3Type==DSDataType.Double64) {
                    double[] dd = new double[x];
                    var n = x;
                    if (dataD3!=null) {
                        if (n>dataD3.Count) {
                            n = dataD3.Count;
                        }
                        if (dataD3 is double[]) {
                            Array.Copy((double[])dataD3, 0, dd, 0, n);
                        }
                    }
                    dataD3 = dd;
                }
                else if (data3Type==DSDataType.Object || data3Type==DSDataType.DSData) {
                    object[] dd = new object[x];

                    var n = x;
                    if (dataO3!=null) {
                        if (n>dataO3.Count) {
                            n = dataO3.Count;
                        }
                        if (dataO3 is object[]) {
                            Array.Copy((object[])dataO3, 0, dd, 0, n);
                        }
                    }
                    dataO3 = dd;
                }
            }
        }
        /// <summary>
        /// The setter must call SetDataSize before writing dataXSize itself. SetDataSize compares
        /// the old size with the new one, so storing the value first would make them equal and skip
        /// the reallocation.
        /// </summary>
        public override long DataXSize {
            set {
                SetDataSize((int)value);
                dataXSize = value;
            }
            get {
                return dataXSize;
            }
        }
        /// <summary>
        /// Resizes series 1 through SetData1Size first, for the same reason, and then records the
        /// value.
        /// </summary>
        public override long Data1XSize {
            set {
                SetData1Size((int)value);
                data1XSize = value;
            }
            get {
                return data1XSize;
            }
        }

        /// <summary>
        /// Series-2 size property; SetData2Size must run before the field is assigned so that it
        /// sees the old size.
        /// </summary>
        public override long Data2XSize {
            set {
                SetData2Size((int)value);
                data2XSize = value;
            }
            get {
                return data2XSize;
            }
        }
        /// <summary>
        /// Series-3 size property, following the same call-then-assign order as DataXSize.
        /// </summary>
        public override long Data3XSize {
            set {
                SetData3Size((int)value);
                data3XSize = value;
            }
            get {
                return data3XSize;
            }
        }

        /// <summary>
        /// Builds a fresh instance and fills it through CopyTo. The result therefore has the base
        /// class's copied state plus references to this instance's lists.
        /// </summary>
        public override DSGVModelData Copy() {
            DSGVModelData1D d = new DSGVModelData1D();
            d = (DSGVModelData1D)CopyTo(d);
            return d;
        }

        /// <summary>
        /// Copies base state through base.CopyTo, then, if the target is a DSGVModelData1D, points
        /// its numeric lists at this instance's lists.
        /// </summary>
        public override DSGVModelData CopyTo(DSGVModelData g2) {
            DSGVModelData1D g = this;
            // base.CopyTo may return a different object than g2. The result is used from here on,
            // so the list fields are set on the object that is actually returned.
            g2 = base.CopyTo(g2);
            // A target that is not a DSGVModelData1D has no such list fields, so it is returned
            // with only the base state copied.
            if (!(g2 is DSGVModelData1D)) {
                return g2;
            }
            DSGVModelData1D r = (DSGVModelData1D)g2;
            
            // These are reference assignments, so source and copy share the same list objects. An
            // in-place write such as SetRawValue on one is visible through the other, until a
            // resize or SetData call on either gives it a new list.
            r.dataB = g.dataB;
            r.dataW = g.dataW;
            r.dataI = g.dataI;
            r.dataD = g.dataD;
            
            r.dataB1 = g.dataB1;
            r.dataW1 = g.dataW1;
            r.dataI1 = g.dataI1;
            r.dataD1 = g.dataD1;

            r.dataB2 = g.dataB2;
            r.dataW2 = g.dataW2;
            r.dataI2 = g.dataI2;
            r.dataD2 = g.dataD2;

            r.dataB3 = g.dataB3;
            r.dataW3 = g.dataW3;
            r.dataI3 = g.dataI3;
            r.dataD3 = g.dataD3;

            return r;
        }
        /// <summary>
        /// Extends the base hashtable with the runtime type name and one entry per series. Each
        /// series writes only the key that matches its current type, as the base64 form of the
        /// DSConvert encoding of the active list. A null list is written under its key with a null
        /// value.
        /// </summary>
        public override DSHashtable ToHashtable() {
            DSHashtable ss = base.ToHashtable();

			// The runtime type name is stored so that a reader can tell which model class produced
			// the table.
			ss["ClassType"] = this.GetType().ToString();
            if (dataType==DSDataType.Byte) {
                if (dataB!= null) {
                    ss["DataB"] = Convert.ToBase64String(DSConvert.EncodeArrayByte(dataB, dataType,1,dataB.Count));
                }
                else {
                    ss["DataB"] = null;
                }
            }
            else if (dataType==DSDataType.UInt16) {
                if (dataW!=null) {

                    ss["DataW"] = Convert.ToBase64String(DSConvert.EncodeArrayUInt16(dataW, dataType, 1, dataW.Count));
                }
                else {
                    ss["DataW"] = null;
                }

            }
            else if (dataType==DSDataType.Int32) {
                if (dataI!=null) {
                    ss["DataI"] = Convert.ToBase64String(DSConvert.EncodeArrayInt(dataI, dataType, 1, dataI.Count));
                }
                else {
                    ss["DataI"] = null;
                }
            }
            else if (dataType==DSDataType.Double64) {
                if (dataD!=null) {
                    ss["DataD"] = Convert.ToBase64String(DSConvert.EncodeArrayDouble(dataD, dataType, 1, dataD.Count));
                }
                else {
                    ss["DataD"] = null;
                }
            }
            else if (dataType==DSDataType.DSData) {
                if (dataO!=null) {
                    // Every element is cast to IDSData before encoding, so each element of a
                    // DSData list must implement IDSData or the cast throws.
                    IDSData[] ds = new IDSData[dataO.Count];

                    for (int i = 0; i<dataO.Count; i++) {
                        ds[i] = (IDSData)dataO[i];
                    }

                    ss["DataO"] = Convert.ToBase64String(DSConvert.EncodeArrayDSData(ds, dataType, 0, 1, dataO.Count));

                }
                else {
                    ss["DataO"] = null;
                }
            }

            // Series 1 uses the same scheme with keys suffixed 1, such as DataB1 or DataD1, chosen
            // by data1Type.
            if (data1Type==DSDataType.Byte) {
                if (dataB1!=null) {
                    ss["DataB1"] = Convert.ToBase64String(DSConvert.EncodeArrayByte(dataB1, dataType, 1, dataB1.Count));
                }
                else {
                    ss["DataB1"] = null;
                }
            }
            else if (data1Type==DSDataType.UInt16) {
                if (dataW1!=null) {
                    ss["DataW1"] = Convert.ToBase64String(DSConvert.EncodeArrayUInt16(dataW1, dataType, 1, dataW1.Count));
                }
                else {
                    ss["DataW1"] = null;
                }
            }
            else if (data1Type==DSDataType.Int32) {
                if (dataI1!=null) {
                    ss["DataI1"] = Convert.ToBase64String(DSConvert.EncodeArrayInt(dataI1, dataType, 1, dataI1.Count));
                }
                else {
                    ss["DataI1"] = null;
                }
            }
            else if (data1Type==DSDataType.Double64) {
                if (dataD1!=null) {
                    ss["DataD1"] = Convert.ToBase64String(DSConvert.EncodeArrayDouble(dataD1, dataType, 1, dataD1.Count));

                }
                else {
                    ss["DataD1"] = null;
                }
            }
            else if (data1Type==DSDataType.DSData) {
                if (dataO1!=null) {
                    IDSData[] ds = new IDSData[dataO1.Count];

                    for (int i = 0; i<dataO1.Count; i++) {
                        ds[i] = (IDSData)dataO1[i];
                    }

                    ss["DataO1"] = Convert.ToBase64String(DSConvert.EncodeArrayDSData(ds, dataType, 0, 1, dataO1.Count));

                }
                else {
                    ss["DataO1"] = null;
                }
            }

            // Series 2 writes DataB2, DataW2, DataI2, DataD2 or DataO2 according to data2Type.
            if (data2Type==DSDataType.Byte) {
                if (dataB2!=null) {
                    ss["DataB2"] = Convert.ToBase64String(DSConvert.EncodeArrayByte(dataB2, dataType, 1, dataB2.Count));
                }
                else {
                    ss["DataB2"] = null;
                }
            }
            else if (data2Type==DSDataType.UInt16) {
                if (dataW2!=null) {
                    ss["DataW2"] = Convert.ToBase64String(DSConvert.EncodeArrayUInt16(dataW2, dataType, 1, dataW2.Count));
                }
                else {
                    ss["DataW2"] = null;
                }
            }
            else if (data2Type==DSDataType.Int32) {
                if (dataI2!=null) {
                    ss["DataI2"] = Convert.ToBase64String(DSConvert.EncodeArrayInt(dataI2, dataType, 1, dataI2.Count));
                }
                else {
                    ss["DataI2"] = null;
                }
            }
            else if (data2Type==DSDataType.Double64) {
                if (dataD2!=null) {
                    ss["DataD2"] = Convert.ToBase64String(DSConvert.EncodeArrayDouble(dataD2, dataType, 1, dataD2.Count));

                }
                else {
                    ss["DataD2"] = null;
                }
            }
            else if (data2Type==DSDataType.DSData) {
                if (dataO2!=null) {
                    IDSData[] ds = new IDSData[dataO2.Count];

                    for (int i = 0; i<dataO2.Count; i++) {
                        ds[i] = (IDSData)dataO2[i];
                    }

                    ss["DataO2"] = Convert.ToBase64String(DSConvert.EncodeArrayDSData(ds, dataType, 0, 1, dataO2.Count));

                }
                else {
                    ss["DataO2"] = null;
                }
            }

            // Series 3 writes DataB3, DataW3, DataI3, DataD3 or DataO3 according to data3Type.
            if (data3Type==DSDataType.Byte) {
                if (dataB3!=null) {
                    ss["DataB3"] = Convert.ToBase64String(DSConvert.EncodeArrayByte(dataB3, dataType, 1, dataB3.Count));
                }
                else {
                    ss["DataB3"] = null;
                }
            }
            else if (data3Type==DSDataType.UInt16) {
                if (dataW3!=null) {
                    ss["DataW3"] = Convert.ToBase64String(DSConvert.EncodeArrayUInt16(dataW3, dataType, 1, dataW3.Count));
                }
                else {
                    ss["DataW3"] = null;
                }
            }
            else if (data3Type==DSDataType.Int32) {
                if (dataI3!=null) {
                    ss["DataI3"] = Convert.ToBase64String(DSConvert.EncodeArrayInt(dataI3, dataType, 1, dataI3.Count));
                }
                else {
                    ss["DataI3"] = null;
                }
            }
            else if (data3Type==DSDataType.Double64) {
                if (dataD3!=null) {
                    ss["DataD3"] = Convert.ToBase64String(DSConvert.EncodeArrayDouble(dataD3, dataType, 1, dataD3.Count));

                }
                else {
                    ss["DataD3"] = null;
                }
            }
            else if (data3Type==DSDataType.DSData) {
                if (dataO3!=null) {
                    IDSData[] ds = new IDSData[dataO3.Count];

                    for (int i = 0; i<dataO3.Count; i++) {
                        ds[i] = (IDSData)dataO3[i];
                    }

                    ss["DataO3"] = Convert.ToBase64String(DSConvert.EncodeArrayDSData(ds, dataType, 0, 1, dataO3.Count));

                }
                else {
                    ss["DataO3"] = null;
                }
            }

            return ss;
        }
        /// <summary>
        /// Reverses ToHashtable: for each series it reads only the key that matches the series'
        /// current type and decodes it into that type's list. The element count passed to the
        /// decoder comes from the series' size property.
        /// </summary>
        public override void FromHashtable(IDSHashtable ht) {
            // The base runs first, and the branches below use dataType and the size properties as
            // they stand after that call. The types and sizes must therefore be in place before
            // the lists are decoded.
            base.FromHashtable(ht);
            if (ht == null) {
                return;
            }


            if (dataType==DSDataType.Byte) {
                // A missing key leaves the current list untouched, while a key present with a null
                // value clears it to null. So a partial table updates only the series it mentions.
                if (ht.ContainsKey("DataB")) {
                    if (ht["DataB"] != null) {
                        try {
                            // Spaces are turned back into '+' before base64 decoding, because '+'
                            // is a base64 digit and can arrive as a space. If decoding throws, the
                            // exception is swallowed and the previous list stays in place.
                            dataB = DSConvert.DecodeArrayByte(Convert.FromBase64String(DSConvert.GetString(ht["DataB"]).Replace(" ", "+")),
                                dataType, 1, (int)DataXSize);
                        }
                        catch { }
                    }
                    else {
                        dataB = null;
                    }
                }
            }
            else if (dataType==DSDataType.UInt16) {
                if (ht.ContainsKey("DataW")) {
                    if (ht["DataW"] != null) {
                        try {
                            dataW = DSConvert.DecodeArrayUInt16(Convert.FromBase64String(DSConvert.GetString(ht["DataW"]).Replace(" ", "+")), 
                                dataType, 1, (int)DataXSize);
                        }
                        catch { }
                    }
                    else {
                        dataW = null;
                    }
                }
            }
            else if (dataType==DSDataType.Int32) {
                if (ht.ContainsKey("DataI")) {
                    if (ht["DataI"] != null) {
                        try {
                            dataI = DSConvert.DecodeArrayInt(Convert.FromBase64String(DSConvert.GetString(ht["DataI"]).Replace(" ", "+")),
                                dataType, 1, (int)DataXSize);
                        }
                        catch { }
                    }
                    else {
                        dataI = null;
                    }
                }
            }
            else if (dataType==DSDataType.Double64) {
                if (ht.ContainsKey("DataD")) {
                    if (ht["DataD"] != null) {
                        try {
                            dataD = DSConvert.DecodeArrayDouble(Convert.FromBase64String(DSConvert.GetString(ht["DataD"]).Replace(" ", "+")),
                                dataType, 1, (int)DataXSize);
                        }
                        catch { }
                    }
                    else {
                        dataD = null;
                    }
                }
            }
            else if (dataType==DSDataType.DSData) {
                if (ht.ContainsKey("DataO")) {
                    if (ht["DataO"] != null) {
                        try {
                            dataO = DSConvert.DecodeArrayDSData(Convert.FromBase64String(DSConvert.GetString(ht["DataO"]).Replace(" ", "+")),
                                dataType, 0, 1, (int)DataXSize);
                        }
                        catch { }
                    }
                    else {
                        dataO = null;
                    }
                }
            }

            // Series 1 reads the key matching data1Type, and its decoded length is taken from
            // Data1XSize.
            if (data1Type==DSDataType.Byte) {
                if (ht.ContainsKey("DataB1")) {
                    if (ht["DataB1"] != null) {
                        try {
                            dataB1 = DSConvert.DecodeArrayByte(Convert.FromBase64String(DSConvert.GetString(ht["DataB1"]).Replace(" ", "+")),
                                dataType, 1, (int)Data1XSize);
                        }
                        catch { }
                    }
                    else {
                        dataB1 = null;
                    }
                }
            }
            else if (data1Type==DSDataType.UInt16) {
                if (ht.ContainsKey("DataW1")) {
                    if (ht["DataW1"] != null) {
                        try {
                            dataW1 = DSConvert.DecodeArrayUInt16(Convert.FromBase64String(DSConvert.GetString(ht["DataW1"]).Replace(" ", "+")),
                                dataType, 1, (int)Data1XSize);
                        }
                        catch { }
                    }
                    else {
                        dataW1 = null;
                    }
                }
            }
            else if (data1Type==DSDataType.Int32) {
                if (ht.ContainsKey("DataI1")) {
                    if (ht["DataI1"] != null) {
                        try {
                            dataI1 = DSConvert.DecodeArrayInt(Convert.FromBase64String(DSConvert.GetString(ht["DataI1"]).Replace(" ", "+")),
                                dataType, 1, (int)Data1XSize);
                        }
                        catch { }
                    }
                    else {
                        dataI1 = null;
                    }
                }
            }
            else if (data1Type==DSDataType.Double64) {
                if (ht.ContainsKey("DataD1")) {
                    if (ht["DataD1"] != null) {
                        try {
                            dataD1 = DSConvert.DecodeArrayDouble(Convert.FromBase64String(DSConvert.GetString(ht["DataD1"]).Replace(" ", "+")),
                                dataType, 1, (int)Data1XSize);
                        }
                        catch { }
                    }
                    else {
                        dataD1 = null;
                    }
                }
            }
            else if (data1Type==DSDataType.DSData) {
                if (ht.ContainsKey("DataO1")) {
                    if (ht["DataO1"] != null) {
                        try {
                            dataO1 = DSConvert.DecodeArrayDSData(Convert.FromBase64String(DSConvert.GetString(ht["DataO1"]).Replace(" ", "+")),
                                dataType, 0, 1, (int)Data1XSize);
                        }
                        catch { }
                    }
                    else {
                        dataO1 = null;
                    }
                }
            }

            // Series 2 reads the key matching data2Type, with Data2XSize giving the decoded
            // length.
            if (data2Type==DSDataType.Byte) {
                if (ht.ContainsKey("DataB2")) {
                    if (ht["DataB2"] != null) {
                        try {
                            dataB2 = DSConvert.DecodeArrayByte(Convert.FromBase64String(DSConvert.GetString(ht["DataB2"]).Replace(" ", "+")),
                                dataType, 1, (int)Data2XSize);
                        }
                        catch { }
                    }
                    else {
                        dataB2 = null;
                    }
                }
            }
            else if (data2Type==DSDataType.UInt16) {
                if (ht.ContainsKey("DataW2")) {
                    if (ht["DataW2"] != null) {
                        try {
                            dataW2 = DSConvert.DecodeArrayUInt16(Convert.FromBase64String(DSConvert.GetString(ht["DataW2"]).Replace(" ", "+")),
                                dataType, 1, (int)Data2XSize);
                        }
                        catch { }
                    }
                    else {
                        dataW2 = null;
                    }
                }
            }
            else if (data2Type==DSDataType.Int32) {
                if (ht.ContainsKey("DataI2")) {
                    if (ht["DataI2"] != null) {
                        try {
                            dataI2 = DSConvert.DecodeArrayInt(Convert.FromBase64String(DSConvert.GetString(ht["DataI2"]).Replace(" ", "+")),
                                dataType, 1, (int)Data2XSize);
                        }
                        catch { }
                    }
                    else {
                        dataI2 = null;
                    }
                }
            }
            else if (data2Type==DSDataType.Double64) {
                if (ht.ContainsKey("DataD2")) {
                    if (ht["DataD2"] != null) {
                        try {
                            dataD2 = DSConvert.DecodeArrayDouble(Convert.FromBase64String(DSConvert.GetString(ht["DataD2"]).Replace(" ", "+")),
                                dataType, 1, (int)Data2XSize);
                        }
                        catch { }
                    }
                    else {
                        dataD2 = null;
                    }
                }
            }
            else if (data2Type==DSDataType.DSData) {
                if (ht.ContainsKey("DataO2")) {
                    if (ht["DataO2"] != null) {
                        try {
                            dataO2 = DSConvert.DecodeArrayDSData(Convert.FromBase64String(DSConvert.GetString(ht["DataO2"]).Replace(" ", "+")),
                                dataType, 0, 1, (int)Data2XSize);
                        }
                        catch { }
                    }
                    else {
                        dataO2 = null;
                    }
                }
            }

            // Series 3 reads the key matching data3Type, with Data3XSize giving the decoded
            // length. A decode failure here also leaves the old list in place.
            if (data3Type==DSDataType.Byte) {
                if (ht.ContainsKey("DataB3")) {
                    if (ht["DataB3"] != null) {
                        try {
                            dataB3 = DSConvert.DecodeArrayByte(Convert.FromBase64String(DSConvert.GetString(ht["DataB3"]).Replace(" ", "+")),
                                dataType, 1, (int)Data3XSize);
                        }
                        catch { }
                    }
                    else {
                        dataB3 = null;
                    }
                }
            }
            else if (data3Type==DSDataType.UInt16) {
                if (ht.ContainsKey("DataW3")) {
                    if (ht["DataW3"] != null) {
                        try {
                            dataW3 = DSConvert.DecodeArrayUInt16(Convert.FromBase64String(DSConvert.GetString(ht["DataW3"]).Replace(" ", "+")),
                                dataType, 1, (int)Data3XSize);
                        }
                        catch { }
                    }
                    else {
                        dataW3 = null;
                    }
                }
            }
            else if (data3Type==DSDataType.Int32) {
                if (ht.ContainsKey("DataI3")) {
                    if (ht["DataI3"] != null) {
                        try {
                            dataI3 = DSConvert.DecodeArrayInt(Convert.FromBase64String(DSConvert.GetString(ht["DataI3"]).Replace(" ", "+")),
                                dataType, 1, (int)Data3XSize);
                        }
                        catch { }
                    }
                    else {
                        dataI3 = null;
                    }
                }
            }
            else if (data3Type==DSDataType.Double64) {
                if (ht.ContainsKey("DataD3")) {
                    if (ht["DataD3"] != null) {
                        try {
                            dataD3 = DSConvert.DecodeArrayDouble(Convert.FromBase64String(DSConvert.GetString(ht["DataD3"]).Replace(" ", "+")),
                                dataType, 1, (int)Data3XSize);
                        }
                        catch { }
                    }
                    else {
                        dataD3 = null;
                    }
                }
            }
            else if (data3Type==DSDataType.DSData) {
                if (ht.ContainsKey("DataO3")) {
                    if (ht["DataO3"] != null) {
                        try {
                            dataO3 = DSConvert.DecodeArrayDSData(Convert.FromBase64String(DSConvert.GetString(ht["DataO3"]).Replace(" ", "+")),
                                dataType, 0, 1, (int)Data3XSize);
                        }
                        catch { }
                    }
                    else {
                        dataO3 = null;
                    }
                }
            }
        }
    }
}
