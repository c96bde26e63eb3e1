/*
 * Exposes a 2D channel data store as 2D graph model data, so that reads and writes by index or by
 * coordinate reach the channel. Every index method first rejects an index outside dataXSize. It
 * then multiplies the index by dataXScale to reach the channel's own column. The DataCH setter and
 * the size getters keep dataXSize equal to the channel width divided by that factor. Coordinate
 * reads turn a position into an index through OScale or RScale, and map the stored value back
 * through that scale's V and VScale. When the channel holds nested IDSData items in one dimension,
 * the second index selects a value inside the item found at the first index.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    public class DSGVModelData2DChannel : DSGVModelData2D
    {
        /// <summary>
        /// The field is assigned directly rather than through DataCH, so the cached sizes are not
        /// taken from this initial channel until DataCH is set or a size getter runs.
        /// </summary>
        protected      DTChannelDataBase dataCH = new DTChannelData2D();

        public DSGVModelData2DChannel(IDSContext context) : base(context)
        {
            dataType = DSDataType.ChData;
        }

        public DSGVModelData2DChannel()
        {
            dataType = DSDataType.ChData;
        }

        public DSGVModelData2DChannel(DSDataType dataT, DSDataType data1T, DSDataType data2T) :
                       base(DSDataType.ChData, data1T, data2T)
        {
            dataType = DSDataType.ChData;
        }

        public DSGVModelData2DChannel(DTChannelDataBase ch)
        {
            DataCH = ch;
            dataType = DSDataType.ChData;
        }

        /// <summary>
        /// Copies the channel's axis starts, steps and labels into RScale, which GetRData later
        /// uses to turn real coordinates back into indices.
        /// </summary>
        public DSGVModelData2DChannel(DTChannel ch)
        {
            DataCH = ch.data;

            dataType = DSDataType.ChData;
            ChCatType = (int)ch.ch_cattype;
            ChType1 = ch.ch_type1; 
            RDataType = ch.data_type;
            RDataType1 = ch.data_type1;
            RDataType2 = ch.data_type2;
            RScale.X = ch.XStart;
            RScale.XScale = ch.XStep;
            RScale.Y = ch.YStart;
            RScale.YScale = ch.YStep;
            RScale.Z = ch.ZStart;
            RScale.ZScale = ch.ZStep;
            RScale.V = ch.VStart;
            RScale.VScale = ch.VStep;

            InvalidValue = ch.invalid_value;
            InvalidMax = ch.invalid_max;
            InvalidMin = ch.invalid_min;

            // Min and Max are converted from physical units to raw stored units by inverting v =
            // raw * VStep + VStart. For example, VStart 5, VStep 0.5 and ch.Min 15 give 20.
            Min = (ch.Min - ch.VStart) / ch.VStep;
            Max = (ch.Max - ch.VStart) / ch.VStep;
            RScale.XLabel = ch.XLabel;
            RScale.YLabel = ch.YLabel;
            RScale.ZLabel = ch.ZLabel;
            RScale.VLabel = ch.VLabel;


        }


        /// <summary>
        /// Drops the channel reference before base cleanup, so IsDataEmpty reports true afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            dataCH = null;
            base.Dispose(disposing);
        }
        
        public override double GetRawValue(long i, long i1 = 0)
        {
            // i is a view index and is checked against the cached dataXSize. dataXScale then
            // stretches it to a channel column: i 10 with scale 2 reads column 20. The int cast
            // truncates, so index 3 with scale 1.5 reads column 4.
            if (i < 0 || i >= dataXSize)
                return InvalidValue;

            if (dataXScale != 1.0)
            {
                i = (int)(i * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                // One-dimensional DSData channels hold one IDSData object per column, and i1
                // indexes inside that object. If the column holds null, control falls through and
                // InvalidValue is returned.
                if (dataCH.data_type == DSDataType.DSData && dataCH.Dimensions == 1)
                {
                    IDSData d0 = (IDSData)dataCH.GetObj(i, 0, 0, 0);
                    if (d0 != null)
                        return d0.GetValue((int)i1, 0);
                }
                else
                return dataCH.GetValue(i, i1, 0, 0);
            }
            return InvalidValue;
        }
        public override void SetRawValue(double v, long i, long i1 = 0)
        {
            if (i < 0 || i >= dataXSize)
                return;

            if (dataXScale != 1.0)
            {
                i = (int)(i * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                // Only a positive i1 writes inside the nested IDSData item. An i1 of 0 goes to
                // dataCH.SetValue at (i, 0), the same as for any other channel.
                if (dataCH.data_type == DSDataType.DSData && dataCH.Dimensions == 1 && i1 > 0)
                {
                    IDSData d0 = (IDSData)dataCH.GetObj(i, 0, 0, 0);
                    if (d0 != null)
                        d0.SetValue(v, (int)i1, 0);
                }
                else
                dataCH.SetValue(v, i, i1, 0, 0);
            }
        }
        public override object GetObjValue(long i, long i1 = 0)
        {
            if (i < 0 || i >= dataXSize)
                return null;

            if (dataXScale != 1.0)
            {
                i = (int)(i * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                return dataCH.GetObj(i, i1, 0, 0);
            }
            return null;
        }
        /// <summary>
        /// The long index is cut to int before the range check and the scaling. Values that are not
        /// IDSData are dropped without any write.
        /// </summary>
        public override void SetObjValue(object v, long l, long i1 = 0)
        {
            int i = (int)l;
            if (i < 0 || i >= dataXSize)
                return;

            if (dataXScale != 1.0)
            {
                i = (int)(i * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                if (!(v is IDSData))
                    return;
                dataCH.SetObj((IDSData)v, i, i1, 0, 0);
            }
        }
        /// <summary>
        /// Picks a typed copy by the channel's runtime class and sizes the target from the cached
        /// dataXSize and dataYSize. Any other channel class, or a dataType other than ChData,
        /// yields null.
        /// </summary>
        public override double[,] GetData()
        {
            if (dataType == DSDataType.ChData)
            {
                if (dataCH is DTChannelData2DDouble)
                    return ((DTChannelData2DDouble)dataCH).CopyToArray(new double[dataXSize, dataYSize]);
                if (dataCH is DTChannelData2DByte)
                {
                    return ((DTChannelData2DByte)dataCH).CopyToArray(new double[dataXSize, dataYSize]);
                }
                if (dataCH is DTChannelData2DUInt16)
                    return ((DTChannelData2DUInt16)dataCH).CopyToArray(new double[dataXSize, dataYSize]);
                if (dataCH is DTChannelData2DInt32)
                    return ((DTChannelData2DInt32)dataCH).CopyToArray(new double[dataXSize, dataYSize]);
                if (dataCH is DTChannelData2DFloat32)
                    return ((DTChannelData2DFloat32)dataCH).CopyToArray(new double[dataXSize, dataYSize]);

                return null;
            }
            else
                return null;
        }
        public override void SetData(double[,] dd)
        {
        }
        /// <summary>
        /// Any dataType other than ChData counts as empty, whatever dataCH holds.
        /// </summary>
        public override bool IsDataEmpty()
        {
            if (dataType == DSDataType.ChData)
                return (dataCH == null);
            return true;
        }

        /// <summary>
        /// Maps a display coordinate to indices through OScale as (x - X) / XScale; for example, X
        /// 10, XScale 0.5 and x 12 give 4. Only x is then stretched by dataXScale and truncated. y
        /// stays fractional for the bound test and is truncated by the later int cast, so y 4.7
        /// against 5 rows reads row 4. The result is raw * VScale + V.
        /// </summary>
        public override double GetData(double x, double y)
        {
            x = (x - OScale.X) / OScale.XScale;
            y = (y- OScale.Y) / OScale.YScale;

            if (dataXScale != 1.0)
            {
                x = (int)(x * dataXScale);
            }

            if (dataType == DSDataType.ChData)
            {
                // Upper bounds are tested against the channel's own sizes. A null channel
                // short-circuits before any size call is made.
                if (dataCH == null || dataCH.GetSize(0) <= x || dataCH.GetSizeY() <= y)
                    return InvalidValue;
                if (x < 0 || y < 0)
                    return InvalidValue;
                if (dataCH.data_type == DSDataType.DSData && dataCH.Dimensions == 1)
                {
                    IDSData d0 = (IDSData)dataCH.GetObj((int)x, 0, 0, 0);
                    if (d0 != null)
                        return d0.GetValue((int)y, 0) * OScale.VScale + OScale.V;
                }
                else
                return dataCH.GetValue((int)x, (int)y, 0, 0)* OScale.VScale + OScale.V;
            }
            return InvalidValue;
        }
        /// <summary>
        /// Follows the same path as GetData(x, y), but through RScale, which the DTChannel
        /// constructor fills from the channel's own starts and steps.
        /// </summary>
        public override double GetRData(double x, double y)
        {
            x = (x - RScale.X) / RScale.XScale;
            y = (y - RScale.Y) / RScale.YScale;

            if (dataXScale != 1.0)
            {
                x = (int)(x * dataXScale);
            }

            if (dataType == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || dataCH.GetSizeY() <= y)
                    return InvalidValue;
                if (x < 0 || y < 0)
                    return InvalidValue;
                if (dataCH.data_type == DSDataType.DSData && dataCH.Dimensions == 1)
                {
                    IDSData d0 = (IDSData)dataCH.GetObj((int)x, 0, 0, 0);
                    if (d0 != null)
                        return d0.GetValue((int)y, 0) * RScale.VScale + RScale.V;
                }
                else
                return dataCH.GetValue((int)x, (int)y, 0, 0) * RScale.VScale + RScale.V;
            }
            return InvalidValue;
        }
        /// <summary>
        /// x1 is in view units and is stretched by dataXScale before the channel is resized, while
        /// dataXSize keeps the unstretched x1. For example, x1 50 with scale 2 sizes the channel to
        /// 100 columns. With no channel, or a dataType other than ChData, nothing changes.
        /// </summary>
        public override void SetDataSize(int x1, int y)
        {
            int x = x1;
            if (dataType == DSDataType.ChData)
            {
                if (dataCH == null)
                    return;
                if (dataXScale != 1.0)
                {
                    x = (int)(x * dataXScale);
                }
                dataCH.SetSizeY(y);
                dataCH.SetSize(x);
                dataXSize = x1;
                dataYSize = y;
            }
        }
        
        public override void InitComponent()
        {
            base.InitComponent();
        }

        /// <summary>
        /// The getter recomputes from the channel on every read while one is attached, so a cached
        /// dataXSize never goes stale. Stored 100 with dataXScale 2 gives 50.
        /// </summary>
        public override long DataXSize
        {
            get
            {
                if (dataType == DSDataType.ChData && dataCH != null)
                {
                    dataXSize = (long)(dataCH.GetSize(0) / dataXScale);
                }
                return dataXSize;
            }
            // The setter stores value after SetDataSize, so the field holds the requested size
            // even when SetDataSize returned early because no channel was attached.
            set
            {
                SetDataSize((int)value, (int)dataYSize);
                dataXSize = value;
            }
        }
        
        public override long DataYSize
        {
            // Y needs no conversion, because only the X axis is stretched by dataXScale.
            get
            {
                if (dataType == DSDataType.ChData && dataCH != null)
                {
                    dataYSize = dataCH.GetLength(1);
                }
                return dataYSize;
            }
            set
            {
                SetDataSize((int)dataXSize, (int)value);
                dataYSize = value;
            }
        }
        /// <summary>
        /// Assigning a channel refreshes both cached sizes from it, with X divided by dataXScale.
        /// Assigning null resets both to 0, so every index then fails the range checks.
        /// </summary>
        public virtual DTChannelDataBase DataCH
        {
            get { return dataCH; }
            set {
                dataCH = value;
                if (dataCH != null)
                {
                    dataYSize = dataCH.GetLength(1);
                    dataXSize = (long)(dataCH.GetSize(0) / dataXScale);
                }
                else
                {
                    dataYSize = 0;
                    dataXSize = 0;
                }
            }
        }

        /// <summary>
        /// The result shares this instance's channel object, because CopyTo assigns DataCH by
        /// reference. Value writes through either model reach both.
        /// </summary>
        public override DSGVModelData Copy()
        {
            DSGVModelData2DChannel g2 = new DSGVModelData2DChannel();
            g2 = (DSGVModelData2DChannel) CopyTo(g2);
            
            return g2; 
        }



        public override DSGVModelData CopyTo(DSGVModelData g2)
        {
            DSGVModelData2DChannel g1 = this;
            g2 = base.CopyTo(g2);
            // If base.CopyTo returns an object of another class, that object is returned without a
            // channel.
            if (!(g2 is DSGVModelData2DChannel))
                return g2;
            DSGVModelData2DChannel g3 = (DSGVModelData2DChannel)g2;
            g3.DataCH = g1.DataCH;
            return g3;

        }
        
        /// <summary>
        /// ClassType records the runtime type name. DataCH is written only while dataType is
        /// ChData, and null is stored explicitly when no channel is attached.
        /// </summary>
        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            ht["ClassType"] = this.GetType().ToString();

            if (dataType == DSDataType.ChData)
            {
                if (dataCH != null)
                {
                    ht["DataCH"] = dataCH.ToHashtable();
                }
                else
                    ht["DataCH"] = null;
            }
            return ht;
        }

        /// <summary>
        /// A missing DataCH key keeps the current channel, while a key that is null or not an
        /// IDSHashtable clears it. Assignment goes through DataCH so that the cached sizes follow
        /// the loaded channel.
        /// </summary>
        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null)
                return;
            if (dataType == DSDataType.ChData)
            {
                if (ht.ContainsKey("DataCH"))
                {
                    if (ht["DataCH"] != null && ht["DataCH"] is IDSHashtable)
                        DataCH = DTChannelDataBase.FromHashtableObj((IDSHashtable)ht["DataCH"]);
                    else
                        DataCH = null;
                }
            }
        }
    }
}
