/*
 * Wraps a channel's sample storage so graphic code can read and write it by sample index, by
 * channel-scaled position or by display-scaled position. DSGVModelData1DChannel holds one block of
 * any DTChannelDataBase subtype. DSGVModelData1DChannelTrend holds a DTChannelData1DTrend with
 * three series that share one length: the main value, a min (data1) and a max (data2). Both turn a
 * logical index into a storage index by multiplying it by the XScale factor. Both convert
 * positions and values with RScale, filled from a DTChannel, or with OScale, as start plus index
 * times step. Cached sizes are refreshed from the block whenever DataCH is assigned or DataXSize
 * is read, copies share the block, and ToHashtable/FromHashtable carry the block under the DataCH
 * key.
 */
using GALRALIX.DT.Lib1.DATA;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Ctrl.UI.Action;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// GALRALIX.DT.Lib1.DO.Signal
/// Different channel based Graphical Data , data is calculated by scale
/// </summary>
namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// This class should also be used between Logic class and Graphic class
    /// </summary>
    public class DSGVModelData1DChannel : DSGVModelData1D
    {
        /// <summary>
        ///  Data block
        /// </summary>
        protected DTChannelDataBase dataCH = new DTChannelData();


	/// <summary>
	/// Every constructor forces dataType to ChData, because the element accessors below return
	/// InvalidValue or null, or do nothing, when dataType holds any other value.
	/// </summary>
	public DSGVModelData1DChannel(IDSContext context) : base(context)
        {
            dataType = DSDataType.ChData;
        }

        //---------------------------------------------------

        public DSGVModelData1DChannel()
        {
            dataType = DSDataType.ChData;
        }

	public DSGVModelData1DChannel(DSDataType dataT, DSDataType data1T, DSDataType data2T):base(DSDataType.ChData, data1T, data2T)
        {
            dataType = DSDataType.ChData;
        }

        /// <summary>
        /// The block is adopted by reference through the DataCH setter, so the cached logical size
        /// is computed here from the block's length and the current dataXScale.
        /// </summary>
        public DSGVModelData1DChannel(DTChannelDataBase ch)
        {
            DataCH = ch;
            dataType = DSDataType.ChData;
        }

        /// <summary>
        /// Builds a view over a DTChannel. The block is shared by reference, and the channel's
        /// start and step values become RScale, so GetRData and SetRData work in the channel's own
        /// units.
        /// </summary>
        public DSGVModelData1DChannel(DTChannel ch)
        {
            // The block is attached before the scale fields are set; the size calculation in the
            // DataCH setter uses only dataXScale, not RScale.
            DataCH = ch.data;
            dataType = DSDataType.ChData;
            ChCatType = (Int32)ch.ch_cattype;
            ChType1 = ch.ch_type1;
            RDataType = ch.data_type;
            RDataType1 = ch.data_type1;
            RDataType2 = ch.data_type2;
            // XStart and XStep map a position to a sample index in GetRData as index = (x -
            // XStart) / XStep.
            RScale.X = ch.XStart;
            RScale.XScale = ch.XStep;
            RScale.Y = ch.YStart;
            RScale.YScale = ch.YStep;
            // VStart and VStep map a stored sample to a channel value as stored * VStep + VStart.
            RScale.V = ch.VStart;
            RScale.VScale =ch.VStep;
            InvalidValue =ch.invalid_value;
            // InvalidMax takes the channel's invalid_max and InvalidMin takes invalid_min.
            InvalidMax = ch.invalid_max;
            InvalidMin = ch.invalid_min;
            // Min and Max go from channel units back to stored units by the inverse mapping. For
            // example, Min -5 with VStart 0 and VStep 0.1 gives -50.
            Min = (ch.Min - ch.VStart) / ch.VStep;
            Max = (ch.Max -ch.VStart)/ch.VStep;
            RScale.XLabel =ch.XLabel;
            RScale.YLabel = ch.YLabel;
            RScale.VLabel = ch.VLabel;
        }

        /// <summary>
        /// Drops only this object's reference to the block and does not dispose the block itself.
        /// The DTChannel it came from, or any copy made by CopyTo, can still hold it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            dataCH = null;
            base.Dispose(disposing);
        }

        //-----------------------------------------------------------
        // Raw value, can be binary or decimal.

        /// <summary>
        /// Set and return usually the graphical value
        /// </summary>
        public override double GetRawValue(long i)
        {
            // The index is checked against the logical size dataXSize before it is scaled. With
            // dataXScale 2, index 10 reads storage index 20.
            if (i < 0 || i >= dataXSize)
            {
                return InvalidValue;
            }
            // The int cast truncates toward zero, so with a scale of 0.5 the logical indices 2 and
            // 3 both map to storage index 1.
            if (dataXScale != 1)
            {
                i = (int)(i * dataXScale);
            }
            // Only ChData is served. Any other dataType yields InvalidValue, the same value
            // returned for an out-of-range index, so callers cannot tell the two cases apart.
            if (dataType == DSDataType.ChData)
            {
                return dataCH.GetValue(i);
            }
            else
            {
                return InvalidValue;
            }
        }

        /// <summary>
        /// Mirrors GetRawValue: an out-of-range index or a non-ChData type is ignored without an
        /// exception.
        /// </summary>
        public override void SetRawValue(double v, long i)
        {
            if (i < 0 || i >= dataXSize)
            {
                return;
            }
            if (dataXScale != 1)
            {
                i = (int)(i * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                dataCH.SetValue(v, i);
            }
        }



	//--------------------------------------------------------
	// Obj support

        public override Object GetObjValue(long i)
        {
            // Uses the same index check and scaling as GetRawValue, but every failure returns null
            // instead of InvalidValue.
            if (i < 0 || i >= dataXSize)
            {
                return null;
            }
            if (dataXScale != 1)
            {
                i = (int)(i  * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                return (Object)dataCH.GetObj(i);
            }
            else
            {
                return null;
            }
        }

	/// <summary>
	/// The long index is narrowed to int first, and the range check and scaling below work on that
	/// int.
	/// </summary>
	public override void SetObjValue(Object v, long l)
        {
	    int i = (int)l;
            if (i < 0 || i >= dataXSize)
            {
                return;
            }
            if (dataXScale != 1)
            {
                i = (Int32)(i * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                // Only IDSData objects are stored. Anything else, null included, returns without
                // touching the block.
                if (!(v is IDSData))
                {
                    return;
                }
                dataCH.SetObj((IDSData)v, i);
            }
        }
        // -----------------------------------------------------------
        // Data Array interface

        public override IList<double> GetData()
        {
            // Copies the block into a new array through the concrete subtype's CopyToArray,
            // testing each known subtype in turn. An unknown subtype, a null block or a non-ChData
            // type gives null.
            if (dataType == DSDataType.ChData)
            {
                if (dataCH is DTChannelData)
                {
                    // The array length is the logical size dataXSize, not the storage length, so
                    // the two differ whenever dataXScale is not 1.
                    return (double[])((DTChannelData)dataCH).CopyToArray(new double[(Int32)dataXSize]);
                }
                else  if (dataCH is DTChannelData1DByte)
                {
                    return (double[])((DTChannelData1DByte)dataCH).CopyToArray(new double[(Int32)dataXSize]);
                }
                else if (dataCH is DTChannelData1DUInt16)
                {
                    return (double[])((DTChannelData1DUInt16)dataCH).CopyToArray(new double[(Int32)dataXSize]);
                }
                else if (dataCH is DTChannelData1DInt32)
                {
                    return (double[])((DTChannelData1DInt32)dataCH).CopyToArray(new double[(Int32)dataXSize]);
                }
                else if (dataCH is DTChannelData1DFloat32)
                {
                    return (double[])((DTChannelData1DFloat32)dataCH).CopyToArray(new double[(Int32)dataXSize]);
                }
                else if (dataCH is DTChannelData1DDouble)
                {
                    return (double[])((DTChannelData1DDouble)dataCH).CopyToArray(new double[(Int32)dataXSize]);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Resizes first through DataXSize, then writes each element through the inherited
        /// four-index indexer. A null list sets the size to 0 instead of leaving it unchanged.
        /// </summary>
        public override void SetData(IList<double> dd)
        {
            if (dd == null)
            {
                DataXSize = 0;
                return;
            }
            DataXSize = dd.Count;
            for (int i = 0; i < dd.Count; i++)
            {
                this[i, 0, 0, 0] = dd[i];
            }
        }

        /// <summary>
        /// Judgment to see if this is empty
        /// </summary>
        public override bool IsDataEmpty()
        {
            // Empty means no block or a non-ChData type. An attached block of length 0 still
            // counts as not empty.
            if (dataType != DSDataType.ChData || dataCH == null)
            {
                return true;
            }
            return false;
        }

        //-----------------------------------------------------------
        // V is converted value
        public override double GetData(double x)
        {
            // Converts a display position to a sample index with OScale. For example, OScale.X 10
            // and XScale 0.5 turn x = 12 into index 4.
            x = (x - OScale.X) / OScale.XScale;

            // When dataXScale is 1 the index stays fractional. The bound check then compares it as
            // a double and the later cast truncates it, so 4.7 passes against a length of 5 and
            // reads sample 4.
            if (dataXScale != 1)
            {
                x = (int)(x * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                // Unlike GetRawValue, the bound here is the block's storage length after scaling,
                // not dataXSize, and a null block is tested as well.
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return InvalidValue;
                }
                else
                {
                    // The stored value becomes a display value as stored * VScale + V. For
                    // example, stored 3 with VScale 2 and V 100 gives 106.
                    return dataCH.GetValue((Int32)x) * OScale.VScale + OScale.V;
                }
            }
            else
            {
                return InvalidValue;
            }
        }

        public override void SetData(double x, double v)
        {
           // Inverse of GetData(double): the value is stored as (v - V) / VScale, so v = 110 with
           // V 100 and VScale 2 stores 5. Positions outside the block are ignored.
           x = (x - OScale.X) / OScale.XScale;
            if (dataXScale != 1)
            {
                x = (Int32)(x * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return;
                }
                dataCH.SetValue((v - OScale.V) / OScale.VScale, (Int32)x);
            }
        }

        /// <summary>
        /// RData is the raw value based on denominator converted value
        /// </summary>
        public override double GetRData(double x)
        {
            // Works like GetData(double) but uses RScale, the scale copied from the DTChannel, so
            // positions and values are in the channel's units.
            x = (x - RScale.X) / RScale.XScale;
            if (dataXScale != 1)
            {
                x = (Int32)(x * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return InvalidValue;
                }
                else
                {
                    return dataCH.GetValue((Int32)x) * RScale.VScale + RScale.V;
                }
            }
            else
            {
                return InvalidValue;
            }
        }

        public override void SetRData(double x, double v)
        {
            // Inverse of GetRData: stores (v - RScale.V) / RScale.VScale at the index computed
            // from RScale.
            x = (x - RScale.X) / RScale.XScale;
            if (dataXScale != 1)
            {
                x = (Int32)(x * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return;
                }
                dataCH.SetValue((v - RScale.V) / RScale.VScale, (Int32)x);
            }
        }

        /// <summary>
        /// Set DataXSize, DataXSize corresponding to the raw signal 
        /// </summary>
        public override void SetDataSize(Int32 x)
        {
            // The old size is kept so that the block is resized only when the clamped logical size
            // actually changes.
            Int64 xx = dataXSize;
            dataXSize = x;
            if (dataXSize <= 0)
            {
                dataXSize = 0;
            }
            if (xx != dataXSize)
            {
                // The block is resized to the storage length, the logical size times dataXScale.
                // For example, 100 points at scale 2 give 200 stored samples.
                if (dataXScale != 1)
                {
                    x = (Int32)(x * dataXScale);
                }
                if (dataType == DSDataType.ChData)
                {
                    // With no block attached, only the cached size changes.
                    if (dataCH == null)
                    {
                        return;
                    }
                    dataCH.SetSize(x);
                }
            }
        }

        /// <summary>
        /// Reading recomputes the cached size as storage length / dataXScale, so a block resized
        /// elsewhere is picked up. With no block it returns 0 without touching the cache.
        /// </summary>
        public override Int64 DataXSize
        {
            get
            {  
                if (dataType == DSDataType.ChData)
                {
                    if (dataCH == null)
                    {
                        return 0;
                    }
                    else
                    {
                        dataXSize = (Int64)(dataCH.GetSize(0) / dataXScale);
                    }
                 }
                return dataXSize;
            }
            set
            {
                // Setting goes through SetDataSize so that the block is resized, then writes the
                // given value into the cached field.
                SetDataSize((Int32)value);
                dataXSize = value;
            }
        }

        /// <summary>
        /// Set and return DSData
        /// </summary>
        public virtual DTChannelDataBase DataCH
        {
            get
            {
                return dataCH;
            }
            set
            {
                // The block is held by reference, not copied. Assigning it refreshes the cached
                // logical size from its length, and assigning null sets the size to 0.
                dataCH = value;
                if (dataCH != null)
                {
                    dataXSize = (Int64)(dataCH.GetSize(0) / dataXScale);
                }
                else
                {
                    dataXSize = 0;
                }
            }

        }

        public override DSGVModelData Copy()
        {
            // Creates an empty instance and fills it through CopyTo, so the result shares this
            // object's block.
            DSGVModelData1DChannel g2 = new DSGVModelData1DChannel();
            g2 = (DSGVModelData1DChannel)this.CopyTo(g2);
            return g2;
        }

        public override DSGVModelData CopyTo(DSGVModelData g2)
        {
            DSGVModelData1DChannel g1 = this;
            // Base state is copied first. The block reference is then handed over through the
            // DataCH setter, which recomputes g3's size with g3's dataXScale as it stands after
            // base.CopyTo. A target of another type receives only the base copy.
            g2 = base.CopyTo(g2);
            if (g2 is DSGVModelData1DChannel)
            {
                DSGVModelData1DChannel g3 = (DSGVModelData1DChannel)g2;
                g3.DataCH = g1.DataCH;
                return g3;
            }
            return g2;
        }

        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            // ClassType records the runtime type name, so an instance of a subclass is written
            // under its own name.
            ht["ClassType"] = this.GetType().ToString();
            if (dataType == DSDataType.ChData)
            {
                if (dataCH!=null)
                {
                    // The block is nested as its own hashtable. A missing block is written as a
                    // null entry, and nothing goes under DataCH when dataType is not ChData.
                    ht["DataCH"] = dataCH.ToHashtable();
                }
                else
                {
                    ht["DataCH"] = null;
                }
            }
            return ht;
        }

        public override void FromHashtable(IDSHashtable ht)
        {
            // base.FromHashtable is called even when ht is null, because the null check comes
            // after it.
            base.FromHashtable(ht);
            if (ht == null)
            {
                return;
            }

            // The dataType tested here is its value after base.FromHashtable has run.
            if (dataType == DSDataType.ChData)
            {
                // An absent key keeps the current block. A key holding null or a value that is not
                // a hashtable detaches the block.
                if (ht.ContainsKey("DataCH"))
                {
                    if (ht["DataCH"] != null && ht["DataCH"] is IDSHashtable)
                    {
                        // FromHashtableObj builds the block, and the DataCH setter then refreshes
                        // the cached size from it.
                        DataCH = DTChannelDataBase.FromHashtableObj((IDSHashtable)ht["DataCH"]);
                    }
                    else
                    {
                        DataCH = null;
                    }
                }
            }
        }
    }
    /// <summary>
    /// This class should also be used between Logic class and Graphic class
    /// Requirement three data :
    /// Support single display for data,data1,data2
    /// </summary>
    public class DSGVModelData1DChannelTrend : DSGVModelData1DTrend
    {
        /// <summary>
        ///  Data block
        /// </summary>
        protected DTChannelData1DTrend dataCH = new DTChannelData1DTrend();

        /// <summary>
        /// All three series types are forced to ChData. Under any other type, each series'
        /// accessors return InvalidValue, do nothing or report empty.
        /// </summary>
        public DSGVModelData1DChannelTrend(IDSUIContext context) : base((IDSContext)context)
        {
            dataType = DSDataType.ChData;
            data1Type = DSDataType.ChData;
            data2Type = DSDataType.ChData;
        }

        /// <summary>
        /// Void constructor , only c# needs, java is not required
        /// This is used when value is unknown
        /// </summary>
        public DSGVModelData1DChannelTrend()
        {
            dataType=DSDataType.ChData;
            data1Type = DSDataType.ChData;
            data2Type = DSDataType.ChData;
        }

        /// <summary>
        /// Constructor , type from channel, missing data
        /// </summary>
        /// <param name="dataT"></param>
        /// <param name="data1T"></param>
        /// <param name="data2T"></param>
        public DSGVModelData1DChannelTrend(Int32 dataT, Int32 data1T, Int32 data2T):base(DSDataType.ChData, DSDataType.ChData, DSDataType.ChData)
        {
            dataType = DSDataType.ChData;
            data1Type = DSDataType.ChData;
            data2Type = DSDataType.ChData;
        }

        /// <summary>
        /// when this is involved, it the CH data itself
        /// </summary>
        /// <param name="ch"></param>
        public DSGVModelData1DChannelTrend(DTChannelData1DTrend ch)
        {
            // The trend block is adopted by reference, and all three cached sizes are set from its
            // length.
            DataCH= ch;
            dataType = DSDataType.ChData;
            data1Type = DSDataType.ChData;
            data2Type = DSDataType.ChData;
        }

        /// <summary>
        /// Used to display a channel in a graph, scale factor is copied  
        /// </summary>
        /// <param name="ch"></param>
        public DSGVModelData1DChannelTrend(DTChannel ch)
        {
            // ch.data is cast to DTChannelData1DTrend, so a channel holding a non-null block of
            // any other type throws InvalidCastException here.
            DataCH = (DTChannelData1DTrend)ch.data;
            dataType = DSDataType.ChData;
            data1Type = DSDataType.ChData;
            data2Type = DSDataType.ChData;
            ChCatType = (Int32)ch.ch_cattype;
            ChType1 = ch.ch_type1;
            RDataType = ch.data_type;
            RDataType1 = ch.data_type1;
            RDataType2 = ch.data_type2;
            // Scale fields are copied as in DSGVModelData1DChannel, so GetRData, GetRData1 and
            // GetRData2 all use the channel's units.
            RScale.X = ch.XStart;
            RScale.XScale = ch.XStep;
            RScale.Y = ch.YStart;
            RScale.YScale = ch.YStep;
            RScale.V = ch.VStart;
            RScale.VScale = ch.VStep;
            InvalidValue = ch.invalid_value;
            // As in the non-trend class, invalid_min and invalid_max land in the matching
            // properties.
            InvalidMax = ch.invalid_max;
            InvalidMin = ch.invalid_min;
            // Min and Max again go from channel units to stored units by inverting VStart and
            // VStep.
            Min = (ch.Min - ch.VStart) / ch.VStep;
            Max = (ch.Max - ch.VStart) / ch.VStep;
            RScale.XLabel = ch.XLabel;
            RScale.YLabel = ch.YLabel;
            RScale.VLabel = ch.VLabel;
        }

        /// <summary>
        /// As in the single-series class, only the reference is dropped; the block stays reachable
        /// through the DTChannel or any copy.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            dataCH = null;
            base.Dispose(disposing);
        }
        //-----------------------------------------------------------
        // Raw value, can be binary or decimal.

        /// <summary>
        /// Set and return usually the graphical value
        /// </summary>
        public override double GetRawValue(long  i)
        {
            // The bound check and scaling work as in the single-series GetRawValue. The value is
            // read through the trend block's four-index indexer with the extra indices at 0.
            if (i < 0 || i >= dataXSize)
            {
                return InvalidValue;
            }
            if (dataXScale != 1)
            {
                i = (int)(i * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                return (double)dataCH[i, 0, 0, 0];
            }
            else
            {
                return InvalidValue;
            }
        }

        public override void SetRawValue(double v, long i)
        {
            if (i < 0 || i >= dataXSize)
            {
                return;
            }
            if (dataXScale != 1)
            {
                i = (int)(i * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                // Writes the main series only; the min and max series are written through
                // SetRawValue1 and SetRawValue2.
                dataCH.SetValue(v, i);
            }
        }


        // ---------------------------------------------------

        public override IList<double> GetData()
        {
            if (dataType == DSDataType.ChData)
            {
                return null;
            }
            else
                {
                return null;
            }
        }

        public override void SetData(IList<double> dd)
        {
            if (dd == null)
            {
                DataXSize= 0;
                return;
            }
            // DataXSize resizes all three series together, so loading the main series also sets
            // the length of the min and max series.
            DataXSize = dd.Count;
            for (int i = 0; i < dd.Count; i++)
            {
                this[i, 0, 0, 0] = dd[i];
            }
        }

       
        /// <summary>
        /// Judgement to see if this is empty
        /// </summary>
        public override bool IsDataEmpty()
        {
            // Checks only the type and the block reference. All three series share the block, so
            // IsData1Empty and IsData2Empty differ only in which type field they test.
            if (dataType != DSDataType.ChData || dataCH==null)
            {
                return true;
            }
            return false;            
        }

        //-----------------------------------------------------------
        // V is converted value
        public override double GetData(double x)
        {            
            // Uses the same position and value mapping as the single-series GetData(double). For
            // example, index 4 holding 3 with VScale 2 and V 100 gives 106.
            x = (x - OScale.X) / OScale.XScale;
            if(dataXScale != 1)
            {
               x = (int)(x * dataXScale);
            }
            if (dataType==DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return InvalidValue;
                }
                else
                {
                    return dataCH.GetValue((Int32)x) * OScale.VScale + OScale.V;
                }
            }
            else
            {
                return InvalidValue;
            }
        }

        public override void SetData(double x, double v)
        {
            // Stores (v - OScale.V) / OScale.VScale into the main series and ignores positions
            // outside the block.
            x = (x - OScale.X) / OScale.XScale;
            if(dataXScale!=1)
            {
                x = (Int32)(x * dataXScale); 
            }
            if (dataType == DSDataType.ChData)
            {
               if(dataCH==null || dataCH.GetSize(0)<=x || x<0) 
                {
                    return;
                }
               dataCH.SetValue((v - OScale.V) / OScale.VScale, (Int32)x );
            }
        }

         /// <summary>
         /// RData is the raw value based on denominator converted value
         /// </summary>
        public override double GetRData(double x)
          {
            // Reads the main series in the channel's units through RScale.
            x = (x - RScale.X) / RScale.XScale;
            if (dataXScale != 1)
            {
                x = (Int32)(x * dataXScale);
            }
            if (dataType==DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return InvalidValue;
                }
                else
                {
                    return dataCH.GetValue((Int32)x) * RScale.VScale + RScale.V;
                }
            }
            else
            {
                return InvalidValue;
            }
        }

        public override void SetRData(double x, double v)
        {
            // Inverse of GetRData on the main series.
            x = (x - RScale.X) / RScale.XScale;
            if (dataXScale != 1)
            {
                x = (Int32)(x * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return;
                }
                dataCH.SetValue((v - RScale.V) / RScale.VScale, (Int32)x);
            }
        }

        /// <summary>
        ///  The following is second Data
        ///  //-----------------------------------------------------------
        ///  // Data1 (Min) value, can be binary or decimal.
        /// </summary>
        public override double GetRawValue1(long i)
        {
            // Data1 is the min series. It uses data1XSize and data1XScale, while the block length
            // it is stored in is shared with the main series.
            if (i < 0 || i >= data1XSize)
            {
                return InvalidValue;
            }
            if (data1XScale!= 1)
            {
                i = (int)(i * data1XScale);
            }
            if (data1Type==DSDataType.ChData)
            {
                // GetValueMin reads the min value stored at the scaled index.
                return (double)dataCH.GetValueMin(i);
            }
            else
            {
                return InvalidValue;
            }
        }

        /// <summary>
        /// Arguments come in (index, value) order, the reverse of SetRawValue(value, index).
        /// </summary>
        public override void SetRawValue1(long i, double v)
        {
            if (i < 0 || i >= data1XSize)
            {
                return;
            }
            if (data1XScale != 1)
            {
                i = (int)(i * data1XScale);
            }
            if (data1Type == DSDataType.ChData)
            {
                dataCH.SetValueMin(i, v);
            }
        }

        public override IList<double> GetData1()
        {
            if (data1Type == DSDataType.ChData)
            {
                return null;
            }
            else
            {
                return null;
            }
        }

        public override void SetData1(IList<double> dd)
        {
            if (dd == null)
            {
                Data1XSize = 0;
                return;
            }
            // Data1XSize forwards to DataXSize, so this resizes all three series before each value
            // goes in through SetRawValue1.
            Data1XSize = dd.Count;
            for (int i = 0; i < dd.Count; i++)
            {
                 SetRawValue1(i, dd[i]);
            }
        }


        /// <summary>
        /// Judgement to see if this is empty
        /// </summary>
        public override bool IsData1Empty()
        {
            if (data1Type != DSDataType.ChData || dataCH == null) 
            {
                return true;
            }
            return false;
        }


        //-----------------------------------------------------------
        // V is converted value
        public override double GetData1(double x)
        {
            // Reads the min series in display units. The position uses OScale and data1XScale, but
            // the bound check uses the shared block length GetSize(0).
            x = (x - OScale.X) / OScale.XScale;
            if (data1XScale != 1)
            {
                x = (int)(x * data1XScale);
            }
            if (data1Type == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return InvalidValue;
                }
                else
                {
                    // The display value is the stored min * OScale.VScale + OScale.V.
                    return (double)dataCH.GetValueMin((Int32)x) * OScale.VScale + OScale.V;
                }
            }
            else
            {
                return InvalidValue;
            }
        }

        public override void SetData1(double x, double v)
        {
            // Stores (v - OScale.V) / OScale.VScale into the min series; SetValueMin takes the
            // index first and the value second.
            x = (x - OScale.X) / OScale.XScale;
            if (data1XScale != 1)
            {
                x = (Int32)(x * data1XScale);
            }
            if (data1Type == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return;
                }
                dataCH.SetValueMin((Int32)x, (v - OScale.V) / OScale.VScale);
            }
        }

        /// <summary>
        /// RData is the raw value based on denominator converted value
        /// </summary>
        public override double GetRData1(double x)
        {
            // Works like GetData1(double) but uses RScale, giving the min in the channel's units.
            x = (x - RScale.X) / RScale.XScale;
            if (data1XScale != 1)
            {
                x = (Int32)(x * data1XScale);
            }
            if (data1Type == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return InvalidValue;
                }
                else
                {
                    return (double)dataCH.GetValueMin((Int32)x) * RScale.VScale + RScale.V;
                }
            }
            else
            {
                return InvalidValue;
            }
        }

        public override void SetRData1(double x, double v)
        {
            // Inverse of GetRData1.
            x = (x - RScale.X) / RScale.XScale;
            if (data1XScale != 1)
            {
                x = (Int32)(x * data1XScale);
            }
            if (data1Type == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return;
                }
                dataCH.SetValueMin((Int32)x, (v - RScale.V) / RScale.VScale);
            }
        }

        /// <summary>
        ///  The following is third  Data
        ///  //-----------------------------------------------------------
        ///  // Data2 (Max) value, can be binary or decimal.
        /// </summary>
        public override double GetRawValue2(long i)
        {
            // Data2 is the max series, read through GetValueMax, with data2XSize and data2XScale
            // in place of the main series' fields.
            if (i <0 || i>=data2XSize )
            {
                return InvalidValue;
            }
            if (data2XScale!=1)
            {
                i = (int)(i * data2XScale);
            }
            if (data2Type==DSDataType.ChData)
            {
                return (double)dataCH.GetValueMax(i);
            }
            else
            {
                return InvalidValue;
            }
         }

        /// <summary>
        /// Takes arguments in the same (index, value) order as SetRawValue1.
        /// </summary>
        public override void SetRawValue2(long i,double v)
        {
            if (i < 0 || i >= data2XSize)
            {
                return;
            }
            if (data2XScale!=1)
            {
                i = (int)(i * data2XScale);
            }
            if (data2Type == DSDataType.ChData)
            {
                dataCH.SetValueMax(i,v);
            }
        }

        public override IList<double> GetData2()
        {
            if (data2Type == DSDataType.ChData)
            {
                return null;
            }
            else
            {
                return null;
            }
        }

        public override void SetData2(IList<double> dd)
        {
            if (dd == null)
            {
                Data2XSize=0;
                return;
            }
            // Data2XSize also forwards to DataXSize, resizing all three series before the values
            // go in through SetRawValue2.
            Data2XSize=dd.Count;
            for (int i = 0; i < dd.Count; i++)
            {
                SetRawValue2(i, dd[i]);
            }
        }


        /// <summary>
        /// Judgement to see if this is empty
        /// </summary>
        public override bool IsData2Empty()
        {
            if (data2Type != DSDataType.ChData || dataCH == null)
            {
                return true;
            }
            return false;
        }


        //-----------------------------------------------------------
        // V is converted value
        public override double GetData2(double x)
        {
            // Reads the max series in display units, bounded by the shared block length.
            x = (x - OScale.X) / OScale.XScale;
            if (data2XScale != 1)
            {
                x = (int)(x * data2XScale);
            }
            if (data2Type == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return InvalidValue;
                }
                else
                {
                    return (double)dataCH.GetValueMax((Int32)x) * OScale.VScale + OScale.V;
                }
            }
            else
            {
                return InvalidValue;
            }
        }

        public override void SetData2(double x, double v)
        {
            // Stores (v - OScale.V) / OScale.VScale into the max series.
            x = (x - OScale.X) / OScale.XScale;
            if (data2XScale != 1)
            {
                x = (Int32)(x * data2XScale);
            }
            if (data2Type == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return;
                }
                dataCH.SetValueMax((Int32)x, (v - OScale.V) / OScale.VScale);
            }
        }

        /// <summary>
        /// RData is the raw value based on denominator converted value
        /// </summary>
        public override double GetRData2(double x)
        {
            // Reads the max series in the channel's units through RScale.
            x = (x - RScale.X) / RScale.XScale;
            if (data2XScale != 1)
            {
                x = (Int32)(x * data2XScale);
            }
            if (data2Type == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return InvalidValue;
                }
                else
                {
                    return (double)dataCH.GetValueMax((Int32)x) * RScale.VScale + RScale.V;
                }
            }
            else
            {
                return InvalidValue;
            }
        }

        public override void SetRData2(double x, double v)
        {
            // Inverse of GetRData2.
            x = (x - RScale.X) / RScale.XScale;
            if (data2XScale != 1)
            {
                x = (Int32)(x * data2XScale);
            }
            if (data2Type == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || x < 0)
                {
                    return;
                }
                dataCH.SetValueMax((Int32)x, (v - RScale.V) / RScale.VScale);
            }
        }

        /// <summary>
        /// Set DataXSize, DataXSize corresponding to the raw signal 
        /// </summary>
        public override void SetDataSize(Int32 x)
        {
            // All three sizes get the same value, clamped at 0, because one trend block holds the
            // three series with a single length.
            Int64 xx = this.dataXSize;
            dataXSize = x;
            data1XSize = x;
            data2XSize = x;
            if (dataXSize <= 0)
            {
                dataXSize = 0;
            }
            if (data1XSize <= 0)
            {
                data1XSize = 0;
            }
            if (data2XSize <= 0)
            {
                data2XSize = 0;
            }

            // Only a change in the main size triggers a resize. The block is sized to x *
            // dataXScale, and dataXScale serves all three series.
            if (xx != dataXSize)
            {
                if (dataXScale != 1)
                {
                    x = (Int32)(x * dataXScale);
                }
                if (dataType == DSDataType.ChData)
                {
                    if (dataCH == null)
                    {
                        return;
                    }
                    dataCH.SetSize(x);
                }
            }
        }

        public override Int64 DataXSize
        {
            get
            {
                if (dataType == DSDataType.ChData)
                {
                    if (dataCH == null)
                    {
                        return 0;
                    }
                    // Reading refreshes all three cached sizes from the block length divided by
                    // dataXScale. data1XSize and data2XSize therefore follow the main scale, not
                    // data1XScale or data2XScale.
                    dataXSize = (Int64)(dataCH.GetSize(0) / dataXScale);
                    data1XSize = (Int64)(dataCH.GetSize(0) / dataXScale);
                    data2XSize = (Int64)(dataCH.GetSize(0) / dataXScale);
                }
                return dataXSize;
            }
            set
            {
                SetDataSize((Int32)value);
            }
        }

        /// <summary>
        /// Data1XSize and Data2XSize have no storage of their own here; they read and write through
        /// DataXSize, which keeps the three lengths equal.
        /// </summary>
        public override Int64 Data1XSize
        {
            get
            {
                return DataXSize; 
            }
            set
            {
                DataXSize = value; 
            }
        }

        public override Int64 Data2XSize
        {
            get
            {
                return DataXSize;
            }
            set
            {
                DataXSize = value;
            }
        }
        /// <summary>
        /// Set and return DSData
        /// </summary>
        public virtual DTChannelData1DTrend DataCH
        {
            get
            {
                return dataCH;
            }
            set
            {
                // Assigning the block refreshes all three cached sizes from its length, and
                // assigning null sets them to 0.
                dataCH = value;
                if (dataCH != null)
                {
                    dataXSize = (Int64)(dataCH.GetSize(0) / dataXScale);
                    data1XSize = (Int64)(dataCH.GetSize(0) / dataXScale);
                    data2XSize = (Int64)(dataCH.GetSize(0) / dataXScale);
                }
                else
                {
                    dataXSize = 0;
                    data1XSize = 0;
                    data2XSize = 0;
                }
            }

        }

        public override DSGVModelData Copy()
        {
            // The new instance shares this object's trend block through CopyTo.
            DSGVModelData1DChannelTrend g2 = new DSGVModelData1DChannelTrend();
            g2 = (DSGVModelData1DChannelTrend)this.CopyTo(g2);
            return g2;
        }

        public override DSGVModelData CopyTo(DSGVModelData g2)
        {
            DSGVModelData1DChannelTrend g1 = this;
            // Base fields are copied first, then the block reference goes through the DataCH
            // setter, which resets the three sizes from the block with the target's dataXScale.
            g2 = base.CopyTo(g2);
            if (g2 is DSGVModelData1DChannelTrend)
            {
                DSGVModelData1DChannelTrend g3 = (DSGVModelData1DChannelTrend)g2;
                g3.DataCH = g1.DataCH;
                return g3;
            }
            return g2;
        }

        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            // Serializes like the single-series class: the runtime type name, plus the block as a
            // nested hashtable under DataCH.
            ht["ClassType"] = this.GetType().ToString();
            if (dataType == DSDataType.ChData)
            {
                if (dataCH!=null)
                {
                    ht["DataCH"] = dataCH.ToHashtable();
                }
                else
                {
                    ht["DataCH"] = null;
                }
            }
            return ht;
        }

        public override void FromHashtable(IDSHashtable ht)
        {
            // Uses the same restore order as the single-series class: base first, then the DataCH
            // entry if dataType is ChData.
            base.FromHashtable(ht);
            if (ht == null)
            {
                return;
            }

            if (dataType == DSDataType.ChData)
            {
                if (ht.ContainsKey("DataCH"))
                {
                    if (ht["DataCH"] != null && ht["DataCH"] is IDSHashtable)
                    {
                        // FromHashtableObj returns a DTChannelDataBase. If it builds a block of
                        // any other subtype, this cast throws InvalidCastException.
                        DataCH = (DTChannelData1DTrend)DTChannelDataBase.FromHashtableObj((IDSHashtable)ht["DataCH"]);
                    }
                    else
                    {
                        DataCH = null;
                    }
                }
            }

        }
    }
}
